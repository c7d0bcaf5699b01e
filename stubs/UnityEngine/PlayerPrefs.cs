// Stand-in for the Unity 4 engine's UnityEngine.PlayerPrefs: kept in a file in the folder named by GAME_PREFS_DIR (default: a folder under the temp dir); Save writes it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// One entry a line: i or s (int or string), the key and the value, escaped and separated by tabs.
		const string FileName = "PlayerPrefs.txt";

		static Dictionary<string, object> values;

		internal static string folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-prefs");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				string path = Path.Combine(folder, FileName);
				if (!File.Exists(path)) return values;
				foreach (string line in File.ReadAllLines(path)) {
					string[] f = line.Split('\t');
					if (f.Length != 3) continue;
					string key = Uri.UnescapeDataString(f[1]), value = Uri.UnescapeDataString(f[2]);
					int n;
					if (f[0] == "i" && int.TryParse(value, out n)) values[key] = n;
					else if (f[0] == "s") values[key] = value;
				}
				return values;
			}
		}

		// Drops what was read, so the next read takes the file again (EnginePlayer.ReloadPrefs).
		internal static void Reload()
		{
			values = null;
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> kv in Values)
				lines.Add((kv.Value is int ? "i" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value.ToString()));
			File.WriteAllLines(Path.Combine(folder, FileName), lines);
		}
	}
}
