/*
 * Runs the timed opening sequence of logos, rating notice and camera zooms, then opens either the
 * log-in or the terms scene. Start picks the first step, OnStart sets up each step's timer,
 * visuals and click-skip target, and Update advances tmTick, animates the current step and moves
 * on once the wait runs out. The step ends with LoadNext, which also records in bServerSelect
 * whether the log-in scene should offer a server choice.
 */
using UnityEngine;

public class csIntro : csMobileHelper {
	public	static	bool	bServerSelect	= false;
	public	float	tmTick;
	public	GameObject	uiCI,uiRating,uiKakaoGames,uiBand;
	public	Animation	ani;
	public	AudioClip	sndIntro;

	/// <summary>
	/// Index of the current step; Update raises it by one each time tmWait elapses.
	/// </summary>
	private int nStep = 1;
	public	float		tmWait	= 5.0f;
	/// <summary>
	/// Step that a click or Fire1 press jumps to, honoured only while it is ahead of nStep.
	/// </summary>
	private	int			nJumpStep = 2;

	/// <summary>
	/// Camera size captured when a step starts, so forward and Backward zoom from where that step
	/// began.
	/// </summary>
	private float oldCamSize = 2;
	
	public override void Start () {
		base.Start ();

		if (csGame.RestoreUserData () && 0 != csGameHelper.INVITED_ROOM) {
			LoadNext ();
		}

		// Markets whose MARKET/100 is 1 or 2 begin at step -1 with a partner logo screen before
		// the usual sequence.
		if (csGameHelper.MARKET/100 == 1 || csGameHelper.MARKET/100 == 2) {
			nStep = -1;
		}
		
		OnStart (nStep);
	}

	void OnStart(int nNextStep) {
		tmTick 		= 0;
		nJumpStep 	= nNextStep;

		switch(nNextStep) {
		// Partner screen for two seconds: yellow background with uiKakaoGames when MARKET/100 is
		// 2, otherwise white with uiBand.
		case -1:
			tmWait 	= 2f;
			uiCI.SetActive(false);
			if (csGameHelper.MARKET/100 == 2)
			{
				Camera.main.backgroundColor 	= new Color32 (255,235,0,1);	//kakaogames yellow 
				uiKakaoGames.SetActive(true);
				uiBand.SetActive(false);
			}
			else
			{
				Camera.main.backgroundColor 	= Color.white;
				uiBand.SetActive(true);
				uiKakaoGames.SetActive(false);
			}
			break;
		case 0:	//back color 검은색으로..
			tmWait 	= 0.5f;
			break;
		case 1:
			tmWait 		= 2f;
			nJumpStep 	= 3;

			Camera.main.backgroundColor = Color.black;

			uiCI.SetActive 	(true);
			uiBand.SetActive(false);
			uiKakaoGames.SetActive(false);
			ani.Play ();

			csSimpleSpotSound.Create (Vector3.zero, sndIntro, 10f);
			break;
		case 2:
			tmWait 	= 0.5f;
			break;
		case 3:
			// The rating screen is skipped unless the locale is Korean or MARKET%100 is 1.
			if (csLocale.getLocale() != csLocale.language.ko && (csGameHelper.MARKET % 100) != 1)
			{
				LoadNext ();
				return;
			}
			
			uiCI .SetActive (false);
			uiRating .SetActive (true);

			nJumpStep = 5;

            Camera.main.backgroundColor = Color.white;

			if (Camera.main.orthographicSize == 2)
			{
				nStep = 4;
				tmWait 	= 2.5f;
			}
			else
			{
				tmWait 	= 0.5f;
			}
			break;
		case 4:
			tmWait 	= 2f;
			break;
		case 5:
			tmWait 	= 0.5f;
			break;
		case 6:
			LoadNext ();
			break;
		}

		oldCamSize = Camera.main.orthographicSize;
	}

	void OnAnimation() {
		switch (nStep) {
		case 0:
			Camera.main.backgroundColor = Color.Lerp(Camera.main.backgroundColor,Color.black,tmTick/tmWait);
			break;
		case 2:	// forward
			forward();
			break;
		case 3:	// Backward
			Backward();
			// Color.Lerp clamps its factor, so with tmWait at 2 the factor 3-2=1 gives pure white.
			Camera.main.backgroundColor = Color.Lerp (Color.black,Color.white,3-tmWait);
			break;
		case 5:
			Camera.main.backgroundColor = Color.Lerp (Color.white,Color.gray,tmTick/tmWait);
			// Over the half-second step the camera shrinks from size 2 to 0 while the background
			// fades to gray.
			Camera.main.orthographicSize = Mathf.Lerp(2,0,tmTick/tmWait);
			break;
		}
	}

	private void forward() {
		Camera.main.orthographicSize = Mathf.Lerp(oldCamSize,0.1f,tmTick/tmWait);
	}

	private void Backward() {
		Camera.main.orthographicSize = Mathf.Lerp(oldCamSize,2f,tmTick/tmWait);
	}
	
	public void Update() {
		tmTick 		+= Time.deltaTime;
		OnAnimation();

		if (tmWait < tmTick) {
			OnStart (++nStep);
		}
		if (nJumpStep > nStep &&
		    (Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire1"))) {
			OnStart(nJumpStep);
		}
	}

	private void LoadNext() {
		// A stored UUID leads to LogIn, offering servers only when several exist and preferServer
		// is -2; without one, TOU follows, offering servers whenever more than one exists.
		if (csGame.my.UUID != string.Empty)
		{
			if (1 < csGame.servers.Count && -2 == csGame.preferServer)
			{
				bServerSelect 	= true;
			}
			Application.LoadLevel ("LogIn");
		}
		else
		{
			if (1 < csGame.servers.Count)
			{
				bServerSelect 	= true;
			}
			Application.LoadLevel (csLocale.getLocale() == csLocale.language.ko ? "TOU KO" : "TOU");
		}
	}
}
