using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Reads the Facebook Graph replies (JSON) that csGame asks for and builds the picture query.
/// </summary>
public class csFBHelper {
	/// <summary>
	/// The string fields of a "/me" reply (id, first_name, last_name...).
	/// </summary>
	public static Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		Dictionary<string, string> profile = new Dictionary<string, string>();
		using( JsonDocument doc = JsonDocument.Parse(response) ) {
			foreach( JsonProperty p in doc.RootElement.EnumerateObject() )
				if( p.Value.ValueKind == JsonValueKind.String )
					profile[p.Name] = p.Value.GetString();
		}
		return profile;
	}

	/// <summary>
	/// The entries of "friends.data" in a reply, each as the dictionary of its string fields; an
	/// empty list when the reply has none.
	/// </summary>
	public static List<object> DeserializeJSONFriends(string response)
	{
		List<object> friends = new List<object>();
		using( JsonDocument doc = JsonDocument.Parse(response) ) {
			JsonElement list, data;
			if( doc.RootElement.TryGetProperty("friends", out list) && list.ValueKind == JsonValueKind.Object
				&& list.TryGetProperty("data", out data) && data.ValueKind == JsonValueKind.Array ) {
				foreach( JsonElement e in data.EnumerateArray() ) {
					Dictionary<string, string> friend = new Dictionary<string, string>();
					if( e.ValueKind == JsonValueKind.Object )
						foreach( JsonProperty p in e.EnumerateObject() )
							if( p.Value.ValueKind == JsonValueKind.String )
								friend[p.Name] = p.Value.GetString();
					friends.Add(friend);
				}
			}
		}
		return friends;
	}

	/// <summary>
	/// Graph query for a user's picture of the given size, answered as JSON (redirect=false).
	/// </summary>
	public static string GetPictureURL(string facebookID, int width, int height)
	{
		return "/" + facebookID + "/picture?width=" + width + "&height=" + height + "&redirect=false";
	}

	/// <summary>
	/// "data.url" of a picture reply.
	/// </summary>
	public static string DeserializePictureURLString(string response)
	{
		using( JsonDocument doc = JsonDocument.Parse(response) ) {
			return doc.RootElement.GetProperty("data").GetProperty("url").GetString();
		}
	}
}
