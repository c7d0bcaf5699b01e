// Stand-in only (Unity stores prefabs and scenes as assets): reads the plain-text views of Resources/ and of the host's scenes.
//
// A view (Resources/<path>.prefab) is one object per line; tabs before the name put it under the nearest line above with fewer tabs:
//
//	Dialog: csDialog msTitle=#Title msMsg=#Message/Text
//		Title: csMsText idText=NONE
//		Button: BoxCollider size=(2,1,0.1) csSimpleButton id=3 handler=#Dialog
//		+ react=#Dialog
//
// - The name ends at the first ": " (or a final ':'); after it come component class names (looked up in every loaded assembly,
//   UnityEngine first for plain names like BoxCollider) and name=value words. A word with '=' sets a public field (or a property)
//   of the component before it; before any component it sets the object's own pos, rot, scale (local position, Euler angles,
//   scale), tag, layer or active.
// - In a scene, "name: @path ..." is an instance of the prefab at Resources/path, named name; the words after it go on as above
//   (a component class the instance already has names that component, so its fields can be set).
// - A line starting with '+' after its tabs continues the words of the object above. Blank lines and "//" lines are skipped.
// - Values: numbers; true / false; enum names (A|B for flags); text, in "quotes" when it has spaces (\" \n \\ inside);
//   (x,y[,z]) for vectors, rotations (Euler angles), colours (r,g,b[,a]) and rects (x,y,w,h); a comma list for an array or a
//   List; {field=value ...} for an object of a [Serializable] class; #name or #name/child/path for an object of this view (the
//   GameObject, its Transform or its component of the field's type); @path for another resource; null; an empty value for an
//   empty list or text. A bare word in an art field (texture, material, sound, font, skin, clip...) is a blank of the field's
//   type with that name.
// - An Animation's clips field gives its clips' lengths and the message each sends when it ends: clips=Intro:1.5:OnIntroEnd,Idle:2
//
// An art resource (Resources/<path>.asset) is one line: its type and fields, e.g. "AudioClip" or "Texture2D width=64 height=64".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	internal class ViewReader
	{
		class Line
		{
			internal int depth;
			internal string name;
			internal List<string> words;
			internal GameObject go;
			internal bool instance;		// of a prefab (@path)
			// Each name=value word with what it sets (null: the object itself).
			internal readonly List<KeyValuePair<object, string>> fields = new List<KeyValuePair<object, string>>();
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		readonly string source;
		readonly List<Line> lines = new List<Line>();

		internal ViewReader(string source)
		{
			this.source = source;
		}

		// The objects of a view, as templates (prefabs) or as scene objects; the roots in file order.
		internal List<GameObject> Read(string text, bool template)
		{
			foreach (string raw in text.Replace("\r", "").Split('\n')) {
				int depth = 0;
				while (depth < raw.Length && raw[depth] == '\t') depth++;
				string body = raw.Substring(depth).Trim();
				if (body == "" || body.StartsWith("//")) continue;
				if (body.StartsWith("+")) {
					if (lines.Count == 0) throw Error(body, "nothing to continue");
					lines[lines.Count - 1].words.AddRange(Split(body.Substring(1), ' '));
					continue;
				}
				Line l = new Line();
				l.depth = depth;
				int colon = body.IndexOf(": ");
				if (colon < 0 && body.EndsWith(":")) colon = body.Length - 1;
				l.name = colon < 0 ? body : body.Substring(0, colon);
				l.words = colon < 0 ? new List<string>() : Split(body.Substring(colon + 1), ' ');
				lines.Add(l);
			}

			List<GameObject> roots = new List<GameObject>();
			List<Line> parents = new List<Line>();
			foreach (Line l in lines) {
				if (!template && l.words.Count > 0 && l.words[0].StartsWith("@")) {
					GameObject pf = Resources.Load(l.words[0].Substring(1)) as GameObject;
					if (pf == null) throw Error(l.words[0], "no prefab at that path");
					l.go = (GameObject)Object.Instantiate(pf);
					l.go.name = l.name;
					l.words.RemoveAt(0);
					l.instance = true;
				} else l.go = template ? GameObject.NewTemplate(l.name) : new GameObject(l.name);
				while (parents.Count > 0 && parents[parents.Count - 1].depth >= l.depth) parents.RemoveAt(parents.Count - 1);
				if (parents.Count > 0) l.go.transform.SetParent(parents[parents.Count - 1].go.transform, false);
				else roots.Add(l.go);
				parents.Add(l);
				object target = null;
				foreach (string word in l.words) {
					if (word.IndexOf('=') >= 0) {
						l.fields.Add(new KeyValuePair<object, string>(target, word));
						continue;
					}
					Type t = FindType(word, typeof(Component));
					if (t == null) throw Error(word, "no component class of that name");
					Component had = l.instance && t != typeof(Transform) ? l.go.GetComponent(t) : null;
					target = t == typeof(Transform) ? l.go.transform : had != null ? had : l.go.AddComponent(t);
				}
			}

			foreach (Line l in lines) {
				foreach (KeyValuePair<object, string> f in l.fields) {
					int eq = f.Value.IndexOf('=');
					string name = f.Value.Substring(0, eq), value = f.Value.Substring(eq + 1);
					try {
						if (f.Key == null) SetOwn(l.go, name, value);
						else Set(f.Key, name, value);
					} catch (Exception e) {
						if (e.Message.StartsWith("View ")) throw;
						throw Error(f.Value, e.Message);
					}
				}
			}
			return roots;
		}

		// An art resource: a blank object of the type on its line, named after the path's last part.
		internal Object ReadAsset(string text, string name)
		{
			List<string> words = Split(text.Replace("\r", "").Split('\n')[0], ' ');
			Type t = words.Count > 0 ? FindType(words[0], typeof(Object)) : null;
			if (t == null) throw Error(text, "no engine type on the first line");
			Object asset = (Object)Activator.CreateInstance(t, true);
			asset.name = name;
			for (int i = 1; i < words.Count; i++) {
				int eq = words[i].IndexOf('=');
				if (eq < 0) throw Error(words[i], "not a field=value word");
				Set(asset, words[i].Substring(0, eq), words[i].Substring(eq + 1));
			}
			return asset;
		}

		Exception Error(string word, string message)
		{
			return new FormatException("View " + source + ": '" + word + "': " + message);
		}

		// A class of that name deriving from the base, UnityEngine first, then the game's classes.
		static Type FindType(string name, Type baseType)
		{
			Type found;
			if (types.TryGetValue(name, out found) && found != null) return found;
			found = Type.GetType("UnityEngine." + name);
			if (found == null) {
				// The game's assembly and the plugins it uses may not be loaded yet.
				try {
					foreach (AssemblyName a in Assembly.Load("Assembly-CSharp").GetReferencedAssemblies()) Assembly.Load(a);
				} catch (Exception) {
				}
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
					if ((found = asm.GetType(name)) != null) break;
			}
			if (found != null && !baseType.IsAssignableFrom(found)) found = null;
			types[name] = found;
			return found;
		}

		void SetOwn(GameObject go, string name, string value)
		{
			switch (name) {
			case "pos": go.transform.localPosition = (Vector3)Value(value, typeof(Vector3)); break;
			case "rot": go.transform.localRotation = (Quaternion)Value(value, typeof(Quaternion)); break;
			case "scale": go.transform.localScale = (Vector3)Value(value, typeof(Vector3)); break;
			case "tag": go.tag = Unquote(value); break;
			case "layer": go.layer = int.Parse(value); break;
			case "active": go.m_activeSelf = bool.Parse(value); break;
			default: throw Error(name, "an object takes pos, rot, scale, tag, layer or active before its components");
			}
		}

		// A public field, else a property, of the target's class or a base class.
		void Set(object target, string name, string value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) {
					f.SetValue(target, Value(value, f.FieldType));
					return;
				}
				PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (p != null && p.GetSetMethod(true) != null) {
					p.SetValue(target, Value(value, p.PropertyType));
					return;
				}
			}
			throw Error(name, "no public field or property of that name on " + target.GetType().Name);
		}

		object Value(string text, Type type)
		{
			if (text == "null") return null;
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) {
				Type e = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				List<string> parts = text == "" ? new List<string>() : Split(text, ',');
				IList list = type.IsArray ? Array.CreateInstance(e, parts.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < parts.Count; i++) {
					if (type.IsArray) list[i] = Value(parts[i], e);
					else list.Add(Value(parts[i], e));
				}
				return list;
			}
			if (text.StartsWith("#")) {
				GameObject go = Find(text.Substring(1));
				if (go == null) throw Error(text, "no object of that name in the view");
				return Pick(go, type, text);
			}
			if (text.StartsWith("@")) {
				Object o = Resources.Load(text.Substring(1));
				if (o == null) throw Error(text, "no resource at that path");
				return o is GameObject ? Pick((GameObject)o, type, text) : o;
			}
			if (type == typeof(string)) return Unquote(text);
			if (type == typeof(bool)) return bool.Parse(text);
			if (type.IsEnum) {
				long v = 0;
				foreach (string part in text.Split('|')) v |= Convert.ToInt64(Enum.Parse(type, part.Trim()));
				return Enum.ToObject(type, v);
			}
			if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (text.StartsWith("(")) {
				List<string> p = Split(text.Substring(1, text.Length - 2), ',');
				float[] f = new float[4];
				for (int i = 0; i < p.Count && i < 4; i++) f[i] = float.Parse(p[i], CultureInfo.InvariantCulture);
				if (type == typeof(Vector2)) return new Vector2(f[0], f[1]);
				if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
				if (type == typeof(Quaternion)) return Quaternion.Euler(f[0], f[1], f[2]);
				if (type == typeof(Color)) return new Color(f[0], f[1], f[2], p.Count > 3 ? f[3] : 1f);
				if (type == typeof(Rect)) return new Rect(f[0], f[1], f[2], f[3]);
			}
			if (text.StartsWith("{")) {
				object o = Activator.CreateInstance(type, true);
				foreach (string word in Split(text.Substring(1, text.Length - 2), ' ')) {
					int eq = word.IndexOf('=');
					if (eq < 0) throw Error(word, "not a field=value word");
					Set(o, word.Substring(0, eq), word.Substring(eq + 1));
				}
				return o;
			}
			if (typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) {
				Object art = (Object)Activator.CreateInstance(type, true);
				art.name = Unquote(text);
				return art;
			}
			throw Error(text, "not a value for a " + type.Name);
		}

		// The object at a name or name/child/path, the first in file order.
		GameObject Find(string path)
		{
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (Line l in lines) {
				if (l.go.name != first) continue;
				if (slash < 0) return l.go;
				Transform t = l.go.transform.Find(path.Substring(slash + 1));
				if (t != null) return t.gameObject;
			}
			return null;
		}

		// The GameObject, or its Transform or component, as the field wants.
		Object Pick(GameObject go, Type type, string text)
		{
			if (type.IsAssignableFrom(typeof(GameObject))) return go;
			if (!typeof(Component).IsAssignableFrom(type)) throw Error(text, "an object for a " + type.Name + " field");
			Component c = go.GetComponent(type);
			if (c == null) throw Error(text, "the object has no " + type.Name);
			return c;
		}

		static string Unquote(string text)
		{
			if (text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"') return text;
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < text.Length - 1; i++) {
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length - 1) {
					c = text[++i];
					if (c == 'n') c = '\n';
					else if (c == 't') c = '\t';
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		// Splits at the separator outside quotes, parentheses and braces; spaces split into words, commas into list items.
		static List<string> Split(string text, char separator)
		{
			List<string> parts = new List<string>();
			StringBuilder sb = new StringBuilder();
			int depth = 0;
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				if (quoted) {
					if (c == '\\' && i + 1 < text.Length) sb.Append(c).Append(text[++i]);
					else {
						if (c == '"') quoted = false;
						sb.Append(c);
					}
					continue;
				}
				if (c == '"') quoted = true;
				else if (c == '(' || c == '{') depth++;
				else if (c == ')' || c == '}') depth--;
				bool split = depth == 0 && (separator == ' ' ? char.IsWhiteSpace(c) : c == separator);
				if (!split) {
					sb.Append(c);
					continue;
				}
				if (separator != ' ' || sb.Length > 0) parts.Add(sb.ToString().Trim());
				sb.Clear();
			}
			if (separator != ' ' || sb.Length > 0) parts.Add(sb.ToString().Trim());
			return parts;
		}
	}
}
