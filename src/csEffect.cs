using System;
using UnityEngine;

/// <summary>
/// A skill effect on a unit. tDuration is the seconds left from tStart: csUnitBase.OnRepeatedEffect
/// takes the elapsed time off tDuration and moves tStart to now.
/// </summary>
public class csEffect {
	public csUnitBase.Skill type;
	public int ridFrom;
	public float tDuration;
	public int nSkillLevel;
	public GameObject goFX;
	public DateTime tStart;

	public csEffect(csUnitBase.Skill type, int ridFrom, float tDuration, int nSkillLevel) {
		this.type = type;
		this.ridFrom = ridFrom;
		this.tDuration = tDuration;
		this.nSkillLevel = nSkillLevel;
		tStart = DateTime.UtcNow;
	}

	public csEffect(csEffect e) {
		type = e.type;
		ridFrom = e.ridFrom;
		tDuration = e.tDuration;
		nSkillLevel = e.nSkillLevel;
		goFX = e.goFX;
		tStart = e.tStart;
	}

	public bool isExpired {
		get { return (DateTime.UtcNow - tStart).TotalSeconds >= tDuration; }
	}
}
