/*
 * Shows the consent screen and reports event 998 only once both terms views are toggled on and the
 * button is pressed.
 */
using UnityEngine;

public class csTOU : csMobileHelper {
	
	public csSimpleTextView[]	TOUs;
	public GUISkin				Skin;
	
	public void OnGUI() {
		SetGUIMatrix ();
		GUI.skin 	= Skin;
		
		GUI.Box (new Rect(20,10,760,30), "이용약관 및 개인정보 취급방침에 대한 동의");
		
		if (GUI.Button (new Rect(650,420,130,50), "계속") &&
		    TOUs [0].bToggle && TOUs [1].bToggle)
		{
			csGame.OnEventResult(998, null);
		}
	}
}
