using UnityEngine;

/// <summary>
/// The bonus (star) dialog of the garage: the stars and the time to the next bonus turn, which the
/// server reports through SetBonusTime (login and every info reply) and which counts down here.
/// </summary>
public class csBonusDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_Bonus";

	public static int nStar = 0;
	public static float fLeftTimeNextTurn = 0;
	static float tReported = 0;

	public csMsText txtStar;
	public csMsText txtTime;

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
		tReported = Time.realtimeSinceStartup;
	}

	/// <summary>Seconds left to the next bonus turn, counted from the last report.</summary>
	public static float LeftTime()
	{
		return Mathf.Max(0f, fLeftTimeNextTurn - (Time.realtimeSinceStartup - tReported));
	}

	/// <summary>The next bonus turn has come: the wait the server reported has run out.</summary>
	public static bool IsCompleted()
	{
		return LeftTime() <= 0f;
	}

	public override void Start()
	{
		base.Start();
		msMsg.UpdateText(csText.get(csText.Type.FB_FEED_INFO));
	}

	public void Update()
	{
		int nLeft = Mathf.CeilToInt(LeftTime());
		txtStar.UpdateText("x " + nStar);
		txtTime.UpdateText(string.Format(csText.get(csText.Type.FB_BONUSTIME), nLeft / 3600, nLeft / 60 % 60, nLeft % 60));
	}
}
