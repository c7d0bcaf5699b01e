// Stand-in for the game's server: one player's account, kept in memory.
using System;
using System.Collections.Generic;

namespace LocalServer;

public class Account
{
	public const int MAX_STAR = 5, SECS_PER_STAR = 300;

	public int RID;
	public string UUID, Name, FID = "", LOC = "us", ImageURL = "", Friend = "";
	public int Gold, MS, Exp, Win, Lose, RP = 1000, Avatar;
	public int Server, Location;				// last SV / LOC_Update sent
	public int RewardedLevel = 1;
	public int Star, UsedStar;
	public DateTime NextStar = DateTime.UtcNow.AddSeconds(SECS_PER_STAR);
	public int Games, SumRun, SumDeal, SumHeal, SumKill;	// from the rank updates after each match
	public uint SRDHK;
	public int LastRank;						// the rank the previous rank query gave
	public List<OwnedItem> Items = new List<OwnedItem>();
	public int Researched = 0x030C30C3;		// bit mech * 6 + order: the skills researched, the first two of each mech from the start

	public OwnedItem Item(int id)
	{
		return Items.Find(delegate(OwnedItem it) { return it.Id == id; });
	}

	/// <summary>The spec of the mech the avatar names (its owned item's info), or "".</summary>
	public string Spec
	{
		get {
			OwnedItem mech = Item(Avatar >> 24);
			return mech == null ? "" : mech.Info;
		}
	}

	public int Level { get { return (int)(Math.Log((Exp + 1300.0) / 1000.0) / Math.Log(1.3)); } }

	/// <summary>One star every SECS_PER_STAR seconds, up to MAX_STAR; the seconds to the next one.</summary>
	public int SecsNextStar()
	{
		DateTime now = DateTime.UtcNow;
		while (now >= NextStar) {
			if (Star < MAX_STAR) Star++;
			NextStar = NextStar.AddSeconds(SECS_PER_STAR);
		}
		return (int)(NextStar - now).TotalSeconds;
	}
}
