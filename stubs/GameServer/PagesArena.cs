// Stand-in for the game's server: the arena's page, a match's mission (MC_Mission) handed out at the start and paid at the end.
using System;
using System.Collections.Generic;

namespace LocalServer;

public static class PagesArena
{
	const int MISSION = 9;			// csGame.ASP Mission

	/// <summary>RIDs from "1001,1002," (the members M, the winners SM).</summary>
	static List<int> RIDs(string list)
	{
		List<int> rids = new List<int>();
		foreach (string s in list.Split(',')) {
			int rid;
			if (int.TryParse(s, out rid)) rids.Add(rid);
		}
		return rids;
	}

	/// <summary>The gold a mission pays each winner: 100 × (its difficulty, the ones digit, + 1).</summary>
	static int Bonus(int nType)
	{
		return 100 * (nType % 10 + 1);
	}

	/// <summary>
	/// MC_Mission.asp?T&amp;AC&amp;SM&amp;M → ASP 9, scene 1: 9, mission, action, members (or winners paid), bonus.
	/// T=-1 (the match starts, M its members): a mission whose tens digit, the kind (0 score, 1 time,
	/// 2 kill, 3 death), is drawn from the members' RIDs (their sum mod 4) and whose ones digit, the
	/// difficulty, grows with their number (2-4: 0, 5-7: 1, 8 or more: 2).
	/// T≥0 (the match ended): with AC=1 (done) every winner of SM gets the bonus in gold; AC=2 (failed)
	/// pays nothing.
	/// </summary>
	[Page("MC_Mission")]
	static void Mission(PageRequest p)
	{
		int nType = p.Int("T"), nAction = p.Int("AC");
		if (nType < 0) {
			List<int> members = RIDs(p.Arg("M"));
			int nSum = 0;
			foreach (int rid in members) nSum += rid;
			nType = nSum % 4 * 10 + Math.Min(2, Math.Max(0, members.Count - 2) / 3);
			p.Scene(1, MISSION, nType, nAction, members.Count, Bonus(nType));
			return;
		}
		int nPaid = 0;
		if (nAction == 1)
			foreach (int rid in RIDs(p.Arg("SM"))) {
				Account a = p.Server.FindAccount(delegate(Account x) { return x.RID == rid; });
				if (a == null) continue;
				a.Gold += Bonus(nType);
				nPaid++;
			}
		p.Scene(1, MISSION, nType, nAction, nPaid, Bonus(nType));
	}
}
