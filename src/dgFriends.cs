/*
 * Shows the player's friend list in a scrolling dialog and lets the player pick one friend to
 * invite. csFriendsDialog.Start requests friend data and disables the dialog while it waits.
 * OnParseAsp fills the friends list from the reply, re-enables the dialog and sets bDirty, so the
 * next Update builds one csFriendLine per Friend. Each line reports its clicks back through
 * handler.OnClick(0, info), which stores that Friend in selected. Every frame, each line lights up
 * only while its Friend is the selected one. Button -1 sends an invitation and 999 closes the
 * dialog.
 */
using UnityEngine;
using System.Collections.Generic;


//////////////////////////////////////////
public class csFriendLine : csSimpleButton
{
	public Transform photo;
    public csMsText txtName;
    public csMsText txtWhere;

	public Friend info;
	public csMaterialShift noise;

    public void UpdateInfo(Friend r)
    {
        info = r;
        if (r == null)
            return;

		txtName.UpdateText( r.name == string.Empty ? "…" : r.name );

		int locLevel = r.fLOC;
		// Server values override the location index. 400 or more picks entry 5 of the
		// slash-separated FR_LOCATION text, and 100 to 399 picks entry 4. Below 100, fLOC is used
		// as the index as it is.
		if (r.fServer >= 400) {
			locLevel = 5;
		} else if (r.fServer >= 100) {
			locLevel = 4;
		}
		// A RID of 0 shows only an unknown level. Otherwise the level comes from nExp, and the
		// location label is chosen by index from the FR_LOCATION text split on '/'.
		txtWhere.UpdateText(r.RID == 0 ? "Level ??" : ("Level " + player.GetLevel(r.nExp) + "\n" + csText.get(csText.Type.FR_LOCATION).Split('/')[locLevel]));

		// Lines with an empty or null FID keep the prefab's picture. When a picture arrives, the
		// callback stops the noise scrolling and resets its offset before showing the texture.
		if ( r.FID != null && r.FID.Length > 0 )
			csGame.theGame.LoadPicture(r.FID, (fid, tex) => { noise.SetVelocity(0f, 0f); noise.SetPos(0f, 0f); photo.renderer.material.mainTexture = tex; });
    }

	protected override void OnClick() {
		if ( handler )
			handler.OnClick(0, info);
	}

	public override void Update() {
		base.Update();
		// Compares object references with the dialog's selected Friend, so only the line that
		// holds that exact Friend is highlighted.
		react.on = ((csFriendsDialog)handler).selected == info;
	}
}

public class Friend {
	public string name;
	public string FID;
	public int RID, nExp, fLOC, fServer;

	public Friend( string name, string FID, int RID, int nExp, int fLOC, int fServer ) {
		this.name = name;
		this.FID = FID;
		this.RID = RID;
		this.nExp = nExp;
		this.fLOC = fLOC;
		this.fServer = fServer;
	}
}

//////////////////////////////////////////
public class csFriendsDialog : csDialog {
    public csScrollView viewFriend;
    public Object pfLine;

	public Friend selected;
	
    protected static string strDialogPrefab = "UI/pfMCDialog_MyFriends";
    public static csDialog Create( MonoBehaviour root ) {
        GameObject dlgObject = Instantiate(Resources.Load(strDialogPrefab)) as GameObject;
        csDialog dlg = dlgObject.GetComponent<csDialog>();
        dlg.root = root;
        return dlg;
    }

	List<Friend> friends = new List<Friend>();
	public override void Start() {
		base.Start();
		csGame.theGame.RequestKakaoInfo(OnParseAsp);
		csGame.theGame.ShowWait(true);
		// Turning the component off stops Update and makes OnClick refuse clicks until OnParseAsp
		// turns it back on.
		enabled = false;
	}

	bool bDirty = true;
	public void Update() {
		if ( bDirty ) {
			RedrawFriends(viewFriend);
			bDirty = false;
		}
	}
	
	void OnParseAsp( csTextFile asp ) {
		enabled = false;
		
		friends.Clear();
        // Scene 11 starts the list, and each following scene becomes one Friend. If scene 11 is
        // missing, the list stays empty but the dialog is still re-enabled and redrawn.
        if ( asp.readScene(11) ) {
			while( asp.readNextScene() )
				friends.Add( Read(asp) );
		}
		
		csGame.theGame.ShowWait(false);
		enabled = true;
		bDirty = true;
	}
	
	Friend Read( csTextFile asp ) {
		// Arguments are evaluated left to right: two text lines (name, then FID), then integer
		// args 0 to 3 as RID, nExp, fLOC and fServer.
		return new Friend( asp.readNextLine(), asp.readNextLine(), asp.getIntArg(0), asp.getIntArg(1), asp.getIntArg(2), asp.getIntArg(3) );
	}
	
	void RedrawFriends( csScrollView view ) {
		Vector3 basePos = Vector3.zero;

        view.enabled = false;
        view.gameObject.SetActive(false);
		foreach( Friend info in friends ) {
			Transform line = CreateLine( pfLine, info );

			line.parent = view.document;

			Vector3 bounds = csGraphics.GetBounds( line ).size;
			// The first line sets the start to half its width and half its height, in
			// document-local units. Then every line, including the first, steps y down by one full
			// height. For example, a height of 2 gives y = 1 - 2 = -1, then -3, then -5.
			if( basePos.x == 0 ) {
				basePos.y = bounds.y * view.document.worldToLocalMatrix.m11 * 0.5f;
				basePos.x = bounds.x * view.document.worldToLocalMatrix.m00 * 0.5f;
			}
			basePos.y -= bounds.y * view.document.worldToLocalMatrix.m11;
			
			line.localPosition = basePos;
		}
        view.gameObject.SetActive(true);
        view.enabled = true;
        view.SetDirty();
    }
	
	public Transform CreateLine( Object pf, Friend info ) {
		GameObject newLine   = Instantiate(pf) as GameObject;
		// Multiplies the prefab's scale by the dialog's world x scale before the line is put under
		// the scroll document.
		newLine.transform.localScale *= transform.lossyScale.x;
		csFriendLine line = newLine.GetComponent<csFriendLine>();
		line.handler = this;
		line.UpdateInfo( info );
		return newLine.transform;
	}

	public override bool OnClick( int idButton, object param ) {
		if ( !enabled )
			return false;

		switch ( idButton ) {
		default:
			selected = (Friend)param;
			break;
		case -1:
			// An invitation goes out only for a selected friend with fLOC of 1 or less and fServer
			// below 100. Otherwise it returns false and the dialog stays open.
			if( selected != null && selected.fLOC <= 1 && selected.fServer < 100 ) {
                csWaitingRoom.theWaitRoom.SendInvitation(selected.RID);
                Close(idButton);
            }
			else
				return false;
			break;
		case 999:
			Close(idButton);
			break;
		}
		return true;
	}
}
