// Stand-in for the game's server: the pages of the mailbox, the rankings and the friend list (ASP codes as csGame.Parse expects them).
using System;
using System.Collections.Generic;

namespace LocalServer;

public static class PagesMail
{
	const int LIST = 6, INVITE = 7;			// csGame.ASP ListResult, Invite
	const int PROPOSAL = 200, ACCEPTED = 201, REJECTED = 202;	// research mails (csMailLine)

	/// <summary>
	/// MC_Mail_List.asp → ASP 6, scene 11: the inbox, newest first; a row per mail: id, sender RID,
	/// type, param, new (1 unread), sent time (Unix s); lines text, sender name, sender FID. Listed
	/// mails are read from then on, but a bonus (types 1 to 3) stays new until collected (AC=2).
	/// </summary>
	[Page("MC_Mail_List")]
	static void Inbox(PageRequest p)
	{
		List(p, false);
	}

	/// <summary>MC_Mail_List.asp?AC=5 → the sent list as the inbox, with the recipient; new is 1 once the recipient has read it.</summary>
	[Page("MC_Mail_List?AC=5")]
	static void SentList(PageRequest p)
	{
		List(p, true);
	}

	static void List(PageRequest p, bool bSent)
	{
		int rid = p.Account.RID;
		p.Scene(1, LIST, p.Int("AC"));
		p.Scene(11);
		for (int i = p.Server.Mails.Count - 1; i >= 0; i--) {
			Mail m = p.Server.Mails[i];
			if (bSent ? m.FromRID != rid || m.SentDeleted : m.ToRID != rid || m.InboxDeleted) continue;
			int other = bSent ? m.ToRID : m.FromRID;
			Account o = p.Server.FindAccount(delegate(Account x) { return x.RID == other; });
			p.Record(m.Id, other, m.Type, m.Param, bSent == m.Read ? 1 : 0, (long)(m.Sent - DateTime.UnixEpoch).TotalSeconds);
			p.Line(m.Text);
			p.Line(o == null ? "" : o.Name);
			p.Line(o == null ? "" : o.FID);
			if (!bSent && (m.Type < 1 || m.Type > 3)) m.Read = true;
		}
	}

	static Mail Find(PageRequest p, Predicate<Mail> match)
	{
		int id = p.Int("P");
		return p.Server.Mails.Find(delegate(Mail m) { return m.Id == id && match(m); });
	}

	/// <summary>MC_Mail_List.asp?AC=2&amp;P=id → ASP 6, scene 1: 6, 2, id, 1 when an unread bonus mail (types 1 to 3) was opened. Marks it read.</summary>
	[Page("MC_Mail_List?AC=2")]
	static void Read(PageRequest p)
	{
		int rid = p.Account.RID;
		Mail m = Find(p, delegate(Mail x) { return x.ToRID == rid && !x.InboxDeleted; });
		int nBonus = m != null && !m.Read && m.Type >= 1 && m.Type <= 3 ? 1 : 0;
		if (m != null) m.Read = true;
		p.Scene(1, LIST, 2, m == null ? 0 : m.Id, nBonus);
	}

	/// <summary>MC_Mail_List.asp?AC=3&amp;P=id → ASP 6, scene 1: 6, 3, the id taken off the player's inbox or sent list (0: none).</summary>
	[Page("MC_Mail_List?AC=3")]
	static void Delete(PageRequest p)
	{
		int rid = p.Account.RID;
		Mail m = Find(p, delegate(Mail x) { return x.ToRID == rid && !x.InboxDeleted || x.FromRID == rid && !x.SentDeleted; });
		if (m != null) {
			if (m.ToRID == rid) m.InboxDeleted = true;
			else m.SentDeleted = true;
			if (m.InboxDeleted && m.SentDeleted) p.Server.Mails.Remove(m);
		}
		p.Scene(1, LIST, 3, m == null ? 0 : m.Id);
	}

	/// <summary>
	/// MC_Mail_List.asp?AC=4&amp;TO&amp;MSG (both Base64) → ASP 6, scene 1: 6, 4, the new mail's id (0:
	/// none), the result (0 sent, -1 no such player, -2 oneself, -3 less than 100 gold), the gold
	/// left; scene 11: the recipient's RID and name. A mail costs 100 gold.
	/// </summary>
	[Page("MC_Mail_List?AC=4")]
	static void Write(PageRequest p)
	{
		Account a = p.Account;
		string to = p.Text("TO");
		Account o = p.Server.FindAccount(delegate(Account x) { return x.Name == to; });
		int nResult = o == null ? -1 : o == a ? -2 : a.Gold < 100 ? -3 : 0;
		Mail m = null;
		if (nResult == 0) {
			a.Gold -= 100;
			m = p.Server.NewMail(a.RID, o.RID, 0, 0, p.Text("MSG"));
		}
		p.Scene(1, LIST, 4, m == null ? 0 : m.Id, nResult, a.Gold);
		if (nResult < 0) return;
		p.Scene(11, o.RID);
		p.Line(o.Name);
	}

	/// <summary>
	/// MC_Mail_List.asp?AC=1001 (accept) / 1002 (reject) &amp;P=id of a research proposal (type 200)
	/// in the inbox → ASP 6, scene 1: 6, AC, the id taken off the inbox (0: none). The proposer
	/// gets a mail of type 201 (accepted) or 202 (rejected) with the proposal's param.
	/// </summary>
	[Page("MC_Mail_List?AC=1001")]
	[Page("MC_Mail_List?AC=1002")]
	static void ResearchReply(PageRequest p)
	{
		int rid = p.Account.RID;
		Mail m = Find(p, delegate(Mail x) { return x.ToRID == rid && !x.InboxDeleted && x.Type == PROPOSAL; });
		if (m != null) {
			p.Server.Mails.Remove(m);
			p.Server.NewMail(rid, m.FromRID, p.Int("AC") == 1001 ? ACCEPTED : REJECTED, m.Param, "");
		}
		p.Scene(1, LIST, p.Int("AC"), m == null ? 0 : m.Id);
	}

	/// <summary>
	/// MC_Rank_Result2.asp?S&amp;L → ASP 6, scene 11: the player's rank, last rank and SRDHK; then L
	/// rows from rank S+1 of all the accounts (by RP): rank, RP, exp, wins, losses, last rank,
	/// SRDHK's low 24 bits, its bits from 24; lines name, FID, nation.
	/// </summary>
	[Page("MC_Rank_Result2")]
	static void World(PageRequest p)
	{
		Ranks(p, p.Server.Ranking(), p.Int("S"), p.Has("L") ? p.Int("L") : 100, true);
	}

	/// <summary>MC_Nation_Rank.asp → as MC_Rank_Result2, among the accounts of the player's nation (no last ranks).</summary>
	[Page("MC_Nation_Rank")]
	static void Nation(PageRequest p)
	{
		string loc = p.Account.LOC;
		Ranks(p, p.Server.Ranking().FindAll(delegate(Account x) { return x.LOC == loc; }), 0, 100, false);
	}

	/// <summary>MC_FK_Rank.asp?FUID (Kakao) / MC_BF_Rank.asp (Band) → as MC_Nation_Rank, among the player and the friends of MC_FK_List.</summary>
	[Page("MC_FK_Rank")]
	[Page("MC_BF_Rank")]
	static void FriendRanks(PageRequest p)
	{
		List<Account> friends = Friends(p);
		Ranks(p, p.Server.Ranking().FindAll(delegate(Account x) { return x == p.Account || friends.Contains(x); }), 0, 100, false);
	}

	static void Ranks(PageRequest p, List<Account> ranking, int nStart, int nLen, bool bLastRank)
	{
		Account a = p.Account;
		p.Scene(1, LIST);
		p.Scene(11, ranking.IndexOf(a) + 1, bLastRank ? a.LastRank : 0, a.SRDHK);
		for (int i = nStart; i < ranking.Count && i < nStart + nLen; i++) {
			Account x = ranking[i];
			p.Record(i + 1, x.RP, x.Exp, x.Win, x.Lose, bLastRank ? x.LastRank : 0, x.SRDHK & 0xFFFFFF, x.SRDHK >> 24);
			p.Line(x.Name);
			p.Line(x.FID);
			p.Line(x.LOC);
		}
	}

	/// <summary>
	/// MC_NS_Rank.asp → ASP 6, scene 11; a row per nation of the accounts: rank, accounts in the
	/// world's top 100, accounts; line the nation code. Ranked by top 100, then accounts, then code.
	/// </summary>
	[Page("MC_NS_Rank")]
	static void Nations(PageRequest p)
	{
		List<Account> ranking = p.Server.Ranking();
		Dictionary<string, int[]> counts = new Dictionary<string, int[]>();
		for (int i = 0; i < ranking.Count; i++) {
			int[] c;
			if (!counts.TryGetValue(ranking[i].LOC, out c)) counts[ranking[i].LOC] = c = new int[2];
			if (i < 100) c[0]++;
			c[1]++;
		}
		List<string> codes = new List<string>(counts.Keys);
		codes.Sort(delegate(string x, string y) {
			if (counts[x][0] != counts[y][0]) return counts[y][0] - counts[x][0];
			if (counts[x][1] != counts[y][1]) return counts[y][1] - counts[x][1];
			return string.CompareOrdinal(x, y);
		});
		p.Scene(1, LIST);
		p.Scene(11);
		for (int i = 0; i < codes.Count; i++) {
			p.Record(i + 1, counts[codes[i]][0], counts[codes[i]][1]);
			p.Line(codes[i]);
		}
	}

	/// <summary>
	/// The accounts whose FID is in FUID (comma-separated); with no FUID (no SNS friends here) or
	/// FUID=RANDOM, every other account.
	/// </summary>
	internal static List<Account> Friends(PageRequest p)
	{
		string fuid = p.Arg("FUID");
		List<string> fids = new List<string>(fuid.Split(','));
		bool bAll = fuid.Length == 0 || fuid == "RANDOM";
		return p.Server.Accounts.FindAll(delegate(Account x) { return x != p.Account && (bAll || x.FID.Length > 0 && fids.Contains(x.FID)); });
	}

	/// <summary>
	/// MC_FK_List.asp?FUID → ASP 6, scene 11; a row per friend: RID, exp, where (csGame.Location: 0
	/// not connected, 2 in a room, 3 in a started room or playing, else 1), server (SV / INFO_Update
	/// 15: connection, +100 when blocking invitations); lines name, FID.
	/// </summary>
	[Page("MC_FK_List")]
	static void FriendList(PageRequest p)
	{
		p.Scene(1, LIST);
		p.Scene(11);
		foreach (Account x in Friends(p)) {
			p.Record(x.RID, x.Exp, Where(p.Server, x), x.Server);
			p.Line(x.Name);
			p.Line(x.FID);
		}
	}

	static int Where(GameServer server, Account a)
	{
		Session s = server.Sessions.Find(delegate(Session x) { return x.Account == a; });
		if (s == null) return 0;
		Room r = server.Rooms.Find(delegate(Room x) { return x.Id == s.RoomId; });
		if (r != null) return r.Closed ? 3 : 2;
		return a.Location == 3 ? 3 : 1;
	}

	/// <summary>
	/// SEND_Invite.asp?tid&amp;r&amp;s&amp;title&amp;msg → ASP 7, scene 1: 7, the invited RID (0: nobody), line
	/// its name. Only a player in no room (connected or not) who does not block invitations is
	/// invited; tid 0 picks a connected one. The invitation itself goes out as a phone notification,
	/// which has no stand-in.
	/// </summary>
	[Page("SEND_Invite")]
	static void Invite(PageRequest p)
	{
		int tid = p.Int("tid");
		Account o = p.Server.FindAccount(delegate(Account x) {
			return x != p.Account && (tid == 0 ? Where(p.Server, x) == 1 : x.RID == tid && Where(p.Server, x) <= 1) && x.Server < 100;
		});
		p.Scene(1, INVITE, o == null ? 0 : o.RID);
		if (o != null) p.Line(o.Name);
	}
}
