/*
 * Tabbed options dialog: Start labels the tab triggers from OPT_MENU and shows the default tab,
 * negative button ids switch tabs, and id 7 opens the support page. The static save and load
 * forward to the general and graphics pages, so all option prefs are handled in one call.
 */
using UnityEngine;

public class csOptionsDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_Options";
	public static csOptionsDialog Create(MonoBehaviour root)
	{
		GameObject goDlg = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csOptionsDialog dlg = goDlg.GetComponent<csOptionsDialog>();
		dlg.root = root;
		return dlg;
	}

	public Transform[] tabsRoot;
	public csSimpleTriggerGlow[] triggers;
	public int defaultTap = 0;

	int idMech;

	public static void save()
	{
		csGeneralPage.save();
		csGraphicsPage.save();
	}

	public static void load()
	{
		csGeneralPage.load();
		csGraphicsPage.load();
        csLocale.setLocale(csLocale.getDefaultLocale());
	}

	public override void Start()
	{
		base.Start();
		string[] strItems = csText.get(csText.Type.OPT_MENU).Split('/');
		for(int idx = 0;idx < triggers.Length;idx++)
		{
			triggers[idx].GetComponentInChildren<csMsText>().UpdateText(strItems[idx]);
		}

		Tab2Group(defaultTap);
	}

	/// <summary>
	/// Shows only the tab root at nTab and lights its trigger; tabsRoot needs at least as many
	/// entries as triggers.
	/// </summary>
	void Tab2Group(int nTab)
	{
		for(int idx = 0; idx < triggers.Length; idx++)
		{
			tabsRoot[idx].gameObject.SetActive(idx == nTab);
			triggers[idx].bTrigger = (idx == nTab);
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		if(idButton < 0)
		{
			// Button -1 selects tab 0, button -2 selects tab 1, and so on.
			Tab2Group(-idButton -1);
			return true;
		}

		switch(idButton)
		{
		case 7:
			string strURL = csText.get(csText.Type.URL_CS);
			// Market codes of 200 and above use a fixed support page instead of URL_CS.
			if(csGameHelper.MARKET >= 200) strURL = "http://www.gamesupport.example/game/metal_combat/android/support_kakao.html";

			// The player's RID is appended as a query parameter, and the browser fills the middle
			// 90% of the screen.
			csGameHelper.OpenBrowser(strURL + "?RID=" + csGame.my.RID,
			                         new Rect(Screen.width * 0.05f, Screen.height * 0.05f, Screen.width * 0.9f, Screen.height * 0.9f), null);
			break;
		}

		return base.OnClick(idButton, param);
	}
}
