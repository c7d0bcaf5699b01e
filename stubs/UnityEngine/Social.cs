// Stand-in for the Unity 4 engine's UnityEngine.Social: no social platform here, so sign-in fails.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public void Authenticate(System.Action<bool> callback)
			{
				callback(false);
			}
		}

		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }
	}
}
