/*
 * Runs a team's base. It repairs nearby allies early in the match, spawns minion squads on a
 * cooldown, warns the local player, and revives itself 120 s after destruction. Update drives all
 * of this during the combat, demo and test-drive stages. A Spawn action packs lane and squad size
 * into one int that OnStartSpawn unpacks. The SpawnMinions coroutine then calls Spawn once per
 * second, chaining each minion behind the previous one, so the first leads and the rest take
 * formation slots.
 */
using UnityEngine;
using System;
using System.Collections;

public class csHome : csUnitBase
{
    private int nTrack = 0;
    private int nOldWarnLevel = 0;
    /// <summary>
    /// Last minion spawned in the current squad; the next one follows it. It is cleared when each
    /// squad starts.
    /// </summary>
    private csMinionHeli unitElder = null;
    public UnityEngine.Object pfMinion;
    public GameObject Seal;
    public GameObject warfGate;
    public GameObject healEffect;
    private DateTime tRevive = DateTime.MinValue;
    /// <summary>
    /// MinValue makes the first Update in a playing stage spawn at once.
    /// </summary>
    private DateTime tNextSpawn = DateTime.MinValue;
    private int nMinion2Produce = 0;
    private float tWarnCool = 0;
    /// <summary>
    /// Offsets per formation slot, indexed by how many leaders a minion has. Slot 0 is the zero
    /// offset.
    /// </summary>
    private Vector3[] Formation,
                Formation5 = new Vector3[5] {
                    new Vector3(0f, 0f, 0f),
                    new Vector3(1f, 0.2f, -1f), new Vector3(-1f, 0.2f, -1f),
                    new Vector3(2f, 0.4f, -2f), new Vector3(-2f, 0.4f, -2f) },
                Formation4 = new Vector3[4] {
                    new Vector3(0f, 0f, 0f),
                    new Vector3(1f, 0.2f, -1f), new Vector3(-1f, 0.2f, -1f),
                    new Vector3(0f, 0.5f, -2f) };

    public override String ToString()
    {
        return csText.get(csText.Type.UNIT_HOME);
    }

    public override void Start()
    {
        base.Start();
        isDynamic = false;
        dCenter = new Vector3(0, -4, 0);
        warfGate.GetComponent<csRepeatEffect>().SetInfo(this, 0, 1, 1);
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed(byRID);

        // Update calls OnRevive once this time has passed.
        tRevive = DateTime.UtcNow.AddSeconds(120);
        Seal.SetActive(false);
        warfGate.SetActive(true);
        RemoveSmoke(0);
        collider.enabled = false;
    }

    public override bool ProduceDestroyedEffect() { return true; }

    public override void OnRevive()
    {
        // MaxValue keeps the revive check idle until the next destruction sets a real time.
        tRevive = DateTime.MaxValue;
        Seal.SetActive(true);
        warfGate.SetActive(false);
        base.OnRevive();
        collider.enabled = true;
    }

    public override void Reset()
    {
        base.Reset();

        tmAuxCool[0] = 1;
        // The 60 s spawn cooldown is divided by the team's minion boost plus one: boost 1 gives
        // 30, boost 2 gives 20.
        tmAuxCool[1] = 60 / (1 + (bRedTeam ? csArena.nBoostRedMinion : csArena.nBoostBlueMinion));
    }

    public override bool OnDamage(int ridFrom, float w, float h)
    {
        // Only the local player's home warns, at most once every 10 seconds.
        if ((bRedTeam == csArena.bMyTeam) && tWarnCool < Time.time)
        {
            csArena.theArena.AddWarnning(csArena.WarnType.HomeIsUnderAttack, true);
            tWarnCool = Time.time + 10;
        }

        return base.OnDamage(ridFrom, w, h);
    }

    public override bool DoAction(int nAux, Vector3 position)
    {
        switch (typeAux[nAux])
        {
            case Skill.AreaDotRepair:
                // Repair is centred on the home at ground height y 0, with radius 10 and a 1 s
                // effect at level 5.
                csArena.theArena.DoAreaEffect(new Vector3(transform.position.x, 0, transform.position.z), new csEffect(Skill.AreaDotRepair, RID, 1, 5), bRedTeam, 10, false);
                SkillUsed(nAux, null);
                return true;
            case Skill.Spawn:
                // The next lane rotates through 0..2 and is only committed to nTrack in
                // OnStartSpawn, so remote peers get the same lane.
                int nNextTrack = (nTrack + 1) % 3;
                int nSquadSize = 3;
                // The cooldown restarts here even on peers that don't start the squad.
                tNextSpawn = DateTime.UtcNow.AddSeconds(tmAuxCool[1]);
                // Without sync the squad starts at once, and the sync sender broadcasts instead;
                // receivers do nothing here. Example: lane 2 with 3 minions packs to 2 | (3 << 8)
                // = 770.
                if (!isSyncObject)
                {
                    OnStartSpawn(nNextTrack | (nSquadSize << 8));
                }
                else if (isSyncSender)
                {
                    csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.StartSpawn, RID, nNextTrack | (nSquadSize << 8));

                }
                SkillUsed(nAux, null);
                return true;
            default: break;
        }
        PlayOneShot(sndIllegal);
        return false;
    }

    public void OnStartSpawn(int nV)
    {
        nTrack = nV & 0xFF;
        nV >>= 8;
        unitElder = null;
        // An odd squad size picks the five-slot formation and an even one the four-slot; 3 picks
        // Formation5.
        Formation = (nV & 1) == 0 ? Formation4 : Formation5;
        AddEffect(new csEffect(Skill.Spawn, RID, nV, 1));
        nMinion2Produce = nV;
        StartCoroutine("SpawnMinions");
    }

    IEnumerator SpawnMinions()
    {
        // The do-while spawns at least one minion, each with the next lower RID. For 3 it spawns,
        // waits 1 s, and repeats until the counter reaches 0.
        do
        {
            Spawn(--csArena.usedMinonRID);
            yield return new WaitForSeconds(1);
        } while (--nMinion2Produce > 0);
    }

    public void Spawn(int ridMinion)
    {
        // complex situation may lead to ridMinion inconsistant with server, splitted from OnStartSpawn()
        if (!isSyncSender)
        {
            csArena.usedMinonRID = ridMinion;
        }

        // The minion appears 8 units below the home.
        csMinionHeli minion = (csMinionHeli)csArena.theArena.SpawnUnit(bRedTeam, null, pfMinion, transform.position + new Vector3(0, -8, 0), transform.rotation);
        minion.SetTrack(nTrack);
        minion.RID = ridMinion;
        if (isSyncObject)
        {
            minion.isClient = isSyncReceiver;
            minion.EnableSync(minion);
        }
        // Followers link to the previous minion and take the slot for their chain depth: the
        // second minion gets Formation[1], the third Formation[2].
        if (unitElder != null)
        {
            minion.unitLeader = unitElder;
            unitElder.unitFollower = minion;
            minion.vFormation = Formation[minion.CountElder()];
        }
        else
        {
            // Only the squad's first minion, its leader, is strengthened.
            StrengthenMinion(minion, 5);
        }
        unitElder = minion;

        csArena.theArena.RegisterOnMap(minion, true);
    }

    private void StrengthenMinion(csMinionHeli m, float fModifier)
    {
        // With modifier 5: scale ×3, AP ×5, HP ×2, armor ×5, and gun power and piercing ×3.5.
        m.transform.localScale *= fModifier * 0.6f;
        m.org_AP *= fModifier;
        m.org_HP *= fModifier * 0.4f;
        m.armor *= fModifier;
        m.GunPower *= fModifier * 0.7f;
        m.GunPiercing *= fModifier * 0.7f;
    }

    public void Update()
    {
        if (csArena.theArena.Stage == csArena.StageEnum.Combat || csArena.theArena.Stage == csArena.StageEnum.DemoScene || csArena.theArena.Stage == csArena.StageEnum.TestDrive)
        {
            if (!IsAlive && tRevive < DateTime.UtcNow) OnRevive();
            WatchEnemyMinion();
            // Above 180 s left, repair fires while charges remain. After that, the heal effect is
            // switched off once, with a warning for the local team.
            if (csArena.theArena.fTimeLeft > 180)
            {
                if (nLeftAux[0] > 0) DoAction(0, transform.position);
            }
            else if (healEffect.gameObject.activeSelf)
            {
                if (bRedTeam == csArena.bMyTeam)
                {
                    csArena.theArena.AddWarnning(csArena.WarnType.NoMoreRepair, false);
                }
                healEffect.gameObject.SetActive(false);
            }

            if (tNextSpawn < DateTime.UtcNow) DoAction(1, transform.position);
        }
    }

    private bool AmIWorking(csUnitBase.Skill type)
    {
        // True when any unexpired effect of this type came from this home.
        for (int idx = 0; idx < effects.Count; idx++)
        {
            csEffect eff = (csEffect)effects[idx];
            if (!eff.isExpired && eff.type == type && eff.ridFrom == RID) return true;
        }
        return false;
    }

    public override void NextFrame(float tq, float angle)
    {
        // The home only turns in place, at 30 degrees per second per unit of input; torque is
        // ignored.
        transform.Rotate(Vector3.up, angle * 30 * Time.deltaTime);
    }

    public void WatchEnemyMinion()
    {
        if (bRedTeam != csArena.bMyTeam) return;

        int nLevel = csArena.theArena.GetEnemyMinionValue(posCenter, !bRedTeam);
        // Warns only when the enemy minion level near the home rises above the previous call's
        // level.
        if (nOldWarnLevel < nLevel)
        {
            csArena.theArena.AddWarnning(csArena.WarnType.MinionApproaching, true);
        }
        nOldWarnLevel = nLevel;
    }
}
