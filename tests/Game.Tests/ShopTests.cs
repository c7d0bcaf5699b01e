using System;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 14 to 16 (item shop, cash shop, bonus dialogs) from the Garage's buttons, behind the check
// against the server stand-in, and the rules they rest on: csItemHelper's catalogue and stock,
// refused purchases, boosters, reset items and a bought skin.
[Collection("Game")]
public class ShopTests
{
	// Taps the object's collider, then steps frames until the reply has cleared the wait overlay.
	static void Tap(GameObject go)
	{
		Assert.True(EnginePlayer.Tap(go));
		EnginePlayer.Run(0.2f);
		Assert.True(Behind.Until(delegate() { return !csGame.theGame.IsWaiting(); }));
		EnginePlayer.Run(0.2f);
	}

	static csItemPick Row(int id)
	{
		foreach (csItemPick p in csItemShopDialog.theInstance.GetComponentsInChildren<csItemPick>(true))
			if (p.info.id == id) return p;
		return null;
	}

	// The newest message box's button of that id.
	static GameObject PopupButton(int id)
	{
		foreach (csSimpleButton b in csDialog.Popup[csDialog.Popup.Count - 1].GetComponentsInChildren<csSimpleButton>())
			if (b.id == id) return b.gameObject;
		return null;
	}

	[Fact]
	public void ItemShopBuysAnExtraSkillWithGoldAndInstallsIt()
	{
		using (Behind b = new Behind(delegate(Account a) { a.Gold = 2000; })) {
			Tap(GameObject.Find("WeaponShop"));			// button 10: the shop on its XtraSkill tab
			csItemPick rush = Row(7101);
			Assert.True(rush.gameObject.activeSelf);
			Assert.False(Row(7000).gameObject.activeSelf);

			Tap(rush.goPurchase);
			Assert.Equal(1200, csGame.my.Gold);			// 2000, less 500 for the starter mech and 300
			Assert.Equal(1200, b.Account.Gold);
			Assert.Equal(5, b.Account.Item(7101).Count);
			Assert.Equal("5", rush.txtCount.strText);

			Tap(rush.goApply);
			Assert.Equal(csUnitBase.Skill.Rush, csGarage.theGarage.unitFocused.typeAux[2]);
			Assert.Equal((int)csUnitBase.Skill.Rush, (b.Account.Avatar >> 16) & 0xff);
			Assert.Equal(csText.get(csText.Type.GARAGE_INSTALLED), rush.txtInfo.strText);

			Tap(rush.goApply);							// installed: removes it
			Assert.Equal(csUnitBase.Skill.None, csGarage.theGarage.unitFocused.typeAux[2]);
			Assert.Equal(0, (b.Account.Avatar >> 16) & 0xff);

			Transform rows = rush.transform.parent;		// a drag on the rows that leaves the window ends where the finger lifts
			Vector2 off = Camera.main.WorldToScreenPoint(rows.parent.position + new Vector3(0, -5, 0));
			EnginePlayer.TouchBegin(Camera.main.WorldToScreenPoint(rows.parent.position));
			EnginePlayer.TouchMove(off);
			EnginePlayer.Run(0.5f);
			EnginePlayer.TouchEnd(off);
			Assert.True(Behind.Until(delegate() { return !rows.GetComponent<csSimpleXYDragger>().isDragging(); }));
		}
	}

	[Fact]
	public void CatalogueSellsTitledItemsAndStockDecidesWhatIsUsable()
	{
		csItemHelper.NewSellings(true);
		csItemHelper.AddInfo(new ShopItem(8001, 0, 30, 0, true, csLocaleString.Make(""), csLocaleString.Make("")));
		csItemHelper.AddInfo(new ShopItem(7299, 100, 0, 0, false, csLocaleString.Make("en|No art"), csLocaleString.Make("")));
		csItemHelper.AddInfo(new ShopItem(8005, 200, 0, 0, true, csLocaleString.Make("en|Gold x2"), csLocaleString.Make("")));
		Assert.Equal(new int[] { 8005, 8001 }, csItemHelper.sellings.ConvertAll(delegate(ShopItem x) { return x.id; }).ToArray());
		Assert.True(csItemHelper.CanSell(csItemHelper.GetInfo(8005)));
		Assert.False(csItemHelper.CanSell(csItemHelper.GetInfo(8001)));		// no title: not listed

		csItemHelper.AddBoughtItem(new ShopItem(8005, 0, 0, true));
		Assert.Equal(0, csItemHelper.GetStock(8005));
		Assert.False(csItemHelper.IsValid(8005));							// a consumable needs stock
		csItemHelper.AddBoughtItem(new ShopItem(8005, 2, 0, true));
		Assert.Equal(2, csItemHelper.GetStock(8005));
		Assert.True(csItemHelper.IsValid(8005));
		Assert.Single(csItemHelper.havings);
		csItemHelper.AddBoughtItem(new ShopItem(7205, 0, 0, false));
		Assert.True(csItemHelper.IsValid(7205));							// owned once, for good
		Assert.Equal(0, csItemHelper.GetStock(7300));

		Assert.True(csItemHelper.CanUseAnyTime(csItemHelper.GetInfo(8001)));
		Assert.False(csItemHelper.CanUseAnyTime(csItemHelper.GetInfo(8005)));	// boosters are not
		Assert.Null(csItemHelper.GetSkinSpec(csUnitBase.Type.MZ, 3));		// a skin not on sale has no spec
		Assert.InRange(csItemHelper.GetCurrentTime() - (DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds, -2, 1);
		csItemHelper.NewSellings(true);
	}

	[Fact]
	public void ShortBalanceIsRefusedWithItsNotEnoughDialog()
	{
		using (Behind b = new Behind(delegate(Account a) { a.Gold = 700; })) {
			Tap(GameObject.Find("WeaponShop"));
			Tap(Row(7101).goPurchase);					// 300 gold, 200 left after the starter mech
			Assert.Equal(200, csGame.my.Gold);
			Assert.Equal(200, b.Account.Gold);
			Assert.Equal(0, csItemHelper.GetStock(7101));
			Assert.Null(b.Account.Item(7101));
			Assert.True(csItemShopDialog.theInstance.enabled);
			Assert.Equal(csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY), csDialog.Popup[csDialog.Popup.Count - 1].msMsg.strText);

			Tap(PopupButton(1));						// "Purchase": the Gold tab of the open shop
			Assert.True(Row(7000).gameObject.activeSelf);
			Tap(Row(7000).goPurchase);					// 10 MS, none
			Assert.Equal(0, b.Account.MS);
			Assert.Equal(200, b.Account.Gold);
			Assert.Equal(csText.get(csText.Type.GARAGE_NOT_ENOUGH_ELRORO), csDialog.Popup[csDialog.Popup.Count - 1].msMsg.strText);

			Tap(PopupButton(1));						// "Purchase": the cash shop, in front of the item shop
			csInAppShopDialog cash = (csInAppShopDialog)System.Array.Find(UnityEngine.Object.FindObjectsOfType(typeof(csInAppShopDialog)), delegate(UnityEngine.Object d) { return ((csInAppShopDialog)d).bCashShop; });
			Tap(cash.transform.Find("Close").gameObject);
			Assert.False(cash);
			Tap(csItemShopDialog.theInstance.transform.Find("Close").gameObject);
			Assert.False(csItemShopDialog.theInstance);
		}
	}

	[Fact]
	public void AdItemOnlyPreparesWithNoAdHost()
	{
		using (Behind b = new Behind()) {
			Tap(GameObject.Find("Shop"));				// button 5: the Gold tab, the ad item first
			csItemPick ad = Row(7099);
			Assert.Equal(csText.get(csText.Type.ADS_WATCH), ad.txtBuy.strText);
			Tap(ad.goPurchase);
			Assert.Equal(csText.get(csText.Type.ADS_PREPARING), ad.txtBuy.strText);
			Assert.Equal(500, b.Account.Gold);			// no reward: the video never plays
			Assert.Equal(500, csGame.my.Gold);
		}
	}

	[Fact]
	public void BoosterTogglesOnlyWithStock()
	{
		using (Behind b = new Behind(delegate(Account a) { a.Gold = 1000; })) {
			csGame.my.flagBooster = 0;
			Tap(GameObject.Find("Shop"));
			Tap(csItemShopDialog.theInstance.transform.Find("TabEtc").gameObject);
			csItemPick exp = Row(8004);
			Assert.False(exp.OnClick(1, null));			// the row's apply: none in stock
			Assert.Equal(0, csGame.my.flagBooster);

			Tap(exp.goPurchase);
			Assert.Equal(1, csItemHelper.GetStock(8004));
			Assert.True(exp.OnClick(1, null));
			Assert.Equal(1, csGame.my.flagBooster);
			Assert.True(exp.OnClick(1, null));
			Assert.Equal(0, csGame.my.flagBooster);
			Assert.Equal(1, b.Account.Item(8004).Count);	// used up in a match, not here
		}
	}

	[Fact]
	public void ResetItemAsksThenGivesBackTheStatPoints()
	{
		using (Behind b = new Behind(delegate(Account a) {
			a.MS = 30;
			a.Items.Add(new OwnedItem(0, 1025, 0, "210000000000000000000000000"));
			a.Avatar = 1025;
		})) {
			Assert.Equal(3, csGarage.theGarage.unitFocused.spec.UsedSkillPoint(true));
			Tap(GameObject.Find("Shop"));
			Tap(csItemShopDialog.theInstance.transform.Find("TabEtc").gameObject);
			csItemPick reset = Row(8000);
			Tap(reset.goPurchase);
			Assert.Equal(0, b.Account.MS);
			Assert.Equal("1", reset.txtCount.strText);

			Tap(reset.goApply);							// a confirmation first
			Assert.Equal(csText.get(csText.Type.GARAGE_WARN), csDialog.Popup[csDialog.Popup.Count - 1].msTitle.strText);
			Assert.Equal(3, csGarage.theGarage.unitFocused.spec.UsedSkillPoint(true));
			Tap(PopupButton(0));						// OK
			Assert.Equal("000000000000000000000000000", b.Account.Item(0).Info);
			Assert.Equal(0, csGarage.theGarage.unitFocused.spec.UsedSkillPoint(true));
			Assert.Equal("0", reset.txtCount.strText);
		}
	}

	[Fact]
	public void BoughtSkinIsAppliedWhenTheMechHasItsLevel()
	{
		using (Behind b = new Behind(delegate(Account a) { a.Gold = 3000; a.Exp = 5000; })) {	// level 7
			Tap(GameObject.Find("ArmorShop"));			// button 11: the SkinTexture tab, the focused mech's skins
			csItemPick desert = Row(7205);
			Assert.True(desert.gameObject.activeSelf);
			Assert.False(Row(7206).gameObject.activeSelf);

			Tap(desert.goPurchase);						// level 5 and 2000 gold, then the spec saved
			Assert.True(Behind.Until(delegate() { return !csItemShopDialog.theInstance; }));	// closed once saved
			Assert.Equal(500, b.Account.Gold);
			Assert.Equal('1', b.Account.Item(0).Info[(int)UnitSpec.Spec.SkinType]);
			Assert.Equal(7205, csGarage.theGarage.unitFocused.spec.GetSkinItemID());
		}
	}

	[Fact]
	public void CashShopListsPacksWithBonusAndLeavesAPurchaseUnpaid()
	{
		using (Behind b = new Behind()) {
			Tap(GameObject.Find("InApp"));				// button 4
			csInAppShopDialog shop = ((csInAppShopDialog)UnityEngine.Object.FindObjectOfType(typeof(csInAppShopDialog)));
			csInAppCharge[] packs = shop.GetComponentsInChildren<csInAppCharge>();
			Assert.Equal(7, packs.Length);
			Assert.Equal("100" + csText.get(csText.Type.INAPP_ELRORO), packs[0].txtTitle.strText);
			Assert.Equal("BONUS 0%", packs[0].txtInfo.strText);
			Assert.Equal("BONUS 20%", packs[6].txtInfo.strText);	// 12,000 for 110,000 against 100 for 1,100

			Tap(packs[6].transform.Find("Purchase").gameObject);	// to the billing host, which is absent here
			Assert.False(shop);
			Assert.True(Behind.Until(delegate() { return b.Server.Sessions[0].RoomId == -888; }));	// EnterRoom(-888) first
			Assert.Equal(0, b.Account.MS);
			Assert.Equal(0, csGame.my.Purchased);
		}
		using (new Behind(null, "udid-behind", new GameServer { Revision = 3 })) {	// the booster revisions show the local price
			csLocale.setLocale(csLocale.language.en);
			Tap(GameObject.Find("InApp"));
			csInAppCharge[] packs = ((csInAppShopDialog)UnityEngine.Object.FindObjectOfType(typeof(csInAppShopDialog))).GetComponentsInChildren<csInAppCharge>();
			Assert.Equal(string.Format(csText.get(csText.Type.SHOP_BOOSTER_BONUS), 5) + "\n0.99$", packs[0].txtInfo.strText);
		}
	}

	[Fact]
	public void BonusButtonShowsTheLinkBonusAndTheStarTimer()
	{
		using (Behind b = new Behind(null, "udid-behind", new GameServer { Revision = 1 })) {	// the star bonus once its wait is over
			lock (b.Server.Sync) b.Server.NewAccount("udid-friend").Friend = b.Account.UUID;
			Tap(GameObject.Find("Bonus"));				// button 8
			csLinkBonusDialog link = (csLinkBonusDialog)UnityEngine.Object.FindObjectOfType(typeof(csLinkBonusDialog));
			string info = string.Format(csText.get(csText.Type.LINK_INFO), 1, "+100 Gold", "+100 Gold");
			Assert.True(Behind.Until(delegate() { return link.msMsg.strText == info; }));	// once the count is back
			Assert.False(link.txtPost.transform.parent.gameObject.activeSelf);	// no SNS: no feed
			Tap(link.txtPaste.transform.parent.gameObject);	// the link goes to the host, which is absent here
			Assert.False(link);
			Assert.Equal(500, b.Account.Gold);			// 1000 less the starter mech: no bonus paid

			Assert.False(csBonusDialog.IsCompleted());	// the wait of the login reply counts down
			EnginePlayer.Run(301f, 1f);
			Assert.True(csBonusDialog.IsCompleted());
			Tap(GameObject.Find("Bonus"));
			csBonusDialog star = (csBonusDialog)UnityEngine.Object.FindObjectOfType(typeof(csBonusDialog));
			Assert.Equal("00:00:00", star.txtTime.strText);
			Assert.Equal(csText.get(csText.Type.FB_FEED_INFO), star.msMsg.strText);
		}
	}
}
