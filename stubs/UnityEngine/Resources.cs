// Stand-in for the Unity 4 engine's UnityEngine.Resources: reads the views and art placeholders of the Resources/ folder beside the
// assemblies (copied there from the repository's Resources/ folder), in the format ViewReader describes. A view (<path>.prefab) loads
// as a template: out of the scene, given no messages, copied by Instantiate; an art placeholder (<path>.asset) as a blank object of
// its type. Each path is read once and the same object given again; a path that names nothing gives null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			Object found;
			if (cache.TryGetValue(path, out found)) return found;
			string file = Path.Combine(root, path);
			if (File.Exists(file + ".prefab")) {
				List<GameObject> roots = new ViewReader(path).Read(File.ReadAllText(file + ".prefab"), true);
				found = roots.Count > 0 ? roots[0] : null;
			} else if (File.Exists(file + ".asset")) {
				found = new ViewReader(path).ReadAsset(File.ReadAllText(file + ".asset"), Path.GetFileName(path));
			}
			cache[path] = found;
			return found;
		}

		// Every resource in the folder and below, in the order of their paths.
		public static Object[] LoadAll(string path)
		{
			string dir = Path.Combine(root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			List<string> paths = new List<string>();
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
				string ext = Path.GetExtension(file);
				if (ext != ".prefab" && ext != ".asset") continue;
				string rel = Path.GetRelativePath(root, file);
				paths.Add(rel.Substring(0, rel.Length - ext.Length).Replace('\\', '/'));
			}
			paths.Sort(StringComparer.Ordinal);
			List<Object> found = new List<Object>();
			foreach (string p in paths) {
				Object o = Load(p);
				if (o != null) found.Add(o);
			}
			return found.ToArray();
		}
	}
}
