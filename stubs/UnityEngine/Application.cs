// Stand-in for the Unity 4 engine's UnityEngine.Application: a Linux player, not genuine; EnginePlayer loads the levels asked for and ends its loop on Quit.
namespace UnityEngine
{
	public static class Application
	{
		// The level asked for by LoadLevel, loaded at the end of the frame; -1 and null when none.
		internal static int requestedLevel = -1;
		internal static string requestedLevelName;
		internal static bool quitRequested;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool genuine { get { return false; } }

		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";

		public static string persistentDataPath { get { return PlayerPrefs.folder; } }

		public static void LoadLevel(int index)
		{
			requestedLevel = index;
			requestedLevelName = null;
		}

		public static void LoadLevel(string name)
		{
			requestedLevel = -1;
			requestedLevelName = name;
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			LoadLevel(index);
			return new AsyncOperation();
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			LoadLevel(levelName);
			return new AsyncOperation();
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("Application.CaptureScreenshot: " + filename);
		}
	}
}
