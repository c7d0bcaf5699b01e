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
// spawners, score texts, minimap), not the arena's own scene; job 28 in the Arena00 scene as the game
// loads it. Where a collision would come from the physics engine, the test makes it.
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

	// The arena scene with a csGame object (it drains csGame.netEvent) and the view, or the Arena00 scene as
	// the game loads it (bScene); the player is red.
	void Load(bool bScene = false)
	{
		string file = Path.GetTempFileName();
		files.Add(file);
		File.WriteAllText(file, View);
		EnginePlayer.Reset();
		csGame.nRevision = 7;				// the server stand-in's default, as its login reports it
		csGame.my = new player();
		csGame.my.RID = 1001;
		csGame.my.idTeam = 1;
		csGame.netEvent.Clear();
		csNetEventHelper.net = null;
		csArena.OnNewRoomEnter();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			new GameObject("Game").AddComponent<csGame>();
			EnginePlayer.AddView(bScene ? Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".scene") : file);
		};
		EnginePlayer.Load((int)csGame.Scene.Arena00);
		arena = csArena.theArena;
		arena.enabled = false;
		arena.Stage = csArena.StageEnum.Combat;		// the scene's waits for the members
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

	// Job 27: MZ's lock-down shot rides its next bullet, which hits the HL in front of it and freezes it.
	[Fact]
	public void LockDownShotRidesTheNextBulletAndFreezesTheUnitItHits()
	{
		Load();
		csUnitBase mz = Unit(0, true, 1001, new Vector3(0, 0, -10));
		csUnitBase hl = Unit(4, false, 1002, new Vector3(0, 0, 10));
		mz.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.LockDownShot, csUnitBase.Skill.None, csUnitBase.Skill.None };
		EnginePlayer.Run(0.1f);
		Assert.True(mz.DoAction(0, mz.transform.position));
		Assert.Equal(0, mz.nLeftAux[0]);
		Assert.True(Behind.Until(delegate() { return hl.IsSuffering(csUnitBase.Skill.LockDownShot); }));
		Assert.True(hl.rigidbody.isKinematic);
		Assert.Equal(90f, hl.health_point);				// one bullet: GunPower 10 x piercing 1, no armour
		Assert.Same(hl, mz.unitTarget);
		Assert.Empty(EnginePlayer.Errors);
	}

	[Fact]
	public void CoolResetRechargesTheOtherSkillWithTheOperationSoundOnly()
	{
		Load();
		csUnitBase mz = Unit(0, true, 1001, Vector3.zero);
		mz.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.LockDownShot, csUnitBase.Skill.CoolReset, csUnitBase.Skill.None };
		EnginePlayer.Run(0.1f);
		mz.DoAction(0, mz.transform.position);
		Assert.True(mz.GetCoolTime(0) > 0);
		mz.audio.oneShots.Clear();
		Assert.True(mz.DoAction(1, mz.transform.position));
		Assert.Equal(1, mz.nLeftAux[0]);
		Assert.Equal(0f, mz.GetCoolTime(0));
		Assert.Equal(new string[] { "Operation" }, mz.audio.oneShots.ConvertAll(delegate(AudioClip c) { return c.name; }).ToArray());
	}

	// DD's scorch: one homing napalm missile per enemy in sight, one every 0.2 s.
	[Fact]
	public void ScorchSendsOneNapalmMissileAtATime()
	{
		Load();
		csUnitBase dd = Unit(3, true, 1001, new Vector3(0, 0, -10));
		Unit(4, false, 1002, new Vector3(0, 0, 10));
		Unit(2, false, 1003, new Vector3(10, 0, 10));
		dd.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.Scorch, csUnitBase.Skill.None, csUnitBase.Skill.None };
		dd.bAutoFire = false;
		EnginePlayer.Run(1f);
		Assert.True(dd.DoAction(0, dd.transform.position));
		Stopwatch w = Stopwatch.StartNew();
		EnginePlayer.Step(1f / 30f);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(csGuidedMissile)));
		Assert.Equal(11, dd.nLeftAux[0]);							// a charge a missile
		Assert.True(Behind.Until(delegate() { return dd.nLeftAux[0] == 10; }));
		Assert.True(w.Elapsed.TotalSeconds >= 0.19);
	}

	// NK's nuke: pressed, the truck unfolds (its animation's event), the minimap tap launches the
	// missile from its pod; the sender's NukeAt comes back to it. The engine's part (the flight) is
	// done here: off the pod, up in the sky, over the target, down on it.
	[Fact]
	public void NukeLeavesItsPodAndItsBlastDestroysWhatIsAtTheTarget()
	{
		Load();
		csNuker nk = (csNuker)Unit(1, true, 1001, new Vector3(0, 0, -150), true);
		csUnitBase hl = Unit(4, false, 1002, new Vector3(0, 0, 30));
		nk.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.Nuke, csUnitBase.Skill.None, csUnitBase.Skill.None };
		EnginePlayer.Run(0.1f);
		csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.PushButton0, nk.RID);
		EnginePlayer.Run(2.5f);
		nk.audio.oneShots.Clear();
		nk.OnCoordinateReceived(hl.transform.position);
		EnginePlayer.Run(0.1f);
		csNuclearMissile m = (csNuclearMissile)UnityEngine.Object.FindObjectOfType(typeof(csNuclearMissile));
		Assert.Same(nk.tMissilePod, m.transform.parent);
		Assert.Equal(0, nk.nLeftAux[0]);
		Assert.Single(nk.audio.oneShots);
		m.transform.localPosition += Vector3.up * 2;
		EnginePlayer.Run(0.1f);
		Assert.Null(m.transform.parent);
		m.transform.position = new Vector3(0, 301, -150);
		EnginePlayer.Run(0.1f);
		m.transform.position = new Vector3(0, 301, 30);
		EnginePlayer.Run(0.1f);
		m.transform.position = new Vector3(0, 1, 30);
		EnginePlayer.Collide(m.gameObject, hl.collider, new Vector3(0, 0, 30));
		EnginePlayer.Run(0.1f);
		Assert.False(hl.IsAlive);
		Assert.True(nk.IsAlive);
		Assert.True(m == null);
		Assert.Empty(EnginePlayer.Errors);
	}

	[Fact]
	public void ArmourWearsBeforeHealthThenBreaksAndTheHitsAreCredited()
	{
		Load();
		csUnitBase mz = Unit(0, true, 1001, Vector3.zero);		// revision 7: armour 5, AP 50, HP 100
		csUnitBase hl = Unit(4, false, 1002, new Vector3(0, 0, 30));
		mz.bAutoFire = hl.bAutoFire = false;
		EnginePlayer.Run(0.1f);
		mz.OnDamage(1002, 10, 2);				// under the armour: wear 2/5 x 10 x pi, no harm
		Assert.Equal(50 - 4 * Mathf.PI, mz.armor_durability, 3);
		Assert.Equal(100f, mz.health_point);
		mz.OnDamage(1002, 10, 8);				// through it: wear 10 pi, harm 10 x (8 - 5)
		Assert.Equal(50 - 14 * Mathf.PI, mz.armor_durability, 3);
		Assert.Equal(70f, mz.health_point, 3);
		mz.OnDamage(1002, 10, 8);				// it breaks: the part of the hit past the AP left, 10 x 8 x (10 pi - AP) / 10 pi, is harm
		Assert.Equal(0f, mz.armor_durability);
		Assert.Equal(70 - 8 * (24 * Mathf.PI - 50) / Mathf.PI, mz.health_point, 3);
		mz.AddEffect(new csEffect(csUnitBase.Skill.ArmorBoost, 1001, 5, 1));
		float hp = mz.health_point;
		mz.OnDamage(1002, 4, 1);				// halved by the boost
		Assert.Equal(hp - 2, mz.health_point, 3);
		Assert.Equal(20 + 80 + 80 + 2, hl.acc_hit, 3);		// credited before armour
	}

	[Fact]
	public void EffectsStackThenExpireAndUndoWhatTheyDid()
	{
		Load();
		Unit(2, true, 1001, new Vector3(150, 0, -150));
		csUnitBase hl = Unit(4, false, 1002, Vector3.zero);
		hl.bAutoFire = false;
		EnginePlayer.Run(0.1f);
		hl.AddEffect(new csEffect(csUnitBase.Skill.LockDownShot, 1001, 0.3f, 1));
		hl.AddEffect(new csEffect(csUnitBase.Skill.LockDownShot, 1001, 0.3f, 1));
		Assert.Single(hl.effects);
		Assert.Equal(0.6f, ((csEffect)hl.effects[0]).tDuration);
		Assert.True(hl.rigidbody.isKinematic);
		Thread.Sleep(300);
		EnginePlayer.Step(1f / 30f);
		Assert.True(hl.IsSuffering(csUnitBase.Skill.LockDownShot));
		Thread.Sleep(400);
		EnginePlayer.Step(1f / 30f);
		Assert.Empty(hl.effects);
		Assert.False(hl.rigidbody.isKinematic);

		hl.health_point = 1;					// a melt-down that destroys the unit ends its effects
		hl.AddEffect(new csEffect(csUnitBase.Skill.MeltDown, 1001, 5, 1));
		Thread.Sleep(300);
		EnginePlayer.Step(1f / 30f);
		Assert.False(hl.IsAlive);
		Assert.Empty(hl.effects);
		Assert.Empty(EnginePlayer.Errors);
	}

	[Fact]
	public void KillGoesToTheKillerAndTheAssistToTheLargestOtherDamage()
	{
		Load();
		Unit(2, true, 1001, new Vector3(150, 0, -150));
		csUnitBase a = Unit(0, true, 1003, new Vector3(-10, 0, 0)), b = Unit(3, true, 1004, new Vector3(10, 0, 0));
		csUnitBase killer = Unit(2, true, 1005, new Vector3(20, 0, 0));
		csUnitBase hl = Unit(4, false, 1002, new Vector3(0, 0, 30));
		a.bAutoFire = b.bAutoFire = killer.bAutoFire = hl.bAutoFire = false;
		EnginePlayer.Run(0.1f);
		hl.OnDamage(1004, 10, 1);
		hl.OnDamage(1003, 10.5f, 1);		// less than 1 more is still more
		hl.OnDamage(1005, 100, 1);
		Assert.False(hl.IsAlive);
		Assert.Equal(1, hl.nDeath);
		Assert.Equal(1, killer.nKill);
		Assert.Equal(1, a.nAssist);
		Assert.Equal(0, b.nAssist);
	}

	// Job 27: a gun aims within 5 degrees before it fires, whichever side the target is on.
	[Fact]
	public void GunsTurnToATargetFarToEitherSideBeforeTheyFire()
	{
		Load();
		csUnitBase mz = Unit(0, true, 1001, Vector3.zero), dd = Unit(3, true, 1003, new Vector3(0, 0, 20));
		csUnitBase left = Unit(4, false, 1002, new Vector3(-40, 0, 10));
		EnginePlayer.Run(0.1f);
		Assert.False(mz.AimGun(left));
		Assert.False(dd.AimGun(left));
	}

	// Job 26: a skill button's active time runs on the game's clock, in slow motion too.
	[Fact]
	public void SkillButtonsActiveTimeRunsOnTheGameClock()
	{
		Load();
		GameObject button = new GameObject("Skill");
		button.AddComponent<Renderer>();
		csAutoDisabler d = button.AddComponent<csAutoDisabler>();
		Time.timeScale = 0.5f;
		d.SetAliveTime(1f);
		EnginePlayer.Run(1f);
		Assert.InRange(d.tAlive, 0.4f, 0.6f);
	}

	// Job 27: HL's med kit is left alone by a shot through it and taken by a unit.
	[Fact]
	public void MedKitIsTakenByAUnitNotByAShot()
	{
		Load();
		csUnitBase hl = Unit(4, true, 1001, Vector3.zero);
		hl.typeAux = new csUnitBase.Skill[] { csUnitBase.Skill.DropMedKit, csUnitBase.Skill.None, csUnitBase.Skill.None };
		EnginePlayer.Run(0.1f);
		Assert.True(hl.DoAction(0, hl.transform.position));
		csMedKit kit = (csMedKit)UnityEngine.Object.FindObjectOfType(typeof(csMedKit));
		GameObject shot = new GameObject("Shot");
		shot.AddComponent<Rigidbody>();
		kit.SendMessage("OnTriggerEnter", shot.AddComponent<SphereCollider>());
		EnginePlayer.Run(0.1f);
		Assert.True(kit);
		kit.SendMessage("OnTriggerEnter", hl.GetComponentInChildren<Collider>());
		EnginePlayer.Run(0.1f);
		Assert.False(kit);
		Assert.True(hl.IsSuffering(csUnitBase.Skill.DropMedKit));
		Assert.Empty(EnginePlayer.Errors);
	}

	// Job 28: the red base sends its squad down lane 1 to the blue base, destroyed, whose open warp
	// gate scores each minion by its armour (the leader 5, the others 1). The blue base is shut down
	// (Start only), so no blue squad meets it, and the blue turret of lane 1 is destroyed too.
	[Fact]
	public void SquadFromTheBaseScoresThroughTheGateOfTheDestroyedBase()
	{
		Load(true);
		csHome blue = GameObject.Find("BlueHome").GetComponent<csHome>();
		blue.enabled = false;
		blue.Start();
		csArena.bAmIServer = true;
		Unit(2, true, 1001, new Vector3(390, 0, 10));
		EnginePlayer.Run(0.1f);
		blue.OnDamage(1001, 1000, 100);
		GameObject.Find("BlueTurret1").GetComponent<csUnitBase>().OnDamage(1001, 1000, 100);
		Assert.True(blue.warfGate.activeSelf);
		Assert.False(blue.Seal.activeSelf);
		EnginePlayer.Run(3f);
		List<csUnitBase> squad = arena.UnitList.FindAll(delegate(csUnitBase u) { return u is csMinionHeli; });
		Assert.Equal(new int[] { -101, -102, -103 }, squad.ConvertAll(delegate(csUnitBase u) { return u.RID; }).ToArray());
		Assert.Equal(5f, squad[0].armor);
		EnginePlayer.Run(60f);
		Assert.Equal(7, arena.nRedScore);
		Assert.DoesNotContain(arena.UnitList, delegate(csUnitBase u) { return u is csMinionHeli; });
		Assert.Empty(EnginePlayer.Errors);
	}

	// Minions of both teams (made as csHome makes them) meeting at one height in sight and range aim at
	// each other's centre and hit it.
	[Fact]
	public void MinionsMeetingAtOneHeightDamageEachOther()
	{
		Load();
		csArena.bAmIServer = true;
		Unit(2, true, 1001, new Vector3(390, 0, 10));			// my unit, far away: the arena's kill messages name it
		csUnitBase[] pair = new csUnitBase[2];
		for (int i = 0; i < 2; i++) {
			pair[i] = arena.SpawnUnit(i == 0, null, Resources.Load("Units/Unit_MinionH"), new Vector3(0, 5, i * 20), Quaternion.identity);
			pair[i].RID = -101 - i;
			arena.RegisterOnMap(pair[i]);
		}
		EnginePlayer.Run(0.1f);
		float hp = pair[0].health_point;
		for (int f = 0; f < 150; f++) {
			pair[0].IsDetected = pair[1].IsDetected = true;		// as csArena.Update marks the enemies in sight
			EnginePlayer.Step(1f / 30f);
		}
		Assert.True(pair[0].health_point < hp && pair[1].health_point < hp);
	}

	// Job 29: my unit's state goes out through the server stand-in to another connection, which
	// sends it back as its own unit's; my game moves that unit to where the stream says it will be.
	[Fact]
	public void UnitStateCommittedHereIsReadBackThroughTheServerAndTheOtherWay()
	{
		GameServer server = new GameServer();
		server.Start(0);
		csNetwork netA = new csNetwork(), netB = new csNetwork();
		try {
			Load();
			List<csNetwork.typeSerialized> got = new List<csNetwork.typeSerialized>();
			netA.Connect(0, "127.0.0.1", server.Port, csGame.theGame.OnConnected, null);
			netB.Connect(0, "127.0.0.1", server.Port, null, null);
			netB.cbTalk = delegate(int idFrom, byte type, byte[] data) { got.Add(new csNetwork.typeSerialized(idFrom, type, data)); };
			Assert.True(Behind.Until(delegate() { return csGame.net == netA && netB.isConnected(); }));
			csNetEventHelper.net = netA;
			csUnitBase mine = Unit(0, true, 1001, new Vector3(0, 0, -10), true);
			csUnitBase other = Unit(4, false, 1002, new Vector3(0, 0, 10), true);
			mine.bAutoFire = other.bAutoFire = false;
			EnginePlayer.Run(0.1f);

			mine.OnDamage(1002, 10, 8);
			mine.transform.position = new Vector3(5, 0, -20);	// the engine's part: the body moved and moves on
			mine.rigidbody.velocity = new Vector3(0, 0, 4);
			EnginePlayer.Run(0.5f);
			Assert.True(Behind.Until(delegate() { return got.Exists(delegate(csNetwork.typeSerialized x) { return x.idFrom == 1001 && x.idSub == 3 && x.GetVector3().z == -20; }); }));
			csNetwork.typeSerialized mystate = got.FindLast(delegate(csNetwork.typeSerialized x) { return x.idFrom == 1001 && x.idSub == (byte)csNetEventHelper.NetEvent.NetStream; });

			netB.Sync(1002, mystate.idSub, mystate.szStream);
			Assert.True(Behind.Until(delegate() { return other.health_point == 70f; }));
			EnginePlayer.Run(0.5f);
			Assert.Equal(new Vector3(5, 0, -19), other.transform.position);		// a quarter second on at 4
			Assert.Equal(4f, other._velocity);
			Assert.Equal(mine.armor_durability, other.armor_durability, 1);
		} finally {
			netA.cbConnect = null;				// no relogin for the close
			netA.Disconnect();
			netB.Disconnect();
			server.Stop();
		}
	}

}
