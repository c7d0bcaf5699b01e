/*
 * Draws one spec row of the mech upgrade dialog and applies its plus and minus buttons to the
 * dialog's working copy dlg.spec. A click changes the spec and passes the redraw flag on to
 * dlg.bDirty, so the dialog and the row each redraw once in their next Update. From revision 7 on,
 * the buttons are hidden and the row shows only the skin bonus level.
 */
using UnityEngine;

public class csUpgradeLine : csMobileHelper
{
    public UnitSpec.Spec type;
    public csUpgradeMechDialog dlg;

    public csMsText msStatic;
    public csMsText msValue;
    public GameObject btnPlus;
    public GameObject btnMinus;

    Transform bar;

    public override void Start()
    {
        base.Start();
        // The label comes from the '|'-separated spec names, indexed by this row's enum position.
        msStatic.UpdateText(csText.get(csText.Type.GARAGE_UNITSPEC).Split('|')[(int)type]);
        bar = transform.FindChild("Quad:Bar");

        if (csGame.nRevision >= 7)
        {
            btnPlus.SetActive(false);
            btnMinus.SetActive(false);
        }

    }

    bool bDirty = true;
    public void Update()
    {
        if (bDirty)
        {
            bDirty = false;

            int nOrgLv = dlg.spec.GetOrgLevel(type);
            int nBonusLv = dlg.spec.GetSkinBonusLevel(type);

            string strValue;

            if (csGame.nRevision >= 7)
            {
                // In revision 7 and later, the skin bonus alone drives both the text and the bar,
                // shown one higher: bonus 2 gives "Lv.3", and 5 gives "MAX".
                nOrgLv = nBonusLv;
                strValue = nOrgLv == 5 ? "MAX" : string.Format("Lv.{0:D}", nOrgLv + 1);
            }
            else
            {
                // The owned level is shown with the signed bonus appended. For example, level 3
                // with bonus -1 gives "Lv.3-1".
                strValue = nOrgLv == 5 ? "MAX" : string.Format("Lv.{0:D}", nOrgLv);
                if (nBonusLv > 0)
                {
                    strValue += "+" + nBonusLv;
                }
                if (nBonusLv < 0)
                {
                    strValue += nBonusLv.ToString();
                }
            }

            msValue.UpdateText(strValue);

            // Each level is a fifth of the bar, so level 5 fills it.
            bar.renderer.material.SetFloat("_Ratio", nOrgLv * 0.2f);
        }
    }

    public override bool OnClick(int idButton, object param)
    {
        base.OnClick(idButton, param);
        // Cleared first, so the click returns true, and marks the dialog dirty, only when the spec
        // actually changed.
        bDirty = false;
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
                // Minus only undoes upgrades made in this dialog; the level cannot drop below the
                // one in orgSpec.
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
