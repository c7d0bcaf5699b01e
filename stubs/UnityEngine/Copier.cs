// Stand-in only (Unity does this inside Object.Instantiate): the deep copy of a GameObject and what its components serialize.
//
// The copy has the original's children and components. A component's public fields are copied as Unity serializes them:
// numbers, text, enums, engine structs (vectors, colours, rects), engine objects, arrays and lists of these, and the
// project's [Serializable] classes field by field; other fields (delegates, dictionaries, readonly ones) keep the new component's
// defaults. A reference to a GameObject, Transform or component inside the original points to the matching one in the
// copy; other references stay. A Behaviour's enabled flag and each object's name, tag, layer, active flag and local
// position, rotation and scale are copied too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Copier
	{
		internal static Object Copy(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (go == null) {
				Object asset = original is Material ? new Material((Material)original) : original.CloneAsset();
				asset.isDestroyed = false;
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(go, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (!(pair.Key is Component) || pair.Key is Transform) continue;
				CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
				if (pair.Key is Behaviour) ((Behaviour)pair.Value).enabled = ((Behaviour)pair.Key).enabled;
			}
			copy.name = go.name + "(Clone)";
			copy.transform.localPosition = place ? position : go.transform.position;
			copy.transform.localRotation = place ? rotation : go.transform.rotation;
			copy.Awaken();
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.m_activeSelf = source.m_activeSelf;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			map[source] = copy;
			map[source.transform] = copy.transform;
			for (int i = 1; i < source.components.Count; i++)
				map[source.components[i]] = copy.Link((Component)Activator.CreateInstance(source.components[i].GetType(), true));
			foreach (Transform child in source.transform)
				CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		// The public fields Unity would serialize, from the type up to Component.
		static void CopyFields(object source, object copy, Type type, Dictionary<Object, Object> map)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || !Serialized(f.FieldType)) continue;
					f.SetValue(copy, CopyValue(f.GetValue(source), map));
				}
			}
		}

		static bool Serialized(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serialized(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine") return t.IsValueType;
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (o != null) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (t.IsArray) {
				Array a = (Array)value;
				Array b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map), i);
				return b;
			}
			if (value is IList) {
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value) list.Add(CopyValue(e, map));
				return list;
			}
			// A boxed struct is already a copy; a class gets a new instance.
			object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
			CopyFields(value, copy, t, map);
			return copy;
		}
	}
}
