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
		P1: pos=(-30,0,44)
	Track2:
		P0: pos=(30,0,-40)
		P1: pos=(30,0,44)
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

	[Fact]
	public void Try()
	{
		Load();
		csUnitBase dd = Unit(3, true, 1001, new Vector3(0, 0, -10));
		csUnitBase hl = Unit(4, false, 1002, new Vector3(0, 0, 10));
		csUnitBase tk = Unit(2, false, 1003, new Vector3(10, 0, 10));
		dd.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.Scorch, csUnitBase.Skill.CoolReset, csUnitBase.Skill.None };
		EnginePlayer.Run(0.1f);
		Console.WriteLine("DoAction " + dd.DoAction(0, dd.transform.position) + " left " + dd.nLeftAux[0]);
		Stopwatch w = Stopwatch.StartNew();
		int n = -1;
		while (w.Elapsed.TotalSeconds < 3) {
			EnginePlayer.Step(1f / 30f);
			Thread.Sleep(10);
			UnityEngine.Object[] ms = UnityEngine.Object.FindObjectsOfType(typeof(csGuidedMissile));
			if (ms.Length != n) { n = ms.Length; Console.WriteLine(w.ElapsedMilliseconds + " ms: missiles " + n + " left " + dd.nLeftAux[0]); }
		}
		Console.WriteLine("hl " + hl.health_point + " tk " + tk.health_point);
		Console.WriteLine("errors: " + string.Join("\n", EnginePlayer.Errors));
	}
}
