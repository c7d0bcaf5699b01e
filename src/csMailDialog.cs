/*
 * Hosts the mail dialog's three tab pages, showing only the child of tabsRoot whose index equals
 * the chosen Page value, and keeps a static back stack of pages. Buttons 1 and 2 open the write
 * and sent tabs through CallGroup, which records the page being left, while button 999 pops back
 * or falls through to base handling when the stack is empty. Other components call Reply and
 * ReloadSentList to switch tabs after they act.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class csMailDialog : csDialog {
	//---------------------------------
	// Create
	protected static string strDialogPrefab = "Mail/pfMCDialog_MailBox";
	static public csMailDialog Create(MonoBehaviour root)
	{
		GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load(strDialogPrefab));
		csMailDialog cs = dialog.GetComponent<csMailDialog>();
		cs.root = root;
		return cs;
	}

	public override void Start() {
		base.Start();
		csGameHelper.ShowBanner(true);

		// Always opens on the inbox tab, with no page to go back to.
		history.Clear();
		Tab2Group(Page.MailBox);
	}
	public override void OnDestroy() {
		base.OnDestroy();
		csGameHelper.ShowBanner(false);
	}

	//---------------------------------
	// Implement
	public Transform[] tabsRoot;
	private  Page CurrentPage = 0;
		
	public void Reply(string strTarget)
	{
		tabsRoot[1].gameObject.GetComponent<csWriteMail>().SetNewMail(strTarget);
		CallGroup(Page.WriteMail);
	}
	public void ReloadSentList()
	{
		tabsRoot[2].gameObject.GetComponent<csMailList>().Reload();
		// Returns to the sent tab by popping when it is the page directly below, so the stack
		// gains no duplicate entry; otherwise it switches with no push, leaving no way back to the
		// page that was shown.
		if( history.Count > 0 && (Page)history.Peek() == Page.SentList )
			ReturnGroup();
		else
			Tab2Group(Page.SentList);
	}

	public enum Page {
		MailBox,
		WriteMail,
		SentList
	}
	/// <summary>
	/// Pushes only when the tab actually changes, so repeated clicks on the current tab add no back
	/// entries.
	/// </summary>
	private void CallGroup(Page nTab) {
		if( CurrentPage != nTab )
			history.Push(CurrentPage);
		Tab2Group(nTab);
	}
	private bool ReturnGroup() {
		if( history.Count > 0 ) {
			Tab2Group( (Page)history.Pop() );
			return true;
		}
		return false;
	}

	private void Tab2Group(Page nTab) {
		CurrentPage = nTab;
		for( int i = 0; i < tabsRoot.Length; i++ )
			tabsRoot[i].gameObject.SetActive( i == (int)nTab );
	}

	// Outer
	public static Stack history = new Stack();
	public override bool OnClick(int idButton, object param)
	{
		switch(idButton) {
		case (int)Page.WriteMail:
			CallGroup(Page.WriteMail);
			return true;
		case (int)Page.SentList:
			CallGroup(Page.SentList);
			return true;
		// 999 is the back button; only when nothing is left to pop does the click reach csDialog's
		// own handling.
		case 999:
			if( ReturnGroup() )
				return true;
			break;
		}
		return base.OnClick(idButton, param);
	}
}
