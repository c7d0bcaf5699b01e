// Stand-in for the Unity 4 engine's UnityEngine.Animation: one AnimationState per clip name, enabled while it plays; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		// The default clip, played by Play().
		public AnimationClip clip;

		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue(name, out state)) {
					state = new AnimationState(name, clip != null && clip.name == name ? clip.length : 0f);
					states[name] = state;
				}
				return state;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in states.Values)
					if (state.enabled) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state;
			return states.TryGetValue(name, out state) && state.enabled;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		// Stops the other clips and plays this one.
		public bool Play(string animation)
		{
			foreach (AnimationState state in states.Values)
				if (state.name != animation) state.enabled = false;
			this[animation].enabled = true;
			return true;
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		// Plays this clip alongside the ones already playing.
		public void Blend(string animation)
		{
			this[animation].enabled = true;
		}

		public void Stop()
		{
			foreach (AnimationState state in states.Values) {
				state.enabled = false;
				state.time = 0f;
			}
		}
	}
}
