// Stand-in for the Unity 4 engine's UnityEngine.AnimationState: the play state of one clip of an Animation.
namespace UnityEngine
{
	public class AnimationState
	{
		internal AnimationState(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		// The message sent to the object when the clip ends (Animation.clips).
		internal string endEvent;

		public string name { get; private set; }
		public float length { get; internal set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}
}
