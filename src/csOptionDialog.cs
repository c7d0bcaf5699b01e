/*
 * Single options dialog, loaded from a prefab, that combines sound and vibration toggles, a name
 * field, server choice, FB and Kakao sign-in toggles, unsubscribe and a user-key notice. Awake
 * shapes the layout from the market code. Update redraws the toggles from the stored flags
 * whenever bDirty is set. OnClick changes state, stores it and often triggers a relogin. The
 * edited name lives in strName and is sent only when the dialog is closed through button -1.
 */
using UnityEngine;

public class csOptionDialog : csDialog
{
	protected static string strDialogPrefab = "UI/pfMCDialog_Option";
	public GUISkin skin;
	public Transform inputBox;
	public csMsText msServer;
	public csMsText msUserInfo;
	public csSimpleTrigger[] buttons;
	public Transform tFaceBook;
	public Transform tKakao;
	public Transform tBand;

	string strName = string.Empty;

	bool bDirty = true;

	/// <summary>
	/// Instantiates the prefab and returns its csDialog with root set; the return type is csDialog,
	/// not csOptionDialog.
	/// </summary>
	public static csDialog Create(MonoBehaviour root)
	{
		GameObject goDlg = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csDialog dlg = goDlg.GetComponent<csDialog>();
		dlg.root = root;
		return dlg;
	}

	public override void Awake()
	{
		// The FB toggle stays only for market codes 0, 4 and 8; code 8 also hides Kakao and widens
		// the FB input quad to x = 4.
		if(csGameHelper.MARKET != 8 && csGameHelper.MARKET != 4 && csGameHelper.MARKET != 0) tFaceBook.gameObject.SetActive(false);
		if(csGameHelper.MARKET == 8) tKakao.gameObject.SetActive(false);
		if(csGameHelper.MARKET == 8)
		{
			Vector3 v = tFaceBook.FindChild("Quad:InputString").localScale;
			v.x = 4;
			tFaceBook.FindChild("Quad:InputString").localScale = v;
		}

		if(csGameHelper.MARKET == 2)//Rating
		{
			 transform.Find("Quad:RatingBack").gameObject.SetActive(true);
		}

		// Band markets (codes 100 to 199) show only the Band block; this runs before base.Awake.
		if(csGameHelper.MARKET / 100 == 1) // Band
		{
			tFaceBook.gameObject.SetActive(false);
			tKakao.gameObject.SetActive(false);
			tBand.gameObject.SetActive(true);
		}

		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		if(csGame.my.Name != null)
			strName = csGame.my.Name;
		msServer.UpdateText(csText.get(csText.Type.SERVER_SELECT));
	}
	
	public void Update()
	{
		if(bDirty)
		{
			bDirty = false;
			buttons[0].bTrigger = bMusic;
			buttons[1].bTrigger = bEffect;
			buttons[2].bTrigger = bVibration;
			// Toggles 3 and 4 mirror the chosen sign-in type, so at most one of them is on.
			buttons[3].bTrigger = csGame.mySNStype == csGame.SNS.FaceBook;
			buttons[4].bTrigger = csGame.mySNStype == csGame.SNS.Kakao;
		}
	}

	public static void save()
	{
		PlayerPrefs.SetInt("Music", bMusic ? 1:0);
		PlayerPrefs.SetInt("Effect", bEffect ? 1:0);
		PlayerPrefs.SetInt("Vibration", bVibration ? 1:0);
		PlayerPrefs.Save();
	}
	
	public static void load()
	{
		bMusic = PlayerPrefs.GetInt("Music", 1) == 1;
		bEffect = PlayerPrefs.GetInt("Effect", 1) == 1;
		bVibration = PlayerPrefs.GetInt("Vibration", 0) == 1;
        // Loading also resets the locale to the device default.
        csLocale.setLocale(csLocale.getDefaultLocale());
	}
	
	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case -1:
			// Closing sends a changed name without a callback, saves prefs, clears the game's
			// resultConnection and destroys the dialog.
			if(strName != csGame.my.Name)
			{
				csGame.my.Name = strName;
				csGame.theGame.UpdateName(null);
			}

			save();
			csGame.theGame.resultConnection = null;
			Destroy(gameObject);
			break;

		case 100:
			bMusic = ((csSimpleTrigger)param).bTrigger;
			if(bMusic)	csGame.resumeBGM();
			else		csGame.pauseBGM();
			save();
			break;

		case 101:
			bEffect = ((csSimpleTrigger)param).bTrigger;
			save();
			break;

		case 102:
			bVibration = ((csSimpleTrigger)param).bTrigger;
			if(bVibration) csGameHelper.doVibration(1000);
			save();
			break;

		case 103:
			csServerDialog.Create(this);
			break;
			
		case 104:
			csGame.mySNStype = ((csSimpleTrigger)param).bTrigger ? csGame.SNS.FaceBook : csGame.SNS.none;
			csGame.StoreUserData();

			// Prefs are saved and a relogin started only when the FB login state disagrees with
			// the new choice.
			if(FB.IsLoggedIn != (csGame.mySNStype == csGame.SNS.FaceBook))
			{
				save();
				if(csGame.mySNStype != csGame.SNS.FaceBook)
				{
					csGame.nNextLoginType = -1;
					csGame.myFID = string.Empty;
					FB.Logout();
				}
				csLogIn.bAutoLogin = true;
				csGame.theGame.Reconnect(csGame.JOB.RELOGIN);
			}
			break;

		case 105:
			csGame.mySNStype = ((csSimpleTrigger)param).bTrigger ? csGame.SNS.Kakao : csGame.SNS.none;
			csGame.StoreUserData();
			save();
			if(csGame.mySNStype != csGame.SNS.Kakao)
			{
				csGame.nNextLoginType = -1;
				csGame.myFID = string.Empty;

				csGame.theGame.DoSNS(csGameHelper.SNS_ACTION.SnsLogout);
			}
			csLogIn.bAutoLogin = true;
			csGame.theGame.Reconnect(csGame.JOB.RELOGIN);
			break;

		case 1000:
			csGame.mySNStype = csGame.SNS.none;
			csGame.StoreUserData();
			// Logs out of the SNS without changing the player name.
			csGame.theGame.DoSNS(csGameHelper.SNS_ACTION.SnsLogout);
			break;

		case 1001:
			csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.OPT_GOODBYE_CONFIRM),
				new string[]{ csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) }, 
				(int result)=>
				{
					if(result == 0)
					{
						csGame.theGame.ShowWait(true);
						// After unsubscribing, the sign-in type is cleared and stored before the
						// SNS goodbye action runs.
						csGame.theGame.Unsubscribe(
							()=>
							{
								csGame.mySNStype = csGame.SNS.none;
								csGame.StoreUserData();
								csGame.theGame.DoSNS(csGameHelper.SNS_ACTION.SnsGoodbye);
							});
					}
					return false;
				});
			break;
			
		case 1002:
			csGame.theGame.SimpleNotify(csText.get(csText.Type.OPT_USERKEY), csGame.strUserKey, null);
			break;
		}
		bDirty = true;
		return true;
	}

	public void OnError(string strError)
	{
		// A non-null error clears the sign-in type; in every case the toggles are redrawn, prefs
		// saved and the connection dropped after 0.1 seconds.
		if(strError != null) csGame.mySNStype = csGame.SNS.none;
		bDirty = true;

		csGame.nDirty ++;
		save();
		csGame.net.DelayedDisconnect(0.1f);
	}

	void OnGUI ()
	{
		SetGUIMatrix();
		GUI.skin = skin;
		
		Rect rt = new Rect();
		// Projects the input box bounds into GUI space and flips y, since screen y grows upward
		// and GUI y grows downward.
		Vector3 v1 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.min));
		Vector3 v2 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.max));
		rt.width = v2.x - v1.x;
		rt.height = v2.y - v1.y;
		rt.x = v1.x;
		rt.y = DefaultScreenHeight - v1.y - rt.height;
		
		// Caps input at 10 characters, trims it, then shortens it to at most 15 UTF-8 bytes.
		strName = makeShort(GUI.TextField(rt, strName, 10).Trim(), 15);
	}
	
	/// <summary>
	/// Tries prefixes from longest to shortest and returns the first whose UTF-8 size is at most
	/// nBytes; for example, "héllo" (6 bytes) with nBytes 5 becomes "héll" (5 bytes). Empty input
	/// is returned unchanged.
	/// </summary>
	string makeShort(string raw, int nBytes)
	{
		char[] trimedString = raw.ToCharArray();
		for(int index = trimedString.Length;index > 0; index--)
		{
			if(System.Text.Encoding.UTF8.GetBytes(trimedString, 0, index) .Length <= nBytes)
				return new string(trimedString, 0, index);
		}
		return raw;
	}
}
