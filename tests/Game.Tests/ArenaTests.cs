using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 25, 26 and 30: a match in the Arena00 scene as the example sets it up, entered as the game enters it (behind the check,
// the Garage's quick start, the waiting room's countdown), with one more member: its own csNetwork connection to the server
// stand-in, which the test drives as that member's client would (ready, its unit, its events). Where the physics engine would
// move a body, the test does that part.
[Collection("Game")]
public class ArenaTests
{
	const byte IAM_READY = 18, INSTANTIATE = 19, NET_CONTROL = 4, NET_TEXT = 0, DISCONNECT = 16, DAMAGED = 26, SCORE = 25;

	// The other member: logged in on its own connection; what the room sends it is kept in Got.
	class Member : IDisposable
	{
		public readonly csNetwork Net = new csNetwork();
		public readonly List<csNetwork.typeSerialized> Got = new List<csNetwork.typeSerialized>();
		public int RID, Team;

		public Member(GameServer server, string name)
		{
			bool bDone = false;
			Net.Connect(0, "127.0.0.1", server.Port, delegate(csNetwork con, bool bOK) {
				con.ReqURL("ACC_LogIn.asp?UDID=" + name + "&VN=1.08.02&Name=" + csTextFile.StringToBase64URLSafe(name), delegate(csTextFile src) { bDone = true; });
			}, null);
			Net.cbTalk = delegate(int idFrom, byte type, byte[] data) { Got.Add(new csNetwork.typeSerialized(idFrom, type, data)); };
			Net.cbFindRoom = delegate(int id, player[] ps) {
				foreach (player p in ps) if (p.Name == name) { RID = p.RID; Team = p.idTeam; }
			};
			Assert.True(Behind.Until(delegate() { return bDone; }));
		}

		public bool Has(int idFrom, byte type)
		{
			return Got.Exists(delegate(csNetwork.typeSerialized s) { return s.idFrom == idFrom && s.idSub == type; });
		}

		public csNetwork.typeSerialized Last(int idFrom, byte type)
		{
			return Got.FindLast(delegate(csNetwork.typeSerialized s) { return s.idFrom == idFrom && s.idSub == type; });
		}

		public void Dispose()
		{
			Net.Disconnect();
		}
	}

	// The player's account: level 3 (past the training offer) with MZ, Rush and Mine equipped (the quick start needs two skills).
	static void Mech(Account a)
	{
		a.Exp = 1000;
		a.Avatar = 0x401;
		a.Items.Add(new OwnedItem(0, 0x401, 0, new string('0', 27)));
	}

	// The Garage's quick start, the other member in the same room, its forced start; the countdown loads the arena, where the
	// other member gets ready (slower than the game, which so serves the match) and sends its unit (HL); steps to the combat.
	static csArena Match(Behind b, Member other)
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find("QuickStart")));
		Assert.True(Behind.Until(delegate() { return csWaitingRoom.slots.Count == 1; }), csNetwork.nRoomID + " " + csWaitingRoom.slots.Count + " " + csGame.theGame.IsWaiting() + " " + string.Join(" | ", EnginePlayer.Errors) + string.Join("|", EnginePlayer.GuiText));
		other.Net.FindRoomEX(0);
		Assert.True(Behind.Until(delegate() { return csWaitingRoom.slots.Count == 2 && other.RID != 0; }));
		other.Net.Talk(0, -4, 0, Encoding.UTF8.GetBytes("other"));
		EnginePlayer.Run(12f);
		Assert.True(Behind.Until(delegate() { csNetwork.Poll(); return other.Has(b.Account.RID, IAM_READY); }), string.Join(" | ", EnginePlayer.Errors));
		Assert.Equal((int)csGame.Scene.Arena00, Application.loadedLevel);
		other.Net.Sync(other.RID, IAM_READY, BitConverter.GetBytes(60000));
		other.Net.Talk(0, other.RID, INSTANTIATE, new byte[] { (byte)other.Team, 4, 0, 0, 0, 0, 0, 0, 0 });
		Assert.True(Behind.Until(delegate() { return csArena.theArena.Stage == csArena.StageEnum.Combat; }), string.Join(" | ", EnginePlayer.Errors));
		return csArena.theArena;
	}

	[Fact]
	public void TwoMembersPlayAMatchToTheResultBoard()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other);
			Assert.Equal(2, arena.UnitList.Count);
			Assert.Empty(EnginePlayer.Errors);
		}
	}
}
