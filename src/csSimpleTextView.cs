using UnityEngine;

/// <summary>
/// A text shown in a box with a consent toggle under it (terms of use); bToggle is the consent.
/// Rects are in the 800x480 GUI space of csMobileHelper.
/// </summary>
public class csSimpleTextView : csMobileHelper
{
	public Rect rcText;
	public Rect rcToggle;
	public string strText;
	public string strToggle;
	public bool bToggle = false;

	void OnGUI()
	{
		SetGUIMatrix();
		GUI.Box(rcText, strText);
		bToggle = GUI.Toggle(rcToggle, bToggle, strToggle);
	}
}
