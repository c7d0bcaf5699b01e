// Stand-in for the game's server: listener, sessions, rooms and in-memory state (not a rebuild of the real one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LocalServer;

/// <summary>
/// Answers the csNetwork protocol. Every frame is handled under one lock (Sync), so pages and
/// room changes see the state one at a time. Rooms: the lobby is 0; FindRoom joins an open room
/// of the type (not locked, not closed, not full) or makes one; a member's team is the smaller
/// one; the newcomer gets EnterRoom and FindRoom (all members), the others EnterPlayer; a full
/// room starts a COUNTDOWN for everyone; leaving sends LeavePlayer to the rest.
/// Talk to 0 and Sync reach everyone in the room, the sender too.
/// </summary>
public class GameServer
{
	public const int PORT = 17470;
	public const int GAME_IDX = 1;			// Talk target of the game handler; account RIDs start above it
	public const byte GAME_STATISTICS = 0, MISSION = 1;			// csNetwork.TalkProtocol
	public const byte NET_TEXT = 0, GAME_RESULT = 29;			// csNetEventHelper.NetEvent
	public const int OPEN_ROOM = 0, CLOSE_ROOM = 1, LOCK_ROOM = 2, STARTED = 3, GAME_WIN = 4, GAME_LOSE = 5;	// csNetwork.TeamPlay
	public const int CLAIMED_XTRA = 0, USE_BOOSTER = 1;		// csGame.ReportCode

	public readonly object Sync = new object();
	public readonly List<Account> Accounts = new List<Account>();
	public readonly List<Item> Catalogue;
	public readonly List<Mail> Mails = new List<Mail>();
	public readonly List<Session> Sessions = new List<Session>();
	public readonly List<Room> Rooms = new List<Room>();
	public string MinVersion = "1.00.00";	// ACC_LogIn from an older VN gets the update dialog
	// csGame.nRevision from ACC_LogIn: below 7 stats and skills rise with tech points, below 2 the Bonus button can open
	// the star bonus dialog, 2 to 4 the cash shop shows local prices and booster bonus lines, 0 to 5 unit rules differ
	public int Revision = 7;
	public TextWriter LogTo;				// null: quiet
	public int Port;

	int nextRID = 1001, nextRoomId = Room.FIRST_ID, nextMailId = 1;
	TcpListener listener;

	public GameServer(string cataloguePath = null)
	{
		Catalogue = Item.Load(cataloguePath ?? Path.Combine(AppContext.BaseDirectory, "items.txt"));
	}

	/// <summary>Listens on 127.0.0.1:port (0: a free port, then in Port) and accepts on a thread.</summary>
	public void Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Thread th = new Thread(delegate() {
			try {
				while (true) {
					Session s = new Session(this, listener.AcceptTcpClient());
					lock (Sync) Sessions.Add(s);
					Log("session " + s.Id + " connected");
					s.Send(Wire.Hello, GAME_IDX);
					Thread reader = new Thread(s.Run);
					reader.IsBackground = true;
					reader.Start();
				}
			} catch (SocketException) {
			} catch (ObjectDisposedException) {
			}
		});
		th.IsBackground = true;
		th.Start();
	}

	public void Stop()
	{
		listener.Stop();
		lock (Sync) foreach (Session s in Sessions.ToArray()) s.Close();
	}

	public void Log(string msg)
	{
		if (LogTo != null) lock (LogTo) LogTo.WriteLine(msg);
	}

	/// <summary>A toast for every client.</summary>
	public void Notify(string strMessage, float tAlive)
	{
		lock (Sync) foreach (Session s in Sessions) s.Send(Wire.Notification, strMessage, tAlive);
	}

	/// <summary>Server going down in nSeconds (≤0: now) for every client.</summary>
	public void ServerDown(int nSeconds)
	{
		lock (Sync) foreach (Session s in Sessions) s.Send(Wire.SystemNotify, 1, nSeconds);
	}

	public Account NewAccount(string uuid)
	{
		Account a = new Account();
		a.RID = nextRID++;
		a.UUID = uuid;
		a.Gold = 1000;
		Accounts.Add(a);
		return a;
	}

	public Account FindAccount(Predicate<Account> match) { return Accounts.Find(match); }

	public Mail NewMail(int fromRID, int toRID, int type, int param, string text)
	{
		Mail m = new Mail();
		m.Id = nextMailId++;
		m.FromRID = fromRID;
		m.ToRID = toRID;
		m.Type = type;
		m.Param = param;
		m.Text = text;
		Mails.Add(m);
		return m;
	}

	/// <summary>The accounts by rank points, then exp, then RID.</summary>
	public List<Account> Ranking()
	{
		List<Account> list = new List<Account>(Accounts);
		list.Sort(delegate(Account x, Account y) {
			if (x.RP != y.RP) return y.RP - x.RP;
			if (x.Exp != y.Exp) return y.Exp - x.Exp;
			return x.RID - y.RID;
		});
		return list;
	}

	/// <summary>1 for the first of the ranking.</summary>
	public int Rank(Account a) { return Ranking().IndexOf(a) + 1; }

	internal void Closed(Session s)
	{
		lock (Sync) {
			LeaveRoom(s);
			Sessions.Remove(s);
		}
		Log("session " + s.Id + " closed");
	}

	internal void Handle(Session s, byte type, BinaryReader br)
	{
		lock (Sync) {
			switch (type) {
			case Wire.SetLocale:	s.Locale = Wire.ReadString(br);	break;
			case Wire.EnterRoom: {
				int id = br.ReadInt32();
				if (id >= Room.FIRST_ID) { JoinRoom(s, id); break; }
				LeaveRoom(s);
				s.RoomId = id;
				s.Send(Wire.EnteredRoom, id);
				break;
			}
			case Wire.FindRoom:		FindRoom(s, br.ReadInt32());	break;
			case Wire.CreateRoom:	LeaveRoom(s); Join(s, NewRoom(br.ReadInt32()));	break;
			case Wire.JoinRoom:		JoinRoom(s, br.ReadInt32());	break;
			case Wire.ReloadRoom:
				if (Rooms.Exists(delegate(Room x) { return x.Id == s.LastRoomId && !x.Closed; })) JoinRoom(s, s.LastRoomId);
				else FindRoom(s, s.RoomType);
				break;
			case Wire.TeamAction:	TeamAction(s, br.ReadInt32());	break;
			case Wire.UpdateMyChange: {
				Room r = RoomOf(s);
				s.Team = br.ReadInt32();
				if (r != null) foreach (Session m in Members(r)) m.Send(Wire.EnterPlayer, SecondsLeft(r), (byte)1, Record(s));
				break;
			}
			case Wire.Talk: {
				int target = br.ReadInt32(), rid = br.ReadInt32();
				byte sub = br.ReadByte();
				byte[] data = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
				if (target == 0) ToRoom(s, rid, sub, data);
				else if (target == GAME_IDX) {
					if (sub == GAME_STATISTICS) ToRoom(s, rid, GAME_RESULT, data);
					else if (sub == MISSION) ToRoom(s, -1, NET_TEXT, data);
				} else {
					Session to = Sessions.Find(delegate(Session x) { return x.Account != null && x.Account.RID == target; });
					if (to != null) to.Send(Wire.TalkFrom, rid, sub, data);
				}
				break;
			}
			case Wire.Sync: {
				int rid = br.ReadInt32();
				byte sub = br.ReadByte();
				ToRoom(s, rid, sub, br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position)));
				break;
			}
			case Wire.Report:		Report(s, br.ReadInt32(), br.ReadInt32());	break;
			case Wire.Ping:			s.Send(Wire.Pong, br.ReadInt32());	break;
			case Wire.Page: {
				string strURL = Wire.ReadString(br);
				string strReply = Pages.Answer(this, s, strURL);
				Log("session " + s.Id + (s.Account != null ? " RID " + s.Account.RID : "") + ": " + strURL + "\n" + strReply);
				s.Send(Wire.PageReply, strReply);
				break;
			}
			}
		}
	}

	Room NewRoom(int nType)
	{
		Room r = new Room();
		r.Id = nextRoomId++;
		r.Type = nType;
		Rooms.Add(r);
		return r;
	}

	Room RoomOf(Session s) { return Rooms.Find(delegate(Room x) { return x.Id == s.RoomId; }); }

	List<Session> Members(Room r) { return Sessions.FindAll(delegate(Session x) { return x.RoomId == r.Id; }); }

	int SecondsLeft(Room r) { return r.Start == null ? -999 : Math.Max(0, (int)(r.Start.Value - DateTime.UtcNow).TotalSeconds); }

	/// <summary>The player record of csNetwork (player.ReceiveMC).</summary>
	byte[] Record(Session s)
	{
		Account a = s.Account;
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write(a.RID);
		bw.Write(a.RP);
		bw.Write(a.Avatar);
		bw.Write(a.Exp);
		bw.Write(s.Team);
		bw.Write((int)a.SRDHK);
		Wire.WriteString(bw, a.Name + "\n" + a.Spec + "\n" + a.FID + "\n" + a.LOC);
		return ms.ToArray();
	}

	void FindRoom(Session s, int nType)
	{
		LeaveRoom(s);
		Room r = Rooms.Find(delegate(Room x) { return x.Type == nType && !x.Locked && !x.Closed && Members(x).Count < Room.MAX_MEMBERS; });
		Join(s, r ?? NewRoom(nType));
	}

	void JoinRoom(Session s, int id)
	{
		LeaveRoom(s);
		Room r = Rooms.Find(delegate(Room x) { return x.Id == id; });
		if (r != null && !r.Closed && Members(r).Count < Room.MAX_MEMBERS) Join(s, r);
		else s.Send(Wire.EnteredRoom, s.RoomId = 0);
	}

	void Join(Session s, Room r)
	{
		if (s.Account == null) {
			s.Send(Wire.EnteredRoom, s.RoomId = 0);
			return;
		}
		List<Session> others = Members(r);
		s.Team = others.FindAll(delegate(Session x) { return x.Team == 0; }).Count <= others.FindAll(delegate(Session x) { return x.Team == 1; }).Count ? 0 : 1;
		s.RoomId = r.Id;
		s.RoomType = r.Type;
		Log("session " + s.Id + " joins room " + r.Id + " team " + s.Team);

		List<object> found = new List<object>();
		found.Add(r.Locked ? -r.Id : r.Id);
		found.Add(others.Count + 1);
		foreach (Session m in others) found.Add(Record(m));
		found.Add(Record(s));
		s.Send(Wire.EnteredRoom, r.Id);
		s.Send(Wire.FoundRoom, found.ToArray());
		foreach (Session m in others) m.Send(Wire.EnterPlayer, SecondsLeft(r), (byte)1, Record(s));

		if (others.Count + 1 == Room.MAX_MEMBERS && r.Start == null) {
			r.Start = DateTime.UtcNow.AddSeconds(Room.COUNTDOWN);
			foreach (Session m in Members(r)) m.Send(Wire.EnterPlayer, Room.COUNTDOWN, (byte)0);
		}
	}

	void LeaveRoom(Session s)
	{
		Room r = RoomOf(s);
		s.RoomId = 0;
		if (r == null) return;
		s.LastRoomId = r.Id;
		List<Session> rest = Members(r);
		foreach (Session m in rest) m.Send(Wire.LeavePlayer, s.Account.RID);
		if (rest.Count == 0) Rooms.Remove(r);
		else if (r.Start != null && !r.Closed) {
			r.Start = null;
			foreach (Session m in rest) m.Send(Wire.EnterPlayer, -999, (byte)0);
		}
	}

	void ToRoom(Session s, int rid, byte sub, byte[] data)
	{
		foreach (Session m in Sessions) if (m.RoomId == s.RoomId) m.Send(Wire.TalkFrom, rid, sub, data);
	}

	void TeamAction(Session s, int action)
	{
		Room r = RoomOf(s);
		Account a = s.Account;
		switch (action) {
		case OPEN_ROOM:		if (r != null) r.Locked = r.Closed = false;	break;
		case CLOSE_ROOM:
		case STARTED:		if (r != null) r.Closed = true;	break;
		case LOCK_ROOM:		if (r != null) r.Locked = true;	break;
		case GAME_WIN:		a.Win++; a.RP += 10;	break;
		case GAME_LOSE:		a.Lose++; a.RP = Math.Max(0, a.RP - 10);	break;
		}
	}

	/// <summary>An xtra skill used (its item 7100 + skill, from avatar byte 2) or boosters used (items 8004 + bit).</summary>
	void Report(Session s, int code, int param)
	{
		List<int> used = new List<int>();
		if (code == CLAIMED_XTRA) used.Add(7100 + ((s.Account.Avatar >> 16) & 0xFF));
		if (code == USE_BOOSTER) for (int i = 0; i < 3; i++) if ((param & (1 << i)) != 0) used.Add(8004 + i);
		foreach (int id in used) {
			OwnedItem it = s.Account.Item(id);
			if (it != null && it.Count > 0) it.Count--;
		}
	}
}
