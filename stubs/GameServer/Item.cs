// Stand-in for the game's server: one entry of the item catalogue (items.txt beside the server).
using System.Collections.Generic;
using System.IO;

namespace LocalServer;

public class Item
{
	public int Id, Gold, MS, RequiredLevel;
	public int Amount = 1;			// what one purchase adds: uses of a consumable, gold of a gold pack
	public bool Consumable;
	public string Title, Info;

	/// <summary>
	/// One item a line, tab separated: id, gold, MS, consumable (0/1), required level, title, info
	/// ("\n" in the info is a line break), amount (default 1). Blank lines and lines starting with '#' are skipped.
	/// </summary>
	public static List<Item> Load(string path)
	{
		List<Item> items = new List<Item>();
		foreach (string line in File.ReadAllLines(path)) {
			if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
			string[] f = line.Split('\t');
			Item it = new Item();
			it.Id = int.Parse(f[0]);
			it.Gold = int.Parse(f[1]);
			it.MS = int.Parse(f[2]);
			it.Consumable = f[3] == "1";
			it.RequiredLevel = int.Parse(f[4]);
			it.Title = f[5];
			it.Info = f.Length > 6 ? f[6].Replace("\\n", "\n") : "";
			if (f.Length > 7) it.Amount = int.Parse(f[7]);
			items.Add(it);
		}
		return items;
	}
}
