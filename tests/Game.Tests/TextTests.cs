/*
 * Tests that text tables, locale choice, composite strings, prices, line wrapping and text-free
 * bounds behave across languages. Each test gets a fresh csGame on a new GameObject, and Dispose
 * restores the previous one and sets the locale back to ko, so global state doesn't leak into
 * other tests in the shared "Game" collection. ChooseLanguage mimics the host: it sets the
 * language string and reloads options, which picks the locale.
 */
using System;
using UnityEngine;
using Xunit;

// Job 32: texts in every language, through csText, csLocale, csLocaleString and csMsText.
[Collection("Game")]
public class TextTests : IDisposable
{
	/// <summary>
	/// Captured at construction so Dispose can put the static game back.
	/// </summary>
	readonly csGame oldGame = csGame.theGame;

	public TextTests()
	{
		csGame.theGame = new GameObject("Game").AddComponent<csGame>();
	}

	public void Dispose()
	{
		csGame.theGame = oldGame;
		csLocale.setLocale(csLocale.language.ko);
	}

	static void ChooseLanguage(string strLanguage)
	{
		csGame.theGame.LANGUAGE = strLanguage;
		// The tests rely on this reload to derive the locale from LANGUAGE, as
		// LanguageFromHostPicksTable checks.
		csOptionsDialog.load();
	}

	[Fact]
	public void EveryTextReadsInEveryLanguage()
	{
		foreach (csLocale.language loc in Enum.GetValues(typeof(csLocale.language)))
		{
			csLocale.setLocale(loc);
			// Walks every enum value from 0 through OPT_REDEEM, so it assumes the values in that
			// range are contiguous.
			for (csText.Type t = 0; t <= csText.Type.OPT_REDEEM; t++)
				Assert.NotNull(csText.get(t));
		}
	}

	[Theory]
	[InlineData("ko", csLocale.language.ko, "시작")]
	[InlineData("ja", csLocale.language.ja, "開始")]
	[InlineData("zh-CN", csLocale.language.zh_cn, "开始")]
	[InlineData("in", csLocale.language.IN, "Mulai")]
	[InlineData("", csLocale.language.en, "Start")]
	public void LanguageFromHostPicksTable(string strLanguage, csLocale.language loc, string strStart)
	{
		ChooseLanguage(strLanguage);
		Assert.Equal(loc, csLocale.getLocale());
		Assert.Equal(strStart, csText.get(csText.Type.GAME_START));
	}

	[Fact]
	public void CompositeTextShowsCurrentLanguageOrFirst()
	{
		// Pieces are separated by "/" and tagged "language|text"; ja has no piece, so the first
		// (en) is shown.
		csLocaleString ls = csLocaleString.Make("en|Watch Ads/ko|동영상 광고");
		ChooseLanguage("ko");
		Assert.Equal("동영상 광고", ls.ToString());
		ChooseLanguage("ja");
		Assert.Equal("Watch Ads", ls.ToString());
		// A piece with an empty tag still yields its text.
		Assert.Equal("+50 G", csLocaleString.Make("|+50 G").ToString());
	}

	[Fact]
	public void PriceByLanguage()
	{
		int won = csGame.InAppParam[0, 0];
		ChooseLanguage("ko");
		Assert.Equal(1100f, csLocale.GetLocaleMoney(won));
		ChooseLanguage("ja");
		Assert.Equal(100f, csLocale.GetLocaleMoney(won), 3);
		ChooseLanguage("es");
		Assert.Equal(0.99f, csLocale.GetLocaleMoney(won), 3);
		// The shown price is one cent below MoneyRate() times the won price, e.g. 0.99 rather than
		// 1.00.
		Assert.Equal(csLocale.GetLocaleMoney(won) + 0.01f, (float)(csLocale.MoneyRate() * won), 3);
	}

	[Fact]
	public void EachTableHoldsTheRightTextInItsSlot()
	{
		csLocale.setLocale(csLocale.language.ja);
		Assert.StartsWith("Skin", string.Format(csText.get(csText.Type.SHOP_WARN_RESET), "Skin", "MZ"));
		Assert.Contains("+20G", string.Format(csText.get(csText.Type.GARAGE_LEVELUP), 20, 3));
		csLocale.setLocale(csLocale.language.de);
		Assert.DoesNotContain("{0", csText.get(csText.Type.OPT_RESTART_INFO));
		csLocale.setLocale(csLocale.language.zh_cn);
		Assert.Equal("客户登录", csText.get(csText.Type.GUEST_LOGIN));
		foreach (csLocale.language loc in new[] { csLocale.language.zh_cn, csLocale.language.zh_tw })
		{
			csLocale.setLocale(loc);
			Assert.DoesNotContain("解", csText.get(csText.Type.FR_INVITE_ROOM_LOCK));
			Assert.Contains("解", csText.get(csText.Type.FR_INVITE_ROOM_UNLOCK));
		}
	}

	[Fact]
	public void AutoLineFeedWrapsAtSpaceThenCutsLongWord()
	{
		csLocale.setLocale(csLocale.language.en);
		Assert.Equal("the quick \nbrown fox \njumps \nover the \nlazy dog", csMsText.AutoLineFeed("the quick brown fox jumps over the lazy dog", 5));
		// A run with no space to break at is cut mid-word.
		Assert.Equal("aaaaaaaaaaaaaaaa \nbbbbbbbbbbbbbbbbbbbb\nbbbbbbbbbbbbbbbbbbbbb\nbbbb", csMsText.AutoLineFeed("aaaaaaaaaaaaaaaa " + new string('b', 45), 10));
	}

	// Lists and scroll views measure their rows without the rows' texts.
	[Fact]
	public void RowBoundsLeaveTextsOut()
	{
		GameObject row = new GameObject("Row"), panel = new GameObject("Panel"), text = new GameObject("Text");
		row.AddComponent<csMsText>();
		panel.AddComponent<Renderer>();
		text.AddComponent<Renderer>();
		text.AddComponent<csMsText>();
		panel.transform.parent = text.transform.parent = row.transform;
		text.transform.localPosition = new Vector3(5, 0, 0);
		// The size stays one unit, so the text's renderer five units away is left out of the row's
		// bounds.
		Assert.Equal(Vector3.one, csGraphics.GetBounds(row.transform).size);
	}

	[Fact]
	public void LineCountOfShownText()
	{
		csMsText ms = new GameObject("Text").AddComponent<csMsText>();
		ms.UpdateText(string.Empty);
		// Empty text still counts as one line.
		Assert.Equal(1, ms.GetLineCount());
		// With wrapping at 5, the sentence breaks into the same five lines AutoLineFeed gave
		// above.
		ms.posAutoLF = 5;
		ms.UpdateText("the quick brown fox jumps over the lazy dog");
		Assert.Equal(5, ms.GetLineCount());
	}
}
