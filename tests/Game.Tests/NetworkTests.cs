/*
 * Tests csNetwork's connect, login, rooms and talk against a GameServer started for each test,
 * plus csTextFile's scene reader and typeSerialized's readers. Connections are added to nets so
 * Dispose can disconnect every one before the server stops. The local Until normally only calls
 * csNetwork.Poll, because network callbacks arrive through it. It steps EnginePlayer frames
 * instead when csGame's login flow must run. LoggedIn builds the logged-in connections that the
 * room test pairs up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LocalServer;
using UnityEngine;
using Xunit;

// Job 6 (handshake and login) and what jobs 5, 24 and 29 rest on: csNetwork against the stand-in
// game server started in-process, csTextFile's scenes and typeSerialized's readers.
[Collection("Game")]
public class NetworkTests : IDisposable
{
	readonly GameServer server = new GameServer();
	/// <summary>
	/// Holds every connection a test opens, so that Dispose disconnects all of them.
	/// </summary>
	readonly List<csNetwork> nets = new List<csNetwork>();

	public NetworkTests()
	{
		server.Start(0);
	}

	public void Dispose()
	{
		foreach (csNetwork n in nets) n.Disconnect();
		csGame.net = null;
		server.Stop();
	}

	// Steps frames (or only polls the network) until done, for 10 s of real time at most.
	static bool Until(Func<bool> done, bool bFrames = false)
	{
		Stopwatch w = Stopwatch.StartNew();
		while (!done()) {
			if (w.Elapsed.TotalSeconds > 10) return false;
			// Stepping frames polls the network as well as running csGame. Otherwise only Poll
			// runs, and callbacks still arrive.
			if (bFrames) EnginePlayer.Step(1f / 30f);
			else csNetwork.Poll();
			Thread.Sleep(2);
		}
		return true;
	}

	[Fact]
	public void LoginFillsPlayerLoadsShopListsThenAsksForGarage()
	{
		List<int> loaded = new List<int>();
		EnginePlayer.Reset();
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		// Records every loaded scene index. csGame is created only for LogIn, so the Garage load
		// just shows that login finished.
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			loaded.Add(index);
			if (index == (int)csGame.Scene.LogIn) new GameObject("Game").AddComponent<csGame>();
		};
		EnginePlayer.Load((int)csGame.Scene.LogIn);
		csGame.MainJob.Clear();
		csGame.netASP.Clear();
		csItemHelper.sellings.Clear();
		csGame.my = new player();
		csGame.my.UUID = "udid-job6";

		// Behind the check: a connection handed to csGame.OnConnected.
		csNetwork net = new csNetwork();
		nets.Add(net);
		net.Connect(0, "127.0.0.1", server.Port, csGame.theGame.OnConnected, null);

		// Login is over once the Garage is asked for. The account's fields then reach csGame.my,
		// and the shop lists are loaded.
		Assert.True(Until(delegate() { return loaded.Contains((int)csGame.Scene.Garage); }, true));
		Account a = server.Accounts[0];
		Assert.Same(net, csGame.net);
		Assert.Equal("udid-job6", a.UUID);
		Assert.Equal(a.RID, csGame.my.RID);
		Assert.Equal("Guest" + a.RID, csGame.my.Name);
		Assert.Equal(1000, csGame.my.Gold);
		// A default GameServer reports revision 7. The Garage tests pass Revision 6 where they
		// need it.
		Assert.Equal(7, csGame.nRevision);
		Assert.Equal(1, csGame.my.nRank);
		Assert.Equal(500, csItemHelper.GetInfo(0).nGold);
	}

	[Fact]
	public void ConnectToNobodyReportsFailureFromPoll()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();

		List<bool> results = new List<bool>();
		csNetwork net = new csNetwork();
		net.Connect(0, "127.0.0.1", port, delegate(csNetwork con, bool bOK) { results.Add(bOK); }, null);
		// Connect only starts the attempt. The refusal is reported later, from Poll.
		Assert.Empty(results);		// not from Connect itself
		Assert.True(Until(delegate() { return results.Count > 0; }));
		Assert.Equal(new bool[] { false }, results);
		Assert.False(net.isConnected());
	}

	// A logged-in connection whose room and talk callbacks write to log.
	csNetwork LoggedIn(string udid, List<string> log)
	{
		csNetwork net = new csNetwork();
		nets.Add(net);
		bool bDone = false;
		net.Connect(0, "127.0.0.1", server.Port, delegate(csNetwork con, bool bOK) {
			// The login request goes out from the connect callback, with the name encoded
			// URL-safe. bDone is set when the reply text arrives.
			con.ReqURL("ACC_LogIn.asp?UDID=" + udid + "&VN=1.08.02&Name=" + csTextFile.StringToBase64URLSafe(udid), delegate(csTextFile src) { bDone = true; });
		}, null);
		// Room and talk callbacks are set after Connect but before any Poll, which is what
		// delivers the events.
		net.cbEnterRoom = delegate(int id) { log.Add("room " + id); };
		net.cbFindRoom = delegate(int id, player[] ps) {
			string s = "found " + id;
			foreach (player p in ps) s += " " + p.Name + ":" + p.idTeam;
			log.Add(s);
		};
		net.SetTeamPlayCallBacks(delegate(int nT, player p) { log.Add("enter " + nT + " " + p.Name + ":" + p.idTeam); }, delegate(int rid) { log.Add("leave " + rid); });
		net.cbTalk = delegate(int idFrom, byte type, byte[] data) { log.Add("talk " + idFrom + " " + type + " " + data.Length); };
		Assert.True(Until(delegate() { return bDone; }));
		return net;
	}

	[Fact]
	public void RoomMembersEnterAndLeaveAndMatchEventsReachTheRoom()
	{
		List<string> logA = new List<string>(), logB = new List<string>();
		csNetwork a = LoggedIn("alice", logA), b = LoggedIn("bob", logB);
		// Accounts are listed in creation order, so alice has index 0 and bob index 1.
		int ridA = server.Accounts[0].RID, ridB = server.Accounts[1].RID, idRoom = 0x40000000;

		a.FindRoomEX(0);
		Assert.True(Until(delegate() { return logA.Count == 2; }));
		// The second finder joins the first one's room on team 1. The first connection logs it as
		// an enter with -999.
		b.FindRoomEX(0);
		Assert.True(Until(delegate() { return logA.Count == 3 && logB.Count == 2; }));
		Assert.Equal(new string[] { "room " + idRoom, "found " + idRoom + " alice:0", "enter -999 bob:1" }, logA);
		Assert.Equal(new string[] { "room " + idRoom, "found " + idRoom + " alice:0 bob:1" }, logB);
		Assert.Equal(idRoom, csNetwork.nRoomID);

		// A Sync reaches both connections, the sender included, as talk type 3 with its 5 bytes.
		a.Sync(ridA, 3, new byte[5]);											// NetStream, echoed to the sender
		Assert.True(Until(delegate() { return logA.Count == 4 && logB.Count == 3; }));
		// Talk to gameIdx reaches everyone in the room. Talk addressed to one RID reaches only
		// that connection, so the second log gets one line fewer.
		b.Talk(csNetwork.gameIdx, ridB, (byte)csNetwork.TalkProtocol.Command_GameStatistics, new byte[22 + 12]);
		b.Talk(ridA, ridB, 0, new byte[2]);										// to one player
		Assert.True(Until(delegate() { return logA.Count == 6 && logB.Count == 4; }));
		Assert.Equal(new string[] { "talk " + ridA + " 3 5", "talk " + ridB + " 29 34", "talk " + ridB + " 0 2" }, logA.GetRange(3, 3));
		Assert.Equal(new string[] { "talk " + ridA + " 3 5", "talk " + ridB + " 29 34" }, logB.GetRange(2, 2));

		// Entering room 0 leaves the current room, and the remaining member gets a leave with that
		// RID.
		b.EnterRoom(0);
		Assert.True(Until(delegate() { return logA.Count == 7; }));
		Assert.Equal("leave " + ridB, logA[6]);
	}

	[Fact]
	public void SceneRecordsStopAtNextHeaderAndWholeTextIsTheRest()
	{
		// The text mixes "\r\n" and "\n" endings. A "##" line is text, not a header, and is read
		// back with one '#'.
		csTextFile f = new csTextFile("#1 5 -3\r\n#100\n#0 3 1\ntitle\n##not a header\nlast\n#0 7\n#101 9\n#0 1\n");
		Assert.True(f.readScene(1));
		Assert.Equal(5, f.getIntArg(0));
		Assert.Equal(-3, f.getIntArg(1));
		// An argument that is not in the header reads as 0.
		Assert.Equal(0, f.getIntArg(2));		// missing
		Assert.True(f.readScene(100));
		// After #100, readNextScene steps through the #0 records until the next numbered header.
		Assert.True(f.readNextScene());
		Assert.Equal(3, f.getIntArg(0));
		Assert.Equal("title", f.readNextLine());
		// The rest of the record, up to the next header, is joined with "\n". After that,
		// readNextLine returns an empty string.
		Assert.Equal("#not a header\nlast", f.readWholeSceneText());
		Assert.Equal("", f.readNextLine());
		Assert.True(f.readNextScene());
		Assert.Equal(7, f.getIntArg(0));
		Assert.False(f.readNextScene());		// #101 ends the list of #100
		Assert.True(f.readScene(101));
		Assert.Equal(9, f.getIntArg(0));
		Assert.False(f.readScene(8));
		Assert.Equal("", csTextFile.StringToBase64URLSafe(null));
	}

	[Fact]
	public void SerializedReadersFollowTheWriterAndLengthIsWhatIsLeft()
	{
		// The writes make 1 + 2 + 4 + 4 + 2 + 12 + 4 = 29 bytes, so Length starts at 29.
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write((byte)7);
		bw.Write((ushort)513);
		bw.Write(-42);
		bw.Write(1.5f);
		bw.Write(csNetwork.Float2Half(2.25f));
		bw.Write(1f); bw.Write(2f); bw.Write(3f);
		bw.Write(99);
		csNetwork.typeSerialized s = new csNetwork.typeSerialized(5, 29, ms.ToArray());

		Assert.Equal(29, s.Length);
		Assert.Equal(7, s.GetByte());
		Assert.Equal(513, s.GetWord());
		Assert.Equal(-42, s.GetInt());
		Assert.Equal(1.5f, s.GetFloat());
		Assert.Equal(2.25f, s.GetHalf());
		Assert.Equal(new Vector3(1, 2, 3), s.GetVector3());
		// After 25 bytes are read, Length is the 4 bytes of the last int. Skip then takes them,
		// leaving 0.
		Assert.Equal(4, s.Length);
		s.Skip(4);
		Assert.Equal(0, s.Length);
		// With null data, Length is 0.
		Assert.Equal(0, new csNetwork.typeSerialized(1, 16, null).Length);
	}
}
