using System;
using UnityEngine;

/// <summary>
/// The game's achievements, kept by the store's achievement host through csGameHelper's Google
/// Play calls. That host exists only on Android; elsewhere nothing is unlocked or checked.
/// </summary>
public class csAchievement {
	public enum Type {
		ACH_THANK_YOU,
		ACH_GOOD_LUCK,
		ACH_PATIENCE,
	}

	// The host's achievement ids are not in the code; the type's name is what is handed over.
	public static void Open(Type type)
	{
		csGameHelper.UnlockAchievement(type.ToString());
	}

	public static void Increment(Type type, int nIncrementBy)
	{
		csGameHelper.IncrementAchievement(type.ToString(), nIncrementBy);
	}

	public static void CheckLevel(int nLevel)
	{
		NeedsHost("CheckLevel");
	}

	public static void CheckSRDHK(uint SRDHK)
	{
		NeedsHost("CheckSRDHK");
	}

	public static void CheckSpecs()
	{
		NeedsHost("CheckSpecs");
	}

	public static void CheckResult(csArena arena)
	{
		NeedsHost("CheckResult");
	}

	/// <summary>
	/// Off Android there is no host, so a check has nothing to report. On Android the rules of
	/// the check are needed, and they are not in the code.
	/// </summary>
	static void NeedsHost(string strCheck)
	{
		if( Application.platform == RuntimePlatform.Android )
			throw new NotImplementedException("issue 5: csAchievement." + strCheck + ": which achievements it unlocks is not in the code");
	}
}
