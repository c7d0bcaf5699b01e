/*
 * Holds text for several languages in one string and returns the entry for csLocale's current
 * language. A composite such as "en|Hello/ja|Hi" is split on '/' into "language|text" entries, and
 * a string with no '|' is kept whole.
 */
using UnityEngine;
using System;

// language에 따라 스트링을 달리하고 싶을때는 이걸 사용
public class csLocaleString
{
	string[] strRaw;

	public csLocaleString(string strComposite)
	{
		if( strComposite != null )
			set(strComposite);
	}

	public static csLocaleString Make(string strComposite)
	{
		if( strComposite == null )
			return null;

		return new csLocaleString(strComposite);
	}

	public void set( string strComposite )
	{
		if( strComposite == null )
		{
			strRaw = null;
			return;
		}

		if( strComposite.Contains("|") )
		{
			strRaw = strComposite.Split('/');
		}
		else
		{
			strRaw = new string[]{strComposite};
		}
	}

	public bool IsEmpty() 
	{
		return strRaw == null || strRaw.Length == 0 || strRaw[0] == string.Empty;
	}

	public override string ToString()
	{
		if( IsEmpty() )
			return string.Empty;

		if( ! strRaw[0].Contains("|") )
		{	// 첫번째가 "|"가 포함되지 않았다는 얘기는 다른언어도 포함되지 않았다는 얘기.
			return strRaw[0];
		}

		foreach( string info in strRaw )
		{
			// Matches by case-insensitive prefix, so the current language "en" matches "en|Hello";
			// with no match, the first entry's text is returned.
			if( info.StartsWith(csLocale.getLanguage(), true, System.Globalization.CultureInfo.InvariantCulture) )
			{
				return info.Split('|')[1];
			}
		}

		return strRaw[0].Split('|')[1]; // 디폴트는 첫번째 언어
	}
}
