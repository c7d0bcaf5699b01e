using System;
using UnityEngine;

/// <summary>
/// An area effect object (pfAreaSlow, csHome.warfGate) that applies its skill effect again and
/// again around itself. Issue 13.
/// </summary>
public class csRepeatEffect : MonoBehaviour {

	/// <summary>
	/// owner casts it; tDuration and nSkillLevel as in csEffect. The last argument is 15 (revision 3
	/// on) or 1 for the AreaSlow field and 1 for the warp gate.
	/// </summary>
	public void SetInfo(csUnitBase owner, float tDuration, int nSkillLevel, int n) {
		throw new NotImplementedException("issue 13: repeated area effect");
	}
}
