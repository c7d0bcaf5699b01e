using System;
using System.IO;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 21 to 23: the options dialog opened by the Garage's button 1 behind the check (general,
// graphics and account pages), and the single-page csOptionDialog through its own Create. Each
// test puts the settings it changes back (statics, engine and PlayerPrefs) when it ends.
[Collection("Game")]
public class OptionsTests : IDisposable
{
	readonly bool[] flags = { csMobileHelper.bMusic, csMobileHelper.bEffect, csMobileHelper.bVibration, csGame.bDontStopMode, csGame.bBlockInvitation };
	readonly int market = csGameHelper.MARKET, level = QualitySettings.GetQualityLevel(), textureLimit = QualitySettings.masterTextureLimit, antiAliasing = QualitySettings.antiAliasing;
	readonly AnisotropicFiltering anisotropic = QualitySettings.anisotropicFiltering;
	readonly float fixedDeltaTime = Time.fixedDeltaTime;

	public void Dispose()
	{
		csMobileHelper.bMusic = flags[0];
		csMobileHelper.bEffect = flags[1];
		csMobileHelper.bVibration = flags[2];
		csGame.bDontStopMode = flags[3];
		csGame.bBlockInvitation = flags[4];
		csGameHelper.MARKET = market;
		QualitySettings.SetQualityLevel(level);
		QualitySettings.masterTextureLimit = textureLimit;
		QualitySettings.antiAliasing = antiAliasing;
		QualitySettings.anisotropicFiltering = anisotropic;
		Time.fixedDeltaTime = fixedDeltaTime;
		csOptionsDialog.save();
	}

	static T Shown<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	// Taps the object at that path under root (or root itself) and plays the frames of the touch.
	static void Tap(Component root, string path = null)
	{
		Transform t = path == null ? root.transform : root.transform.Find(path);
		Assert.True(t != null && t.gameObject.activeInHierarchy, "no shown " + path);
		Assert.True(EnginePlayer.Tap(t.gameObject));
		EnginePlayer.Run(3f / 30f);
	}

	// Taps the OnGUI text field that shows text and types into the keyboard it opens.
	static void TypeInField(string text, string typed)
	{
		Assert.True(EnginePlayer.TapGui(text), "no field showing " + text);
		EnginePlayer.Run(2f / 30f);
		Assert.True(EnginePlayer.Type(typed));
		EnginePlayer.Run(2f / 30f);
	}

	// Opens the options with the Garage's button 1 and shows the page of tab (0 general .. 3 credits).
	static csOptionsDialog Open(int tab)
	{
		Tap(GameObject.Find("Options").transform);
		csOptionsDialog dlg = Shown<csOptionsDialog>();
		Assert.NotNull(dlg);
		Tap(dlg.triggers[tab]);
		Assert.True(dlg.tabsRoot[tab].gameObject.activeSelf);
		return dlg;
	}

	static void Close(csOptionsDialog dlg)
	{
		Tap(dlg, "Close");
		Assert.True(Behind.Until(delegate() { return Shown<csOptionsDialog>() == null; }));
	}

	[Fact]
	public void GeneralSettingsHoldAfterARestart()		// job 21
	{
		using (Behind b = new Behind()) {
			csMobileHelper.bMusic = true;
			csMobileHelper.bVibration = false;
			csGame.bBlockInvitation = false;
			b.Account.Server = 0;
			csUnitBase focused = csGarage.theGarage.unitFocused;
			csOptionsDialog dlg = Open(0);
			Tap(dlg, "General/Music");
			Tap(dlg, "General/Vibration");		// over a mech of the wheel: the tap stays on the dialog
			Assert.Same(focused, csGarage.theGarage.unitFocused);
			Assert.Null(Shown<csEnableMechDialog>());
			Tap(dlg, "General/BlockInvite");
			Close(dlg);
			Assert.True(Behind.Until(delegate() { return b.Account.Server == 100; }));	// INFO_Update Type=15: connection 0, +100 blocked

			// A restart: the statics start over and the prefs are read from their file.
			csMobileHelper.bMusic = true;
			csMobileHelper.bVibration = false;
			csGame.bBlockInvitation = false;
			EnginePlayer.ReloadPrefs();
			csOptionsDialog.load();
			Assert.False(csMobileHelper.bMusic);
			Assert.True(csMobileHelper.bVibration);
			Assert.True(csGame.bBlockInvitation);
		}
	}

	// The engine at quality 0 with no texture limit, anti-aliasing or anisotropy, and the prefs saying so.
	static void QualityZero()
	{
		QualitySettings.SetQualityLevel(0);
		QualitySettings.masterTextureLimit = 0;
		QualitySettings.antiAliasing = 0;
		QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
		csGraphicsPage.save();
	}

	[Fact]
	public void QualityPresetAppliesAtOnce()		// job 22
	{
		using (Behind b = new Behind()) {
			QualityZero();
			csOptionsDialog dlg = Open(1);
			Tap(dlg, "Graphics/Quality");			// level 1: texture limit 1, no anti-aliasing, no anisotropy
			Tap(dlg, "Graphics/Anisotropic");
			Tap(dlg, "Graphics/Apply");
			Assert.Equal(1, QualitySettings.GetQualityLevel());
			Assert.Equal(1, QualitySettings.masterTextureLimit);
			Assert.Equal(0, QualitySettings.antiAliasing);
			Assert.Equal(AnisotropicFiltering.Enable, QualitySettings.anisotropicFiltering);
			Assert.Equal(0.03f, Time.fixedDeltaTime);
			Assert.Equal(1, PlayerPrefs.GetInt("Graphics0", -1));
			Assert.Empty(csDialog.Popup);
		}
	}

	[Fact]
	public void AntiAliasingWaitsForARestartWithANotice()
	{
		using (Behind b = new Behind()) {
			QualityZero();
			csOptionsDialog dlg = Open(1);
			Tap(dlg, "Graphics/AntiAliasing");
			Tap(dlg, "Graphics/Apply");
			Assert.Single(csDialog.Popup);
			Assert.Equal(csText.get(csText.Type.OPT_RESTART_INFO), csDialog.Popup[0].msMsg.strText);
			Assert.Equal(0, QualitySettings.antiAliasing);

			EnginePlayer.ReloadPrefs();
			csOptionsDialog.load();
			Assert.Equal(2, QualitySettings.antiAliasing);
		}
	}

	[Fact]
	public void NameChangeReachesTheServer()		// job 23
	{
		using (Behind b = new Behind()) {
			csGameHelper.MARKET = 100;		// Band: the account page has the name field
			csOptionsDialog dlg = Open(2);
			TypeInField(csGame.my.Name, "Pilot");
			Close(dlg);
			Assert.True(Behind.Until(delegate() { return b.Account.Name == "Pilot" && csGame.my.Name == "Pilot"; }));
		}
	}

	[Fact]
	public void TooLongNameIsCutToTenCharactersAndFifteenBytes()
	{
		using (Behind b = new Behind()) {
			csGameHelper.MARKET = 100;
			csOptionsDialog dlg = Open(2);
			TypeInField(csGame.my.Name, "ABCDEFGHIJKLM");
			Assert.Contains("[TextField] ABCDEFGHIJ", EnginePlayer.GuiText);
			TypeInField("ABCDEFGHIJ", "가나다라마바");		// 3 bytes each
			Close(dlg);
			Assert.True(Behind.Until(delegate() { return b.Account.Name == "가나다라마"; }));
		}
	}

	[Fact]
	public void GuestModeKeepsTheGuestName()
	{
		using (Behind b = new Behind()) {
			csGameHelper.MARKET = 100;
			csOptionsDialog dlg = Open(2);
			TypeInField(csGame.my.Name, "Pilot");
			Tap(dlg, "Account/Band/Guest");
			Assert.True(Behind.Until(delegate() { return b.Account.Location == (int)csGame.Location.Log_Out; }));
			Close(dlg);		// sends the page's name again
			Assert.True(Behind.Until(delegate() { return csGame.my.Name == "Guest" + b.Account.RID; }));
			Assert.Equal(csGame.my.Name, b.Account.Name);
			Assert.Equal(csGame.SNS.none, csGame.mySNStype);
		}
	}

	[Fact]
	public void RefusedRedeemCodeIsSentOnceAndShown()
	{
		using (Behind b = new Behind()) {
			StringWriter log = new StringWriter();
			b.Server.LogTo = log;
			csOptionsDialog dlg = Open(2);
			Tap(dlg, "Account/RedeemCode/Box");
			EnginePlayer.Keyboard.wasCanceled = true;		// cancelled: nothing is sent
			EnginePlayer.Keyboard.active = false;
			EnginePlayer.Run(0.5f);
			Tap(dlg, "Account/RedeemCode/Box");
			Assert.True(EnginePlayer.Type("FREE-GOLD"));
			Assert.True(Behind.Until(delegate() { return Shown<csTopmostDialog>() != null; }));
			EnginePlayer.Run(0.5f);
			Assert.Equal("The code FREE-GOLD is not valid.", Shown<csTopmostDialog>().msMsg.strText);
			Assert.Equal(2, log.ToString().Split("ACC_BonusResult.asp?").Length);		// one request
		}
	}

	[Fact]
	public void DeletedAccountIsGoneAndTheGameQuits()		// job 23
	{
		using (Behind b = new Behind()) {
			csOptionsDialog dlg = Open(2);
			Tap(dlg, "Account/GooglePlay/Delete");
			Assert.Single(csDialog.Popup);
			Assert.Equal(csText.get(csText.Type.OPT_GOODBYE_CONFIRM), csDialog.Popup[0].msMsg.strText);
			foreach (csSimpleButton ok in csDialog.Popup[0].GetComponentsInChildren<csSimpleButton>())
				if (ok.id == 0) Tap(ok);
			Assert.True(Behind.Until(delegate() { return EnginePlayer.HasQuit; }));
			Assert.DoesNotContain(b.Account, b.Server.Accounts);
		}
	}

	[Fact]
	public void SinglePageOptionsSaveMusicAndSendTheName()
	{
		using (Behind b = new Behind()) {
			csMobileHelper.bMusic = true;
			csDialog dlg = csOptionDialog.Create(null);
			EnginePlayer.Run(2f / 30f);
			Tap(dlg, "Music");
			TypeInField(csGame.my.Name, "Ace");
			Tap(dlg, "Close");
			Assert.True(Behind.Until(delegate() { return b.Account.Name == "Ace"; }));
			EnginePlayer.ReloadPrefs();
			Assert.Equal(0, PlayerPrefs.GetInt("Music", 1));
		}
	}
}
