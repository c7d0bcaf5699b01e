// Stand-in for the game's server: the Garage's pages, a mech's spec saved (MC_ITEM_Update W=4) and the skill research.
using System;

namespace LocalServer;

public static class PagesGarage
{
	const int LIST = 6;												// csGame.ASP ListResult
	const int PROPOSAL = 200, ACCEPTED = 201, REJECTED = 202;		// research mails (csMailLine)

	/// <summary>
	/// MC_ITEM_Update.asp?W=4&amp;P=price&amp;C=mech&amp;SPEC → ASP 5: the mech's spec (Base64) saved for P gold.
	/// Result: the mech, or -1 (not owned; a short balance also sends the gold, the client's "not
	/// enough" dialog).
	/// </summary>
	[Page("MC_ITEM_Update?W=4")]
	static void SaveSpec(PageRequest p)
	{
		Account a = p.Account;
		int id = p.Int("C"), nPrice = p.Int("P");
		OwnedItem mech = id < 5 ? a.Item(id) : null;
		if (mech == null || a.Gold < nPrice) {
			p.Scene(1, 5, -1);
			if (mech != null) p.Scene(9, a.Gold);
			return;
		}
		a.Gold -= nPrice;
		mech.Info = p.Text("SPEC");
		PagesAccount.ItemReply(p, id, false);
	}

	/// <summary>The research progress of skill P (mech &lt;&lt; 16 | order): the friends who accepted to help, at most 3.</summary>
	static int Progress(PageRequest p, int nSkill)
	{
		int rid = p.Account.RID;
		return Math.Min(3, p.Server.Mails.FindAll(delegate(Mail m) { return m.ToRID == rid && m.Type == ACCEPTED && m.Param == nSkill; }).Count);
	}

	static int Bit(int nSkill)
	{
		return 1 << ((nSkill >> 16) * 6 + (nSkill & 0xffff));
	}

	/// <summary>MC_Mail_List.asp?AC=1000&amp;P=skill → ASP 6, scene 1: 6, 1000, P, progress (0..3; 3 when researched).</summary>
	[Page("MC_Mail_List?AC=1000")]
	static void ResearchStatus(PageRequest p)
	{
		int nSkill = p.Int("P");
		p.Scene(1, LIST, 1000, nSkill, (p.Account.Researched & Bit(nSkill)) != 0 ? 3 : Progress(p, nSkill));
	}

	/// <summary>
	/// MC_Mail_List.asp?AC=1003&amp;P=skill → ASP 6, scene 1: 6, 1003, P, 1 when the research is finished
	/// for 50 MS per missing step (0: MS short), then scene 8: the MS left.
	/// </summary>
	[Page("MC_Mail_List?AC=1003")]
	static void ResearchComplete(PageRequest p)
	{
		Account a = p.Account;
		int nSkill = p.Int("P"), nCost = (3 - Progress(p, nSkill)) * 50;
		bool bDone = a.MS >= nCost;
		if (bDone) {
			a.MS -= nCost;
			a.Researched |= Bit(nSkill);
		}
		p.Scene(1, LIST, 1003, nSkill, bDone ? 1 : 0);
		p.Scene(8, a.MS);
	}

	/// <summary>
	/// MC_Mail_List.asp?AC=1004&amp;P=skill&amp;R=rid → ASP 6, scene 1: 6, 1004, P, 0 when the proposal mail
	/// (type 200) went to R; 1 while a proposal of the player's for another skill is unanswered.
	/// </summary>
	[Page("MC_Mail_List?AC=1004")]
	static void ResearchRequest(PageRequest p)
	{
		int rid = p.Account.RID, nSkill = p.Int("P");
		bool bBusy = p.Server.Mails.Exists(delegate(Mail m) { return m.FromRID == rid && m.Type == PROPOSAL && m.Param != nSkill; });
		if (!bBusy) p.Server.NewMail(rid, p.Int("R"), PROPOSAL, nSkill, "");
		p.Scene(1, LIST, 1004, nSkill, bBusy ? 1 : 0);
	}

	/// <summary>
	/// MC_RD_List.asp?P=skill&amp;FUID → ASP 6, scene 11; a row per friend (as MC_FK_List finds them): RID,
	/// state of the research P with that friend (the last mail: 200 asked, 201 helping, 202 refused;
	/// else 0), P; lines name, FID.
	/// </summary>
	[Page("MC_RD_List")]
	static void ResearchFriends(PageRequest p)
	{
		int rid = p.Account.RID, nSkill = p.Int("P");
		p.Scene(1, LIST);
		p.Scene(11);
		foreach (Account x in PagesMail.Friends(p)) {
			Mail last = p.Server.Mails.FindLast(delegate(Mail m) {
				return m.Param == nSkill && (m.Type == PROPOSAL && m.FromRID == rid && m.ToRID == x.RID || (m.Type == ACCEPTED || m.Type == REJECTED) && m.FromRID == x.RID && m.ToRID == rid);
			});
			p.Record(x.RID, last == null ? 0 : last.Type, nSkill);
			p.Line(x.Name);
			p.Line(x.FID);
		}
	}
}
