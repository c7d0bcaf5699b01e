// Stand-in for the Unity 4 engine's UnityEngine.Input: this frame's touches, mouse and buttons, set by EnginePlayer from what the host queued.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// The touches of this frame, the mouse, the mouse buttons (0 left, 1 right, 2 middle) pressed or
		// released this frame, and the virtual buttons pressed this frame.
		internal static Touch[] touchesNow = new Touch[0];
		internal static Vector3 mouse;
		internal static readonly bool[] mouseButtonsDown = new bool[3];
		internal static readonly bool[] mouseButtonsUp = new bool[3];
		internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

		public static Vector3 mousePosition { get { return mouse; } }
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

		// A new frame: nothing pressed, then one finger at a point in a phase, as the phone reports it
		// (a touch also moves the mouse, presses or releases its left button and Fire1, as Unity simulates).
		internal static void Clear()
		{
			touchesNow = new Touch[0];
			for (int i = 0; i < 3; i++) mouseButtonsDown[i] = mouseButtonsUp[i] = false;
			buttonsDown.Clear();
		}

		internal static void SetTouch(Vector2 point, TouchPhase phase)
		{
			Touch t = new Touch();
			t.position = point;
			t.phase = phase;
			touchesNow = new Touch[] { t };
			mouse = point;
			if (phase == TouchPhase.Began) {
				mouseButtonsDown[0] = true;
				buttonsDown.Add("Fire1");
			} else if (phase == TouchPhase.Ended) {
				mouseButtonsUp[0] = true;
			}
		}
	}
}
