// Stand-in for the Unity 4 engine's UnityEngine.Time; EnginePlayer's frames advance the clock.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;

		// The time up to which FixedUpdate has run.
		internal static float fixedTime;
	}
}
