/*
 * Keeps two static lists of shop entries, the catalogue for sale and the items the player holds,
 * and answers queries over both. AddInfo inserts one catalogue entry and re-sorts the whole list
 * on every call, while AddBoughtItem merges a bought item into the held list by id. Item ids carry
 * their group in the hundreds: dividing by 100 and multiplying back gives the Group value, and
 * inside the skin group id % 5 selects the unit type. NewSellings(true) empties both lists so the
 * catalogue can be rebuilt; lookups scan the lists linearly by id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShopItem
{
	public int id;
	public int nManaStone;
	public int nGold;
	public int nUsed;
	public int nParam;
	public int nRequiredLevel;
	public bool bConsumable;
	public csLocaleString lsTitle;
	public csLocaleString lsInfo;

	/// <summary>
	/// nToken is stored as nManaStone and nCount as nParam, and nUsed starts at zero.
	/// </summary>
	public ShopItem(int id, int nGold, int nToken, int nCount, bool bConsumable, csLocaleString lsTitle, csLocaleString lsInfo, int nRequiredLevel = 0)
	{
		this.id = id;
		this.nManaStone = nToken;
		this.nGold = nGold;
		this.nParam = nCount;
		this.bConsumable = bConsumable;
		this.nRequiredLevel = nRequiredLevel;
		this.nUsed = 0;
		this.lsTitle = lsTitle;
		this.lsInfo = lsInfo;
	}

	/// <summary>
	/// Prices, required level and both locale strings keep their defaults of zero and null here.
	/// </summary>
	public ShopItem(int id, int nCount, int nUsed, bool bConsumable)
	{
		this.id = id;
		this.nParam = nCount;
		this.nUsed = nUsed;
		this.bConsumable = bConsumable;
	}

	/// <summary>
	/// Integer division drops the last two digits: id 7203 gives 72, then 7200, which is
	/// SkinTexture; hundreds with no matching member still cast to an unnamed Group value.
	/// </summary>
	public csItemHelper.Group group { get { return (csItemHelper.Group) (id / 100 * 100); } }
}

public class csItemHelper
{
	public enum Group
	{
		Unit = 0,
		InAppItem = 1000,
		Gold = 7000,
		XtraSkill = 7100,
		SkinTexture = 7200,
		Etc = 8000,
	}

	public static List<ShopItem> sellings = new List<ShopItem>();

	public static List<ShopItem>	havings = new List<ShopItem>();

	/// <summary>
	/// Returns true when the catalogue must be filled, either because it was forced, which also
	/// empties the held list, or because the catalogue is empty.
	/// </summary>
	public static bool NewSellings(bool bForce = false)
	{
		if (bForce) {
			Clear();
			sellings.Clear();
			return true;
		}
		return sellings.Count == 0;
	}

	public static void AddInfo(ShopItem info)
	{
		if (info.group == Group.SkinTexture && Resources.Load("imgSkins/" + info.id) == null)
		{
			// 텍스처 에셋 미보유한 경우 제외
			return;
		}
		sellings.Add(info);
		// Order is by hundreds group, then for skins by id % 5 (unit type), then by a price score,
		// and last by id.
		sellings.Sort((x, y) =>
		{
			if (x.id / 100 != y.id / 100)
				return x.id / 100 - y.id / 100;

			if (x.id/100 == ((int) Group.SkinTexture / 100) && x.id % 5 != y.id % 5)
				return x.id % 5 - y.id % 5;

			// The gold part lies in [0, 100), so each mana stone outweighs any gold price: gold 99
			// scores 100 - 100/100 = 99, gold 0 scores 0, and one mana stone adds 100.
			float p = 100f - 100f / (Math.Abs(x.nGold)+1) + x.nManaStone * 100;
			float q = 100f - 100f / (Mathf.Abs(y.nGold)+1) + y.nManaStone * 100;
			if (p != q) return p > q ? 1 : -1;

			return x.id - y.id;
		});
	}

	public static void Clear()
	{
		havings.Clear();
	}

	/// <summary>
	/// A held id keeps its existing object and takes the new nParam and nUsed; the return value is
	/// whichever object is now in the list, so callers should use it rather than the argument.
	/// </summary>
	public static ShopItem AddBoughtItem(ShopItem item)
	{
		ShopItem info = havings.Find(obj => obj.id == item.id);
		if (info == null) havings.Add(item);
		else {
			info.nParam = item.nParam;
			info.nUsed = item.nUsed;
		}
		return info == null ? item : info;
	}

	public static ShopItem GetInfo(int id)
	{
		return sellings.Find(obj => obj.id == id);
	}

	public static string GetSpec(csUnitBase.Type unitType)
	{
		// Unit types are matched directly against item ids.
		ShopItem info = havings.Find(obj => obj.id == (int) unitType);
		return info != null ? info.lsInfo.ToString() : null;
	}

	/// <summary>
	/// Below MARKET 200 every unit shares the player's level; otherwise the level comes from the
	/// unit's nUsed, and an unheld unit gets 1.
	/// </summary>
	public static float GetLevel(csUnitBase.Type unitType)
	{
		if (csGameHelper.MARKET < 200)
			return csGame.my.Level();

		ShopItem info = havings.Find(obj => obj.id == (int) unitType);
		return info != null ? player.CalcLevel(info.nUsed) : 1;
	}

	public static int GetSkillPoint(csUnitBase.Type unitType)
	{
		if (csGame.nRevision >= 7)
			return 0;

		// 레벨하나 오를때 마다 1, 5레벨 오를때 1 더 준다 (1렙포인트 보정)
		int nLevel = (int) GetLevel(unitType);
		// One point per level gained plus one per five levels, e.g. level 10 gives 9 + 2 = 11.
		int nPoint = nLevel - 1 + nLevel/5;

		if (csGameHelper.MARKET == 200)
			return nPoint;

		// Level 25 gives 24 + 5 = 29 by either formula; above it only every fifth level adds a
		// point, so level 30 gives 29 + 1 = 30 instead of 35.
		if (nLevel > 25)
		{
			nPoint = 29 + (nLevel-25)/5;
		}
		return nPoint;
	}

	public static string GetSkinSpec(csUnitBase.Type type, int nIndex)
	{
		// Each skin index spans five ids with the unit type as offset: index 1 for type 2 gives
		// 7200 + 5 + 2 = 7207, which id % 5 decodes back to type 2 only when the type value is
		// below 5.
		int id = (int) Group.SkinTexture + nIndex * 5 + (int) type;
		ShopItem info = GetInfo(id);
		return info == null ? null : info.lsInfo.ToString();
	}

	/// <summary>
	/// Returns null both when the id is not held and when a held consumable has no positive count.
	/// </summary>
	public static ShopItem GetItem(int id)
	{
		ShopItem info = havings.Find(obj => obj.id == id);
		if (IsValid(info)) return info;
		return null;
	}

	public static int GetStock(int id)
	{
		ShopItem info = havings.Find(obj => obj.id == id);
		return info == null ? 0 : info.nParam;
	}

	/// <summary>
	/// The group is reduced to its hundreds, so every id in that block matches; bCheckCount drops
	/// only entries whose nParam is exactly zero.
	/// </summary>
	public static List<ShopItem> GetGroupFromHaving(Group id, bool bCheckCount = false)
	{
		int idGroup = (int) id / 100;
		List<ShopItem> _result = new List<ShopItem>();
		foreach (ShopItem obj in havings) {
			if (obj.id / 100 == idGroup) {
				if (bCheckCount && obj.nParam == 0)
					continue;
				_result.Add(obj);
			}
		}
		return _result;
	}

	public static List<ShopItem> GetSkinFromHaving(csUnitBase.Type type)
	{
		int idGroup = (int) Group.SkinTexture / 100;
		List<ShopItem> _result = new List<ShopItem>();
		foreach (ShopItem obj in havings) {
			if (obj.id / 100 == idGroup && obj.id % 5 == (int) type) {
				_result.Add(obj);
			}
		}
		return _result;
	}

	public static bool IsValid(int id)
	{
		ShopItem item = havings.Find(obj => obj.id == id);
		return IsValid(item);
	}

	public static bool IsValid(ShopItem item)
	{
		if (item == null) return false;
		// Non-consumables count as valid whenever held; consumables need a positive nParam.
		return item.bConsumable ? item.nParam > 0 : true;
	}

	public static bool CanUseAnyTime(ShopItem info)
	{
		// Every id of 8004 or more returns false before the group test, so only 8000 to 8003 and
		// XtraSkill ids qualify.
		if (info.id >= (int) Group.Etc + 4)
			return false; // 부스터는 예외

		switch (info.group)
		{
		case Group.XtraSkill:
		case Group.Etc:
			return true;
		default:
			return false;
		}
	}

	public static bool CanSell(ShopItem info)
	{
		// An entry is listed for sale exactly when its title is not empty.
		return !info.lsTitle.IsEmpty();
	}

	public static double GetCurrentTime()
	{
		System.DateTime now = System.DateTime.Now;
		long span = now.Ticks - new DateTime(1970, 1, 1).Ticks;

		// Whole seconds since 1970 in local time; the long division truncates before the value is
		// converted to double.
		return span / TimeSpan.TicksPerSecond;
	}

	public static void SetNewAvatar(int nAvatar)
	{
		// The top byte of nAvatar names the held item and the low 24 bits become its nParam, e.g.
		// 0x03000010 sets item 3 to 16; an id that is not held changes nothing.
		int idMech = ((nAvatar >> 24) & 0xff);
		ShopItem info = havings.Find(obj => obj.id == idMech);
		if (info != null) {
			info.nParam = nAvatar & 0xffffff;
		}
	}
}
