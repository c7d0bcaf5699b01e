/*
 * Fetches either the received or the sent mail list (chosen by bSent) from the game server, parses
 * it into Mail objects and lays them out as csMailLine rows in a scroll view. Reload disables the
 * component and shows the wait indicator until OnParseAsp refills the list, re-enables it and
 * flags a redraw, which Update performs. Row buttons reach OnClick, which sends the matching read,
 * research-reply or delete request. Replies that remove mail go through DeleteMail with the id the
 * server returns, which adjusts the global new and old mail counters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Mail {
	public string name, FID, strParam;
	public int id, nType, fromRID, toRID, nParam, bNew;
	public DateTime tmWhen;

	/// <summary>
	/// Back-reference to the row showing this mail; it is null until a row is created for it.
	/// </summary>
	public csMailLine cs;
	public Mail( int id, int fromRID, int toRID, int nType, int nParam, int bNew, int tmWhen, string strParam, string name, string FID )
	{
		this.id = id;
		this.fromRID = fromRID;
		this.toRID = toRID;
		this.nType = nType;
		this.nParam = nParam;
		this.name = name;
		this.FID = FID;
		this.bNew = bNew;
		this.strParam = strParam;
		// tmWhen is Unix seconds; 86400 becomes 1970-01-02 00:00 UTC, then converted to local
		// time.
		this.tmWhen = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(tmWhen).ToLocalTime();
	}
}

public class csMailList : csMobileHelper {
	public csScrollView viewMail;

	public GameObject pfLine;
	public Mail selected = null;
	public csMsText strNotify;

	public csMailDialog root;

	public bool bSent = false;

	//--------------------------------
	// Start, Update
	public override void Start() {
		base.Start();
		Reload();
	}
	public void Reload() {
		if( csGame.theGame != null ) {
			if( bSent ) {
				csGame.theGame.RequestSentMailList(OnParseAsp);
			} else {			
				csGame.theGame.RequestMailList(OnParseAsp);
			}
			csGame.theGame.ShowWait(true);
			this.enabled = false;
		}
	}
	private List<Mail> mails = new List<Mail>();
	private bool bDirty = true;
	public void Update() {
		if( bDirty ) {
			strNotify.gameObject.SetActive(mails.Count == 0);
			RedrawMails(viewMail);
			bDirty = false;
		}
	}

	//-------------------------------
	// Implementation
	private void OnParseAsp( csTextFile asp) {
		// While disabled, OnClick rejects input and Unity skips Update, so no redraw runs on a
		// half-built list.
		this.enabled = false;
		mails.Clear();
		viewMail.Clear ();
		
		if( asp.readScene( (int)csGame.Protocol.BS_MAILLIST ) ) {
			while( asp.readNextScene() ) {
				mails.Add( Read( asp ) );
			}
		}
		csGame.theGame.ShowWait(false);
		this.enabled = true;
		bDirty = true;
	}
	private Mail Read( csTextFile asp ) {
		// Arg 1 is the other party, stored as the receiver for sent mail and as the sender
		// otherwise; C# evaluates the arguments left to right, so the three readNextLine calls
		// yield strParam, name and FID in that order.
		return new Mail( asp.getIntArg(0), bSent ? csGame.my.RID : asp.getIntArg(1),
			!bSent ? csGame.my.RID : asp.getIntArg(1), 
			asp.getIntArg(2), asp.getIntArg(3), asp.getIntArg(4), 
			asp.getIntArg(5),
			asp.readNextLine(), asp.readNextLine(), asp.readNextLine() );
	}
	/// <summary>
	/// Stacks rows top-down, reusing each mail's existing row and creating one only when it has
	/// none. The first row's half size, scaled into document space, sets the start, then each row
	/// moves down one full height: with a height of 2, rows sit at y -1, -3, -5 and so on.
	/// </summary>
	private void RedrawMails( csScrollView view ) {
		Vector3 begin = Vector3.zero;
		
		// Prepare
		view.enabled = false;
		view.gameObject.SetActive(false);

		// Redraw
		foreach (Mail mail in mails) {
			Transform trans = null;
			if( mail.cs != null )
				trans = mail.cs.transform;
			else
				trans = CreateLine(pfLine, mail);
				
			trans.parent = view.document;		
			Vector3 size = csGraphics.GetBounds(trans).size;
			if( begin.x == 0 ) {
				begin.y = size.y * view.document.worldToLocalMatrix.m11 * 0.5f;
				begin.x = size.x * view.document.worldToLocalMatrix.m00 * 0.5f;
			}
			begin.y -= size.y * view.document.worldToLocalMatrix.m11;
			trans.localPosition = begin;
		}
		view.gameObject.SetActive(true);
		view.enabled = true;
		view.SetDirty();
	}
	private void DeleteMail(int id) {
		Mail target = mails.Find(
			delegate(Mail match) {
				return match.id == id;
			}
		);
		if( target != null ){
			if( target.cs != null ) // Not Reloaded
				Destroy(target.cs.gameObject);
			
			// The counter decremented follows the mail's new flag at the time of deletion.
			if( target.bNew > 0 )
				csGame.nNewMail--;
			else
				csGame.nOldMail--;

			mails.Remove(target);
		}
		// A redraw is flagged even when no mail matches the id.
		bDirty = true;
	}

	public Transform CreateLine(GameObject pf, Mail info)
	{
		var newLine = (GameObject)Instantiate(pf);
		// Rows are scaled by the list's world x scale.
		newLine.transform.localScale *= transform.lossyScale.x;
		var line = newLine.GetComponent<csMailLine>();
		info.cs = line;
		line.handler = this;
		line.UpdateInfo(info);
		return newLine.transform;
	}
	public override bool OnClick(int idButton, object param)
	{
		if( !this.enabled ) return false;

		// The sent list accepts only delete and reply.
		if( bSent && idButton != -1 && idButton != 4 )
			return false;

		switch( idButton ) {
		// Row clicks (id 0) and any other unlisted id just record the selection.
		default: // LineButton
			selected = (Mail)param;
			break;
			
		case 1: // Proceed
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestResearchReply( ((Mail)param).id, true,
				delegate(csTextFile src) {
					csGame.theGame.ShowWait(false);
					// To If you succeed, this mail will be deleted, otherwise note inform.
					DeleteMail(src.getIntArg(2));
				}
			);
			break;
			
		case 2: // Accept
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestMailRead( ((Mail)param).id, 			
				delegate(csTextFile src) {
					((Mail)param).bNew = 0;
					bDirty = true;

					// Arg 3 equal to 1 grants the bonus: only the amount for the matching type is
					// non-zero, so Bonus_Exps with nParam 300 sends (0, 300, 0). The wait
					// indicator stays up until the bonus callback runs.
					if( src.getIntArg(3) == 1 ) {
						int type = ((Mail)param).nType;
						int value = ((Mail)param).nParam;
						
						// Will update user info if bonus state is true;
						csGame.theGame.UpdateBonus( type == (int)csGame.MailType.Bonus_Golds ? value : 0,
							                        type == (int)csGame.MailType.Bonus_Exps ? value : 0,
							                        type == (int)csGame.MailType.Bonus_Medalstar ? value : 0,
							delegate(int cbBonus) {
								csGame.theGame.ShowWait(false);

								csGarage.theGarage.UpdateUserInfo();
								((Mail)param).cs.bDirty = true;
							}
						);
					} else { // This may not be occured
						csGame.theGame.ShowWait(false);
					}
				}
			);
			break;

		case 3: // Reject
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestResearchReply( ((Mail)param).id, false,
				delegate(csTextFile src) {
					csGame.theGame.ShowWait(false);
					// To If you succeed, this mail will be deleted, otherwise note inform.
					DeleteMail(src.getIntArg(2));
				}
			);
			break;
		case 4: // Reply
			// The sender's name pre-fills the recipient on the write tab.
			root.Reply(((Mail)param).name);
			break;
			
		case -1: // Deletable
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestMailDelete(((Mail)param).id,
				delegate(csTextFile src) {
					csGame.theGame.ShowWait(false);
					
					DeleteMail(src.getIntArg(2));
				}
			);
			break;
		}
		return true;
	}
}
