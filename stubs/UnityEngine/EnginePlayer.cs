// Stand-in only (no Unity counterpart): the player loop that the host (the example program, the tests) drives in place of the engine.
//
// Scenes: the host lists the scene names in build order (Scenes) and sets the hook that builds a scene's objects (SceneLoader).
// Application.LoadLevel / LoadLevelAsync load at the end of the frame; Load(index) loads at once (the first scene): every object
// not kept by DontDestroyOnLoad is destroyed, loadedLevel / loadedLevelName change, the hook runs (Awake / OnEnable wait until it
// returns, as for a scene's objects), then OnLevelWasLoaded(index) goes to every active behaviour. Build(setup) runs any setup
// that way; AddView(file) adds the objects of a view file (ViewReader's format) to the scene.
//
// Frames: Step(dt) plays one frame of dt seconds, Step() one of the real time since the last (at most 1/3 s, as Unity caps it);
// Run(seconds[, dt]) plays frames of dt (1/30 s) as fast as it can, RunRealTime(seconds) at the clock's pace; nothing plays once
// Application.Quit was called (HasQuit). A frame: Time advances (deltaTime = dt x timeScale), the next queued input applies, Start
// goes to new behaviours, FixedUpdate runs once per fixedDeltaTime of game time, then Update, the coroutines and invokes that are
// due, animations, LateUpdate, OnGUI (its controls written to GuiText), the coroutines waiting for the end of the frame, the
// Destroy calls that are due, a requested scene load and, after Quit, OnApplicationQuit and PlayerPrefs.Save (Unity saves on
// quit). A script's exception is logged and kept in Errors, and the frame goes on, as in Unity.
//
// Input: Touch(point) queues a frame with a finger down at a screen point (pixels from the bottom left) and one with it lifted;
// TouchBegin / TouchMove / TouchEnd queue one frame each; Tap(gameObject) touches the centre of its collider as Camera.main sees
// it; TapGui(caption) touches the OnGUI control last written with that caption. Keyboard is the open on-screen keyboard (null
// when none); Type(text) types into it and presses done. Collide(gameObject, other, point) does the engine's part of a contact.
// Reset() ends every object and starts the player over (for tests);
// ReloadPrefs() makes PlayerPrefs read their file again, as after a restart.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class EnginePlayer
	{
		public static string[] Scenes = new string[0];
		public static Action<int, string> SceneLoader;

		// What OnGUI wrote in the last frame: "[Box] text", "[Button] caption", "[Toggle on] caption", "[TextField] text"...
		public static readonly List<string> GuiText = new List<string>();
		public static readonly List<Exception> Errors = new List<Exception>();

		static readonly List<KeyValuePair<string, Vector2>> guiControls = new List<KeyValuePair<string, Vector2>>();
		static readonly Queue<Action> inputFrames = new Queue<Action>();
		static readonly Stopwatch clock = new Stopwatch();

		public static bool HasQuit { get { return Application.quitRequested; } }

		public static TouchScreenKeyboard Keyboard
		{
			get
			{
				TouchScreenKeyboard k = TouchScreenKeyboard.last;
				return k != null && k.active ? k : null;
			}
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogError(e);
		}

		internal static void RecordGui(string kind, string text, Vector2 screenPoint)
		{
			GuiText.Add("[" + kind + "] " + text);
			guiControls.Add(new KeyValuePair<string, Vector2>(text, screenPoint));
		}

		public static void Step()
		{
			float dt = clock.IsRunning ? Math.Min((float)clock.Elapsed.TotalSeconds, 1f / 3f) : 1f / 30f;
			clock.Restart();
			Step(dt);
		}

		public static void Run(float seconds, float dt = 1f / 30f)
		{
			for (float t = 0f; t < seconds && !HasQuit; t += dt) Step(dt);
		}

		public static void RunRealTime(float seconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			clock.Restart();
			while (watch.Elapsed.TotalSeconds < seconds && !HasQuit) {
				Thread.Sleep(30);
				Step();
			}
		}

		public static void Step(float dt)
		{
			if (HasQuit) return;
			Time.frameCount++;
			Time.realtimeSinceStartup += dt;
			float delta = dt * Time.timeScale;
			Time.deltaTime = delta;
			Time.time += delta;
			Input.Clear();
			if (inputFrames.Count > 0) inputFrames.Dequeue()();

			foreach (MonoBehaviour mb in Behaviours()) {
				if (mb.started || !mb.awoken || mb.isDestroyed || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				mb.Send("Start");
			}
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Pass("FixedUpdate");
			}
			Time.deltaTime = delta;
			Pass("Update");
			RunCoroutines(false);
			RunInvokes();
			foreach (GameObject go in GameObject.live.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is Animation && ((Animation)c).enabled && !c.isDestroyed) ((Animation)c).Advance(delta);
			Pass("LateUpdate");
			GuiText.Clear();
			guiControls.Clear();
			Pass("OnGUI");
			RunCoroutines(true);

			List<Object> due = new List<Object>();
			Object.pendingDestroy.RemoveAll(p => {
				if (p.Value > Time.time) return false;
				due.Add(p.Key);
				return true;
			});
			foreach (Object o in due) o.DestroyNow();

			if (Application.requestedLevel >= 0 || Application.requestedLevelName != null) {
				string name = Application.requestedLevelName;
				int index = name != null ? Array.IndexOf(Scenes, name) : Application.requestedLevel;
				Application.requestedLevel = -1;
				Application.requestedLevelName = null;
				if (index >= 0 && index < Scenes.Length) Load(index);
				else Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
			}
			if (!HasQuit) return;
			foreach (MonoBehaviour mb in Behaviours()) mb.Send("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// The enabled behaviours of the active objects.
		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> found = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.live)
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is MonoBehaviour && ((MonoBehaviour)c).enabled) found.Add((MonoBehaviour)c);
			return found;
		}

		static void Pass(string message)
		{
			foreach (MonoBehaviour mb in Behaviours()) {
				if (!mb.started || mb.isDestroyed || !mb.isActiveAndEnabled) continue;
				if (message == "OnGUI") GUI.Reset();
				mb.Send(message);
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in MonoBehaviour.coroutines.ToArray()) {
				if (c.done) continue;
				if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
				else if (c.Ready(endOfFrame)) c.MoveNext();
			}
			MonoBehaviour.coroutines.RemoveAll(c => c.done);
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour.Invocation i in MonoBehaviour.invocations.ToArray()) {
				if (i.time > Time.time || !MonoBehaviour.invocations.Contains(i)) continue;
				if (i.repeatRate > 0f && !i.owner.isDestroyed) i.time += i.repeatRate;
				else MonoBehaviour.invocations.Remove(i);
				if (!i.owner.isDestroyed) i.owner.Send(i.methodName);
			}
		}

		public static void Load(int index)
		{
			foreach (GameObject go in GameObject.live.ToArray())
				if (!go.isDestroyed && go.transform.parent == null && !go.keptOnLoad) go.DestroyNow();
			Application.loadedLevel = index;
			Application.loadedLevelName = Scenes[index];
			Build(() => {
				if (SceneLoader != null) SceneLoader(index, Scenes[index]);
			});
			foreach (MonoBehaviour mb in Behaviours()) mb.Send("OnLevelWasLoaded", index);
		}

		public static void Build(Action setup)
		{
			GameObject.setupDepth++;
			try {
				setup();
			} finally {
				GameObject.setupDepth--;
			}
			if (GameObject.setupDepth > 0) return;
			foreach (GameObject go in GameObject.live.ToArray())
				if (go.transform.parent == null) go.Awaken();
		}

		public static GameObject[] AddView(string file)
		{
			List<GameObject> roots = null;
			Build(() => roots = new ViewReader(file).Read(File.ReadAllText(file), false));
			return roots.ToArray();
		}

		public static void Touch(Vector2 point)
		{
			TouchBegin(point);
			TouchEnd(point);
		}

		public static void TouchBegin(Vector2 point)
		{
			inputFrames.Enqueue(() => Input.SetTouch(point, TouchPhase.Began));
		}

		public static void TouchMove(Vector2 point)
		{
			inputFrames.Enqueue(() => Input.SetTouch(point, TouchPhase.Moved));
		}

		public static void TouchEnd(Vector2 point)
		{
			inputFrames.Enqueue(() => Input.SetTouch(point, TouchPhase.Ended));
		}

		public static bool Tap(GameObject gameObject)
		{
			Collider c = gameObject.collider;
			if (c == null || Camera.main == null) return false;
			Touch(Camera.main.WorldToScreenPoint(c.bounds.center));
			return true;
		}

		public static bool TapGui(string caption)
		{
			for (int i = guiControls.Count - 1; i >= 0; i--) {
				if (guiControls[i].Key != caption) continue;
				Touch(guiControls[i].Value);
				return true;
			}
			return false;
		}

		// The engine's part of a contact (there is no physics here): OnCollisionEnter, with the other collider and the point, to
		// the behaviours of the object.
		public static void Collide(GameObject gameObject, Collider other, Vector3 point)
		{
			Collision c = new Collision();
			c.collider = other;
			c.contacts = new ContactPoint[] { new ContactPoint { point = point } };
			gameObject.SendMessage("OnCollisionEnter", c, SendMessageOptions.DontRequireReceiver);
		}

		public static bool Type(string text)
		{
			TouchScreenKeyboard k = Keyboard;
			if (k == null) return false;
			k.text = text;
			k.done = true;
			k.active = false;
			return true;
		}

		// Forgets the PlayerPrefs read so far: the next read takes them from the file, as a program started again does.
		public static void ReloadPrefs()
		{
			PlayerPrefs.Reload();
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.live.ToArray())
				if (!go.isDestroyed && go.transform.parent == null) go.DestroyNow();
			Object.pendingDestroy.Clear();
			MonoBehaviour.coroutines.Clear();
			MonoBehaviour.invocations.Clear();
			inputFrames.Clear();
			Input.Clear();
			GuiText.Clear();
			guiControls.Clear();
			Errors.Clear();
			TouchScreenKeyboard.last = null;
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = Time.fixedTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Application.quitRequested = false;
			Application.requestedLevel = -1;
			Application.requestedLevelName = null;
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
		}
	}
}
