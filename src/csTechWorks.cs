/*
 * Dialog listing TFMember entries that can take a research request for the idMech and nOrder
 * passed to Create. Start requests the list and disables itself behind the wait indicator until
 * OnParseAsp fills members and flags a redraw. Update then lays the rows out top-down, or raises
 * an error dialog when the list is empty. A row's button 1 reaches OnClick, which sends the
 * request; if the server accepts it, the member becomes type 200, so its row hides the go button.
 */
using UnityEngine;
using System.Collections.Generic;

public class TFMember {
	public string name, FID;
	public int RID, nType, nParam;

	public csTechWorkLine cs;
	public TFMember(string name, string FID, int RID, int nType, int nParam)
	{
		this.name = name;
		this.FID = FID;
		this.RID = RID;
		this.nType = nType;
		this.nParam = nParam;
	}
}

public class csTechWorks : csDialog {
	public csScrollView viewTFMember;

	public Object pfLine;
	public TFMember selected = null;

	private int idMech, nOrder;
	//---------------------------------
	// Create
	protected static string strDialogPrefab = "Mail/pfMCDialog_TechWorks";
	static public csTechWorks Create(MonoBehaviour root, int idMech, int nOrder)
	{
		GameObject dialog = (GameObject)GameObject.Instantiate(Resources.Load(strDialogPrefab));
		csTechWorks cs = dialog.GetComponent<csTechWorks>();
		cs.root = root;
		// These must be set before Start, which uses them; Unity runs Start later, after
		// Instantiate returns.
		cs.idMech = idMech; cs.nOrder = nOrder;
		return cs;
	}

	//--------------------------------
	// Start, Update
	public override void Start() {
		base.Start();
		csGame.theGame.RequestRDList(idMech, nOrder, OnParseAsp);
		csGame.theGame.ShowWait(true);
		this.enabled = false;
	}
	private List<TFMember> members = new List<TFMember>();
	private bool bDirty = true;
	public void Update() {
		if( bDirty ) {
			// The no-friends dialog appears whenever a redraw finds an empty list. Its OK closes
			// this dialog with 999, and its other button opens an invite.
			if( members.Count == 0 )
				OnNofriendError();
			RedrawTFMembers(viewTFMember);
			bDirty = false;
		}
	}

	//-------------------------------
	// Implementation
	private void OnParseAsp( csTextFile asp) {
		this.enabled = false;
		members.Clear();

		// The list is read with the same scene id that the mail list uses.
		if( asp.readScene( (int)csGame.Protocol.BS_MAILLIST ) ) {
			while( asp.readNextScene() ) {
				members.Add( Read( asp ) );
			}
		}
		csGame.theGame.ShowWait(false);
		this.enabled = true;
		bDirty = true;
	}
	private TFMember Read( csTextFile asp ) {
		// The two text lines come first, then int args 0 to 2 as RID, type and parameter.
		return new TFMember( asp.readNextLine(), asp.readNextLine(), asp.getIntArg(0), 
			asp.getIntArg(1), asp.getIntArg(2) );
	}
	/// <summary>
	/// Uses the same top-down layout as the mail list, reusing rows that already exist.
	/// </summary>
	private void RedrawTFMembers( csScrollView view ) {
		Vector3 begin = Vector3.zero;
		
		// Prepare
		view.enabled = false;
		view.gameObject.SetActive(false);
		
		// Redraw
		foreach (TFMember member in members) {
			Transform trans = null;
			if( member.cs != null )
				trans = member.cs.transform;
			else
				trans = CreateLine(pfLine, member);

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
	public Transform CreateLine(Object pf, TFMember info)
	{
		var newLine = (GameObject)Instantiate(pf);
		// Rows copy the dialog's local scale.
		newLine.transform.localScale = transform.localScale;
		var line = newLine.GetComponent<csTechWorkLine>();
		line.handler = this;
		info.cs = line;
		line.UpdateInfo(info);
		return newLine.transform;
	}
	
	private void SendRequest(TFMember m)
	{
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestResearch( m.RID, idMech, nOrder,
			delegate(csTextFile src) {
				// Result code 0 means the request was taken; any other code reports a concurrent
				// job.
				if( src.getIntArg( 3 ) == 0 ) {
					m.nType = 200; // PROPOSAL_PENDING, Prevent to modify weapon.
					m.cs.bDirty = true;
				}else{
					OnConcurrentError();
				}
				csGame.theGame.ShowWait(false);
			}
		);
	}
	private void OnConcurrentError() {
		csTopmostDialog.Create(this, Vector3.zero, 
		                       csText.get(csText.Type.GARAGE_WARN),
		                       csText.get(csText.Type.ERROR_CONCURRENT_JOB),
		                       csText.get(csText.Type.OK),
		                       delegate(int result) {
			return false;
		});

	}
	private void OnNofriendError() {
		csTopmostDialog.Create(this, Vector3.zero, 
		                       csText.get(csText.Type.GARAGE_WARN),
		                       csText.get(csText.Type.ERROR_NO_FRIENDS),
		                       new string[2]{ csText.get(csText.Type.OK), csText.get(csText.Type.FR_INVITE_FRIEND) },
		                       delegate(int result) {
			if( result == 0 ) Close (999);
			else csGame.theGame.SNSInvite(string.Empty, string.Empty);
			return false;
		});
	}
	public override bool OnClick(int idButton, object param)
	{
		// Input is ignored until the list has loaded.
		if( !this.enabled ) return false;
		switch(idButton) {
		default:
			selected = (TFMember)param;
			break;
			
		case 1: // Requset
			SendRequest((TFMember)param);
			break;			
		case 999: //Close
			Close(idButton);
			break;
		}
		return true;
	}
}
