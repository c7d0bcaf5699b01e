// Stand-in for the Unity 4 engine's UnityEngine.Screen; the size is the game's design size until the host sets another.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 800;
		public static int height { get; internal set; } = 480;
	}
}
