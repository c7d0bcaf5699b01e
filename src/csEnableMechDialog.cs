using System;
using UnityEngine;

/// <summary>
/// Shown in the garage in place of the skill slots when the focused mech is not yet enabled.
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

	public override bool OnClick(int idButton, object param)
	{
		throw new NotImplementedException("issue 5: csEnableMechDialog.OnClick: how a mech is enabled (price, request) is not in the code");
	}
}
