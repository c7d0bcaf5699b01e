/*
 * Moves a flying minion by translating its transform each AutomaticUpdate rather than with wheel
 * physics. Without a target, a chain head follows its lane's checkpoints and a follower flies to a
 * formation slot behind the head. With a target, it flies toward it and hovers once within 70% of
 * gun range. Paths are a straight line unless the ground layer blocks it, otherwise NavMesh
 * corners with heights blended toward the goal, and a stuck timer forces replanning. Leader and
 * follower links are rewired on death, and a unit under the Score effect climbs away.
 */
using UnityEngine;
using System;

public class csMinionHeli : csUnitBase
{
    private Vector3 vTarget;
    /// <summary>
    /// Cruising height above lane points. Start adds the slot's y, so slot (1, 0.2, −1) flies at
    /// 5.2.
    /// </summary>
    public float yDefault = 5;
    public Vector3 vFormation = Vector3.zero;
    public csMinionHeli unitLeader = null, unitFollower = null;
    /// <summary>
    /// Fixed rpm passed to GetActualTorque to size the flight speed.
    /// </summary>
    private float rpm = 30;
    /// <summary>
    /// nCheckPoint indexes the lane point being approached, and nCorner indexes path.
    /// </summary>
    public int nTrack = 1, nCheckPoint = -1;
    public Transform tHalo;
    private bool bFollowPath = true;
    private Vector3[] path;
    public int nCorner = 0;
    private Vector3 posStuck;
    private float tStuck = 0;
    /// <summary>
    /// Velocity returned again on the frame a path ends; it starts at (0, −9.81, 0).
    /// </summary>
    private Vector3 vLast = new Vector3(0, -9.81f, 0);
    private csUnitBase oldTarget = null;
    private NavMeshPath navPath = new NavMeshPath();

    public override String ToString()
    {
        // Units with armor above 2 are named as leaders.
        return csText.get(armor > 2 ? csText.Type.UNIT_MINION_LEADER : csText.Type.UNIT_MINION);
    }

    public void SetTrack(int nTrack)
    {
        this.nTrack = nTrack;
        // A new lane restarts at its first checkpoint and first path corner.
        nCorner = nCheckPoint = 0;
    }

    private Vector3 GetNextCheckPoint(int idx)
    {
        return csArena.theArena.GetTrackPosition(nTrack, idx, bRedTeam) + new Vector3(0, yDefault, 0);
    }

    public csMinionHeli GetLeader()
    {
        // Follows leader links up to the head of the chain.
        return (unitLeader != null) ? unitLeader.GetLeader() : this;
    }

    public int CountElder()
    {
        // Number of leaders above this unit, which is also its formation slot index.
        int nCount = 0;
        csMinionHeli unit = this;
        while (unit.unitLeader != null)
        {
            nCount++;
            unit = unit.unitLeader;
        }
        return nCount;
    }

    public void ShiftFormation(Vector3 newVFormation)
    {
        // Hands its current slot down before taking the new one, so each follower moves up a slot.
        // In chain A, B, C, B calling this with its own slot gives C B's slot.
        if (unitFollower != null) unitFollower.ShiftFormation(vFormation);
        vFormation = newVFormation;
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed(byRID);

        // Passing its own slot moves the chain below forward. The follower then inherits this
        // unit's leader and checkpoint.
        ShiftFormation(vFormation);
        if (unitFollower != null)
        {
            unitFollower.unitLeader = unitLeader;
            unitFollower.nCheckPoint = nCheckPoint;
        }
        if (unitLeader != null)
        {
            unitLeader.unitFollower = unitFollower;
        }

        // With no killer RID the body is parked: default layer, kinematic, no gravity, and
        // GunPower 0, so FixedUpdate lifts it away.
        if (byRID == 0)
        {
            gameObject.layer = LayerMask.NameToLayer("Default");
            SetTeam(transform);
            GunPower = 0;
            PauseSync();
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
            isDynamic = false;
        }
        else
        {
            csUnitBase target = csArena.theArena.GetUnit(byRID);
            // Otherwise the killer, if found, is credited with a minion kill.
            if (target != null) target.nMinionKill++;
        }

        // A unit still holding gun power falls under gravity from rest.
        if (GunPower > 0)
        {
            rigidbody.useGravity = true;
            rigidbody.isKinematic = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.centerOfMass = Vector3.zero;
        }
        Destroy(gameObject, 3);

    }

    public override void Start()
    {
        base.Start();

        rigidbody.centerOfMass = new Vector3(0, -10, 0);

        vTarget = transform.position;
        dCenter = new Vector3(0, 0.6f, 0);
        yDefault += vFormation.y;
        // Receivers move on their own once sync data is older than this.
        constSyncDuration = 0.33f;

    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // A live unit under Score on a non-receiving peer loses its health and gun power. The
        // server, unless waiting for results, commits sync and sends Score with the team flag and
        // armor, then Destroyed with killer 0.
        if (GunPower > 0 && IsSuffering(Skill.Score) && !isSyncReceiver)
        {
            health_point = 0;
            GunPower = 0;
            if (csArena.bAmIServer && csArena.theArena.Stage != csArena.StageEnum.Wait4Result)
            {
                _CommitSync(true);
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Score, bRedTeam ? 1 : 0, (int)armor);
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed, RID, 0);

            }
            PauseSync();
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
            isDynamic = false;
        }

        // Zero gun power makes the unit rise 14 units per second. The sync endpoints follow it, so
        // no correction pulls it back.
        if (GunPower == 0)
        {
            transform.Translate(14 * Vector3.up * Time.deltaTime, Space.World);
            _eP = transform.position;
            _cV = Vector3.zero;
        }
    }

    public override void AutomaticUpdate()
    {
        if (GunPower > 0)
        {
            vLast = (unitTarget == null) ? FollowPath() : FollowTarget();
            // Receivers move only after 0.33 s without sync, resetting both sync positions to the
            // result.
            if (!isSyncReceiver)
            {
                transform.Translate(vLast * Time.deltaTime, Space.World);
            }
            else if (Time.time - lastSynchronizationTime > constSyncDuration)
            {
                transform.Translate(vLast * Time.deltaTime, Space.World);
                _sP = _eP = transform.position;
                _cV = Vector3.zero;
            }
        }
    }

    void OnArrived()
    {
        // Only a lane-following head advances the checkpoint; followers and chasers just replan.
        if (unitLeader == null && bFollowPath)
        {
            nCheckPoint++;
        }
        RecalcPath();
    }

    private float _2DMagnitude(Vector3 v)
    {
        return Mathf.Sqrt(v.x * v.x + v.z * v.z);
    }
    private void CalculatePath(Vector3 vGoal)
    {
        // A direct line is used unless it hits the ground, otherwise a NavMesh route is taken.
        if (Physics.Linecast(transform.position, vGoal, 1 << (int)Layer.Ground))
        {
            // Area mask 1 limits the NavMesh query; the resulting corners become path.
            NavMesh.CalculatePath(transform.position, vGoal, 1, navPath);
            path = navPath.corners;
            if (path.Length > 0)
            {
                // Corner heights are blended from the current height toward the goal's, and the
                // first corner keeps the current height.
                float dY = vGoal.y - transform.position.y;
                float dFull = 0, d1 = 0;
                Vector3 d1st = path[0];
                // dFull sums each corner's horizontal distance from the first corner, and d1 adds
                // the same terms corner by corner, so the last corner lands on the goal height.
                // Distances 3 and 5 give dFull 8 and heights start + 3/8·dY, then start + dY.
                for (int idx = 1; idx < path.Length; idx++)
                {
                    dFull += _2DMagnitude(path[idx] - d1st);
                }

                path[0].y = transform.position.y;
                for (int idx = 1; idx < path.Length; idx++)
                {
                    d1 += _2DMagnitude(path[idx] - d1st);
                    // If every corner shares the first corner's horizontal position, height steps
                    // by index over the corner count.
                    if (dFull == 0)
                    {
                        path[idx].y = transform.position.y + (float)idx / (float)path.Length * dY;
                    }
                    else
                    {
                        path[idx].y = transform.position.y + dY * d1 / dFull;
                    }
                }
                return;
            }
        }
        // A clear line, or a query with no corners, means flying straight to the goal.
        path = new Vector3[1] { vGoal };
    }

    private Vector3 FindNextCheckPoint()
    {
        // Scans lane segments from the current checkpoint, returns the nearest candidate point,
        // and sets nCheckPoint to that segment's start.
        Vector3 vA, vB, vG, vCandidate, vF = transform.position, nextPos = vF;
        float fNext = float.MaxValue, fLengthNext;
        int _nCheckPoint = nCheckPoint;
        bool bFlag = true;
        while (bFlag)
        {
            vA = GetNextCheckPoint(_nCheckPoint);
            vB = GetNextCheckPoint(_nCheckPoint + 1);
            vG = vB - vA;
            // The scan ends at the first index whose next lane point equals it. That point, raised
            // to at least the current height, is the last candidate.
            if (vB == vA)
            {
                vA.y = Mathf.Max(vA.y, vF.y);
                vB.y = Mathf.Max(vB.y, vF.y);
                vCandidate = vA;
                bFlag = false;
            }
            else
            {
                // rate is the cosine between the direction to the unit and the segment. At 0 or
                // below it picks the start, at 1 the end, and in between that fraction of the
                // segment, e.g. 0.5 gives the midpoint.
                float rate = Vector3.Dot((vF - vA).normalized, vG.normalized);
                if (rate <= 0)
                {
                    vCandidate = vA;
                }
                else if (rate >= 1)
                {
                    vCandidate = vB;
                }
                else
                {
                    vCandidate = vG * rate + vA;
                }
            }

            fLengthNext = (vCandidate - vF).magnitude;
            if (fLengthNext < fNext)
            {
                fNext = fLengthNext;
                nextPos = vCandidate;
                nCheckPoint = _nCheckPoint;
            }

            _nCheckPoint++;
        }
        return nextPos;
    }

    private void RecalcPath()
    {
        // Replanning resets stuck tracking and restarts at the first corner.
        tStuck = 0;
        posStuck = transform.position;
        nCorner = 0;
        if (unitTarget != null)
        {
            bFollowPath = false;
            // The chase goal is the target's centre, never below cruising height.
            vTarget = new Vector3(unitTarget.posCenter.x, Mathf.Max(yDefault, unitTarget.posCenter.y), unitTarget.posCenter.z);
            CalculatePath(vTarget);
        }
        else
        {
            unitTarget = null;

            if (unitLeader != null)
            {
                bFollowPath = false;
                csMinionHeli leader = GetLeader();
                vTarget = leader.transform.position;
                // Followers aim at their slot tripled and rotated into the head's frame: slot (1,
                // 0.2, −1) lies at (3, 0.6, −3). They also copy the head's checkpoint.
                vTarget += leader.transform.rotation * (vFormation * 3);
                nCheckPoint = leader.nCheckPoint;
            }
            else
            {
                vTarget = FindNextCheckPoint();
                bFollowPath = true;
            }
            CalculatePath(vTarget);
        }
    }

    private Vector3 FollowPath()
    {
        // Moving less than about 0.32 units (0.1 squared) in a frame adds to the stuck time, which
        // accumulates until replanning; 1 s forces a replan.
        if (path != null
            && (posStuck - transform.position).sqrMagnitude < 0.1f)
        {
            tStuck += Time.deltaTime;
        }
        posStuck = transform.position;

        if (path == null || tStuck >= 1)
        {
            RecalcPath();
        }
        else
        {
            Vector3 vCorner;
            NavMeshHit hit;
            // Skips ahead past every corner the NavMesh shows reachable without obstruction.
            while (nCorner < path.Length - 1 && !NavMesh.Raycast(transform.position, path[nCorner + 1], out hit, NavMesh.AllAreas))
            {
                nCorner++;
            }
            if (path.Length > nCorner)
            {

                float fSpeed = 1;
                vCorner = path[nCorner];
                Vector3 vDis = (vCorner - transform.position);
                float fSq = vDis.sqrMagnitude;
                // Within 1 unit of a corner it advances. Past the last corner, OnArrived replans
                // and the previous velocity is kept this frame.
                if (fSq <= 1)
                {
                    nCorner++;
                    if (nCorner >= path.Length)
                    {
                        OnArrived();
                        return vLast;
                    }
                    else
                    {
                        vCorner = path[nCorner];
                        vDis = (vCorner - transform.position);
                        fSq = vDis.sqrMagnitude;
                    }
                }
                // While chasing, the unit hovers once within 0.7 of gun range (0.49 squared).
                if (bFollowPath
                    || unitTarget == null
                    || (unitTarget != null && fSq >= Gun_Range * Gun_Range * 0.49f))
                {
                    if (unitLeader != null)
                    {
                        // Followers slow near their slot: squared distance 1 gives 0.75 speed, and
                        // 3 or more gives 1.5.
                        fSpeed = Mathf.Lerp(0, 1.5f, 0.5f * fSq);
                    }
                    if (vDis.x != 0 || vDis.z != 0)
                    {
                        transform.rotation = Quaternion.LookRotation(new Vector3(vDis.x, 0, vDis.z));
                    }
                    // Faces the corner horizontally; speed is GetActualTorque at the fixed rpm ×
                    // fSpeed × 100 / mass.
                    return vDis.normalized * GetActualTorque(rpm) * fSpeed * 100 / rigidbody.mass;
                }
            }
        }
        return Vector3.zero;
    }

    private Vector3 FollowTarget()
    {
        // Dead or undetected targets are dropped, so the next replan goes back to lane or
        // formation.
        if (unitTarget == null || !unitTarget.IsAlive || !unitTarget.IsDetected)
        {
            unitTarget = null;
        }

        // Any change of target, including losing it, replans once.
        if (oldTarget != unitTarget)
        {
            RecalcPath();
        }
        oldTarget = unitTarget;

        return FollowPath();
    }

}
