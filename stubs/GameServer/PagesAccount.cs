// Stand-in for the game's server: the pages of the login path and of the account (ASP codes as csGame.Parse expects them).
using System;
using System.Collections.Generic;

namespace LocalServer;

public static class PagesAccount
{
	/// <summary>
	/// ACC_LogIn.asp?FB,UDID,FID,SV,MFID,GCM,Name,URL,TM,VN,BL → ASP 1. An unknown or empty UDID makes
	/// a new account (an empty one also gets a new UUID, sent back). Older VN than MinVersion: ASP 117.
	/// Arg 8 of scene 2 is the rewarded level, or for a market (TM) of 200 and up the researched skills.
	/// </summary>
	[Page("ACC_LogIn")]
	static void LogIn(PageRequest p)
	{
		GameServer server = p.Server;
		if (new Version(p.Arg("VN").Length > 0 ? p.Arg("VN") : "0.0") < new Version(server.MinVersion)) {
			p.Error("Update", "Version " + server.MinVersion + " or newer is needed to play.", "Update/Later", 777, 888);
			return;
		}

		string strUDID = p.Arg("UDID"), strNewUUID = "";
		Account a = strUDID.Length == 0 ? null : server.FindAccount(delegate(Account x) { return x.UUID == strUDID; });
		if (a == null) {
			if (strUDID.Length == 0) strUDID = strNewUUID = Guid.NewGuid().ToString();
			a = server.NewAccount(strUDID);
			a.Name = FreeName(server, a, p.Text("Name"));
			a.Friend = p.Arg("MFID");
			a.LOC = Nation(p.Session.Locale);
		}
		if (p.Arg("FID").Length > 0) a.FID = p.Arg("FID");
		if (p.Has("URL")) a.ImageURL = p.Text("URL");
		a.Server = p.Int("SV");
		p.Session.Account = a;

		int nOld = 0, nNew = 0;
		foreach (Mail m in server.Mails) if (m.ToRID == a.RID && !m.InboxDeleted) { if (m.Read) nOld++; else nNew++; }
		int secs = a.SecsNextStar();
		p.Scene(1, 1, 0, server.Revision, nOld, nNew);
		p.Scene(2, a.RID, a.RP, a.Avatar, a.Exp, a.Win, a.Lose, a.Star, a.MS, p.Int("TM") >= 200 ? a.Researched : a.RewardedLevel, secs, 0, a.UsedStar, a.Gold);
		p.Line(a.Name);
		p.Line(a.LOC);
		p.Line(a.FID);
		p.Line(strNewUUID);
	}

	/// <summary>name, unless empty, "Guest" or another account's: then "Guest" + RID.</summary>
	static string FreeName(GameServer server, Account a, string name)
	{
		if (name.Length == 0 || name == "Guest" || server.FindAccount(delegate(Account x) { return x != a && x.Name == name; }) != null) return "Guest" + a.RID;
		return name;
	}

	/// <summary>The nation code (csRankDetail's flags) of a language (csLocale.language).</summary>
	static string Nation(string strLanguage)
	{
		switch (strLanguage) {
		case "ko":		return "kr";
		case "ja":		return "jp";
		case "de":		return "de";
		case "zh_cn":	return "cn";
		case "zh_tw":	return "tw";
		case "es":		return "es";
		case "pt":		return "br";
		case "ru":		return "ru";
		case "IN":		return "id";
		default:		return "us";
		}
	}

	/// <summary>
	/// MC_Rank_Update2.asp[?R,D,H,K] → ASP 4, scene 11: rank, last rank, SRDHK. With R/D/H/K (one
	/// match's run, deal, heal, kill) they are added first. SRDHK: five 6-bit fields (matches, then
	/// the averages of R, D, H, K, each at most 63) and the grade (0 = SS .. 15) from bit 26, by rank.
	/// </summary>
	[Page("MC_Rank_Update2")]
	static void RankUpdate(PageRequest p)
	{
		Account a = p.Account;
		if (p.Has("R")) {
			a.Games++;
			a.SumRun += p.Int("R");
			a.SumDeal += p.Int("D");
			a.SumHeal += p.Int("H");
			a.SumKill += p.Int("K");
		}
		int nRank = p.Server.Rank(a);
		int nGrade = 15 * (nRank - 1) / p.Server.Accounts.Count;
		int g = Math.Max(1, a.Games);
		a.SRDHK = (uint)(Math.Min(63, a.Games) | Math.Min(63, a.SumRun / g) << 6 | Math.Min(63, a.SumDeal / g) << 12
			| Math.Min(63, a.SumHeal / g) << 18 | Math.Min(63, a.SumKill / g) << 24 | nGrade << 26);
		p.Scene(1, 4, 0);
		p.Scene(11, nRank, a.LastRank, a.SRDHK);
		a.LastRank = nRank;
	}

	/// <summary>MC_ITEM_Update.asp?W=0 → ASP 5: MS, gold and the owned items.</summary>
	[Page("MC_ITEM_Update?W=0")]
	static void ItemsLeft(PageRequest p)
	{
		ItemReply(p, 0, false);
	}

	/// <summary>MC_ITEM_Update.asp?W=-1 → ASP 5: as W=0, then the catalogue (scene 101).</summary>
	[Page("MC_ITEM_Update?W=-1")]
	static void ItemInfos(PageRequest p)
	{
		ItemReply(p, 0, true);
	}

	/// <summary>
	/// The item reply csGame.parseItem reads: scene 1 result (negative: not enough, then scene 8
	/// means MS and 9 gold), 8 MS, 9 gold, 100 the owned items (id, count, used; a mech's body is
	/// its spec), 103 the owned consumables (id, count), and with the catalogue 101 (id, gold, MS,
	/// consumable, level; title line; info). For the shop pages too.
	/// </summary>
	public static void ItemReply(PageRequest p, int nResult, bool bCatalogue)
	{
		Account a = p.Account;
		p.Scene(1, 5, nResult);
		p.Scene(8, a.MS);
		p.Scene(9, a.Gold);
		p.Scene(100);
		List<OwnedItem> consumables = new List<OwnedItem>();
		foreach (OwnedItem it in a.Items) {
			if (p.Server.Catalogue.Exists(delegate(Item c) { return c.Id == it.Id && c.Consumable; })) { consumables.Add(it); continue; }
			p.Record(it.Id, it.Count, it.Used);
			if (it.Id < 5) p.Line(it.Info);
		}
		p.Scene(103);
		foreach (OwnedItem it in consumables) p.Record(it.Id, it.Count);
		if (!bCatalogue) return;
		p.Scene(101);
		foreach (Item it in p.Server.Catalogue) {
			p.Record(it.Id, it.Gold, it.MS, it.Consumable ? 1 : 0, it.RequiredLevel);
			p.Line(it.Title);
			p.Line(it.Info);
		}
	}

	/// <summary>ACC_Delete.asp?UDID,FID → ASP 999: the account is gone.</summary>
	[Page("ACC_Delete")]
	static void Delete(PageRequest p)
	{
		p.Server.Accounts.Remove(p.Account);
		p.Session.Account = null;
		p.Scene(1, 999, 0);
	}

	/// <summary>ACC_BonusResult.asp?RC → ASP 11: every redeem code is refused (arg 1 = 1), the reason as a line.</summary>
	[Page("ACC_BonusResult")]
	static void Redeem(PageRequest p)
	{
		p.Scene(1, 11, 1);
		p.Line("The code " + p.Text("RC") + " is not valid.");
	}

	/// <summary>LOC_Update.asp?LOC → ASP 8: where the player is (csGame.Location).</summary>
	[Page("LOC_Update")]
	static void Location(PageRequest p)
	{
		p.Account.Location = p.Int("LOC");
		p.Scene(1, 8, 0);
	}

	/// <summary>Google_Purchase.asp?Type,JSON,SIG,TM → ASP 10: no receipt is ever verified here, so nothing is credited (-1).</summary>
	[Page("Google_Purchase")]
	static void GooglePurchase(PageRequest p)
	{
		p.Scene(1, 10, -1);
	}

	/// <summary>Band_Log.asp?URL: noted, the client reads no reply.</summary>
	[Page("Band_Log")]
	static void BandLog(PageRequest p)
	{
	}

	/// <summary>
	/// INFO_Update.asp?Type&amp;Param... → ASP 3. Scene 1: 3, Type, 0, MS, stars, seconds to the next
	/// star, used stars; scene 2: the value (arg 0) and the lines of the type; scene 9: gold, exp.
	/// Types: 1 name, 4 purchased MS (no receipt: nothing credited), 8 avatar (body: its spec; the
	/// mech keeps its skills in its count),
	/// 9 bonus (Price gold, Param exp, MS), 10 training done (below level 2: +2,000 gold, +10 MS
	/// and level 2, as its card says), 11 use Param stars, 12 test for Param
	/// stars, 13 level-up reward (level × 200 gold), 14 recommend count and bonus texts, 15 server
	/// and invitation block.
	/// </summary>
	[Page("INFO_Update")]
	static void Info(PageRequest p)
	{
		Account a = p.Account;
		int nType = p.Int("Type"), nParam = p.Int("Param");
		long nValue = 0;
		List<string> lines = new List<string>();
		switch (nType) {
		case 1: {
			string name = FreeName(p.Server, a, p.Text("Param"));
			nValue = name == p.Text("Param") ? 0 : 1;
			a.Name = name;
			lines.Add(a.Name);
			break;
		}
		case 8:		a.Avatar = nParam; nValue = nParam; lines.Add(a.Spec); if (a.Item(nParam >> 24) != null) a.Item(nParam >> 24).Count = nParam & 0xffffff;	break;
		case 9:		a.Exp += nParam; a.Gold += p.Int("Price"); a.MS += p.Int("MS"); nValue = a.Gold;	break;
		case 10:	if (a.Level < 2) { a.Gold += 2000; a.MS += 10; a.Exp = 400; }	nValue = a.Level;	break;
		case 11:	a.SecsNextStar(); if (a.Star >= nParam) { a.Star -= nParam; a.UsedStar += nParam; nValue = nParam; }	break;
		case 12:	a.SecsNextStar(); nValue = a.Star >= nParam ? 1 : 0;	break;
		case 13:
			if (a.RewardedLevel < a.Level) {
				a.Gold += a.RewardedLevel * 200;
				a.RewardedLevel++;
			}
			nValue = a.RewardedLevel;
			break;
		case 14:
			nValue = p.Server.Accounts.FindAll(delegate(Account x) { return x.Friend == a.UUID; }).Count;
			lines.Add("+100 Gold");
			lines.Add("+100 Gold");
			break;
		case 15:	a.Server = nParam; nValue = nParam;	break;
		}
		int secs = a.SecsNextStar();
		p.Scene(1, 3, nType, 0, a.MS, a.Star, secs, a.UsedStar);
		p.Scene(2, nValue);
		foreach (string line in lines) p.Line(line);
		p.Scene(9, a.Gold, a.Exp);
	}
}
