/*
 * Server picker dialog: Start labels the buttons from SERVER_LIST and marks the current preferred
 * server. A pick stores the choice, then either relogs or runs the caller's doConnect callback.
 */
using UnityEngine;

public class csServerDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_Server";
	public csSimpleTrigger[] buttons;

	public delegate void OnConnect();
	public OnConnect doConnect;
	public static csDialog Create(MonoBehaviour root, OnConnect cb = null)
	{
		GameObject goDlg = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csServerDialog dlg = goDlg.GetComponent<csServerDialog>();
		dlg.root = root;
		dlg.doConnect = cb;
		return dlg;
	}

	public override void Start()
	{
		base.Start();
		string[] strItems = csText.get(csText.Type.SERVER_LIST).Split('/');

		for(int idx = 0;idx < buttons.Length;idx++)
		{
			// A button's index is preferServer plus one, so button 0 stands for -1.
			buttons[idx].bTrigger = (idx -1 == csGame.preferServer);
			buttons[idx].gameObject.GetComponentInChildren<csMsText>().UpdateText(strItems[idx]);
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 0:
		case 1:
		case 2:
		case 3:
			// Stores the pick and sets auto-login, then reconnects or hands off to doConnect; the
			// dialog is destroyed afterwards.
			enabled = false;
			csGame.preferServer = idButton -1;
			csGame.StoreUserData();
			csLogIn.bAutoLogin = true;
			if(doConnect == null)
			{
				csGame.theGame.Reconnect(csGame.JOB.RELOGIN);
			}
			else
			{
				doConnect();
			}
			break;

		default:
			// With a callback set, any other button returns false and leaves the dialog open;
			// without one, the dialog closes.
			if(doConnect != null)
				return false;
			break;
		}
		
		Destroy(gameObject);
		return true;
	}
}
