// Stand-in for the game's server: finds and runs the handler of a page; the handlers live in the Pages*.cs files.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LocalServer;

public static class Pages
{
	static Dictionary<string, MethodInfo> handlers;

	static Pages()
	{
		handlers = new Dictionary<string, MethodInfo>();
		foreach (Type t in typeof(Pages).Assembly.GetTypes())
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				foreach (PageAttribute a in m.GetCustomAttributes(typeof(PageAttribute), false))
					handlers.Add(a.Key, m);
	}

	/// <summary>The reply text to strURL ("Name.asp?..."): its handler's, or a server message for a page nobody answers.</summary>
	public static string Answer(GameServer server, Session session, string strURL)
	{
		PageRequest p = new PageRequest(server, session, strURL);
		MethodInfo m = null;
		if (p.Args.Count > 0) handlers.TryGetValue(p.Page + "?" + p.Args[0].Key + "=" + p.Args[0].Value, out m);
		if (m == null) handlers.TryGetValue(p.Page, out m);

		if (m == null) p.Error("Server", "The page " + p.Page + " is not available.", "OK", 888);
		else if (p.Account == null && p.Page != "ACC_LogIn") p.Error("Server", "Please log in first.", "OK", 888);
		else m.Invoke(null, new object[] { p });
		return p.ToString();
	}
}
