/*
 * Spins the object about its vertical axis while a finger drags across one collider, and lets it
 * coast to a stop after release. UpdateTouch raycasts each touch against that collider to begin,
 * move and end the drag. Update turns the gap between the anchor and the finger into a per-frame
 * sideways step that rotates the object.
 */
using UnityEngine;

public class csSimpleDragger : MonoBehaviour
{
    public Collider col;
    public Camera cam;
    public float radius = 1f;
    public float dampTime = 0.5f;

    private Vector3 _anchor;
    private Vector3 _dv;
    private Vector3 _dst;
    private bool bDragging;
    public bool isCCW;

    private int layerMask = -1;

	// Use this for initialization
	private void Start()
    {
        // Limits raycasts to the collider's own layer.
        layerMask = 1 << col.gameObject.layer;
	}

    public bool isDragging()
    {
        // Also true while a released spin is still coasting.
        return bDragging || _dv.x != 0;
    }

	// Update is called once per frame
	private void Update ()
    {
        UpdateTouch();

        if(bDragging)
        {
            _dv = Vector3.zero;
            // Zeroing first means the velocity SmoothDamp writes back is this step's alone; the
            // anchor trails the finger with a smooth time of 3.5.
            _anchor = Vector3.SmoothDamp(_anchor, _dst, ref _dv, 3.5f);
            isCCW = _dv.x > 0;
        }
        else
        {
            _dv = Vector3.Lerp(_dv, Vector3.zero, Time.deltaTime * dampTime);
            // Coasting loses deltaTime*dampTime of its value each frame and stops outright at 0.5
            // or below.
            if(Mathf.Abs(_dv.x) <= 0.5f)
                _dv = Vector3.zero;
        }

        // The step is treated as arc length over radius and converted to degrees: a step of 10
        // with radius 100 turns about 5.7 degrees that frame.
        transform.Rotate(Vector3.down, _dv.x / radius * Mathf.Rad2Deg);
	}

    private void UpdateTouch()
    {
        foreach (Touch t in Input.touches)
        {
            Ray r = cam.ScreenPointToRay(t.position);
            RaycastHit rh;

            // A finger lifted or cancelled anywhere ends the drag.
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                OnEnd();

            if (csMobileHelper.IsThereStaticUI(t.position))
                continue;

            if (Physics.Raycast(r, out rh, Mathf.Infinity, layerMask) && rh.collider == col)
            {
                if (t.phase == TouchPhase.Began)    OnBegin(t.position);
                if (t.phase == TouchPhase.Moved)    OnDrag(t.position);
                if (t.phase == TouchPhase.Ended)    OnEnd();
            }
        }
    }


    private void OnBegin(Vector3 position)
    {
        // init
        _dst = _anchor = position;

        // action
        bDragging = true;
        _dv = Vector3.zero;
    }

    private void OnDrag(Vector3 position)
    {
        // init
        _dst = position;
    }

    void OnEnd()
    {
        // action
        bDragging = false;
    }
}
