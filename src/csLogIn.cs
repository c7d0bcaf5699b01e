/*
 * Drives the log-in screen: it shows the sign-in buttons for the current market and starts a
 * connection through Google, Facebook or the partner service. Start either connects at once, for
 * an invited room or a remembered sign-in, or shows the buttons. OnClick records the chosen
 * sign-in type. OnError is the result callback for every connection attempt, and a null argument
 * there means success. The static bAutoLogin and csIntro.bServerSelect flags carry the outcome
 * between scenes and decide when Update opens the server dialog.
 */
using UnityEngine;
using System;

public class csLogIn : csMobileHelper {
	public	AudioClip		bgm;
	public	csMsText		msCopyright;
	public	Transform		buttons;
	public	GameObject		goRating;
	public	static	bool	bAutoLogin	= false;
	
	public	Transform[]		uiBand,uiKakao;
	public	Transform		uiGoogle;

	float	tmZoom;
	
	public override void Start() {
		base.Start ();

		csGame.playBGM (bgm);

		msCopyright.UpdateText ("v " + csGameHelper.VERSION_NAME + " build " + csGameHelper.VERSION_CODE + "\nCopyright(c)2014 Sample Studio");

		// The rating notice stays only for Korean locale or when MARKET%100 is 1.
		if (csLocale.getLocale() != csLocale.language.ko && (csGameHelper.MARKET % 100) != 1)
		{
			Destroy (goRating);
		}


		switch (csGameHelper.MARKET/100) {
		case 0: break;
		case 1:
			uiBand[1].gameObject.SetActive(true);
			break;
		case 2:
			uiKakao[1].gameObject.SetActive(true);
			break;
		}

		
		if (csGameHelper.INVITED_ROOM != 0) {
			Connect ();
			return;
		}
		
		// A pending server choice blocks the automatic connect, so the user picks a server first.
		if ( !csIntro.bServerSelect && ( bAutoLogin || csGame.SNS.none != csGame.mySNStype ) )
		{
			Connect ();
		}
		else {
			SetButton (true);
		}
	}

	/// <summary>
	/// With MARKET/100 of 1 or 2 the generic buttons stay hidden and only that partner's button
	/// follows bWait; otherwise the Google button and the generic buttons both follow it.
	/// </summary>
	private void SetButton(bool bWait) {
		switch (csGameHelper.MARKET/100) {
		case 0:
			uiGoogle.gameObject.SetActive(bWait);
			break;
		case 1:
			buttons.gameObject.SetActive(false);
			uiBand[0].gameObject.SetActive(bWait);
			return;
		case 2:
			buttons.gameObject.SetActive(false);
			uiKakao[0].gameObject.SetActive(bWait);
			return;
		}
		
		buttons.gameObject.SetActive(bWait);
	}



	private void Update() {
		// The server dialog is opened here only when the stored sign-in type matches the market's
		// own service.
		if ( (0 == csGameHelper.MARKET/100 && csGame.mySNStype != csGame.SNS.GooglePlus) ||
		    (1 == csGameHelper.MARKET/100 && csGame.mySNStype != csGame.SNS.Band) ||
		    (2 == csGameHelper.MARKET/100 && csGame.mySNStype != csGame.SNS.ForKakao))
		{
			return;
		}

		if ( csIntro.bServerSelect )
		{
			// The flag is cleared first so the dialog is created once, not every frame.
			csIntro.bServerSelect 	= false;
			csServerDialog.Create (this, Connect);
			SetButton(false);
		}
	}

	void LateUpdate() {
		tmZoom += Time.deltaTime;
		// Mathf.Lerp clamps its factor, so the camera grows from 0 to 5 during the first second
		// and then stays at 5.
		Camera.main.orthographicSize = Mathf.Lerp(0,5,tmZoom);
	}

	public override bool OnClick(int idButton,object param) {
		base.OnClick (idButton, null);
		
		SetButton (false);

		switch (idButton) {
		case 100:
			switch (csGameHelper.MARKET/100) {
			case 1 : csGame.mySNStype = csGame.SNS.Band;
				break;
			case 2 : csGame.mySNStype = csGame.SNS.ForKakao;
				break;
			}
			
			if ( !csIntro.bServerSelect )
				csGame.theGame.MakeSNSConnect (true, OnError);
			break;
		case 101:
			csGame.mySNStype = csGame.SNS.GooglePlus;
			if ( !csIntro.bServerSelect )
				Connect ();
			break;
		case 1:
			csGame.mySNStype = csGame.SNS.none;
			if ( !csIntro.bServerSelect )
			{
				Connect ();
			}
			else
			{
				csIntro.bServerSelect 	= false;
				csServerDialog.Create (this, Connect);
				SetButton(false);
			}
			break;
		default:
			if ( !csIntro.bServerSelect )
				Connect ();
			break;
		}
		
		return true;
	}

	private void Connect() {
		SetButton (false);
		
		switch (csGame.mySNStype)
		{
		case csGame.SNS.GooglePlus:
			csGame.theGame.ShowWait(true);
			csGame.theGame.resultConnection 	= OnError;
			csGame.theGame.GooglePlusSignIn();
			break;
		// Sign-in type none uses the same connection call as FaceBook.
		case csGame.SNS.none:
		case csGame.SNS.FaceBook:
            csGame.theGame.ShowWait(true);
            csGame.theGame.MakeFBConnection(OnError);
			break;
		case csGame.SNS.Kakao:
		case csGame.SNS.Band:
		case csGame.SNS.ForKakao:
			csGame.theGame.ShowWait(true);
			csGame.theGame.MakeSNSConnect(true, OnError);
			break;
		default:
			buttons.gameObject.SetActive (true);
			break;
		}
	}

	public void OnError(string strError) {
		csGame.theGame.ShowWait(false);
		
		// On failure the preferred server is reset to -1 and saved, and with several servers the
		// next attempt offers a server choice.
		if ( null != strError )
		{
			bAutoLogin		= false;
			csGame.preferServer = -1; csGame.StoreUserData();
			if ( 1 < csGame.servers.Count )
			{
				csIntro.bServerSelect	= true;
			}
			SetButton(true);	// also with a server choice pending: Update opens the list only for the store's own sign-in
		}
		else {
			// Success makes later visits to this scene connect on their own.
			bAutoLogin		= true;
			csGame.StoreUserData();
		}
	}
}
