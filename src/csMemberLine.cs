/*
 * Builds one row of the match result board, with eight bars for distance, hits, damage, kills,
 * assists, deaths, gold and experience. The static MaxValue array holds the best value in each
 * column; NewRecord resets it and sets the member count, and FindMax raises the first six columns
 * for each unit. Each row's Start scales its bars against those maxima, so FindMax must run for
 * every unit before any row starts. A row with no unit shows the column headers. A row with a unit
 * also works out its gold and experience reward and, for the local player, grants achievements and
 * reports the bonus.
 */
using UnityEngine;
using System;

public class csMemberLine : MonoBehaviour
{
    public csUnitBase unit;
    public Transform    Photo;
    public Transform    myBar;
    public Transform    boosterExp;
    public Transform    boosterGold;
    public csMsText      msName;
    public Transform[]  Bar;

    private bool bWinner;
    private float nGold;
    private float nExp;
    /// <summary>
    /// Counts the columns where this row holds the maximum, starting from 1; a winning row adds 2,
    /// and the total drives the rewards.
    /// </summary>
    private int n1st;

    private Material matBlue;
    public csMaterialShift noise;


    /// <summary>
    /// Slots 0–5 hold stat maxima set by FindMax; slots 6 and 7 grow only as rows run UpdateBar, so
    /// those ratios depend on which rows have started.
    /// </summary>
    public static float[] MaxValue = new float[8];
    public static int nTotal = 1;
    public static void NewRecord(int nMember)
    {
        for (int i = 0; i < MaxValue.Length; i++)
            MaxValue[i] = 0;
        nTotal = nMember;
    }

    public static void FindMax(csUnitBase unit)
    {
        UpdateMax(0, unit.acc_moved);
        UpdateMax(1, unit.acc_hit);
        UpdateMax(2, unit.acc_dmg);
        UpdateMax(3, unit.nKill);
        UpdateMax(4, unit.nAssist);
        // Deaths are inverted so that fewer is better: 0 deaths gives 1, and 3 deaths gives 0.25.
        UpdateMax(5, 1f / (unit.nDeath + 1));
    }


    private static void UpdateMax(int nIndex, float fValue)
    {
        if (MaxValue[nIndex] < fValue)
            MaxValue[nIndex] = fValue;
    }

    public static csMemberLine Create(Transform parent, Vector3 localPosition, csUnitBase unit, bool bWinner)
    {
        GameObject newObj = Instantiate(Resources.Load("Arena/pfMemberLine")) as GameObject;
        csMemberLine line = newObj.GetComponent<csMemberLine>();
        line.unit = unit;
        line.bWinner = bWinner;

        newObj.transform.parent = parent;
        newObj.transform.localPosition = localPosition;
        return line;
    }


	// Use this for initialization
    void Start()
    {
        if (unit == null)
        {
            // The header text must hold eight '/'-separated labels.
            string[] strHeaders = csText.get(csText.Type.ARENA_RESULT_TAP).Split(new char[] { '/' });
            for (int i = 0; i < 8; i++)
            {
                csMsText t = Bar[i].GetComponent<csMsText>();
                t.UpdateText(strHeaders[i]);
            }
            return;
        }

        if (!unit.bRedTeam)
        {
            matBlue = Resources.Load("Garage/InfoBar_Blue") as Material;
        }


        myBar.gameObject.SetActive(unit.RID == csGame.my.RID);

        n1st = 1;
        UpdateBar(0, unit.acc_moved);
        UpdateBar(1, unit.acc_hit);
        UpdateBar(2, unit.acc_dmg);
        UpdateBar(3, unit.nKill);
        UpdateBar(4, unit.nAssist);
        UpdateBar(5, 1 / (float)(unit.nDeath + 1));

        // The member count scales rewards; 10 members give 1.0.
        float fTotal = 0.5f + nTotal * 0.05f;
        if (bWinner)
            n1st += 2;
        // With n1st 3 and fTotal 1.0, gold is 3·1·50+50 = 200 and exp is 9·1·10·3+50 = 320, each
        // clamped to 50–500.
        nGold =  Mathf.Clamp(n1st * fTotal * 50 + 50,50,500);
        nExp = Mathf.Clamp(n1st * n1st * fTotal * nTotal * 3 + 50,50,500);
        // A unit that moved 100 or less, or hit 50 or less, earns nothing.
        if (unit.acc_moved <= 100 || unit.acc_hit <= 50)
            nGold = nExp = 0;

        if ((unit.info.flagBooster & (int)player.Booster.GoldDouble) != 0)
        {
            // The booster doubles after the clamp, so gold can reach 1000.
            nGold *= 2.0f;
            boosterGold.gameObject.SetActive(true);
        }
        else
            boosterGold.gameObject.SetActive(false);

        int nWait = 0;
        if (nGold > 0 && unit.RID == csGame.my.RID)
        {
            // Gives 10 for each full 60 of waiting bonus, capped at 50; 185 gives 30. The stored
            // bonus resets so it is paid only once.
            nWait = (int)(csWaitingRoom.waitingBonus / 60) * 10;
            nWait = Mathf.Clamp(nWait, 0, 50);
            csWaitingRoom.waitingBonus = 0;
        }
        // The gold bar shows the base amount with "+wait" appended; the wait bonus joins the total
        // only after the bar is drawn.
        UpdateBar(6, (int)nGold, nWait);
        nGold += nWait; 

        if ((unit.info.flagBooster & (int)player.Booster.ExpDouble) != 0)
        {
            nExp *= 2.0f;
            boosterExp.gameObject.SetActive(true);
        }
        else
            boosterExp.gameObject.SetActive(false);


        if (unit.spec != null)
            nExp *= unit.spec.GetTotal(UnitSpec.Spec.ExpAccel);
        UpdateBar(7, (int)nExp);

        msName.UpdateText(string.Format("Lv. {0:D} {1:S}", (int)unit.info.Level(),unit.info.Name));

        if (unit.info.hasValidFID())
        {
            csGame.theGame.LoadPicture(unit.info.FID, delegate(string fid, Texture texture)
                {
                    if (unit.info.FID == fid)
                    {
                        noise.SetVelocity(0, 0);
                        noise.SetPos(0, 0);
                        Photo.renderer.material.mainTexture = texture;
                    }
                });
        }

        if (unit.RID == csGame.my.RID)
        {
            if (nGold >= 500)
                csAchievement.Open(csAchievement.Type.ACH_GOOD_LUCK);

            if (nWait >= 50)
                csAchievement.Increment(csAchievement.Type.ACH_PATIENCE, 1);

            csGame.theGame.UpdateBonus((int)nGold, (int)nExp, 0, null);
        }

    }

    // value : 0 Distance 1 Hit 2 Dmg 3 Kill 4 Assist 5 inverse(Death) 6 nGold 7 nExp
    void UpdateBar(int nIndex, float fValue, int param = 0)
    {
        // Ties also count (<=), so several rows can each claim first place in a column; a zero
        // value never does.
        if (MaxValue[nIndex] <= fValue && fValue > 0)
        {
            MaxValue[nIndex] = fValue;
            n1st++;
        }
        if (!unit.bRedTeam)
        {
            // Blue rows get their own copy of the blue material for each bar, so ratios set per
            // bar do not overwrite each other.
            Bar[nIndex].renderer.material = (Material)Instantiate(matBlue);
        }
        Bar[nIndex].renderer.material.SetFloat("_Ratio", MaxValue[nIndex] > 0 ? fValue / MaxValue[nIndex] : 0f);


        csMsText t = Bar[nIndex].GetComponentInChildren<csMsText>();
        string strFormat = "{0:D}";
        switch(nIndex)
        {
            case 0 : 
                // Scales the raw distance to km for display; 1000 becomes 1.44 and prints as
                // "1.4Km" through the float argument.
                fValue *= 0.00144f;
                strFormat = "{1:0.0}Km";
                break;
            case 5 :
                // Turns the inverted value back into a death count: 0.25 gives 3.
                fValue = 1.0f / fValue - 1;
                break;
            case 6:
                if (param > 0)
                {
                    t.UpdateText((int)fValue + "+" + param);
                    return;
                }
                break;
        }
        string strResult = string.Format(strFormat, (int)fValue, fValue);
        t.UpdateText(strResult);
    }
}
