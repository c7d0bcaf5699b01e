// Stand-in for the Unity 4 engine's UnityEngine.Object: the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";

		// Set by Destroy: a destroyed object equals null and is false, as in Unity.
		internal bool isDestroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.isDestroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if ((object)o == null && other != null) return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// A deep copy (see Copier), named "<name>(Clone)"; its behaviours get Awake / OnEnable when it is active.
		public static Object Instantiate(Object original)
		{
			if ((object)original == null) throw new ArgumentException("The thing you want to instantiate is null.");
			return Copier.Copy(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null) throw new ArgumentException("The thing you want to instantiate is null.");
			return Copier.Copy(original, true, position, rotation);
		}

		// Objects to destroy and when (Time.time); EnginePlayer destroys them at the end of the frame that reaches it.
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		// The earliest call wins.
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			float when = Time.time + Math.Max(t, 0f);
			int i = pendingDestroy.FindIndex(p => ReferenceEquals(p.Key, obj));
			if (i < 0) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
			else if (when < pendingDestroy[i].Value) pendingDestroy[i] = new KeyValuePair<Object, float>(obj, when);
		}

		internal Object CloneAsset()
		{
			return (Object)MemberwiseClone();
		}

		internal virtual void DestroyNow()
		{
			isDestroyed = true;
		}

		// Keeps the root of the target's object across scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
			Component c = target as Component;
			GameObject go = c != null ? c.gameObject : target as GameObject;
			if (go == null) return;
			for (Transform t = go.transform; t != null; t = t.parent) go = t.gameObject;
			go.keptOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.live.ToArray()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}
}
