// Stand-in for the Unity 4 engine's UnityEngine.Input: reads static state that the host sets (no device here).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Set by the host: the touches of this frame, the mouse, the mouse buttons (0 left, 1 right, 2 middle)
		// pressed or released this frame, and the virtual buttons pressed this frame.
		public static Touch[] touchesNow = new Touch[0];
		public static Vector3 mousePosition;
		public static readonly bool[] mouseButtonsDown = new bool[3];
		public static readonly bool[] mouseButtonsUp = new bool[3];
		public static readonly HashSet<string> buttonsDown = new HashSet<string>();

		public static Touch[] touches { get { return (Touch[])touchesNow.Clone(); } }
		public static int touchCount { get { return touchesNow.Length; } }

		public static Touch GetTouch(int index)
		{
			return touchesNow[index];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return mouseButtonsDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return mouseButtonsUp[button];
		}

		public static bool GetButtonDown(string buttonName)
		{
			return buttonsDown.Contains(buttonName);
		}
	}
}
