/*
 * Draws one TFMember as a row with its name. Types 200 to 202 show a status label taken from the
 * '/'-separated RR_TYPE text and hide the go button; every other type shows the go button instead.
 * Button 1 forwards the member to handler with id 1, and a row click sends id 0. Setting bDirty
 * makes the next Update redraw the row.
 */
using UnityEngine;
using System;

public class csTechWorkLine : csSimpleButton {
	public Transform photo;
	public Transform btnGo;
	public csMsText txtName, txtWhere;

	public TFMember info = null;

	public csMaterialShift noise;
	
	[HideInInspector]
	public bool bDirty = false;

	//======================================
	// Implement
	//======================================
	public void UpdateInfo(TFMember r)
	{
		info = r;
		if( r == null ) return;

		txtName.UpdateText( (r.name == string.Empty) ? "…" : r.name );

		string strWhere = string.Empty;
		switch(r.nType) {
		case 200:
		case 201:
		case 202:
			strWhere = csText.get(csText.Type.RR_TYPE).Split('/')[r.nType - 200];
			txtWhere.gameObject.SetActive(true);
			btnGo.gameObject.SetActive(false);
			break;
		default:
			txtWhere.gameObject.SetActive(false);
			btnGo.gameObject.SetActive(true);
			break;
		}
		txtWhere.UpdateText( strWhere );

		if( r.FID != null && r.FID.Length > 0 )
			csGame.theGame.LoadPicture( r.FID,
				delegate(string fid, Texture tex) {
					// The material shift is stopped and reset before the loaded photo replaces it.
					noise.SetVelocity(0f, 0f);
					noise.SetPos(0f, 0f);
					photo.renderer.material.mainTexture = tex;
				}
			);
	}

	public override void Update() {
		if( bDirty ) {
			UpdateInfo(info);
			bDirty = false;
		}
		base.Update();
	}

	//====================================
	// Outer 
	//====================================
	public override bool OnClick(int idButton, object param)
	{
		if( idButton == 1 ) // GoFighting
			return handler.OnClick(1, info); // Locate Here
		return base.OnClick(idButton, param);
	}
	protected override void OnClick() {
		if( handler != null )
			handler.OnClick(0 /*csTechWorks, ClickLine*/, info);
	}
}
