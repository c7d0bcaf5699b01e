/*
 * Draws either the cooldown or the power row for the skill selected in csUpgradeSkillDialog, and
 * applies its buttons to the dialog's spec copy. The dialog calls SetSkill on every redraw to
 * point the row at Cooldown_0 or Power_0 plus the skill order. Clicks update dlg.spec and pass the
 * redraw flag on to dlg.bDirty. From revision 7 on, the buttons are hidden and only the skin bonus
 * level is shown.
 */
using UnityEngine;

public class csUpgradeSkillLine : csMobileHelper
{
    public UnitSpec.Spec type;
    public csUpgradeSkillDialog dlg;

    public csMsText msStatic;
    public csMsText msValue;
    public GameObject btnPlus;
    public GameObject btnMinus;

    Transform bar;

    public override void Start()
    {
        base.Start();
        
        bar = transform.FindChild("Quad:Bar");

        if(csGame.nRevision >= 7)
        {
            btnPlus.SetActive(false);
            btnMinus.SetActive(false);
        }
    }

    public void SetSkill(bool bCoolTime, int nOrder)
    {
        type = (bCoolTime ? UnitSpec.Spec.Cooldown_0 : UnitSpec.Spec.Power_0) + nOrder;
        // Cooldown rows use the name at Cooldown_0, and power rows the one right after it.
        msStatic.UpdateText(csText.get(csText.Type.GARAGE_UNITSPEC).Split('|')[bCoolTime ? (int)(UnitSpec.Spec.Cooldown_0) : (int)(UnitSpec.Spec.Cooldown_0) + 1]);
        bDirty = true;
    }

    bool bDirty = true;
    public void Update()
    {
        if (bDirty)
        {
            bDirty = false;

            int nOrgLv = dlg.spec.GetOrgLevel(type);
            int nBonusLv = dlg.spec.GetSkinBonusLevel(type);

            if(csGame.nRevision >= 7)
            {
                // In revision 7 and later, the skin bonus takes the place of the level and no
                // extra bonus is appended.
                nOrgLv = nBonusLv;
                nBonusLv = 0;
            }

            // Skill specs top out at 2, shown as "MAX". Otherwise the level is shown one higher,
            // so 1 with a bonus of 1 reads "Lv.2+1".
            string strValue = nOrgLv == 2 ? "MAX" : string.Format("Lv.{0:D}", nOrgLv + 1);

            if (nBonusLv > 0)
            {
                strValue += "+" + nBonusLv;
            }

            if(nBonusLv < 0)
            {
                strValue += nBonusLv.ToString();
            }

            msValue.UpdateText(strValue);

            // Each level is half the bar, so level 2 fills it.
            bar.renderer.material.SetFloat("_Ratio", nOrgLv * .5f);
        }
    }

    public override bool OnClick(int idButton, object param)
    {
        // bDirty is not cleared first, so the return value and dlg.bDirty also report a redraw
        // still pending from SetSkill.
        base.OnClick(idButton, param);

        switch (idButton)
        {
            case 1:
                if (dlg.IsUpgradeAvailable(type, false))
                {
                    dlg.spec.Update(type, 1);
                    bDirty = true;
                }
                break;
            case -1:
                // Minus only undoes upgrades made in this dialog, never going below the level in
                // orgSpec.
                if (dlg.spec.GetOrgLevel(type) > dlg.orgSpec.GetOrgLevel(type))
                {
                    dlg.spec.Update(type, -1);
                    bDirty = true;
                }
                break;
        }
        dlg.bDirty = bDirty;
        return bDirty;
    }
}
