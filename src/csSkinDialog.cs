/*
 * Lets the player cycle through the skins they own for one unit and apply one. Create loads the
 * prefab and stores the root and the unit. Start builds the static skin list and finds the index
 * of the current skin, kept both as the cursor nOrder and as orgSkin. The previous and next
 * buttons move nOrder and set bDirty, so the next Update redraws the title and the spec text once.
 * Applying a changed skin sends the spec to the server and closes the dialog only when the reply
 * arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class csSkinDialog : csDialog
{
    protected static string strDialogPrefab = "UI/pfMCDialog_SkinChange";

    public static csDialog Create(MonoBehaviour root, csUnitBase unitFocused)
    {
        GameObject objDlg = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
        csSkinDialog dialog = objDlg.GetComponent<csSkinDialog>();

        dialog.root = root;

        dialog.unitFocused = unitFocused;
        
        return dialog;
    }

    public Transform iconSkill;
    public csMsText txtApply;

    /// <summary>
    /// Static, so every instance shares one list. Each Start replaces it with the skins owned for
    /// its own unit.
    /// </summary>
    public static List<ShopItem> skins;
    public csUnitBase unitFocused;

    public override void Start()
    {
        base.Start();

        skins = csItemHelper.GetSkinFromHaving(unitFocused.unitTag);

        iconSkill.renderer.material.mainTexture = csPlayerInfo.GetIcon((int)unitFocused.unitTag + 3);

        for (int i = 0; i < skins.Count; i++)
        {
            // The default material's name must parse as an integer skin id. If no skin matches,
            // nOrder keeps 0; if several match, the last one wins.
            if (skins[i].id == int.Parse(unitFocused.matDefault.name))
            {
                nOrder = i;
            }
        }
        // orgSkin is what OnClick compares against to decide whether a server request is needed,
        // and it is the skin restored when the request fails.
        orgSkin = nOrder;

    }

    bool bDirty = true;
    public void Update()
    {
        if (bDirty)
        {
            UpdateText();
            bDirty = false;
        }
    }

    void UpdateText()
    {
        ShopItem item = csItemHelper.GetInfo(skins[nOrder].id);
        msTitle.UpdateText(item.lsTitle.ToString());
        // With only one owned skin, the message says there is no other skin instead of listing
        // spec changes.
        msMsg.UpdateText(skins.Count == 1 ? csText.get(csText.Type.GARAGE_NO_ANOTHERSKIN) : MakeReadableString(item.lsInfo.ToString()));
    }

    public static string MakeReadableString(string strSkinSpec)
    {
        if (strSkinSpec == null || strSkinSpec.Length == 0) return string.Empty;

        string strInfo = string.Empty;

        // The lookup table has one slot per UnitSpec.Spec value, so idSpec can index it directly
        // by enum position.
        string[] strSpec = new string[System.Enum.GetValues(typeof(UnitSpec.Spec)).Length];
        string[] strSpecName = csText.get(csText.Type.GARAGE_UNITSPEC).Split('|');

        for (int i = 0; i < 6; i++)
        {
            strSpec[i] = strSpecName[i];
            // Entries past the six base specs are per skill: the name of skill i followed by the
            // cooldown label or, for Power entries, by the label just after it.
            strSpec[i + (int)UnitSpec.Spec.Cooldown_0] = csGarage.theGarage.GetFocusedUnitSkillName(i) + " " + strSpecName[(int)UnitSpec.Spec.Cooldown_0];
            strSpec[i + (int)UnitSpec.Spec.Power_0] = csGarage.theGarage.GetFocusedUnitSkillName(i) + " " + strSpecName[(int)UnitSpec.Spec.Cooldown_0 + 1];
        }

        // Each pair of characters is one spec change. The first character minus 65 picks the spec
        // ('A' is 0, clamped to 0..18). 99 minus the second character gives the level change,
        // clamped to -5..5. For example, "Ab" yields strSpec[0] followed by "+1", and "Ae" yields
        // strSpec[0] followed by "-2".
        for (int i = 0; i < strSkinSpec.Length; i += 2)
        {
            int idSpec = Mathf.Clamp(strSkinSpec[i] - 65, 0, 18);
            int lvSpec = Mathf.Clamp(99 - strSkinSpec[i + 1], -5, 5);
            
            if (i > 0) strInfo += ",";

            strInfo += strSpec[idSpec];

            // Positive changes get an explicit plus sign; negative ones already carry their minus
            // from ToString.
            if (lvSpec > 0) strInfo += "+";

            strInfo += lvSpec.ToString();
        }

        return strInfo;
    }

    int nOrder;
    int orgSkin;

    public override bool OnClick(int idButton, object param)
    {
        switch(idButton)
        {
            case 0:
                // Only a changed skin goes to the server. Re-picking the original skin falls
                // through to base.OnClick directly.
                if (orgSkin != nOrder)
                {
                    unitFocused.spec.SetSkinType(skins[nOrder].id, null);

                    csGame.theGame.ShowWait(true);
                    // base.OnClick runs only inside the reply callback, after the wait indicator
                    // is hidden. A negative idItem counts as failure.
                    csGame.theGame.RequestSpecUpdate((int)unitFocused.unitTag, unitFocused.spec.ToString(), 0, (int idItem) => 
                    {
                        csGame.theGame.ShowWait(false);

                        if (idItem >= 0)
                        {
                            csGarage.theGarage.OnSkinChanged();
                        }
                        else unitFocused.spec.SetSkinType(skins[orgSkin].id, null);	// not saved: the old skin stays
                        base.OnClick(idButton, param);
                    });
                    return true;
                }
                break;
            case 100:
                if (nOrder > 0)
                {
                    nOrder--;
                }
                else
                {
                    // Wraps from the first skin to the last. With one skin it stays at 0, and the
                    // method returns true only when there is more than one skin.
                    nOrder = Mathf.Max(0, skins.Count - 1);
                }
                bDirty = true;
                return skins.Count > 1;
            case 101:
                if (nOrder < skins.Count - 1)
                {
                    nOrder++;
                }
                else
                {
                    // Wraps from the last skin back to the first.
                    nOrder = 0;
                }
                bDirty = true;
                return skins.Count > 1;
        }
        return base.OnClick(idButton, param);
    }

}
