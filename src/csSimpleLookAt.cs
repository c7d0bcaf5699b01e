using UnityEngine;

/// <summary>
/// Keeps the object facing away from camLookAt, moved along the camera-to-object line by
/// fZoomRate times that line (a negative rate brings it toward the camera).
/// </summary>
public class csSimpleLookAt : MonoBehaviour
{
	public Camera camLookAt;
	public float fZoomRate = 0f;

	Vector3 orgPosition;

	void Start()
	{
		orgPosition = transform.position;
	}

	void Update()
	{
		if( camLookAt == null ) return;

		Vector3 dir = orgPosition - camLookAt.transform.position;
		transform.rotation = Quaternion.LookRotation(dir);
		transform.position = orgPosition + dir * fZoomRate;
	}
}
