/*
 * Drives a wheeled unit that must stop and unfold before it can launch its nuke skill. deployState
 * moves from Truck to Wait4Stop, where NextFrame brakes until the truck is nearly still, then
 * disables the component and plays the unfold animation. OnReady2Shoot re-enables it as Nuker, and
 * OnReady2Run re-enables it as Truck after the fold-back started by CancelNuke. While deployed,
 * the local player picks a minimap point, and OnCoordinateReceived either fires straight away or
 * broadcasts a NukeAt event when the unit is network-synced. Any throttle or steering while
 * deployed folds the launcher back.
 */
using UnityEngine;

/// <summary>
/// Truck that must stop and unfold into a launcher before it can fire; deployState tracks the
/// deploy cycle.
/// </summary>
public class csNuker : csUnitBase
{
    /// <summary>
    /// Wheels 0 and 1 steer, wheel 2's rpm sets the braking logic, and wheel 3's rpm drives the
    /// visuals. tWheels needs at least six entries, and the parents of the first two turn with
    /// steering.
    /// </summary>
    public WheelCollider[] Wheels;
    public Transform[] tWheels;
    public Transform tMissilePod;

    enum State
    {
        Truck,
        Wait4Stop,
        Transform2Nuker,
        Nuker,
        Transform2Truck,
    }
    State deployState;
    Vector3 posGroundZero;

    public GameObject aniBody;

    /// <summary>
    /// The aux slot that started the nuke. Its charge count and modifier are read when the target
    /// arrives and when firing.
    /// </summary>
    int nUsingAux;

    public override void AdjustCam(SmoothFollowAlign cam)
    {
        base.AdjustCam(cam);
        cam.distance = 12;
        cam.height = 8;
        cam.Targetheight = 4;
    }

    public override void Start()
    {
        maxAngle = 20;
        base.Start();
        ltq = 0;
        dzMuzzle = 0.3f;
        MaxXAngleMuzzle = 10;
        dCenter = new Vector3(0, 1.71f, 0);
        rigidbody.centerOfMass = new Vector3(0, -0.1f, 0);
    }

    public override Vector3 posControlYAxis
    {
        get { return transform.TransformPoint(0, 1.71f, 2.2f); }
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed( byRID);
        // Locks every wheel so the wreck does not roll.
        foreach (WheelCollider Wheel in Wheels)
            Wheel.brakeTorque = float.MaxValue;
    }

    public override bool DoAction(int nAux, Vector3 position)
    {
        // When the base class consumes the action, a deployed launcher is folded back first.
        if (base.DoAction(nAux, position))
        {
            if (deployState == State.Nuker)
                CancelNuke();
            return true;
        }

        switch (typeAux[nAux])
        {
            case Skill.Nuke:
                NukeThem(nAux);
                break;
            default:
                PlayOneShot(sndIllegal);
                return false;
        }
        return true;
    }
    private void NukeThem(int nAux)
    {
        nUsingAux = nAux;
        // From Truck, this starts waiting to stop. When already deployed, it asks for a target
        // again. Any other state, including mid-animation, cancels.
        switch (deployState)
        {
            case State.Truck:
                deployState = State.Wait4Stop;
                break;
            case State.Nuker:
                OnReady2Shoot();
                break;
            default:
                CancelNuke();
                break;
        }
    }

    void CancelNuke()
    {
        deployState = State.Transform2Truck;
        if (localInput)
            localInput.CancelMinimap();
        // Stays disabled during the fold-back animation until OnReady2Run turns it on again.
        enabled = false;
        csMobileHelper.ShowAnimation(aniBody, "NUKER2015_ANI_02_BACK", true);
        if (csMobileHelper.bEffect)
            tMissilePod.audio.Play();
        ResetCam();
    }

	public void OnCoordinateReceived (Vector3 pos) 
	{
        // The point is ignored while the unit is disabled or out of charges. A sync receiver does
        // nothing here, and only the sender broadcasts.
        if (!enabled || nLeftAux[nUsingAux] <= 0) return;
        posGroundZero = pos;
        if (!isSyncObject)
        {
            ShootNuke();
            SkillUsed(nUsingAux, null);
        }
        else if (isSyncSender)
        {
            _CommitSync(true);
            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.NukeAt, RID, pos);
        }
	}

    csNuclearMissile ShootNuke()
    {
        GameObject go = (GameObject)Instantiate(csArena.ResourceLoad("Units/Projectile/", "pfNuclearMissile"));
        go.layer = IsRedTeam ? (int)Layer.RedBullet : (int)Layer.BlueBullet;
        // Parenting to the pod makes the missile's launch-height check relative to the pod. The
        // missile unparents itself once it passes that height.
        go.transform.parent = tMissilePod;
        go.transform.position = tMissilePod.position;
        go.transform.localRotation = Quaternion.identity;
        csNuclearMissile cnm = go.GetComponent<csNuclearMissile>();
        cnm.SetInfo(this, posGroundZero, fAuxModifier[nUsingAux]);

        csArena.theArena.AddNuclearWarnning();

        // The camera follows the missile until its impact calls ResetCam on this unit.
        if (localInput)
            camFollow.target = go.transform;
        return cnm;
    }

   public void OnReady2Shoot()
    {
        enabled = true;
        deployState = State.Nuker;
        if (localInput)
        {
            // The state still becomes Nuker, but no target is requested when the unit is dead or
            // out of charges.
            if (!IsAlive || nLeftAux[nUsingAux] <= 0)
                return;
            localInput.GetCoorinate(new csControl.OnMinimap_Clicked(OnCoordinateReceived));
        }
    }

    /// <summary>
    /// Fires at the given point and consumes a charge without the enabled or charge checks that
    /// OnCoordinateReceived makes.
    /// </summary>
    public void ShootNuke(Vector3 position)
    {
        posGroundZero = position;
        ShootNuke();
        SkillUsed(nUsingAux, null);
    }

    public void OnReady2Run()
    {
        enabled = true;
        deployState = State.Truck;
    }

    public override void NextFrame(float tq, float ang)
    {
        switch (deployState)
        {
            case State.Transform2Nuker:
            case State.Transform2Truck:
                return;
            case State.Nuker:
                // Any throttle or steering input cancels the deployed launcher.
                if (tq != 0 || ang != 0)
                {
                    CancelNuke();
                }
                return;
            case State.Wait4Stop:
                // While affected by Rush, the truck keeps waiting and does not brake itself.
                if (IsSuffering(Skill.Rush)) 
                    return;
                
                // Above 0.1 speed it calls Stop and ignores steering, then falls through to the
                // wheel code below. At or below that speed it starts unfolding.
                if (_velocity > 0.1f)
                {
                    ang = 0;
                    Stop();
                }
                else
                {
                    enabled = false;
                    deployState = State.Transform2Nuker;
                    csMobileHelper.ShowAnimation(aniBody, "NUKER2015_ANI_01_READY", true);
                    if (csMobileHelper.bEffect)
                        tMissilePod.audio.Play();
                }
                break;
            default:
                break;
        }
        // Turns the input into a steer angle. With maxAngle 20, an input of 0.5 gives 10 degrees.
        ang *= maxAngle;
        float fSpeed;
        if (!isSyncReceiver)
        {
            // Steering with no throttle applies forward torque so the truck can still turn.
            if (ang != 0 && tq == 0)
            {
                bf = 0;
                tq = ltq = 1;
            }

            // If wheel rpm and torque have opposite signs, the driver is reversing direction, so
            // brakes at five times BaseTorque are applied first. Matching signs release the
            // brakes.
            if (Wheels[2].rpm * tq < 0)
                bf = BaseTorque * 5;

            if (Wheels[2].rpm * tq > 0)
                bf = 0;
            // Once the braked wheel has stopped, the brake locks at MaxValue. With no vertical net
            // input, it also zeroes the torque, and a sync sender sends Stop only on the first
            // frame of the lock.
            if (bf != 0 && Wheels[2].rpm == 0)
            {
                if (netInput != null && netInput.vertical == 0)
                {
                    if (bf != float.MaxValue && isSyncSender)
                        csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Stop, RID);
                    tq = 0;
                    ltq = 0;
                }
                bf = float.MaxValue;
            }

            for (int i = 0; i < Wheels.Length; i++)
            {
                WheelCollider Wheel = Wheels[i];
                // An explicit brake takes priority. Otherwise the rpm-based rolling resistance is
                // used.
                Wheel.brakeTorque = bf != 0 ? bf : GetWheelResist(Wheel.rpm);
                Wheel.motorTorque = GetActualTorque(Wheel.rpm) * tq;
            }
            Wheels[0].steerAngle = Wheels[1].steerAngle = ang;
            fSpeed = Wheels[3].rpm;
        }
        else { fSpeed = Vector3.Dot(_cV, transform.forward) / Wheels[3].radius * 2.3873f; }

        // rotate the front wheels
        for (int i = 0; i < 2; i++)
        {
            Transform tW = tWheels[i].parent;
            tW.localEulerAngles = new Vector3(tW.localEulerAngles.x, ang, tW.localEulerAngles.z);
        }

        // play the engine sound
        if (engineSound && csMobileHelper.bEffect)
        engineSound.pitch = 1f + (Mathf.Abs(fSpeed) * 0.005f);

        // Multiplying rpm by 6 converts it to degrees per second, so 10 rpm spins each wheel mesh
        // 60 degrees per second.
        for (int i=0; i < 6; i++)
            tWheels[i].transform.Rotate(Vector3.right, fSpeed * 6 * Time.deltaTime);
    }
}
