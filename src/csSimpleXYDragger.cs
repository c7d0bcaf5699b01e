/*
 * Touch-drag scroller that moves its transform within scrollLimit along the enabled axes. Touches
 * that hit col, cast only against col's layer, start and update a drag target; while dragging,
 * _anchor is smooth-damped toward it and the resulting velocity moves the transform each frame.
 * After release the velocity decays, which gives momentum. UpdateScrollRect sets the limits.
 */
using UnityEngine;

public class csSimpleXYDragger : MonoBehaviour
{
	public Collider col;
	public Camera cam;
	public float dampTime = 0.5f;
	public bool bScrollX;
	public bool bScrollY;

	Rect scrollLimit = new Rect(0, 0, 1, 1);
	Vector3 _anchor, _dst, _dv = Vector3.zero;
	bool bDragging;
	int layerMask;

	void Start()
	{
		if (cam == null) cam = Camera.main;
		layerMask = 1 << col.gameObject.layer;
	}

	public void UpdateScrollRect(float x, float y, float w, float h)
	{
		// With x 0, y 0, w 3 and h 2 the range is x in [-2, 0] and y in [-1, 0]; a size of 1 or
		// less gives an empty range pinned at x or y.
		scrollLimit.Set(w>1?-w+x+1:x, h>1?y-h+1:y, w>1?w-1:0, h>1?h-1:0);

		ScrollLeftTop();
	}

	public void ScrollLeftTop()
	{
		// left+bottom: y-h+1, x
		// left-top: y, x
		// right+bottom: y-h+1, -w+x+1
		// right-top: y, -w+x+1
		transform.localPosition = new Vector2(scrollLimit.xMax, scrollLimit.yMin);
	}

	public bool isDragging()
	{
		// Movement faster than 1 unit per frame still counts as dragging.
		return bDragging || _dv.sqrMagnitude > 1f;
	}

	void Update()
	{
		UpdateTouch();
		if (bDragging) {
			// Velocity is reset each frame, so it is only this frame's damped step, and it is
			// added to the position below without scaling by deltaTime.
			_dv = Vector3.zero;
			_anchor = Vector3.SmoothDamp(_anchor, _dst, ref _dv, 0.5f);
		}
		else {
			// After release the velocity loses a deltaTime * dampTime fraction each frame.
			_dv = Vector3.Lerp(_dv, Vector3.zero, Time.deltaTime * dampTime);
		}

		var v = _dv;
		if (!bScrollX) v.x = 0;
		if (!bScrollY) v.y = 0;
		v.z = 0;

		var pos = transform.localPosition;
		pos += v;
		pos.x = Mathf.Clamp(pos.x, scrollLimit.xMin, scrollLimit.xMax);
		pos.y = Mathf.Clamp(pos.y, scrollLimit.yMin, scrollLimit.yMax);
		transform.localPosition = pos;
	}

	void UpdateTouch()
	{
		RaycastHit hit;
		Ray ray;
		foreach (Touch touch in Input.touches)
		{
			ray = cam.ScreenPointToRay(new Vector2(touch.position.x, touch.position.y));
			// A finger lifted or cancelled anywhere ends the drag.
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) OnEnd();
			if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask) && hit.collider == col) {
				if (touch.phase == TouchPhase.Began) OnBegin(hit.point);
				if (touch.phase == TouchPhase.Moved) OnDrag(hit.point);
				if (touch.phase == TouchPhase.Ended) OnEnd();
			}
		}
	}

	void OnBegin(Vector3 position)
	{
		// Hit points are stored in the local space of the moving transform.
		_dst = _anchor = transform.InverseTransformPoint(position);
		bDragging = true;
		_dv = Vector3.zero;
	}

	void OnDrag(Vector3 position)
	{
		_dst = transform.InverseTransformPoint(position);
	}

	void OnEnd()
	{
		bDragging = false;
	}
}
