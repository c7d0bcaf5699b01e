using System;

public class csLocale
{
	/// <summary>
	/// Indexed by the language enum order; only the first six languages have a rate, so MoneyRate
	/// uses the US rate for es, pt, ru and IN.
	/// </summary>
	private static double[] fWon2Locale = new double[] {
		1, // KR(WON)
		0.0009090909, // US
		0.0909090909, // JP
		0.000789, // DE
		0.0061, // CN
		0.0009090909 // TW
	};

	public enum language
	{
		ko, en, ja, de, zh_cn, zh_tw, es, pt, ru, IN
	}

	private static language curLoc = language.ko;

	public static void setLocale(language loc)
	{
		curLoc = loc;
	}
	public static language getLocale()
	{
		return curLoc;
	}

	public static language getDefaultLocale() 
	{
		string strLocale = csGame.theGame.LANGUAGE;
		
		// Enum values are assumed to be 0 to count-1 in order, so the loop casts the index back to
		// the enum.
		int numLocales = Enum.GetValues(typeof(csLocale.language)).Length;
		for( int i = 0; i < numLocales; i++ ) 
		{
			string strEnum = ((language)i).ToString();
			strEnum = strEnum.Replace("_", "-");			
			// Compares only the enum name's length against the start of the system language,
			// ignoring case; with no match English is returned.
			if( string.Compare(strEnum, 0, strLocale, 0, strEnum.Length, true) == 0 )
				return (language)i;
		}
		
		return language.en; 
	}

	public static string getLanguage()
	{
		return curLoc.ToString();
	}

	public static double MoneyRate()
	{
		return fWon2Locale[(int)curLoc < fWon2Locale.Length ? (int)curLoc : (int)language.en];
	}

	public static float GetLocaleMoney(int won)
	{
		switch(curLoc) 
		{
		case language.ko:
			return won;
		case language.ja:
			return (float)fWon2Locale[(int)language.ja]*won;
		default:
			// Every language except ko and ja uses the US rate minus 0.01, e.g. 1100 won gives
			// 0.99.
			return (float)(fWon2Locale[(int)language.en]*won-0.01f);		
		}
	}
}
