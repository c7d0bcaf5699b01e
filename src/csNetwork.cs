using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The client of the game server: connection, rooms, in-match messages, pings and the ASP page
/// requests whose replies come back as csTextFile.
///
/// Wire format: one TCP connection; every message, either way, is one frame:
///   int32 n (little-endian, the bytes that follow), byte type, then n-1 bytes of payload.
/// In a payload ints and floats are little-endian; a string is an int32 byte count and UTF-8;
/// a player record is int RID, RP, Avatar, Exp, idTeam, SRDHK, then the string
/// "Name\nSPEC\nFID\nLOC" (player.ReceiveMC reads it through ReadInt / ReadString).
/// Client to server:
///   1 SetLocale string language       2 EnterRoom int id          3 FindRoom int type
///   4 CreateRoom int type             5 JoinRoom int id           6 ReloadRoom
///   7 TeamAction int TeamPlay         8 UpdateMyChange int team
///   9 Talk int target, int RID, byte type, data (the rest)
///   10 Sync int RID, byte type, data  11 Report int code, int param
///   12 Ping int stamp                 13 Page string "X.asp?..." (answered in order by 101)
/// Server to client:
///   100 Hello int gameIdx (the connection is ready)
///   101 Page string reply text (csTextFile layout), for the oldest unanswered request
///   102 Talk int idFrom, byte type, data (talk and sync of the room, or to this player)
///   103 EnterRoom int id              104 FindRoom int id (negative: locked), int n, n records
///   105 EnterPlayer int secondsLeft, byte hasRecord, [record]
///   106 LeavePlayer int RID           107 Notification string text, float seconds
///   108 SystemNotify int type, int param1
///   109 Pong int stamp
/// The socket is read on a thread of its own; every callback runs on the main thread from the
/// static Poll, which csGame calls every frame. A close from either side (or a failed connect)
/// reaches cbDisconnect, then cbConnect(con, false).
/// </summary>
public class csNetwork {
	public delegate void OnNetwork_AckURL(csTextFile src);
	public delegate void OnNetwork_Connect(csNetwork con, bool bConnected);
	public delegate void OnNetwork_Disconnect(csNetwork con);
	public delegate void OnNetwork_Notification(string strMessage, float tAlive);
	public delegate void OnNetwork_SystemNotify(typeNotify msg);
	public delegate void OnNetwork_Talk(int idFrom, byte type, byte[] data);
	public delegate void OnNetwork_EnterRoom(int nRoomID);
	public delegate void OnNetwork_FindRoom(int idRoom, player[] members);	// a negative id is a locked room
	public delegate void OnNetwork_EnterPlayer(int nSecondsLeft, player p);
	public delegate void OnNetwork_LeavePlayer(int RID);
	public delegate void OnNetwork_Ping(int mili);

	public enum TeamPlay { OpenRoom, CloseRoom, LockRoom, Started, GameWin, GameLose };
	public enum TalkProtocol { Command_GameStatistics, Mission };

	/// <summary>A notice from the server; type 1 = server going down in nParam1 seconds (≤0: now).</summary>
	public struct typeNotify {
		public int nNotifyType;
		public int nParam1;
	}

	/// <summary>
	/// One in-match message: sender, event type and payload, read in order (little-endian).
	/// A struct, so readers given it by ref move the caller's read position.
	/// </summary>
	public struct typeSerialized {
		public int idFrom;
		public byte idSub;
		public byte[] szStream;
		int nRead;

		public typeSerialized(int idFrom, byte idSub, byte[] szStream)
		{
			this.idFrom = idFrom;
			this.idSub = idSub;
			this.szStream = szStream;
			nRead = 0;
		}

		/// <summary>Bytes still unread.</summary>
		public int Length { get { return (szStream == null ? 0 : szStream.Length) - nRead; } }

		public void Skip(int n) { nRead += n; }

		public byte GetByte() { return szStream[nRead++]; }

		public ushort GetWord()
		{
			ushort v = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 2));
			nRead += 2;
			return v;
		}

		public int GetInt()
		{
			int v = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 4));
			nRead += 4;
			return v;
		}

		public float GetFloat()
		{
			float v = BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 4));
			nRead += 4;
			return v;
		}

		/// <summary>A 16-bit half float, as written by Float2Half.</summary>
		public float GetHalf()
		{
			Half v = BinaryPrimitives.ReadHalfLittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 2));
			nRead += 2;
			return (float)v;
		}

		public Vector3 GetVector3()
		{
			float x = GetFloat();
			float y = GetFloat();
			float z = GetFloat();
			return new Vector3(x, y, z);
		}
	}

	public static int nRoomID = 0;		// 0 = lobby, ≥0x40000000 = team room
	public static int gameIdx;			// Talk target of the server's game handler; set by the server's Hello

	/// <summary>The bits of the 16-bit half float nearest to f.</summary>
	public static ushort Float2Half(float f)
	{
		return BitConverter.HalfToUInt16Bits((Half)f);
	}

	public int idConnection;			// the server index given to Connect

	public OnNetwork_Connect cbConnect;
	public OnNetwork_Disconnect cbDisconnect;
	public OnNetwork_Notification cbNotification;
	public OnNetwork_SystemNotify cbSystemNotify;
	public OnNetwork_Talk cbTalk;
	public OnNetwork_EnterRoom cbEnterRoom;
	public OnNetwork_FindRoom cbFindRoom;

	OnNetwork_EnterPlayer cbEnterPlayer;
	OnNetwork_LeavePlayer cbLeavePlayer;

	enum Msg : byte {
		SetLocale = 1, EnterRoom, FindRoom, CreateRoom, JoinRoom, ReloadRoom, TeamAction, UpdateMyChange, Talk, Sync, Report, Ping, Page,
		Hello = 100, PageReply, TalkFrom, EnteredRoom, FoundRoom, EnterPlayer, LeavePlayer, Notification, SystemNotify, Pong
	};
	const int CONNECT_FAILED = -1, CLOSED = -2;	// the reader thread's own events
	const int PING_INTERVAL = 2000;				// ms between pings while enabled

	static List<csNetwork> live = new List<csNetwork>();	// connections whose events Poll still delivers

	ConcurrentQueue<KeyValuePair<int, byte[]>> events = new ConcurrentQueue<KeyValuePair<int, byte[]>>();
	Queue<OnNetwork_AckURL> pageCallbacks = new Queue<OnNetwork_AckURL>();
	TcpClient client;
	NetworkStream stream;
	object sendLock = new object();
	volatile bool bConnected;
	bool bClosed;
	Timer delayedDisconnect;
	byte[] reading;						// payload of the frame being delivered, for ReadInt / ReadString
	int nReading;

	bool bPing;
	int tNextPing;
	OnNetwork_Ping cbPing;
	bool bPingRepeat;
	Queue<int> pings = new Queue<int>();	// the last round trips, in ms

	public int miliAvgPing {
		get {
			if (pings.Count == 0) return 0;
			int nSum = 0;
			foreach (int n in pings) nSum += n;
			return nSum / pings.Count;
		}
	}

	/// <summary>Starts connecting and returns at once; cb gets the result from a later Poll.</summary>
	public void Connect(int idConnection, string ip, int port, OnNetwork_Connect cb, OnNetwork_Disconnect cbDisconnect)
	{
		this.idConnection = idConnection;
		this.cbConnect = cb;
		this.cbDisconnect = cbDisconnect;
		lock (live) live.Add(this);

		Thread th = new Thread(delegate() {
			try {
				client = new TcpClient();
				client.NoDelay = true;
				if (!client.ConnectAsync(ip, port).Wait(5000)) throw new IOException("connect timed out");
				stream = client.GetStream();
			} catch (Exception) {
				events.Enqueue(new KeyValuePair<int, byte[]>(CONNECT_FAILED, null));
				return;
			}
			ReadFrames();
		});
		th.IsBackground = true;
		th.Start();
	}

	void ReadFrames()
	{
		try {
			byte[] len = new byte[4];
			while (true) {
				stream.ReadExactly(len, 0, 4);
				byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(len)];
				stream.ReadExactly(frame, 0, frame.Length);
				if (frame[0] == (byte)Msg.Hello) bConnected = true;
				events.Enqueue(new KeyValuePair<int, byte[]>(frame[0], frame));
			}
		} catch (Exception) {
		}
		bConnected = false;
		events.Enqueue(new KeyValuePair<int, byte[]>(CLOSED, null));
	}

	public bool isConnected() { return bConnected; }

	public void Disconnect()
	{
		CancelDelayedDisconnect();
		bConnected = false;
		if (client != null) client.Close();
	}

	/// <summary>Disconnects after tDelay seconds (now for 0), whether Poll runs or not.</summary>
	public void DelayedDisconnect(float tDelay = 0)
	{
		if (tDelay <= 0) {
			Disconnect();
			return;
		}
		CancelDelayedDisconnect();
		delayedDisconnect = new Timer(delegate(object state) { Disconnect(); }, null, (int)(tDelay * 1000), Timeout.Infinite);
	}

	public void CancelDelayedDisconnect()
	{
		Timer t = delayedDisconnect;
		delayedDisconnect = null;
		if (t != null) t.Dispose();
	}

	/// <summary>Delivers, on the calling (main) thread, what every connection has received, and sends due pings.</summary>
	public static void Poll()
	{
		csNetwork[] nets;
		lock (live) nets = live.ToArray();
		foreach (csNetwork net in nets) net.PollOne();
	}

	void PollOne()
	{
		KeyValuePair<int, byte[]> ev;
		while (!bClosed && events.TryDequeue(out ev)) {
			switch (ev.Key) {
			case CONNECT_FAILED:
				bClosed = true;
				if (cbConnect != null) cbConnect(this, false);
				break;
			case CLOSED:
				bClosed = true;
				if (cbDisconnect != null) cbDisconnect(this);
				if (cbConnect != null) cbConnect(this, false);
				break;
			default:
				reading = ev.Value;
				nReading = 1;
				Dispatch((Msg)ev.Key);
				break;
			}
		}
		if (bClosed) {
			lock (live) live.Remove(this);
			return;
		}
		if (bPing && bConnected && Environment.TickCount - tNextPing >= 0) SendPing();
	}

	void Dispatch(Msg type)
	{
		switch (type) {
		case Msg.Hello:
			gameIdx = ReadInt();
			if (cbConnect != null) cbConnect(this, true);
			break;
		case Msg.PageReply: {
			string strText = ReadString(0);
			OnNetwork_AckURL cb = pageCallbacks.Dequeue();
			if (cb != null) cb(new csTextFile(strText));
			break;
		}
		case Msg.TalkFrom: {
			int idFrom = ReadInt();
			byte idSub = reading[nReading++];
			byte[] data = new byte[reading.Length - nReading];
			Array.Copy(reading, nReading, data, 0, data.Length);
			if (cbTalk != null) cbTalk(idFrom, idSub, data);
			break;
		}
		case Msg.EnteredRoom:
			nRoomID = ReadInt();
			if (cbEnterRoom != null) cbEnterRoom(nRoomID);
			break;
		case Msg.FoundRoom: {
			int idRoom = ReadInt();
			player[] members = new player[ReadInt()];
			for (int i = 0; i < members.Length; i++) {
				members[i] = new player();
				members[i].ReceiveMC(this);
			}
			if (cbFindRoom != null) cbFindRoom(idRoom, members);
			break;
		}
		case Msg.EnterPlayer: {
			int nSecondsLeft = ReadInt();
			player p = null;
			if (reading[nReading++] != 0) {
				p = new player();
				p.ReceiveMC(this);
			}
			if (cbEnterPlayer != null) cbEnterPlayer(nSecondsLeft, p);
			break;
		}
		case Msg.LeavePlayer: {
			int RID = ReadInt();
			if (cbLeavePlayer != null) cbLeavePlayer(RID);
			break;
		}
		case Msg.Notification: {
			string strMessage = ReadString(0);
			float tAlive = BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(reading, nReading, 4));
			nReading += 4;
			if (cbNotification != null) cbNotification(strMessage, tAlive);
			break;
		}
		case Msg.SystemNotify: {
			typeNotify msg = new typeNotify();
			msg.nNotifyType = ReadInt();
			msg.nParam1 = ReadInt();
			if (cbSystemNotify != null) cbSystemNotify(msg);
			break;
		}
		case Msg.Pong: {
			int mili = Environment.TickCount - ReadInt();
			pings.Enqueue(mili);
			if (pings.Count > 5) pings.Dequeue();
			OnNetwork_Ping cb = cbPing;
			if (!bPingRepeat) cbPing = null;
			if (cb != null) cb(mili);
			break;
		}
		}
	}

	void Send(Msg type, params object[] fields)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write(0);
		bw.Write((byte)type);
		foreach (object o in fields) {
			if (o is int) bw.Write((int)o);
			else if (o is byte) bw.Write((byte)o);
			else if (o is string) {
				byte[] b = Encoding.UTF8.GetBytes((string)o);
				bw.Write(b.Length);
				bw.Write(b);
			} else if (o is byte[]) bw.Write((byte[])o);
		}
		byte[] frame = ms.ToArray();
		BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
		try {
			lock (sendLock) stream.Write(frame, 0, frame.Length);
		} catch (Exception) {
			Disconnect();	// the reader thread then reports the close
		}
	}

	public void SetLocale() { Send(Msg.SetLocale, csLocale.getLanguage()); }

	/// <summary>0 = the lobby; a team room id joins that room; other ids leave the team room.</summary>
	public void EnterRoom(int idRoom) { Send(Msg.EnterRoom, idRoom); }
	public void JoinRoomEX(int idRoom) { Send(Msg.JoinRoom, idRoom); }
	public void CreateRoom(int nRoomType) { Send(Msg.CreateRoom, nRoomType); }
	public void FindRoomEX(int nRoomType) { Send(Msg.FindRoom, nRoomType); }
	/// <summary>Back into the last team room, if it is still there.</summary>
	public void ReloadRoomEX() { Send(Msg.ReloadRoom); }
	public void ReportTeamAction(TeamPlay action) { Send(Msg.TeamAction, (int)action); }
	/// <summary>Moves to team idTeam and sends the room this player's record again.</summary>
	public void UpdateMyChange(int idTeam) { Send(Msg.UpdateMyChange, idTeam); }

	/// <summary>Either callback may be null.</summary>
	public void SetTeamPlayCallBacks(OnNetwork_EnterPlayer cbEnterPlayer, OnNetwork_LeavePlayer cbLeavePlayer)
	{
		this.cbEnterPlayer = cbEnterPlayer;
		this.cbLeavePlayer = cbLeavePlayer;
	}

	/// <summary>While enabled, a ping goes out every 2 s; the last five round trips give miliAvgPing.</summary>
	public void EnablePing(bool bEnable) { bPing = bEnable; }

	/// <summary>Pings now; cb gets the round trip in ms, and with bRepeat every later one too.</summary>
	public void CheckPing(OnNetwork_Ping cb, bool bRepeat)
	{
		cbPing = cb;
		bPingRepeat = bRepeat;
		SendPing();
	}

	void SendPing()
	{
		tNextPing = Environment.TickCount + PING_INTERVAL;
		Send(Msg.Ping, Environment.TickCount);
	}

	/// <summary>target 0 = the room, gameIdx = the server's game handler, else one player's RID.</summary>
	public void Talk(int target, int RID, byte type, byte[] data) { Send(Msg.Talk, target, RID, type, data); }
	/// <summary>To everyone in the room, this player included.</summary>
	public void Sync(int RID, byte type, byte[] data) { Send(Msg.Sync, RID, type, data); }
	public void Report(int code, int param = 0) { Send(Msg.Report, code, param); }

	/// <summary>Asks for an ASP page ("X.asp?..."); the reply comes to cb as a csTextFile.</summary>
	public void ReqURL(string strPage, OnNetwork_AckURL cb)
	{
		pageCallbacks.Enqueue(cb);
		Send(Msg.Page, strPage);
	}

	/// <summary>The next int of the message being delivered.</summary>
	public int ReadInt()
	{
		int v = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(reading, nReading, 4));
		nReading += 4;
		return v;
	}

	/// <summary>The next string of the message being delivered: nLength bytes, or for 0 a counted string.</summary>
	public string ReadString(int nLength)
	{
		if (nLength == 0) nLength = ReadInt();
		string str = Encoding.UTF8.GetString(reading, nReading, nLength);
		nReading += nLength;
		return str;
	}
}
