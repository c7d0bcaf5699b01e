using UnityEngine;

/// <summary>
/// A scrolled list: the rows are children of document, placed by the caller from document's
/// local origin (its top-left) rightward and downward. SetDirty has the content measured again
/// (csGraphics.GetBounds) on the next Update, which gives the scroll range to the
/// csSimpleXYDragger on document. The view's local unit square, centred on it, is the window.
/// </summary>
public class csScrollView : MonoBehaviour
{
	public Transform document;

	bool bDirty = false;

	public void SetDirty()
	{
		bDirty = true;
	}

	/// <summary>
	/// Removes every row. They are taken off document at once, since Destroy waits for the end of
	/// the frame.
	/// </summary>
	public void Clear()
	{
		for( int i = document.childCount - 1; i >= 0; i-- ) {
			Transform row = document.GetChild(i);
			row.parent = null;
			Destroy(row.gameObject);
		}
		bDirty = true;
	}

	void Update()
	{
		if( !bDirty ) return;
		bDirty = false;

		csSimpleXYDragger dragger = document.GetComponent<csSimpleXYDragger>();
		if( dragger == null ) return;

		// Content size and its top-left offset from document's origin, in the view's local units.
		Bounds b = csGraphics.GetBounds(document);
		Vector3 min = transform.InverseTransformPoint(b.min);
		Vector3 max = transform.InverseTransformPoint(b.max);
		Vector3 org = document.localPosition;
		float w = max.x - min.x;
		float h = max.y - min.y;
		float left = min.x - org.x;
		float top = max.y - org.y;

		// Left-aligned x and top-aligned y, as csSimpleXYDragger.ScrollLeftTop reads them.
		dragger.UpdateScrollRect(-0.5f - left, h - 0.5f - top, w, h);
	}
}
