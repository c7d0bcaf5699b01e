using System;
using System.Text;
using UnityEngine;

/// <summary>
/// A mech's upgrade levels. The spec string holds one character per Spec entry, '0' + level
/// (a waiting-room guest gets 26 '0's and a skin digit); the SkinType character holds the skin
/// index, so the skin item of mech m is 7200 + 5 * index + m. That skin item's info string adds
/// bonus levels in pairs of characters: stat 'A' + n, level 99 - ch (see csSkinDialog).
/// </summary>
public class UnitSpec
{
	public enum Spec
	{
		AP, HP, GunPowerHeight, GunPowerWidth, GunCoolTime, EnginePower,
		Cooldown_0, Cooldown_1, Cooldown_2, Cooldown_3, Cooldown_4, Cooldown_5,
		Power_0, Power_1, Power_2, Power_3, Power_4, Power_5,
		ExpAccel,
		SkinType = 26,
		// csUnitBase's names for the first skill's entries.
		Skll_1_Cool = Cooldown_0,
		Skll_1_Power = Power_0
	}

	/// <summary>Each level adds this much to a stat's multiplier: level 4 gives 1.2.</summary>
	const float fLevelStep = 0.05f;
	/// <summary>Gold for raising an entry to level n is n times this.</summary>
	const int nLevelPrice = 1000;

	csUnitBase.Type unitType;
	int[] nOrgLevel = new int[(int)Spec.SkinType + 1];
	int[] nBonusLevel = new int[(int)Spec.SkinType + 1];

	public UnitSpec()
	{
	}

	public UnitSpec(UnitSpec src)
	{
		unitType = src.unitType;
		nOrgLevel = (int[])src.nOrgLevel.Clone();
		nBonusLevel = (int[])src.nBonusLevel.Clone();
	}

	/// <summary>
	/// Reads the entries from..to of strSpec (a missing character is level 0), then the bonus
	/// levels of the skin it names.
	/// </summary>
	public void Parse(csUnitBase.Type type, string strSpec, Spec from, Spec to)
	{
		unitType = type;
		for (int i = (int)from; i <= (int)to; i++)
		{
			nOrgLevel[i] = (strSpec != null && i < strSpec.Length) ? strSpec[i] - '0' : 0;
		}
		LoadSkinBonus(null);
	}

	/// <summary>
	/// Sets the skin from a skin item id. strSkinSpec gives its bonus string; null looks it up in
	/// the shop list.
	/// </summary>
	public void SetSkinType(int idItem, string strSkinSpec)
	{
		nOrgLevel[(int)Spec.SkinType] = (idItem - (int)csItemHelper.Group.SkinTexture) / 5;
		LoadSkinBonus(strSkinSpec);
	}

	void LoadSkinBonus(string strSkinSpec)
	{
		Array.Clear(nBonusLevel, 0, nBonusLevel.Length);
		if (strSkinSpec == null)
		{
			ShopItem item = csItemHelper.GetInfo(GetSkinItemID() + (int)unitType);
			if (item == null || item.lsInfo == null) return;
			strSkinSpec = item.lsInfo.ToString();
		}
		for (int i = 0; i + 1 < strSkinSpec.Length; i += 2)
		{
			int idSpec = Mathf.Clamp(strSkinSpec[i] - 'A', 0, 18);
			nBonusLevel[idSpec] += Mathf.Clamp(99 - strSkinSpec[i + 1], -5, 5);
		}
	}

	/// <summary>The skin item id without the mech: 7200 + 5 * skin index.</summary>
	public int GetSkinItemID()
	{
		return (int)csItemHelper.Group.SkinTexture + nOrgLevel[(int)Spec.SkinType] * 5;
	}

	public int GetOrgLevel(Spec type)
	{
		return nOrgLevel[(int)type];
	}

	public int GetSkinBonusLevel(Spec type)
	{
		return nBonusLevel[(int)type];
	}

	/// <summary>The multiplier of a stat from its own and its skin's levels.</summary>
	public float GetTotal(Spec type)
	{
		return 1f + fLevelStep * (nOrgLevel[(int)type] + nBonusLevel[(int)type]);
	}

	public void Update(Spec type, int nDelta)
	{
		nOrgLevel[(int)type] += nDelta;
	}

	/// <summary>Tech points spent: one per level of the six stats and the skill entries.</summary>
	public int UpgradedCount
	{
		get { return UsedSkillPoint(true) + UsedSkillPoint(false); }
	}

	/// <summary>Tech points spent on the six base stats (true) or on the skill entries (false).</summary>
	public int UsedSkillPoint(bool bBaseStats)
	{
		int nFrom = bBaseStats ? (int)Spec.AP : (int)Spec.Cooldown_0;
		int nTo = bBaseStats ? (int)Spec.EnginePower : (int)Spec.Power_5;
		int nSum = 0;
		for (int i = nFrom; i <= nTo; i++) nSum += nOrgLevel[i];
		return nSum;
	}

	public int GetNextUpgradePrice(Spec type)
	{
		return (nOrgLevel[(int)type] + 1) * nLevelPrice;
	}

	/// <summary>Gold paid for every level bought so far.</summary>
	public int GetTotalPrice()
	{
		int nPrice = 0;
		for (int i = (int)Spec.AP; i <= (int)Spec.Power_5; i++)
		{
			nPrice += nOrgLevel[i] * (nOrgLevel[i] + 1) / 2 * nLevelPrice;
		}
		return nPrice;
	}

	/// <summary>The suffix of the mech's name: "+n" for n tech points spent, else nothing.</summary>
	public string NameTag()
	{
		int n = UpgradedCount;
		return n > 0 ? "+" + n : string.Empty;
	}

	/// <summary>The spec string, one character per entry up to SkinType.</summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder(nOrgLevel.Length);
		for (int i = 0; i < nOrgLevel.Length; i++) sb.Append((char)('0' + nOrgLevel[i]));
		return sb.ToString();
	}
}
