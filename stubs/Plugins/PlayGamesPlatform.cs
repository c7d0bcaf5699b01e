// Stand-in for the Google Play Games plugin's GooglePlayGames.PlayGamesPlatform.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static void Activate()
		{
		}
	}
}
