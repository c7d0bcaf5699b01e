/*
 * Shows one skill of a mech at a time, chosen by nOrder from csGarage.AvailSkills, with either
 * upgrade rows or a research panel. Update compares idMech and nOrder with the last values seen
 * and calls OnSkillChanged on any change. That call picks the panel from IsAvailSkill and, for
 * locked skills, asks the server for research progress. Progress lives in a static table shared by
 * all instances, where -1 means not yet known, and the server callback fills it. Completing
 * research can ask for confirmation, then unlocks the skill and forces the panel choice again.
 */
using UnityEngine;

public class csUpgradeSkillDialog : csDialog
{
    public UnitSpec spec;
    public UnitSpec orgSpec;
    int nOrder;

    public csUpgradeSkillLine cooltime;
    public csUpgradeSkillLine power;
    public Transform iconSkill;
    public csMsText msInfo;
    public csMsText msResarchInfo;
    public GameObject uiUpgrade;
    public GameObject uiResearch;
    public Transform[] tResearchProgress;

    public csSimpleColorLerp lerpComlete;

    /// <summary>
    /// Indexed by skill id. A zero entry means GetSkillStat adds no effect line for that skill.
    /// </summary>
    public static int[] SkillEffect = {
        0, 0, 0, 0, 100,
        0, 100, 0, 100, 100,
        100, 100, 0, 100, 100,
        0, 100, 0, 0, 100,
        0, 100, 100, 0, 0 };

    public int idMech { get; private set; }

    public static csDialog Create(int idMech, UnitSpec spec)
    {
        GameObject objDlg = (GameObject)Instantiate(Resources.Load("UI/pfMCDialog_UpgradeSkill"));
        csUpgradeSkillDialog dialog = objDlg.GetComponent<csUpgradeSkillDialog>();

        dialog.idMech = idMech;
        dialog.orgSpec = spec;
        dialog.spec = new UnitSpec(spec);

        return dialog;
    }

    public void SetSkill(csUnitBase.Skill skill)
    {
        // An unknown skill (negative index) leaves the current selection unchanged.
        int nFound = csGarage.GetSkillIndex(idMech, skill);
        if (nFound >= 0)
        {
            nOrder = nFound;
            bDirty = true;
        }
    }

    public csUnitBase.Skill GetSkill()
    {
        return csGarage.AvailSkills[idMech, nOrder];
    }
    /// <summary>
    /// Starting at -1 makes the first Update call OnSkillChanged once more, even though Start
    /// already did.
    /// </summary>
    int oldMech = -1;
    int oldorder = -1;
    public override void Start()
    {
        base.Start();

        for (int y = 0; y < 5; y++)
        {
            for (int x = 0; x < 6; x++)
            {
                // Every Start marks all progress as unknown, so the first locked skill viewed
                // always triggers a request.
                nResearchProgress[y, x] = -1;
            }
        }

        OnSkillChanged();
        UpdateText();
    }

    public bool bDirty = true;
    public void Update()
    {
        if (oldMech != idMech || oldorder != nOrder)
        {
            oldMech = idMech;
            oldorder = nOrder;
            bDirty = true;
            OnSkillChanged();
        }
        if (bDirty)
        {
            UpdateText();
            bDirty = false;
        }
    }

    void OnSkillChanged()
    {
        if (csGame.theGame.IsAvailSkill(idMech, nOrder))
        {
            uiUpgrade.SetActive(true);
            uiResearch.SetActive(false);
        }
        else
        {
            uiUpgrade.SetActive(false);
            uiResearch.SetActive(true);
            // A request goes out when the last one is more than 60 seconds old or this cell is
            // still unknown.
            if (tmRequested < Time.realtimeSinceStartup - 60 || nResearchProgress[idMech, nOrder] == -1)
            {
                tmRequested = Time.realtimeSinceStartup;
                csGame.theGame.ShowWait(true);
                csGame.theGame.RequestResearchStatus(idMech, nOrder, (csTextFile src) =>
                {
                    csGame.theGame.ShowWait(false);
                    int nArg2 = src.getIntArg(2);
                    // The reply carries its own cell: the high 16 bits are the mech and the low 16
                    // bits the order. For example, (2 << 16) | 3 fills [2, 3]. A late reply
                    // therefore lands in the right cell even after the selection has moved.
                    nResearchProgress[(nArg2 >> 16), (nArg2 & 0xFFFF)] = src.getIntArg(3);
                    bDirty = true;
                });
            }
        }
    }

    private void UpdateText()
    {
        UpdateUpgradeText();
        if (uiResearch.activeSelf)
        {
            UpdateResearchText();
        }
    }

    public static string GetSkillName(int idMech, csUnitBase.Skill skill, UnitSpec spec = null)
    {
        int nFound = csGarage.GetSkillIndex(idMech, skill);
        // The skill name comes from the '/'-separated list at position skill. With a spec, the
        // power level is appended, shown one higher than stored.
        string strSkill = csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[(int)skill];
        if (spec != null)
        {
            strSkill += "\nLv." + (1 + spec.GetOrgLevel(UnitSpec.Spec.Power_0 + nFound));
        }
        return strSkill;
    }

    public string GetSkillStat()
    {
        int skill = (int)csGarage.AvailSkills[idMech, nOrder];
        int nCharges = csUnitBase.SkillAccCount[skill];
        int nEffect;

        float modPower = spec.GetTotal(UnitSpec.Spec.Power_0 + nOrder);
        if (nCharges > 1)
        {
            // Each 0.1 of power above 1.0 adds one to the count, rounded as csUnitBase counts
            // the mech's charges. For example, a modifier of 1.3 adds 3.
            nCharges += Mathf.RoundToInt((modPower - 1) * 10);
        }
        float engaging;
        string msg = string.Empty;
        string[] format = csText.get(csText.Type.GARAGE_UNITSKILLINFO).Split('/');

        // Cooldown modifiers divide the base time. For example, 20 with a modifier of 1.25 shows
        // 16.
        float tCool = csUnitBase.SkillCoolTime[skill] / spec.GetTotal(UnitSpec.Spec.Cooldown_0 + nOrder);

        msg = string.Format(format[0], tCool);
        // Engaging scales with the power modifier, and the line is shown only when the result is
        // positive.
        engaging = csUnitBase.SkillEngaging[skill] * modPower;
        if (engaging > 0) msg += "\n" + string.Format(format[1], engaging);
        if (nCharges > 1) msg += "\n" + string.Format(format[2], nCharges);
        nEffect = (int)(modPower * SkillEffect[skill]);
        if (nEffect > 0) msg += "\n" + string.Format(format[3], GetEffectRatio(skill, modPower));
        return msg;
    }

    int GetEffectRatio(int iSkill, float fModifier)
    {
        // Each 0.1 of modifier above 1 adds one whole step. For example, 1.1 gives mod_bonus 2.
        float mod_bonus = (fModifier - 1) * 10f + 1f;

        switch ((csUnitBase.Skill)iSkill)
        {
            // For a modifier of 1.1 (mod_bonus 2), the repair skills use 2, MeltDown uses (2 - 1)
            // * 0.25 + 1 = 1.25, and AreaAttackBoost uses 1.5 * 2 = 3 in revision 0 or 1 + 0.5 * 2
            // = 2 otherwise. Other skills keep the raw modifier.
            case csUnitBase.Skill.AreaDotRepair:
            case csUnitBase.Skill.DropMedKit:
            case csUnitBase.Skill.RepairSelf:
                fModifier = mod_bonus;
                break;
            case csUnitBase.Skill.MeltDown:
                fModifier = (mod_bonus - 1) * 0.25f + 1f;
                break;
            case csUnitBase.Skill.AreaAttackBoost:
                if (csGame.nRevision == 0)
                {
                    fModifier = 1.50f * mod_bonus;
                }
                else
                {
                    fModifier = 1.0f + 0.50f * mod_bonus;
                }
                break;
            default:
                break;
        }

        // Truncated to an integer. With a table entry of 100, the repair case above gives 200.
        return (int)(fModifier * SkillEffect[iSkill]);
    }

    private void UpdateUpgradeText()
    {
        int nPriceDiff = (spec.GetTotalPrice() - orgSpec.GetTotalPrice());

        int iSkill = (int)csGarage.AvailSkills[idMech, nOrder];

        // Both rows are re-pointed at the current order on every redraw, so they follow the
        // cycling buttons.
        cooltime.SetSkill(true, nOrder);
        power.SetSkill(false, nOrder);

        iconSkill.renderer.material.mainTexture = (Texture)csControl.texSkills[iSkill];

        if (csGame.nRevision >= 7)
        {
            // From revision 7 on, the title level comes from the skin bonus rather than the owned
            // level; both are shown one higher than stored.
            msTitle.UpdateText(csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[iSkill] + " Lv." + (1 + spec.GetSkinBonusLevel(UnitSpec.Spec.Power_0 + nOrder)));
            if (spec.GetSkinItemID() > 0)
            {
                msMsg.UpdateText(csItemHelper.GetInfo(spec.GetSkinItemID()).lsTitle.ToString());
            }
        }
        else
        {
            msTitle.UpdateText(csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[iSkill] + " Lv." + (1 + spec.GetOrgLevel(UnitSpec.Spec.Power_0 + nOrder)));
            msMsg.UpdateText(string.Format(csText.get(csText.Type.GARAGE_UNIT_UPGRADEINFO), spec.UpgradedCount, csItemHelper.GetSkillPoint((csUnitBase.Type)idMech), nPriceDiff));
        }
        msInfo.UpdateText(GetSkillStat());
    }

    public bool IsUpgradeAvailable(UnitSpec.Spec type, bool bGoldCheck)
    {
        if (csGame.nRevision >= 7)
        {
            return false;
        }

        return csUpgradeMechDialog.IsUpgradeAvailable((csUnitBase.Type)idMech, spec, type, bGoldCheck);
    }

    public static bool IsUpgradeAvailable(csUnitBase.Type idMech, UnitSpec Spec)
    {
        if (csGame.nRevision >= 7)
        {
            return false;
        }

        // The largest open skill order (as OnClick walks them) rises by one every 5 levels,
        // clamped to 1..5. For example, level 12 gives (int)4.4 - 1 = 3: orders 0..3.
        int nSkillCount = Mathf.Clamp((int)(csItemHelper.GetLevel(idMech) / 5f + 2) - 1, 1, 5);

        if (Spec != null)
        {
            // Orders 0 through nSkillCount are checked inclusively, each for both its cooldown
            // spec and its power spec.
            for (int i = 0; i <= nSkillCount; i++)
            {
                if (csUpgradeMechDialog.IsUpgradeAvailable(idMech, Spec, (UnitSpec.Spec)(i + (int)UnitSpec.Spec.Cooldown_0), false)) return true;
                if (csUpgradeMechDialog.IsUpgradeAvailable(idMech, Spec, (UnitSpec.Spec)(i + (int)UnitSpec.Spec.Power_0), false)) return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Rows are mech ids 0..4 and columns are skill orders 0..5, which fits nSkillCount being
    /// clamped to at most 5.
    /// </summary>
    static int[,] nResearchProgress = new int[5, 6];
    private static float tmRequested = 0f;

    private void UpdateResearchText()
    {
        int prog = 0;
        // -1 (unknown) and 0 both count as not started, 1 and 2 as in progress, and 3 or more as
        // done, which also starts the flash.
        if (nResearchProgress[idMech, nOrder] > 0)
            prog = 1;
        if (nResearchProgress[idMech, nOrder] >= 3)
        {
            lerpComlete.tAutoFlash = 1;
            prog = 2;
        }

        msResarchInfo.UpdateText(csText.get(csText.Type.RD_PROGRESS).Split('/')[prog]);
        for (int i = 0; i < 3; i++)
        {
            // The three step icons switch on in order. For example, progress 2 lights icons 0 and
            // 1, and -1 lights none.
            tResearchProgress[i].renderer.material.mainTexture = (Texture)Resources.Load("imgRD/" + i + ((i < nResearchProgress[idMech, nOrder]) ? "on" : "off"));
        }
    }

    void OnComplete()
    {
        if (nResearchProgress[idMech, nOrder] >= 3)
        {
            OnTryComplete();
        }
        else
        {
            // Each missing step costs 50. For example, progress 1 asks for 100, and an unknown -1
            // clamps to 3 steps, or 150.
            int nRequired = Mathf.Clamp((3 - nResearchProgress[idMech, nOrder]), 0, 3) * 50;
            Create(this, Vector3.zero, csText.get(csText.Type.RD_COMPLETE), string.Format(csText.get(csText.Type.RD_CONFIRM_COMPLETE), nRequired), new string[] { csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) }, (int result) =>
            {
                // Result 0 is the first button, OK. The callback returns false in both cases.
                if (result == 0)
                {
                    OnTryComplete();
                }
                return false;
            });
        }
    }

    void OnTryComplete()
    {
        csGame.theGame.ShowWait(true);
        csGame.theGame.RequestResearchComplete(idMech, nOrder, (csTextFile asp) =>
        {
            // A non-positive argument 3 means the balance was too low. Otherwise, Purchased is
            // updated only when scene 8 can be read.
            if (asp.getIntArg(3) <= 0)
            {
                OnNotEnoughMS();
            }
            else
            {
                if (asp.readScene(8))
                {
                    csGame.my.Purchased = asp.getIntArg(0);
                }

                OnResearchCompleted();
            }
            // The wait indicator is hidden after either outcome.
            csGame.theGame.ShowWait(false);
        });
    }

    void OnNotEnoughMS()
    {
        Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_NOTIFY), csText.get(csText.Type.GARAGE_NOT_ENOUGH_ELRORO), csText.get(csText.Type.OK), null);
    }

    void OnResearchCompleted()
    {
        csGame.theGame.EnableSkill(idMech, nOrder);
        string[] msg = csText.get(csText.Type.RD_CONGRATULATION).Split('/');
        int idSkill = (int)csGarage.AvailSkills[idMech, nOrder];
        Create(this, Vector3.zero, msg[0], string.Format(msg[1], csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[idSkill]), csText.get(csText.Type.OK), null);
        // Resetting oldorder makes the next Update call OnSkillChanged, which now finds the skill
        // available and switches to the upgrade panel.
        oldorder = -1;
        csGarage.theGarage.Refresh();
    }

    public override bool OnClick(int idButton, object param)
    {
        // The same level formula as the static IsUpgradeAvailable, so cycling covers orders 0
        // through nSkillCount.
        int nSkillCount = Mathf.Clamp((int)(csItemHelper.GetLevel((csUnitBase.Type)idMech) / 5f + 2) - 1, 1, 5);
        switch (idButton)
        {
            case 0:
                // This request has no callback, and the code goes on to base.OnClick without
                // waiting for the reply.
                csGame.theGame.RequestSpecUpdate(idMech, spec.ToString(), (spec.GetTotalPrice() - orgSpec.GetTotalPrice()), null);
                break;
            case 777:
                // Research work opens only while progress is below 3; otherwise the click returns
                // false.
                if (nResearchProgress[idMech, nOrder] < 3)
                {
                    csTechWorks.Create(this, idMech, nOrder);
                    return true;
                }
                else
                {
                    return false;
                }
            case 888:
                OnComplete();
                return true;
            case 100:
                if (nOrder > 0)
                {
                    nOrder--;
                }
                else
                {
                    // Wraps from the first order to nSkillCount, and the next button wraps back to
                    // 0.
                    nOrder = nSkillCount;
                }
                bDirty = true;
                return true;
            case 101:
                if (nOrder < nSkillCount)
                {
                    nOrder++;
                }
                else
                {
                    nOrder = 0;
                }
                bDirty = true;
                return true;
            case 999:
                break;
        }
        return base.OnClick(idButton, param);
    }
}
