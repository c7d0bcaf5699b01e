// Stand-in for the Unity 4 engine's UnityEngine.AudioSource: keeps its clip and settings and whether it plays; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float pitch = 1f;
		public float maxDistance = 500f;

		public bool isPlaying { get; internal set; }

		// Stand-in only: the clips given to PlayOneShot, in order.
		public readonly List<AudioClip> oneShots = new List<AudioClip>();

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			oneShots.Add(clip);
		}
	}
}
