using System.Collections.Generic;
using LocalServer;
using UnityEngine;
using Xunit;

// Job 31, the training, entered from the Garage (button 102) behind the check and played offline in the TestDrive scene as the
// host sets it up. The test does the engine's part only: the rigidbody carrying the player's unit to each stop of "Track TD".
// The squads that score through the blue gate in the combat lesson are job 28 (BattleTests); here a squad comes every 60 s of
// the clock, so the test sends the two squads' score events as csMinionHeli sends them offline (leader 5, minions 1).
[Collection("Game")]
public class TrainingTests
{
	static csHelpDialog Card()
	{
		return (csHelpDialog)UnityEngine.Object.FindObjectOfType(typeof(csHelpDialog));
	}

	static void Tap(string button)
	{
		EnginePlayer.Tap(Card().transform.Find(button).gameObject);
		EnginePlayer.Run(0.2f);
	}

	// From the Garage into the training (with no bots stored unless kept).
	static void Enter(bool bKeepBots = false)
	{
		if (!bKeepBots) PlayerPrefs.SetInt("TD", 0);
		EnginePlayer.Tap(GameObject.Find("TestDrive"));
		Assert.True(Behind.Until(delegate() { return Application.loadedLevel == (int)csGame.Scene.TestDrive && csTDControl.theTD; }));
		EnginePlayer.Run(0.2f);
	}

	// Lessons 0..n-1: the unit is carried to each stop; its card comes when it gets there, and Next goes on.
	static List<csText.Type> Lessons(int n)
	{
		List<csText.Type> cards = new List<csText.Type>();
		Vector3[] track = csArena.theArena.LoadTrack("Track TD");
		for (int i = 0; i < n; i++) {
			Assert.Equal(i, csTDControl.theTD.nLesson);
			Assert.Null(Card());
			csArena.theArena.myUnit.transform.position = track[i];
			EnginePlayer.Run(0.5f);
			cards.Add(Card().typeHelp);
			Tap("Next");
		}
		return cards;
	}

	static float HomeArmour()
	{
		return GameObject.Find("RedHome").GetComponent<csUnitBase>().armor;
	}

	[Fact]
	public void TrainingRunsFromTheFirstLessonToTheRewardAndBackToTheGarage()
	{
		using (Behind b = new Behind()) {
			int gold = b.Account.Gold, ms = b.Account.MS;
			Enter();
			Assert.Equal(0, csTDControl.theTD.nLesson);		// below level 2 the card of lesson -1 is skipped
			Assert.Equal((int)csGame.Location.Playing, b.Account.Location);
			csText.Type[] lessons = { csText.Type.TD_WELCOME, csText.Type.TD_HOME, csText.Type.TD_TUTORIAL1, csText.Type.TD_TUTORIAL2,
				csText.Type.TD_TUTORIAL3, csText.Type.TD_MINION };
			Assert.Equal(lessons, Lessons(6));

			// The death lesson: carried into the blue turret's reach, input off, the unit is shot down and its death held back.
			csUnitBase unit = csArena.theArena.myUnit;
			unit.transform.position = csArena.theArena.LoadTrack("Track TD")[6];
			Assert.False(csArena.theArena.myControl.enabled);
			for (int i = 0; i < 90 && !Card(); i++) EnginePlayer.Run(1f);
			Assert.Equal(csText.Type.TD_DEATH, Card().typeHelp);
			Assert.Equal(0, csArena.theArena.nBlueScore);
			Tap("Next");
			EnginePlayer.Run(0.5f);
			Assert.Equal(1, csArena.theArena.nBlueScore);		// now passed on: blue scores, the unit comes back at the spawn
			Assert.Equal(100f, unit.health_point);
			Assert.Equal(csText.Type.TD_COMBAT, Card().typeHelp);
			Tap("Next");
			Assert.True(csArena.theArena.myControl.enabled);
			Assert.Equal(5 * (2 * 0.08f + 0.2f), HomeArmour(), 3);	// rescaled for the player and one more unit

			foreach (int armour in new int[] { 5, 1, 1, 5, 1, 1 }) csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Score, 1, armour);
			EnginePlayer.Run(0.5f);
			Assert.Equal(csText.Type.TD_COMPLETE, Card().typeHelp);
			Assert.False(unit.enabled);
			Tap("Next");
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage && !csGame.theGame.IsWaiting(); }));
			Assert.Equal(gold + 2000, b.Account.Gold);
			Assert.Equal(ms + 10, b.Account.MS);
			Assert.Equal(gold + 2000, csGame.my.Gold);
			Assert.True(csGame.my.Level() >= 2);
			Assert.Equal((int)csGame.Location.On_Line, b.Account.Location);
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// Restart on a lesson's card leaves the lessons for free play: the units run, the lesson script goes on watching the score,
	// and a team at the goal ends the training with its card, whose Next goes back to the Garage.
	[Fact]
	public void RestartOnALessonCardGoesToFreePlayWhichEndsAtTheGoal()
	{
		using (Behind b = new Behind()) {
			int gold = b.Account.Gold;
			Enter();
			Lessons(2);
			csArena.theArena.myUnit.transform.position = csArena.theArena.LoadTrack("Track TD")[2];
			EnginePlayer.Run(0.5f);
			Tap("Restart");
			Assert.Null(Card());
			Assert.True(csArena.theArena.myControl.enabled);
			Assert.True(GameObject.Find("BlueHome").GetComponent<csUnitBase>().enabled);
			EnginePlayer.Run(1f);
			Assert.Null(Card());

			foreach (int armour in new int[] { 5, 1, 1, 5, 1, 1 }) csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Score, 1, armour);
			EnginePlayer.Run(0.5f);
			Assert.Equal(csText.Type.TD_TRAINMORE, Card().typeHelp);
			Tap("Next");
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage && !csGame.theGame.IsWaiting(); }));
			Assert.Equal(gold, b.Account.Gold);		// no reward outside the lessons
			Assert.Empty(EnginePlayer.Errors);
		}
	}

	// A player of level 2 gets the card of lesson -1. The difficulty panel's toggles bring blue bots in, kept in PlayerPrefs,
	// and each change rescales the homes and turrets by the number of units; Quit goes back to the Garage, and the next
	// training starts with the same bots.
	[Fact]
	public void DifficultyBotsAreKeptAndRescaleTheBases()
	{
		using (Behind b = new Behind(delegate(Account a) { a.Exp = 400; })) {
			Enter();
			Assert.Equal(-1, csTDControl.theTD.nLesson);
			Assert.Equal(csText.Type.TD_WELCOME, Card().typeHelp);
			Assert.Equal(5 * 0.2f, HomeArmour(), 3);		// the player alone
			EnginePlayer.Tap(GameObject.Find("UnitCam/Camera/UI/Option/0"));
			EnginePlayer.Run(0.2f);
			EnginePlayer.Tap(GameObject.Find("UnitCam/Camera/UI/Option/3"));
			EnginePlayer.Run(0.2f);
			Assert.Equal(9, PlayerPrefs.GetInt("TD", 0));
			Assert.Equal(5 * 0.36f, HomeArmour(), 3);		// the player and two bots
			csTDOptionDialog option = (csTDOptionDialog)UnityEngine.Object.FindObjectOfType(typeof(csTDOptionDialog));
			Assert.Contains(option.goUnit[3].GetComponent<csUnitBase>(), csArena.theArena.UnitList);
			Assert.False(option.goUnit[1].activeSelf);

			Tap("Quit");
			Assert.True(Behind.Until(delegate() { return csGarage.theGarage && !csGame.theGame.IsWaiting(); }));
			Assert.Equal((int)csGame.Location.On_Line, b.Account.Location);
			Enter(true);
			Assert.True(GameObject.Find("Bot0").activeSelf && GameObject.Find("Bot3").activeSelf);
			Assert.True(GameObject.Find("UnitCam/Camera/UI/Option/3").GetComponent<csSimpleTrigger>().bTrigger);
			Assert.Empty(EnginePlayer.Errors);
		}
	}
}
