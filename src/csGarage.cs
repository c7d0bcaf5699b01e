using System;
using UnityEngine;
using MMT;
/// <summary>
/// Runs the garage screen: a wheel of mech units that turns to bring the focused one to the front,
/// a six-slot skill panel for that mech, upgrade and shop dialogs, and the packed avatar value sent
/// to the server. Focus changes set bResetSkill, LateUpdate eases the wheel to targetY, and
/// OnPosition rebuilds the panel once the wheel arrives.
/// </summary>
public class csGarage : csMobileHelper
{
    public	Camera unitCam;
    public	Transform tWheel;
    public	csUnitBase unitFocused;
        
    public	Transform photo;
    public	Transform level;
    public	csMsText msLevel;
    public	csMsText msUserName;
    public	csMsText msGold;
    public	csMsText msElroRo;
    public	csMsText msCreateRoom;
    public	csMsText msQuickStart;
    public	csMsText msServer;
    public	TextMesh txtGrade;
    public	MobileMovieTexture[] mmtSkill;
    public	csMsText[] msSkill;
    
    private csUpgradeMechDialog dlgUpgrade;
    private csUpgradeSkillDialog dlgUpgradeSkill;
    public csSimpleMotion[] aniButtons;
    public csSimpleColorLerp[] flashButtons;
    public  Transform btnCreateRoom;
    public	Transform btnTestDrive;
    public	Transform UIMapSelect;
    public	Transform UIRoot;
    public	Transform rootSkill;
    public	Transform Xtra;
    /// <summary>
    /// Map choice for new rooms, cycled through 0, 1, 2 by button 101 and used to load the
    /// "imgMap/" texture of the same number.
    /// </summary>
    public	static int	nRoomType = 0;
    public	csHexaInfo hexaSpec;
    
    // Skill Panel
    public	UnityEngine.Object	pfSkill;
    public	UnityEngine.Object	pfResearch;
    /// <summary>
    /// One trigger and one research button per skill column of AvailSkills. ResetSkill creates them
    /// the first time it runs and reuses them afterwards.
    /// </summary>
    private	csSimpleTrigger[]		trigger = new csSimpleTrigger[6];
    private	csSimpleButton[]		research = new csSimpleButton[6];
    /// <summary>
    /// Set whenever the focus or the unit data changes. OnPosition does its rebuild only while this
    /// is true, then clears it.
    /// </summary>
    private	bool	bResetSkill = true;
	
    // Enable Mech Panel
    private	csDialog		dlgAvatarBuy;
    public	csUnitBase[]		units;
    public	csUnitInfo		unitinfo;
    public	csWaitingRoom		wtroom;
    /// <summary>
    /// While this lies in the future, LateUpdate shows a seconds countdown on the enter buttons and
    /// DoAction refuses QuickStart and CreateRoom. Refresh sets it back to MinValue.
    /// </summary>
    public static System.DateTime tmEnterAvail = System.DateTime.MinValue;
    /// <summary>
    /// Set in Start. The purchase callback in CheckInitialMZ reaches the garage through it.
    /// </summary>
    public static csGarage theGarage;
    private	csSimpleDragger dragger;
    
    /// <summary>
    /// Wheel yaw in degrees that LateUpdate turns tWheel toward.
    /// </summary>
    private	float targetY;
    /// <summary>
    /// Rows are indexed by a unit's unitTag cast to int, and columns are the six skill slots. Every
    /// row starts with Rush. The first two columns are the default pair that ResetSkillDefault, and
    /// the cloaking case in UpdateSkillDemo, put into the two equipped slots.
    /// </summary>
    public	static	csUnitBase.Skill[,] AvailSkills = {
        {csUnitBase.Skill.Rush, csUnitBase.Skill.Mine, csUnitBase.Skill.Cloaking, csUnitBase.Skill.AreaSlow, csUnitBase.Skill.ConfuseShot, csUnitBase.Skill.LockDownShot},
        {csUnitBase.Skill.Rush, csUnitBase.Skill.Nuke, csUnitBase.Skill.RapidFire, csUnitBase.Skill.LeaveMeAlone, csUnitBase.Skill.AreaAttackBoost, csUnitBase.Skill.CoolReset},
        {csUnitBase.Skill.Rush, csUnitBase.Skill.Threat, csUnitBase.Skill.ArmorBoost, csUnitBase.Skill.RepairSelf, csUnitBase.Skill.AreaArmorBoost, csUnitBase.Skill.Reflect},
        {csUnitBase.Skill.Rush, csUnitBase.Skill.Scorch, csUnitBase.Skill.RapidFire, csUnitBase.Skill.LeaveMeAlone, csUnitBase.Skill.AreaAttackBoost, csUnitBase.Skill.CoolReset},
        {csUnitBase.Skill.Rush, csUnitBase.Skill.AreaDotRepair, csUnitBase.Skill.MeltDown, csUnitBase.Skill.DropMedKit, csUnitBase.Skill.RemoveBuff, csUnitBase.Skill.AreaShield}
    };

    /// <summary>
    /// Linear scan of the mech's row. It returns the column that holds the skill, or -1 when the
    /// mech has no such skill.
    /// </summary>
    public  static  int GetSkillIndex(int idMech, csUnitBase.Skill skill)
    {
        for(int n = 0; n < 6; n++) {
            if(AvailSkills[idMech, n] == skill) {
                return n;
            }
        }
        return -1;
    }
    public	string	GetFocusedUnitSkillName(int idx)
    {
        // The localized text is '/'-separated and indexed by the Skill enum value, not by the
        // column. Its entries must therefore follow the enum's numbering.
        string[] names = csText.get(csText.Type.GARAGE_UNITSKILL).Split('/');
        return names[(int)AvailSkills[(int)unitFocused.unitTag, idx]];
    }
    private void ResetSkill(csUnitBase unit)
    {
        rootSkill.gameObject.SetActive(true);
        int idMech = (int)unit.unitTag;
        
        Vector3 pos = rootSkill.position;
        // One slot opens per five levels, on top of two base slots. For example, level 7 gives 7/5
        // = 1.4, which truncates to 1, so 3 slots. Level 20 and above reaches 6, and the clamp
        // holds it there.
        int nAvailableSlots = 2+(int)(csItemHelper.GetLevel(unit.unitTag)/5f);
        nAvailableSlots = Mathf.Clamp(nAvailableSlots, 2, 6);

        // Xtra shows the texture of the third packed skill, typeAux[2], which is not chosen in
        // this panel.
        Xtra.renderer.material.mainTexture = (Texture)csControl.texSkills[(int)unit.typeAux[2]];
        for(int n = 0; n < 6; n++) {
            // Lays the slots out in two columns at x = -0.75 and +0.75, with rows 1.5 apart going
            // down. For example, n = 3 gives x = 0.75, y = -1.5.
            Vector3 posTrigger = pos + new Vector3(n%2*1.5f-0.75f, -(n/2)*1.5f, 0);
            if(trigger[n] == null) {
                GameObject newSlot = (GameObject)UnityEngine.Object.Instantiate(pfSkill, posTrigger, Quaternion.identity);
                trigger[n] = newSlot.GetComponent<csSimpleTriggerGlow>();
                trigger[n].handler = this;
                newSlot.transform.parent = rootSkill;//	transform attach for options
                newSlot.transform.localScale = Vector3.one;
            }
            if(research[n] == null) {
                GameObject newSlot = (GameObject)UnityEngine.Object.Instantiate(pfResearch, posTrigger, Quaternion.identity);
                research[n] = newSlot.GetComponent<csSimpleButton>();
                research[n].handler = this;
                newSlot.transform.parent = rootSkill;//	transform attach for options
                newSlot.transform.localScale = Vector3.one;
                // Research buttons start hidden. The state logic below decides per slot which of
                // the pair is visible.
                newSlot.SetActive(false);
            }
            int	idSkill = (int)AvailSkills[idMech, n];
            // Ids are the skill value plus 1000 for triggers and plus 2000 for research buttons.
            // DoAction decodes these ranges, and ClearSlot matches the 1000-based id.
            trigger[n].id = idSkill + 1000;
            research[n].id = idSkill + 2000;
            // Three states. An open slot whose skill is not yet researched shows its research
            // button. A researched one shows an enabled trigger with the skill icon. A slot beyond
            // the level allowance shows a disabled trigger with texSkills[0].
            if(n < nAvailableSlots) {
                if(csGame.theGame.IsAvailSkill(idMech, n) == false) {
                    trigger[n].gameObject.SetActive(false);
                    research[n].gameObject.SetActive(true);
                } else {
                    trigger[n].gameObject.SetActive(true);
                    research[n].gameObject.SetActive(false);
                    trigger[n].bEnable = true;
                    trigger[n].renderer.material.mainTexture = (Texture)csControl.texSkills[idSkill];
                }
            } else {
                trigger[n].gameObject.SetActive(true);
                research[n].gameObject.SetActive(false);
                trigger[n].bEnable = false;
                trigger[n].renderer.material.mainTexture = (Texture)csControl.texSkills[0];
            }
            // A trigger is lit when its skill is in either of the two equipped slots.
            trigger[n].bTrigger =  ((int)unit.typeAux[0] == idSkill || (int)unit.typeAux[1] == idSkill);
        }
    }
    private bool	isAvailableSkill(int newSkill)
    {
        int	unitIndex = (int)unitFocused.unitTag;
        for(int n = 0; n < 6; n++) {
            if(newSkill == (int)AvailSkills[unitIndex, n]) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Called with the clicked trigger's new state. Turning a skill on first clears equipped slots
    /// that hold a skill foreign to this mech or the same skill. It then counts lit triggers and,
    /// if more than two are lit, empties both slots. The new skill goes into the first empty slot.
    /// Turning off empties the matching slot.
    /// </summary>
    private void OnUpdateSkill(int newSkill, bool bOn)
    {
        int nUsing = 0;
        if(isAvailableSkill(newSkill) == true) {
            if(bOn) {
                for(int n = 0; n < 2; n++) {
                    if(isAvailableSkill((int)unitFocused.typeAux[n]) != true || (int)unitFocused.typeAux[n] == newSkill) {
                        ClearSlot(n);
                    }
                }
                for(int n = 0; n < 6; n++) {
                    if(trigger[n].bTrigger) {
                        nUsing++;
                    }
                }
                // Example: slots hold Rush and Mine and the player lights Cloaking. Three triggers
                // are lit, so both slots are cleared and unlit, and Cloaking lands in slot 0 with
                // slot 1 left empty.
                if(nUsing > 2) {
                    ClearSlot(0);
                    ClearSlot(1);
                }
                for(int n = 0; n < 2; n++) {
                    if(unitFocused.typeAux[n] == csUnitBase.Skill.None) {
                        unitFocused.typeAux[n] = (csUnitBase.Skill)newSkill;
                        break;
                    }
                }
            } else {
                for(int n = 0; n < 2; n++) {
                    if((int)unitFocused.typeAux[n] == newSkill) {
                        unitFocused.typeAux[n] = csUnitBase.Skill.None;
                    }                   
                }
            }
            UpdateSkillDemo();
            csGame.theGame.ShowWait(true);
            // Not forced, so the server is contacted only when the packed avatar differs from the
            // current one. The callback hides the wait indicator in both cases.
            UpdateServerAvatar(false, delegate(int result) {
                csGame.theGame.ShowWait(false);
            });
        }
    }
    /// <summary>
    /// Restores the mech's default pair, the first two columns of its row, and forces an avatar
    /// update even when nothing changed.
    /// </summary>
    public	void	ResetSkillDefault()
    {
        for(int n = 0; n < 2; n++) {
            unitFocused.typeAux[n] = AvailSkills[(int)unitFocused.unitTag, n];
        }
        csGame.theGame.ShowWait(true);
        UpdateServerAvatar(true, delegate(int result) {
            csGame.theGame.ShowWait(false);
        });
    }
    private void ClearSlot(int nSlot)
    {
        // The old id is read before the slot is emptied, because the trigger lookup needs it.
        int	idClear = (int)unitFocused.typeAux[nSlot];
        for(int n = 0; n < 6; n++) {
            if(trigger[n].id == idClear + 1000) {
                trigger[n].bTrigger = false;
            }
        }
        unitFocused.typeAux[nSlot] = csUnitBase.Skill.None;
    }
    /// <summary>
    /// With MARKET at 100 or above, the fifth animated button is destroyed before Start runs.
    /// </summary>
    public void Awake()
    {
        if(csGameHelper.MARKET >= 100) {
            UnityEngine.Object.Destroy(aniButtons[4].gameObject);
        }
	}
	/// <summary>
	/// Order matters here. The garage is registered and the units are gathered from the wheel's
	/// children before the default focus is chosen. Skill textures are loaded before Refresh,
	/// because Refresh reaches ResetSkill, which indexes texSkills. nDirty is bumped so that
	/// LateUpdate reloads user and unit data once more.
	/// </summary>
	public override void Start ()
    {
        base.Start();
        theGarage = this;

        csGame.resumeBGM();
        csGameHelper.StopTTS();

        csGame.theGame.ShowWait(false);
        msServer.UpdateText(csGame.servers[csGame.net.idConnection].name);
        if(csGame.nRevision < 3) {
            btnCreateRoom.gameObject.SetActive(false);
            // Moves the test drive button 1.5 units right to take the hidden create-room button's
            // place.
            btnTestDrive.Translate(Vector3.right*1.5f, Space.Self);
            aniButtons[3].gameObject.SetActive(false);
        }
        csNetEventHelper.net = csGame.net;
        units = tWheel.gameObject.GetComponentsInChildren<csUnitBase>();
		csGame.nDirty++;

        csArena.bMyTeam = false;
        ReselectDefault();

        if(csControl.texSkills == null) {
            csControl.texSkills = Resources.LoadAll("imgSkills");
        }
        if(tWheel)
            dragger = tWheel.gameObject.GetComponent<csSimpleDragger>();
        Refresh();

        if (csGameHelper.MARKET < 200) CheckLevelUp();
		CheckInitialMZ();
    }
	
	/// <summary>
	/// If no mech in the wheel is owned, buys item 0 with gold. On success, ResetSkillDefault
	/// equips the default skills, and its callback hides the wait indicator. A negative result
	/// hides the indicator directly.
	/// </summary>
	private void CheckInitialMZ() {
		int nMZ = 0;
		foreach(csUnitBase mech in units) {
			if(csItemHelper.GetItem((int) mech.unitTag) != null) { nMZ++; }
		}
		if(nMZ == 0) {
            csGame.theGame.ShowWait(true);
			csGame.theGame.RequestItemPurchaseWithGold(0, delegate(int idItem) {
				if(idItem >= 0) theGarage.ResetSkillDefault();
                else csGame.theGame.ShowWait(false);
			});
		}
	}
	
    public void ReselectDefault()
    {
        // The top byte of the avatar holds the mech id, as packed by UpdateServerAvatar. For
        // example, 0x02000301 >> 24 = 2.
        int idTarget = csGame.my.Avatar >> 24;
        foreach(csUnitBase unit in units) {
            // With no matching unit, the focus is left as it was.
            if((int)unit.unitTag == idTarget) OnTargetChanged(unit);
        }
    }
    public	string	GetName(csUnitBase.Type type)
    {
        foreach(csUnitBase unit in units) {
            if(unit.unitTag == type) {
                return unit.name;
            }
        }
        return null;
    }

    /// <summary>
    /// Achievements are checked on every call. When the rewarded level lags the current level, a
    /// dialog for the next level is shown. Confirming it reports the level-up and calls this method
    /// again, so one dialog appears per missed level until they match.
    /// </summary>
    public void CheckLevelUp()
    {
        csAchievement.CheckLevel((int)csGame.my.Level());
        csAchievement.CheckSRDHK(csGame.my.SRDHK);
        csAchievement.CheckSpecs();

        if(csGame.nRewardedLevel >= (int)csGame.my.Level()) return;

        string[] strs = csText.get(csText.Type.GARAGE_LEVELUP).Split('/');

        // Two resources for the reward taken from rewarded level 4, 9, 14 and so on, otherwise
        // one, and one fewer from rewarded level 25 up. For example, 4 gives 2 resources and 800
        // gold for level 5, 25 gives 0, and 29 gives 1.
        int nResoruces = ((csGame.nRewardedLevel % 5) == 4) ? 2 : 1;
        if(csGame.nRewardedLevel >= 25) nResoruces--;
        csDialog.Create(this, Vector3.zero,
            string.Format(strs[0], csGame.nRewardedLevel+1),
            string.Format(strs[1], csGame.nRewardedLevel*200, nResoruces), csText.get(csText.Type.OK),
        delegate(int idButton) {        
            csGame.theGame.ShowWait(true);
            csGame.theGame.ReportLevelUp(delegate(int nValue) {
                csGame.theGame.ShowWait(false);
                UpdateUserInfo();
                CheckLevelUp();
            });
            return false;
        });            
        return;
    }
    public	void	UpdateUserInfo()
    {
        // Level is fractional. The integer part is displayed, and the fraction drives the _Ratio
        // shader value. For example, 7.25 shows "7" with a ratio of 0.25.
        float lv = csGame.my.Level();
        msLevel.UpdateText(((int)lv).ToString());
        msUserName.UpdateText(csGame.my.Name);
        level.renderer.material.SetFloat("_Ratio", lv-(int)lv);
        
        txtGrade.text = csGame.my.Grade();
        if(csGame.my.FID != null) {
            // The picture loads asynchronously. The callback stops and resets the material scroll
            // before applying the texture.
            csGame.theGame.LoadPicture(csGame.my.FID,
                delegate(string fid, Texture texture) {
                   photo.GetComponent<csMaterialShift>().SetVelocity(0, 0);
                   photo.GetComponent<csMaterialShift>().SetPos(0, 0);
                   photo.renderer.material.mainTexture = texture;
                });
        }
        // "#,#0" groups thousands and keeps at least one digit. For example, 1234567 gives
        // "1,234,567 G" and 0 gives "0 G".
        msGold.UpdateText(string.Format("{0:#,#0} G", csGame.my.Gold));
        msElroRo.UpdateText(string.Format("{0:#,#0} MS", csGame.my.Purchased));
    }
    /// <summary>
    /// For each owned mech, unpacks the item's nParam into the three skills: byte 0, byte 1 and
    /// byte 2, the same layout as the low 24 bits of UpdateServerAvatar. For example, 0x00030201
    /// yields 1, 2, 3. It then rebuilds the unit's spec, name and effects. Unowned mechs are
    /// hidden.
    /// </summary>
    public	void	UpdateUnits()
    {
        foreach(csUnitBase unit in units) {
            ShopItem item = csItemHelper.GetItem((int)unit.unitTag);
            if(item != null) {
                int	aux = item.nParam;
                unit.typeAux[0] = (csUnitBase.Skill)((aux>>0)&0xFF);
                unit.typeAux[1] = (csUnitBase.Skill)((aux>>8)&0xFF);
                unit.typeAux[2] = (csUnitBase.Skill)((aux>>16)&0xFF);

                unit.info = new player();
                unit.info.SPEC = csItemHelper.GetSpec(unit.unitTag);
                if(unit.spec != null) {
                    unit.spec.Parse(unit.unitTag, unit.info.SPEC, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);
                }
                unit.Reset();
                unit.name = unit.unitTag.ToString() + (unit.spec != null ? unit.spec.NameTag() : string.Empty);

                csArena.RemoveEffect(unit, false, 3);
            } else {
                unit.SetHide(true);
            }
        }
        unitinfo.SetUnit(unitFocused);
    }
    public  void LateUpdate()
    {
        // Runs on every 16th frame only. "00" rounds the double seconds, so 4.2 shows "04" and 9.6
        // shows "10".
        if((Time.frameCount & 15) == 0) {
            if(tmEnterAvail > System.DateTime.UtcNow) {
                string	strTime = string.Format("{0:00}", (tmEnterAvail - System.DateTime.UtcNow).TotalSeconds);
                msQuickStart.UpdateText(strTime);
                msCreateRoom.UpdateText(strTime);
            } else {
                msQuickStart.UpdateText(csText.get(csText.Type.FR_QUICK_ENTER));
                msCreateRoom.UpdateText(csText.get(csText.Type.FR_CREATE_ROOM));
            }
        }

		// While the camera sits below y = 0, touch, wheel rotation and the dirty reload below are
		// all skipped.
		if(unitCam.transform.position.y < 0) return;
		
        if(dragger.isDragging() == false)
        {
            UpdateTouch();
            Vector3	ea = tWheel.eulerAngles;
            // Turns at most 180 degrees per second along the shorter way. When the yaw matches,
            // OnPosition runs every frame, but bResetSkill limits its work to once.
            ea.y = Mathf.MoveTowardsAngle(ea.y, targetY, 180.0f*Time.deltaTime);
            tWheel.eulerAngles = ea;
            if(Mathf.DeltaAngle(ea.y, targetY) == 0) {
                OnPosition();
            }
        } else {
            // During a drag, the focus follows the nearest unit ahead in the drag direction.
            FindNearTarget();
        }
        // Only one pending dirty count is consumed per frame.
        if(csGame.nDirty > 0) {
            csGame.nDirty--;
            UpdateUserInfo();
            UpdateUnits();
            bResetSkill = true;
        }
    }
    /// <summary>
    /// Shows a demo video per equipped slot, named from the unit tag and the skill enum, with "_"
    /// between and ".ogv" after. A video restarts only when its object is inactive or its path
    /// changed, so repeated calls leave a running demo alone. Empty slots stop and hide their
    /// player.
    /// </summary>
    private	void	UpdateSkillDemo()
    {
        if(unitFocused == null) {
            for(int n = 0; n < 2; n++) {
                mmtSkill[n].Pause = true;
                mmtSkill[n].gameObject.SetActive(false);
            }
            Xtra.renderer.material.mainTexture = (Texture)csControl.texSkills[0];
            return;
        }

        // A cloaking unit gets its first two slots reset to the mech's defaults.
        if(unitFocused.IsCloaking) {
            unitFocused.typeAux[0] = AvailSkills[(int)unitFocused.unitTag, 0];
            unitFocused.typeAux[1] = AvailSkills[(int)unitFocused.unitTag, 1];
        }

        for(int n = 0; n < 2; n++) {
            string file = unitFocused.unitTag + "_" + unitFocused.typeAux[n] + ".ogv";
            if((int)unitFocused.typeAux[n] == 0) {
                mmtSkill[n].Stop();
                mmtSkill[n].gameObject.SetActive(false);
            } else if(mmtSkill[n].gameObject.activeSelf != true || mmtSkill[n].Path != file) {
                mmtSkill[n].gameObject.SetActive(true);
                mmtSkill[n].Stop();
                mmtSkill[n].Path = file;
                // An exception from Play is caught and ignored, so the second slot is still
                // processed.
                try {
                    mmtSkill[n].Play();
                } catch {
                }
            }
            if((int)unitFocused.typeAux[n] != 0) {
                msSkill[n].UpdateText(csUpgradeSkillDialog.GetSkillName((int)unitFocused.unitTag, unitFocused.typeAux[n], unitFocused.spec));
            }
        }
    }
    private void UpdateTouch()
    {
        foreach(Touch touch in Input.touches) {
            if(touch.phase == TouchPhase.Began) {
        		Ray		ray = unitCam.ScreenPointToRay(touch.position);
        		RaycastHit hit;
        		// Only the team layers are hit-tested. Touches over static UI are ignored, and
        		// only the first valid hit is taken.
        		if(Physics.Raycast(ray, out hit, float.PositiveInfinity, (1<<(int)csUnitBase.Layer.RedTeam) | (1<<(int)csUnitBase.Layer.BlueTeam)) && csMobileHelper.IsThereStaticUI(touch.position) == false) {
        			// Takes the first touch that hits a unit and ignores the rest this frame.
        			OnTargetChanged(hit.collider.attachedRigidbody.GetComponent<csUnitBase>());
        			break;
        		}
            }
        }
        
    }
    /// <summary>
    /// focus must not be null. The wheel target is 180 minus the unit's bearing on the flat plane.
    /// For example, a local position of (1, 0, 0) has a yaw of 90 and a target of 90, and (0, 0, 1)
    /// has a yaw of 0 and a target of 180.
    /// </summary>
    private void OnTargetChanged(csUnitBase focus)
    {
        bResetSkill = true;
        unitFocused = focus;
        Vector3 v = focus.transform.localPosition;
        v.y = 0;
        
        unitFocused.OnRevive();
        if (csGameHelper.MARKET >= 200) {
            // Below MARKET 200, the unit info panel is updated through UpdateUnits instead.
            unitinfo.SetUnit(focus);
        }
        targetY = 180-Quaternion.LookRotation(v).eulerAngles.y;
    }
    /// <summary>
    /// Same bearing formula as OnTargetChanged, without changing the focus.
    /// </summary>
    private float	GetAngle(Transform focus)
    {
        Vector3 v = focus.transform.localPosition;
        v.y = 0;
        return 180-Quaternion.LookRotation(v).eulerAngles.y;
    }
    /// <summary>
    /// Reads the first five units, so units needs at least five entries. It takes the signed angle
    /// from the current wheel yaw to each unit, negated for counter-clockwise drags, and skips
    /// those behind. The smallest remaining angle wins, and its bearing becomes targetY.
    /// </summary>
    private	void	FindNearTarget()
    {
        float	minDegree = float.MaxValue;
        float	minTargetY = targetY;
        csUnitBase	oldFocus = unitFocused;
        csUnitBase	newFocus = null;

        for(int n = 0; n < 5; n++) {
            csUnitBase unit = units[n];
            float	focusY = GetAngle(unit.transform);
            float degree = Mathf.DeltaAngle(tWheel.eulerAngles.y, focusY);
            if(degree > 180) {
                degree = -360;
            }
            if(dragger.isCCW) {
                degree = -degree;
            }
            if(degree < 0) continue;
            
            degree = Mathf.Abs(degree);
            if(degree < minDegree) {
                minDegree = degree;
                newFocus = unit;
                minTargetY = focusY;
            }
        }
        if(newFocus != oldFocus) {
            OnTargetChanged(newFocus);
        }
        targetY = minTargetY;
    }
    /// <summary>
    /// Runs its body once per bResetSkill. It drops any previous buy dialog. An owned mech gets the
    /// skill panel, and an unowned one gets the enable dialog, which hides the panel. Open upgrade
    /// dialogs are reopened or refreshed for the new mech, and the button hints are updated.
    /// </summary>
    private void	OnPosition()
    {
        if(bResetSkill) {
            int	idMech = (int)unitFocused.unitTag;
            if(dlgAvatarBuy != null) {
                UnityEngine.Object.Destroy(dlgAvatarBuy.gameObject);
            }
            
            if(csItemHelper.IsValid(idMech)) {
                if(csGame.nRevision >= 2) {
                    UIMapSelect.gameObject.SetActive(true);
                }
                ResetSkill(unitFocused);
                UpdateSkillDemo();
            } else {
                UpdateSkillDemo();
                ShowEnableMechDialog();
                UIMapSelect.gameObject.SetActive(false);
            }
            if(dlgUpgrade) {
                ShowUpgradeDialog(false);
            }
            if(dlgUpgradeSkill) {
                ShowUpgradeSkillDialog(csUnitBase.Skill.Rush);
            }
            
            CheckButtonAnimation();
            bResetSkill = false;
        }
    }
   
    /// <summary>
    /// Reloads user and unit data and rebuilds the focused panel immediately instead of waiting for
    /// the wheel. It also clears the entry cooldown and sets the map picker by revision.
    /// </summary>
    public void Refresh()
    {
        UpdateUserInfo();
        UpdateUnits();
        bResetSkill = true;
        OnPosition();
        tmEnterAvail = System.DateTime.MinValue;

        if(csGame.nRevision >= 2) {
            UIMapSelect.gameObject.SetActive(true);
            UIMapSelect.renderer.material.mainTexture = (Texture)Resources.Load("imgMap/" + nRoomType);
        } else {
            UIMapSelect.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Packs the avatar as mech id in bits 24 to 31, slot 0 in bits 0 to 7, slot 1 in bits 8 to 15
    /// and slot 2 in bits 16 to 23. For example, mech 2 with skills 5, 7, 9 gives 0x02090705. For
    /// an unowned mech, the callback receives -1 and no request is made. Callers treat a negative
    /// value as failure.
    /// </summary>
    public	void	UpdateServerAvatar(bool bForce, csGame.OnInfoUpdated cb = null)
    {
        int		idAvatar = -1;
        if(csItemHelper.IsValid((int)unitFocused.unitTag)) {
            idAvatar = ((((int)unitFocused.unitTag&0xFF)<<24) 
                                        | ((int)unitFocused.typeAux[0]) 
                                        | ((int)unitFocused.typeAux[1]<<8)
                                        | ((int)unitFocused.typeAux[2]<<16));
            if(bForce == true || csGame.my.Avatar != idAvatar) {
                csGame.theGame.ChangeAvatar(idAvatar, cb);
            } else {
                if(cb != null) {
                    cb(idAvatar);
                }
            }
        } else {
            if(cb != null) {
                cb(idAvatar);
            }
        }
    }
    
    public	override	bool OnClick(int idButton, object param)
    {
    	// While the wait indicator is up, only button 8 gets through.
    	if(csGame.theGame.IsWaiting() && idButton != 8) return  false;
    	// Below level 2, QuickStart first asks. Dialog result 1 continues to QuickStart, and any
    	// other result goes to TestDrive.
    	if(csGame.my.Level() < 2 && idButton == 100) {
    	    csDialog.Create(this, Vector3.back*2.0f, 
    	        csText.get(csText.Type.GARAGE_WARN),
    	        csText.get(csText.Type.TD_LEVEL1),
    	        new string[] {csText.get(csText.Type.TD_LESSON), csText.get(csText.Type.DLG_RESUME)},
    	        delegate(int nResult) {
				    DoAction(nResult == 1 ? 100 : 102, null);
                    return false;
                }
				);
    	    return false;
    	}
        return DoAction(idButton, param);
    }
	/// <summary>
	/// Returns true unless a case rejects the press.
	/// </summary>
	private bool DoAction(int idButton, object param)
    {
        switch(idButton) {
        case 100:           // QuickStart
        case 103:           // CreateRoom
			// Entry needs a non-cloaking unit with info loaded, both skill slots filled, and no
			// cooldown running.
			if(unitFocused.IsCloaking) { return false; }
            if(unitFocused.info != null) {
                if((int)unitFocused.typeAux[0] == 0 || (int)unitFocused.typeAux[1] == 0) {
                    csDialog.Create(this, Vector3.back*2.0f,
                        csText.get(csText.Type.GARAGE_WARN),
                        csText.get(csText.Type.GARAGE_NOSKILL),
                        csText.get(csText.Type.OK), null);
                    return false;
                }
                if(tmEnterAvail > System.DateTime.UtcNow) return false;
                csGame.theGame.ShowWait(true);
                // The avatar is forced to the server before matchmaking. Here the wait indicator
                // is hidden only on failure.
                UpdateServerAvatar(true, delegate(int nResult) {
                    if(nResult >= 0) {
                        if(idButton == 100) {
                            wtroom.FindRoom();
                            if (csGameHelper.INVITED_ROOM != 0) {
                                csGame.net.JoinRoomEX(csGameHelper.INVITED_ROOM);
                            }
                        } else {
                            wtroom.CreateRoom();
                        }
                    } else {
                        csGame.theGame.ShowWait(false);
                    }
                });
            } else {
                return false;
            }
            break;
        case 101:
            nRoomType = (nRoomType+1)%3;
            UIMapSelect.renderer.material.mainTexture = (Texture)Resources.Load("imgMap/" + nRoomType);
            break;
        case 102:           // TestDrive
            csGame.theGame.ShowWait(true);
            UpdateServerAvatar(true, delegate(int nResult) {
                csGame.theGame.ShowWait(false);
                if(nResult >= 0) {
                    csGame.CallLevel(csGame.Scene.TestDrive, false);
                }
            });
            // The avatar request is sent whatever the result, but the return value reports only
            // whether the unit has info.
            return unitFocused.info != null;
        case 1:             // Configure
            csOptionsDialog.Create(this);
            break;
        case 2:             // Upgrade
            ShowUpgradeDialog();
            break;
        case 3:             // Skill
            ShowUpgradeSkillDialog(csUnitBase.Skill.Rush);
            break;
        case 30:
        case 31:
            // Buttons 30 and 31 open the skill dialog on the skill in slot 0 or slot 1.
            ShowUpgradeSkillDialog(unitFocused.typeAux[idButton-30]);
            break;
        case 4:
            csInAppShopDialog.Create(null);
            break;
        case 5:             // Item
            csItemShopDialog.Create(null);
            break;
        case 6:             // Gift
            csGame.theGame.ShareScreenShot();
            break;
        case 7:              // Mail
            csMailDialog.Create(this).SetCallBack(OnGarageDlgClose);
            break;          
        case 8:             // Bonus
            if(csGame.nRevision < 2) {
                if(csBonusDialog.IsCompleted() || 
                    ((csGameHelper.MARKET != 4) && (csGameHelper.MARKET < 100))) {
                    csBonusDialog.Create(this);
                } else {
                    csLinkBonusDialog.Create(this).SetCallBack(OnGarageDlgClose);
                }
            } else {
                csLinkBonusDialog.Create(this).SetCallBack(OnGarageDlgClose);
            }
            break;
        case 9:             // Achievement
            if(csGame.mySNStype ==csGame.SNS.GooglePlus) {
                csGameHelper.ShowAchievements();
            }
            break;
        case 10:            // Weapon Shop
            if(unitFocused.IsCloaking == false) {
                ((csItemShopDialog)csItemShopDialog.Create(null)).defaultTap = 1;
            } else {
                return false;
            }
            break;
        case 11:            // Armor Shop
            if(unitFocused.IsCloaking == false) {
                ((csItemShopDialog)csItemShopDialog.Create(null)).defaultTap = 2;
            } else {
                return false;
            }
            break;
        case 12:
            csRankingDialog.Create(this);
            break;
        case 13:
            // The localized text holds one line per mech, indexed by the focused unit tag.
            Application.OpenURL(csText.get(csText.Type.YOUTUBE_HELP_PLAY).Split('\n')[(int)unitFocused.unitTag]);
            break;
		case 14:
                string url = "http://portal.example/MobileBBS/Login.asp";
                // The fields are joined with character 8 as the separator, then Base64 URL-safe
                // encoded into the query parameter.
                string argsrc = "6" + (char)8 + (csGameHelper.MARKET/100) + (char)8 + csGame.my.RID + (char)8 + csGame.myOrgName + (char)8 + csLocale.getLanguage();
                string args = csTextFile.StringToBase64URLSafe(argsrc);
                csGameHelper.OpenBrowser(url+"?param="+args, new Rect(0, 0, Screen.width*0.9f, Screen.height*0.9f), null);
            break;
        
        default:
            // Ids 1000 to 1099 come from skill triggers and carry the trigger as param. Ids 2000
            // to 2099 come from research buttons.
            if(idButton >= 1000 && idButton <= 1099) {
                OnUpdateSkill(idButton - 1000, ((csSimpleTrigger)param).bTrigger);
            }
            if(idButton >= 2000 && idButton <= 2099) {
                ShowUpgradeSkillDialog((csUnitBase.Skill)(idButton - 2000));
            }
            break;
        }
        return true;
    }
    /// <summary>
    /// Called when a garage dialog closes, to refresh the button hints.
    /// </summary>
    bool OnGarageDlgClose(int idButton)
    {
        CheckButtonAnimation();
        return false;
    }
	/// <summary>
	/// Forces any open upgrade dialog to reopen so that it picks up the new skin, keeping the skill
	/// dialog on its current skill.
	/// </summary>
	public	void	OnSkinChanged()
	{
        if(dlgUpgrade) {
            ShowUpgradeDialog(true);
        }
        if(dlgUpgradeSkill) {
            ShowUpgradeSkillDialog(dlgUpgradeSkill.GetSkill(), true);
        }
	}
    private void ShowEnableMechDialog()
    {
        rootSkill.gameObject.SetActive(false);
        dlgAvatarBuy = csEnableMechDialog.Create(rootSkill.position, (int)unitFocused.unitTag);
        dlgAvatarBuy.transform.parent = UIRoot;
    }
    /// <summary>
    /// If a dialog for the same mech is already open and no force is requested, nothing happens.
    /// Otherwise the old dialog is closed and a new one is opened, and any open skill dialog is
    /// closed too. Without a spec, nothing new opens.
    /// </summary>
    private void ShowUpgradeDialog(bool bForce = false)
    {
        int idMech = (int)unitFocused.unitTag;
        if(dlgUpgrade != null) {
            if(bForce || dlgUpgrade.idMech != (int)unitFocused.unitTag) {
                dlgUpgrade.Close();
            } else {
                return;
            }
        }
        if(dlgUpgradeSkill != null) {
            dlgUpgradeSkill.Close();
        }
        string	strSpec = csItemHelper.GetSpec(unitFocused.unitTag);
        if(strSpec == null) return;

        UnitSpec    spec = new UnitSpec();
        spec.Parse(unitFocused.unitTag, strSpec, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);

        aniButtons[0].DoIt(false);
        dlgUpgrade = (csUpgradeMechDialog)csUpgradeMechDialog.Create(idMech, spec);
        dlgUpgrade.transform.parent = UIRoot;
        dlgUpgrade.garage = this;
        dlgUpgrade.SetCallBack(OnGarageDlgClose);
    }
    /// <summary>
    /// Mirrors ShowUpgradeDialog, except that an already open dialog for the same mech just
    /// switches to the requested skill.
    /// </summary>
    private void ShowUpgradeSkillDialog(csUnitBase.Skill skill = csUnitBase.Skill.Rush, bool bForce = false)
    {
        int idMech = (int)unitFocused.unitTag;
        if(dlgUpgradeSkill != null) {
            if(bForce || dlgUpgradeSkill.idMech != (int)unitFocused.unitTag) {
                dlgUpgradeSkill.Close();
            } else {
                dlgUpgradeSkill.SetSkill(skill);
                return;
            }
        }
        if(dlgUpgrade != null) {
            dlgUpgrade.Close();
        }
        string	strSpec = csItemHelper.GetSpec(unitFocused.unitTag);
        if(strSpec == null) return;
        UnitSpec    spec = new UnitSpec();
        spec.Parse(unitFocused.unitTag, strSpec, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);
        
        aniButtons[1].DoIt(false);
        dlgUpgradeSkill = (csUpgradeSkillDialog)csUpgradeSkillDialog.Create(idMech, spec);
        dlgUpgradeSkill.transform.parent = UIRoot;
        dlgUpgradeSkill.SetSkill(skill);
        dlgUpgradeSkill.SetCallBack(OnGarageDlgClose);
    }
    /// <summary>
    /// Animates the upgrade buttons when an upgrade is available and the mail button when mail is
    /// unread. Flashing is set for low levels and for a pending room invite. Without a spec, both
    /// upgrade hints are turned off.
    /// </summary>
    public void CheckButtonAnimation()
    {
        string	strSpec = csItemHelper.GetSpec(unitFocused.unitTag);
        if(strSpec == null) {
            aniButtons[0].DoIt(false);
            aniButtons[1].DoIt(false);
            return;
        }        
        UnitSpec    spec = new UnitSpec();
        spec.Parse(unitFocused.unitTag, strSpec, UnitSpec.Spec.AP, UnitSpec.Spec.SkinType);

        aniButtons[0].DoIt(csUpgradeMechDialog.IsUpgradeAvailable(unitFocused.unitTag, spec));
        aniButtons[1].DoIt(csUpgradeSkillDialog.IsUpgradeAvailable(unitFocused.unitTag, spec));
        aniButtons[3].DoIt(csGame.nNewMail > 0);
        flashButtons[0].tAutoFlash = (csGame.my.Level() < 2)?1.0f:0.0f;
        flashButtons[1].tAutoFlash = (csGameHelper.INVITED_ROOM == 0)?0.0f:0.5f;
    }
}
