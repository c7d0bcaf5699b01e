
/*
 * Shows ranking lists in a tabbed dialog: a world top list, a friends list and a national list
 * that share one view, and a list of nations. Two detail panels show the player's own entry and
 * the selected entry. ChangeMode stores the static mode, lights the tab, toggles views through
 * PrepareUI and calls RequestRankingData. That method either reuses lines already built for the
 * view, or sends a request and disables the dialog. The parse callbacks fill rankings or Nations,
 * re-enable the dialog and set bDirty, so Update builds the lines for the current mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


//////////////////////////////////////////
public class csRankLine : csSimpleButton {
    public Transform nation;
    public csMsText txtName;
    public csMsText txtRank;
	public Ranker info;

    public void UpdateInfo(Ranker r)
    {
        info = r;
        if (r == null)
            return;

		txtName.UpdateText( r.name == string.Empty ? "…" : r.name );

		string rank = r.nRank.ToString();
		// The last rank is added in brackets only when it is from 1 to 99. Rank 12 with last rank
		// 40 gives "12(40)"; with last rank 150 it gives "12".
		if (r.nLastRank > 0 && r.nLastRank < 100) rank += "(" + r.nLastRank + ")";
		txtRank.UpdateText(rank);
		
		csRankDetail.SetNationFlag(nation, r.nation);
	}
	protected override void OnClick() {
		if ( handler )
			handler.OnClick(0, info);
	}
	public override void Update() {
		base.Update();
		// Compares with the Ranker held by the dialog's selected detail panel, so the highlight
		// follows whatever that panel shows.
		react.on = ((csRankingDialog)handler).selected.info == info;
	}
}

public class Ranker {
	public string nation;
	public string name;
	public int nRank, nLastRank, nRP;
	public int nExp, nW, nL;
	public uint SRDHK;
	public string FID;

	/// <summary>
	/// Below level 5, worked out from nExp, the grade is always "R". From level 5 on, player.Grade
	/// decides it from SRDHK.
	/// </summary>
	public string Grade() {
		return player.GetLevel(nExp) < 5 ? "R" : player.Grade(SRDHK);
	}
}

public class NationRank {
    public string strName;
    public int nRank;
    public int nMember;
    public int nTop100;
}

//////////////////////////////////////////
public class csNationLine : csMobileHelper {
    public Transform imgNation;
    public csMsText txtName;
    public csMsText txtRank;
    public csMsText txtTop100;
    public csMsText txtMember;

    public csRankingDialog handler;

    public void UpdateInfo(NationRank r) {
        if (r == null)
            return;

        txtName.UpdateText(r.strName == string.Empty ? "…" : r.strName);

        string rank = r.nRank.ToString();
        txtRank.UpdateText(rank);

        txtName.UpdateText(csRankDetail.Convert2ISOToLong(r.strName));
        // When no flag material loads, the flag transform is reset to unit scale.
        if (!csRankDetail.SetNationFlag(imgNation, r.strName)) {
            imgNation.localScale = Vector3.one;
        }

        txtTop100.UpdateText(r.nTop100.ToString());
        txtMember.UpdateText(r.nMember.ToString());
    }
}

//////////////////////////////////////////
public class csRankDetail : csMobileHelper {
    public Transform nation;
    public Transform photo;
    public csMsText txtName;
    public csMsText txtNation;
    public csMsText txtRank;
    public csMsText txtRecord;
    public TextMesh txtGrade;
    public GameObject[] MOH;

	public Ranker info;
	public csMaterialShift noise;
	public Texture texNoise;

	/// <summary>
	/// Puts the panel back to empty: blank texts, grade "R", no flag, and the noise texture on the
	/// photo with the noise scrolling. Every MOH object is hidden.
	/// </summary>
	public void Clear() {
		txtName.UpdateText(string.Empty);
		txtRank.UpdateText(string.Empty);
		txtNation.UpdateText(string.Empty);
		txtRecord.UpdateText(string.Empty);
    	txtGrade.text = "R";
        nation.renderer.material.mainTexture = null;
		photo.renderer.material.mainTexture = texNoise;
		noise.SetVelocity(17f, 38f);
		foreach( GameObject moh in MOH )
			moh.SetActive(false);
	}
    public void UpdateInfo(Ranker r) {
        if (r == null)
            return;

		info = r;
		txtName.UpdateText(r.name);
		txtRank.UpdateText(string.Format(csText.get(csText.Type.RANK_RP_FORMAT), r.nRank, r.nRP));
		txtNation.UpdateText(Convert2ISOToLong(r.nation));

		string result = "Lv." + (int)player.CalcLevel(r.nExp) + " ("+ string.Format(csText.get(csText.Type.RANK_WL_FORMAT), r.nW+r.nL, r.nW, r.nL) + ")";
		txtRecord.UpdateText(result);
        txtGrade.text = r.Grade();

		SetNationFlag(nation, r.nation);
		// Noise is shown until the picture arrives. The callback swaps in the texture only if it
		// is not null and info still has the same FID, so a late reply for an earlier selection is
		// ignored.
		photo.renderer.material.mainTexture = texNoise;
		noise.SetVelocity(17f, 38f);
		if (r.FID != null && r.FID.Length > 0)
			csGame.theGame.LoadPicture(r.FID, (fid, texture) => {
				if (texture != null && info.FID == fid) {
					noise.SetVelocity(0f, 0f);
					noise.SetPos(0f, 0f);
					photo.renderer.material.mainTexture = texture;
				}
			});
		// Five 6-bit fields of SRDHK, taken from bit 24 down to bit 0, each toggle one MOH object.
		// The first field shows its object at 7 or less, the other four at 2 or less.
		uint SRDHK = r.SRDHK;
		MOH[0].SetActive(((SRDHK >> 24) & 0x3F) <= 7);
		MOH[1].SetActive(((SRDHK >> 18) & 0x3F) <= 2);
		MOH[2].SetActive(((SRDHK >> 12) & 0x3F) <= 2);
		MOH[3].SetActive(((SRDHK >>  6) & 0x3F) <= 2);
		MOH[4].SetActive(((SRDHK >>  0) & 0x3F) <= 2);
    }
	/// <summary>
	/// Only two-character codes are looked up, lowercased, as a resource under imgNations. When it
	/// loads, it is assigned as the material and the method returns true; otherwise it returns
	/// false. Exceptions from Resources.Load are swallowed.
	/// </summary>
	public static bool SetNationFlag(Transform t, string strLoc) {
        if (strLoc != null && strLoc.Length == 2) {
            UnityEngine.Object res = null;
            try {
                res = Resources.Load("imgNations/" + strLoc.ToLower());
            } catch {}

			if ( res != null )
			{
				t.renderer.material = (Material)res;
                return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Null or unknown region names make the RegionInfo constructor throw. That is logged as a
    /// warning, and the method returns an empty string.
    /// </summary>
    public static string Convert2ISOToLong( string name ) {
        System.Globalization.RegionInfo rif = null;
        try {
            rif = new System.Globalization.RegionInfo( name );
        } catch ( System.Exception e ) {
            Debug.LogWarning( "Convert2ISOToLong:" + name + ":" + e.ToString() );
        }
        return rif != null ? rif.ThreeLetterWindowsRegionName : string.Empty;
    }
}

//////////////////////////////////////////
public class csRankingDialog : csDialog {
    public enum DisplayType {
        World = 0,
        Friends = 1,
        NationList = 2,
        Nation = 3,
    }

    /// <summary>
    /// Static, so the last tab chosen is kept for the next dialog. Start forces Friends for
    /// ForKakao users.
    /// </summary>
    public static DisplayType mode = DisplayType.World;

    public csScrollView viewWorld;
	public csScrollView viewFriend;
	public csScrollView viewNation;

    public csRankDetail my;
    public csRankDetail selected;
    public UnityEngine.Object pfLine;
	public UnityEngine.Object pfNation;

	public csMsText msSeason;
	public Transform back3Split;
	public Transform back2Split;
	public Transform btnLeaderBoard;
	public Transform[] tTabs;

	public static csDialog Create( MonoBehaviour root ) {
		GameObject dlgObject = Instantiate(Resources.Load(strDialogPrefab)) as GameObject;
 
		csDialog dlg = dlgObject.GetComponent<csDialog>();
		dlg.root = root;
		return dlg;
	}

	public override void Start() {
		base.Start();
		csGameHelper.ShowBanner( true );

		// Band swaps the friends tab image and hides the leaderboard button. ForKakao forces
		// Friends mode, shows tab 1, hides tabs 2 and 3 and the leaderboard button. Every other
		// type hides tab 1 and shows tab 3 with the player's flag.
		switch ( csGame.mySNStype ) {
		case csGame.SNS.Band:
			tTabs[1].renderer.material.mainTexture = (Texture)Resources.Load( "imgSNS/Band" );
			btnLeaderBoard.gameObject.SetActive(false);
			break;
		case csGame.SNS.ForKakao:
			mode = DisplayType.Friends;
			tTabs[1].gameObject.SetActive(true);
			tTabs[3].gameObject.SetActive(false);
			tTabs[2].gameObject.SetActive(false);
			tTabs[1].renderer.material.mainTexture = (Texture)Resources.Load( "imgSNS/Kakao" );
			btnLeaderBoard.gameObject.SetActive(false);
			break;
		default:
			tTabs[1].gameObject.SetActive(false);
			tTabs[3].gameObject.SetActive(true);
			csRankDetail.SetNationFlag(tTabs[3], csGame.my.LOC);
			break;
		}
		
		PrepareUI();

		// Shows the current year and quarter; May, for example, gives (5-1)/3+1 = 2.
		msSeason.UpdateText(string.Format("{0:D}' {1:D}/4", DateTime.Now.Year, (DateTime.Now.Month-1)/3+1));
		
		ChangeMode(mode);
	}
	public override void OnDestroy() {
		base.OnDestroy();
		csGameHelper.ShowBanner( false );
	}
	
	void ChangeMode( DisplayType newMode ) {
		mode = newMode;

		foreach( Transform tab in tTabs )
			tab.GetComponent<csSimpleTriggerGlow>().bTrigger = false;
		// The mode value is also the tab index: World 0, Friends 1, NationList 2, Nation 3.
		tTabs[(int)mode].GetComponent<csSimpleTriggerGlow>().bTrigger = true;

		PrepareUI();
		RequestRankingData();
	}
	
	void PrepareUI() {
		// NationList uses the two-column background and its own view, and hides both detail
		// panels. Friends and Nation share viewFriend.
		back3Split.gameObject.SetActive(mode != DisplayType.NationList);
		back2Split.gameObject.SetActive(mode == DisplayType.NationList);

		my.gameObject.SetActive(mode != DisplayType.NationList);
		selected.gameObject.SetActive(mode != DisplayType.NationList);
		viewWorld.gameObject.SetActive(mode == DisplayType.World);
		viewFriend.gameObject.SetActive(mode == DisplayType.Friends || mode == DisplayType.Nation);
		viewNation.gameObject.SetActive(mode == DisplayType.NationList);
	}

    protected static string strDialogPrefab = "Ranking/pfMCDialog_Ranking";
	Ranker myWorldRank, myGroupRank;
    List<Ranker> rankings = new List<Ranker>();
	List<NationRank> Nations = new List<NationRank>();
	void RequestRankingData() {
		switch(mode) {
		case DisplayType.World:
			// If the view already holds lines, both panels are refilled from the cached own rank
			// and the first line. Then it returns with no request, no wait screen and the dialog
			// still enabled.
			tTabs[0].GetComponent<csSimpleTriggerGlow>().bTrigger = true;
			if ( viewWorld.document.childCount > 0 ) {	// 모드 재설정
				my.UpdateInfo( myWorldRank );
				selected.UpdateInfo( viewWorld.document.GetChild(0).GetComponent<csRankLine>().info );
				return;
			}
			csGame.theGame.RequestRanking(0, 100, OnParseAsp);
			break;
		case DisplayType.Friends:
		case DisplayType.Nation:
			tTabs[1].GetComponent<csSimpleTriggerGlow>().bTrigger = true;
			// Friends and Nation both use viewFriend and myGroupRank, so lines built in either
			// mode make the other skip its request too.
			if ( viewFriend.document.childCount > 0 ) {	// 모드 재설정
				my.UpdateInfo( myGroupRank );
				selected.UpdateInfo( viewFriend.document.GetChild(0).GetComponent<csRankLine>().info );
				return;
			}
			if ( mode == DisplayType.Friends ) {
				// Friends data is requested only for Band and ForKakao; other types send nothing
				// here.
				switch ( csGame.mySNStype ) {
				case csGame.SNS.Band:
					csGame.theGame.RequestBFRanking( OnParseAsp );
					break;
				case csGame.SNS.ForKakao:
					csGame.theGame.RequestKakaoRanking( OnParseAsp );
					break;
				}
			}
			else
				csGame.theGame.RequestNationRanking( OnParseAsp );
			break;
		case DisplayType.NationList:
			tTabs[2].GetComponent<csSimpleTriggerGlow>().bTrigger = true;
			if ( viewNation.document.childCount > 0 )	// 모드 재설정
				return;
			csGame.theGame.RequestNSRanking( OnParseNationAsp );
			break;
		}
        // Every path that did not return above shows the wait screen and keeps the dialog off
        // until a parse callback turns it back on.
        csGame.theGame.ShowWait(true);
        enabled = false;
    }
	
	bool bDirty = true;
	public void Update() {
		// Lines are built once per parse callback, and the mode at redraw time picks the view they
		// go into.
		if ( bDirty ) {
			switch ( mode ) {
			case DisplayType.NationList:
				RedrawNations(viewNation);
				break;
			case DisplayType.Friends:
			case DisplayType.Nation:
				RedrawRankings( viewFriend );
				break;
			case DisplayType.World:
				RedrawRankings(viewWorld);
				break;
			}
			bDirty = false;
		}
	}
	
	void OnParseAsp( csTextFile asp ) {
		enabled = false;
		
		rankings.Clear();
		// Scene 11 carries the player's own entry, and each following scene is one list entry. The
		// own entry is cached as world or group, so RequestRankingData can restore it without
		// asking again.
		if ( asp.readScene(11) ) {
			Ranker myRank = MyRank(asp);
			if ( mode == DisplayType.World )
				myWorldRank = myRank;
			else
				myGroupRank = myRank;

			while( asp.readNextScene() )
				rankings.Add( Read(asp) );
			my.UpdateInfo( myRank );
		}
		// The first entry becomes the selected detail; with an empty list the selected panel keeps
		// its old content.
		if (rankings.Count > 0)
			selected.UpdateInfo(rankings[0]);

		csGame.theGame.ShowWait(false);
		enabled = true;
		bDirty = true;
	}

	Ranker MyRank( csTextFile asp ) {
		Ranker info = new Ranker();
		info.nRank = asp.getIntArg(0);
		info.nLastRank = asp.getIntArg(1);
		// Only the two rank numbers and SRDHK come from the reply; everything else is copied from
		// csGame.my. World results are also written back into csGame.my.
		info.SRDHK = (uint)asp.getIntArg(2);

		if (mode == DisplayType.World) {
			csGame.my.nRank = info.nRank;
			csGame.my.nLastRank = info.nLastRank;
			csGame.my.SRDHK = info.SRDHK;
		}

		info.nExp = csGame.my.Exp;
		info.FID = csGame.my.FID;

		info.name = csGame.my.Name;
		info.nL = csGame.my.Lose;
		info.nW = csGame.my.Win;

		info.nRP = csGame.my.RP;

		info.nation = csGame.my.LOC;
		
		return info;
	}

	Ranker Read( csTextFile asp ) {
		Ranker info = new Ranker();
		info.nRank = asp.getIntArg(0);
		info.nRP = asp.getIntArg(1);
		info.nExp = asp.getIntArg(2);
		info.nW = asp.getIntArg(3);
		info.nL = asp.getIntArg(4);
		info.nLastRank = asp.getIntArg(5);
		// Arg 7 is shifted into the top bits and arg 6 is added below it; arg7 = 2 and arg6 = 5
		// give 33554432 + 5 = 33554437.
		info.SRDHK = (uint)((asp.getIntArg(7) << 24) + asp.getIntArg(6));

		// After the integer args, three text lines follow in order: name, FID, nation code.
		info.name = asp.readNextLine();
		info.FID = asp.readNextLine();
		info.nation = asp.readNextLine();
		return info;
	}

	void RedrawRankings( csScrollView view ) {
		Vector3 basePos = Vector3.zero;

		view.enabled = false;
        view.gameObject.SetActive(false);
		foreach( Ranker info in rankings ) {
			Transform line = CreateLine( pfLine, info );

			line.parent = view.document;

			Vector3 bounds = csGraphics.GetBounds( line ).size;
			// Same layout as the friends list: the first line sets a half-size start, then each
			// line steps down by its own height in document-local units.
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
	
	public Transform CreateLine( UnityEngine.Object pf, Ranker info ) {
		GameObject newLine   = Instantiate(pf) as GameObject;
		newLine.transform.localScale *= transform.lossyScale.x;
		csRankLine line = newLine.GetComponent<csRankLine>();
		line.handler = this;
		line.UpdateInfo( info );
		return newLine.transform;
	}
	
	void OnParseNationAsp( csTextFile asp ) {
		// Nations is cleared only when scene 11 is present; otherwise the previous entries stay in
		// the list.
		if ( asp.readScene(11) ) {
			Nations.Clear();
			while( asp.readNextScene() )
				Nations.Add( ReadNation(asp) );
		}
		csGame.theGame.ShowWait(false);
		enabled = true;
		bDirty = true;
	}

	NationRank ReadNation( csTextFile asp ) {
		NationRank info = new NationRank();
		info.nRank = asp.getIntArg(0);
		info.nTop100 = asp.getIntArg(1);
		info.nMember = asp.getIntArg(2);

		info.strName = asp.readNextLine();
		return info;
	}

	/// <summary>
	/// Here x stays at 0 and there is no half-height start, so the first line sits one full height
	/// down: a height of 2 gives y = -2, -4, -6. The view is not turned off while the lines are
	/// built.
	/// </summary>
	void RedrawNations( csScrollView view ) {
		Vector3 basePos = Vector3.zero;
		
		foreach( NationRank info in Nations ) {
			Transform line = CreateNation( pfNation, info );
			
			line.parent = view.document;
			
			Vector3 bounds = csGraphics.GetBounds( line ).size;
			basePos.y -= bounds.y * view.document.worldToLocalMatrix.m11;
			
			line.localPosition = basePos;
		}
		view.SetDirty();
	}
	
	public Transform CreateNation( UnityEngine.Object pf, NationRank info ) {
		GameObject newLine   = Instantiate(pf) as GameObject;
		newLine.transform.localScale *= transform.lossyScale.x;
		csNationLine line = newLine.GetComponent<csNationLine>();
		line.handler = this;
		line.UpdateInfo( info );
		return newLine.transform;
	}

	public override bool OnClick( int idButton, object param ) {
		if ( !enabled )
			return false;
		
		switch( idButton ) {
		default:
			// Ids -2 to -5 map to modes through -id-2: -2 World, -3 Friends, -4 NationList, -5
			// Nation.
			if ( idButton >= -5 && idButton <= -2 )
				ChangeMode((DisplayType)((-idButton)-2));
			break;
		case 0:
			// Id 0 comes from csRankLine clicks and carries the clicked Ranker.
			selected.UpdateInfo((Ranker)param);
			break;
		case -10:
            // The leaderboard is shown only for GooglePlus; for any other type this button does
            // nothing but still returns true.
            if( csGame.mySNStype == csGame.SNS.GooglePlus ) {
                csGameHelper.ShowLeaderBoard( "LEADERBOARD_ID_PLACEHOLDER" );
            }
            break;
		case 999:
			base.OnClick(idButton, param);
			break;
		}
		return true;
	}
}

/// <summary>
/// Shows one shop item inside a shop dialog and forwards its buttons to that dialog.
/// </summary>
public class csInAppCharge : csMobileHelper {
    public csInAppShopDialog handler;
    public csMsText txtTitle;
    public csMsText txtInfo;

    public Transform icon;

    public ShopItem info;

    public virtual void SetInfo( ShopItem info, Texture img )
    {
        this.info = info;
        txtTitle.UpdateText(info.lsTitle.ToString());
        // Skins get their info text passed through the skin formatter.
        if( info.group == csItemHelper.Group.SkinTexture )
            txtInfo.strText = csSkinDialog.MakeReadableString(info.lsInfo.ToString());
        else
            txtInfo.strText = info.lsInfo.ToString();
        txtInfo.UpdateText( csMsText.AutoLineFeed(txtInfo.strText, 10) );

        icon.renderer.material.mainTexture = img;
        // Width follows the texture's aspect ratio and height is kept, so a 200x100 texture at
        // height 1 gives width 2.
        if( img != null ) {
            Vector3 v = icon.localScale;
            v.x = v.y * ((float)img.width/img.height);
            icon.localScale = v;
        }

        Redraw();
    }
    /// <summary>
    /// Empty hook called at the end of SetInfo, so subclasses can refresh their own parts.
    /// </summary>
    public virtual void Redraw() {
    }

	public override bool OnClick( int idButton, object param ) {
        // Base handling runs first for every id. Id 0 buys the item, id 1 applies it by id, and
        // any other id returns true.
        base.OnClick(idButton, param);
		switch( idButton ) {
		case 0:
			return handler.OnPurchaseClick(info);
        case 1:
            return handler.OnApplyClick(info.id);
		default:
			return true;
		}
	}
}
