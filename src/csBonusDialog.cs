using System;
using UnityEngine;

/// <summary>
/// The bonus (star) dialog of the garage. The server reports the stars and the seconds to the next
/// bonus turn through SetBonusTime.
/// </summary>
public class csBonusDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_Bonus";

	public static int nStar = 0;
	public static float fLeftTimeNextTurn = 0;

	public static csDialog Create(MonoBehaviour root)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csBonusDialog dlg = go.GetComponent<csBonusDialog>();
		dlg.root = root;
		return dlg;
	}

	public static void SetBonusTime(int nStar, float fLeftTimeNextTurn)
	{
		csBonusDialog.nStar = nStar;
		csBonusDialog.fLeftTimeNextTurn = fLeftTimeNextTurn;
	}

	public static bool IsCompleted()
	{
		throw new NotImplementedException("issue 5: csBonusDialog.IsCompleted: when the bonus counts as completed is not in the code");
	}
}
