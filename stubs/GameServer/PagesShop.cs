// Stand-in for the game's server: the item shop pages (MC_ITEM_Update W=1, 2, 3, 5), answered as csGame.parseItem reads them.
using System;

namespace LocalServer;

public static class PagesShop
{
	/// <summary>MC_ITEM_Update.asp?W=1&amp;C=id → ASP 5: buys item C with MS.</summary>
	[Page("MC_ITEM_Update?W=1")]
	static void BuyWithMS(PageRequest p)
	{
		Buy(p, true);
	}

	/// <summary>MC_ITEM_Update.asp?W=3&amp;C=id → ASP 5: buys item C with gold (the starter mech too).</summary>
	[Page("MC_ITEM_Update?W=3")]
	static void BuyWithGold(PageRequest p)
	{
		Buy(p, false);
	}

	/// <summary>
	/// The price is taken from MS or gold and the item added: a gold pack (70xx) adds its amount
	/// to the gold, a consumable its amount to the count, anything else is owned (a mech with the
	/// default spec). Result: the item id. Not in the catalogue: -1 with no balance scene; a short
	/// balance: -1 with only that balance's scene (8 MS, 9 gold), which is the client's "not
	/// enough" dialog.
	/// </summary>
	static void Buy(PageRequest p, bool bMS)
	{
		Account a = p.Account;
		int id = p.Int("C");
		Item item = p.Server.Catalogue.Find(delegate(Item x) { return x.Id == id; });
		if (item == null) {
			p.Scene(1, 5, -1);
			return;
		}
		int nPrice = bMS ? item.MS : item.Gold;
		if ((bMS ? a.MS : a.Gold) < nPrice) {
			p.Scene(1, 5, -1);
			if (bMS) p.Scene(8, a.MS);
			else p.Scene(9, a.Gold);
			return;
		}
		if (bMS) a.MS -= nPrice;
		else a.Gold -= nPrice;

		OwnedItem owned = a.Item(id);
		if (id / 100 == 70) a.Gold += item.Amount;
		else if (item.Consumable) {
			if (owned == null) a.Items.Add(new OwnedItem(id, item.Amount, 0, ""));
			else owned.Count += item.Amount;
		} else if (owned == null) {
			a.Items.Add(new OwnedItem(id, 0, 0, id < 5 ? new string('0', 27) : ""));
		}
		PagesAccount.ItemReply(p, id, false);
	}

	/// <summary>
	/// MC_ITEM_Update.asp?W=2&amp;P=mech&amp;C=id → ASP 5: uses one reset item on mech P; 8000 / 8002
	/// give back the six stats' levels, 8001 / 8003 the skill entries' (spec characters 0-5 and
	/// 6-17 back to '0'). Result: the item id, or -1 when none is left or the mech is not owned.
	/// </summary>
	[Page("MC_ITEM_Update?W=2")]
	static void Consume(PageRequest p)
	{
		Account a = p.Account;
		int id = p.Int("C");
		OwnedItem item = a.Item(id), mech = a.Item(p.Int("P"));
		if (item == null || item.Count <= 0 || mech == null || p.Int("P") >= 5) {
			p.Scene(1, 5, -1);
			return;
		}
		item.Count--;
		bool bStats = id == 8000 || id == 8002;
		char[] spec = mech.Info.PadRight(27, '0').ToCharArray();
		for (int i = bStats ? 0 : 6; i <= (bStats ? 5 : 17); i++) spec[i] = '0';
		mech.Info = new string(spec);
		PagesAccount.ItemReply(p, id, false);
	}

	/// <summary>
	/// MC_ITEM_Update.asp?W=5&amp;C=id&amp;P=avatar → ASP 5: installs extra skill C (7100: removes it) in
	/// the third slot of the mech P names (mech &lt;&lt; 24 | slot 0 | slot 1 &lt;&lt; 8 | slot 2 &lt;&lt; 16).
	/// The mech keeps its slots (its count); the avatar follows when it is that mech. The stock is
	/// not used here (a match claims it). Result: C, or -1 when none is in stock.
	/// </summary>
	[Page("MC_ITEM_Update?W=5")]
	static void Xtra(PageRequest p)
	{
		Account a = p.Account;
		int id = p.Int("C"), nAvatar = p.Int("P");
		OwnedItem item = a.Item(id), mech = a.Item(nAvatar >> 24);
		if (mech == null || id != 7100 && (item == null || item.Count <= 0)) {
			p.Scene(1, 5, -1);
			return;
		}
		nAvatar = nAvatar & ~(0xff << 16) | (id - 7100) << 16;
		mech.Count = nAvatar & 0xffffff;
		if (a.Avatar >> 24 == nAvatar >> 24) a.Avatar = nAvatar;
		PagesAccount.ItemReply(p, id, false);
	}
}
