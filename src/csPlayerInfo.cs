using UnityEngine;

/// <summary>
/// A HUD panel with a unit's name and its AP and HP gauges (csArena.infoDisplay for the player and
/// the allies, csArena.infoTarget for the target). Also the mech icons.
/// </summary>
public class csPlayerInfo : MonoBehaviour {
	public csMsText txtName;
	public Transform tAP;		// gauge, renderer material with _Ratio
	public Transform tHP;		// gauge, renderer material with _Ratio

	/// <summary>The mech icon for unitTag + 3 (0 Minion, 1 Turret, 2 Home, 3 MZ .. 7 HL).</summary>
	public static Texture GetIcon(int index) {
		return (Texture)Resources.Load("imgUnits/" + index);
	}

	/// <summary>
	/// Shows unit on the panel, or hides the panel for null. With bOwner the panel becomes the
	/// unit's infoDisplay, which keeps it up to date; the target panel is set again every frame.
	/// </summary>
	public void SetUnit(csUnitBase unit, bool bOwner) {
		gameObject.SetActive(unit != null);
		if (unit == null) return;
		if (bOwner) unit.infoDisplay = this;
		SetName(unit.ToString());
		UpdateInfo(unit.armor_durability / unit.org_AP, unit.health_point / unit.org_HP);
	}

	public void SetName(string strName) {
		txtName.UpdateText(strName);
	}

	public void UpdateInfo(float rAP, float rHP) {
		tAP.renderer.material.SetFloat("_Ratio", rAP);
		tHP.renderer.material.SetFloat("_Ratio", rHP);
	}
}
