// Stand-in for the Unity 4 engine's UnityEngine.AudioClip: a silent clip of a length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}
}
