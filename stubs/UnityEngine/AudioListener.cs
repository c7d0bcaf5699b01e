// Stand-in for the Unity 4 engine's UnityEngine.AudioListener: keeps the master volume.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
