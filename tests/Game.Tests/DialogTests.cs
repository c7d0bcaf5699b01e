/*
 * Drives csGame's message boxes, the server-selection dialog, the connect-failure dialogs and the
 * server's messages by stepping EnginePlayer frames and tapping button colliders. The constructor
 * starts a GameServer and loads a hand-built LogIn scene that holds csGame. It also clears
 * csGame's static queues and player, so each test starts from the same state. Dispose disconnects
 * whatever csGame.net holds and stops the server. Tests either open boxes directly with
 * csDialog.Create or hand a csNetwork to csGame.OnConnected. They then step frames with
 * Behind.Until until a csDialog appears, and assert its texts and what its buttons do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 4, 5 and 7: the message boxes and their buttons, the server dialog, the connect dialogs
// and the server's messages, through csGame in the LogIn scene and taps on the buttons' colliders.
[Collection("Game")]
public class DialogTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new class instance for each Fact, so every test gets its own server, started
	/// in the constructor and stopped in Dispose.
	/// </summary>
	readonly GameServer server = new GameServer();

	public DialogTests()
	{
		server.Start(0);
		EnginePlayer.Reset();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		// Scenes are built in code rather than loaded from files. Every scene gets a main camera,
		// which the taps need to reach the buttons' colliders.
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			GameObject cam = new GameObject("Camera");
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			cam.AddComponent<Camera>();
			// Only LogIn gets the Game object. A later Garage load therefore adds a camera but
			// never a second csGame.
			if (index != (int)csGame.Scene.LogIn) return;
			GameObject game = new GameObject("Game");
			game.AddComponent<AudioSource>();
			// csGame gets its AudioSource and the wait prefab here, because ShowWait and the
			// connect flow use pfWait.
			game.AddComponent<csGame>().pfWait = (GameObject)Resources.Load("UI/pfWait");
		};
		EnginePlayer.Load((int)csGame.Scene.LogIn);
		// Keeps csGame.theGame alive through the scene loads that tests make later (Garage, then
		// LogIn again).
		UnityEngine.Object.DontDestroyOnLoad(csGame.theGame);		// as its Awake does on the program's first start
		// These statics outlive the instance and are shared with the other classes in the
		// collection, so leftovers from an earlier test are cleared.
		csGame.MainJob.Clear();
		csGame.ShortMsgQue.Clear();
		csGame.net = null;
		csGame.my = new player();
		csGame.my.UUID = "udid-dialogs";
	}

	public void Dispose()
	{
		// csGame.net stays null in tests that never got past the security check.
		if (csGame.net != null) csGame.net.Disconnect();
		csGame.net = null;
		server.Stop();
	}

	// Taps the shown button with that label and plays the two frames of the touch.
	static void Tap(string label)
	{
		// Every shown button with a matching label is tapped. A label that matches nothing taps
		// nothing, so the assertions after the call catch it.
		foreach (csSimpleButton b in UnityEngine.Object.FindObjectsOfType(typeof(csSimpleButton)))
			if (b.GetComponentInChildren<csMsText>().strText == label) Assert.True(EnginePlayer.Tap(b.gameObject));
		EnginePlayer.Run(3f / 30f);
	}

	static csDialog Shown()
	{
		// Returns null when no dialog is open; the tests use that as their "is a box shown" check.
		return (csDialog)UnityEngine.Object.FindObjectOfType(typeof(csDialog));
	}

	// Behind the check: a connection to the server stand-in handed to csGame.OnConnected.
	static void Connect(int port)
	{
		// The connection is not kept here. After a successful login csGame.net refers to it, which
		// is how Dispose reaches it.
		new csNetwork().Connect(0, "127.0.0.1", port, csGame.theGame.OnConnected, null);
	}

	[Fact]
	public void MessageBoxTapHandsButtonIdToCallbackAndCloses()
	{
		List<int> results = new List<int>();
		// Button ids follow the label order, so "Yes" is 0 and "No" is 1.
		csDialog.Create(null, Vector3.zero, "Title", "Message", new string[] { "Yes", "No" }, delegate(int id) { results.Add(id); return false; });
		// One frame is stepped before the Popup count is checked.
		EnginePlayer.Step(1f / 30f);
		Assert.Single(csDialog.Popup);

		Tap("No");
		Assert.Equal(new int[] { 1 }, results);
		Assert.Empty(csDialog.Popup);
		Assert.Null(Shown());
	}

	[Fact]
	public void CloseLastModalTakesBoxesOffAtOnceWithoutCallback()
	{
		int nCalled = 0, nClosed = 0;
		csDialog.Create(null, Vector3.zero, "A", "a", "OK", delegate(int id) { nCalled++; return false; });
		csDialog.Create(null, Vector3.zero, "B", "b", "OK", delegate(int id) { nCalled++; return false; });
		while (csDialog.CloseLastModal()) nClosed++;
		EnginePlayer.Step(1f / 30f);
		Assert.Equal(2, nClosed);
		Assert.Equal(0, nCalled);
		Assert.Null(Shown());
	}

	[Fact]
	public void ServerDialogStoresPreferredServerAndRelogs()
	{
		// No preferred server, with server selection asked of a new user, makes the Guest button
		// open the server dialog. The triggered item (marked "*") is then the first one.
		csGame.preferServer = -1;
		csIntro.bServerSelect = true;		// a new user: Guest asks for the server
		// The test's own loader is kept for the other scenes. LogIn is loaded from its .scene file
		// so that the Guest button and its layout exist.
		Action<int, string> empty = EnginePlayer.SceneLoader;
		EnginePlayer.SceneLoader = delegate(int index, string name) {		// the LogIn scene as the game loads it
			if (index != (int)csGame.Scene.LogIn) empty(index, name);
			else EnginePlayer.AddView(Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".scene"));
		};
		EnginePlayer.Load((int)csGame.Scene.LogIn);
		EnginePlayer.Run(0.2f);
		Assert.True(EnginePlayer.Tap(GameObject.Find("Buttons/Guest")));
		EnginePlayer.Run(0.1f);
		// Tapping items[3] stores 2 while the first item is marked with -1 stored. So a list index
		// n is stored as n - 1.
		string[] items = csText.get(csText.Type.SERVER_LIST).Split('/');		// Auto, Asia, North America, Europe
		List<string> labels = new List<string>();
		foreach (csSimpleTrigger t in ((csServerDialog)Shown()).buttons) labels.Add(t.GetComponentInChildren<csMsText>().strText + (t.bTrigger ? "*" : ""));
		Assert.Equal(new string[] { items[0] + "*", items[1], items[2], items[3] }, labels);
		Assert.True(EnginePlayer.Tap(GameObject.Find("Server(Clone)/Asia")));
		// The first connection ends at the security-check box, so any box appearing shows that the
		// tap connected.
		Assert.True(Behind.Until(delegate() { return Shown() != null; }));		// connects: the security check

		EnginePlayer.Load((int)csGame.Scene.Garage);
		csServerDialog.Create(null);		// as the options' account page opens it
		EnginePlayer.Step(1f / 30f);
		Tap(items[3]);
		Assert.Equal(2, csGame.preferServer);
		// The -9 default tells a missing "Server" key apart from any stored value.
		Assert.Equal(2, PlayerPrefs.GetInt("Server", -9));
		Assert.True(csLogIn.bAutoLogin);
		// Choosing a server sets bAutoLogin and reloads LogIn. csGame then goes straight to
		// waiting, without showing the Buttons object.
		Assert.True(Behind.Until(delegate() { return Application.loadedLevel == (int)csGame.Scene.LogIn; }));		// the relogin
		EnginePlayer.Step(1f / 30f);
		Assert.True(csGame.theGame.IsWaiting());		// goes on to connect
		Assert.False(GameObject.Find("Buttons"));
		Assert.True(Behind.Until(delegate() { return Shown() != null; }));
		Assert.Equal("Security Check Failed", Shown().msTitle.strText);
	}

	[Fact]
	public void ConnectStopsAtSecurityCheckDialogThenQuits()
	{
		// A queued CONNECT job runs through the same check and must leave no connection and no
		// wait shown.
		csGame.MainJob.Enqueue(csGame.JOB.CONNECT);
		Assert.True(Behind.Until(delegate() { return Shown() != null; }));
		csDialog d = Shown();
		Assert.Equal("Security Check Failed", d.msTitle.strText);
		Assert.Equal("Application is not genuine.", d.msMsg.strText);
		Assert.False(csGame.theGame.IsWaiting());
		Assert.Null(csGame.net);

		Tap(csText.get(csText.Type.OK));
		Assert.True(EnginePlayer.HasQuit);
	}

	[Fact]
	public void FailedConnectHidesWaitAndRetryReportsTheFailure()
	{
		// A listener bound to port 0 gets a free port and is stopped at once, so connecting to
		// that port is refused.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		List<string> errors = new List<string>();
		// The error is only reported once RECONNECT is tapped on the failure box, not when the
		// failure happens.
		csGame.theGame.resultConnection = delegate(string e) { errors.Add(e); };
		// ShowWait(true) also sets csSimpleButton.block. The failure box must clear both.
		csGame.theGame.ShowWait(true);
		Assert.True(csSimpleButton.block);

		Connect(port);
		Assert.True(Behind.Until(delegate() { return Shown() != null; }));
		Assert.Equal(csText.get(csText.Type.DLG_NETWORKFAIL), Shown().msMsg.strText);
		Assert.False(csGame.theGame.IsWaiting());
		Assert.False(csSimpleButton.block);

		Tap(csText.get(csText.Type.RECONNECT));
		Assert.Equal(new string[] { "Connection Failed" }, errors);
		Assert.Null(Shown());
	}

	[Fact]
	public void ServerErrorReplyBecomesDialogAndLaterResumesTheGame()
	{
		// A minimum version above the client's makes the server's reply an Update box instead of a
		// login.
		server.MinVersion = "99.0.0";
		Connect(server.Port);
		Assert.True(Behind.Until(delegate() { return Shown() != null; }));
		csDialog d = Shown();
		Assert.Equal("Update", d.msTitle.strText);
		Assert.Equal("Version 99.0.0 or newer is needed to play.", d.msMsg.strText);
		Assert.False(csGame.theGame.enabled);		// the game waits for the answer

		// Tapping "Later" enables csGame again, so the game resumes.
		Tap("Later");		// code 888
		Assert.True(csGame.theGame.enabled);
		Assert.Null(Shown());
	}

	[Fact]
	public void ServerDownToastCountsDownAndNoticesShowThenRelogin()
	{
		// A login loads the shop lists into sellings, so they are cleared first.
		csItemHelper.sellings.Clear();
		Connect(server.Port);
		Assert.True(Behind.Until(delegate() { return Application.loadedLevel == (int)csGame.Scene.Garage; }));
		// The notice lives 3 s. The shutdown in 65 s shows as 1 and 5, minutes and seconds.
		server.Notify("Hello all", 3f);
		server.ServerDown(65);
		Assert.True(Behind.Until(delegate() { return EnginePlayer.GuiText.Count == 2; }));
		Assert.Equal("[Box] Hello all", EnginePlayer.GuiText[0]);
		Assert.Equal("[Box] " + string.Format(csText.get(csText.Type.SERVER_DOWN), 1, 5), EnginePlayer.GuiText[1]);

		// After 3.05 s the notice has gone and the countdown reads 1 and 2, that is 62 s.
		EnginePlayer.Run(3.05f);
		Assert.Equal(new string[] { "[Box] " + string.Format(csText.get(csText.Type.SERVER_DOWN), 1, 2) }, EnginePlayer.GuiText);

		// A zero delay disconnects at once, which sends the game back to LogIn.
		server.ServerDown(0);		// now: disconnected, back to LogIn to log in again
		Assert.True(Behind.Until(delegate() { return Application.loadedLevel == (int)csGame.Scene.LogIn; }));
		Assert.False(csGame.net.isConnected());
	}
}
