using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled bullet (pfBullet, tag "Reusable"): flies from the muzzle, hits a unit through
/// csDestructable.OnHit and goes back to csArena's pool. Base of csGuidedMissile. The flight, the
/// hit and the pooling are issue 13.
/// </summary>
public class csProjectile : csMobileHelper {
	public float velocity;
	public float tAlive;
	public float radius;
	public float dmg_width;
	public float dmg_height;
	public int ridFrom;
	public ArrayList addtionalEffects;		// effects the target gets on a hit
	public GameObject pfHit;
	public bool detachChildOnCollide;
	public bool bReflected;
	public Vector3 posContact;

	public virtual void SetMaxSpeed(float fNewSpeed) {
		throw new NotImplementedException("issue 13: projectile flight (maximum speed)");
	}

	public virtual void Pause() {
		throw new NotImplementedException("issue 13: projectile back to the pool");
	}

	public virtual void Resume() {
		throw new NotImplementedException("issue 13: projectile out of the pool");
	}

	public virtual void Update() {
		throw new NotImplementedException("issue 13: projectile flight");
	}

	public virtual void reflected(csUnitBase reflecter) {
		throw new NotImplementedException("issue 13: projectile reflected back to its launcher");
	}

	protected virtual void OnCollide(GameObject go) {
		throw new NotImplementedException("issue 13: projectile hit");
	}

	protected virtual void RemoveTrailSmooth() {
		throw new NotImplementedException("issue 13: detach the trail on a hit");
	}

	protected void ShowHitEffect() {
		throw new NotImplementedException("issue 13: hit effect (pfHit)");
	}
}
