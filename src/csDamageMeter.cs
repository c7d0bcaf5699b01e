/*
 * Pairs an attacker RID with the damage total that csDestructable.RecordDamage keeps adding to it.
 */
using UnityEngine;

public class csDamageMeter  {

    public csDamageMeter(int RID, float fImpact)
    {
        this.RID = RID;
        this.fImpact = fImpact;
    }
    public int RID;
    public float fImpact;
}
