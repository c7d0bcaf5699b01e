/*
 * Drives a four-wheeled support unit and runs its support skills. NextFrame turns throttle and
 * steering input into motor, brake and steer values on the wheel colliders when the unit is
 * simulated locally. On a sync receiver it estimates wheel speed from the synced velocity instead.
 * It then animates the wheel meshes, engine pitch and gun recoil. DoAction first offers a skill
 * slot to the base class and only then handles the cleanse, repair, medkit, bullet-effect and
 * shield skills; sounds and prefabs are static and shared.
 */
using UnityEngine;

public class csHealer : csUnitBase
{
    /// <summary>
    /// Indices 0 and 1 steer, index 2 decides braking and stopping, and index 3 supplies the rpm,
    /// so at least four colliders are needed.
    /// </summary>
    public WheelCollider[] Wheels;
    /// <summary>
    /// Wheel meshes: the first two are steered through their parent transforms, and the first four
    /// are spun.
    /// </summary>
    public Transform[] tWheels;

    public static AudioClip sndRemoveBuff;
    public static UnityEngine.Object pfRemoveBuff, pfMedKit;

    public override void AdjustCam(SmoothFollowAlign cam)
    {
        base.AdjustCam(cam);
        cam.distance = 9f;
        cam.height = 6f;
        cam.Targetheight = 4f;
    }

    public override void RevisionControl()
    {
        base.RevisionControl();
        // Revision 0 fires every 0.5 s and revision 1 or later every 0.75 s. A negative revision
        // matches neither branch and keeps the base value.
        if (csGame.nRevision == 0)
        {
            GunCoolTime = 0.5f;
        }
        if (csGame.nRevision >= 1)
        {
            GunCoolTime = 0.75f;
        }
    }

    public override void Start()
    {
        maxAngle = 20;
        base.Start();

        ltq = 0;
        dzMuzzle = 0.2226086f;
        MaxXAngleMuzzle = 10;
        dCenter = new Vector3(0, 2, 0);
        rigidbody.centerOfMass = new Vector3(0, 0.5f, 0);

        // Only the clip is checked because all three assets are loaded together by the first
        // instance.
        if (sndRemoveBuff == null)
        {
            sndRemoveBuff = (AudioClip)Resources.Load("Sound/RemoveBuff");
            pfRemoveBuff = Resources.Load("imgEffect/pfRemoveBuff");
            pfMedKit = Resources.Load("Units/pfMedKit");
        }
    }

    public override Vector3 posControlYAxis
    {
        get
        {
            return transform.TransformPoint(0, 1.3f, 2.07f);
        }
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed(byRID);
        for (int idx = 0; idx < Wheels.Length; idx++)
        {
            WheelCollider w = Wheels[idx];
            // Maximum brake torque on every wheel keeps the wreck from rolling.
            w.brakeTorque = float.MaxValue;
        }
    }

    public override bool DoAction(int nAux, Vector3 position)
    {
        // Slots the base class handles end here; only the rest reach the switch.
        if (base.DoAction(nAux, position)) return true;

        GameObject obj;
        float modifier = fAuxModifier[nAux];
        float tDur = tmAuxEngage[nAux];
        // Skill level comes from the slot modifier: 1 gives level 1, and 1.5 gives 0.5 × 10 + 1 =
        // 6.
        int nSkillLevel = (int)((modifier - 1) * 10 + 1);
        switch (typeAux[nAux])
        {
            case Skill.RemoveBuff:
                CreateEffectFX(position, pfRemoveBuff, 0, true);
                // Cleanses enemies of the opposite team within 30 units and strips the caster's
                // own team of bad effects; on revision 0 only nSkillLevel effects are removed,
                // later all of them.
                csArena.theArena.DoAreaEffect(this, new csEffect(Skill.RemoveBuff, RID, tDur, nSkillLevel), !IsRedTeam, 30);
                csArena.theArena.DoAreaEffectRemove(IsRedTeam, transform.position, 30, (csGame.nRevision == 0) ? nSkillLevel : int.MaxValue);
                SkillUsed(nAux, sndRemoveBuff);
                return true;
            case Skill.AreaDotRepair:
                csArena.theArena.DoAreaEffect(this, new csEffect(Skill.AreaDotRepair, RID, tDur, nSkillLevel), IsRedTeam, 30);
                SkillUsed(nAux, null);
                return true;
            case Skill.DropMedKit:
                // The kit appears 4 units behind and 0.5 above the unit in its local frame, facing
                // the same way.
                obj = (GameObject)Instantiate(pfMedKit, transform.TransformPoint(new Vector3(0, 0.5f, -4)), transform.rotation);
                obj.GetComponent<csMedKit>().SetInfo(this, nSkillLevel);
                SkillUsed(nAux, null);
                return true;
            case Skill.MeltDown:
                // This only counts when the effect attaches to a bullet; otherwise it falls
                // through to the illegal sound and false.
                if (AddEffectOnBullet(Skill.MeltDown, RID, tDur, nSkillLevel))
                {
                    SkillUsed(nAux, null);
                    return true;
                }
                break;
            case Skill.AreaShield:
                AddEffect(new csEffect(Skill.AreaShield, RID, tDur, nSkillLevel));
                if (localInput)
                {
                    localInput.SetSkillActivateTime(nAux, tDur);
                }
                SkillUsed(nAux, null);
                return true;
        }
        PlayOneShot(sndIllegal);
        return false;
    }

    public override void NextFrame(float tq, float ang)
    {
        Transform muzzle = tGunMuzzle[0];
        // Recoil: the muzzle slides from z 0 to 0.05 over one cooldown after tmShoot. Lerp clamps,
        // so with a 0.75 s cooldown it sits at 0.025 after 0.375 s and then stays at 0.05.
        muzzle.localPosition = new Vector3(tGunMuzzle[0].localPosition.x, tGunMuzzle[0].localPosition.y, Mathf.Lerp(0, +0.05f, (Time.realtimeSinceStartup - tmShoot) / GunCoolTime));

        float rpm = 0;
        // Input becomes degrees, e.g. 0.5 × 20 = 10.
        ang *= maxAngle;
        if (!isSyncReceiver)
        {
            // Steering without throttle forces forward torque 1 and releases the brake, so the
            // unit turns while creeping forward.
            if (ang != 0 && tq == 0)
            {
                bf = 0;
                tq = ltq = 1;
            }

            // If the reference wheel spins against the requested torque, it brakes with five times
            // BaseTorque; spinning with the torque releases the brake.
            if (Wheels[2].rpm * tq < 0)
            {
                bf = BaseTorque * 5;
            }
            if (Wheels[2].rpm * tq > 0)
            {
                bf = 0;
            }

            // Once braking has stopped the wheel with no vertical input, torque is cleared. Stop
            // is sent only on that first frame, since bf then stays at float.MaxValue.
            if (bf != 0 && Wheels[2].rpm == 0)
            {
                if (netInput != null && netInput.vertical == 0)
                {
                    if (bf != float.MaxValue && isSyncSender)
                    {
                        csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Stop, RID, null);
                    }
                    tq = 0;
                    ltq = 0;
                }
                bf = float.MaxValue;
            }

            for (int idx = 0; idx < Wheels.Length; idx++)
            {
                WheelCollider w = Wheels[idx];
                // With no active brake, each wheel gets GetWheelResist as rolling resistance.
                w.brakeTorque = bf != 0 ? bf : GetWheelResist(w.rpm);
                w.motorTorque = GetActualTorque(w.rpm) * tq;
            }
            Wheels[0].steerAngle = ang;
            Wheels[1].steerAngle = ang;
            rpm = Wheels[3].rpm;
        }
        else
        {
            // Receivers run no wheel physics, so rpm is the synced forward speed over wheel radius
            // times a fixed scale.
            rpm = (Vector3.Dot(_cV, transform.forward) / Wheels[3].radius) * 2.3873f;
        }

        for (int idx = 0; idx < 2; idx++)
        {
            Transform hook = tWheels[idx].parent;
            hook.localEulerAngles = new Vector3(hook.localEulerAngles.x, ang, hook.localEulerAngles.z);
        }
        if (engineSound && csMobileHelper.bEffect)
        {
            // Pitch grows with speed: rpm 100 gives 1.5.
            engineSound.pitch = 1 + Mathf.Abs(rpm) * 0.005f;
        }

        for (int idx = 0; idx < 4; idx++)
        {
            // rpm × 6 converts revolutions per minute to degrees per second.
            tWheels[idx].Rotate(Vector3.right, rpm * 6 * Time.deltaTime);
        }
    }
}
