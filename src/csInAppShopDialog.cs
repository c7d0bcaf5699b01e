/*
 * Shop dialog that lays out entries side by side in a scroll view, either real-money bundles built
 * from rows of csGame.InAppParam or the gold and token catalogue from csItemHelper.sellings.
 * Purchases and apply actions go to csGame requests with callbacks; while one is pending the
 * dialog disables itself and shows a wait indicator, and the callback re-enables it and redraws
 * the listed items. Applying covers skins, extra skills and consumable Etc items, each checked
 * first against the garage's focused unit. The banner is shown only for the catalogue shop and
 * hidden again when it is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class csInAppShopDialog : csDialog
{
	public bool bCashShop = false;

	public csScrollView view;

	public bool bDirty = true;

	public UnityEngine.Object pfInApp;

	public UnityEngine.Object pfItem;

	public AudioClip sndPurchased;

	protected static string strDialogPrefab = "UI/pfMCDialog_InAppShop";

	public static csDialog Create(MonoBehaviour root)
	{
		GameObject goDialog = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(strDialogPrefab));
		csDialog dlg = goDialog.GetComponent<csDialog>();
		dlg.root = root;
		return dlg;
	}

	/// <summary>
	/// Filled only by AddGoldItems, so in-app bundles are never redrawn by the callbacks.
	/// </summary>
	protected List<csItemPick> items = new List<csItemPick>();

	public override void Start()
	{
		base.Start();
		if (this.bCashShop)
		{
			AddStoneItems();
		}
		else
		{
			csGameHelper.ShowBanner(true);
			this.AddGoldItems();
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if( !this.bCashShop )
		{
			csGameHelper.ShowBanner(false);
		}
	}

	/// <summary>
	/// Each entry is placed to the right of the previous one by that entry's scaled bound width;
	/// entries CanSell rejects are skipped.
	/// </summary>
	private void AddGoldItems()
	{
		Vector3 posItem = Vector3.zero;
		foreach (ShopItem shopItem in csItemHelper.sellings)
		{
			if( csItemHelper.CanSell(shopItem) )
			{
				Transform t = this.CreateItem(this.pfItem, shopItem, GetImage(shopItem.id));
				t.parent = this.view.document;
				t.localPosition = posItem;
				posItem.x += csGraphics.GetBounds(t).size.x * t.localScale.x;
				this.items.Add(t.GetComponent<csItemPick>());
			}
		}
		this.view.SetDirty();
	}

	private UnityEngine.Texture GetImage(int id)
	{
		switch (id)
		{
			case 7099: // ads
				return (UnityEngine.Texture)Resources.Load("Shop/Icon/7099");
		}

		// Gold shares one icon, XtraSkill indexes the skill textures by id minus 7100, and skins
		// below 7205 use the player icon for (offset % 5) + 3 while later skins load a thumbnail
		// named by id.
		var group = (csItemHelper.Group) (id / 100 * 100);
		switch (group)
		{
		case csItemHelper.Group.Gold:
			return (UnityEngine.Texture)Resources.Load("Shop/Icon/70");
		case csItemHelper.Group.XtraSkill:
			return (Texture)csControl.texSkills[id - (int)csItemHelper.Group.XtraSkill];
		case csItemHelper.Group.SkinTexture:
			if (id < 7205)
				return csPlayerInfo.GetIcon((id - (int)csItemHelper.Group.SkinTexture) % 5 + 3);
			return (UnityEngine.Texture)Resources.Load("Shop/SkinThumb/" + id);
		case csItemHelper.Group.InAppItem:
			return (UnityEngine.Texture)Resources.Load("Shop/Icon/10");
		case csItemHelper.Group.Etc:
			var ret = (UnityEngine.Texture)Resources.Load("Shop/Icon/" + id);
			// Etc falls back to the icon of the id rounded down to a multiple of four (8006 gives
			// 8004), then to the focused unit's player icon.
			if (ret == null) ret = (UnityEngine.Texture)Resources.Load("Shop/Icon/" + id/4*4);
			if (ret == null) return csPlayerInfo.GetIcon((int)csGarage.theGarage.unitFocused.unitTag + 3);
			return ret;
		}

		return null;
	}

	private void AddStoneItems()
	{
		int[] nBoosterBonus = new int[] { 5, 15, 25, 75, 225, 375, 1000 };
		Vector3 posItem = Vector3.zero;
		for (int i = 0; i < csGame.InAppParam.GetLength(0); i++)
		{
			float nPrice = csLocale.GetLocaleMoney(csGame.InAppParam[i, 0]);
			csLocaleString lsTitle = csLocaleString.Make("|" + string.Format("{0:#,#}", csGame.InAppParam[i, 1]) + csText.get(csText.Type.INAPP_ELRORO));
			csLocaleString lsInfo;
			// Percent extra per unit of price compared with row 0, in integer arithmetic: row 0 of
			// price 1 for 10 and a row of price 5 for 60 give 6000 / 50 - 100 = 20.
			int nBonus = 100 * csGame.InAppParam[i, 1] * csGame.InAppParam[0, 0] / (csGame.InAppParam[i, 0] * csGame.InAppParam[0, 1]) - 100;
			string strBonus = string.Empty;

			if (csGame.nRevision >= 2 && csGame.nRevision <= 4) {
				// nBoosterBonus has seven entries, so InAppParam must not have more rows than that
				// while this revision branch applies.
				strBonus = string.Format(csText.get(csText.Type.SHOP_BOOSTER_BONUS), nBoosterBonus[i]);
				// A MARKET ending in 01 leaves out the price line.
				if (csGameHelper.MARKET % 100 == 1) {
					lsInfo = csLocaleString.Make("|" + strBonus);
				} else {
					lsInfo = csLocaleString.Make("|" + strBonus + "\n" + string.Format(csText.get(csText.Type.INAPP_CASHFORMAT_BONUS).Split('\n')[0], nPrice));
				}
			}
			else {
				lsInfo = csLocaleString.Make("|BONUS " + nBonus + "%" + strBonus);
			}

			// A bundle's id is 1000 plus its row, which OnPurchaseClick subtracts again to name
			// the row.
			var info = new ShopItem((int)csItemHelper.Group.InAppItem + i, 0, 0, 1, true, lsTitle, lsInfo);
			Transform t = this.CreateItem(this.pfInApp, info, this.GetImage(info.id));
			t.parent = this.view.document;
			t.localPosition = posItem;
			posItem.x += csGraphics.GetBounds(t).size.x * t.localScale.x;
		}
		this.view.SetDirty();
	}

	public Transform CreateItem(UnityEngine.Object pf, ShopItem info, UnityEngine.Texture img)
	{
		GameObject goItem = (GameObject)UnityEngine.Object.Instantiate(pf);
		csInAppCharge item = goItem.GetComponent<csInAppCharge>();
		item.handler = this;
		item.SetInfo(info, img);
		return goItem.transform;
	}

	private void ResultCallBack(int idItem)
	{
		// A negative id skips the sound, yet the dialog is still re-enabled and redrawn; a bought
		// skin is applied at once.
		if(idItem >= 0) csSimpleSpotSound.Create(Vector3.zero, sndPurchased, 500f);

		csGame.theGame.ShowWait(false);
		base.enabled = true;

		foreach (csInAppCharge item in items)
			item.Redraw();

		switch((csItemHelper.Group)(idItem / 100 * 100)) {
		case csItemHelper.Group.SkinTexture:
			OnApplyClick(idItem);
			csAchievement.CheckSpecs();
			break;
		}
	}

	/// <summary>
	/// Bundles go straight to MakeMoney; other items need a held focused unit for skins, send a
	/// token request when nManaStone is positive and a gold request otherwise, and return true
	/// before the result arrives.
	/// </summary>
	public bool OnPurchaseClick(ShopItem info)
	{
		switch (info.group) {
		case csItemHelper.Group.InAppItem:
			csGame.theGame.MakeMoney(info.id - (int)csItemHelper.Group.InAppItem);
			OnClick(999, null);
			break;
		default:
			if (info.group == csItemHelper.Group.SkinTexture && !csItemHelper.IsValid((int) csGarage.theGarage.unitFocused.unitTag))
				return false;

			csGame.theGame.ShowWait(true);
			base.enabled = false;

			if (info.nManaStone > 0)
				csGame.theGame.RequestItemPurchaseWithToken(info.id, new csGame.OnPurchseResult(this.ResultCallBack));
			else
				csGame.theGame.RequestItemPurchaseWithGold(info.id, new csGame.OnPurchseResult(this.ResultCallBack));
			break;
		}

		return true;
	}

	public bool OnApplyClick(int idItem)
	{
		switch (idItem)
		{
			case 7099: // ads
				if (csGameHelper.IsRewardVideoAvailable()) {
					csGameHelper.ShowRewardVideo();
					return true;
				}
				return false;
		}

		switch ((csItemHelper.Group) (idItem / 100 * 100)) {
		case csItemHelper.Group.SkinTexture:
			return ApplySkin(idItem);
		case csItemHelper.Group.XtraSkill:
			return ApplyXtraSkill(idItem);
		case csItemHelper.Group.Etc:
			return ConsumeEtcItem(idItem);
		default:
			return false;
		}
	}

	bool ApplySkin(int idItem)
	{
		if (!csItemHelper.IsValid(idItem)) return false;
		csUnitBase unitFocused = csGarage.theGarage.unitFocused;
		if (!csItemHelper.IsValid((int) unitFocused.unitTag)) return false;
		// From revision 7 the required level is read from the catalogue entry, not the held one.
		if (csGame.nRevision >= 7 && csItemHelper.GetInfo(idItem).nRequiredLevel > csItemHelper.GetLevel(unitFocused.unitTag))
			return false;

		// The focused unit's spec is changed locally before the update request; the callback
		// ignores its result.
		unitFocused.spec.SetSkinType(idItem, null);
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestSpecUpdate((int) unitFocused.unitTag, unitFocused.spec.ToString(), 0,
			result => {
				csGame.theGame.ShowWait(false);
				csGarage.theGarage.OnSkinChanged();
				OnClick(999, null);
			});
		return true;
	}

	bool ApplyXtraSkill(int idItem)
	{
		csUnitBase unitFocused = csGarage.theGarage.unitFocused;
		if (!csItemHelper.IsValid((int) unitFocused.unitTag)) return false;
		// When this skill already sits in slot 2 the request removes it by sending the bare group
		// id 7100, which is allowed even if the item is no longer held.
		bool bRemove = (int) unitFocused.typeAux[2] == idItem - (int)csItemHelper.Group.XtraSkill;
		if (!bRemove && !csItemHelper.IsValid(idItem)) return false;

		// The unit tag fills the top byte and the three aux skills bytes 0 to 2: tag 1 with aux 3,
		// 5, 7 gives 0x01070503.
		int nArg = ((int) unitFocused.unitTag << 24)
			| (int) unitFocused.typeAux[0]
			| ((int) unitFocused.typeAux[1] << 8)
			| ((int) unitFocused.typeAux[2] << 16);

		base.enabled = false;
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestXtraUpdate(bRemove ? (int)csItemHelper.Group.XtraSkill : idItem, nArg, new csGame.OnPurchseResult(XtraResultCallBack));
		return true;
	}

	private void XtraResultCallBack(int idItem)
	{
		// On success slot 2 takes the returned id minus 7100; the dialog is restored either way.
		if (idItem >= 0) {
			csUnitBase unitFocused = csGarage.theGarage.unitFocused;
			unitFocused.typeAux[2] = (csUnitBase.Skill) (idItem - (int)csItemHelper.Group.XtraSkill);
		}
		UpdateGarage();
	}

	void UpdateGarage()
	{
		csGarage.theGarage.Refresh();

		csGame.theGame.ShowWait(false);
		base.enabled = true;

		foreach (csInAppCharge current in this.items)
			current.Redraw();
	}

	bool ConsumeEtcItem(int idItem)
	{
		int nMechIndex = (int) csGarage.theGarage.unitFocused.unitTag;
		if (!csItemHelper.IsValid(nMechIndex) || !csItemHelper.IsValid(idItem)) return false;

		// 8000 and 8002 need used skill points of one kind and 8001 and 8003 of the other; 8004 to
		// 8006 flip bits 1, 2 and 4 of flagBooster locally and skip both confirmation and request.
		switch (idItem) {
		case 8000:
		case 8002:
			if (csGarage.theGarage.unitFocused.spec.UsedSkillPoint(true) == 0)
				return false;
			break;
		case 8001:
		case 8003:
			if (csGarage.theGarage.unitFocused.spec.UsedSkillPoint(false) == 0)
				return false;
			break;
		case 8004:
			csGame.my.flagBooster ^= 1;
			return true;
		case 8005:
			csGame.my.flagBooster ^= 2;
			return true;
		case 8006:
			csGame.my.flagBooster ^= 4;
			return true;
		}

		// The camera is raised while the confirmation shows and set back to 1 once any button
		// closes it; only button 0 consumes the item.
		Camera.main.depth = 15f;
		csDialog.Create(this,
						new Vector3(0.0f, 0.0f, -2f),
						csText.get(csText.Type.GARAGE_WARN),
						string.Format(csText.get(csText.Type.SHOP_WARN_RESET), csItemHelper.GetInfo(idItem).lsTitle.ToString(), csGarage.theGarage.unitFocused.name),
						new string[] { csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) },
						(int _result) => {
							Camera.main.depth = 1f;
							if (_result == 0)
							{
								_consume(idItem);
							}
							return false;
						});

		return true;
	}

	void _consume(int idItem)
	{
		// The unit is read again when confirmed, so the current focus decides the target.
		int nMechIndex = (int) csGarage.theGarage.unitFocused.unitTag;
		base.enabled = false;
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestConsumeEtcItem(idItem, nMechIndex, nResult => {
			UpdateGarage();
		});
	}
}
