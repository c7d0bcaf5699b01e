// Stand-in for the Mobile Movie Texture plugin's MMT.MobileMovieTexture: keeps its path and pause flag, plays nothing.
using UnityEngine;

namespace MMT
{
	public class MobileMovieTexture : MonoBehaviour
	{
		public string Path { get; set; }
		public bool Pause { get; set; }

		public void Play()
		{
		}

		public void Stop()
		{
		}
	}
}
