using UnityEngine;

/// <summary>
/// Lines up its shown children one step apart, in child order (the booster row of the waiting
/// room, whose unavailable boosters are hidden). Recalc(true) centres the row on this object,
/// Recalc(false) starts it here.
/// </summary>
public class csUIAlign : MonoBehaviour
{
	public Vector3 step = new Vector3(1f, 0f, 0f);

	public void Recalc(bool bCenter)
	{
		int nShown = 0;
		for( int i = 0; i < transform.childCount; i++ )
			if( transform.GetChild(i).gameObject.activeSelf ) nShown++;

		Vector3 pos = bCenter ? -0.5f * (nShown - 1) * step : Vector3.zero;
		for( int i = 0; i < transform.childCount; i++ ) {
			Transform t = transform.GetChild(i);
			if( !t.gameObject.activeSelf ) continue;
			t.localPosition = pos;
			pos += step;
		}
	}
}
