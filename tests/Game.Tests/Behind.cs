using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LocalServer;
using UnityEngine;

// Shared by the test classes (each in [Collection("Game")]): the in-process server stand-in, a login
// behind the check (a csNetwork connected and handed to csGame.OnConnected, as NetworkTests does) and
// the Garage scene as the host sets it up, from Scenes/<name>.scene (examples/Player/Scenes); the csGame
// object comes from the Intro scene, as in the example.
//	using (Behind b = new Behind(delegate(Account a) { a.Gold = 9000; })) { ... b.Server ... }
public class Behind : IDisposable
{
	public readonly GameServer Server = new GameServer();
	public readonly Account Account;		// the player's account on the server
	public readonly csNetwork Net = new csNetwork();

	/// <summary>
	/// Logs in as a new account (setup may fill it first) and steps frames until the Garage is ready.
	/// With the server of an earlier one (a second player of the same server), as its account of that
	/// udid when it has one.
	/// </summary>
	public Behind(Action<Account> setup = null, string udid = "udid-behind", GameServer server = null)
	{
		if (server != null) Server = server;
		Server.Start(0);
		Account = Server.FindAccount(delegate(Account x) { return x.UUID == udid; });
		if (Account == null) {
			Account = Server.NewAccount(udid);
			Account.Name = "Guest" + Account.RID;		// as the login names a new guest
		}
		if (setup != null) setup(Account);

		EnginePlayer.Reset();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			string file = Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".scene");
			if (File.Exists(file)) EnginePlayer.AddView(file);
		};
		csGame.net = null;
		csGame.my = new player();
		csGame.my.UUID = udid;
		csGame.MainJob.Clear();
		csGame.netASP.Clear();
		csGame.LevelHistory.Clear();
		csItemHelper.sellings.Clear();
		csItemHelper.havings.Clear();
		csDialog.Popup.Clear();
		EnginePlayer.Load((int)csGame.Scene.Intro);		// the csGame object, played no further
		UnityEngine.Object.DontDestroyOnLoad(csGame.theGame.gameObject);	// csGame keeps itself only the first time
		EnginePlayer.Load((int)csGame.Scene.LogIn);

		Net.Connect(0, "127.0.0.1", Server.Port, csGame.theGame.OnConnected, null);
		if (!Until(delegate() { return csGarage.theGarage && !csGame.theGame.IsWaiting(); }))
			throw new TimeoutException("Garage not reached: " + string.Join(" | ", EnginePlayer.Errors));
		EnginePlayer.Run(1.5f);		// the wheel turns to the player's mech
	}

	/// <summary>Steps frames until done, for 10 s of real time at most.</summary>
	public static bool Until(Func<bool> done)
	{
		Stopwatch w = Stopwatch.StartNew();
		while (!done()) {
			if (w.Elapsed.TotalSeconds > 10) return false;
			EnginePlayer.Step(1f / 30f);
			Thread.Sleep(1);
		}
		return true;
	}

	public void Dispose()
	{
		Net.cbConnect = null;		// its close, polled later, would reach the next test's csGame (a re-login)
		Net.Disconnect();
		csGame.net = null;
		Server.Stop();
	}
}
