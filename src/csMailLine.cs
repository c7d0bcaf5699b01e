/*
 * Draws one Mail as a row. UpdateInfo fills in the name, message, time and photo, and shows the
 * delete, proceed and reply buttons according to the sender, type and new flag. Button ids -1, 1
 * and 2 are checked against the same rules before a confirmation dialog or reply is raised.
 * Confirmed actions go to handler as 3 or -1 (reject or delete), 1 or 2 (proceed or accept), 4
 * (reply), and a row click as 0. Setting bDirty makes the next Update re-run UpdateInfo with the
 * stored mail.
 */
using UnityEngine;
using System;

public class csMailLine : csSimpleButton {
	public Transform photo, back;
	public csMsText txtName, txtMsg, txtWhen;
	public GameObject goDelete, goProceed, goReply;
	
	public Mail info = null;
	[HideInInspector]
	public bool bDirty = false;
	
	//======================================
	// Implement
	//======================================
	public void UpdateInfo(Mail r)
	{
		info = r;
		// A null mail clears info but leaves the row showing its previous contents.
		if( r == null ) return;
		
		// Sent, Confirmed : 1
		// New mail, Pending : 0
		back.renderer.material.SetFloat("_Alpha", r.bNew == 0 ? 0.25f : 1f );
		
		// An empty name shows an ellipsis, and mail sent by the local player gets a "To : "
		// prefix.
		var name = (r.name == string.Empty) ? "…" : r.name;
		if( r.fromRID == csGame.my.RID )
			name = "To : " + name;
		
		txtName.UpdateText( name );
		txtMsg.UpdateText( Parse() );
		// Mail from before midnight today shows only its date, and today's mail shows only its
		// time.
		txtWhen.UpdateText(r.tmWhen.CompareTo(DateTime.Today) < 0 ? r.tmWhen.ToShortDateString() : r.tmWhen.ToShortTimeString());
		
		// The photo loads asynchronously and only for a non-empty FID; otherwise the current
		// texture stays.
		if( r.FID != null && r.FID.Length > 0 )
			csGame.theGame.LoadPicture( r.FID,
				delegate(string fid, Texture tex) {
					photo.renderer.material.mainTexture = tex;
				}
			);
		
		// Button visibility
		goDelete.SetActive( IsDeletable() );
		goProceed.SetActive( IsProceedable() );
		goReply.SetActive( IsReplyable() );
	}
	private bool IsProposal() {
		return info.nType == 200;
	}
	private bool IsDeletable() {
		if( info.fromRID == csGame.my.RID ) // Sent list, any type is fine.
			return info.bNew == 1;
		
		if( info.nType == 0 ) return true;  // Common
		if( info.nType == 100 ) return true;  // Level Up, Accepted mission
		if( info.nType >= 1 && info.nType <= 3 )
			return ( info.bNew == 0 ); // Bonus, deletable after proceed
		if( info.nType == 201 || info.nType == 202 ) return false;	// RR result. Not deletable.
	
		return true;
	}
	private bool IsReplyable() {
		return info.fromRID > 1;
	}
	/// <summary>
	/// Proceed is offered only on received mail: types 1 to 3 while still new, or type 200 whatever
	/// its flag.
	/// </summary>
	private bool IsProceedable() {
		return info.fromRID != csGame.my.RID
			&& ( (info.nType >= 1 && info.nType <= 3 && info.bNew > 0) || info.nType == 200 );
	}
	public string Parse() {
		// nParam packs two 16-bit values; for example 0x00020005 gives higher 2 and lower 5.
		int higher = info.nParam >> 16;
		int lower = info.nParam & 0xffff;
		switch(info.nType) {
		case 100: // MAIL_LevelUp
			// higher picks a name from the '/'-separated unit list and lower fills the second
			// format slot.
			return string.Format( csText.get(csText.Type.MAIL_LEVELUP),
				csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[higher],
				lower );
			
		case 200: // PROPOSAL
		case 201:
		case 202:
			// Types 200, 201 and 202 map to consecutive text entries starting at MAIL_REQUEST_HELP.
			return string.Format( csText.get(csText.Type.MAIL_REQUEST_HELP + (info.nType - 200)),
			csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[(int)csGarage.AvailSkills[higher,lower]] );
		}
		// Every other type shows the raw text sent with the mail.
		return info.strParam;
	}

	private void OnDelete() {
		// The confirm text has two '/'-separated variants: index 0 for ordinary mail and 1 for
		// proposals.
		csTopmostDialog.Create(this, Vector3.zero, 
		                       csText.get(csText.Type.GARAGE_WARN),
		                       csText.get(csText.Type.MAIL_CONFIRM_DELETE).Split('/')[Convert.ToInt32(IsProposal())],
		                       new string[2] { csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) },
		                       delegate(int result) {
			// Result 0 is the first button, OK.
			if( result == 0 && handler != null )
				handler.OnClick(IsProposal() ? 3 : -1 /*csMailList, Delete or Reject process*/, info);
			return false;
		});
	}

	private void OnProceed() {
		string strMsg;
		string strParam = string.Empty;
		string[] strMsgType = csText.get(csText.Type.MAIL_CONFIRM_PROCEED).Split('/');

		switch(info.nType) {
		case (int)csGame.MailType.Bonus_Golds:
			// Bonus amounts get a unit suffix, so gold with nParam 500 reads "500 G"; proposals
			// keep an empty parameter.
			strParam = info.nParam + " G";
			break;
		case (int)csGame.MailType.Bonus_Medalstar:
			strParam = info.nParam + " MS";
			break;
		case (int)csGame.MailType.Bonus_Exps:
			strParam = info.nParam + " Exp";
			break;
		}
		strMsg = string.Format( strMsgType[Convert.ToInt32(IsProposal())], strParam);

		csTopmostDialog.Create( this, Vector3.zero, 
			IsProposal() ? csText.get(csText.Type.RD_REQUEST) : csText.get(csText.Type.GARAGE_NOTIFY),
			strMsg,
			new string[2] { csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) },
			delegate(int result) {
				if( result == 0 && handler != null )
					handler.OnClick(IsProposal() ? 1 : 2 /* csMailList, Proceed or Accept process */, info);
				return false;
			}
		);
	}
	private void OnReply() {
		handler.OnClick(4 /*csMailList, Reply*/, info);
	}

	public override void Update() {
		if( bDirty ) {
			UpdateInfo(info);
			bDirty = false;
		}
		base.Update();
	}

	protected override void OnClick() {
		if( handler != null )
			handler.OnClick(0 /*csMailList, ClickLine*/, info);
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton) {
		case -1: // Deletable
			if( !IsDeletable() ) return false;
			OnDelete();
			break;
		case 1: // Proceed[process rr_reply or collect bonus]
			if( !IsProceedable() ) return false;
			OnProceed();
			break;
		case 2: // Replyable
			if( !IsReplyable() ) return false;
			OnReply();
			break;
		}
		return base.OnClick(idButton, param);
	}
	protected override void OnDown() {
		// While pressed, the row swaps its name for its time text, and OnUp swaps them back.
		txtName.gameObject.SetActive(false);
		txtWhen.gameObject.SetActive(true);
		base.OnDown();	
	}
	protected override void OnUp() {
		txtName.gameObject.SetActive(true);
		txtWhen.gameObject.SetActive(false);
		base.OnUp();
	}
}
