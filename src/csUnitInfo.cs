/*
 * Fills a unit's info panel with its name, integer level, icon and experience bar. The whole panel
 * is hidden while the unit is cloaking.
 */
using UnityEngine;

public class csUnitInfo : MonoBehaviour
{
    public csMsText txtName;
    public csMsText txtLevel;
    public Transform tIcon;
    public Transform tExp;

    public void SetUnit(csUnitBase unit)
    {
        gameObject.SetActive(!unit.IsCloaking);
        
        float fLv = csItemHelper.GetLevel(unit.unitTag);
        txtName.UpdateText(unit.name);
        txtLevel.UpdateText("Lv." + (int)fLv);
        tIcon.renderer.material.mainTexture = csPlayerInfo.GetIcon((int)unit.unitTag + 3);
        // The bar shows the fractional part of the level. For example, 3.75 shows "Lv.3" with a
        // ratio of 0.75.
        tExp.renderer.material.SetFloat("_Ratio", fLv - (int)fLv);

        // Below MARKET 200, the level and the bar are hidden.
        if (csGameHelper.MARKET < 200)
        {
            txtLevel.gameObject.SetActive(false);
            tExp.gameObject.SetActive(false);
        }
    }
}
