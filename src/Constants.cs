public static class Constants {
	// player.flagBooster bit that halves the respawn delay.
	public const int BOOSTER_TEAM_BRIDGE = (int)player.Booster.ReviveFaster;
}
