// Stand-in for the game's server: marks a static method void (PageRequest) as the handler of a page.
using System;

namespace LocalServer;

/// <summary>
/// [Page("ACC_LogIn")] answers "ACC_LogIn.asp?..."; [Page("MC_ITEM_Update?W=0")] answers only the
/// requests whose first argument is W=0 (tried before the bare name).
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class PageAttribute : Attribute
{
	public readonly string Key;

	public PageAttribute(string key)
	{
		Key = key;
	}
}
