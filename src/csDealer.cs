/*
 * Drives a walking unit whose movement comes from a single wheel collider and whose skill fires a
 * volley of homing napalm missiles. NextFrame runs every frame: it releases pending napalm shots,
 * turns throttle and steering into brake and motor torque, moves the body, and keeps the walk
 * animation in step with the wheel. DoAction starts a volley by picking targets and adding a timed
 * Scorch effect. NextFrame then counts nNapalmLeft down while that effect lasts, and each count
 * goes through ExhaleNapalm to ExhaleNaplm, which launches one pooled csGuidedMissile. Stats
 * depend on csGame.nRevision and are applied in RevisionControl.
 */
using UnityEngine;

public class csDealer : csUnitBase
{
	const float stopFrame = 0.6f;
	public WheelCollider wheelEngine;
	public Transform tGunYAxis = null;
	public GameObject pfNapalm = null;
	public Transform[] outlets;

	int nNapalmLeft;
	int nOutletOrder = 0;

	int nScorchingAux;

	public csUnitBase[] targets = null;

	public AnimationState walkState = null;

    public override void AdjustCam(SmoothFollowAlign cam)
    {
        base.AdjustCam(cam);
        cam.distance = 13f;
        cam.height = 9f;
        cam.Targetheight = 6f;
    }
	/// <summary>
	/// Death locks the wheel brake at float.MaxValue, freezes the walk clip, and cancels any napalm
	/// shots still pending.
	/// </summary>
	public override void OnDestroyed (int byRID)
	{
		base.OnDestroyed (byRID);
        wheelEngine.brakeTorque = float.MaxValue;
		animation["dam_dealer_walk"].speed = 0f;
        nNapalmLeft = 0;
	}

    public override void RevisionControl()
    {
        base.RevisionControl();
        if (csGame.nRevision == 0)
        {
            GunPower = 2.75f;
            GunPiercing = 1f;
            // SkillCoolTime is read through the class name, so this cooldown is a class-level
            // value that every unit shares, not one for this Dealer alone.
            csUnitBase.SkillCoolTime[(int)csUnitBase.Skill.Scorch] = 15f;
            armor = 5f;
            org_AP = 40f;
        }   
        if (csGame.nRevision >= 1)
        {
            GunPower = 5.50f;
            GunPiercing = 2.75f;
            bQuaternion = true;
            this.transform.Find("Dummy01/Collider").GetComponent<Collider>().material = (PhysicMaterial)Resources.Load("Arena/Physics/craw");
            csUnitBase.SkillCoolTime[(int)csUnitBase.Skill.Scorch] = 12f;
            armor = 6f;
            org_AP = 60f;
        }
        if (csGame.nRevision >= 2)
        {
	    	rigidbody.angularDrag=5;
        }   
    }
	public override void Start()
	{
		maxAngle = 180f;
		base.Start ();
        rigidbody.solverIterationCount = 10;
        dzMuzzle = 0.5f;
        MaxXAngleMuzzle = 0;
        dCenter = new Vector3(0, 5.25f, 0);
		// The clip is held at speed 0 on stopFrame, the standing pose, and NextFrame sets its
		// speed from then on.
		walkState = animation ["dam_dealer_walk"];
		walkState.speed = 0;
		walkState.normalizedTime = stopFrame;
	}

	public override void FindTarget()
	{
		base.FindTarget ();
		// With no target, the turret eases back to face straight ahead at the same 6-per-second
		// rate AimGun uses.
		if (unitTarget==null)
			tGunYAxis.localRotation = Quaternion.Lerp (tGunYAxis.localRotation, Quaternion.identity, Time.deltaTime*6f);
	}
	
	/// <summary>
	/// Only the turret yaw turns toward the target, with the height flattened out. Once it is
	/// within 5 degrees it snaps exactly onto the target and the main gun takes the full 3D
	/// direction, and true means the gun is ready to fire.
	/// </summary>
	public override bool AimGun(csUnitBase target)
	{
		Vector3 to = target.posCenter - tMainGun.position;
		Vector3 toFlat = new Vector3(to.x,0,to.z);

		Quaternion desire = Quaternion.LookRotation(toFlat);

		tGunYAxis.rotation = Quaternion.Lerp(tGunYAxis.rotation, desire, Time.deltaTime*6f);

		if (Mathf.Abs(Mathf.DeltaAngle(tGunYAxis.rotation.eulerAngles.y,desire.eulerAngles.y))<=5f)
		{
			tGunYAxis.rotation = desire;
			tMainGun.rotation = Quaternion.LookRotation(to);
			return true;
		} 
		return false;
	}
	
	public override bool DoAction(int nAux, Vector3 position)
	{
        if (base.DoAction(nAux, position))
            return true;

		switch (typeAux[nAux])
		{
		case Skill.Scorch:
			// A volley already in progress blocks a new one, and the code falls through to the
			// illegal-action sound.
			if (!IsSuffering(Skill.Scorch))
			{
				targets = csArena.theArena.GetTargets(this);
				if (targets.Length > 0)
				{
                    // For example, with 4 targets and 3 charges left, 3 napalms are queued and the
                    // Scorch effect lasts 3 × 0.2 = 0.6.
                    nNapalmLeft = Mathf.Min(targets.Length, nLeftAux[nAux]);
                    AddEffect(new csEffect(Skill.Scorch, RID, nNapalmLeft * 0.2f, 1));
					if (localInput)
						localInput.SetSkillActivateTime (nAux, nNapalmLeft * 0.2f);

					nScorchingAux = nAux;
					return true;
				}
			}
			break;
		}
		
		PlayOneShot(sndIllegal);
		return false;
	}
	
	void ExhaleNapalm(int n)
	{
		if (targets!=null)
		{
			// Shots are numbered from nNapalmLeft-1 down to 0, and nNapalmLeft never exceeds
			// targets.Length, so each target gets one missile. Dead targets are skipped, but their
			// shot is still counted as used.
			csUnitBase unitAimTarget = targets[n%targets.Length];
			
			// A local unit fires directly and a sync sender broadcasts a Napalm event. A sync
			// receiver does nothing here, which leaves the launch to that event.
			if (unitAimTarget.IsAlive)
				if (!isSyncObject)
					ExhaleNaplm (unitAimTarget);
				else if (isSyncSender)
				{
					csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Napalm,RID,unitAimTarget.RID);
				}	
		}
	}

	public void ExhaleNaplm(csUnitBase unitAimTarget)
	{
        // Each missile uses up one charge of the skill slot saved in DoAction and stamps that
        // slot's last-use time.
        nLeftAux[nScorchingAux]--;
        tmAuxUsed[nScorchingAux] = Time.realtimeSinceStartup;

        // Pooled napalm instances are reused when the arena has one, and a new instance is created
        // and registered only when none is free.
        GameObject inst = csArena.theArena.FindInstance(pfNapalm);
		if (inst==null) inst = csArena.theArena.AddInstance(GameObject.Instantiate(pfNapalm) as GameObject);
		inst.transform.position = outlets[nOutletOrder].position;
		// The rotation takes the turret yaw, adds a roll of nOutletOrder degrees that alternates
		// direction by parity, points the missile up, then tilts it 30 degrees, so successive
		// missiles fan out.
		inst.transform.rotation = tGunYAxis.rotation 
			* Quaternion.AngleAxis(nOutletOrder, nOutletOrder%2==0?Vector3.forward:Vector3.back)
			* Quaternion.LookRotation(Vector3.up)
			* Quaternion.AngleAxis(30f, Vector3.right);
			
		// The outlet cycles 0 to 11, so outlets needs at least 12 entries.
		nOutletOrder = (nOutletOrder+1)%12;
		inst.layer = IsRedTeam ? (int)Layer.RedBullet : (int)Layer.BlueBullet;
		csGuidedMissile missile = inst.GetComponent<csGuidedMissile>();
		missile.SetMaxSpeed(MaxPrjSpeed);
		missile.ridFrom = this.RID;
		missile.unitLaucher = this;
		missile.unitTarget = unitAimTarget;
		
		missile.Resume();
	}
	
	public override void NextFrame (float tq,float ang)
	{
		csEffect napalm;
		if (IsSuffering(csUnitBase.Skill.Scorch,out napalm))
		{
			// Shots are released while tDuration × 5 is below the number still pending. With the
			// effect created at nNapalmLeft × 0.2, a shrinking tDuration would release one shot
			// per 0.2 elapsed.
			float tLeft = napalm.tDuration*5.0f;
			while (tLeft<nNapalmLeft && nNapalmLeft>0)
			{
				ExhaleNapalm(--nNapalmLeft);
			}
		}

		ang *= maxAngle;

		// When throttle opposes the wheel's spin, a brake of five times BaseTorque is applied, and
		// when they agree the brake is released. A brake already locked at float.MaxValue is
		// cleared for this frame.
		if (wheelEngine.rpm * tq < 0)
			bf = BaseTorque * 5;

		if (wheelEngine.rpm * tq > 0)
			bf = 0;
		
		if (wheelEngine.brakeTorque == float.MaxValue)
			bf = 0;

		// When braking brings the wheel to rpm 0, the brake locks at float.MaxValue and stored
		// torque is reset. A sync sender broadcasts Stop only on the frame the lock is first
		// applied.
		if (bf!=0 && wheelEngine.rpm==0)
		{
			if (bf!=float.MaxValue && isSyncSender)
				csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Stop,RID,null);

			bf = float.MaxValue;				
			ltq = 0;
		}

		wheelEngine.brakeTorque = bf;
	
		if (bf==0)
		{
			wheelEngine.motorTorque = GetActualTorque(wheelEngine.rpm) * tq;
			wheelEngine.brakeTorque = GetWheelResist(wheelEngine.rpm);
		}

		float animSpeed = 0;
		if (ang!=0)
		{
			// Turning in place plays the walk clip backwards at a rate set by the steering amount.
			animSpeed = -Mathf.Abs(Mathf.Sin(ang)*60.0f);
			if (!isSyncReceiver)
				transform.Rotate((wheelEngine.rpm>=0)?Vector3.up:Vector3.down,ang*Time.deltaTime*0.52f);
		}
		
		if (wheelEngine.rpm!=0)
		{
			if (!isSyncReceiver) 
			{
				// Position comes from rpm × radius × 0.75 per second instead of wheel physics. A
				// sync receiver does not move itself and instead reads its walk speed from the
				// synced velocity _cV.
				transform.Translate(Vector3.forward*wheelEngine.rpm*wheelEngine.radius*5.0f*0.15f*Time.deltaTime,Space.Self);
				walkState.speed = (wheelEngine.rpm)*0.0225f;
			} else {
				walkState.speed = Mathf.Sign(Vector3.Dot(_cV,transform.forward))*(_cV).magnitude/wheelEngine.radius*0.03f;
			}
		} else {
			// 공회전
			walkState.speed = animSpeed * 0.025f;
			if (animSpeed==0f)
			{
				float curFrame = walkState.normalizedTime;
				
				// A negative time is brought into 0..1, so -0.3 and -1.3 both become 0.7.
				if (curFrame < 0) curFrame -= (int)curFrame-1;
				
				float baseFrame = (int)curFrame;
				curFrame -= baseFrame;
				
				// An idle clip settles on the nearest rest pose. A fraction from 0.35 to 0.85
				// heads for stopFrame (0.5 goes to 0.6), and any other fraction heads for 0.1 of
				// the current or the next loop (0.2 goes to 0.1, 0.9 goes to 1.1), at 0.25 per
				// second.
				if ((curFrame > 0.35f)&&(curFrame <= 0.85f))
				{
					baseFrame += stopFrame;
				} else {
					baseFrame += 0.1f + Mathf.Round(curFrame);
				}
				walkState.normalizedTime = Mathf.MoveTowards(curFrame,baseFrame,Time.deltaTime*0.25f);
			}
		}

		if (engineSound && csMobileHelper.bEffect) 
		{
			engineSound.pitch = (0.9f + Mathf.Abs(wheelEngine.rpm) * 0.01f);
		}
	}
}
