using UnityEngine;

/// <summary>
/// The arena camera that follows a unit (target) from behind at distance and height, looking at
/// Targetheight above it or through targetThrough. The follow itself is issue 13.
/// </summary>
public class SmoothFollowAlign : MonoBehaviour {
	public Transform target;
	public Transform targetThrough;		// a second target the camera looks through (camera lock)
	public float distance;
	public float height;
	public float Targetheight;
	public bool rotateMode;
	public bool lookLock;				// the player drags the view
	public Vector2 lookAngle;			// the drag, in degrees

	public Camera GetCamera() {
		return GetComponentInChildren<Camera>();
	}
}
