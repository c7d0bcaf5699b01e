using UnityEngine;

/// <summary>
/// Shown in the garage in place of the skill slots when the focused mech is not yet enabled: what
/// the mech is and what enabling it costs. Enabling buys the mech with gold, as the garage buys
/// the first one, and equips its default skills; a short balance gets csGame's "not enough gold"
/// dialog.
/// </summary>
public class csEnableMechDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_EnableMech";

	public int idMech;

	public static csDialog Create(Vector3 position, int idMech)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab), position, Quaternion.identity);
		csEnableMechDialog dlg = go.GetComponent<csEnableMechDialog>();
		dlg.idMech = idMech;
		return dlg;
	}

	public override void Start()
	{
		base.Start();
		msTitle.UpdateText(csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[idMech]);
		msMsg.UpdateText(csText.get(csText.Type.GARAGE_UNITINFO).Split('/')[idMech] + "\n" + string.Format(csText.get(csText.Type.GARAGE_UNAVAILABLE), csItemHelper.GetInfo(idMech).nGold));
	}

	public override bool OnClick(int idButton, object param)
	{
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestItemPurchaseWithGold(idMech, delegate(int idItem) {
			if (idItem >= 0) csGarage.theGarage.ResetSkillDefault();
			else csGame.theGame.ShowWait(false);
		});
		return true;
	}
}
