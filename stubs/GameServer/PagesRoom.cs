// Stand-in for the game's server: the page of the waiting room (ASP code as csGame.Parse expects it).
using System;

namespace LocalServer;

public static class PagesRoom
{
	/// <summary>
	/// SEND_Invite.asp?tid,r,s,title,msg → ASP 7: 1 and the invited player's name, or 0 when nobody can be invited.
	/// tid is a player's RID, or 0 for a random invite: someone else logged in and in the lobby.
	/// </summary>
	[Page("SEND_Invite")]
	static void Invite(PageRequest p)
	{
		int tid = p.Int("tid");
		Account a = null;
		if (tid != 0) a = p.Server.FindAccount(delegate(Account x) { return x.RID == tid; });
		else {
			Session to = p.Server.Sessions.Find(delegate(Session x) { return x != p.Session && x.Account != null && x.RoomId == 0; });
			if (to != null) a = to.Account;
		}
		p.Scene(1, 7, a != null ? 1 : 0);
		if (a != null) p.Line(a.Name);
	}
}
