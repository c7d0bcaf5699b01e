// Stand-in for the Unity 4 engine's UnityEngine.Animation: one AnimationState per clip name, enabled while it plays; nothing moves.
// A clip plays once: EnginePlayer's frames advance its time by its speed until it passes its length (0 when not given: one frame),
// then it stops and, played forward, sends its event to the object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		// The default clip, played by Play().
		public AnimationClip clip;

		// Stand-in only, set by a view: "NAME:length[:event],..." the clips' lengths in seconds and the message each sends when it ends.
		public string clips = "";

		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue(name, out state)) {
					state = new AnimationState(name, clip != null && clip.name == name ? clip.length : 0f);
					foreach (string spec in clips.Split(',')) {
						string[] part = spec.Trim().Split(':');
						if (part[0] != name) continue;
						if (part.Length > 1) state.length = float.Parse(part[1], System.Globalization.CultureInfo.InvariantCulture);
						if (part.Length > 2) state.endEvent = part[2];
					}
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

		// One frame of the playing clips.
		internal void Advance(float dt)
		{
			foreach (AnimationState state in new List<AnimationState>(states.Values)) {
				if (!state.enabled) continue;
				state.time += dt * state.speed;
				bool forward = state.speed >= 0f;
				if (forward ? state.time < state.length : state.time > 0f) continue;
				state.enabled = false;
				state.time = 0f;
				if (forward && !string.IsNullOrEmpty(state.endEvent)) gameObject.SendMessage(state.endEvent);
			}
		}
	}
}
