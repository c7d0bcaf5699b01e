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
	const byte NET_TEXT = 0, NET_CONTROL = 4, CLICK_ON_TARGET = 11, STOP = 12, COMBAT_START = 15, DISCONNECT = 16, IAM_READY = 18,
		INSTANTIATE = 19, SCORE = 25, DAMAGED = 26, DESTROYED = 27;	// csNetEventHelper.NetEvent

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

	// The Garage's quick start, the other member in the same room (on the game's team when bAlly), its forced start; the
	// countdown loads the arena, where the other member gets ready and sends its unit (HL). The game is faster, so it serves
	// the match, unless bOtherServes (the other is ready first, then starts the combat). Steps to the combat.
	static csArena Match(Behind b, Member other, bool bAlly = false, bool bOtherServes = false)
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find("QuickStart")));
		Assert.True(Behind.Until(delegate() { return csWaitingRoom.slots.Count == 1; }));
		other.Net.FindRoomEX(csGarage.nRoomType);
		Assert.True(Behind.Until(delegate() { return csWaitingRoom.slots.Count == 2 && other.RID != 0; }));
		if (bAlly) {
			other.Net.UpdateMyChange(other.Team = csGame.my.idTeam);
			Assert.True(Behind.Until(delegate() { return csWaitingRoom.GetRoomMember(other.RID).idTeam == other.Team; }));
		}
		other.Net.Talk(0, -4, 0, Encoding.UTF8.GetBytes("other"));
		EnginePlayer.Run(12f);
		Assert.True(Behind.Until(delegate() { return other.Has(b.Account.RID, IAM_READY); }));
		Assert.Equal((int)csGame.Scene.Arena00, Application.loadedLevel);
		other.Net.Sync(other.RID, IAM_READY, BitConverter.GetBytes(bOtherServes ? 0 : 60000));
		other.Net.Talk(0, other.RID, INSTANTIATE, new byte[] { (byte)other.Team, 4, 0, 0, 0, 0, 0, 0, 0 });
		if (bOtherServes) {
			Assert.True(Behind.Until(delegate() { return csArena.theArena.Stage == csArena.StageEnum.CountDown; }));
			other.Net.Sync(other.RID, COMBAT_START, null);
		}
		Assert.True(Behind.Until(delegate() { return csArena.theArena.Stage == csArena.StageEnum.Combat; }));
		return csArena.theArena;
	}

	static string Text(Component c, string path)
	{
		return c.transform.Find(path).GetComponent<csMsText>().strText;
	}

	// NetEvent.Damaged: a hit of w x h by ridFrom.
	static byte[] Hit(int ridFrom, float w, float h)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write(ridFrom);
		bw.Write(w);
		bw.Write(h);
		return ms.ToArray();
	}

	static void Tap(string path)
	{
		Assert.True(EnginePlayer.Tap(GameObject.Find(path)), path);
		EnginePlayer.Run(3f / 30f);
	}

	// Job 25: both units in the field, the half game's clock, a kill that scores, the goal score, the statistics sent and come
	// back as the result board with a row for each member, the rewards and the mission paid; then back to the Garage.
	[Fact]
	public void TwoMembersPlayAMatchToTheResultBoard()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other);
			csUnitBase mine = arena.GetUnit(b.Account.RID), theirs = arena.GetUnit(other.RID);
			Assert.Same(mine, arena.myUnit);
			Assert.IsType<csMezzer>(mine);
			Assert.IsType<csHealer>(theirs);
			Assert.NotEqual(mine.bRedTeam, theirs.bRedTeam);
			Assert.StartsWith("Time 04:5", arena.txtTimer.strText);	// the half game: fewer than 8 members
			Assert.Equal(10, arena.nGoalScore);

			mine.rigidbody.velocity = new Vector3(0, 0, 20);			// the engine's part: the body drives on
			EnginePlayer.Run(6f);
			other.Net.Sync(other.RID, DAMAGED, Hit(b.Account.RID, 20, 10));	// its unit, hit by the game's bullets,
			other.Net.Sync(other.RID, DESTROYED, BitConverter.GetBytes(b.Account.RID));	// is destroyed by the game
			Assert.True(Behind.Until(delegate() { return arena.nBlueScore + arena.nRedScore == 1; }));
			Assert.Equal(1, mine.nKill);
			Assert.Equal(1, theirs.nDeath);
			Assert.Equal("01+", (mine.bRedTeam ? arena.txtRedScore : arena.txtBlueScore).strText);

			int gold = b.Account.Gold;
			other.Net.Sync(mine.bRedTeam ? 1 : 0, SCORE, BitConverter.GetBytes(9));	// the game's team reaches the goal
			Assert.True(Behind.Until(delegate() { return arena.Stage == csArena.StageEnum.Result && b.Account.Games == 1; }));
			EnginePlayer.Run(0.5f);
			List<csMemberLine> rows = new List<csMemberLine>();
			foreach (csMemberLine l in UnityEngine.Object.FindObjectsOfType(typeof(csMemberLine))) if (l.unit != null) rows.Add(l);
			csMemberLine row = rows.Find(delegate(csMemberLine l) { return l.unit == mine; });
			Assert.Equal(2, rows.Count);
			Assert.NotNull(rows.Find(delegate(csMemberLine l) { return l.unit == theirs; }));
			Assert.Equal("1", Text(row, "Bar3"));									// kills
			Assert.Equal(csText.get(csText.Type.ARENA_WIN), arena.msGameResult.strText);
			Assert.Equal(1, b.Account.Win);
			Assert.Equal(100, arena.nMissionBonus);
			int paid = gold + int.Parse(Text(row, "Bar6")) + 100;					// the row's gold, the mission's bonus
			Assert.True(Behind.Until(delegate() { return b.Account.Gold == paid; }));
			Assert.Equal(2, csMsgLogDialog.theLog.msgs.Count);						// the mission, then its success

			Tap("Result/Leave");
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage && csNetwork.nRoomID == 0; }));
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// Job 26: the joystick held forward goes out in the control stream, its release stops the unit (the don't-stop mode
	// off); a tap on the other unit in the unit camera's view picks it as the target, for the room too; the first
	// auto-fire tap turns off the auto-fire the match started with.
	[Fact]
	public void JoystickMovesTheControlStreamAndATapPicksTheTarget()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csGame.bDontStopMode = false;
			csArena arena = Match(b, other);
			Collider jog = arena.myControl.colJOG;
			Vector2 up = Camera.main.WorldToScreenPoint(jog.bounds.center + Vector3.up * jog.bounds.extents.y * 0.8f);
			EnginePlayer.TouchBegin(up);
			EnginePlayer.Run(0.1f);
			Assert.Equal(1f, arena.myControl.vertical);
			Assert.True(Behind.Until(delegate() {
				csNetwork.typeSerialized s = other.Last(b.Account.RID, NET_CONTROL);
				return s.szStream != null && s.szStream[0] == 0 && s.szStream[1] == 127;
			}));
			EnginePlayer.TouchEnd(up);
			Assert.True(Behind.Until(delegate() { return other.Has(b.Account.RID, STOP); }));
			Assert.Equal(0f, arena.myControl.vertical);

			csUnitBase theirs = arena.GetUnit(other.RID);
			EnginePlayer.Touch(arena.unitCam.GetCamera().WorldToScreenPoint(theirs.posCenter));
			EnginePlayer.Run(0.1f);
			Assert.Same(theirs, arena.myControl.unitNewTarget);
			Assert.True(Behind.Until(delegate() { return other.Has(b.Account.RID, CLICK_ON_TARGET); }));
			Assert.Equal(other.RID, BitConverter.ToInt32(other.Last(b.Account.RID, CLICK_ON_TARGET).szStream, 0));
			Tap("UI/AutoFire");
			Assert.True(Behind.Until(delegate() { return !arena.myUnit.bAutoFire; }));

			// A minimap goal a step ahead, a wall just past it: the goal is reached and the auto drive ends.
			Transform t = arena.myUnit.transform;
			arena.myUnit.minRotationRadius = 1;
			GameObject wall = new GameObject("Wall");
			wall.transform.position = t.position + t.forward * 2.5f;		// half a unit past the unit's box
			wall.AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
			arena.myControl.NavigateTo(t.position + t.forward);
			Assert.True(arena.myControl.bAutoEngaged);
			EnginePlayer.Run(0.1f);
			Assert.False(arena.myControl.bAutoEngaged);
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// Job 30: the mission's line in the log; a chat line typed in the game's log reaches the other member, the other's line
	// reaches the game's log; the kill / assist / death board with a row for each; the minimap arrows, on their units from
	// the start; an ally hit pulses on the minimap.
	[Fact]
	public void ChatLinesReachTheOtherLogAndThePanelsShowTheTeam()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other, true);
			csMsgLogDialog log = csMsgLogDialog.theLog;
			Assert.True(Behind.Until(delegate() { return log.msgs.Count == 1; }));
			Tap("MsgLog(Clone)/Send");
			Assert.True(EnginePlayer.Type("gg"));
			Assert.True(Behind.Until(delegate() { return other.Has(b.Account.RID, NET_TEXT); }));
			Assert.Equal("gg", Encoding.UTF8.GetString(other.Last(b.Account.RID, NET_TEXT).szStream));
			other.Net.Talk(0, other.RID, NET_TEXT, Encoding.UTF8.GetBytes("hi"));
			Assert.True(Behind.Until(delegate() { return log.msgs.Count == 3; }));
			EnginePlayer.Run(0.1f);
			Assert.Equal("other", log.msFrom.strText);
			Assert.Equal("hi", log.msMsg.strText);

			Tap("UI/KAD");
			Assert.True(arena.infoDialog.gameObject.activeSelf);
			Assert.Equal(2, arena.infoDialog.GetComponentsInChildren<csMemberKADLine>().Length);
			Tap("KAD(Clone)/Close");
			Assert.False(arena.infoDialog.gameObject.activeSelf);

			csUnitBase theirs = arena.GetUnit(other.RID);
			Assert.Equal(Color.yellow, arena.myUnit.marker.arrow.renderer.material.color);
			Assert.Equal(Color.green, theirs.marker.arrow.renderer.material.color);
			foreach (csUnitBase u in new csUnitBase[] { arena.myUnit, theirs }) {
				Assert.True(u.marker.gameObject.activeSelf);
				Assert.Equal(new Vector2(u.transform.position.x, u.transform.position.z), new Vector2(u.marker.transform.position.x, u.marker.transform.position.z));
			}
			other.Net.Sync(other.RID, DAMAGED, Hit(-1, 1, 1));		// the ally's unit hit by a tower
			Assert.True(Behind.Until(delegate() { return UnityEngine.Object.FindObjectOfType(typeof(csMinimapAttention)); }));
			EnginePlayer.Run(3f);
			Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(csMinimapAttention)));
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// The other member leaves in the first seconds of the match: it is called off, back to the Garage, with no result.
	[Fact]
	public void AMemberLeavingAtTheStartCallsTheMatchOff()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other);
			other.Net.Disconnect();
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage; }));
			Assert.Equal(csArena.StageEnum.Combat, arena.Stage);
			Assert.Equal(0, b.Account.Win + b.Account.Lose);
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// Giving up from the respawn countdown of the player's destroyed unit: confirmed, the room hears the player leave, the
	// server counts a loss, back to the Garage.
	[Fact]
	public void GivingUpFromTheRespawnCountdownLosesAndLeaves()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other);
			other.Net.Sync(b.Account.RID, DAMAGED, Hit(other.RID, 100, 100));	// the game's unit hit to death by the other's
			Assert.True(Behind.Until(delegate() { return GameObject.Find("Countdown(Clone)"); }));
			Assert.False(arena.myUnit.IsAlive);
			Tap("Countdown(Clone)");
			Assert.Single(csDialog.Popup);
			Tap("Countdown(Clone)/MsgBox(Clone)/CircleButton(Clone)");		// OK
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage && other.Has(b.Account.RID, DISCONNECT) && b.Account.Lose == 1; }));
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// The other member serves the match and its statistics never come: the game shows the result itself after 10 s.
	[Fact]
	public void WithoutTheStatisticsTheResultComesAfterTenSeconds()
	{
		using (Behind b = new Behind(Mech))
		using (Member other = new Member(b.Server, "other")) {
			csArena arena = Match(b, other, false, true);
			other.Net.Sync(arena.myUnit.bRedTeam ? 1 : 0, SCORE, BitConverter.GetBytes(10));
			Assert.True(Behind.Until(delegate() { return arena.Stage == csArena.StageEnum.Wait4Result; }));
			EnginePlayer.Run(9f);
			Assert.Equal(csArena.StageEnum.Wait4Result, arena.Stage);
			EnginePlayer.Run(1.5f);
			Assert.Equal(csArena.StageEnum.Result, arena.Stage);
			Assert.Equal(csText.get(csText.Type.ARENA_WIN), arena.msGameResult.strText);
			Assert.Empty(EnginePlayer.Errors);
		}
	}
}
