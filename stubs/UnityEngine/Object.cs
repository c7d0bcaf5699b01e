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

		// Issue 3 makes this a deep copy; here the copy is a new object of the same name + "(Clone)".
		public static Object Instantiate(Object original)
		{
			if ((object)original == null) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject go = original as GameObject;
			if (go != null) return go.CloneShallow();
			Component comp = original as Component;
			if (comp != null) {
				GameObject copyOfOwner = comp.gameObject.CloneShallow();
				return comp is Transform ? copyOfOwner.transform : copyOfOwner.AddComponent(comp.GetType());
			}
			Object copy = (Object)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
			if (t != null) {
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		// Issue 3 defers this to the end of the frame (or after the delay); here it takes effect at once when there is no delay.
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj) || t > 0f) return;
			obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			isDestroyed = true;
		}

		internal static readonly List<Object> keptOnLoad = new List<Object>();

		public static void DontDestroyOnLoad(Object target)
		{
			if (!keptOnLoad.Contains(target)) keptOnLoad.Add(target);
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
