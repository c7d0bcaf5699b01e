/*
 * Controls a unit with one front and one back wheel collider and runs its area-slow, cloaking,
 * mine and bullet-effect skills. NextFrame follows the same brake-and-stop scheme as csHealer,
 * using the back wheel as reference. It drives both wheels with 1.75 times the normal torque, then
 * animates the wheel meshes, engine pitch and gun recoil. It also lowers the centre of mass as
 * wheel speed grows. Static sounds and prefabs are loaded once, by the first instance's Start.
 */
using UnityEngine;

public class csMezzer : csUnitBase 
{
    public WheelCollider WheelFront;
    public WheelCollider WheelBack;
    public Transform tWF;
    public Transform tWR;
    public Transform tWB;

    public static AudioClip sndAreaSlow, sndCloaking;
    public static UnityEngine.Object pfMine, pfAreaSlow;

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
        if (csGame.nRevision == 0)
        {
            org_AP = 30f;
            armor = 2f;
        }
        if (csGame.nRevision >= 1)
        {
            org_AP = 50f;
            armor = 5f;
        }
    }

    public override void Start()
    {
        maxAngle = 17.5f;
        base.Start();

        rigidbody.solverIterationCount = 10;
        // This is only the starting value; NextFrame overwrites it every frame from wheel speed.
        rigidbody.centerOfMass = new Vector3(0, -0.1f, 0);
        dzMuzzle = 0.5f;
        MaxXAngleMuzzle = 20;
        dCenter = new Vector3(0, 1.3f, 0);

        if (sndAreaSlow == null)
        {
            sndAreaSlow = (AudioClip)Resources.Load("Sound/AreaSlow");
            sndCloaking = (AudioClip)Resources.Load("Sound/Cloaking");
            pfMine = Resources.Load("Units/pfMine");
            pfAreaSlow = Resources.Load("imgEffect/pfAreaSlow");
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
        WheelFront.brakeTorque = WheelBack.brakeTorque = float.MaxValue;
    }

    public override bool DoAction(int nAux, Vector3 position)
    {
        // Slots the base class handles end here.
        if (base.DoAction(nAux, position)) return true;

        GameObject obj;
        float modifier = fAuxModifier[nAux];
        float tDur = tmAuxEngage[nAux];
        // Skill level from the modifier: 1 gives 1, and 1.5 gives 6.
        int nSkillLevel = (int)((modifier - 1) * 10 + 1);
        switch (typeAux[nAux])
        {
            case Skill.AreaSlow:
                // The field is raised 2 units above the target point and tinted translucent red or
                // blue by team, with alpha 0.2.
                obj = CreateEffectFX(position + 2 * Vector3.up, pfAreaSlow, 1, true);
                obj.renderer.material.SetColor("_TintColor",
                    IsRedTeam ? new Color(1f, 0f, 0f, 0.2f) : new Color(0f, 0f, 1f, 0.2f));
                // The last argument is 15 from revision 3 on, and 1 before.
                obj.GetComponent<csRepeatEffect>().SetInfo(this, tDur,
                    nSkillLevel,
                    (csGame.nRevision >= 3) ? 15 : 1);
                SkillUsed(nAux, sndAreaSlow);
                return true;
            case Skill.Cloaking:
                AddEffect(new csEffect(Skill.Cloaking, RID, tDur, nSkillLevel));
                if (localInput)
                {
                    localInput.SetSkillActivateTime(nAux, tDur);
                }
                SkillUsed(nAux, sndCloaking);
                return true;
            case Skill.Mine:
                obj = (GameObject)Instantiate(pfMine, position, Quaternion.identity);
                // Mines get the raw modifier and the target point rather than the integer skill
                // level.
                obj.GetComponent<csMine>().SetInfo(this, modifier, position);
                SkillUsed(nAux, null);
                return true;
            case Skill.LockDownShot:
                // Both shot skills only count when the effect attaches to a bullet; otherwise they
                // end in the illegal sound and false.
                if (AddEffectOnBullet(Skill.LockDownShot, RID, tDur, nSkillLevel))
                {
                    SkillUsed(nAux, null);
                    return true;
                }
                break;
            case Skill.ConfuseShot:
                if (AddEffectOnBullet(Skill.ConfuseShot, RID, tDur, nSkillLevel))
                {
                    SkillUsed(nAux, null);
                    return true;
                }
                break;
            default: break;
        }
        PlayOneShot(sndIllegal);
        return false;
    }

    public override void NextFrame(float tq, float ang)
    {
        ang *= maxAngle;
        float rpm = 0;
        if (!isSyncReceiver)
        {
            // Steering with no throttle forces forward torque, so the unit turns while creeping
            // forward.
            if (ang != 0 && tq == 0)
            {
                bf = 0;
                tq = ltq = 1;
            }

            // The back wheel turning against the requested torque brakes with 5 × BaseTorque;
            // turning with it releases the brake.
            if (WheelBack.rpm * tq < 0)
            {
                bf = BaseTorque * 5;
            }
            if (WheelBack.rpm * tq > 0)
            {
                bf = 0;
            }

            // When stopped by braking with no vertical input, torque is cleared and Stop is sent
            // once. bf then stays at float.MaxValue to hold the unit.
            if (bf != 0 && WheelBack.rpm == 0)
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
            
            if (bf == 0)
            {
                WheelFront.brakeTorque = GetWheelResist(WheelFront.rpm);
                WheelBack.brakeTorque = GetWheelResist(WheelBack.rpm);
            }
            else
            {
                WheelFront.brakeTorque = WheelBack.brakeTorque = bf;
            }
            // Both wheels are driven, each with 1.75 times GetActualTorque.
            WheelFront.motorTorque = GetActualTorque(WheelFront.rpm) * 1.75f * tq;
            WheelBack.motorTorque = GetActualTorque(WheelBack.rpm) * 1.75f * tq;

            rpm = WheelBack.rpm;
        }
        else
        {
            // Receivers take the synced forward speed over wheel radius, times a fixed scale.
            rpm = Vector3.Dot(_cV, transform.forward) / WheelBack.radius * 3.8197f;
        }

        // Steering and wheel visuals run on every peer, receivers included.
        WheelFront.steerAngle = ang;
        tWB.localRotation = Quaternion.AngleAxis(ang, Vector3.up);
        tWF.Rotate(Vector3.right, rpm * 6 * Time.deltaTime);
        tWR.Rotate(Vector3.right, rpm * 6 * Time.deltaTime);
        if (engineSound && csMobileHelper.bEffect)
        {
            // rpm 100 gives pitch 0.9 + 0.3 = 1.2.
            engineSound.pitch = 0.9f + Mathf.Abs(rpm * 0.003f);
        }
        // The muzzle slides from z 0.1 to 0.23 over one cooldown after a shot, clamped at both
        // ends.
        tGunMuzzle[0].localPosition = new Vector3(tGunMuzzle[0].localPosition.x, tGunMuzzle[0].localPosition.y, Mathf.Lerp(0.1f,0.23f,(Time.realtimeSinceStartup - tmShoot) / GunCoolTime));

        // The centre of mass drops with speed: y = 0.1 − 0.5 × (1 − 1/(1 + rpm²)). So rpm 0 gives
        // 0.1, rpm 1 gives −0.15, and high rpm tends to −0.4.
        rigidbody.centerOfMass = new Vector3(0, 0.1f - 0.5f * (1 - 1 / (1 + rpm * rpm)), 0);
    }
}
