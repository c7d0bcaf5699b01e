/*
 * Drives the mailbox, mail writing, ranking and friend-list dialogs through simulated taps and
 * typing, then checks both what the dialogs show and what the in-process server recorded. Each
 * test builds a GameServer, seeds accounts and mails on it, then logs in through Behind, which
 * steps frames until the Garage is ready; a later Behind given the same server logs in a second
 * account. The tap helpers all settle the game before returning, so each assertion sees the state
 * after any server reply. Tests that change the static csGame.mySNStype or csRankingDialog.mode
 * put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using LocalServer;
using ServerMail = LocalServer.Mail;
using UnityEngine;
using Xunit;

// Jobs 17 to 20: the mailbox, writing a mail, the rankings and the friend list, from the Garage's
// buttons (7 mail, 12 ranking) behind the check; two accounts of one server log in one after the
// other (Behind with the server of the first).
[Collection("Game")]
public class MailTests
{
	/// <summary>
	/// FindObjectOfType gives null when no such object is live, which the tests use to check that a
	/// dialog has closed.
	/// </summary>
	static T Shown<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	// Taps the object at that path under root (or root itself) and plays the frames of the touch,
	// then those of a reply it asked for.
	static void Tap(Component root, string path = null)
	{
		// With no path the component's own object is tapped; Find searches only under root, so a
		// wrong path gives null and fails the assertion below with the path in its message.
		Transform t = path == null ? root.transform : root.transform.Find(path);
		Assert.True(t != null && t.gameObject.activeInHierarchy, "not shown: " + path);
		Assert.True(EnginePlayer.Tap(t.gameObject));
		// Three frames let the touch land, Until then steps frames (10 s at most) until csGame
		// stops waiting on a request, and two more frames let the reply's UI appear.
		EnginePlayer.Run(3f / 30f);
		Assert.True(Behind.Until(delegate() { return !csGame.theGame.IsWaiting(); }));
		EnginePlayer.Run(2f / 30f);
	}

	// Taps the first button (OK) of the message box shown.
	static void Ok()
	{
		// Shown returns null when no box is up, so calling Ok without a box throws here instead of
		// passing silently.
		foreach (csSimpleButton b in Shown<csTopmostDialog>().GetComponentsInChildren<csSimpleButton>())
			if (b.id == 0) Tap(b);
		Assert.Null(Shown<csTopmostDialog>());
	}

	// Types the recipient and the body on the write page, then taps Send.
	static void Send(csWriteMail write, string to, string body)
	{
		// Each field is tapped before typing so the text goes into it; Send checks no outcome, its
		// callers look for the box or its absence.
		Tap(write, "To");
		Assert.True(EnginePlayer.Type(to));
		Tap(write, "Body");
		Assert.True(EnginePlayer.Type(body));
		Tap(write, "Send");
	}

	// Each row of the list shown: "name: text".
	static List<string> Rows(csMailList list)
	{
		List<string> rows = new List<string>();
		// Rows come in hierarchy order, the same order Row indexes by child position.
		foreach (csMailLine l in list.viewMail.document.GetComponentsInChildren<csMailLine>())
			rows.Add(l.txtName.strText + ": " + l.txtMsg.strText);
		return rows;
	}

	static csMailLine Row(csMailList list, int n)
	{
		return list.viewMail.document.GetChild(n).GetComponent<csMailLine>();
	}

	static csMailDialog OpenMailBox()
	{
		Tap(GameObject.Find("Mail").transform);
		return Shown<csMailDialog>();
	}

	[Fact]
	public void MailBoxCollectsDeletesAnswersProposalsAndReplies()		// job 17
	{
		GameServer server = new GameServer();
		Account ann = server.NewAccount("udid-ann");
		ann.Name = "Ann";
		using (Behind bob = new Behind(delegate(Account b) {
			b.Name = "Bob";
			// Setup runs after Bob's account exists but before login, so the inbox loads these
			// mails; the two proposals differ only in the upper 16 bits of their param (2 and
			// 65538).
			server.NewMail(0, b.RID, 1, 500, "Gift");					// 500 gold from the game
			server.NewMail(ann.RID, b.RID, 0, 0, "Hi Bob");
			server.NewMail(ann.RID, b.RID, 200, 0 << 16 | 2, "");		// research proposals
			server.NewMail(ann.RID, b.RID, 200, 1 << 16 | 2, "");
		}, "udid-bob", server)) {
			csUnitBase focused = csGarage.theGarage.unitFocused;
			csMailDialog box = OpenMailBox();
			csMailList inbox = box.tabsRoot[0].GetComponent<csMailList>();
			// Only the text before the first placeholder is kept, so the row can be matched by
			// prefix whatever gets filled in.
			string ask = csText.get(csText.Type.MAIL_REQUEST_HELP).Split('{')[0];
			// The list runs opposite to creation order: the gift, made first, is row 3, and row 0
			// is the last proposal.
			Assert.Equal(4, Rows(inbox).Count);
			Assert.Equal("…: Gift", Rows(inbox)[3]);
			Assert.StartsWith("Ann: " + ask, Rows(inbox)[0]);
			Assert.Equal("Ann: Hi Bob", Rows(inbox)[2]);

			int gold = csGame.my.Gold;
			Tap(Row(inbox, 3), "Proceed");		// collect, after the confirm box; over a mech, the tap stays on the dialog
			// Nothing behind the dialog may react: the wheel keeps its mech and no mech dialog
			// opens.
			Assert.Same(focused, csGarage.theGarage.unitFocused);
			Assert.Null(Shown<csEnableMechDialog>());
			Assert.Contains("500 G", Shown<csTopmostDialog>().msMsg.strText);
			Ok();
			// The gift is credited both on the client and on the server account, and its Proceed
			// button then hides.
			Assert.Equal(gold + 500, csGame.my.Gold);
			Assert.Equal(gold + 500, bob.Account.Gold);
			Assert.False(Row(inbox, 3).goProceed.activeSelf);
			Tap(Row(inbox, 3), "Delete");
			Ok();
			// Once the gift is deleted, row 0 is the proposal with param 1<<16|2; accepting it and
			// deleting the other answers both to Ann.
			Tap(Row(inbox, 0), "Proceed");		// accept the proposal
			Ok();
			Tap(Row(inbox, 0), "Delete");		// reject the other
			Ok();
			Assert.Equal(new string[] { "Ann: Hi Bob" }, Rows(inbox).ToArray());
			// Ann gets 201 for the accepted proposal and 202 for the rejected one, in answer
			// order, each echoing its proposal's param.
			Assert.Equal(new int[] { 201, 202 }, server.Mails.FindAll(delegate(ServerMail m) { return m.ToRID == ann.RID; }).ConvertAll(delegate(ServerMail m) { return m.Type; }).ToArray());
			Assert.Equal(new int[] { 1 << 16 | 2, 0 << 16 | 2 }, server.Mails.FindAll(delegate(ServerMail m) { return m.ToRID == ann.RID; }).ConvertAll(delegate(ServerMail m) { return m.Param; }).ToArray());

			// Reply from the one row left opens the write tab with Ann already filled in as
			// recipient.
			Tap(Row(inbox, 0), "Reply");
			csWriteMail write = box.tabsRoot[1].GetComponent<csWriteMail>();
			Assert.Equal("Ann", write.inputs[0].msText.strText);
			Tap(write, "Body");
			Assert.True(EnginePlayer.Type("Thanks Ann"));
			Tap(write, "Send");
			Ok();
			csMailList sent = box.tabsRoot[2].GetComponent<csMailList>();
			Assert.True(sent.gameObject.activeSelf);
			// The sent list fills after the send, so frames are stepped until it holds the two
			// answers plus the reply, the reply on top.
			Assert.True(Behind.Until(delegate() { return Rows(sent).Count == 3; }));		// with the answers to the proposals
			Assert.Equal("To : Ann: Thanks Ann", Rows(sent)[0]);
			Assert.Equal("Thanks Ann", server.Mails.FindLast(delegate(ServerMail m) { return m.ToRID == ann.RID; }).Text);

			// The first Back returns to the inbox; the second closes the dialog.
			Tap(box, "Back");				// to the inbox the reply started from
			Assert.True(inbox.gameObject.activeSelf);
			Tap(box, "Back");
			Assert.Null(Shown<csMailDialog>());
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	[Fact]
	public void WrittenMailCostsGoldAndReachesTheOtherInbox()		// job 18
	{
		GameServer server = new GameServer();
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; }, "udid-ann", server)) {
			// Bob exists only on the server; he logs in after Ann's session is disposed.
			server.NewAccount("udid-bob").Name = "Bob";
			csMailDialog box = OpenMailBox();
			Tap(box, "SentList");
			csMailList sent = box.tabsRoot[2].GetComponent<csMailList>();
			// The notify text stands in for an empty list.
			Assert.True(sent.strNotify.gameObject.activeSelf);		// nothing sent yet
			Tap(box, "WriteMail");
			int gold = csGame.my.Gold;
			Send(box.tabsRoot[1].GetComponent<csWriteMail>(), "Bob", "Hello Bob");
			Assert.Equal(string.Format(csText.get(csText.Type.MAIL_SEND_OK), "Bob"), Shown<csTopmostDialog>().msMsg.strText);
			Ok();
			// A sent mail costs 100 gold, taken on the client and on the server alike.
			Assert.Equal(gold - 100, csGame.my.Gold);
			Assert.Equal(gold - 100, ann.Account.Gold);
			Assert.True(sent.gameObject.activeSelf);
			Assert.Equal(new string[] { "To : Bob: Hello Bob" }, Rows(sent).ToArray());
			Assert.False(sent.strNotify.gameObject.activeSelf);
		}
		using (Behind bob = new Behind(null, "udid-bob", server)) {
			// Bob's login counts the one mail Ann sent.
			Assert.Equal(1, csGame.nNewMail);
			csMailDialog box = OpenMailBox();
			Assert.Equal(new string[] { "Ann: Hello Bob" }, Rows(box.tabsRoot[0].GetComponent<csMailList>()).ToArray());
			Tap(box, "Back");		// nothing to go back to, though Ann's mailbox was left on a page
			Assert.Null(Shown<csMailDialog>());
		}
	}

	[Fact]
	public void WriteMailRefusesShortEmptyOwnAndUnknownNamesAndLowGold()
	{
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; }, "udid-ann")) {
			ann.Server.NewAccount("udid-bob").Name = "Bob";
			csMailDialog box = OpenMailBox();
			Tap(box, "WriteMail");
			csWriteMail write = box.tabsRoot[1].GetComponent<csWriteMail>();
			// A too-short name, an empty body and the sender's own name in other case are all
			// refused on the client, so no box appears.
			Send(write, "Bo", "Hi");		// checked here: nothing goes out
			Send(write, "Bob", "");
			Send(write, "aNN", "Hi");
			Assert.Null(Shown<csTopmostDialog>());

			// This name passes the client checks and is refused by the server.
			Send(write, "Zed", "Hi");		// nobody of that name on the server
			Assert.Equal(csText.get(csText.Type.MAIL_SEND_FAILED), Shown<csTopmostDialog>().msMsg.strText);
			Ok();
			// After the failure only the recipient is cleared; the body stays.
			Assert.Equal("", write.inputs[0].msText.strText);		// the recipient to type again
			Assert.Equal("Hi", write.inputs[1].msText.strText);

			int gold = ann.Account.Gold;
			// Only the client's gold drops below 100; the server account keeps its gold, and the
			// client refuses before sending.
			csGame.my.Gold = 99;
			Send(write, "Bob", "Hi");
			Assert.EndsWith("< 100 Gold", Shown<csTopmostDialog>().msMsg.strText);
			Ok();
			Assert.Empty(ann.Server.Mails);
			Assert.Equal(gold, ann.Account.Gold);
		}
	}

	// Each ranker row of the list shown: "rank name".
	static List<string> Ranks(csScrollView view)
	{
		List<string> rows = new List<string>();
		foreach (csRankLine l in view.document.GetComponentsInChildren<csRankLine>())
			rows.Add(l.txtRank.strText + " " + l.txtName.strText);
		return rows;
	}

	// Ann (us, the player, 1000 RP), then Bob (kr, a record and SRDHK of his own) and Cid (us).
	static void Rankers(GameServer server)
	{
		Account bob = server.NewAccount("udid-bob"), cid = server.NewAccount("udid-cid");
		bob.Name = "Bob";
		bob.LOC = "kr";
		bob.RP = 950;
		bob.Exp = 20000;
		bob.Win = 12;
		bob.Lose = 3;
		// LastRank shows as the bracketed figure beside Bob's rank.
		bob.LastRank = 2;
		// Six fields packed at bits 26, 24, 18, 12, 6 and 0; the ranking test expects the grade
		// player.Grade makes from this same value.
		bob.SRDHK = 9u << 26 | 1u << 24 | 2u << 18 | 3u << 12 | 4u << 6 | 5u;
		cid.Name = "Cid";
		cid.RP = 900;
	}

	[Fact]
	public void RankingShowsWorldRankerDetailNationsAndOwnNation()		// job 19
	{
		GameServer server = new GameServer();
		Rankers(server);
		// mode is a static that another test changes, so it is set before the dialog opens.
		csRankingDialog.mode = csRankingDialog.DisplayType.World;
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; }, "udid-ann", server)) {
			Tap(GameObject.Find("Ranking").transform);
			csRankingDialog dlg = Shown<csRankingDialog>();
			// Cid has no LastRank set, so his rank has no bracket.
			Assert.Equal(new string[] { "1(1) Ann", "2(2) Bob", "3 Cid" }, Ranks(dlg.viewWorld).ToArray());
			Assert.Equal("Ann", dlg.my.txtName.strText);
			Assert.Equal(1, csGame.my.nRank);

			Tap(dlg.viewWorld.document.GetChild(1));
			Assert.Equal("Bob", dlg.selected.txtName.strText);
			// The record counts 12 wins plus 3 losses as 15 games, and level 11 follows from Exp
			// 20000.
			Assert.Equal(string.Format(csText.get(csText.Type.RANK_RP_FORMAT), 2, 950), dlg.selected.txtRank.strText);
			Assert.Equal("Lv.11 (" + string.Format(csText.get(csText.Type.RANK_WL_FORMAT), 15, 12, 3) + ")", dlg.selected.txtRecord.strText);
			Assert.Equal(player.Grade(9u << 26 | 1u << 24 | 2u << 18 | 3u << 12 | 4u << 6 | 5u), dlg.selected.txtGrade.text);
			// Of the five medals only the second is shown for Bob's packed value.
			Assert.Equal(new bool[] { false, true, false, false, false }, Array.ConvertAll(dlg.selected.MOH, delegate(GameObject m) { return m.activeSelf; }));
			Assert.Equal("KOR", dlg.selected.txtNation.strText);

			Tap(dlg, "NationListTab");
			List<string> nations = new List<string>();
			foreach (csNationLine l in dlg.viewNation.document.GetComponentsInChildren<csNationLine>())
				nations.Add(l.txtRank.strText + " " + l.txtName.strText + " " + l.txtTop100.strText + " " + l.txtMember.strText);
			// USA holds Ann and Cid, so 2 in the top 100 and 2 members; KOR holds Bob alone.
			Assert.Equal(new string[] { "1 USA 2 2", "2 KOR 1 1" }, nations.ToArray());

			Tap(dlg, "NationTab");
			// The own-nation tab ranks only Ann and Cid, renumbered 1 and 2.
			Assert.Equal(new string[] { "1 Ann", "2 Cid" }, Ranks(dlg.viewFriend).ToArray());
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	[Fact]
	public void WeakFieldsCapTheBestGradeAndNoneLeaveItFree()		// player.Grade: a field of 2 or less is weak
	{
		// These pin player.Grade's output for fixed packed values: five fields at 3 give the best
		// grade, two fields give A+, none gives B+.
		Assert.Equal("SS", player.Grade(3u << 24 | 3u << 18 | 3u << 12 | 3u << 6 | 3u));
		Assert.Equal("A+", player.Grade(3u << 18 | 3u << 12));
		Assert.Equal("B+", player.Grade(0u));
		Assert.Equal("C+", player.Grade(10u << 26));		// a worse grade stays
		player a = new player(), b = new player();
		// Two separate player objects with the same RID collapse into one set entry, so equality
		// and hashing go by RID.
		a.RID = b.RID = 7;
		Assert.Single(new HashSet<player> { a, b });		// one player by RID
	}

	[Fact]
	public void KakaoRankingOpensOnFriendsWithoutNationTabs()
	{
		GameServer server = new GameServer();
		Rankers(server);
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; }, "udid-ann", server)) {
			// Set after login so that opening the ranking takes the Kakao path.
			csGame.mySNStype = csGame.SNS.ForKakao;
			try {
				Tap(GameObject.Find("Ranking").transform);
				csRankingDialog dlg = Shown<csRankingDialog>();
				Assert.Equal(csRankingDialog.DisplayType.Friends, csRankingDialog.mode);
				// Only the first two of the four tabs are shown.
				Assert.Equal(new bool[] { true, true, false, false }, Array.ConvertAll(dlg.tTabs, delegate(Transform t) { return t.gameObject.activeSelf; }));
				Assert.Equal(new string[] { "1 Ann", "2 Bob", "3 Cid" }, Ranks(dlg.viewFriend).ToArray());	// everyone is a friend here
			} finally {
				csGame.mySNStype = csGame.SNS.none;
				csRankingDialog.mode = csRankingDialog.DisplayType.World;
			}
		}
	}

	[Fact]
	public void FriendListInvitesTheChosenFriendToTheRoom()		// job 20
	{
		GameServer server = new GameServer();
		Account bob = server.NewAccount("udid-bob"), cid = server.NewAccount("udid-cid");
		bob.Name = "Bob";
		bob.Exp = 5000;
		cid.Name = "Cid";
		cid.Server = 101;		// blocks invitations
		using (Behind ann = new Behind(delegate(Account a) { a.Name = "Ann"; a.Exp = 1000; }, "udid-ann", server)) {	// level 2: no lesson first
			Assert.True(EnginePlayer.Tap(GameObject.Find("QuickStart")));
			// QuickStart leads to the waiting room, whose Invite button appears after some frames.
			Assert.True(Behind.Until(delegate() { return GameObject.Find("Invite") != null; }));
			csGame.mySNStype = csGame.SNS.ForKakao;		// a Kakao player's invite button opens the friend list
			try {
				Tap(GameObject.Find("Invite").transform);
				csFriendsDialog dlg = Shown<csFriendsDialog>();
				csFriendLine[] rows = dlg.viewFriend.document.GetComponentsInChildren<csFriendLine>();
				// The location text holds '/'-separated parts; Bob's row uses part 0 and Cid's
				// part 4.
				string[] where = csText.get(csText.Type.FR_LOCATION).Split('/');
				Assert.Equal(new string[] { "Bob Level " + player.GetLevel(5000) + "\n" + where[0], "Cid Level 1\n" + where[4] },
					Array.ConvertAll(rows, delegate(csFriendLine l) { return l.txtName.strText + " " + l.txtWhere.strText; }));

				// Inviting Cid, who blocks invitations, leaves the dialog open; inviting Bob
				// closes it.
				Tap(rows[1]);
				Tap(dlg, "Invite");
				Assert.NotNull(Shown<csFriendsDialog>());
				Tap(rows[0]);
				Tap(dlg, "Invite");
				Assert.Null(Shown<csFriendsDialog>());
				// The first '/'-part of the result text, filled with inviter and invitee, must
				// reach the waiting room's help text; on timeout that text is shown.
				string invited = string.Format(csText.get(csText.Type.FR_INVITE_RESULT).Split('/')[0], "Ann", "Bob");
				Assert.True(Behind.Until(delegate() { return csWaitingRoom.theWaitRoom.msHelp.strText.Contains(invited); }), csWaitingRoom.theWaitRoom.msHelp.strText);
			} finally {
				csGame.mySNStype = csGame.SNS.none;
			}
		}
	}
}
