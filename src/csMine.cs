using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs a ground mine laid by a unit. Start drops it onto ground below; if there is ground it joins
/// the static mines list and, for the player's team, gets a minimap marker, and if not it destroys
/// itself. Once OnLoaded has set bLoaded, Update detonates it when an opposing unit is within
/// detection range or when Trigger has marked it from a network event. The detonation pushes
/// rigidbodies, applies area damage and removes the mine. OnDestroy takes the mine out of the list,
/// and only SelfDestruct makes it spawn the destruct effect.
/// </summary>
public class csMine : csMobileHelper
{
    private csUnitBase unitMother;
    private float fModifier;

    public Object pfExplode;
    public Object pfDestruct;

    public float fDetectRange = 10;
    public float fExplodeRange = 10;
    public float dmg_W = 200;
    public float dmg_H = 10;

    private bool bLoaded;
    private bool bRedTeam;
    private bool bErased;
    private bool triggered;
    private GameObject goMarker;
    private Vector3 position;

    public static List<csMine> mines = new List<csMine>();

    void OnLoaded()
    {
        bLoaded = true;
    }


    void OnDestroy()
    {
        mines.Remove(this);
        // bErased is set only by SelfDestruct; a normal explosion removes its marker in Update
        // instead.
        if (bErased)
        {
            Instantiate(pfDestruct, transform.position, Quaternion.identity);
            if (goMarker)
                Destroy(goMarker);
        }
        
    }

    /// <summary>
    /// Matches mines by owner RID and by the position given to SetInfo, not by the position after
    /// grounding.
    /// </summary>
    public static void Trigger(int RID, Vector3 position)
    {
        for (int i = 0; i < mines.Count; i++)
        {
            csMine m = mines[i];

            if (m.unitMother != null && m.unitMother.RID == RID && m.position == position)
                m.triggered = true;
        }
    }

    public void SetInfo(csUnitBase unitMother, float fModifier, Vector3 position)
    {
        this.unitMother = unitMother;
        this.fModifier = fModifier;
        bRedTeam = unitMother.IsRedTeam;
        // The stored position serves as the mine's network identity for Trigger and the explode
        // event.
        this.position = position;
    }

    public override void Start()
    {
        base.Start();
        RaycastHit hit;
        // Drops the mine onto the ground within 100 units below; with no ground hit it destroys
        // itself and never enters the list.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up, Vector3.down), out hit, 100, 1 << (int)csUnitBase.Layer.Ground))
        {
            transform.position = hit.point;
            mines.Add(this);
            if (csMobileHelper.bEffect)
                audio.Play();
            if (bRedTeam == csArena.bMyTeam)
                goMarker = csArena.theArena.SetMinimapMarker(transform.position, csArena.MarkerType.Mine);
        }
        else
            Destroy(gameObject);
    }

    public void SelfDestruct(float tAfter)
    {
        enabled = false;
        bErased = true;
        Destroy(gameObject, tAfter);
    }

    // Update is called once per frame
    public void Update()
    {
        if (bLoaded && 
            (csArena.theArena.IsAnybody(transform.position, !bRedTeam, fDetectRange) || triggered))
        {
            // With the default fields and a modifier of 1, the push power is 10·200·10·0.08 =
            // 1600.
            LeaveMeAlone(fExplodeRange * dmg_W * dmg_H * 0.08f * fModifier, fExplodeRange);

            Instantiate(pfExplode, transform.position, Quaternion.identity);
            csArena.theArena.DoAreaHit(unitMother.RID, transform.position, fExplodeRange, dmg_W * fModifier, dmg_H * fModifier);
            if(goMarker) Destroy(goMarker);
            // Only a locally detected explosion is broadcast, so a mine set off by Trigger does
            // not send the event again.
            if(!triggered) 
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.MineExplode, unitMother.RID, position);

            Destroy(gameObject);
        }
    }

    void LeaveMeAlone(float power, float radius)
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, radius, (1 << (int)csUnitBase.Layer.RedTeam) | (1 << (int)csUnitBase.Layer.BlueTeam));
        foreach (Collider c in cols)
        {
            if (c == null) continue;
            // Immune units are not pushed.
            if(c.attachedRigidbody != null && !c.attachedRigidbody.gameObject.GetComponent<csUnitBase>().IsImumme)
                c.attachedRigidbody.AddExplosionForce(power, transform.position, radius, 3.0F, ForceMode.Impulse);
        }       
    }
}
