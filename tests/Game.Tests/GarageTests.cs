/*
 * Tests the Garage through Behind logins against a GameServer by tapping its objects and dialogs.
 * The results are checked both on screen and in the server's Account. The later tests call
 * UnitSpec, csUpgradeSkillDialog and csSkinDialog more directly. Tap waits until csGame no longer
 * waits for a reply, so Account values the server changed can be asserted right after it. Research
 * tests set the static csGameHelper.MARKET to 200 and put back 4 in finally, so that later tests
 * see the usual market. Tests that read spec levels pass a GameServer of Revision 6.
 */
using System;
using LocalServer;
using UnityEngine;
using Xunit;

// Jobs 8 to 13: the Garage scene as the example sets it up, behind the check (Behind), through taps on
// its objects and its dialogs; then UnitSpec's rules and the branches the jobs rest on.
[Collection("Game")]
public class GarageTests
{
	/// <summary>
	/// These exp values set player.Level. For example, LEVEL3 makes the header show "3".
	/// </summary>
	const int LEVEL3 = 1000, LEVEL10 = 12500, LEVEL15 = 49900, LEVEL20 = 189000;	// exp (player.Level)

	static T Shown<T>() where T : UnityEngine.Object
	{
		return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
	}

	// Taps the object (or its child at path) and plays the frames of the touch and of a reply it asked for.
	static void Tap(Component c, string path = null)
	{
		// A null path taps the component's own object; otherwise the child at that relative path
		// is tapped. A hidden or missing child fails with its path rather than with a null
		// reference.
		Transform t = path == null ? c.transform : c.transform.Find(path);
		Assert.True(t != null && t.gameObject.activeInHierarchy, "not shown: " + path);
		Assert.True(EnginePlayer.Tap(t.gameObject));
		// The touch frames come first, then polling until any reply has arrived, then two more
		// frames so the screen updates from that reply.
		EnginePlayer.Run(3f / 30f);
		Assert.True(Behind.Until(delegate() { return !csGame.theGame.IsWaiting(); }));
		EnginePlayer.Run(2f / 30f);
	}

	// The button of that id on the newest message box.
	static csSimpleButton PopupButton(int id)
	{
		// The last entry of csDialog.Popup is the newest box. The result is null when no button
		// has that id.
		foreach (csSimpleButton b in csDialog.Popup[csDialog.Popup.Count - 1].GetComponentsInChildren<csSimpleButton>())
			if (b.id == id) return b;
		return null;
	}

	// The Garage's skill slot (a toggle) or research button of that skill.
	static csSimpleButton Slot(int id)
	{
		// Skill toggles and research buttons share rootSkill and are told apart by id: 1000 +
		// skill for toggles, 2000 + skill for research. Hidden ones are skipped, so the result is
		// null when the slot is not shown.
		foreach (csSimpleButton b in csGarage.theGarage.rootSkill.GetComponentsInChildren<csSimpleButton>())
			if (b.id == id && b.gameObject.activeSelf) return b;
		return null;
	}

	static csSimpleTrigger Toggle(csUnitBase.Skill skill)
	{
		// A null from Slot passes through the cast, which lets tests assert that a toggle is
		// absent.
		return (csSimpleTrigger)Slot(1000 + (int)skill);
	}

	static string Aux(csUnitBase unit)
	{
		return unit.typeAux[0] + "," + unit.typeAux[1];
	}

	// The wheel's angle that brings the unit to the front, as csGarage turns it.
	static float FrontAngle(csUnitBase unit)
	{
		Vector3 v = unit.transform.localPosition;
		// Height is dropped, and LookRotation gives the unit's yaw on the wheel. For a unit at
		// local (1, 0, 0) the yaw is 90, so the wheel angle is 90.
		return 180 - Quaternion.LookRotation(new Vector3(v.x, 0, v.z)).eulerAngles.y;
	}

	// A player of market 200 (research on) with MZ at level 10 of its own, Rush and Mine equipped.
	static void Researcher(Account a)
	{
		a.Avatar = 0x401;
		// The mech item carries LEVEL10 as its own exp, and its spec of 27 '0' characters has
		// every level at 0.
		a.Items.Add(new OwnedItem(0, 0x401, LEVEL10, new string('0', 27)));
	}

	static csUpgradeSkillDialog OpenResearch(csUnitBase.Skill skill)
	{
		// Opens the research dialog through the skill's research button, id 2000 + skill.
		Tap(Slot(2000 + (int)skill));
		return Shown<csUpgradeSkillDialog>();
	}

	static string ResearchText(int n)
	{
		// RD_PROGRESS holds the research states separated by '/'.
		return csText.get(csText.Type.RD_PROGRESS).Split('/')[n];
	}

	[Fact]
	public void WheelHeaderStarterMechAndLevelUpRewards()		// job 8
	{
		using (Behind b = new Behind(delegate(Account a) { a.Exp = LEVEL3; })) {
			csGarage g = csGarage.theGarage;
			// Exp of LEVEL3 with nothing rewarded yet queues one reward box per level passed.
			Assert.Equal(500, b.Account.Gold);					// the starter mech, 500 of the 1000 gold
			Assert.Equal(0x401, b.Account.Avatar);				// MZ with Rush and Mine
			Assert.Equal(csUnitBase.Type.MZ, g.unitFocused.unitTag);
			Assert.Equal(new string[] { "3", "Guest" + b.Account.RID, "500 G", "0 MS", "Asia", "MZ" },
				new string[] { g.msLevel.strText, g.msUserName.strText, g.msGold.strText, g.msElroRo.strText, g.msServer.strText, g.unitinfo.txtName.strText });

			int nType = csGarage.nRoomType;
			Tap(g.UIMapSelect);
			// Each tap on the map selector moves the room type on by one modulo 3. The selector's
			// texture is named after the new type.
			Assert.Equal((nType + 1) % 3, csGarage.nRoomType);
			Assert.Equal(csGarage.nRoomType.ToString(), g.UIMapSelect.renderer.material.mainTexture.name);

			// Each tap confirms the newest reward box: 500 + 200 + 400 gives the 1100 asserted
			// below.
			Tap(PopupButton(0));								// level 2: 200 gold
			Tap(PopupButton(0));								// level 3: 400 gold
			Assert.Empty(csDialog.Popup);
			Assert.Equal(1100, b.Account.Gold);
			Assert.Equal(3, b.Account.RewardedLevel);
			Assert.Equal("1,100 G", g.msGold.strText);

			Tap(g.tWheel, "NK");
			EnginePlayer.Run(1.5f);
			Assert.Equal(csUnitBase.Type.NK, g.unitFocused.unitTag);
			// The angle must match to two decimal places once the wheel has turned for 1.5 s.
			Assert.Equal(0, Mathf.DeltaAngle(g.tWheel.eulerAngles.y, FrontAngle(g.unitFocused)), 2);

			Camera cam = Camera.main;
			// A drag across the pad below the wheel spins it. After release it settles with some
			// other unit in front.
			EnginePlayer.TouchBegin(cam.WorldToScreenPoint(new Vector3(-3, -3.3f, 12)));	// the pad under the wheel
			EnginePlayer.TouchMove(cam.WorldToScreenPoint(new Vector3(3, -3.3f, 12)));
			EnginePlayer.Run(0.5f);
			EnginePlayer.TouchEnd(cam.WorldToScreenPoint(new Vector3(3, -3.3f, 12)));
			Assert.True(Behind.Until(delegate() { return Mathf.DeltaAngle(g.tWheel.eulerAngles.y, FrontAngle(g.unitFocused)) == 0; }));
			Assert.NotEqual(csUnitBase.Type.NK, g.unitFocused.unitTag);

			// For this drag the only check is that the dragger stops dragging after release.
			Vector2 off = cam.WorldToScreenPoint(new Vector3(3, 6, 12));		// a drag that leaves the pad ends where the finger lifts
			EnginePlayer.TouchBegin(cam.WorldToScreenPoint(new Vector3(-3, -3.3f, 12)));
			EnginePlayer.TouchMove(off);
			EnginePlayer.Run(0.5f);
			EnginePlayer.TouchEnd(off);
			Assert.True(Behind.Until(delegate() { return !g.tWheel.GetComponent<csSimpleDragger>().isDragging(); }));
		}
	}

	[Fact]
	public void SkillSlotsHoldTwoSkillsAndALockedMechIsEnabled()		// job 9
	{
		// RewardedLevel equal to the level keeps reward boxes from covering the skill slots.
		using (Behind b = new Behind(delegate(Account a) { a.Exp = LEVEL10; a.RewardedLevel = 10; a.Gold = 4000; })) {
			csGarage g = csGarage.theGarage;
			Assert.True(Toggle(csUnitBase.Skill.Rush).bTrigger && Toggle(csUnitBase.Skill.Mine).bTrigger);
			Assert.True(Toggle(csUnitBase.Skill.AreaSlow).bEnable);	// four slots at level 10
			Assert.False(Toggle(csUnitBase.Skill.ConfuseShot).bEnable);

			// Turning Rush off empties its slot. Cloaking then fills that empty slot, and the
			// saved avatar changes with the skills.
			Tap(Toggle(csUnitBase.Skill.Rush));						// off
			Assert.Equal("None,Mine", Aux(g.unitFocused));
			Tap(Toggle(csUnitBase.Skill.Cloaking));
			Assert.Equal("Cloaking,Mine", Aux(g.unitFocused));
			Assert.Equal(0x407, b.Account.Avatar);
			Assert.Equal("MZ_Cloaking.ogv", g.mmtSkill[0].Path);
			// With both slots full, a third skill replaces the pair.
			Tap(Toggle(csUnitBase.Skill.AreaSlow));					// a third: it alone stays
			Assert.Equal("AreaSlow,None", Aux(g.unitFocused));
			Assert.Equal(0x6, b.Account.Avatar);

			Tap(g.tWheel, "NK");
			EnginePlayer.Run(1.5f);
			// NK is not yet enabled, so focusing it opens the enable dialog with its 3000 gold
			// price.
			csEnableMechDialog enable = Shown<csEnableMechDialog>();
			Assert.Contains("3000", enable.msMsg.strText);
			Tap(enable, "Enable");
			EnginePlayer.Run(1f);
			Assert.Null(Shown<csEnableMechDialog>());
			Assert.Equal(500, b.Account.Gold);
			Assert.Equal(0x1000801, b.Account.Avatar);				// NK with Rush and Nuke
			Assert.True(Toggle(csUnitBase.Skill.Nuke).bTrigger);

			Tap(Toggle(csUnitBase.Skill.AreaAttackBoost));			// the fifth slot (locked), over MZ behind the wheel
			EnginePlayer.Run(1.5f);
			Assert.Equal(csUnitBase.Type.NK, g.unitFocused.unitTag);
		}
	}

	[Fact]
	public void StatsRiseWithinTechPointsAndTheSpecIsSaved()		// job 10
	{
		GameServer server;
		// The server is kept so that a second login on the same udid finds the same account. Level
		// 3 gives two tech points.
		using (Behind b = new Behind(delegate(Account a) { a.Exp = LEVEL3; a.RewardedLevel = 3; a.Gold = 5500; }, "udid-behind", new GameServer { Revision = 6 })) {
			server = b.Server;										// a server from before skins alone raised stats
			Tap(GameObject.Find("Upgrade").transform);
			csUpgradeMechDialog d = Shown<csUpgradeMechDialog>();
			// The AP ratio is taken before any change, so the chart's growth can be compared
			// afterwards.
			float apChart = d.hexaSpec.ratio[0];
			Tap(d, "AP/Plus");
			Tap(d, "AP/Plus");
			// With both points on AP, HP's Plus is refused and HP stays at Lv.0.
			Tap(d, "HP/Plus");										// both tech points of level 3 are spent
			Assert.Equal("Lv.0", d.transform.Find("HP/Value").GetComponent<csMsText>().strText);
			// Taking one AP level back frees a point for HP. That leaves AP 1 and HP 1, two
			// upgrades, shown as "MZ+2" and saved as "110000…".
			Tap(d, "AP/Minus");
			Tap(d, "HP/Plus");
			Assert.Equal("MZ+2", d.msTitle.strText);
			Assert.Equal(string.Format(csText.get(csText.Type.GARAGE_UNIT_UPGRADEINFO), 2, 2, 2000), d.msMsg.strText);
			Assert.True(d.hexaSpec.ratio[0] > apChart);

			Tap(d, "OK");
			Assert.True(Behind.Until(delegate() { return Shown<csUpgradeMechDialog>() == null; }));
			Assert.Equal(3000, b.Account.Gold);
			Assert.Equal("3,000 G", csGarage.theGarage.msGold.strText);
			Assert.StartsWith("110000", b.Account.Item(0).Info);
		}
		// FindAccount matches the udid, so this login reuses the account and loads the saved spec.
		using (new Behind(null, "udid-behind", server)) {			// the next login brings it back, skills too
			Assert.Equal("MZ+2", csGarage.theGarage.unitFocused.name);
			Assert.Equal("Rush,Mine", Aux(csGarage.theGarage.unitFocused));
		}
	}

	[Fact]
	public void ResearchIsFinishedWithMSThenTheSkillIsUpgraded()		// job 11
	{
		csGameHelper.MARKET = 200;
		try {
			using (Behind b = new Behind(delegate(Account a) { Researcher(a); a.MS = 120; a.Gold = 3000; }, "udid-behind", new GameServer { Revision = 6 })) {
				Account bob = b.Server.NewAccount("udid-bob");
				// The helper's mail marks the first research step done. That is why progress shows
				// step 0 on and the other two off.
				b.Server.NewMail(bob.RID, b.Account.RID, 201, 0 << 16 | 2, "");	// Bob helped with MZ's Cloaking
				csUpgradeSkillDialog d = OpenResearch(csUnitBase.Skill.Cloaking);
				Assert.Equal(ResearchText(1), d.msResarchInfo.strText);
				Assert.Equal("0on,1off,2off", string.Join(",", Array.ConvertAll(d.tResearchProgress, delegate(Transform t) { return t.renderer.material.mainTexture.name; })));

				// Two steps remain at 50 MS each. Confirming takes 120 down to 20.
				Tap(d, "Research/Complete");
				Assert.Contains("100", csDialog.Popup[0].msMsg.strText);	// two steps left, 50 MS each
				Tap(PopupButton(0));
				Assert.Equal(20, b.Account.MS);
				Assert.Equal("20 MS", csGarage.theGarage.msElroRo.strText);
				Assert.NotNull(Toggle(csUnitBase.Skill.Cloaking));			// the slot can be equipped now
				Assert.True(d.uiUpgrade.activeSelf);

				// One Power level costs 1000 gold, so 3000 becomes 2000.
				Tap(d, "Upgrade/Power/Plus");
				Tap(d, "Upgrade/OK");
				Assert.True(Behind.Until(delegate() { return b.Account.Gold == 2000; }));
				// A skill's power level sits in Info at Power_0 plus the skill's index.
				Assert.Equal('1', b.Account.Item(0).Info[(int)UnitSpec.Spec.Power_0 + csGarage.GetSkillIndex(0, d.GetSkill())]);
			}
		} finally {
			csGameHelper.MARKET = 4;
		}
	}

	[Fact]
	public void FriendsAreAskedToHelpWithResearch()		// job 12
	{
		csGameHelper.MARKET = 200;
		try {
			using (Behind b = new Behind(Researcher)) {
				// With no friends, Ask shows a top-most box. Its button 0 closes that box and
				// TechWorks together.
				Tap(OpenResearch(csUnitBase.Skill.Cloaking), "Research/Ask");	// no friends: a top-most box over TechWorks
				Tap(Array.Find(Shown<csTopmostDialog>().GetComponentsInChildren<csSimpleButton>(), delegate(csSimpleButton x) { return x.id == 0; }));
				Assert.False(Shown<csTechWorks>());								// its OK closes both

				Account ann = b.Server.NewAccount("udid-ann"), bob = b.Server.NewAccount("udid-bob");
				ann.Name = "Ann";
				bob.Name = "Bob";
				// One account has a help mail, so its row shows the helping state. The other row
				// still offers Go.
				b.Server.NewMail(bob.RID, b.Account.RID, 201, 2, "");
				Tap(OpenResearch(csUnitBase.Skill.Cloaking), "Research/Ask");
				csTechWorks works = Shown<csTechWorks>();
				csTechWorkLine[] rows = works.viewTFMember.document.GetComponentsInChildren<csTechWorkLine>();
				Assert.Equal("Ann,Bob", rows[0].txtName.strText + "," + rows[1].txtName.strText);
				string[] states = csText.get(csText.Type.RR_TYPE).Split('/');
				Assert.Equal(states[1], rows[1].txtWhere.strText);				// Bob is helping
				Assert.True(rows[0].btnGo.gameObject.activeSelf);

				// Go sends the first row's account a mail of type 200 with the skill as its param,
				// and marks the row as asked.
				Tap(rows[0].btnGo);
				Assert.Equal(states[0], rows[0].txtWhere.strText);				// asked, waiting
				Assert.False(rows[0].btnGo.gameObject.activeSelf);
				Assert.True(b.Server.Mails.Exists(delegate(LocalServer.Mail m) { return m.FromRID == b.Account.RID && m.ToRID == ann.RID && m.Type == 200 && m.Param == 2; }));
			}
		} finally {
			csGameHelper.MARKET = 4;
		}
	}

	[Fact]
	public void AnOwnedSkinIsApplied()		// job 13
	{
		// Items 7200 and 7205 are owned skins. Next moves the dialog from one to the other.
		using (Behind b = new Behind(delegate(Account a) {
			a.Avatar = 0x401;
			a.Items.Add(new OwnedItem(0, 0x401, 0, new string('0', 27)));
			a.Items.Add(new OwnedItem(7200, 1, 0, ""));
			a.Items.Add(new OwnedItem(7205, 1, 0, ""));
		})) {
			csUnitBase mz = csGarage.theGarage.unitFocused;
			csSkinDialog d = (csSkinDialog)csSkinDialog.Create(csGarage.theGarage, mz);		// as a caller would: no Garage button opens it
			EnginePlayer.Run(0.1f);
			Tap(d, "Next");
			Assert.Equal("Desert", d.msTitle.strText);
			Assert.Equal(csSkinDialog.MakeReadableString("AbBb"), d.msMsg.strText);
			// Applying writes skin 1 as the last spec character and costs no gold. It gives one
			// bonus level on AP: 1 + 0.05 = 1.05.
			Tap(d, "Apply");
			Assert.Null(Shown<csSkinDialog>());
			Assert.Equal("000000000000000000000000001", b.Account.Item(0).Info);
			Assert.Equal(1000, b.Account.Gold);
			Assert.Equal("7205", mz.matDefault.name);
			Assert.Equal(1.05f, mz.spec.GetTotal(UnitSpec.Spec.AP), 4);
		}
	}

	[Fact]
	public void SpecStringGivesLevelsTotalsPricesAndComesBack()
	{
		// The shop list is cleared and a single skin entry is added, so skin lookups see only this
		// data.
		csItemHelper.sellings.Clear();
		csItemHelper.AddInfo(new ShopItem(7206, 2000, 0, 0, false, csLocaleString.Make("en|Desert"), csLocaleString.Make("AbBbSa"), 5));
		// The groups have 6 + 6 + 6 + 8 + 1 = 27 characters, the same length as the all-'0' specs
		// used in the Garage tests.
		string str = "310000" + "100000" + "200000" + "00000000" + "1";		// AP 3, HP 1, first skill 1 / 2, skin 1
		UnitSpec s = new UnitSpec();
		s.Parse(csUnitBase.Type.NK, str, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);

		Assert.Equal(new int[] { 3, 1, 1, 2 }, new int[] { s.GetOrgLevel(UnitSpec.Spec.AP), s.GetOrgLevel(UnitSpec.Spec.HP), s.GetOrgLevel(UnitSpec.Spec.Skll_1_Cool), s.GetOrgLevel(UnitSpec.Spec.Skll_1_Power) });
		Assert.Equal(7205, s.GetSkinItemID());
		Assert.Equal(new int[] { 1, 1, 2 }, new int[] { s.GetSkinBonusLevel(UnitSpec.Spec.AP), s.GetSkinBonusLevel(UnitSpec.Spec.HP), s.GetSkinBonusLevel(UnitSpec.Spec.ExpAccel) });
		// AP has 3 own levels plus 1 skin level: 1 + 0.05 × 4 = 1.2. ExpAccel has 2 skin levels: 1
		// + 0.05 × 2 = 1.1.
		Assert.Equal(1.2f, s.GetTotal(UnitSpec.Spec.AP), 4);				// 5 % a level, skin levels too
		Assert.Equal(1.1f, s.GetTotal(UnitSpec.Spec.ExpAccel), 4);
		// Mech points are AP 3 + HP 1 = 4, and skill points are 1 + 2 = 3. Together they make the
		// 7 upgrades that NameTag shows as "+7".
		Assert.Equal(new int[] { 4, 3, 7 }, new int[] { s.UsedSkillPoint(true), s.UsedSkillPoint(false), s.UpgradedCount });
		Assert.Equal("+7", s.NameTag());
		// The next AP level is the 4th, so it costs 1000 × 4. The total sums 1000 × level over
		// every level held: 1 + 2 + 3 for AP, 1 for HP, 1 for cool and 1 + 2 for power.
		Assert.Equal(4000, s.GetNextUpgradePrice(UnitSpec.Spec.AP));		// 1000 a level
		Assert.Equal(6000 + 1000 + 1000 + 3000, s.GetTotalPrice());
		Assert.Equal(str, s.ToString());

		// The copy has its own levels, so updating it leaves AP at 3 in the original.
		UnitSpec copy = new UnitSpec(s);
		copy.Update(UnitSpec.Spec.AP, 1);
		Assert.Equal(3, s.GetOrgLevel(UnitSpec.Spec.AP));
		// AP is raised to 4 on the copy. Item 7200 sets the skin back to 0, the last character.
		copy.SetSkinType(7200, "");
		Assert.Equal("41", copy.ToString().Substring(0, 2));
		Assert.Equal('0', copy.ToString()[26]);

		// A short string is padded with level 0 to the full 27 characters when written back.
		s.Parse(csUnitBase.Type.MZ, "2", UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);	// missing entries are level 0
		Assert.Equal("2" + new string('0', 26), s.ToString());
		Assert.Equal(string.Empty, new UnitSpec().NameTag());
	}

	[Fact]
	public void SkillDialogCountsTheChargesTheMechGets()
	{
		UnitSpec s = new UnitSpec();
		// Power level 6 at 5 % a level gives 1 + 0.05 × 6 = 1.3.
		s.Parse(csUnitBase.Type.MZ, "000000" + "000000" + "060000", UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);	// Mine's power 1.3
		csUpgradeSkillDialog d = (csUpgradeSkillDialog)csUpgradeSkillDialog.Create(0, s);
		d.SetSkill(csUnitBase.Skill.Mine);
		Assert.Contains(string.Format(csText.get(csText.Type.GARAGE_UNITSKILLINFO).Split('/')[2], 6), d.GetSkillStat());	// 3 + 3, as csUnitBase gives
	}

	[Fact]
	public void ShortGoldRefusesTheSpec()
	{
		// A new account keeps 500 gold after the starter mech.
		using (Behind b = new Behind(delegate(Account a) { a.Exp = LEVEL3; a.RewardedLevel = 3; }, "udid-behind", new GameServer { Revision = 6 })) {
			Tap(GameObject.Find("Upgrade").transform);
			csUpgradeMechDialog d = Shown<csUpgradeMechDialog>();
			Tap(d, "AP/Plus");
			// AP 1 and AP 2 cost 1000 + 2000.
			Tap(d, "AP/Plus");										// 3000 gold, 500 left
			// The server refuses, so neither the gold nor the spec string changes.
			Tap(d, "OK");
			Assert.True(Behind.Until(delegate() { return csDialog.Popup.Count > 0; }));
			Assert.Equal(csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY), csDialog.Popup[0].msMsg.strText);
			Assert.Equal(500, b.Account.Gold);
			Assert.Equal(new string('0', 27), b.Account.Item(0).Info);
		}
	}

	[Fact]
	public void ShortMSLeavesTheResearchUnfinished()
	{
		csGameHelper.MARKET = 200;
		try {
			// 149 MS is one short of the price, so the research stays open and the Cloaking toggle
			// stays hidden.
			using (Behind b = new Behind(delegate(Account a) { Researcher(a); a.MS = 149; })) {
				Tap(OpenResearch(csUnitBase.Skill.Cloaking), "Research/Complete");
				Tap(PopupButton(0));										// 150 MS for three steps
				Assert.Equal(csText.get(csText.Type.GARAGE_NOT_ENOUGH_ELRORO), csDialog.Popup[0].msMsg.strText);
				Assert.Equal(149, b.Account.MS);
				Assert.Null(Toggle(csUnitBase.Skill.Cloaking));
			}
		} finally {
			csGameHelper.MARKET = 4;
		}
	}

	[Fact]
	public void TheSixthSkillsResearchIsAsked()
	{
		csGameHelper.MARKET = 200;
		try {
			using (Behind b = new Behind(delegate(Account a) {
				a.Avatar = 0x401;
				// Level 20 exp opens all six slots, including LockDownShot's.
				a.Items.Add(new OwnedItem(0, 0x401, LEVEL20, new string('0', 27)));	// six slots
			})) {
				Account ann = b.Server.NewAccount("udid-ann");
				// Param 5, where Cloaking used 2, points the help at the sixth skill. The research
				// shows as one step in.
				b.Server.NewMail(ann.RID, b.Account.RID, 201, 5, "");
				Assert.Equal(ResearchText(1), OpenResearch(csUnitBase.Skill.LockDownShot).msResarchInfo.strText);
			}
		} finally {
			csGameHelper.MARKET = 4;
		}
	}

	[Fact]
	public void SkillHintCountsTheLastOpenSkill()
	{
		UnitSpec s = new UnitSpec();
		// Level 15 gives 17 tech points against 16 spent, which leaves one for the fifth skill.
		// The login is needed only so the dialog can read the player's level.
		s.Parse(csUnitBase.Type.MZ, "000000" + "222200" + "222200", UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);	// 16 spent on the first four
		using (new Behind(delegate(Account a) { a.Exp = LEVEL15; }, "udid-behind", new GameServer { Revision = 6 }))	// five skills open, 17 tech points
			Assert.True(csUpgradeSkillDialog.IsUpgradeAvailable(csUnitBase.Type.MZ, s));
	}
}
