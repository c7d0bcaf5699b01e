using System;
using System.Collections.Generic;
using System.Text;
using LocalServer;
using UnityEngine;
using Xunit;

// Job 24, the waiting room: the game (behind the check, in the Garage) and the other members of its
// room, each a csNetwork connection of its own to the same server stand-in, logged in and driven here.
[Collection("Game")]
public class RoomTests : IDisposable
{
	readonly Behind game = new Behind(delegate(Account a) { a.Exp = 1000; });	// level 2: no lesson dialog before Quick Start
	readonly List<csNetwork> members = new List<csNetwork>();
	readonly List<int> loaded = new List<int>();

	public RoomTests()
	{
		// The arena scenes' own setup is another issue's: their loads are only recorded.
		Action<int, string> load = EnginePlayer.SceneLoader;
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			loaded.Add(index);
			if (index < (int)csGame.Scene.Arena00) load(index, name);
		};
	}

	public void Dispose()
	{
		// A member's leave would reach the next test's game, which re-queues it for ever while it has no room or arena.
		game.Net.SetTeamPlayCallBacks(null, null);
		foreach (csNetwork n in members) n.Disconnect();
		game.Dispose();
	}

	// Another player, logged in; what reaches it (rooms found, members entering, room talk) goes to log.
	csNetwork Member(string name, List<string> log)
	{
		csNetwork net = new csNetwork();
		members.Add(net);
		bool bDone = false;
		net.Connect(0, "127.0.0.1", game.Server.Port, delegate(csNetwork con, bool bOK) {
			con.ReqURL("ACC_LogIn.asp?UDID=" + name + "&VN=1.08.02&Name=" + csTextFile.StringToBase64URLSafe(name), delegate(csTextFile src) { bDone = true; });
		}, null);
		net.cbFindRoom = delegate(int id, player[] ps) {
			string s = "found " + id;
			foreach (player p in ps) s += " " + p.Name + ":" + p.idTeam;
			log.Add(s);
		};
		net.SetTeamPlayCallBacks(delegate(int nT, player p) { if (p != null) log.Add("enter " + p.Name + ":" + p.idTeam); }, null);
		net.cbTalk = delegate(int idFrom, byte type, byte[] data) { if (type == 0) log.Add("talk " + idFrom + " " + Encoding.UTF8.GetString(data)); };
		Assert.True(Behind.Until(delegate() { return bDone; }));
		return net;
	}

	// The waiting room's slot of that player, once its mech stands on the stage.
	static csSlot Slot(string name)
	{
		return csWaitingRoom.slots.Find(delegate(csSlot s) { return s.info != null && s.info.Name == name && s.unit != null; });
	}

	[Fact]
	public void QuickStartMeetsAMemberChatGoesBothWaysAndTheCountdownLoadsTheArena()
	{
		string me = csGame.my.Name;
		Assert.True(EnginePlayer.Tap(GameObject.Find("QuickStart")));
		Assert.True(Behind.Until(delegate() { return Slot(me) != null; }));
		Assert.True(csWaitingRoom.theWaitRoom.uiWaitingRoom.activeSelf);

		List<string> log = new List<string>();
		csNetwork bob = Member("bob", log);
		bob.FindRoomEX(csGarage.nRoomType);
		Assert.True(Behind.Until(delegate() { return Slot("bob") != null && Slot("bob").nametag.txtName.strText == "bob"; }));
		Assert.Equal("found " + csNetwork.nRoomID + " " + me + ":0 bob:1", log[0]);
		Assert.True(Slot("bob").unit.bRedTeam);

		// The game types through the on-screen keyboard, bob talks to the room: both lines reach both, in the senders' bubbles.
		// The tap on Chat, over the wheel's pad, leaves the wheel alone.
		Assert.True(EnginePlayer.Tap(GameObject.Find("Chat")));
		EnginePlayer.Step(1f / 30f);						// the finger down, not yet lifted
		Assert.False(csGarage.theGarage.tWheel.GetComponent<csSimpleDragger>().isDragging());
		Assert.True(Behind.Until(delegate() { return EnginePlayer.Keyboard != null; }));
		EnginePlayer.Type("hello bob");
		bob.Talk(0, Slot("bob").info.RID, 0, Encoding.UTF8.GetBytes("hi"));
		Assert.True(Behind.Until(delegate() { return log.Contains("talk " + csGame.my.RID + " hello bob") && Slot("bob").nametag.txtMsg.strText == "hi" && Slot(me).nametag.txtMsg.strText == "hello bob"; }));
		// bob's name tag with its bubble comes toward the camera, along the line from the camera to it.
		Transform tag = Slot("bob").nametag.transform;
		Vector3 cam = Slot("bob").nametag.camLook.transform.position, seen = tag.position - cam;
		EnginePlayer.Run(0.5f);
		Assert.InRange(Vector3.Cross(seen.normalized, (tag.position - cam).normalized).magnitude, 0f, 0.01f);

		// bob forces the start: the game counts down 10 s and asks for the arena of the room (Arena00 + id % 2).
		bob.Talk(0, -4, 0, Encoding.UTF8.GetBytes("bob"));
		Assert.True(Behind.Until(delegate() { return loaded.Count > 0; }));
		Assert.Equal(new int[] { (int)csGame.Scene.Arena00 }, loaded);
		Assert.True(game.Server.Rooms[0].Closed);		// Started reported
	}

	[Fact]
	public void ALockedRoomIsNotFoundByQuickStartButTakesAnInvitedPlayer()
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find("CreateRoom")));
		Assert.True(Behind.Until(delegate() { return Slot(csGame.my.Name) != null; }));
		int idRoom = csNetwork.nRoomID;
		EnginePlayer.Tap(GameObject.Find("RoomLock"));
		Assert.True(Behind.Until(delegate() { return game.Server.Rooms[0].Locked; }));

		List<string> log = new List<string>();
		csNetwork carol = Member("carol", log);
		carol.FindRoomEX(csGarage.nRoomType);
		Assert.True(Behind.Until(delegate() { return log.Count == 1; }));
		Assert.Equal("found " + (idRoom + 1) + " carol:0", log[0]);		// a room of her own

		carol.JoinRoomEX(idRoom);
		Assert.True(Behind.Until(delegate() { return Slot("carol") != null; }));
		Assert.Equal("found " + -idRoom + " " + csGame.my.Name + ":0 carol:1", log[1]);	// shown locked

		// carol drops out; before the frame that clears her slot, a newcomer and a room list come. Then, with no
		// slot left, the forced start's revision check: the members' lock is free for the network's thread.
		csWaitingRoom room = csWaitingRoom.theWaitRoom;
		room.OnPlayerDisconect(Slot("carol").info.RID);
		player dan = new player();
		dan.RID = 4242;
		room.OnEnterPlayer(1, dan);
		room.OnFindRoom(-idRoom, new player[] { csGame.my, dan });
		csWaitingRoom.slots.Clear();
		Assert.Equal(-1, room.GetMinSupportedRevision());
		Assert.True(System.Threading.Tasks.Task.Run(delegate() { room.OnPlayerDisconect(0); }).Wait(2000));
	}

	[Fact]
	public void AForcedStartGivesTheSmallerTeamHelperMinions()
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find("CreateRoom")));
		Assert.True(Behind.Until(delegate() { return Slot(csGame.my.Name) != null && Slot(csGame.my.Name).bPingChecked; }));

		EnginePlayer.Tap(GameObject.Find("ForcedMatch"));
		Assert.True(Behind.Until(delegate() { return UnityEngine.Object.FindObjectsOfType(typeof(csMinionHeli)).Length > 0; }));
		UnityEngine.Object[] helpers = UnityEngine.Object.FindObjectsOfType(typeof(csMinionHeli));
		Assert.Single(helpers);
		Assert.True(((csMinionHeli)helpers[0]).bRedTeam);		// one for the empty red team
		Assert.True(game.Server.Rooms[0].Closed);

		Assert.True(Behind.Until(delegate() { return loaded.Count > 0; }));
		Assert.Equal(1, csArena.nBoostRedMinion);
		Assert.Equal(0, csArena.nBoostBlueMinion);
	}
}
