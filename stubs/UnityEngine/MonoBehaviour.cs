// Stand-in for the Unity 4 engine's UnityEngine.MonoBehaviour: messages found by name, coroutines and invokes, run by EnginePlayer's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// A pending Invoke / InvokeRepeating.
		internal class Invocation
		{
			internal MonoBehaviour owner;
			internal string methodName;
			internal float time;
			internal float repeatRate;
		}

		// Every running coroutine and pending invoke, in start order.
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invocations = new List<Invocation>();

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// Awake sent; OnEnable sent and no OnDisable since; Start sent.
		internal bool awoken, onEnableSent, started;

		public bool useGUILayout = true;

		// The instance method of that name (with no argument or one), public or not, declared on the type or a base type.
		internal static MethodInfo FindMethod(Type type, string methodName)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(methodName, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == methodName && m.GetParameters().Length <= 1) { found = m; break; }
			}
			byName[methodName] = found;
			return found;
		}

		// Sends an engine message: a script's exception is logged and the frame goes on, as in Unity; a message that is a coroutine starts it.
		internal void Send(string message, object value = null)
		{
			MethodInfo m = FindMethod(GetType(), message);
			if (m == null) return;
			try {
				object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
				if (result is IEnumerator) StartCoroutine((IEnumerator)result);
			} catch (TargetInvocationException e) {
				EnginePlayer.Report(e.InnerException);
			}
		}

		// Awake (once) and OnEnable, when the object is active.
		internal void Wake()
		{
			if (isDestroyed || !gameObject.activeInHierarchy) return;
			if (!awoken) {
				awoken = true;
				Send("Awake");
			}
			if (enabled && !onEnableSent && !isDestroyed && gameObject.activeInHierarchy) {
				onEnableSent = true;
				Send("OnEnable");
			}
		}

		internal void Sleep()
		{
			if (!onEnableSent) return;
			onEnableSent = false;
			Send("OnDisable");
		}

		// OnDisable and OnDestroy (if it was awoken) before it goes; its coroutines and invokes stop.
		internal void Finish()
		{
			Sleep();
			StopAll();
			CancelInvoke();
			if (awoken) Send("OnDestroy");
		}

		internal override void OnEnabledChanged()
		{
			if (!enabled) Sleep();
			else if (awoken) Wake();
		}

		internal void StopAll()
		{
			foreach (Coroutine c in coroutines)
				if ((object)c.owner == this) c.done = true;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Begin(routine, null);
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.routine = routine;
			c.owner = this;
			c.methodName = methodName;
			coroutines.Add(c);
			c.MoveNext();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMethod(GetType(), methodName);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Begin((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in coroutines)
				if ((object)c.owner == this && c.methodName == methodName) c.done = true;
		}

		public void StopAllCoroutines()
		{
			StopAll();
		}

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invocation i = new Invocation();
			i.owner = this;
			i.methodName = methodName;
			i.time = Time.time + time;
			i.repeatRate = repeatRate;
			invocations.Add(i);
		}

		public void CancelInvoke()
		{
			invocations.RemoveAll(i => (object)i.owner == this);
		}

		public void CancelInvoke(string methodName)
		{
			invocations.RemoveAll(i => (object)i.owner == this && i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return invocations.Exists(i => (object)i.owner == this);
		}

		public bool IsInvoking(string methodName)
		{
			return invocations.Exists(i => (object)i.owner == this && i.methodName == methodName);
		}
	}
}
