using UnityEngine;

/// <summary>
/// The arena camera that follows a unit (target) from behind at distance and height, looking at
/// Targetheight above it or through targetThrough (camera lock); the player's drag turns the view
/// by lookAngle.x, and rotateMode (the player's unit is dead) circles the wreck.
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

	float fOrbit;

	public Camera GetCamera() {
		return GetComponentInChildren<Camera>();
	}

	void LateUpdate() {
		if (!target) return;
		fOrbit = rotateMode ? fOrbit + Time.deltaTime * 20f : 0f;
		Vector3 look = targetThrough ? targetThrough.position : target.position + Vector3.up * Targetheight;
		Vector3 ahead = targetThrough ? look - target.position : target.forward;
		ahead.y = 0;
		float yaw = (ahead == Vector3.zero ? target.eulerAngles.y : Quaternion.LookRotation(ahead).eulerAngles.y) + fOrbit + (lookLock ? lookAngle.x : 0f);
		transform.position = target.position - Quaternion.Euler(0, yaw, 0) * Vector3.forward * distance + Vector3.up * height;
		transform.rotation = Quaternion.LookRotation(look - transform.position);
	}
}
