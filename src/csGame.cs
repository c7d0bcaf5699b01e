/*
 * Runs as the one persistent controller that signs the player in, connects to a game server and
 * sends every account, shop, ranking, mail, research and mission request. Network and platform
 * callbacks only put work into synchronized queues (netASP, netEvent, ShortMsgQue, MainJob), and
 * Update drains them each frame. Parse then routes each reply, by the key in its scene 1, to a
 * parse method and a callback field. On the login scene, OnMainMenu runs MainJob one job per
 * frame: CONNECT, then HANDSHAKE once OnConnected succeeds, then HANDSHAKING until the login
 * reply, then AFTER_HANDSHAKE and WAIT_SELLINGS, and finally the Garage scene. Each request method
 * stores its callback in a field before calling net.ReqURL, so only the newest request of each
 * kind gets the reply.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using Facebook;
using System.Runtime.InteropServices;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;


/// <summary>
/// A single instance survives scene loads; static members are read from elsewhere through theGame
/// and the static fields.
/// </summary>
public class csGame : csGameHelper {
	/// <summary>
	/// Reply key read from argument 0 of a reply's scene 1, so LogIn=1, Report=2, UpdateInfo=3,
	/// SRDHK=4, Item=5, ListResult=6, Invite=7, Location=8, Mission=9, GooglePurchase=10,
	/// RedeemCodeResult=11.
	/// </summary>
	enum ASP {LogIn=1, Report, UpdateInfo, SRDHK, Item, ListResult, Invite, Location, Mission, GooglePurchase, RedeemCodeResult, Error=117, Version=777, Delete=999};
	
	/// <summary>
	/// Tokens queued in MainJob. A token with no case in OnMainMenu's switch is dequeued there with
	/// no effect; RELOGIN is acted on only by OnDefault, outside the login scene.
	/// </summary>
	public enum JOB
	{
		IDLE, IDLE_1SEC, CONNECT, CONNECTING, CONNECT_FAIL, HANDSHAKE, HANDSHAKING, AFTER_HANDSHAKE, START_GAME, RECOVER_FAIL, SHOW_INAPPS,
		VICTORY_CEREMONY, SERVER_MSG, CLEAR, SAVE_GAMERID, UPDATE_AC, WAIT_SELLINGS, FIND_TEAMPLAY, RELOAD_TEAMPLAY, ACCOUNT_RESET_REQUESTED, ACCOUNT_RESET_DONE, FB_LOGIN, GP_LOGIN, RELOGIN
	};
	/// <summary>
	/// Incremented once per Connect call and decremented in OnConnected, so a failed attempt is
	/// ignored while other attempts are still pending.
	/// </summary>
	private int	nConnectTry	= 0;						// 접속 예약 + 재시도 횟수
	public static csNetwork	net;						// 네트워크...
	/// <summary>
	/// Held for the whole of OnConnected, so concurrent connection results are handled one at a
	/// time.
	/// </summary>
	public CriticalSection	csNet = new CriticalSection();
	/// <summary>
	/// Guards querys and friendImages across LoadPicture and the download coroutine.
	/// </summary>
	private CriticalSection	csQuery = new CriticalSection();
	public static csGame	theGame;
	public delegate void OnParseASP	(csTextFile src);
	public delegate void OnInfoUpdated(int nValue);
	public delegate void OnError(string strError);

	public delegate void OnPurchseResult(int idItem);
	public delegate void OnInAppResult(int nTotalToken);
	public delegate void OnJobDone();
	public delegate void LoadPictureCallback(string fid, Texture texture);
	public delegate void OnSRDHK(uint SRDHK);
	public delegate void OnInviteResult(string strName);
	public delegate void OnPause(bool bPause);

	/// <summary>
	/// One waiting picture request; several entries may share a fid, and a single download serves
	/// all of them.
	/// </summary>
	private class imgCallbacks {
		public string fid;
		public LoadPictureCallback cb;
		public imgCallbacks(string fid, LoadPictureCallback cb)
		{
			this.fid	= fid;
			this.cb		= cb;
		}
	}
	
	public static string	myOrgName;
	public static string	myFID;
	public static string	myImgURL;
	private static AudioClip	bgm;
	/// <summary>
	/// Pending picture callbacks. Only the first entry for a fid starts a download.
	/// </summary>
	private List<imgCallbacks>	querys = new List<imgCallbacks>();
	
	public static bool DEBUG_MODE = false;
	public static List<Server> servers = new List<Server>();
	public static int preferServer = -1;
		
	public static int		nGameRID		= 0;
	public static int		nRevision		= 0;
	public static int		nSupportRevision= 1;

	public static bool	bDontStopMode		= false;
	public static bool	bBlockInvitation	= false;

	public static player my = new player();
	public static int	nStar = 0;
	public static int	nRewardedLevel = 0;
	public static int	nNewMail = 0;
	public static int	nOldMail = 0;
	/// <summary>
	/// Seconds, 300 by default; overwritten from the login and info replies.
	/// </summary>
	public static float	fLeftTimeNextTurn = 5 * 60;

	/// <summary>
	/// Sent as FB= in LinkRoot. HANDSHAKING sets it to FaceBook, and the connect handler installed
	/// by Reconnect sets it to none.
	/// </summary>
	public static int 					nNextLoginType = (int)SNS.FaceBook;
	public static SNS 					mySNStype = SNS.none;
	
	/// <summary>
	/// Scene indices pushed by CallLevel and popped by returnLevel.
	/// </summary>
	public static Stack					LevelHistory	= new Stack();
	public static Queue					MainJob			= Queue.Synchronized(new Queue());
	/// <summary>
	/// Each row is sent by the purchase handler with column 1 as Param and column 0 as Price, so
	/// index 2 gives UpdatePurchased(500, 5500).
	/// </summary>
	public static int[,]				InAppParam 		={{1100,100},{3300,300},{5500, 500}, {11000, 1100}, {33000, 3300}, {55000, 5500}, {110000, 12000}};
	
	public static Queue					ShortMsgQue = Queue.Synchronized(new Queue());
	public static Queue					netASP		= Queue.Synchronized(new Queue());
	public static Queue					netEvent	= Queue.Synchronized(new Queue());
	
	public static List<object>					friends			= null;
	public static Dictionary<string, string>	profile			= null;
	public static Dictionary<string, Texture>	friendImages	= new Dictionary<string, Texture>();
	public static string						strMyBandList	= string.Empty;
	public static string						strUserKey		= string.Empty;
	public static string						strFriendsUUID	= string.Empty;
	public static Dictionary<string, string>	nicknames		= new Dictionary<string, string>();
		
	public GameObject 	pfWait;
	
	public GUISkin UISkin;
	
	private GameObject 					goWait;
	private static bool					bCreated			= false;
	/// <summary>
	/// Incremented after each change to player data shown here.
	/// </summary>
	public static int					nDirty				= 1;
	/// <summary>
	/// ListResult, mission and redeem handlers are nulled before they run, so a handler may
	/// register the next one. Info, purchase and in-app handlers are nulled after they run, unless
	/// the handler put a new one in place.
	/// </summary>
	public OnParseASP					parseGeneralResult	= null;
	public OnPurchseResult				resultPurchase		= null;
	public OnSRDHK						resultSRDHK			= null;
	public OnInfoUpdated				resultInfo			= null;
	public OnError						resultConnection	= null;
	public OnInAppResult				resultInApp			= null;
	public OnJobDone					resultDelete		= null;
	public OnInviteResult				resultInvite		= null;
	public OnParseASP					resultMission		= null;
	public OnParseASP					resultRedeem		= null;
	/// <summary>
	/// Seconds left before OnMainMenu may dequeue again. IDLE_1SEC sets it to 1, and the login
	/// reply and OnConnected reset it to 0.
	/// </summary>
	private static float				tmJobBlock			= 0;
	[HideInInspector] public bool		bGooglePlus				= false;
	[HideInInspector] public bool		bfacebook				= false;

	public void Awake()
	{
		// Every instance becomes theGame, but the static bCreated lets only the first one run the
		// one-time setup and survive scene loads.
		theGame	= this;
		if (!bCreated) {
			bCreated		 = true;
			DontDestroyOnLoad(this);
		
			GetAppParameter();
			csOptionsDialog.load();
			OnLocaleChanged();
			
			// MARKET 304 is also the value that routes login through Social authentication in
			// HANDSHAKE.
			if (MARKET == 304) GooglePlayGames.PlayGamesPlatform.Activate();
		}
		
		Time.timeScale	= 1;
		
		// Rebuilt on every Awake. The list index doubles as the connection id passed to Connect
		// and as the value of preferServer and INVITED_SERVER. MARKET 200 to 299 gets a single
		// entry.
		servers.Clear();
		if (MARKET / 100 == 2) {
			servers.Add(new Server("Kakao", 	"203.0.113.8"));
		} else {
			servers.Add(new Server("Asia", 		"203.0.113.10"));
			servers.Add(new Server("North America", "203.0.113.11"));
			servers.Add(new Server("Europe", 		"203.0.113.12"));
		}
		foreach (Server s in servers) s.ip = Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? s.ip;	// a test or local run dials this host

		myOrgName	= "Guest";
	}
	
	void OnApplicationQuit() {
		if (net!=null) net.Disconnect();
	}
	
	void OnApplicationPause (bool pauseStatus) 
	{
		if (pauseStatus) StopTTS();
		
		if (net == null) return;
		
		// Rooms at or above 0x40000000 are told of both pause and resume. In lower rooms a pause
		// returns here, and only a resume goes on to cancel the pending disconnect.
		if (csNetwork.nRoomID >= 0x40000000) {
			if (csArena.theArena) csArena.theArena.OnPause(pauseStatus);
			else net.EnterRoom(0);
		} else if (pauseStatus) return;
		
		// cbDisconnect is cleared in HANDSHAKE, so this delayed disconnect is only scheduled when
		// some later code has set it again.
		if (pauseStatus) { if (net.cbDisconnect != null) net.DelayedDisconnect(10); }
		else net.CancelDelayedDisconnect();
	}

	bool GenuineCheck()
	{
		bool bFlag = true;
			
		// Only fails where the platform can run the check; the dialog's button quits the
		// application.
		if (Application.genuineCheckAvailable && !Application.genuine) bFlag = false;
			
		if (!bFlag) {
			csTopmostDialog.Create(this, Vector3.zero, "Security Check Failed", "Application is not genuine.", csText.get(csText.Type.OK)
				, delegate(int result) {
					Application.Quit();
					return false;
				}
			);
			return false;
		}
		return bFlag;
	}
	
	void	print(string msg) {
		Debug.Log(msg, this);
	}
//=============================================================================
// 사운드 재생
//	
	public static void	playBGM(AudioClip clip)
	{
		// bgm is kept even when music is off, so resumeBGM can start it later.
		if (theGame != null) {
			theGame.audio.loop		= true;
			theGame.audio.clip		= clip;
			if (csMobileHelper.bMusic) theGame.audio.Play();
		
			bgm						= clip;
		}
	}
	
	public static void	pauseBGM()
	{
		if (theGame != null && theGame.audio.isPlaying) theGame.audio.Pause();
	}
	
	public static void	resumeBGM()
	{
		if (theGame != null && bgm != null && !theGame.audio.isPlaying && csMobileHelper.bMusic) theGame.audio.Play();
	}
//=============================================================================
// 최초 로그인 & 재 로그인
//
	public static bool	RestoreUserData()
	{
		// Defaults: empty UUID, SNS none, server -2. A -2 fails the range check in CONNECT and
		// becomes server 0, while -1 means try all servers at once.
		my.UUID		= PlayerPrefs.GetString("UUID", string.Empty);
		mySNStype 	= (SNS)PlayerPrefs.GetInt("SNS", 0);
		preferServer= PlayerPrefs.GetInt("Server", -2);
		my.flagBooster	= PlayerPrefs.GetInt("Booster", 0);
		csOptionsDialog.load();
		// True when a UUID was stored before.
		return my.UUID != string.Empty;
	}
	
	public static void	resetUserData()
	{
		// On iPhone the device identifier is used, so a reset there keeps the same UUID.
		if (Application.platform == RuntimePlatform.IPhonePlayer) my.UUID		= SystemInfo.deviceUniqueIdentifier;
		else my.UUID		= Guid.NewGuid().ToString();
			
		mySNStype		= SNS.none;
		preferServer	= -2;
		my.flagBooster	= 0;
		my.Reset();
		
		StoreUserData();
	}
	
	public static void	StoreUserData()
	{
		PlayerPrefs.SetString("UUID", 	my.UUID);
		PlayerPrefs.SetInt("SNS",		(int)mySNStype);
		PlayerPrefs.SetInt("Server",	preferServer);
		PlayerPrefs.SetInt("Booster",	my.flagBooster);
		PlayerPrefs.Save();
	}
	
	public static void	CallLevel(Scene nLevel, bool bAysnc = false)
	{
		// Loading the current scene again is skipped, so the history gets no duplicate entry.
		if (Application.loadedLevel == (int)nLevel) return;
		
		LevelHistory.Push(Application.loadedLevel);
		if (bAysnc) Application.LoadLevelAsync((int)nLevel);
		else Application.LoadLevel((int)nLevel);
	}

	public static void	returnLevel(bool bAysnc = false)
	{
		// With an empty history this falls back to the LogIn scene.
		int nBackLevel = (LevelHistory.Count>0 ? (int)LevelHistory.Pop():(int)Scene.LogIn);

		if (bAysnc) Application.LoadLevelAsync(nBackLevel);
		else Application.LoadLevel(nBackLevel);
	}
	
	public static void	ResetLevel(Scene nLevel)
	{
		LevelHistory.Clear();
		Application.LoadLevel((int)nLevel);
	}
	
	void OnLevelWasLoaded(int nLevel) {
		ShowWait(false);
	}
	
	public void Update()
	{
		// The scene job runs first, then messages, then network events, then replies, and the poll
		// comes last.
		Scene nLevel	= (Scene)Application.loadedLevel;
		switch (nLevel) {
		case Scene.LogIn:			OnMainMenu();													break;
		default:					OnDefault();													break;
		}
		
		while (ShortMsgQue.Count>0) csSpotMessage.Create((SystemNotifyMessage)ShortMsgQue.Dequeue());
		for (int n = netEvent.Count; n>0; n--) csNetEventHelper.OnEvent((csNetwork.typeSerialized)netEvent.Dequeue());	// an event put back waits for the next frame
		while (netASP.Count>0) Parse((csTextFile)netASP.Dequeue());
		csNetwork.Poll();	// also delivers the results of connections still being made
	}
	
	private void OnDefault()
	{
		// RELOGIN stays in the queue, and once LogIn has loaded, OnMainMenu dequeues it without
		// acting on it.
		if (MainJob.Count>0 && MainJob.Contains(JOB.RELOGIN)) {
			LevelHistory.Clear();
			Application.LoadLevel((int)Scene.LogIn);
		}
	}
	
	private void LinkRoot()
	{
		// SV carries the connection id plus 100 when invitations are blocked, so id 1 with
		// blocking sends 101. The reply comes back through netASP as ASP.LogIn.
		net.ReqURL("ACC_LogIn.asp?FB="+nNextLoginType+"&UDID="+my.UUID+"&FID="+myFID+"&SV="+(net.idConnection+(bBlockInvitation?100:0)) 
				  +"&MFID="+FRIEND_UDID+"&GCM="+GCM_RID+"&Name="+csTextFile.StringToBase64URLSafe(myOrgName)+"&URL="+csTextFile.StringToBase64URLSafe(myImgURL)+"&TM="+MARKET+"&VN="+VERSION_NAME+"&BL="+csTextFile.StringToBase64URLSafe(strMyBandList)
			, OnNetwork_AckURL);
	}
	
	private void OnMainMenu()
	{
		// The countdown runs every frame, but at most one job is taken per frame once it is below
		// zero.
		tmJobBlock -= Time.deltaTime;
		if (tmJobBlock >= 0)
			return;
		
		if (MainJob.Count>0) {
			switch ((JOB)MainJob.Dequeue()) {
			// An existing live connection is dropped and CONNECT is queued again, so the next pass
			// always opens a new one.
			case JOB.CONNECT:		if (net == null || !net.isConnected()) {
										if (!GenuineCheck()) return;
									
										ShowWait(true);
										csSpotMessage.ClearAll();
										net = null;
										// An invitation wins over the stored preference. With
										// preferServer -1, every server is dialed at once and
										// OnConnected keeps the first that succeeds.
										if (csGameHelper.INVITED_ROOM != 0) {
											nConnectTry++;
											new csNetwork().Connect(csGameHelper.INVITED_SERVER, servers[csGameHelper.INVITED_SERVER].ip, 17470, OnConnected, null);
										} else if (preferServer == -1) {
											nConnectTry+= servers.Count;
											for (int nTry=0; nTry<servers.Count; nTry++) { // 에러 없을 경우 - 모든 서버 배치하여 접속
												new csNetwork().Connect(nTry, servers[nTry].ip, 17470, OnConnected, null);
											}
										} else {
											nConnectTry++;
											if (preferServer >= servers.Count || preferServer < 0) preferServer = 0;
											
											new csNetwork().Connect(preferServer, servers[preferServer].ip, 17470, OnConnected, null);
										}
										
										// CONNECTING then re-queues itself each second until a
										// connection exists; OnConnected queues HANDSHAKE on
										// success.
										MainJob.Enqueue(JOB.IDLE_1SEC);
										MainJob.Enqueue(JOB.CONNECTING);
									} else {
										csNetwork tempNet = net; 
										net = null;
										if (tempNet.isConnected()) tempNet.DelayedDisconnect(0);
										MainJob.Enqueue(JOB.CONNECT);
									}				break;
			case JOB.CONNECTING:	if (net == null || !net.isConnected()) {
										MainJob.Enqueue(JOB.IDLE_1SEC);
										MainJob.Enqueue(JOB.CONNECTING);
									}												break;
			case JOB.CONNECT_FAIL: {
									ShowWait(false);
									csSpotMessage.ClearAll();
									// Any queued jobs are dropped. The dialog button either
									// reports the failure to resultConnection or, if no one is
									// waiting, starts CONNECT again.
									MainJob.Clear();
									csTopmostDialog.Create(null, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), 
														csText.get(csText.Type.DLG_NETWORKFAIL), csText.get(csText.Type.RECONNECT)
														, delegate(int _result) {
															net = null;
															if (resultConnection != null) resultConnection("Connection Failed");
															else MainJob.Enqueue(JOB.CONNECT);
															return false;
														}
													);
								
									break;
								}
			case JOB.HANDSHAKE:		net.SetLocale();
									net.EnterRoom(0);
					
									// Cleared so that the pause handler does not schedule a
									// delayed disconnect during login.
									net.cbDisconnect	= null;
									GetAppParameter();

									// On this market the login request waits for Social
									// authentication, and it is sent whether or not that succeeds.
									if (csGameHelper.MARKET == 304) {
										Social.localUser.Authenticate((bool success) => {
											if (!success)		OnNotificaiton("Google Play Games NOT Linked");
											LinkRoot();
											return;
										});
									} else {
										LinkRoot();
									}
									
									MainJob.Enqueue(JOB.HANDSHAKING);
									break;
									
			// Loops once per second until the ASP.LogIn reply clears MainJob and queues
			// AFTER_HANDSHAKE.
			case JOB.HANDSHAKING:	nNextLoginType	= (int)SNS.FaceBook;
									MainJob.Enqueue(JOB.IDLE_1SEC);
									MainJob.Enqueue(JOB.HANDSHAKING);
									break;
		
			case JOB.AFTER_HANDSHAKE:	theGame.OnUserIdentified(""+my.RID);
										RequestSRDHKQuery();
										// WAIT_SELLINGS polls NewSellings(false) each second and
										// moves to the Garage scene once it returns false.
										if (csItemHelper.NewSellings(true)) RequestItemInfos();
										MainJob.Enqueue(JOB.WAIT_SELLINGS);
										break;
										
			case JOB.IDLE_1SEC:
									tmJobBlock	= 1.0f;
									break;
									
			case JOB.START_GAME:	StoreUserData();
									break;
			case JOB.CLEAR:			MainJob.Clear();
									break;
			case JOB.VICTORY_CEREMONY:
									break;
			case JOB.WAIT_SELLINGS:	if (csItemHelper.NewSellings(false)) {
										MainJob.Enqueue(JOB.IDLE_1SEC);
										MainJob.Enqueue(JOB.WAIT_SELLINGS);
									} else {
										CallLevel(Scene.Garage);
									}
									break;
			case JOB.ACCOUNT_RESET_REQUESTED:
									break;
			case JOB.ACCOUNT_RESET_DONE:
									break;
			case JOB.FB_LOGIN:		FBLogIn(resultConnection);
									break;
			case JOB.GP_LOGIN:		GooglePlusSignIn();
									break;
			}
		}
	}
	
	public void Reconnect(JOB nextJob = JOB.RELOGIN)
	{
		// When connected, cbConnect is replaced with a handler that queues nextJob, and then a
		// disconnect is scheduled; otherwise nextJob is queued at once. The default RELOGIN sends
		// other scenes back to LogIn through OnDefault.
		if (net != null && net.isConnected()) {
			net.cbNotification	= null;
			net.cbConnect		= delegate(csNetwork con, bool bResult) {
									nNextLoginType	= (int)SNS.none;
									MainJob.Enqueue(nextJob);
								};
			net.DelayedDisconnect(0);
		} else {
			MainJob.Enqueue(nextJob);
		}
	}
	
	public void ShowWait(bool bShow)
	{
		// Buttons stay blocked for as long as the wait object is shown; at most one instance
		// exists.
		csSimpleButton.block	= bShow;
		
		if (bShow) {
			if (goWait == null) goWait		= (GameObject)Instantiate(pfWait);
		} else if (goWait) Destroy(goWait);
	}
	
	public bool IsWaiting()
    {
        return goWait != null;
    }
//=============================================================================
// 소셜 네트워크
	public void MakeFBConnection(OnError cb)
	{
		resultConnection = cb;

		if (mySNStype == SNS.FaceBook) {
			// Update stays off while Facebook initializes, and SetInit turns it back on. Players
			// not on Facebook go straight to CONNECT.
			if (FB.AppId == null || FB.AppId == string.Empty) {
				enabled	= false;
				FB.Init(SetInit, OnHideUnity, null);
			} else {
				FBLogIn(cb);
			}
		} else {
			MainJob.Enqueue(JOB.CONNECT);
			enabled = true;
		}
	}
	
	private void SetInit()
	{
		enabled	= true;
		
		if (mySNStype == SNS.FaceBook) {
			if (FB.IsLoggedIn) OnFBLoggedIn();
            else FBLogIn(resultConnection);
		} else {
			MainJob.Enqueue(JOB.CONNECT);
		}
	}
	
	IEnumerator LoadPictureEnumerator(string fid, string url)
	{
		WWW	www = new WWW(url);
		yield return www;

		// Every callback waiting for this fid is removed, but it is called only when the download
		// succeeded. The texture is then cached, or null on error, and LoadPicture treats a null
		// entry as a cache miss.
		csQuery.Enter();
		try {
			foreach (imgCallbacks query in querys.ToArray()) {
				if (query.fid == fid && query.cb != null) {
					if (www.error == null) {
						query.cb(fid, www.texture);
					}
					querys.Remove(query);
				}
				if (query.cb == null) querys.Remove(query);
			}
		} catch {
		}
			
		Texture2D tex = null;
		if (www.error == null) {
			tex = www.texture;
		}
			
		if (!friendImages.ContainsKey(fid)) {
			friendImages.Add(fid, tex);
		} else {
			friendImages[fid] = tex;
		}
		csQuery.Leave();
	}
	
	/// <summary>
	/// Starts a download without adding a callback; callers put their callback in querys first.
	/// </summary>
	void	LoadPicture(string fid, string url)
	{
		StartCoroutine(LoadPictureEnumerator(fid, url));
	}
	
	public void LoadPicture(string fid, LoadPictureCallback newCallBack)
	{
		// A cached texture answers at once. Otherwise only the first request for a fid starts a
		// download, and later ones just wait in querys.
		if (fid == null || fid.Length == 0) return;
		
		csQuery.Enter();
		if (friendImages.ContainsKey(fid) && friendImages[fid] != null) {
			newCallBack(fid, friendImages[fid]);
			csQuery.Leave();
			return;
		}
		
		if (querys.Find((result) => result.fid == fid) == null) {
			querys.Add(new imgCallbacks(fid, newCallBack));

			// A two-letter prefix picks the source and is cut off: GP is fetched through the
			// platform only when signed in with GooglePlus, and NA holds a full URL. An id
			// starting with ht is used as its own URL, and any other id is taken as a Facebook id.
			if (fid.StartsWith("GP")) {
				if (mySNStype == SNS.GooglePlus) GooglePlusFetchPersonInfo(fid.Substring(2));
			} else if (fid.StartsWith("KK")) {
				StartCoroutine(LoadPictureEnumerator(fid, "http://mud-kage.kakao.co.kr/14/dn/" + fid.Substring(2) + "/o.jpg"));
			} else if (fid.StartsWith("NB")) {
				StartCoroutine(LoadPictureEnumerator(fid, "http://coresos.phinf.naver.net/" + fid.Substring(2) + ".jpg?type=s75"));
			} else if (fid.StartsWith("NC")) {
				StartCoroutine(LoadPictureEnumerator(fid, "http://band.phinf.campmobile.net/" + fid.Substring(2) + ".jpg?type=s75"));
 			} else if (fid.StartsWith("FK")) {
				StartCoroutine(LoadPictureEnumerator(fid, "http://th-p.talk.kakao.co.kr/th/talkp/" + fid.Substring(2) + "_110x110_c.jpg"));
 			} else if (fid.StartsWith("NA")) {
				StartCoroutine(LoadPictureEnumerator(fid, fid.Substring(2)));
 			} else if (fid.ToLower().StartsWith("ht")) {
				StartCoroutine(LoadPictureEnumerator(fid, fid));
 			} else {
 	 			StartCoroutine(LoadPictureEnumerator(fid, "http://graph.facebook.com/" + fid + "/picture?height=128&width=128"));
			}
		} else {
			querys.Add(new imgCallbacks(fid, newCallBack));
		}
		csQuery.Leave();
	}
	
	public void GooglePlusSignInResult(string strParam)
	{
		// An empty result means the sign-in was canceled.
		if (strParam == string.Empty) {
			if (resultConnection != null) resultConnection("Canceled");
			return;
		}
		GooglePlusUpdateMyInfo(strParam);
	}
	
	public void GooglePlusSignOutResult(string strParam)
	{
		if (net != null) net.Disconnect();
	}
	
	public void GooglePlusUpdateMyInfo(string strParam) 
	{ 
		// The input is id, name and picture URL, one per line. CONNECT is queued only once the
		// picture download succeeds, because a failed download drops the callback unused.
		string[] strInfo = strParam.Split(new char[]{'\n'});
		
		bGooglePlus = true;
		myFID 		= "GP" + strInfo[0];
		myOrgName	= strInfo[1];
		myImgURL	= strInfo[2];

		querys.Add(new imgCallbacks(myFID, (fid, texture) => 
		{ 
			MainJob.Enqueue(JOB.CONNECT); 
		}));
 		LoadPicture(myFID, strInfo[2]);
	}
	
	public void GooglePlusAddProfile(string strParam) 
	{ 
		// Same line format as the sign-in result; only the picture is loaded.
		string[] strInfo = strParam.Split(new char[]{'\n'});
		strInfo[0]		= "GP" + strInfo[0];

 		LoadPicture(strInfo[0], strInfo[2]);
	}
	
	public void FBLogIn(OnError cb)
	{
		resultConnection	= cb;

        FB.Login("basic_info,publish_actions,publish_stream", LoginCallback);
	}

	void OnHideUnity(bool isGameShown)
	{
	}
	
    void LoginCallback(FBResult result)
    {
		// Reports null on success, so callers treat a non-null string as the error.
		if (resultConnection != null) resultConnection((FB.IsLoggedIn ? null : "Canceled"));
        if (FB.IsLoggedIn) OnFBLoggedIn();
    }

	void	OnFBLoggedIn()
	{
		FB.API("/me?fields=id,first_name,last_name", Facebook.HttpMethod.GET, MyResult);
	}
	
    void MyResult(FBResult result)
    {
        // The name is built from first_name and then last_name. CONNECT is queued from the picture
        // callback, so it waits for a successful download of the player's own picture.
        if (result.Error != null)
        {
			if (resultConnection != null) resultConnection(result.Error);
			Debug.LogError(result.Error);
            return;
        }
		profile		= csFBHelper.DeserializeJSONProfile(result.Text);
		
		if (profile.ContainsKey("first_name")) myOrgName	= profile["first_name"];
		if (profile.ContainsKey("last_name")) myOrgName		= myOrgName + " " + profile["last_name"];
		myFID	= FB.UserId;
		myImgURL= "http://graph.facebook.com/" + myFID + "/picture?height=128&width=128";
		
		LoadPicture(FB.UserId, (fid, texture) => 
		{ 
			MainJob.Enqueue(JOB.CONNECT); 
			++nDirty;
		}
		);
		
		OnFacebookLoggedIn();
		
		friends		= csFBHelper.DeserializeJSONFriends(result.Text);
    }
	
	private string getMyDownloadURL()
	{
		// Appends the referrer with & when the URL already has a query, so "x?a=1" gives
		// "x?a=1&referrer=" followed by the UUID.
		return DOWNLOAD_URL + (DOWNLOAD_URL.Contains("?") ? "&" : "?") + "referrer=" + my.UUID;
	}
	
	private string getPictureURL()
	{
		// Range(0, 10) on ints excludes 10, so the image number is 0 to 9.
		return "http://www.game-assets.example/band/images/metal_band_" + UnityEngine.Random.Range(0, 10) + ".jpg?v=2";
	}

	public void FBFeed(string myBonus, string yourBonus, OnInfoUpdated cb = null)
	{
		string	downloadURL = getMyDownloadURL();
		string	comment = string.Format(csText.get(csText.Type.LINK_FEED_BONUS_INFO), myBonus, yourBonus, myOrgName);

	 	// The callback gets 0 whatever the result was.
	 	FB.Feed(string.Empty, downloadURL, string.Empty, csText.get(csText.Type.FB_APPNAME), comment, getPictureURL(), string.Empty, string.Empty, string.Empty, string.Empty, null,
				(FBResult result) => {
					if (cb != null) cb(0);
				}
			);
	}
	
	public void SNSFeed(string myBonus, string yourBonus)
	{
		SNSPost(csText.get(csText.Type.LINK_FEED_AD), getPictureURL(), csText.get(csText.Type.FB_APPNAME), string.Format(csText.get(csText.Type.LINK_FEED_BONUS_INFO), myBonus, yourBonus, myOrgName), getMyDownloadURL());
	}
	
	public void SNSInvite(string myBonus, string yourBonus)
	{
		SNSInvite(csText.get(csText.Type.LINK_FEED_AD), getPictureURL(), csText.get(csText.Type.FB_APPNAME), getMyDownloadURL());
	}
	
	public void FeedBonus(int nBonusType, int nAmount, OnInfoUpdated cb = null)
	{
		// FB_BONUSTYPE holds '/'-separated formats chosen by nBonusType and filled with nAmount
		// and 10. Type 1 later pays nAmount as gold, and any other type pays it as experience.
		string feedText = string.Format(csText.get(csText.Type.FB_BONUSTYPE).Split('/')[nBonusType], nAmount, 10);
		Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("link", 		csGameHelper.DOWNLOAD_URL);
        data.Add("name", 		csText.get(csText.Type.FB_APPNAME));
        data.Add("picture", 	getPictureURL());
  		data.Add("caption", 	csText.get(csText.Type.FB_FEED_HIGH));
        data.Add("description", feedText);
		data.Add("value", 		"'ALL_FRIENDS'");
		
		FB.API ("/me/feed", Facebook.HttpMethod.POST, (FBResult result) => {
			if (result.Error == null && !result.Text.Contains("{\"canceled\":true}")) {// 계시 취소등을 alert으로 표현하고 있으므로
				if (nBonusType == 1) UpdateBonus(nAmount, 0, 10, cb);
				else UpdateBonus(0, nAmount, 10, cb);
			} else {
				if (cb != null) cb(0);
			}
		
		}, data);
	}
	
	private bool LoadFBPicture(string fid)
	{
		// The graph call returns a JSON picture URL, which is then downloaded like any other
		// picture.
		string graphPath = csFBHelper.GetPictureURL(fid, 128, 128);
		
		if (!FB.IsLoggedIn || fid == null || fid == string.Empty) return false;
		
		FB.API(graphPath, Facebook.HttpMethod.GET, (FBResult result) =>
		{
		    if (result.Error != null)
		    {
			    Debug.LogError(result.Error);
			    return;
		    }
			
		    string resultPath 	= csFBHelper.DeserializePictureURLString(result.Text);
 		    StartCoroutine(LoadPictureEnumerator(fid, resultPath));
		}
		);
		return true;
	}
	
	public void MakeSNSConnect(bool bLogIn, OnError cb)
	{
		resultConnection = cb;
		DoSNS(bLogIn ? SNS_ACTION.SnsLogin : SNS_ACTION.SnsLogout);
	}
	
	public void SNSLoginResult(string strParam)
	{
		// Lines are id, name, picture URL, optional UUID, then a list. strUserKey is the UUID
		// without its first three characters.
		if (strParam == null || strParam.Length == 0) {
			if (resultConnection != null) resultConnection("Canceled");
			return;
		}
		string[] splited= strParam.Split(new char[]{'\n'});
		myOrgName	= splited[1];
		myImgURL	= splited[2];
		
		if (splited.Length > 3 && splited[3].Length > 0) {
			my.UUID		= splited[3];
			strUserKey	= splited[3].Substring(3);
		}
		
		if (splited.Length > 3) {
			strMyBandList= string.Empty;
			switch (mySNStype) {
			case SNS.Band:
				// Everything after the UUID line is kept. For "A\nB\nC\nU\nx\ny", IndexOf finds
				// "U" and the result is "x\ny".
				strMyBandList	= strParam.Substring(strParam.IndexOf(splited[3]) + splited[3].Length + 1);
				break;
			case SNS.ForKakao:
				SNSFriends(strParam.Substring(strParam.IndexOf(splited[3]) + splited[3].Length + 1));
				break;
			}
		}
		
		// A two-character id marks a guest, so myFID keeps its old value.
		if (splited[0].Length == 2) { // Guest
			if (resultConnection != null) resultConnection(null);
			MainJob.Enqueue(JOB.CONNECT);
			
			return;
		}
		
		myFID		= splited[0];

		if (resultConnection != null) resultConnection(null);
		MainJob.Enqueue(JOB.CONNECT);
	}
	
	public void SNSFriends(string strParam)
	{
		// Each line is "id\bnick", and ids get an "FK-" prefix: "1\bA\n2\bB" gives "FK-1,FK-2".
		// The first nickname seen for an id is kept.
		strFriendsUUID		= string.Empty;
		
		if (strParam == null || strParam.Length == 0) return;
		string[]	splited= strParam.Split(new char[]{'\n'});
		if (splited == null) return;
			
		foreach (string str in splited) {
			if (str != null && str.Length > 0) {
				string[]	friends		= str.Split(new char[]{'\b'});
				friends[0]		= "FK-" + friends[0];
				if (!nicknames.ContainsKey(friends[0])) nicknames.Add(friends[0], friends[1]);
				strFriendsUUID	+= friends[0] + ",";
			}
		}
		strFriendsUUID = strFriendsUUID.TrimEnd(new char[]{','});
	}
	
	public void SNSInvited(string strParam)
	{
		// Each invited friend is worth 100 gold.
		int	nCount			= int.Parse(strParam);
		
		ShowWait(true);
		UpdateBonus(nCount*100, 0, 0, (int nValue) =>
		{
			ShowWait(false);
			++nDirty;
		});
	}
	
	public void SNSLogOut(string strParam)
	{
		// Only "1" on MARKET 100 or higher forgets the UUID and quits; any other value just hides
		// the wait object.
		if (strParam == "1" && csGameHelper.MARKET >= 100) {
			csLogIn.bAutoLogin = false;
			my.UUID			= string.Empty;
			StoreUserData();
			Application.Quit();
		}
		theGame.ShowWait(false);
	}
	
	public void SNSGoodBye(string strParam)
	{
		SNSLogOut(strParam);
	}
	
//=============================================================================
// 접속 
//=============================================================================
	private void	CreateServerDialog(csTextFile asp)
	{
		string strTitle			= string.Empty;
		string strMessage		= string.Empty;
		
		// Scene 1 holds the title, scene 10 the message, and scene 11 the button labels, separated
		// by '/' or newlines.
		if (asp.readScene(1)) strTitle = asp.readWholeSceneText();
		if (asp.readScene(10)) strMessage = asp.readWholeSceneText();
		
		asp.readScene(11);
		string[] strButtons 	= asp.readWholeSceneText().Trim().Split(new char[]{'/', '\n'});

		// Update stays off until a button is pressed, so no queue is drained while the dialog is
		// open.
		enabled					= false;
		
		csTopmostDialog.Create(this, Vector3.zero, strTitle, strMessage, strButtons 
							, (int idButton) => {
								doCommand(asp, idButton);
								return false;
							} );
	}

	private void doCommand(csTextFile asp, int idButton)
	{
		// The pressed button's index picks an int argument: 777 updates the game, -1 quits, and
		// 888 or any other code just closes the dialog.
		int		nResultCode		= asp.getIntArg(idButton);
		switch (nResultCode) {
		case 777:	UpdateGame(); 		break;
		case 888:	break;
		case -1:	Application.Quit();	break;
		}
		enabled					= true;
	}
	
	public static bool OnEventResult(int nResult, csTextFile src)
	{
		// Always returns false. 998 also resets the stored identity before going back a scene.
		switch (nResult) {
		case -999:			Application.Quit();									return false;
		case 998:			resetUserData(); returnLevel();										return false;
		case 999:			returnLevel();														return false;
		}
		return false;
	}

	void Parse(csTextFile src)
	{
		// A reply without scene 1 is dropped.
		if (!src.readScene(1)) return;
	
		ASP 	nASP = (ASP)src.getIntArg(0);

		switch (nASP)	{
		case ASP.LogIn:	
						parseLogIn(src);
						// Clearing MainJob ends the HANDSHAKING loop, and the zeroed block lets
						// AFTER_HANDSHAKE run on the next frame.
						tmJobBlock	= 0;
						MainJob.Clear();
						MainJob.Enqueue(JOB.AFTER_HANDSHAKE);
						break;																
		case ASP.Report:
						parseReport(src);											break;
		case ASP.UpdateInfo:
						parseInfo(src);
						break;
		case ASP.SRDHK:
						parseSRDHK(src);											break;
		case ASP.Item:
						parseItem(src);
						break;
		case ASP.ListResult:
						// The handler is nulled before it runs, so it can start the next list
						// request itself.
						if (parseGeneralResult != null) { OnParseASP tempRef = parseGeneralResult; parseGeneralResult=null; tempRef(src); }
						break;
		case ASP.GooglePurchase:
						parseGooglePurchase(src);									break;
		case ASP.Delete:
						if (resultDelete != null) resultDelete();
						break;
		case ASP.Invite:
						parseInvite(src);											break;
		case ASP.Mission:
						if (resultMission != null) { OnParseASP tempRef = resultMission; resultMission=null; tempRef(src); }
						break;
		case ASP.Error:
						ShowWait(false);
						CreateServerDialog(src);
						break;
		case ASP.Location:
						break;
		case ASP.RedeemCodeResult:
						if (resultRedeem != null) { OnParseASP tempRef = resultRedeem; resultRedeem=null; tempRef(src); }
						break;
		default:		Debug.LogError("Unknown Scene Key" + nASP);					break;
		}
	}
//=============================================================================
	private void parseLogIn(csTextFile src)
	{
		// Scene 1 carries revision and mail counts. Scene 2 holds four lines followed by integer
		// arguments, and argument 10 is not read.
		nRevision			= src.getIntArg(2);
		nOldMail			= src.getIntArg(3);
		nNewMail			= src.getIntArg(4);

		if (!src.readScene(2)) return;
		my.Name				= src.readNextLine();
		my.LOC				= src.readNextLine();
		my.FID				= src.readNextLine();
		string newUUID		= src.readNextLine();
		my.RID				= src.getIntArg(0);
		my.RP				= src.getIntArg(1);
		my.Avatar			= src.getIntArg(2);
		my.Exp				= src.getIntArg(3);
		my.Win				= src.getIntArg(4);
		my.Lose				= src.getIntArg(5);
		nStar				= src.getIntArg(6);
		my.Purchased		= src.getIntArg(7);
		// Never below 1.
		nRewardedLevel		= Mathf.Max(1, src.getIntArg(8));
		fLeftTimeNextTurn	= src.getIntArg(9);
		my.UsedStar			= src.getIntArg(11);
		my.Gold				= src.getIntArg(12);
		csBonusDialog.SetBonusTime(nStar, fLeftTimeNextTurn);
		// A non-empty UUID from the server replaces the local one and is saved at once.
		if (newUUID.Length > 0) {
			my.UUID			= newUUID;
			StoreUserData();
		}
		++nDirty;
	}
	
	void parseReport(csTextFile src)
	{
		if (src.readScene(2)) {
			my.RID				= src.getIntArg(0);
			my.RP				= src.getIntArg(1);
			my.Avatar			= src.getIntArg(2);
			csItemHelper.SetNewAvatar(my.Avatar);
			my.Exp				= src.getIntArg(3);
			my.Win				= src.getIntArg(4);
			my.Lose				= src.getIntArg(5);
		}
	}
	
	void parseInfo(csTextFile src)
	{
		// ID_INFO echoes the Type= of the INFO_Update request: 1 name, 8 avatar, 9 bonus, 10
		// tutorial, 13 level up, 14 link bonus. Other types still update the scene 1 fields.
		int				ID_INFO	= src.getIntArg(1);
			
		my.Purchased	= src.getIntArg(3);
		nStar			= src.getIntArg(4);
		fLeftTimeNextTurn= src.getIntArg(5);
		my.UsedStar		= src.getIntArg(6);
		csBonusDialog.SetBonusTime(nStar, fLeftTimeNextTurn);

		// Without scene 2 the callback is not called, and resultInfo stays set.
		if (!src.readScene(2)) return; 	// 결과값 존재하지 않음
		long param0		= src.getLongArg(0);
		switch (ID_INFO)
		{
		case 1:	my.Name							= src.readNextLine();									break;
		case 8:	my.Avatar						= (int)param0; my.SPEC=src.readWholeSceneText().Trim(); csItemHelper.SetNewAvatar((int)param0); break;
		case 9: case 10: if (src.readScene(9)) { my.Gold	= src.getIntArg(0); my.Exp	= src.getIntArg(1); }							break;
		case 13: nRewardedLevel = (int)param0; if (src.readScene(9)) my.Gold = src.getIntArg(0);												break;
		case 14:	 csLinkBonusDialog.myBonus	= src.readNextLine(); csLinkBonusDialog.yourBonus		= src.readNextLine();					break;
		}
		
		++nDirty;
		if (resultInfo != null) {
			// The handler may register a new one; it is kept only if it differs from the one just
			// called.
			OnInfoUpdated tempRef = resultInfo; resultInfo((int)param0); if (tempRef == resultInfo) resultInfo	= null;
		}
	}
	
	public void parseSRDHK(csTextFile src)
	{
		// Scene 11 holds rank, last rank and the packed stats value.
		if (src.readScene(11)) {
			my.nRank			= src.getIntArg(0);
			my.nLastRank		= src.getIntArg(1);
			my.SRDHK			= (uint)src.getIntArg(2);
			if (resultSRDHK  != null) resultSRDHK(my.SRDHK);
			++nDirty;
		}
	}
	
	public void parseItem(csTextFile src)
	{
		// A negative result means the purchase failed; scene 8 carries the token balance and scene
		// 9 the gold.
		int		nRes	= src.getIntArg(1);
		if (src.readScene(8)) {
			if (nRes < 0) {
				csDialog.CloseLastModal();
				csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_NOTIFY), csText.get(csText.Type.GARAGE_NOT_ENOUGH_ELRORO), new string[] {csText.get(csText.Type.OK), csText.get(csText.Type.INAPP_PURCHASE)}
									, delegate(int idButton) {
										// Button 1 opens the in-app shop.
										if (idButton==1/*INAPP_PURCHASE*/) csInAppShopDialog.Create(null);
										return false;
									});
			} else {
				my.Purchased= src.getIntArg(0);
				++nDirty;
			}
		}
		
		if (src.readScene(9)) {
			if (nRes < 0) {
				csDialog.CloseLastModal();
				csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_NOTIFY), csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY), new string[] {csText.get(csText.Type.OK), csText.get(csText.Type.INAPP_PURCHASE)}
									, delegate(int idButton) {
										if (idButton==1) {
											// Button 1 opens the item shop, or switches an open
											// one to tab group 0.
											if (csItemShopDialog.theInstance) csItemShopDialog.theInstance.Tab2Group(0);
											else csItemShopDialog.Create(null);
										}
										return false;
									});
			} else {
				my.Gold		= src.getIntArg(0);
				++nDirty;
			}
		}

		if (src.readScene(100)) {
 			// Owned items; only ids 0 to 4 carry locale info text.
 			while (src.readNextScene()) {// 보유목록 받고
				int			id		= src.getIntArg(0);
				int			op		= src.getIntArg(1);
				int			param	= src.getIntArg(2);
				ShopItem	newItem	= csItemHelper.AddBoughtItem(new ShopItem(id, op, param, false));
				if (id >= 0 && id < 5) newItem.lsInfo = csLocaleString.Make(src.readWholeSceneText().Trim());
			}
		}

		// The sale list is read only while NewSellings(false) is true. MARKET below 100 also gets
		// item 7099 first, worth 50 gold.
		if (src.readScene(101) && csItemHelper.NewSellings(false)) {
			if (csGameHelper.MARKET < 100) {
				csItemHelper.AddInfo(new ShopItem(7099, 0, 0, 1, true, csLocaleString.Make("|+50 G"), csLocaleString.Make("en|Watch Ads/ko|동영상 광고"), 0));
			}
			while (src.readNextScene()) {// 판매목록 받고
				csItemHelper.AddInfo(new ShopItem(src.getIntArg(0), src.getIntArg(1), src.getIntArg(2), 0, (src.getIntArg(3) == 1), csLocaleString.Make(src.readNextLine()), csLocaleString.Make(src.readWholeSceneText().Trim()), src.getIntArg(4)));
			}
		}

		if (src.readScene(103)) {
 			// Acquired items are added with parameter 0.
 			while (src.readNextScene()) { // 획득목록 추가
				csItemHelper.AddBoughtItem(new ShopItem(src.getIntArg(0), src.getIntArg(1), 0, true));
			}
		}

		++nDirty;
		if (resultPurchase != null)	{
			OnPurchseResult tempRef = resultPurchase; resultPurchase(nRes); if (tempRef == resultPurchase) resultPurchase = null;
		}
	}

	private void parseGooglePurchase(csTextFile src)
    {
		// A positive result is the new purchased total.
		int		nRes	= src.getIntArg(1);
		if (nRes > 0) {
			my.Purchased	= nRes;
			++nDirty;
		}
		
		if (resultInApp != null) {
			OnInAppResult tempRef = resultInApp; resultInApp(nRes); if (tempRef == resultInApp) resultInApp = null;
		}
   }
   
	private void parseInvite(csTextFile src)
    {
		int		nID			= src.getIntArg(1);
		string strName		= string.Empty;
		// A name line follows only when the id is positive.
		if (nID > 0) {
			strName				= src.readNextLine();
		}
		
		if (resultInvite!= null) resultInvite(strName);
    }

	public override void MakeMoney(int nItemType)
	{
		// Enters room -888 before the base class runs.
		net.EnterRoom(-888);
		base.MakeMoney(nItemType);
	}
	

	public void GoogleInAppResult(string strComposition)
	{
		// Parts are separated by '\b': JSON, index, signature, and an optional report URL. A
		// negative index sends nothing.
		string[] strParam	= strComposition.Split('\b');
		int		nIndex		= int.Parse(strParam[1]);
		if (nIndex >= 0) {
			GoogleUpdatePurchased(nIndex, strParam[0], strParam[2], 
													(int result) => {
														if (strParam.Length > 3) BandReport(strParam[3]);
														RequestItemLeft();
														csAchievement.Open(csAchievement.Type.ACH_THANK_YOU);
														csGameHelper.DisableAd();
													});
		}
	}
	
	public void BandReport(string strURL)
	{
		// Only MARKET 100 to 199 logs the URL.
		if (csGameHelper.MARKET >= 100 && csGameHelper.MARKET < 200) net.ReqURL("Band_Log.asp?URL="+csTextFile.StringToBase64URLSafe(strURL), OnNetwork_AckURL);
	}
	
	private void dighehsqjfdjTek(string strReturn)
	{
		// Leaves to room 0, then pays the InAppParam row for the index; a negative index pays
		// nothing.
		net.EnterRoom(0);

		int	index	= int.Parse(strReturn);
		if (index >= 0) {
			UpdatePurchased(InAppParam[index,1], InAppParam[index,0]);
			RequestItemLeft();
			csAchievement.Open(csAchievement.Type.ACH_THANK_YOU);
			csGameHelper.DisableAd();
		}
	}
	
	public void EarnReward(string strBonus)
	{
		// Only reward type 0 is paid, as 50 gold; any other type returns before anything is sent.
		int nType	= int.Parse(strBonus);
		int nEarn	= 0;
		
		switch(nType) {
		case 0:	nEarn = 50;	break;
		default: return;
		}
		
		theGame.ShowWait(true);
		UpdateBonus(nEarn, 0, 0, (int cbBonus) => 	{
														theGame.ShowWait(false);
														csGarage.theGarage.UpdateUserInfo();
													});
	}
	private void TapJoyResult(string strReturn)
	{
	}

	private void TapJoyEarn(string strReturn)
	{
		// The local total is raised before the server confirms it.
		int nEarn	= int.Parse(strReturn);
		my.Purchased	+= nEarn;
		UpdatePurchased(nEarn, 0);
		csMobileHelper.ShowAnimation("_UI", "InApps", false);
	}
	
	public void OnInvited(string strParam)
	{
		// Handled only in room 0, with input "server/room". A logged-in player on the same server
		// joins directly; otherwise CONNECT uses the invited server on the next connect.
		if (csNetwork.nRoomID == 0) {
			string[]	strInviteInfo	= strParam.Split('/');
			csGameHelper.INVITED_SERVER	= int.Parse(strInviteInfo[0]);
			csGameHelper.INVITED_ROOM	= int.Parse(strInviteInfo[1]);

			if (net!=null && my.RID!=0 && csGameHelper.INVITED_SERVER == net.idConnection) {
				net.JoinRoomEX(csGameHelper.INVITED_ROOM);
			} else {
				preferServer				= csGameHelper.INVITED_SERVER;
				Reconnect();
			}
		}
	}
//=============================================================================
// 접속완료 & 연결 끊김
//
	public void OnConnected(csNetwork connection, bool bConnected)
	{
		// The first success claims net, and later successes are disconnected. Example with three
		// servers: nConnectTry goes from 3 to 2 to 1 as the first two fail, and both are ignored.
		// The third failure reaches 0 with no net and takes the failure path.
		csNet.Enter();
		tmJobBlock	= 0;
		nConnectTry--;
		
		if (bConnected) {
			if (net == null) {
				net					= connection;
				net.cbTalk			= OnNetwork_Talk;
				net.cbNotification	= OnNotificaiton;
				net.cbSystemNotify	= OnSystemNotify;
				resultConnection	= null;
			} else if (net != connection) {
				connection.DelayedDisconnect(0);
				csNet.Leave();
				return;
			}
			
			MainJob.Enqueue(JOB.HANDSHAKE);
		} else {
			// A failure is ignored while attempts are pending, or when it belongs to a connection
			// other than the current one.
			if ((net==null && nConnectTry > 0) || (net!=null && net != connection)) {
				connection.DelayedDisconnect(0);
				csNet.Leave();
				return;
			}
			
			if (net==null) {
				// After all attempts fail, -1 is saved so the next CONNECT dials every server.
				preferServer		= -1;
				StoreUserData();
				if (resultConnection != null) {
					MainJob.Clear();
					MainJob.Enqueue(JOB.IDLE_1SEC);
					MainJob.Enqueue(JOB.CONNECT_FAIL);
					csNet.Leave();
					return;
				}
			}
			
			// Reached when the current connection fails, or when all attempts fail with no one
			// waiting for the result.
			MainJob.Enqueue(JOB.RELOGIN);
		}
		csNet.Leave();
	}

	public void OnEnterRoom(int nRoomID)
	{
		switch (nRoomID) {
		// Entering room 0 clears any pending jobs.
		case 0: MainJob.Enqueue(JOB.CLEAR); break;
		}
  	}
 
	public static void OnSystemNotify(csNetwork.typeNotify msg)
	{
		switch (msg.nNotifyType)
		{
		// Type 1 with a parameter of zero or less disconnects now. Otherwise the server-down
		// message is shown for nParam1 seconds.
		case 1:	if (msg.nParam1 <= 0) net.Disconnect(); else ShortMsgQue.Enqueue(new SystemNotifyMessage(csText.get(csText.Type.SERVER_DOWN), msg.nParam1, true));	break;
		}
	}
	
	public static void OnNotificaiton(string strMessage, float tAlive = 5)
	{
		ShortMsgQue.Enqueue(new SystemNotifyMessage(strMessage, tAlive, false));
	}
	
	public void OnNetwork_AckURL(csTextFile src)
	{
		// Queued only; Parse runs from Update.
		netASP.Enqueue(src);
 	}

	public void OnNetwork_Talk(int idFrom, byte type, byte[] src)
	{
		netEvent.Enqueue(new csNetwork.typeSerialized(idFrom, type, src));
 	}
//=============================================================================
// 게임 DB 처리

	public void Unsubscribe(OnJobDone cb)
	{
		resultDelete	= cb;
		// Each request method stores its callback in a shared field, so a second request of the
		// same kind before the reply replaces the first callback.
		net.ReqURL("ACC_Delete.asp?UDID="+my.UUID + "&FID="+myFID, OnNetwork_AckURL);
	}

	public void UpdateName(OnInfoUpdated cb)
	{
		resultInfo	= cb;
		// Text arguments are sent as URL-safe Base64.
		net.ReqURL("INFO_Update.asp?Type=1&Param="+csTextFile.StringToBase64URLSafe(my.Name), OnNetwork_AckURL);
	}
	
	public void TestTurn(int nReqTurn, OnInfoUpdated cb)
	{
		resultInfo	= cb;
		net.ReqURL("INFO_Update.asp?Type=12&Param="+nReqTurn, OnNetwork_AckURL);
	}
	
	public void TestRecommand(OnInfoUpdated cb)
	{
		resultInfo	= cb;
		net.ReqURL("INFO_Update.asp?Type=14", OnNetwork_AckURL);
	}

	public void UseTurn(int nTurn, OnInfoUpdated cb)
	{
		resultInfo	= cb;
		net.ReqURL("INFO_Update.asp?Type=11&Param="+nTurn, OnNetwork_AckURL);
	}
	
	public void UpdatePurchased(int n, int nPrice)
	{
		net.ReqURL("INFO_Update.asp?Type=4&Param="+n+"&Price="+nPrice+"&MARKET="+csGameHelper.MARKET, OnNetwork_AckURL);
	}
	
	public void GoogleUpdatePurchased(int n, string json, string sig, OnInAppResult cb = null)
	{
		resultInApp	= cb;
		net.ReqURL("Google_Purchase.asp?Type="+n+"&JSON="+csTextFile.StringToBase64URLSafe(json)+"&SIG="+csTextFile.StringToBase64URLSafe(sig)+"&TM="+csGameHelper.MARKET, OnNetwork_AckURL);
	}

	public void RequestItemLeft(OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		// MC_ITEM_Update W codes: -1 full info, 0 refresh, 1 token purchase, 2 consume, 3 gold
		// purchase, 4 spec, 5 extra. parseItem handles every reply.
		net.ReqURL("MC_ITEM_Update.asp?W=0", OnNetwork_AckURL);
	}

	public void RequestItemInfos()
	{
		net.ReqURL("MC_ITEM_Update.asp?W=-1", OnNetwork_AckURL);
	}
	
	public void RequestItemPurchaseWithToken(int idItem, OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		net.ReqURL("MC_ITEM_Update.asp?W=1&C="+idItem, OnNetwork_AckURL);
	}

	public void RequestItemPurchaseWithGold(int idItem, OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		net.ReqURL("MC_ITEM_Update.asp?W=3&C="+idItem, OnNetwork_AckURL);
	}

	public void RequestConsumeEtcItem(int idItem, int p0, OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		net.ReqURL("MC_ITEM_Update.asp?W=2&P="+p0+"&C="+idItem, OnNetwork_AckURL);
	}
	
	public void RequestSpecUpdate(int idItem, string strSpec, int nReqGold, OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		net.ReqURL("MC_ITEM_Update.asp?W=4&P="+nReqGold+"&C="+idItem+"&SPEC="+csTextFile.StringToBase64URLSafe(strSpec), OnNetwork_AckURL);
	}
	
	public void RequestXtraUpdate(int idItem, int nAvatar, OnPurchseResult cb = null)
	{
		resultPurchase	= cb;
		net.ReqURL("MC_ITEM_Update.asp?W=5&C="+idItem+"&P="+nAvatar, OnNetwork_AckURL);
	}
	
	public void RequestSRDHKUpdate(int nRun, int nDeal, int nHeal, int nKill, OnSRDHK cb = null)
	{
		resultSRDHK	= cb;
		net.ReqURL("MC_Rank_Update2.asp?R="+nRun+"&D="+nDeal+"&H="+nHeal+"&K="+nKill, OnNetwork_AckURL);
	}

	public void RequestSRDHKQuery(OnSRDHK cb = null)
	{
		resultSRDHK	= cb;
        
		// Without parameters this only queries the current values.
		net.ReqURL("MC_Rank_Update2.asp", OnNetwork_AckURL);
	}

	public void RequestRanking(int nStart, int nLen, OnParseASP cb)
	{
		// Every list request shares parseGeneralResult, so only the latest one is answered.
		parseGeneralResult	= cb;
        
		net.ReqURL("MC_Rank_Result2.asp?S="+nStart+"&L="+nLen, OnNetwork_AckURL);
	}

	public void RequestBFRanking(OnParseASP cb)
	{
		parseGeneralResult	= cb;
		
		net.ReqURL("MC_BF_Rank.asp", OnNetwork_AckURL);
	}

	public void RequestNationRanking(OnParseASP cb)
	{
		parseGeneralResult	= cb;
		
		net.ReqURL("MC_Nation_Rank.asp", OnNetwork_AckURL);
	}

	public void RequestNSRanking(OnParseASP cb)
	{
		parseGeneralResult	= cb;
		
		net.ReqURL("MC_NS_Rank.asp", OnNetwork_AckURL);
	}

	public void RequestBBRanking(OnParseASP cb)
	{
		parseGeneralResult	= cb;
		
		net.ReqURL("MC_BB_Rank.asp", OnNetwork_AckURL);
	}

	public void RequestKakaoRanking(OnParseASP cb)
	{
		parseGeneralResult	= cb;
        
		net.ReqURL("MC_FK_Rank.asp?FUID="+strFriendsUUID, OnNetwork_AckURL);
	}

	public void ChangeAvatar(int nAvatar, OnInfoUpdated cb = null)
	{
		resultInfo	= cb;
		net.ReqURL("INFO_Update.asp?Type=8&Param="+nAvatar, OnNetwork_AckURL);
	}
	
	public void UpdateBonus(int nGold, int nExp, int nMS, OnInfoUpdated cb = null)
	{
		resultInfo	= cb;
		// Experience goes in Param and gold in Price.
		net.ReqURL("INFO_Update.asp?Type=9&Param="+nExp+"&Price="+nGold+"&MS="+nMS, OnNetwork_AckURL);
	}

	public void ReportLevelUp(OnInfoUpdated cb = null)
	{
		resultInfo = cb;
		net.ReqURL("INFO_Update.asp?Type=13", OnNetwork_AckURL);
	}

	public void TutorialComplete(OnInfoUpdated cb = null)
	{
		resultInfo		= cb;
		net.ReqURL("INFO_Update.asp?Type=10", OnNetwork_AckURL);
	}

	public void Invite(int target, string title, string msg, OnInviteResult cb = null)
	{
		resultInvite	= cb;
		net.ReqURL("SEND_Invite.asp?tid="+target+"&r="+csNetwork.nRoomID+"&s="+net.idConnection+"&title="+csTextFile.StringToBase64URLSafe(title)+"&msg="+csTextFile.StringToBase64URLSafe(msg), OnNetwork_AckURL);
	}
	
	public void UpdateBlockInvitation(OnInfoUpdated cb = null)
	{
		resultInfo	= cb;
		// Uses the same id plus 100 encoding as SV in LinkRoot.
		net.ReqURL("INFO_Update.asp?Type=15&Param="+(net.idConnection + (bBlockInvitation ? 100 : 0)), OnNetwork_AckURL);
	}

	public void UpdateLocation(Location nLoc)
	{
		net.ReqURL("LOC_Update.asp?LOC="+((int)nLoc), OnNetwork_AckURL);
	}
	
	public void RequestKakaoInfo(OnParseASP cb)
	{
		parseGeneralResult = cb;
		// Debug mode asks for a random friend list instead of the stored one.
		if (DEBUG_MODE) {
			net.ReqURL("MC_FK_List.asp?FUID=RANDOM", OnNetwork_AckURL);
		} else {
			net.ReqURL("MC_FK_List.asp?FUID="+strFriendsUUID, OnNetwork_AckURL);
		}
	}
	
	public void RequestMailList(OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp", OnNetwork_AckURL);
	}

	// 보낸 목록
	public void RequestSentMailList(OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=5", OnNetwork_AckURL);
	}
	
	public void RequestMailDelete(int idMail, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=3&P="+idMail, OnNetwork_AckURL);
	}
	
	public void RequestMailRead(int idMail, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=2&P="+idMail, OnNetwork_AckURL);
	}
	
	public void RequestMailWrite(string strTarget, string strMessage, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=4&TO="+csTextFile.StringToBase64URLSafe(strTarget)+"&MSG="+csTextFile.StringToBase64URLSafe(strMessage), OnNetwork_AckURL);
	}

	public void OnNewMail(string strMsg)
	{
		nDirty++;
		nNewMail++;
	}
//=============================================================================
// 연구
//
	public bool IsAvailSkill(int idMech, int nOrder)
	{
		// Markets below 200 have every skill. Otherwise bit idMech*6+nOrder of nRewardedLevel
		// decides, so mech 2 order 3 reads bit 15.
		if (csGameHelper.MARKET < 200) return true;
		
		return ((nRewardedLevel & (1<<(idMech*6+nOrder))) != 0);
	}
	
	public void EnableSkill(int idMech, int nOrder)
	{
		// Sets the bit locally only; nothing is sent to the server.
		if (csGameHelper.MARKET >= 200) nRewardedLevel	|= (1<<(idMech*6+nOrder));
	}
	
	public bool IsResearchableSkill(int idMech, int nOrder)
	{
		// Level 12 gives 12/5 = 2, so nOpenLev is 4. Order 3 returns false, and order 4 is
		// researchable unless its bit is already set.
		int		nOpenLev	= (int)(csItemHelper.GetLevel((csUnitBase.Type) idMech) / 5.0f);
		
		nOpenLev			= Mathf.Clamp(2 + nOpenLev, 2, 6);
		if (nOrder < nOpenLev) return false;	// 4 / 6 스킬은 열리지 않은 상태
			
		return !IsAvailSkill(idMech, nOrder);
	}
	
	public void RequestRDList(int idMech, int nOrder, OnParseASP cb)
	{
		parseGeneralResult = cb;
		// P packs the mech in the high 16 bits and the order in the low bits: mech 2, order 3
		// gives 131075.
		net.ReqURL("MC_RD_List.asp?P="+((idMech << 16) | nOrder) + "&FUID="+strFriendsUUID, OnNetwork_AckURL);
	}
	
	public void RequestResearchStatus(int idMech, int nOrder, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=1000&P="+((idMech << 16) | nOrder), OnNetwork_AckURL);
	}

	public void RequestResearchReply(int idMail, bool bAffirmative, OnParseASP cb)
	{
		parseGeneralResult = cb;
		// 1001 accepts and 1002 declines.
		net.ReqURL("MC_Mail_List.asp?AC="+(bAffirmative ? 1001 : 1002)+"&P="+idMail, OnNetwork_AckURL);
	}

	public void RequestResearchComplete(int idMech, int nOrder, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=1003&P="+((idMech << 16) | nOrder), OnNetwork_AckURL);
	}

	public void RequestResearch(int toRID, int idMech, int nOrder, OnParseASP cb)
	{
		parseGeneralResult = cb;
		net.ReqURL("MC_Mail_List.asp?AC=1004&P="+((idMech << 16) | nOrder)+"&R="+toRID, OnNetwork_AckURL);
	}

//=============================================================================
// 미션
//
	public void RequestMission(int typeMission, int nAction, string strWinners, string strStartingMembers, OnParseASP cb)
	{
		resultMission = cb;
		// The member strings are sent without encoding.
		net.ReqURL("MC_Mission.asp?T="+typeMission+"&AC="+nAction+"&SM="+strWinners+"&M="+strStartingMembers, OnNetwork_AckURL);
	}
//=============================================================================
// 레딤
//
	public void RequestRedimBonus(string strRedimCode, OnParseASP cb)
	{
		resultRedeem = cb;
		net.ReqURL("ACC_BonusResult.asp?RC="+csTextFile.StringToBase64URLSafe(strRedimCode), OnNetwork_AckURL);
	}
//=============================================================================
// 이메일 보내기
//
	public void SendEMail(string addr, string strSubject, string strBody)
	{
 		Application.OpenURL("mailto:" + addr + "?subject=" + EscapeURL(strSubject) + "&body=" + EscapeURL(strBody));
	}

	private string EscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}
//=============================================================================
// 간단 알림창	
//
	public void SimpleNotify(string strTitle="", string strMessage="", csDialog.OnDialogResult cb=null)
	{
		csDialog.Create(null, Vector3.zero, strTitle, strMessage, csText.get(csText.Type.OK), cb);
	}

	public void ShareScreenShot()
	{
		StartCoroutine("_ShareScreenShot");
	}

	public IEnumerator _ShareScreenShot()
	{
	    // Create a texture the size of the screen
	    var tex = new Texture2D( Screen.width, Screen.height );
	    
	    // Read screen contents into the texture
	    yield return new WaitForEndOfFrame();
	    // Pixels are read only after WaitForEndOfFrame, once the frame has been rendered.
	    tex.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0 );
	    tex.Apply();
	    
	    // Encode texture into JPG
	    var bytes = tex.EncodeToJPG(75);
		// The same file is overwritten on each share.
		string strImagePath = Application.persistentDataPath + "/ScreenShot.jpg";
		File.WriteAllBytes(strImagePath, bytes);
		Destroy(tex);
		
		csGameHelper.ShareImage(strImagePath);
	}  
	public enum DLG_TYPE{DLG_NETWORKFAIL=0, DLG_MATCH, DLG_MATCHFAIL, DLG_RECOVERFAIL, DLG_SIMPLE_TEXT, DLG_ACHIVEMENT, DLG_INAPP_CONFIRM, DLG_ASP=1000}
	/// <summary>
	/// Values are cast to scene build indices, so LogIn is 2 and Garage is 3.
	/// </summary>
	public enum Scene
	{
		Intro, TermOfUsage, LogIn, Garage, TermOfUsage_KO, TestDrive, Arena00, Arena01
	};
	/// <summary>
	/// Sent as its integer value by UpdateLocation.
	/// </summary>
	public enum Location {Off_Line, On_Line, Waiting, Playing, Blocked, Log_Out};
	/// <summary>
	/// Saved in PlayerPrefs as an int, so the order of the values must stay fixed.
	/// </summary>
	public enum SNS {none, FaceBook, Kakao, Band, ForKakao, GooglePlus};
	public enum Protocol {BS_MAILLIST = 11};								// scene of a list reply, as every other list page reads
	public enum MailType {Bonus_Golds = 1, Bonus_Medalstar, Bonus_Exps};	// csMailLine: 1 G, 2 MS, 3 Exp
	public enum ReportCode {ClaimedXtra, UseBooster};						// codes of csNetwork.Report
}
