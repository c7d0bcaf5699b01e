// Stand-in for the Unity 4 engine's UnityEngine.AnimationClip: a named clip of a length.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; internal set; }
	}
}
