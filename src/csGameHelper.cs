/*
 * Bridges game code to the Android host activity through Unity's Java interop. Most methods check
 * for Android, call a named method or set a static field on the cached activity, and swallow any
 * exception, so off Android or on a failing call they do nothing. GetAppParameter replaces the
 * static defaults with values read from the host, and the achievement, leaderboard and ad calls
 * then read MARKET to decide whether to run. Two static callbacks link a request to its reply:
 * OpenBrowser and DoTTS store one, and OnClosingBrowser and TTS_Result fire it. Off Android,
 * sign-in requests answer at once with an empty result through SendMessage.
 */
using UnityEngine;

public class csGameHelper : csMobileHelper
{
	/// <summary>
	/// Filled from the host's static invitedRoomID by GetAppParameter; 0 until then.
	/// </summary>
	public static int INVITED_ROOM = 0;	

	public delegate void OnResult();
	/// <summary>
	/// Only one callback is held: each OpenBrowser call replaces it, with null when no callback is
	/// passed, and OnClosingBrowser fires it.
	/// </summary>
	static OnResult OnBrowserClosing = null;
	/// <summary>
	/// Replaced by each DoTTS call that runs while effects are on, and fired by TTS_Result when
	/// speech ends.
	/// </summary>
	static OnResult OnTTSDone = null;

	/// <summary>
	/// DoSNS sends the member name itself as the Java method name, so renaming a member changes
	/// which host method is called.
	/// </summary>
	public enum SNS_ACTION {SnsLogin, SnsLogout, SnsGoodbye}
	
// variables from Mobile App
	public static int MARKET = 4;
	/// <summary>
	/// These defaults hold off Android, or until GetAppParameter overwrites them from the host.
	/// </summary>
	public static string VERSION_NAME = "1.08.02";
	public static string VERSION_CODE = "201501270";
	public static string PKG_NAME = "elroro.game.mc.Google";
	public static string DOWNLOAD_URL = "https://play.google.com/store/apps/details?id=elroro.game.mc.Google";
	/// <summary>
	/// Unlike its neighbours this field is per instance; csLocale.getDefaultLocale reads it from
	/// csGame.theGame and matches it by prefix, falling back to English.
	/// </summary>
	public string LANGUAGE = string.Empty;
	public static string FRIEND_UDID = string.Empty;
	public static string GCM_RID = string.Empty;
	public static int INVITED_SERVER = -1;
	
	static AndroidJavaObject _MainActivity;

	public static AndroidJavaObject MainActivity()
	{
		// Looked up once through the UnityPlayer class and then cached; callers check for Android
		// first, since this Java interop works only there.
		if( _MainActivity == null ) {
			AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			_MainActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
		}
		return _MainActivity;
	}

	public virtual void ShowChartBoost()
	{
		// Returns without calling the host when MARKET is 1.
		if( MARKET == 1 )
			return;

		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("ShowChartboost");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void GetAppParameter()
	{
		try 
		{
			if ( Application.platform == RuntimePlatform.Android ) 
			{
				AndroidJavaObject jo = MainActivity();
				// The values are read in order inside one try, so if a call throws, the fields
				// after it keep their previous values.
				MARKET				= jo.Call<int>("getMarket");
				VERSION_NAME		= jo.Call<string>("getVersionName");
				VERSION_CODE		= jo.Call<string>("getVersionCode");
				// getLanguage is a static Java method, and myFriendID, invitedRoomID and
				// invitedServer are static Java fields, hence CallStatic and GetStatic.
				LANGUAGE			= jo.CallStatic<string>("getLanguage");
				FRIEND_UDID			= jo.GetStatic<string>("myFriendID");
				INVITED_ROOM		= jo.GetStatic<int>("invitedRoomID");	
				INVITED_SERVER 		= jo.GetStatic<int>("invitedServer");
				GCM_RID 			= jo.Call<string>("getGCM_RID");
				PKG_NAME 			= jo.Call<string>("getPackageName");
				DOWNLOAD_URL 		= jo.Call<string>("getDownloadURL");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void OnLocaleChanged()
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				// Joins the quit, OK and cancel texts with newlines into one static host field, so
				// this must be called again after a locale change for the host to show the new
				// language.
				MainActivity().SetStatic<string>("strLocaleQuit", csText.get(csText.Type.QUIT) + "\n" + csText.get(csText.Type.OK) + "\n" + csText.get(csText.Type.CANCEL));
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void OnUserIdentified(string strUserID)
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				AndroidJavaObject jo = MainActivity();
				jo.SetStatic<string>("strEndUserID", strUserID);

				// When a friend ID has arrived, the host's SetMyFriend is called with an empty
				// string; FRIEND_UDID itself is not changed here.
				if (FRIEND_UDID != null && FRIEND_UDID.Length > 0) 
				{	// 탭조이 친구추천 1회기능
					jo.Call("SetMyFriend", string.Empty);  
				}
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void UpdateGame()
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("UpdateGame");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void TapJoyLink(bool bShowOffer = false)
	{
		try
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				if( bShowOffer )
					MainActivity().Call("ShowOffer");  
				else
					MainActivity().Call("UseTapJoy");  
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public virtual void MeTapsCoinLink()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("UseMeTapsCoin");  
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public virtual void MakeMoney(int nItemType)
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("MakeMoney", nItemType);  
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual bool OnBackPressed()
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("onBackPressed");
			}
		}
		catch( System.Exception ) 
		{ 
			// Returns false only when the Java call throws; off Android nothing is called and the
			// result is true.
			return false;
		}

		return true;
	}

	public static void doVibration(int mili)
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				// Calls a static host method; bVibration is not checked here.
				MainActivity().CallStatic("doVibration", mili);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public void pasteLink(string udid)
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("pasteLink", udid);
			}			
		}
		catch( System.Exception ) 
		{ 
		}
	}	

	public virtual void DoSNS(SNS_ACTION action)
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				// Example: SNS_ACTION.SnsLogout calls the host method named SnsLogout.
				MainActivity().Call(action.ToString());
			}
			else if (action == SNS_ACTION.SnsLogin)
			{
				// No Band or Kakao sign-in host off Android: nobody signs in, as GooglePlusSignIn answers.
				SendMessage("SNSLoginResult", string.Empty);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public void SNSPost(string body, string img, string subtitle, string subtext, string url)
	{
		// The fields are joined with the \x8 control character so the host can split them; five
		// fields give four separators.
		string strParam = body + "\x8" + img + "\x8" + subtitle + "\x8" + subtext + "\x8" + url;
		
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("SnsPostActivity", strParam);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public void SNSInvite(string body, string img, string subtitle, string url)
	{
		// An empty slot stands where SNSPost puts subtext, which keeps the same five-field layout.
		string strParam = body + "\x8" + img + "\x8" + subtitle + "\x8" + "" + "\x8" + url;
		
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("SnsInviteActivity", strParam);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public virtual void GooglePlusSignIn()
	{ 
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("GooglePlusSignIn");
			}
			else
			{
				// No Google sign-in host off Android: nobody signs in, the host's cancel (an empty answer).
				SendMessage("GooglePlusSignInResult", string.Empty);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public virtual void GooglePlusSignOut()
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("GooglePlusSignOut");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public virtual void GooglePlusFetchPersonInfo(string ids)
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("fetchPersonInfo", ids);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void OpenBrowser(string url, Rect rc, OnResult cb = null)
	{
		// Stored before the platform branch, so even the OpenURL path replaces any earlier
		// callback.
		OnBrowserClosing = cb;
		
		try
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				// The rect's position and size are truncated to whole pixels for the host call.
				MainActivity().Call("OpenWebWindow", url, (int)rc.x, (int)rc.y, (int)rc.width, (int)rc.height);
			}
			else
			{ 
				Application.OpenURL(url);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void OpenBBS(int GID, int Sub, int RID, string strName, string strLocale)
	{	// GameID, Sub, RID, name, 언어
		string strURL = "https://elroro.com/MobileBBS/Login.asp?param=";
		// The five values are joined with \x8, as in the SNS calls, then made URL-safe Base64 so
		// they travel as one query value.
		string strParam = GID + "\x8" + Sub + "\x8" + RID + "\x8" + strName + "\x8" + strLocale;
		string strBase64Param = csTextFile.StringToBase64URLSafe(strParam);

		// Example: on an 800 by 480 screen the rect is x 40, y 24, width 720, height 432, a 5%
		// margin on each side. No callback is passed, so any pending browser-closing callback is
		// cleared.
		OpenBrowser(strURL + strBase64Param, new Rect(Screen.width * 0.05f, Screen.height * 0.05f, Screen.width * 0.9f, Screen.height * 0.9f));
	}

	public virtual void OnClosingBrowser()
	{ // AndoridWebview에서 호출
		if( OnBrowserClosing != null )
		{
			OnBrowserClosing();
		}
	}

	public virtual void OnFacebookLoggedIn()
	{	// facebook로그인. AndroidWebView에 처리.
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().SetStatic<string>("strFacebookAccesstoken", FB.AccessToken);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void DoTTS(string strPlainText, bool bFlush, OnResult cb = null)
	{
		// With effects off nothing is spoken and the previous OnTTSDone stays in place.
		if( !bEffect )
			return;

		OnTTSDone = cb;
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				MainActivity().Call("doTTS", strPlainText, bFlush);
				// Game audio is halved while speech plays; TTS_Result restores it on "End", and
				// the catch restores it if the call throws.
				AudioListener.volume = 0.5f;
			}
		}
		catch( System.Exception ) 
		{ 
			AudioListener.volume = 1f;
		}	
	}

	public virtual void TTS_Result(string result)
	{
		// Other results are ignored; the callback is not cleared, so each "End" fires it again.
		if( result == "End" )
		{
			AudioListener.volume = 1f;
			if( OnTTSDone != null )
				OnTTSDone();
		}
	}

	public static void StopTTS()
	{
		try 
		{ 
			if (Application.platform == RuntimePlatform.Android) 
			{
				// On success the volume is left as it is; it returns to 1 here only if the call
				// throws, otherwise when TTS_Result receives "End".
				MainActivity().CallStatic("stopSpeech");
			}
		}
		catch( System.Exception ) 
		{ 
			AudioListener.volume = 1f;
		}	
	}

	public static void Restart()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("Restart");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	
	public static void EnableNotification(bool bEnable)
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("EnableNotification", bEnable);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public void BlockAlarmPopup(bool bBlock)
	{
		try 
		{
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().SetStatic<bool>("bBlockAlarmPopup", bBlock);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void ShowAchievements() // Google+ Achievement
	{
		try 
		{
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("ShowAchievements");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void ShareImage(string strURL) // 이미지 공유
	{
		try 
		{
			if( Application.platform == RuntimePlatform.Android )
			{
				MainActivity().Call("ShareImage", strURL);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void UnlockAchievement(string strID) // Google+ unlock achievement
	{ // 해당 ID로 achievement 적립
		try 
		{ 
			// This gate, repeated in the achievement, leaderboard and ad methods below, skips the
			// host call when MARKET is 100 or more.
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("UnlockAchievement", strID);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void IncrementAchievement(string strID, int nIncrementBy) // Google+ increment achievement
	{ // 해당 ID로 achievement 적립
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("IncrementAchievement", strID, nIncrementBy);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void ShowLeaderBoard(string strID)
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("ShowLeaderboard", strID);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void UpdateLeaderBoard(string strID, long nScore)
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("UpdateLeaderBoard", strID, nScore);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static bool IsRewardVideoAvailable()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				// Returns false off Android, when MARKET is 100 or more, or when the call throws.
				return MainActivity().Call<bool>("IsRewardVideoAvailable");
			}
		}
		catch( System.Exception ) 
		{ 
		}

		return false;
	}

	public static void ShowRewardVideo()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("ShowRewardVideo");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void makeupVideoAds()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("MakeupVideoAds");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void ShowBanner(bool bShow) // Ads
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("ShowBanner", bShow);
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void DisableAd()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("disableAd");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}

	public static void ShowFullScreen() // Ads
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("ShowFullScreen");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
	public static void PrepareNextInterstitial()
	{
		try 
		{ 
			if( Application.platform == RuntimePlatform.Android && MARKET < 100 )
			{
				MainActivity().Call("PrepareNextInterstitial");
			}
		}
		catch( System.Exception ) 
		{ 
		}
	}
}
