/*
 * Flies a pooled homing missile through a small state machine driven by Update. It starts in
 * Launching, where it climbs toward 18 speed for 1.5 seconds. It then switches to Fly2Destination,
 * steering toward unitTarget while accelerating to maxVelocity. A collision in flight either hands
 * off to the base hit, when the missile has no area range, or moves it into Napalm. The next
 * Update in Napalm applies area damage once, locally or through the network, and pauses the
 * missile. Resume and Pause reset the instance so the arena pool can reuse it.
 */
using System;
using UnityEngine;


public class csGuidedMissile : csProjectile {

	public enum State
	{
		Launching,
		Fly2Destination,
		Napalm,
		AfterEffect
	}
	
	public csUnitBase unitLaucher = null;
	public csUnitBase unitTarget = null;
	public State state = State.Launching;

	public float initVelocity;
	public float fullDamageRange = 50;
    public float maxVelocity = 32;

	public UnityEngine.Object pfTrailEffect = null;
	GameObject goEffectTrail = null;
	private State defaultState;

	private float tLaunched;

	Vector3 v0, vNext;

    void Awake()
    {
        // The state set in the inspector is captured once, so every reuse restarts from it.
        defaultState = state;
    }

    public override void SetMaxSpeed(float fNewSpeed)
    {
        maxVelocity = fNewSpeed;
    }

    protected override void RemoveTrailSmooth()
    {
        if (goEffectTrail != null)
            Destroy(goEffectTrail);
        base.RemoveTrailSmooth();
    }

    public override void Pause()
    {
        if (goEffectTrail != null)
            Destroy(goEffectTrail);
        base.Pause();

        // Pause drops both unit references, so a reused instance starts with none and Resume can
        // look them up again.
        unitTarget = null;
        unitLaucher = null;
    }

    public override void Resume()
    {
        base.Resume();

        // A trail is created only when the prefab is set and addtionalEffects is present. It is
        // parented to the missile so it follows it.
        if (addtionalEffects != null && pfTrailEffect)
        {
            goEffectTrail = (GameObject)GameObject.Instantiate(pfTrailEffect);
            goEffectTrail.transform.parent = this.transform;
            goEffectTrail.transform.localPosition = Vector3.zero;
            goEffectTrail.transform.localRotation = Quaternion.identity;
        }

		state = defaultState;
        tLaunched = Time.realtimeSinceStartup;
        velocity = initVelocity;

        // When the launcher did not assign units, they are recovered from ridFrom, and the target
        // becomes the launcher's current target.
        if (csArena.theArena != null && unitTarget == null && unitLaucher == null)
        {
            unitLaucher = csArena.theArena.GetUnit(ridFrom);
            unitTarget = unitLaucher.unitTarget;
        }        
    }
    public override void Update()
    {
        switch (state)
        {
            case State.Launching:
                // Speed grows by 16 per second, kept between 4 and 18. After 1.5 seconds the
                // missile switches to homing and tAlive is restarted.
                velocity = Mathf.Clamp(velocity + 16 * Time.deltaTime, 4, 18);
                if (Time.realtimeSinceStartup > tLaunched + 1.5f)
                {
                    state = State.Fly2Destination;
                    tAlive = 0;
                }
                break;

            case State.Fly2Destination:
                // The missile turns at most 360 degrees per second. A dead, disabled or missing
                // target ends the flight at once with the hit effect.
                if (unitTarget != null && unitTarget.IsAlive && unitTarget.enabled)
                {
                    Quaternion desire = Quaternion.LookRotation(unitTarget.posCenter - transform.position);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, desire, Time.deltaTime * 360);
                }
                else
                {
                    if (pfHit != null) ShowHitEffect();
                    Pause();
                }

                velocity = Mathf.Clamp(velocity + 24 * Time.deltaTime, 4, maxVelocity);

                break;

            case State.Napalm:
                state = State.AfterEffect;

                // Area damage is applied once, at the spot where the missile struck. A local
                // launcher applies it directly, a sync sender broadcasts it, and a receiver
                // applies nothing here. The missile then pauses and returns, so base.Update never
                // runs for this frame.
                if (!unitLaucher.isSyncObject)
                    csArena.theArena.DoAreaHit(unitLaucher.RID, transform.position, fullDamageRange, dmg_width, dmg_height);
                else if (unitLaucher.isSyncSender)
                    csNetEventHelper.ShootAreaDamage(unitLaucher.RID, transform.position, fullDamageRange, dmg_width, dmg_height);

                if (detachChildOnCollide)
                    RemoveTrailSmooth();

                Pause();
                return;
		}
        base.Update();
	}

	void VolatileMove() // Forced Radius Collision
	{
		float mv = velocity * Time.deltaTime;

		if (unitTarget==null)
		{
			Pause();
			return;
		}
		
		Vector3 closest;
		if (unitTarget.rigidbody)
			closest = unitTarget.rigidbody.ClosestPointOnBounds(transform.position);
		else
			closest = unitTarget.collider.ClosestPointOnBounds(transform.position);

		// A hit is counted when the target's closest bound point is within the missile radius plus
		// this frame's step, so a fast missile cannot pass through a thin target.
		if ((closest - transform.position).magnitude < radius + mv)
		{
			posContact = closest;
            OnCollide(unitTarget.gameObject);

            if (unitTarget.rigidbody &&!unitTarget.IsImumme)
            {
                // Unless the target is immune, the push is dmg_width × dmg_height × 50, applied as
                // an impulse.
                unitTarget.rigidbody.AddExplosionForce(dmg_width * dmg_height * 50, posContact, radius, radius * 15, ForceMode.Impulse);
            }
        }

		transform.Translate(Vector3.forward*mv,Space.Self);
	}

    protected override void OnCollide(GameObject go)
    {
        // Collisions count only while homing, so contact during launch is ignored.
        if (state == State.Fly2Destination)
        {
            if (fullDamageRange == 0)
                base.OnCollide(go);
            else
            {
                state = State.Napalm;
                ShowHitEffect(); // visible effect to imply that explosion ok.
            }
        }
    }
    public override void reflected(csUnitBase reflecter)
    {
        // A reflected missile swaps its launcher and target, so it homes back at the unit that
        // fired it.
        csUnitBase u = unitLaucher;
        unitLaucher = unitTarget;
        unitTarget = u;

        base.reflected(reflecter);
    }

}
