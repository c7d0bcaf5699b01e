// Stand-in for the game's server: a mail between two accounts (the mail pages read and write these).
using System;

namespace LocalServer;

public class Mail
{
	public int Id, FromRID, ToRID;
	public int Type, Param;			// csGame.MailType bonus (1 gold, 2 MS, 3 exp) and its amount, or 0
	public string Text = "";
	public DateTime Sent = DateTime.UtcNow;
	public bool Read;
	public bool InboxDeleted, SentDeleted;	// taken off the recipient's inbox / the sender's sent list
}
