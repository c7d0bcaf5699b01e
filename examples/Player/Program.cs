// The host of the game's scripts, doing the engine's part: each scene's root objects come from Scenes/<scene>.scene, Intro first;
// frames play in real time; typed commands stand in for the touchscreen:
//	show				the texts on screen and the objects that can be tapped, with their paths
//	tap <name or path>	a touch that begins and ends on that object's collider (or on an OnGUI control of that caption);
//						a bare "tap" touches the middle of the screen
//	type <text>			types into the on-screen keyboard and presses done
//	wait <seconds>		plays on before the next command
//	quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main()
	{
		// The build's scene list: csGame.Scene's order, the terms scenes under the names csIntro loads them by.
		EnginePlayer.Scenes = Enum.GetNames(typeof(csGame.Scene));
		EnginePlayer.Scenes[(int)csGame.Scene.TermOfUsage] = "TOU";
		EnginePlayer.Scenes[(int)csGame.Scene.TermOfUsage_KO] = "TOU KO";
		EnginePlayer.SceneLoader = delegate(int index, string name) {
			Console.WriteLine("== scene " + name);
			string file = Path.Combine(AppContext.BaseDirectory, "Scenes", (csGame.Scene)index + ".scene");
			if (File.Exists(file)) EnginePlayer.AddView(file);
		};

		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		Thread reader = new Thread(delegate() {
			string line;
			while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
			commands.Enqueue("quit");
		});
		reader.IsBackground = true;
		reader.Start();

		EnginePlayer.Load((int)csGame.Scene.Intro);
		Stopwatch waiting = new Stopwatch();
		float seconds = 0f;
		string command;
		while (!EnginePlayer.HasQuit) {
			Thread.Sleep(30);
			EnginePlayer.Step();
			if (waiting.Elapsed.TotalSeconds < seconds || !commands.TryDequeue(out command)) continue;
			Console.WriteLine("> " + command);
			string[] word = command.Trim().Split(new char[] { ' ' }, 2);
			string arg = word.Length > 1 ? word[1].Trim() : "";
			switch (word[0]) {
			case "show":	Show();	break;
			case "tap":		if (!Tap(arg)) Console.WriteLine("nothing to tap named " + arg);	break;
			case "type":	if (!EnginePlayer.Type(arg)) Console.WriteLine("no keyboard is open");	break;
			case "wait":	seconds = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); waiting.Restart();	break;
			case "quit":	return;
			case "":		break;
			default:		Console.WriteLine("commands: show, tap <name or path>, type <text>, wait <seconds>, quit");	break;
			}
		}
		Console.WriteLine("== the game quit");
	}

	static string PathOf(Transform t)
	{
		string name = t.name.Replace("(Clone)", "");
		return t.parent == null ? name : PathOf(t.parent) + "/" + name;
	}

	// The active buttons and triggers on a collider, oldest first.
	static List<csSimpleButton> Tappable()
	{
		List<csSimpleButton> found = new List<csSimpleButton>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(csSimpleButton)))
			if (((csSimpleButton)o).collider != null) found.Add((csSimpleButton)o);
		return found;
	}

	static void Show()
	{
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(csMsText))) {
			csMsText t = (csMsText)o;
			if (!string.IsNullOrEmpty(t.strText)) Console.WriteLine("  text " + PathOf(t.transform) + ": " + t.strText.Replace("\n", " | "));
		}
		foreach (string g in EnginePlayer.GuiText) Console.WriteLine("  gui " + g.Replace("\n", " | "));
		foreach (csSimpleButton b in Tappable())
			Console.WriteLine("  tap " + PathOf(b.transform) + (b is csSimpleTrigger && ((csSimpleTrigger)b).bTrigger ? " (on)" : ""));
	}

	// The newest tappable object of that path or name, else the OnGUI control of that caption.
	static bool Tap(string target)
	{
		if (target == "") {
			EnginePlayer.Touch(new Vector2(Screen.width / 2, Screen.height / 2));
			return true;
		}
		List<csSimpleButton> found = Tappable();
		for (int i = found.Count - 1; i >= 0; i--) {
			string path = PathOf(found[i].transform);
			if (path == target || path.EndsWith("/" + target)) return EnginePlayer.Tap(found[i].gameObject);
		}
		return EnginePlayer.TapGui(target);
	}
}
