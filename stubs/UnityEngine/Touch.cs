// Stand-in for the Unity 4 engine's UnityEngine.Touch: one finger on the screen, set by the host.
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
}
