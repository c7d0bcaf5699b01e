using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 27 to 29 (skills and weapons, minions and bases, match sync) and the rules they rest on, with
// the units spawned from Units/Unit_<name> into an arena set up here as the units need it (tracks,
// spawners, score texts, minimap), not the arena's own scene. Where a collision would come from the
// physics engine, the test makes it.
[Collection("Game")]
public class BattleTests : IDisposable
{
	const string View = @"
Arena: csArena enabled=false txtRedScore=#Arena/Red txtBlueScore=#Arena/Blue tMiniMap=#Arena/MiniMap
+ redSpawner=#Arena/RedSpawn blueSpawner=#Arena/BlueSpawn AudioSource
	Red: csMsText idText=NONE
	Blue: csMsText idText=NONE
	MiniMap:
	RedSpawn: pos=(0,0,-60) csSpawner
	BlueSpawn: pos=(0,0,60) rot=(0,180,0) csSpawner
	Track0:
		P0: pos=(0,0,-40)
		P1: pos=(0,0,0)
		P2: pos=(0,0,44)
	Track1:
		P0: pos=(-30,0,-40)
		P1: pos=(-30,0,20)
		P2: pos=(0,0,44)
	Track2:
		P0: pos=(30,0,-40)
		P1: pos=(30,0,20)
		P2: pos=(0,0,44)
Ground: pos=(0,-0.5,0) layer=15 BoxCollider size=(400,1,400)
";
	csArena arena;
	readonly List<string> files = new List<string>();

	public void Dispose()
	{
		csNetEventHelper.net = null;
		csGame.net = null;
		csArena.bAmIServer = false;
		EnginePlayer.Reset();
		foreach (string f in files) File.Delete(f);
	}

	// The arena scene with a csGame object (it drains csGame.netEvent) and the view; the player is red.
	void Load(string extra = "")
	{
		string file = Path.GetTempFileName();
		files.Add(file);
		File.WriteAllText(file, View + extra);
		EnginePlayer.Reset();
		csGame.nRevision = 7;
		csGame.my = new player();
		csGame.my.RID = 1001;
		csGame.my.idTeam = 1;
		csGame.netEvent.Clear();
		csNetEventHelper.net = null;
		csArena.OnNewRoomEnter();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			new GameObject("Game").AddComponent<csGame>();
			EnginePlayer.AddView(file);
		};
		EnginePlayer.Load((int)csGame.Scene.Arena00);
		arena = csArena.theArena;
		arena.Start();		// the tracks; the arena's own frames (timer, HUD) stay off
	}

	// A unit as csArena.InstantiateUnit makes one (sync roles only when bSync), facing +z.
	csUnitBase Unit(int nType, bool bRed, int rid, Vector3 pos, bool bSync = false)
	{
		csUnitBase u = csArena.SpawnUnit(bRed, null, nType, pos, Quaternion.identity);
		u.RID = rid;
		u.isClient = rid != csGame.my.RID;
		if (bSync) u.EnableSync(u);
		u.EnableDamageMeter();
		u.netInput = new NetControl();
		u.isDynamic = true;
		arena.RegisterOnMap(u);
		if (rid == csGame.my.RID) arena.myUnit = u;
		return u;
	}

	static bool Until(Func<bool> done, float seconds = 10)
	{
		Stopwatch w = Stopwatch.StartNew();
		while (!done()) {
			if (w.Elapsed.TotalSeconds > seconds) return false;
			EnginePlayer.Step(1f / 30f);
			Thread.Sleep(1);
		}
		return true;
	}

	const string Homes = @"
RedHome: pos=(0,8,-50) BoxCollider size=(6,6,6) csHome unitTag=Home bRedTeam=true RID=-1 GunPower=0 armor=5 matDefault=Home
+ typeAux=AreaDotRepair,Spawn,None pfMinion=@Units/Unit_MinionH Seal=#RedHome/Seal warfGate=#RedHome/Gate healEffect=#RedHome/Heal AudioSource
	Seal:
	Heal:
	Gate: active=false pos=(0,-8,0) csRepeatEffect type=Score fRange=12 fHeight=15
BlueHome: pos=(0,8,50) BoxCollider size=(6,6,6) csHome enabled=false unitTag=Home RID=-2 GunPower=0 armor=5 matDefault=Home
+ typeAux=AreaDotRepair,Spawn,None pfMinion=@Units/Unit_MinionH Seal=#BlueHome/Seal warfGate=#BlueHome/Gate healEffect=#BlueHome/Heal AudioSource
	Seal:
	Heal:
	Gate: active=false pos=(0,-8,0) csRepeatEffect type=Score fRange=12 fHeight=15
";

	[Fact]
	public void Try()
	{
		GameServer server = new GameServer();
		server.Start(0);
		try {
			Load();
			csNetwork netA = new csNetwork(), netB = new csNetwork();
			netA.Connect(0, "127.0.0.1", server.Port, csGame.theGame.OnConnected, null);
			List<csNetwork.typeSerialized> got = new List<csNetwork.typeSerialized>();
			netB.Connect(0, "127.0.0.1", server.Port, delegate(csNetwork c, bool ok) {}, null);
			netB.cbTalk = delegate(int idFrom, byte type, byte[] data) { got.Add(new csNetwork.typeSerialized(idFrom, type, data)); };
			Console.WriteLine("connected " + Until(delegate() { return csGame.net == netA && netB.isConnected(); }));
			csNetEventHelper.net = netA;
			csUnitBase mine = Unit(0, true, 1001, new Vector3(0, 0, -10), true);
			csUnitBase other = Unit(4, false, 1002, new Vector3(0, 0, 10), true);
			mine.bAutoFire = other.bAutoFire = false;
			EnginePlayer.Run(0.1f);
			mine.OnDamage(1002, 30, 1);
			mine.transform.position = new Vector3(5, 0, -20);
			mine.rigidbody.velocity = new Vector3(0, 0, 4);
			EnginePlayer.Run(0.5f);
			Console.WriteLine("until " + Until(delegate() { return got.Exists(delegate(csNetwork.typeSerialized x) { return x.idFrom == 1001 && x.idSub == 3 && x.Length > 20; }); }));
			foreach (csNetwork.typeSerialized x in got) Console.WriteLine("  got " + x.idFrom + " " + x.idSub + " " + x.Length);
			csNetwork.typeSerialized last = got.FindLast(delegate(csNetwork.typeSerialized x) { return x.idFrom == 1001 && x.idSub == 3; });
			netB.Sync(1002, 3, last.szStream);
			Console.WriteLine("until " + Until(delegate() { return other.health_point == mine.health_point; }));
			EnginePlayer.Run(0.5f);
			Console.WriteLine("mine " + mine.transform.position + " hp " + mine.health_point + " other " + other.transform.position + " hp " + other.health_point + " v " + other._velocity);
			Console.WriteLine("errors: " + string.Join("\n", EnginePlayer.Errors));
			netA.Disconnect(); netB.Disconnect();
		} finally {
			server.Stop();
		}
	}
}
