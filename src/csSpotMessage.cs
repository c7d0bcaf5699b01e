using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A toast: shows a SystemNotifyMessage in a box near the top of the screen for its seconds, then
/// removes itself. Several toasts stack downward.
/// </summary>
public class csSpotMessage : csMobileHelper
{
	static List<csSpotMessage> spots = new List<csSpotMessage>();

	SystemNotifyMessage msg;

	public static csSpotMessage Create(SystemNotifyMessage msg)
	{
		GameObject go = new GameObject("SpotMessage");
		csSpotMessage spot = go.AddComponent<csSpotMessage>();
		spot.msg = msg;
		spots.Add(spot);
		return spot;
	}

	public static void ClearAll()
	{
		foreach( csSpotMessage spot in spots )
			if( spot != null ) Destroy(spot.gameObject);
		spots.Clear();
	}

	void Update()
	{
		msg.tAlive -= Time.deltaTime;
		if( msg.tAlive <= 0 ) Destroy(gameObject);
	}

	void OnGUI()
	{
		SetGUIMatrix();
		int nOrder = spots.IndexOf(this);
		GUI.Box(new Rect(150, 20 + 50 * nOrder, 500, 40), msg.ToString());
	}

	void OnDestroy()
	{
		spots.Remove(this);
	}
}
