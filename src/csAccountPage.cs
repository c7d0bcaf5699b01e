/*
 * Account page that shows the sign-in block for the build's market and lets the player edit a
 * display name, redeem codes, switch server or sign-in type, log out, or unsubscribe. The name is
 * edited in strName by the immediate-mode text field in OnGUI. It is sent to the server only from
 * OnDestroy, or when a logout resets it. Most actions store user data, then either ask the game to
 * reconnect or wait for a server callback, with the wait indicator shown until the callback
 * arrives.
 */
using UnityEngine;

public class csAccountPage : csMobileHelper
{
	public GUISkin skin;
	public Transform inputBox;
	public csMsText msServer;
	public csMsText msUserInfo;
	public csMsText msBandUserKey;
	public csMsText msKakaoUserKey;
	public csMsInputBox msRedeemcode;
	public Transform uiBand;
	public Transform uiForKakao;
	public Transform uiGooglePlay;
	public Transform uiConfig;
	public Transform btnServer;

	string strName = string.Empty;

	public void Awake()
	{
		strName = csGame.my.Name;
		// The market group is the hundreds digit of MARKET: 0 shows the Google Play block, 1 the
		// Band block and 2 the Kakao block; for example, 204 gives 2.
		int nMarket = csGameHelper.MARKET / 100;
		msRedeemcode.cbResult = OnRedeemCode;
		uiGooglePlay.gameObject.SetActive(nMarket == 0);
		uiBand.gameObject.SetActive(nMarket == 1);
		uiForKakao.gameObject.SetActive(nMarket == 2);

		// The server button is hidden when there is at most one server to pick.
		if(csGame.servers.Count <= 1)
		{
			btnServer.gameObject.SetActive(false);
		}
	}

	public void OnRedeemCode(string strCode)
	{
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestRedimBonus(strCode, (csTextFile asp)=>
			{
				csGame.theGame.ShowWait(false);
				// Arg 1 of the reply picks the success text when it is zero and the failure text
				// otherwise; the result must contain a '/' to split into title and body, or
				// strMsgs[1] throws.
				string[] strMsgs = string.Format(csText.get(asp.getIntArg(1) == 0 ? csText.Type.MISSION_SUCCESS : csText.Type.MISSION_FAILED), csText.get(csText.Type.OPT_REDEEM), asp.readNextLine()).Split('/');
				csTopmostDialog.Create(this, Vector3.zero, strMsgs[0], strMsgs[1], csText.get(csText.Type.OK), 
					(int cb)=>
					{
						return false;
					});
			});
	}

	public override void Start()
	{
		base.Start();
		// OPT_USERKEY must hold two labels separated by '/': the first heads the Band key and the
		// second heads the Kakao key.
		msBandUserKey.UpdateText(csText.get(csText.Type.OPT_USERKEY).Split('/')[0] + ":\n" + csGame.strUserKey);
		msKakaoUserKey.UpdateText(csText.get(csText.Type.OPT_USERKEY).Split('/')[1] + ":\n" + csGame.strUserKey);
		if(csGame.my.Name != null) strName = csGame.my.Name;
		msServer.UpdateText(csText.get(csText.Type.SERVER_SELECT));
	}

	public void OnDestroy()
	{
		// Only a changed name is sent; the logout cases also set strName to "Guest", so no second
		// update follows from here.
		if(strName != csGame.my.Name)
		{
			csGame.my.Name = strName;

			csGame.theGame.ShowWait(true);
			csGame.theGame.UpdateName(
				(int error)=>
				{
					csGame.theGame.ShowWait(false);
				});
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 103:
			csServerDialog.Create(this);
			break;
		case 104:
			csGame.mySNStype = ((csSimpleTrigger)param).bTrigger ? csGame.SNS.FaceBook : csGame.SNS.none;
			csGame.StoreUserData();

			// A relogin runs only when the FB login state disagrees with the new choice; turning
			// FB off first clears the next-login type and the FB id, then logs out.
			if(FB.IsLoggedIn != (csGame.mySNStype == csGame.SNS.FaceBook))
			{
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
			// Unlike FB, the Kakao toggle always leads to a relogin; switching it off also runs
			// the SNS logout first.
			if(csGame.mySNStype != csGame.SNS.Kakao)
			{
				csGame.nNextLoginType = -1;
				csGame.myFID = string.Empty;

				csGame.theGame.DoSNS(csGameHelper.SNS_ACTION.SnsLogout);
			}
			csLogIn.bAutoLogin = true;
			csGame.theGame.Reconnect(csGame.JOB.RELOGIN);
			break;

		case 106:
			csGame.mySNStype = csGame.SNS.none;
			csGame.StoreUserData();

			csGame.theGame.ShowWait(true);
			// Writing "Guest" to both copies keeps OnDestroy from sending the name again.
			csGame.my.Name = strName = "Guest";

			csGame.theGame.UpdateName(
				(int error)=>
				{
					csGame.theGame.ShowWait(false);
					// After the name update returns, the location becomes Log_Out; case 106 then
					// signs out of Google Plus, while case 1000 runs the SNS logout.
					csGame.theGame.UpdateLocation(csGame.Location.Log_Out);
					csGame.theGame.GooglePlusSignOut();
				});
			break;

		case 1000:
			csGame.mySNStype = csGame.SNS.none;
			csGame.StoreUserData();

			csGame.theGame.ShowWait(true);
			csGame.my.Name = strName = "Guest";
			
			csGame.theGame.UpdateName(
				(int error)=>
				{
					csGame.theGame.ShowWait(false);
					csGame.theGame.UpdateLocation(csGame.Location.Log_Out);
					csGame.theGame.DoSNS(csGameHelper.SNS_ACTION.SnsLogout);
				});
			break;

		case 1001:
			csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.OPT_GOODBYE_CONFIRM),
				new string[]{ csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) }, 
				(int result)=>
				{
					// Result 0 is the first button, OK; the app quits once the unsubscribe call
					// returns.
					if(result == 0)
					{
						csGame.theGame.ShowWait(true);
						csGame.theGame.Unsubscribe(
							()=>
							{
								csGame.theGame.ShowWait(false);
								Application.Quit();
							});
					}
					return false;
				});
			break;

		case 1002:
			csDialog.Create(this, Vector3.zero, csText.get(csText.Type.OPTION_KAKAKO_TERM), csText.get(csText.Type.OPTION_KAKAKO_TERM_INFO),
				new string[]{ csText.get(csText.Type.OPTION_KAKAKO_TERM_DECLINE), csText.get(csText.Type.OPTION_KAKAKO_TERM_AGREE) }, 
				(int result)=>
				{
					// Here the first button is decline, so declining the terms leads into the
					// unsubscribe confirmation of case 1001.
					if(result == 0)
					{
						OnClick(1001, null);
					}
					return false;
				});
			break;
		}
		return true;
	}

	public void OnError(string strError)
	{
		// A non-null error drops the sign-in type; in every case the dirty count rises and the
		// connection is dropped after 0.1 seconds.
		if(strError != null)
		{
			csGame.mySNStype = csGame.SNS.none;
		}
		csGame.nDirty ++;
		csGame.net.DelayedDisconnect(0.1f);
	}
	
	void OnGUI ()
	{
		// No name field is drawn for the Google Play market group or while the input box is
		// hidden.
		if(uiGooglePlay.gameObject.activeSelf) return;

		if(!inputBox.gameObject.activeInHierarchy)
			return;
		
		SetGUIMatrix();
		GUI.skin = skin;
		
		Rect rt = new Rect();
		// The input box's world bounds are projected to screen space, then mapped into the scaled
		// GUI space by the inverse GUI matrix.
		Vector3 v1 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.min));
		Vector3 v2 = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.max));
		rt.width = v2.x - v1.x;
		rt.height = v2.y - v1.y;
		rt.x = v1.x;
		// Screen y grows upward and GUI y grows downward, so the top edge is flipped against
		// DefaultScreenHeight.
		rt.y = DefaultScreenHeight - v1.y - rt.height;

		// Input is capped at 10 characters, trimmed, then cut to 15 UTF-8 bytes; for example, ten
		// 3-byte Hangul syllables (30 bytes) shrink to five.
		strName = makeShort(GUI.TextField(rt, strName, 10).Trim(), 15);
	}

	/// <summary>
	/// Tries prefixes from longest to shortest and returns the first whose UTF-8 size is at most
	/// nBytes. Prefix lengths that end on a high surrogate are skipped, so a surrogate pair is
	/// never split. Empty input is returned unchanged.
	/// </summary>
	string makeShort(string raw, int nBytes)
	{
		char[] trimedString = raw.ToCharArray();
		for(int index = trimedString.Length;index > 0; index--)
		{
			if(char.IsHighSurrogate(trimedString[index-1])) continue;
			if(System.Text.Encoding.UTF8.GetBytes(trimedString, 0, index) .Length <= nBytes)
				return new string(trimedString, 0, index);
		}
		return raw;
	}
}
