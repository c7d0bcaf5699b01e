using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled bullet (pfBullet, tag "Reusable"): flies straight from the muzzle at velocity for
/// tLife seconds, hits what its team's bullets hit (the other team's units and buildings, the
/// ground) within the frame's travel plus radius, hands a unit the hit through
/// csDestructable.OnHit and goes back to csArena's pool (inactive). Base of csGuidedMissile.
/// </summary>
public class csProjectile : csMobileHelper {
	public float velocity;
	public float tAlive;					// seconds since Resume
	public float tLife = 2;					// seconds it flies before going back to the pool
	public float radius;
	public float dmg_width;
	public float dmg_height;
	public int ridFrom;
	public ArrayList addtionalEffects;		// effects the target gets on a hit
	public GameObject pfHit;
	public bool detachChildOnCollide;
	public bool bReflected;
	public Vector3 posContact;

	bool bBounced;							// reflected by the unit it has just hit

	public virtual void SetMaxSpeed(float fNewSpeed) {
		velocity = fNewSpeed;
	}

	public virtual void Pause() {
		gameObject.SetActive(false);
	}

	public virtual void Resume() {
		tAlive = 0;
		bReflected = false;
		gameObject.SetActive(true);
	}

	public virtual void Update() {
		tAlive += Time.deltaTime;
		if (tAlive > tLife) {
			Pause();
			return;
		}
		float mv = velocity * Time.deltaTime;
		// Red bullets (13) hit blue units (12) and buildings (17), blue bullets (14) red ones (11, 16); both hit the ground (15).
		int layerMask = gameObject.layer == (int)csUnitBase.Layer.RedBullet ? (1 << 12 | 1 << 17 | 1 << 15) : (1 << 11 | 1 << 16 | 1 << 15);
		RaycastHit hit;
		if (Physics.Raycast(transform.position, transform.forward, out hit, mv + radius, layerMask)) {
			posContact = transform.position = hit.point;
			OnCollide(hit.collider.gameObject);
		} else transform.Translate(Vector3.forward * mv, Space.Self);
	}

	/// <summary>Flies back the way it came, now the reflecter's bullet.</summary>
	public virtual void reflected(csUnitBase reflecter) {
		bReflected = bBounced = true;
		ridFrom = reflecter.RID;
		gameObject.layer = reflecter.IsRedTeam ? (int)csUnitBase.Layer.RedBullet : (int)csUnitBase.Layer.BlueBullet;
		transform.rotation = Quaternion.LookRotation(-transform.forward);
	}

	protected virtual void OnCollide(GameObject go) {
		ShowHitEffect();
		bBounced = false;
		for (Transform t = go.transform; t != null; t = t.parent) {
			csDestructable target = t.GetComponent<csDestructable>();
			if (target == null) continue;
			target.OnHit(this);
			break;
		}
		if (bBounced) return;
		if (detachChildOnCollide) RemoveTrailSmooth();
		Pause();
	}

	/// <summary>Leaves the children (the trail) behind to fade out.</summary>
	protected virtual void RemoveTrailSmooth() {
		Transform[] children = new Transform[transform.childCount];
		for (int i = 0; i < children.Length; i++) children[i] = transform.GetChild(i);
		foreach (Transform t in children) {
			t.parent = null;
			Destroy(t.gameObject, 1f);
		}
	}

	protected void ShowHitEffect() {
		if (pfHit != null) Destroy(Instantiate(pfHit, transform.position, transform.rotation), 2f);
	}
}
