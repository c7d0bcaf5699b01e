using UnityEngine;

/// <summary>
/// An area effect object (pfAreaSlow, csHome.warfGate) that applies its skill effect again and
/// again around itself: once a second, every living unit of the owner's enemies within fRange
/// across and from 2 below to fHeight above it gets the effect for nDuration seconds.
/// </summary>
public class csRepeatEffect : MonoBehaviour {
	public csUnitBase.Skill type;
	public float fRange = 15;
	public float fHeight = 10;

	csUnitBase owner;
	int nSkillLevel;
	int nDuration;
	float tNext;

	/// <summary>
	/// owner casts it; tDuration and nSkillLevel as in csEffect. The last argument is 15 (revision 3
	/// on) or 1 for the AreaSlow field and 1 for the warp gate: the seconds each application lasts.
	/// The object goes after tDuration seconds; 0 keeps it (the warp gate, shown while the base is
	/// down).
	/// </summary>
	public void SetInfo(csUnitBase owner, float tDuration, int nSkillLevel, int n) {
		this.owner = owner;
		this.nSkillLevel = nSkillLevel;
		nDuration = n;
		tNext = Time.time;
		if (tDuration > 0) Destroy(gameObject, tDuration);
	}

	void Update() {
		if (owner == null || Time.time < tNext || csArena.theArena == null) return;
		tNext = Time.time + 1;
		csArena.theArena.DoAreaEffect(transform.position, new csEffect(type, owner.RID, nDuration, nSkillLevel), !owner.IsRedTeam, fRange, fHeight);
	}
}
