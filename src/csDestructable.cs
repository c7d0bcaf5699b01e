/*
 * Tracks health and a wearing armor layer for a networked object and turns projectile hits into
 * health loss, damage credit and destruction. OnHit records the local contact point and calls
 * OnDamage. OnDamage splits a hit of width × height between armor wear and health loss, then
 * reports the credited damage through OnDamageImflicted and the health loss through
 * OnHealthReduced. When destruction happens, a sync sender broadcasts it instead of handling it
 * locally. Health and armor are serialized as half floats, and an optional per-attacker damage
 * list picks the assist when a kill happens.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class csDestructable : csSyncObject {

	public float org_HP = 100;
	public  float armor;
	public  float org_AP = 100;
	[HideInInspector] public float health_point;
	[HideInInspector] public float armor_durability;

	protected float _commitHP = 0;
	protected float _commitAP = 0;

	protected Vector3 posContacted;
    /// <summary>
    /// This is an approximation of pi. It scales how much armor durability a hit wears away.
    /// </summary>
    protected const float aFactor = 3.1415950f;

	/// <summary>
	/// This stays null, and recording is off, until EnableDamageMeter is called.
	/// </summary>
	protected List<csDamageMeter> damages = null;

	public float acc_dmg;
	public float acc_hit;

	public override void Start()
	{
		base.Start();
		Reset ();
	}

    public void EnableDamageMeter()
    {
        damages = new List<csDamageMeter>();
    }

	public virtual void Reset()
	{
		health_point = org_HP;
		armor_durability = org_AP;

		ResumeSync ();
	}

	public virtual void OnHit (csProjectile prj)
	{
		posContacted = transform.InverseTransformPoint(prj.posContact);
		OnDamage(prj.ridFrom,prj.dmg_width,prj.dmg_height);
	}

    public virtual bool OnDamage(int ridFrom, float w, float h)
    {
        // An object that is already dead ignores further hits and reports false.
        if (health_point <= 0)
            return false;

        float dmg;
        float dmg_org = w * h;
        float orgAP = armor_durability;

        if (armor > 0 && armor_durability > 0)
		{
			// Armor wear is min(h/armor, 1) × w × pi. For example, with armor 5, w 2 and h 10,
			// 6.28 is worn off. If durability was only 3, w shrinks to 2 × (6.28−3)/6.28 ≈ 1.04
			// and the armor breaks.
			float dmgImpact = Mathf.Min(h/armor,1.0f) * w * aFactor;
			
			if (armor_durability - dmgImpact <= 0) 
			{
				w *= (dmgImpact-armor_durability)/dmgImpact;
				armor_durability = 0;
            }
            else
                armor_durability -= dmgImpact;
        }

        dmg = w * h;
        // Armor that is still intact takes away its rating from the penetration height, so the hit
        // above does 2 × (10−5) = 10 to health. A broken armor passes the full w × h.
        if (armor_durability > 0)
        {
            if (h > armor)
                dmg = w * (h - armor);
            else
                dmg = 0;

        }

        // The credited damage is the health loss capped at the remaining HP plus the part the
        // armor absorbed. The hit above credits 10 + 20 − 10 = 20.
        float dmgEffected = Mathf.Min(dmg, health_point) + dmg_org - dmg;
        if (dmgEffected > 0)
            OnDamageImflicted(dmgEffected,ridFrom);

        OnHealthReduced(dmg,ridFrom);

		// A receiver keeps the armor value it had before the hit and waits for SyncRead to supply
		// it.
		if (isSyncReceiver)
            armor_durability = orgAP;
			
		return true;
	}

	protected  void OnDamageImflicted(float dmgImflict,int ridFrom)
	{
        if (damages != null)
            RecordDamage(ridFrom, dmgImflict);

        acc_dmg += dmgImflict;
        // Only positive RIDs are credited to the arena's damage totals.
        if (ridFrom > 0)
        {
            csArena.theArena.RecordDamageDeal(ridFrom,dmgImflict);
        }
	}

	protected  void OnHealthReduced(float dmg,int ridFrom)
	{
		// Receivers never lower their own health, because their value comes from the sender
		// through SyncRead.
		if (dmg > 0 && !isSyncReceiver) 
		{
			if (health_point > 0) 
			{
				health_point -= dmg;
				if (health_point <= 0) 
				{
					health_point = 0.0f;
					if (isSyncSender)
					{
						PauseSync();
						csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed,RID,ridFrom);
					} else
						OnDestroyed(ridFrom);
				}
			} 
		}
	}

    public virtual void OnDestroyed(int byRID)
    {
    }

	public override bool IsSyncRequired ()
	{
		return base.IsSyncRequired() || health_point != _commitHP ;
	}

	public override void OnCommitted ()
	{
		base.OnCommitted ();
		_commitHP = health_point;
	}

	public override void SyncRead (ref csNetwork.typeSerialized sync)
	{
		base.SyncRead (ref sync);

		if (sync.Length >= 2 && health_point>0)
			this.health_point = sync.GetHalf();

		if (sync.Length >= 2 && health_point>0)
            this.armor_durability = sync.GetHalf();
	}

	public override void SyncWrite (ref BinaryWriter bw)
	{
		base.SyncWrite (ref bw);
		// Health is written as a half float, and armor is added only from revision 3, so SyncRead
		// takes each value only when two more bytes remain and the object is still alive.
		if (this.health_point != _commitHP || this.armor_durability != _commitAP) 
		{
			bw.Write(csNetwork.Float2Half(this.health_point));
            if (csGame.nRevision >= 3)
                bw.Write(csNetwork.Float2Half(this.armor_durability));
		}
	}

    public void RecordDamage(int rid, float fImpact)
    {
        if (damages == null)
            return;

        csDamageMeter f = damages.Find(delegate(csDamageMeter obj) { return (obj.RID == rid); });
        // Each attacker has one entry. Repeated hits add to that entry's total instead of adding a
        // new one.
        if (f == null)
            damages.Add(new csDamageMeter(rid, fImpact));
        else
            f.fImpact += fImpact;
    }

    public int FindAssist(int ridKiller)
    {
        if (damages == null)
            return 0;

        int rid = 0;

        // The killer is removed first, so the assist goes to the top remaining damage dealer, or 0
        // when none is left.
        if (ridKiller != 0)
            damages.RemoveAll(delegate(csDamageMeter obj) { return (obj.RID == ridKiller); });

        if (damages.Count > 0)
        {
            // Descending sort, so index 0 holds the largest total. The list is cleared afterwards,
            // so each kill reads it once.
            damages.Sort(delegate(csDamageMeter x, csDamageMeter y) { return y.fImpact.CompareTo(x.fImpact); });
            rid = damages[0].RID;
        }

        damages.Clear();

        return rid;
    }
}
