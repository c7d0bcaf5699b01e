/*
 * Edits a mech's base specs on a copy of its UnitSpec and sends the result to the server. Create
 * keeps the given spec as orgSpec and a copy as spec. csUpgradeLine rows change the copy and set
 * bDirty, and Update then redraws the hexagon chart and the text. Price differences are always the
 * copy's total minus the original's. Confirming sends the copy's string and that difference, and
 * closes only in the server callback.
 */
using UnityEngine;

public class csUpgradeMechDialog : csDialog
{
    public UnitSpec spec;
    public UnitSpec orgSpec;
    public csMsText msButton;
    public csHexaInfo hexaSpec;
    public csGarage garage;

    public int idMech { get; private set; }

    public static csDialog Create(int idMech, UnitSpec spec)
    {
        GameObject objDlg = (GameObject)Instantiate(Resources.Load("UI/pfMCDialog_Upgrade"));
        csUpgradeMechDialog dialog = objDlg.GetComponent<csUpgradeMechDialog>();

        dialog.idMech = idMech;
        dialog.orgSpec = spec;
        // The copy is the one edited, so orgSpec stays as the baseline for price differences and
        // for the minus limit in csUpgradeLine.
        dialog.spec = new UnitSpec(spec);

        return dialog;
    }

    public override void Start()
    {
        base.Start();
        bDirty = true;
    }

    public bool bDirty = true;
    public void Update()
    {
        if (bDirty)
        {
            ShowHexaSpec(spec);
            UpdateText();
            bDirty = false;
        }
    }

    private void UpdateText()
    {
        int nPriceDiff = (spec.GetTotalPrice() - orgSpec.GetTotalPrice());

        // The mech's name is taken from the '/'-separated list at position idMech, followed by the
        // spec's name tag.
        msTitle.UpdateText(csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[idMech] + spec.NameTag());

        if (csGame.nRevision >= 7)
        {
            // Without a skin item, the revision 7 message is left as it was.
            if (spec.GetSkinItemID() > 0)
            {
                msMsg.UpdateText(csItemHelper.GetInfo(spec.GetSkinItemID()).lsTitle.ToString());
            }
        }
        else
        {
            // The upgrade info is filled with the upgrades used, the mech's skill point cap and
            // the price difference.
            msMsg.UpdateText(string.Format(csText.get(csText.Type.GARAGE_UNIT_UPGRADEINFO), spec.UpgradedCount, csItemHelper.GetSkillPoint((csUnitBase.Type)idMech), nPriceDiff));
        }
    }

    public bool IsUpgradeAvailable(UnitSpec.Spec type, bool bGoldCheck)
    {
        if (csGame.nRevision >= 7)
        {
            return false;
        }

        return IsUpgradeAvailable((csUnitBase.Type)idMech, spec, type, bGoldCheck);
    }

    /// <summary>
    /// True if any spec from AP through EnginePower could take one more level, ignoring gold.
    /// </summary>
    public static bool IsUpgradeAvailable(csUnitBase.Type idMech, UnitSpec Spec)
    {
        if (csGame.nRevision >= 7)
        {
            return false;
        }

        if (Spec != null)
        {
            for (int i = (int)UnitSpec.Spec.AP; i <= (int)UnitSpec.Spec.EnginePower; i++)
            {
                if (IsUpgradeAvailable(idMech, Spec, (UnitSpec.Spec)i, false)) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks, in order: the revision, the skill points (a cap of 10 with 10 used fails), then the
    /// gold if asked (a price equal to the gold also fails), then the level cap. Specs before
    /// Cooldown_0 stop at level 5, and the skill specs at or after Cooldown_0 stop at level 2.
    /// </summary>
    public static bool IsUpgradeAvailable(csUnitBase.Type idMech, UnitSpec Spec, UnitSpec.Spec type, bool bGoldCheck)
    {
        if (csGame.nRevision >= 7)
        {
            return false;
        }

        int nCap = csItemHelper.GetSkillPoint(idMech);
        int nUsed = Spec.UpgradedCount;
        int nLv = Spec.GetOrgLevel(type);

        if (nCap <= nUsed) return false;

        if (bGoldCheck && Spec.GetNextUpgradePrice(type) >= csGame.my.Gold) return false;

        if ((int)type < (int)UnitSpec.Spec.Cooldown_0)
        {
            if (nLv >= 5) return false;
        }
        else
        {
            if (nLv >= 2) return false;
        }
        return true;

    }

    void ShowHexaSpec(UnitSpec spec)
    {
        hexaSpec.gameObject.SetActive(spec != null);

        if (spec == null)
        {
            return;
        }

        // Each axis is the focused unit's normalized value scaled by the spec's total for that
        // axis.
        hexaSpec.SetRatio(0, _GetMaxRatio(UnitSpec.Spec.AP) * spec.GetTotal(UnitSpec.Spec.AP));
        hexaSpec.SetRatio(1, _GetMaxRatio(UnitSpec.Spec.HP) * spec.GetTotal(UnitSpec.Spec.HP));
        hexaSpec.SetRatio(2, _GetMaxRatio(UnitSpec.Spec.GunPowerHeight) * spec.GetTotal(UnitSpec.Spec.GunPowerHeight));
        hexaSpec.SetRatio(3, _GetMaxRatio(UnitSpec.Spec.GunPowerWidth) * spec.GetTotal(UnitSpec.Spec.GunPowerWidth));
        hexaSpec.SetRatio(4, _GetMaxRatio(UnitSpec.Spec.GunCoolTime) * spec.GetTotal(UnitSpec.Spec.GunCoolTime));
        hexaSpec.SetRatio(5, _GetMaxRatio(UnitSpec.Spec.EnginePower) * spec.GetTotal(UnitSpec.Spec.EnginePower));

        hexaSpec.UpdateSpec();
    }

    float _GetMaxRatio(UnitSpec.Spec type)
    {
        float max = 0;
        float value = 0;
        // The largest value among all garage units is the reference for the focused unit.
        foreach (csUnitBase unit in garage.units)
        {
            value = _GetValue(unit, type);
            if (value > max)
            {
                max = value;
            }
        }
        // The square root spreads small values apart, and 0.9 keeps the axis short of the edge.
        // For example, a focused value of 25 against a maximum of 100 gives sqrt(0.25) * 0.9 =
        // 0.45.
        return Mathf.Sqrt(_GetValue(garage.unitFocused, type) / max) * 0.9f;
    }

    float _GetValue(csUnitBase unit, UnitSpec.Spec type)
    {
        switch (type)
        {
            case UnitSpec.Spec.AP:
                // AP is weighted by armor. The cool time is inverted so a shorter one scores
                // higher, and engine power is measured per unit of mass. Any other type scores 0.
                return unit.org_AP * unit.armor;
            case UnitSpec.Spec.HP:
                return unit.org_HP;
            case UnitSpec.Spec.GunPowerHeight:
                return unit.GunPiercing;
            case UnitSpec.Spec.GunPowerWidth:
                return unit.GunPower;
            case UnitSpec.Spec.GunCoolTime:
                return 1f / unit.GunCoolTime;
            case UnitSpec.Spec.EnginePower:
                return unit.HorsePower / unit.transform.rigidbody.mass;
        }
        return 0;
    }

    public override bool OnClick(int idButton, object param)
    {
        switch(idButton)
        {
            case 0:
                // The cost is the price difference between the edited and the original spec.
                int nRequiredSP = spec.GetTotalPrice() - orgSpec.GetTotalPrice();
                csGame.theGame.RequestSpecUpdate(idMech, spec.ToString(), nRequiredSP, (int idItem) => 
                {
                    // The user info is refreshed and the dialog closed only after the server
                    // replies. Any button other than 0 or 999 returns true without reaching
                    // base.OnClick.
                    garage.UpdateUserInfo();
                    base.OnClick(idButton, param);
                });
                break;
            case 999:
                return base.OnClick(idButton, param);
        }
        return true;
    }
}
