using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 1 to 3 (intro, terms of use, login screen) and the login error path, through the scene views of
// examples/Player loaded as the player loads them, Intro first.
[Collection("Game")]
public class StartTests : IDisposable
{
	readonly List<string> scenes = new List<string>();

	// A start with these PlayerPrefs, as examples/Player sets the engine up.
	void Start(string uuid, int sns = 0, int server = -2)
	{
		PlayerPrefs.SetString("UUID", uuid);
		PlayerPrefs.SetInt("SNS", sns);
		PlayerPrefs.SetInt("Server", server);
		EnginePlayer.Reset();
		csGame.net = null;
		csGame.MainJob.Clear();
		csGame.LevelHistory.Clear();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		EnginePlayer.Scenes[(int)csGame.Scene.TermOfUsage] = "TOU";
		EnginePlayer.Scenes[(int)csGame.Scene.TermOfUsage_KO] = "TOU KO";
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			scenes.Add(name);
			string file = Path.Combine(AppContext.BaseDirectory, "Scenes", (csGame.Scene)index + ".scene");
			if (File.Exists(file)) EnginePlayer.AddView(file);
		};
		EnginePlayer.Load((int)csGame.Scene.Intro);
		UnityEngine.Object.DontDestroyOnLoad(csGame.theGame.gameObject);	// csGame keeps itself only the first time in a process
	}

	public void Dispose()
	{
		csIntro.bServerSelect = false;
		csLogIn.bAutoLogin = false;
		csGame.mySNStype = csGame.SNS.none;
		csSimpleButton.block = false;
		csDialog.Popup.Clear();
		EnginePlayer.Reset();
	}

	static void Tap(string path)
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find(path)));
		EnginePlayer.Run(0.2f);
	}

	static bool Shown(string path)
	{
		return GameObject.Find(path) != null;
	}

	[Fact]
	public void IntroTapGoesToLogInForKnownUserAndStepsRunOutToTermsForNewUser()
	{
		Start("udid-known", 0, 0);
		EnginePlayer.Run(1f);
		Assert.True(Shown("CI"));
		Assert.Equal(new string[] { "Intro" }, scenes);
		EnginePlayer.Touch(new Vector2(400, 240));
		EnginePlayer.Run(0.2f);
		Assert.Equal(new string[] { "Intro", "LogIn" }, scenes);
		Assert.False(csIntro.bServerSelect);

		scenes.Clear();
		Start("");
		EnginePlayer.Run(2.4f);
		Assert.Equal(new string[] { "Intro" }, scenes);
		EnginePlayer.Run(0.3f);
		Assert.Equal(new string[] { "Intro", "TOU" }, scenes);
		Assert.True(csIntro.bServerSelect);		// a new user picks one of the three servers
	}

	[Fact]
	public void KoreanTermsNeedBothConsentsThenStoreNewUserAndGoToLogIn()
	{
		Start("");
		csGame.theGame.LANGUAGE = "ko";
		EnginePlayer.Run(6f);					// the rating screen comes in Korean
		Assert.Equal(new string[] { "Intro", "TOU KO" }, scenes);

		Assert.True(EnginePlayer.TapGui("이용약관에 동의합니다"));
		EnginePlayer.Run(0.2f);
		Assert.True(EnginePlayer.TapGui("계속"));
		EnginePlayer.Run(0.2f);
		Assert.Equal(2, scenes.Count);
		Assert.Contains("[Toggle on] 이용약관에 동의합니다", EnginePlayer.GuiText);

		Assert.True(EnginePlayer.TapGui("개인정보 취급방침에 동의합니다"));
		EnginePlayer.Run(0.2f);
		Assert.True(EnginePlayer.TapGui("계속"));
		EnginePlayer.Run(0.2f);
		Assert.Equal(new string[] { "Intro", "TOU KO", "LogIn" }, scenes);
		string uuid = PlayerPrefs.GetString("UUID", "");
		Assert.Equal(36, uuid.Length);
		Assert.Equal(uuid, csGame.my.UUID);
		Assert.Equal(-2, PlayerPrefs.GetInt("Server", 0));
	}

	[Fact]
	public void LogInShowsVersionAndMarketButtonsAndGuestConnectEndsAtSecurityCheck()
	{
		Start("udid-known", 0, 0);
		EnginePlayer.Run(4f);
		Assert.Equal(new string[] { "Intro", "LogIn" }, scenes);
		Assert.Equal("v 1.08.02 build 201501270\nCopyright(c)2014 Sample Studio", GameObject.Find("Version").GetComponent<csMsText>().strText);
		Assert.Equal("Guest Login", GameObject.Find("Buttons/Guest/Label").GetComponent<csMsText>().strText);
		Assert.True(Shown("Google"));
		Assert.False(Shown("Rating"));			// only for Korean

		Tap("Buttons/Guest");
		EnginePlayer.Run(1.2f);
		Assert.False(Shown("Buttons"));
		Assert.True(csGame.theGame.IsWaiting());
		csTopmostDialog dlg = (csTopmostDialog)UnityEngine.Object.FindObjectOfType(typeof(csTopmostDialog));
		Assert.Equal("Security Check Failed", dlg.msTitle.strText);
		Assert.Null(csGame.net);

		Tap("TopMostDialog(Clone)/CircleButton(Clone)");
		Assert.True(EnginePlayer.HasQuit);

		Start("udid-known", 0, 0);
		EnginePlayer.Run(4f);
		Tap("Google");		// nobody signs in off Android: the wait ends, and a failed store sign-in asks for the server
		Assert.False(csGame.theGame.IsWaiting());
		Assert.True(Shown("Server(Clone)/Auto"));
		Assert.False(Shown("Buttons"));

		csGameHelper.MARKET = 200;				// Kakao: its mark and its sign-in in place of the buttons
		try {
			Start("udid-known", 0, 0);
			EnginePlayer.Run(6f);				// after the partner's splash
			Assert.True(Shown("KakaoMark"));
			Tap("Kakao");						// nobody signs in off Android either: with its one server, back to the sign-in
			Assert.True(Shown("Kakao"));
		} finally {
			csGameHelper.MARKET = 4;
		}
	}

	[Fact]
	public void FailedFacebookAutoLoginBringsButtonsBackAndGuestThenAsksForServer()
	{
		Start("udid-fb", (int)csGame.SNS.FaceBook, 0);
		EnginePlayer.Run(4f);
		Assert.Equal(new string[] { "Intro", "LogIn" }, scenes);
		Assert.False(csGame.theGame.IsWaiting());
		Assert.True(Shown("Buttons/Guest"));
		Assert.Equal(-1, PlayerPrefs.GetInt("Server", 0));

		Tap("Buttons/Guest");
		Assert.True(Shown("Server(Clone)/Auto"));
		Tap("Server(Clone)/Europe");
		Assert.Equal(2, PlayerPrefs.GetInt("Server", 0));
		Assert.Equal(csGame.SNS.none, csGame.mySNStype);
		Assert.True(csGame.theGame.IsWaiting());
	}
}
