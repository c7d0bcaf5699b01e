using System;
using System.Threading;
using LocalServer;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Game")]
public class TrainingTests
{
	readonly ITestOutputHelper output;
	public TrainingTests(ITestOutputHelper output) { this.output = output; }

	void Dump(string at)
	{
		csTDControl td = csTDControl.theTD;
		output.WriteLine("== " + at + ": scene " + Application.loadedLevelName + " lesson " + (td ? td.nLesson.ToString() : "-") + " enabled " + (td ? td.enabled.ToString() : "-"));
		foreach (csHelpDialog d in UnityEngine.Object.FindObjectsOfType(typeof(csHelpDialog)))
			output.WriteLine("  card " + d.typeHelp + " at " + d.transform.position + ": " + d.msTitle.strText + " / " + d.msMsg.strText);
		if (csArena.theArena && csArena.theArena.myUnit)
			output.WriteLine("  unit at " + csArena.theArena.myUnit.transform.position + " hp " + csArena.theArena.myUnit.health_point + " auto " + csArena.theArena.myControl.bAutoEngaged + " score " + csArena.theArena.nRedScore + ":" + csArena.theArena.nBlueScore + " stage " + csArena.theArena.Stage);
		if (csArena.theArena) foreach (csUnitBase u in csArena.theArena.UnitList) output.WriteLine("   u " + u.name + " rid " + u.RID + " en " + u.enabled + " hp " + u.health_point + " tgt " + (u.unitTarget ? u.unitTarget.name : "-") + " at " + u.transform.position + " layer " + u.gameObject.layer + " ap " + u.armor);
		foreach (Exception e in EnginePlayer.Errors) output.WriteLine("  ERROR " + e);
		EnginePlayer.Errors.Clear();
	}

	[Fact]
	public void Explore()
	{
		using (Behind b = new Behind()) {
			EnginePlayer.Tap(GameObject.Find("TestDrive"));
			Assert.True(Behind.Until(delegate() { return Application.loadedLevel == (int)csGame.Scene.TestDrive && csTDControl.theTD; }));
			EnginePlayer.Run(0.5f);
			Dump("loaded");
			Vector3[] track = csArena.theArena.LoadTrack("Track TD");
			for (int i = 0; i < 12; i++) {
				csTDControl td = csTDControl.theTD;
				if (!td) break;
				if (td.nLesson == 8 && !UnityEngine.Object.FindObjectOfType(typeof(csHelpDialog))) {
					foreach (int armour in new int[] { 5, 1, 1, 5, 1, 1 }) csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Score, 1, armour);
				}
				if (td.nLesson >= 0 && td.nLesson <= 6 && csArena.theArena.myControl.bAutoEngaged) csArena.theArena.myUnit.transform.position = track[td.nLesson];
				for (int k = 0; k < 90 && !UnityEngine.Object.FindObjectOfType(typeof(csHelpDialog)); k++) EnginePlayer.Run(1f);
				Dump("step " + i);
				csHelpDialog card = (csHelpDialog)UnityEngine.Object.FindObjectOfType(typeof(csHelpDialog));
				if (card) { output.WriteLine("  tap next: " + EnginePlayer.Tap(card.transform.Find("Next").gameObject)); EnginePlayer.Run(0.2f); Dump("after tap"); }
			}
		}
	}
}
