/*
 * Shop entry widget that shows price, level, stock and purchase or apply buttons for one ShopItem,
 * varying by group. Items usable at any time get split buttons, purchase halved and shifted one
 * way with apply shown beside it. The ads entry polls every frame for a reward video and plays it
 * once one is ready after a click; a static flag shared by all widgets lets ad preparation start
 * only once.
 */
using UnityEngine;

public class csItemPick : csInAppCharge
{
	public Transform gold;
	public Transform mana;
	public csMsText txtPrice;
	public csMsText txtCount;
	public csMsText txtBuy;
	public csMsText txtApply;
	public csMsText txtLevel;
	public GameObject goPurchase;
	public GameObject goApply;

	bool bPlayWhenReady;

	static bool bAdsPrepare = false;

	override public void SetInfo(ShopItem info, UnityEngine.Texture img)
	{
		base.SetInfo(info, img);
		// Both buttons take half the original width and move half that width apart in opposite
		// directions; their labels are widened twice to undo the halved parent scale.
		if (csItemHelper.CanUseAnyTime(info)) {
			Vector3 purchase = goPurchase.transform.localScale;
			Vector3 apply = txtApply.transform.localScale;
			purchase.x *= 0.5f;
			apply.x *= 2f;
			goPurchase.transform.localScale = purchase;
			goPurchase.transform.Translate(purchase.x / 2f, 0f, 0f);
			goPurchase.GetComponentInChildren<csMsText>().transform.localScale = apply;
			goApply.SetActive(true);
			goApply.transform.localScale = purchase;
			goApply.transform.Translate(-purchase.x / 2f, 0f, 0f);
			txtApply.transform.localScale = apply;
		}
	}

	public void Update()
	{
		switch (info.id) {
		case 7099: // ads
			// The label reads watch before any preparation has started or while a video is
			// available.
			txtBuy.UpdateText(csText.get(csGameHelper.IsRewardVideoAvailable() || !bAdsPrepare ? csText.Type.ADS_WATCH : csText.Type.ADS_PREPARING));

			if (bPlayWhenReady && csGameHelper.IsRewardVideoAvailable()) {
				csGameHelper.ShowRewardVideo();
				bPlayWhenReady = false;
			}
			break;
		}
	}

	public override bool OnClick(int idButton, object param)
	{
		if (idButton == 0) {
			switch (info.id) {
			case 7099: // ads
				bPlayWhenReady = true;
				if (!bAdsPrepare) {
					txtBuy.UpdateText(csText.get(csText.Type.ADS_PREPARING));
					csGameHelper.makeupVideoAds();
					bAdsPrepare = true;
				}
				// Returns whether a video is already available; the playing itself is left to
				// Update through bPlayWhenReady.
				return csGameHelper.IsRewardVideoAvailable();
			}
		}
		return base.OnClick(idButton, param);
	}

	public override void Redraw()
	{
		gold.gameObject.SetActive(false);
		mana.gameObject.SetActive(false);
		// If both prices are set, both icons show and the gold amount is the text left in
		// txtPrice.
		if( info.nManaStone > 0 )
		{
			mana.gameObject.SetActive(true);
			txtPrice.UpdateText( string.Format("{0:#,#0}", info.nManaStone) );
		}
		if( info.nGold > 0 )
		{
			gold.gameObject.SetActive(true);
			txtPrice.UpdateText( string.Format("{0:#,#0}", info.nGold) );
		}
		txtLevel.UpdateText(info.nRequiredLevel > 0 ? "Lv."+info.nRequiredLevel : string.Empty);
		txtBuy.UpdateText(csText.get(csText.Type.INAPP_PURCHASE));

		switch (info.id) {
		case 7099: // ads
			txtBuy.UpdateText(csText.get(csText.Type.ADS_PREPARING));
			break;
		}

		switch( info.group )
		{
		case csItemHelper.Group.Gold:
			break;
		case csItemHelper.Group.XtraSkill:
			txtCount.gameObject.SetActive(true);
			txtCount.UpdateText(csItemHelper.GetStock(info.id).ToString());
			bool bInstalled = (int) csGarage.theGarage.unitFocused.typeAux[2] == info.id - (int)csItemHelper.Group.XtraSkill;
			// The action text is split on '/': part 0 when the skill is not installed, 1 when it
			// is, and 2 for Etc items.
			txtApply.UpdateText(csText.get(csText.Type.GARAGE_ITEM_ACTION).Split('/')[bInstalled ? 1 : 0]);
			txtInfo.UpdateText(bInstalled ? csText.get(csText.Type.GARAGE_INSTALLED) : string.Empty);
			break;
		case csItemHelper.Group.SkinTexture:
			// A held skin hides purchase and price and offers only apply.
			if (csItemHelper.IsValid(info.id)) {
				goPurchase.SetActive(false);
				gold.gameObject.SetActive(false);
				mana.gameObject.SetActive(false);
				txtPrice.gameObject.SetActive(false);
				goApply.SetActive(true);
				txtApply.UpdateText(csText.get(csText.Type.FR_APPLY_CHANGE));
			}
			break;
		case csItemHelper.Group.Etc:
			txtCount.gameObject.SetActive(true);
			txtCount.UpdateText(csItemHelper.GetStock(info.id).ToString());
			txtApply.UpdateText(csText.get(csText.Type.GARAGE_ITEM_ACTION).Split('/')[2]);
			break;
		}
	}
}
