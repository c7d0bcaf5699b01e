// Stand-in for the game's server: one page request (its arguments) and the reply being written (csTextFile layout).
using System;
using System.Collections.Generic;
using System.Text;

namespace LocalServer;

public class PageRequest
{
	public readonly GameServer Server;
	public readonly Session Session;
	public readonly string Page;			// "ACC_LogIn"
	public readonly List<KeyValuePair<string, string>> Args = new List<KeyValuePair<string, string>>();
	readonly StringBuilder reply = new StringBuilder();

	/// <summary>strURL is "Name.asp?a=1&b=2"; values are taken as they are.</summary>
	public PageRequest(GameServer server, Session session, string strURL)
	{
		Server = server;
		Session = session;
		int q = strURL.IndexOf('?');
		string strPage = q < 0 ? strURL : strURL.Substring(0, q);
		Page = strPage.EndsWith(".asp") ? strPage.Substring(0, strPage.Length - 4) : strPage;
		if (q < 0) return;
		foreach (string pair in strURL.Substring(q + 1).Split('&')) {
			if (pair.Length == 0) continue;
			int e = pair.IndexOf('=');
			Args.Add(e < 0 ? new KeyValuePair<string, string>(pair, "") : new KeyValuePair<string, string>(pair.Substring(0, e), pair.Substring(e + 1)));
		}
	}

	public Account Account { get { return Session.Account; } }

	public bool Has(string name) { return Args.Exists(delegate(KeyValuePair<string, string> kv) { return kv.Key == name; }); }

	/// <summary>The argument's value, "" when missing.</summary>
	public string Arg(string name)
	{
		foreach (KeyValuePair<string, string> kv in Args) if (kv.Key == name) return kv.Value;
		return "";
	}

	/// <summary>The argument as an int, 0 when missing or not a number.</summary>
	public int Int(string name)
	{
		int n;
		return int.TryParse(Arg(name), out n) ? n : 0;
	}

	/// <summary>The argument decoded from csTextFile.StringToBase64URLSafe.</summary>
	public string Text(string name)
	{
		string s = Arg(name).Replace('-', '+').Replace('_', '/');
		s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
		try {
			return Encoding.UTF8.GetString(Convert.FromBase64String(s));
		} catch (FormatException) {
			return "";
		}
	}

	/// <summary>"#n a0 a1 ...": scene n (0: a record of the list above).</summary>
	public void Scene(int n, params long[] args)
	{
		reply.Append('#').Append(n);
		foreach (long a in args) reply.Append(' ').Append(a);
		reply.Append('\n');
	}

	public void Record(params long[] args) { Scene(0, args); }

	/// <summary>Body lines of the scene above; a line starting with '#' is sent as "##...".</summary>
	public void Line(string text)
	{
		foreach (string line in text.Split('\n')) reply.Append(line.StartsWith("#") ? "#" + line : line).Append('\n');
	}

	/// <summary>The server-message reply (ASP 117): title, message, buttons "A/B" with their codes (777 update, 888 none, -1 quit).</summary>
	public void Error(string title, string message, string buttons, params long[] codes)
	{
		Scene(1, 117);
		Line(title);
		Scene(10);
		Line(message);
		Scene(11, codes);
		Line(buttons);
	}

	public override string ToString() { return reply.ToString(); }
}
