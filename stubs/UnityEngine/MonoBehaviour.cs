// Stand-in for the Unity 4 engine's UnityEngine.MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// A pending Invoke / InvokeRepeating; issue 3 calls them when their time comes.
		internal class Invocation
		{
			internal string methodName;
			internal float time;
			internal float repeatRate;
		}

		// Started coroutines and pending invokes; issue 3 runs them with the frames.
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<Invocation> invocations = new List<Invocation>();

		public bool useGUILayout = true;

		// The instance method of that name, public or not, declared on the type or a base type.
		internal static MethodInfo FindMethod(Type type, string methodName)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == methodName && m.GetParameters().Length <= 1) return m;
			}
			return null;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.routine = routine;
			c.owner = this;
			coroutines.Add(c);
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
			Coroutine c = StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }));
			c.methodName = methodName;
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			coroutines.RemoveAll(c => c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			coroutines.Clear();
		}

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invocation i = new Invocation();
			i.methodName = methodName;
			i.time = Time.time + time;
			i.repeatRate = repeatRate;
			invocations.Add(i);
		}

		public void CancelInvoke()
		{
			invocations.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			invocations.RemoveAll(i => i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return invocations.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			return invocations.Exists(i => i.methodName == methodName);
		}
	}
}
