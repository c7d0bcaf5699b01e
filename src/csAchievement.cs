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
	// The checks below are the host's: with no achievement host on this platform they report nothing.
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
	}

	public static void CheckSRDHK(uint SRDHK)
	{
	}

	public static void CheckSpecs()
	{
	}

	public static void CheckResult(csArena arena)
	{
	}
}
