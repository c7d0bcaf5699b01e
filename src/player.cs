/*
 * Holds one player's profile as read from csNetwork and derives level and grade from it. Each
 * Receive method reads fields in a fixed order that must match the sender; ReceiveMC also splits
 * the last string on newlines into name, spec, FID and an optional LOC. Equality and hash use RID
 * alone.
 */
using UnityEngine;

public class player {
    public int RID, RP, Avatar, Exp, Purchased = 0, UsedStar = 0, Win, Lose, Gold, idTeam;
    public uint SRDHK;
    public string Name, SPEC, FID, UUID, LOC;
    public int nRank, nLastRank;
    public int flagBooster = 0;
    public enum Booster
    {
        ExpDouble = (1<<0),
        GoldDouble = (1<<1),
        ReviveFaster = (1<<2)
    }
    static string[] strGrade = new string[] { "SS", "S+", "S", "S-", "A+", "A", "A-", "B+", "B", "B-", "C+", "C", "C-", "D+", "D", "D-" };

    public void Receive(csNetwork nt) {
        RID = nt.ReadInt();
        RP = nt.ReadInt();
        Avatar = nt.ReadInt();
        Name = nt.ReadString(0);
    }

    public void ReceiveEx(csNetwork nt) {
        RID = nt.ReadInt();
        RP = nt.ReadInt();
        Avatar = nt.ReadInt();
        Exp = nt.ReadInt();
        Name = nt.ReadString(0);
    }

    public void ReceiveMC( csNetwork nt ) {
        RID = nt.ReadInt();
        RP = nt.ReadInt();
        Avatar = nt.ReadInt();
        Exp = nt.ReadInt();
        idTeam = nt.ReadInt();
        SRDHK = (uint)nt.ReadInt();
        string[] Name_Spec_FID = nt.ReadString(0).Split('\n');
        if( Name_Spec_FID != null ) {
            Name = Name_Spec_FID[0];
            SPEC = Name_Spec_FID[1];
            FID = Name_Spec_FID[2];
            if (Name_Spec_FID.Length > 3)
            {
                LOC = Name_Spec_FID[3];
            }				
        }
    }

    public string Grade() {
        return (Level() < 5f) ? "R" : Grade(SRDHK);
    }

    /// <summary>
    /// Five 6-bit fields at bits 0, 6, 12, 18 and 24 each count as deranked when 2 or less; one or
    /// more caps the best grade at S+, three at A+, five at B+. The index from bits 26 up is
    /// clamped between that cap and 15, so index 0 with two deranked fields gives S+.
    /// </summary>
    public static string Grade( uint SRDHK ) {
        int nDerank = 0, nGradeLimit = 0, i;
        for (i = 0; i <= 24; i += 6) { if ((((SRDHK >> i) & 0x3F) <= 2)) ++nDerank; }
        if (nDerank >= 1) nGradeLimit = 1;
        if (nDerank >= 3) nGradeLimit = 4;
        if (nDerank >= 5) nGradeLimit = 7;
        return strGrade[Mathf.Clamp(((int)(SRDHK>>26))&0xFF, nGradeLimit, 15)];
    }

    public float Level() {
        // Log base 1.3 of (Exp+1300)/1000: Exp 0 gives 1, and level 5 needs about 2413 Exp, below
        // which Grade returns R.
        return Mathf.Log( (Exp + 1300.0f) / 1000.0f ) / Mathf.Log(1.3f);
    }

    public static float CalcLevel( int nExp ) {
        return Mathf.Log((nExp + 1300.0f) / 1000.0f) / Mathf.Log(1.3f);
    }

	public override bool Equals(object obj)
	{
        return ((player)obj).RID == RID;
    }

    public bool hasValidFID()
    {
        return FID != null && FID.Length > 0;
    }

	public override int GetHashCode()
	{
		return RID.GetHashCode ();
	}

    public static int GetLevel( int Exp ) {
        return (int)(Mathf.Log((Exp + 1300.0f) / 1000.0f) / Mathf.Log(1.3f));
    }

    public void Reset() {
        Win = Lose = Purchased = UsedStar = 0;
        RP = 1000;
    }
}
