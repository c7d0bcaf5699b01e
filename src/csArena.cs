/*
 * Runs one arena match as a single scene controller: it creates units as players join, picks which
 * peer simulates the shared units, keeps the score and the clock, draws the HUD, and shows the
 * result screen. Play moves through StageEnum. Start picks the first stage, Update calls one
 * handler per stage, and EOG, OnGameResult and DisplayResult move the match from combat to the
 * result. Network events from csNetEventHelper reach InstantiateUnit, OnReadyPlayer, PausePlayer,
 * DeletePlayer, AddScore and OnGameResult. Almost every method reads or changes the shared
 * UnitList inside csList.Enter/Leave, and the static fields stay set across scenes until
 * OnNewRoomEnter resets them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static theArena points at the instance that ran Awake most recently, and the static helpers use
/// it to reach the live match.
/// </summary>
public class csArena : csMobileHelper
{
    public enum StageEnum
    {
        Wait4Enter, CountDown, Combat, Wait4Result, Result, DemoScene, TestDrive
    };
    /// <summary>
    /// Length of a full match in seconds; a half game and a test drive use 300 instead.
    /// </summary>
    public const float GAME_TIME = 600;
    public StageEnum Stage = StageEnum.Combat;

    /// <summary>
    /// Unit type codes from the network index this array, and each name completes the resource path
    /// "Units/Unit_" + name, so the order here is part of the wire format.
    /// </summary>
    static public string[] szUnitName = { "MZ", "NK", "TK", "DD", "HL", "MinionH" };

#region file manipulations
    static public Dictionary<string, UnityEngine.Object> rscCache = new Dictionary<string, UnityEngine.Object>();
    /// <summary>
    /// Caches loaded assets by item name only; strPath is not part of the key. A second call with
    /// the same item but a different path returns the first asset, and a failed load caches null
    /// for that item.
    /// </summary>
    static public UnityEngine.Object ResourceLoad(string strPath, string item)
    {
        if (!rscCache.ContainsKey(item))
            rscCache.Add(item, Resources.Load(strPath + item));
        return rscCache[item];
    }
#endregion

#region instance pool
    /// <summary>
    /// Returns an inactive pooled object whose name contains the prefab's name, or null. Prefabs
    /// without the "Reusable" tag never match, so their callers must instantiate a new object every
    /// time.
    /// </summary>
    public GameObject FindInstance(GameObject prefab)
    {
        // search from existing reusable instance list
        if (!prefab.CompareTag("Reusable"))
            return null;

        for (int i = 0; i < goInstances.Count; i++)
        {
            if (!goInstances[i].activeSelf && goInstances[i].name.Contains(prefab.name))
                return goInstances[i];
        }

        return null;
    }
    /// <summary>
    /// Pools the object only if it is tagged "Reusable". Either way it returns the object cast to
    /// GameObject, so callers can wrap their Instantiate call in this method.
    /// </summary>
    public GameObject AddInstance(UnityEngine.Object goPrj)
    {
        if ((goPrj as GameObject).CompareTag("Reusable"))
        {
            goInstances.Add((GameObject)goPrj);
        }
        return (GameObject)goPrj;
    }
#endregion

#region static control
    /// <summary>
    /// Static flags describing the local side. bMyTeam is true for the red team (idTeam 1), and
    /// bAmIServer marks the peer that simulates the units that are not players.
    /// </summary>
    public static bool bMyTeam = false;
    public static bool bAmIServer = false;
    /// <summary>
    /// Counter and per-team bonus minion counts. The bonus counts are added when OnCombatStart
    /// scales building stats and when DeletePlayer and IsRedWin count team members.
    /// </summary>
    public static int usedMinonRID = -100;
    public static int nBoostRedMinion = 0, nBoostBlueMinion = 0;
    /// <summary>
    /// Set when a purchase or item use means the item counts must be fetched again on leaving (see
    /// OnClick 999).
    /// </summary>
    public bool bDirtyDB = false;

    /// <summary>
    /// RID mapped to the "ready" key that each peer reports. FindServer elects the peer with the
    /// smallest key, and PausePlayer removes peers that drop out.
    /// </summary>
    public static Dictionary<int, int> serverPerfomance = new Dictionary<int, int>();
    /// <summary>
    /// Resets static match state before a new room. If it is not called, the server election and
    /// the mine list from the last match would carry over.
    /// </summary>
    public static void OnNewRoomEnter()
    {
        bAmIServer = false;
        usedMinonRID = -100;
        serverPerfomance.Clear();
        csMine.mines.Clear();
    }
    /// <summary>
    /// Only the first ready report per RID is kept, so a duplicate report cannot change the
    /// election. When our own report arrives and we have no unit yet, our unit data is broadcast
    /// (target 0) so the other peers can create it.
    /// </summary>
    public static void OnReadyPlayer(int RID, int miliElapsed)
    {
        if (!serverPerfomance.ContainsKey(RID))
            serverPerfomance.Add(RID, miliElapsed);

        if (RID == csGame.my.RID && theArena.myUnit == null)
        {
            csNetEventHelper.InstantiateUnit(csGame.my, 0);
        }
    }

    /// <summary>
    /// Elects the RID with the smallest reported key, and a tie goes to the larger RID. Example:
    /// {5:300, 9:300, 2:450} gives 9. With no entries it returns 0, which PausePlayer treats as "no
    /// server left".
    /// </summary>
    public static int FindServer()
    {
        int value, miliShort = Int32.MaxValue, nShortServer = 0;
        foreach (int key in serverPerfomance.Keys)
        {
            value = serverPerfomance[key];
            if (value < miliShort || (value == miliShort && nShortServer < key))
            {
                nShortServer = key;
                miliShort = value;
            }
        }
        return nShortServer;
    }

    /// <summary>
    /// Reference time taken when the scene load started; Start subtracts it to measure how long
    /// loading took.
    /// </summary>
    public static System.DateTime tRealtimeSinceLoadStart;

    /// <summary>
    /// Key this peer reports with IamReady. It is sent again on resume so the election sees the
    /// same value.
    /// </summary>
    public int myServerKey = 0;
    /// <summary>
    /// Seconds spent in the current waiting stage, used by Stage_Wait4Enter (30 s limit) and
    /// Stage_Wait4Result (10 s limit).
    /// </summary>
    float tmWaiting = 0;
#endregion

#region construction
    static public csArena theArena;

    /// <summary>
    /// Sets the static instance, loads the minimap prefabs and target materials, and sets time
    /// scale and gravity for the arena before any Start runs.
    /// </summary>
    public void Awake()
    {
        theArena = this;
        pfMarker    = (GameObject)Resources.Load("Arena/MiniMapMarker");
        pfTarget    = (GameObject)Resources.Load("Arena/MiniMapTarget");
        pfAttention = (GameObject)Resources.Load("Arena/MiniMapAttention");
        Time.timeScale = 1;
        Physics.gravity = new Vector3(0, -19.81f, 0);
		matTargets = Resources.LoadAll("Arena/Target Materials");
    }

    /// <summary>
    /// Loads the three lane tracks and puts the units already placed in the scene on the minimap
    /// (bAddList false, because they are already in UnitList). Then it sets up the starting stage:
    /// the demo scene wires the local player as a server with no network, Wait4Enter reports
    /// readiness, and the test drive starts a short solo match.
    /// </summary>
    public override void Start()
    {
        base.Start();
        bMyTeam = (csGame.my.idTeam == 1);
        // Slot 0 of infoDisplay belongs to our own unit, so teammates fill slots from 1 upward.
        idxInformation = 1;
        if (csGame.theGame) csGame.theGame.enabled = true;
        for (int i = 0; i < 3; i++)
            Track[i] = LoadTrack("Track" + i);

        csList.Enter();
        foreach (csUnitBase unit in UnitList)
            RegisterOnMap(unit, false);
        csList.Leave();

        switch (Stage)
        {
            case StageEnum.DemoScene:
                var pDemo = new player();
                pDemo.RID = 1;
                pDemo.Name = "Demo Player";
                csGame.my = pDemo;
                bAmIServer = true;
                csNetEventHelper.net = null;
                myUnit.RID = 1;
                myUnit.info = pDemo;
                myUnit.isClient = false;
                myUnit.transform.gameObject.AddComponent<AudioListener>();
                myUnit.AdjustCam(unitCam);
                myUnit.localInput = myControl;
                myControl.InstallUnit(myUnit);
                myUnit.netInput = new NetControl();
                infoDisplay[0].SetUnit(myUnit, true);
                break;

            case StageEnum.Wait4Enter:
                tmWaiting = 0;

                // calculate server key
                myServerKey = (int)(DateTime.UtcNow - tRealtimeSinceLoadStart).TotalMilliseconds
                                + (int)csNetEventHelper.net.miliAvgPing * 10;
                // The key is the load time in milliseconds plus ten times the average ping.
                // Example: 2000 ms of loading with a 30 ms ping gives 2300, so a peer that loads
                // fast and has a low ping is more likely to be elected server.
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.IamReady, csGame.my.RID, myServerKey);
                csMsgLogDialog.Create(null);
                break;

            case StageEnum.TestDrive:
                // The test drive plays alone to 10 points over 300 s. It acts as its own server
                // and sets the red team (idTeam 1).
                nGoalScore = 10;
                fGameTime = fTimeLeft = 300;
                bAmIServer = true;
                csNetEventHelper.net = null;
                tEnd = DateTime.UtcNow.AddSeconds(fTimeLeft);
                csGame.my.idTeam = 1;
                csNetEventHelper.InstantiateUnit(csGame.my, 0);
                break;
        }

        UpdateScore();
    }

    float yScorllAlert;
#endregion
#region pause/combat state
    /// <summary>
    /// While waiting for players, pausing only schedules a disconnect. In a match, pausing kills
    /// our unit locally and announces both the death and the pause; resuming sends IamReady again
    /// with the old key so we rejoin the server election.
    /// </summary>
    public void OnPause(bool bPause)
    {
        if (Stage == StageEnum.Wait4Enter)
        {
            if (bPause) csNetEventHelper.net.DelayedDisconnect();
            return;
        }

        if (bPause)
        {
            // destroying my unit
            if (myUnit.enabled && myUnit.health_point > 0)
            {
                myUnit.enabled = false;
                myUnit.health_point = 0;
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed, csGame.my.RID, 0);
            }
            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.OnPlayerPause, csGame.my.RID, (byte[])null);
        }
        else
        {
            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.IamReady, csGame.my.RID, myServerKey);
            myUnit.enabled = true;
        }
    }

    /// <summary>
    /// Returns the positions of the waypoints under the named child in the sorted order of their
    /// ToString text. The entry with the greatest key is left out, so the array has one element
    /// fewer than the transforms found. SortedList.Add throws on a duplicate key, so waypoint names
    /// must be distinct.
    /// </summary>
    public Vector3[] LoadTrack(string strTrack)
    {
        // track list
        Transform[] arrTF = this.transform.FindChild(strTrack).GetComponentsInChildren<Transform>();
        SortedList sorted = new SortedList();
        for (int i = 0; i < arrTF.Length; i++)
            sorted.Add(arrTF[i].ToString(), arrTF[i]);

        // filling info (except track header)
        Vector3[] tmpTrack = new Vector3[arrTF.Length - 1];
        for (int i = 0; i < arrTF.Length - 1; i++)
        {
            tmpTrack[i] = ((Transform)sorted.GetByIndex(i)).position;
        }
        return tmpTrack;
    }

    /// <summary>
    /// Red units walk a track from index 0 and blue units from the end. The advance is clamped, so
    /// a value past the end stays at the last point. Example: with a length of 10 and an advance of
    /// 2, red gets index 2 and blue gets index 7.
    /// </summary>
    public Vector3 GetTrackPosition(int nTrack, int nAdvance, bool bRedTeam)
    {
        int nMaxTrack = Track[nTrack].Length;
        nAdvance = Mathf.Clamp(nAdvance, 0, nMaxTrack - 1);
        return (Track[nTrack][bRedTeam ? nAdvance : nMaxTrack - nAdvance - 1]);
    }

    /// <summary>
    /// Dispatches HUD button ids. 101 toggles the scoreboard dialog (and creates it only during
    /// combat), -999 asks for confirmation before giving up, 998 shares a screenshot, and 999
    /// leaves the arena. It always returns true.
    /// </summary>
    public override bool OnClick(int idButton, object param)
    {
        switch (idButton)
        {
            case 101:
                if (infoDialog != null)
                {
                    infoDialog.gameObject.SetActive(!infoDialog.gameObject.activeSelf);
                }
                else if (Stage == StageEnum.Combat && infoDialog == null)
                {
                    infoDialog = csKADDialog.Create(null);
                }
                break;

            case -999: // 피니시 선언
                csGameHelper.INVITED_ROOM = 0;
                // Confirming (result 0) announces the disconnect, reports a loss through
                // EndOfGame(false), and then runs the same exit path as button 999.
                csDialog confirm = csDialog.Create(null, new Vector3(1000f, 0f, 0f), csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.DLG_GIVE_UP_CONFIRM),
                    new string[] { csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL) }, delegate(int _result)
                    {
                        if (_result == 0)
                        {
                            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.OnPlayerDisconect, csGame.my.RID, null);
                            csNetEventHelper.EndOfGame(false);
                            OnClick(999, null);
                        }
                        return false;
                    });
                // param must be a MonoBehaviour, because the confirm dialog is attached under its
                // transform.
                confirm.transform.parent = ((MonoBehaviour)param).transform;
                if (infoDialog != null)
                    infoDialog.gameObject.SetActive(false);
                break;

            case 998:
                csGame.theGame.ShareScreenShot();
                Application.CaptureScreenshot("GameResult.png");
                csGameHelper.ShareImage(Application.persistentDataPath + "/GameResult.png");
                break;

            case 999:
                base.enabled = false;
                csGame.net.EnterRoom(0);
                csGame.net.SetTeamPlayCallBacks(null, null);
                csGameHelper.INVITED_ROOM = 0;
                csGame.theGame.ShowWait(true);
                // The item counts are fetched again before the level returns when a booster was
                // used, bDirtyDB is set, or MARKET is 200 or more; otherwise the level returns at
                // once.
                if (csGame.my.flagBooster != 0 || bDirtyDB || csGameHelper.MARKET >= 200) // when used or Market purchased
                {
                    bDirtyDB = false;
                    csGame.theGame.RequestItemLeft(delegate(int nResult)
                    {
                        csGame.returnLevel(); // update Item Left
                    });
                }
                else
                {
                    csGame.returnLevel();
                }
                csGameHelper.ShowFullScreen();
                break;
        }

        return true;
    }
#endregion

#region camera and unit control
    /// <summary>
    /// Runs when combat starts (bBatchJob true) and again whenever this peer gains or loses the
    /// server role (false). Each time, units with a negative unitTag are simulated by the server
    /// and only mirrored by the other peers.
    /// </summary>
    public void OnCombatStart(bool bBatchJob)
    {
        csList.Enter();
        int qty = 0;
        float fStatScale = 1;
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0)
                qty++;
        }
		qty += nBoostRedMinion + nBoostBlueMinion;
        // Home and turret stats scale with the number of units whose tag is not negative, plus the
        // bonus minions. Example: 6 of those units and 2 bonus minions give 8 × 0.08 + 0.2 = 0.84,
        // and 10 give exactly 1.0.
        fStatScale = qty * 0.08f + 0.2f;

        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag < 0) 
				unit.isClient = !bAmIServer;
            unit.EnableSync(unit);
            if (bBatchJob)
                if (unit.unitTag == csUnitBase.Type.Home ||
                    unit.unitTag == csUnitBase.Type.Turret)
                {
                    // Applied only on the batch pass, so a change of server role does not scale
                    // these buildings again.
                    unit.armor *= fStatScale;
                    unit.org_AP *= fStatScale;
                    unit.armor_durability *= fStatScale;
                }
        }

        if (bBatchJob) // Should be combat
        {
            // Half-game mode needs revision 5 or later: revision 5 plays to 20 points and later
            // revisions to 10, both over 300 s. Otherwise the full 600-second game to 20 points is
            // played.
            if (csGame.nRevision >= 5 && bHalfGameMode)
            {
                nGoalScore = csGame.nRevision == 5 ? 20 : 10;
                fGameTime = fTimeLeft = 300;
                AddMessage(csText.get(csText.Type.GAME_HALF), Color.white, 10f, true, true);
            }
            else
            {
                nGoalScore = 20;
                fTimeLeft = GAME_TIME;
                AddMessage(csText.get(csText.Type.GAME_FULL), Color.white, 10f, true, true);
            }

            csNetEventHelper.ReportBoosterUsed();

            redSpawner.BatchDelivery();
            blueSpawner.BatchDelivery();

            // The end time is an absolute UTC time. Stage_Combat derives the remaining time from
            // it each frame, so the clock does not drift with frame times.
            tEnd = DateTime.UtcNow.AddSeconds(fTimeLeft);
			// The scoreboard dialog is created hidden, so button 101 can later toggle it without
			// creating it.
			if (infoDialog == null)
			{
				infoDialog = csKADDialog.Create(null);
				infoDialog.gameObject.SetActive(false);
			}
        }
        csList.Leave();

        Stage = StageEnum.Combat;
        csSimpleSpotSound.Create(this.transform.position, sndBraaam, 500f);
    }

    // local function when enter room
    public void InstantiateUnit(csNetwork.typeSerialized sync)
    {
        // Handles unit data from a peer. A RID that already has a unit is ignored, which stops the
        // two-way reply below from looping. Outside the test drive the sender must be a room
        // member, or nothing happens.
        if (GetUnit(sync.idFrom) != null)
            return; // already exist

        int order = 0;
        player info;
        if (Stage == StageEnum.TestDrive)
        {
            info = csGame.my;
        }
        else
        {
            info = csWaitingRoom.GetRoomMember(sync.idFrom);
            order = csWaitingRoom.GetOrder(sync.idFrom);
            if (info == null) return;
        }

        // not received-yet-request. Instantiate a new unit
        bool bRedTeam = (sync.GetByte() != 0);
        // The payload is read as: a team byte, a type byte (an index into szUnitName, out-of-range
        // values are rejected), three skill bytes, and an optional booster int when at least 4
        // bytes remain.
        int nType = sync.GetByte();
        if (nType < 0 || nType >= szUnitName.Length)
            return;
        csSpawner sp = bRedTeam ? redSpawner : blueSpawner;
        var unit = SpawnUnit(bRedTeam, info, nType, sp.transform.position, sp.transform.rotation);

        unit.typeAux[0] = (csUnitBase.Skill)sync.GetByte();
        unit.typeAux[1] = (csUnitBase.Skill)sync.GetByte();
        unit.typeAux[2] = (csUnitBase.Skill)sync.GetByte();

        unit.RID = sync.idFrom;
        unit.nOrder = order + 1;
        info.flagBooster = (sync.Length >= 4) ? sync.GetInt() : 0;

        // Builds the comma-separated list of RIDs sent with the mission requests in
        // Stage_Wait4Enter and EOG.
        strStartingMembers = strStartingMembers + unit.RID + ",";
        if (unit.RID == csGame.my.RID)
        {
            bMyTeam = bRedTeam;
            myUnit = unit;
            myUnit.transform.gameObject.AddComponent<AudioListener>();
            myUnit.AdjustCam(unitCam);
            myUnit.localInput = myControl;
            myUnit.isClient = false;
            myControl.InstallUnit(myUnit);
            infoDisplay[0].SetUnit(myUnit, true);
        }
        else
        {
            // Teammates take the next free infoDisplay slot. Enemies get no panel.
            if (unit.bRedTeam == bMyTeam)
                infoDisplay[idxInformation++].SetUnit(unit, true);
            unit.isClient = true;
        }
        unit.EnableSync(unit);
        unit.EnableDamageMeter();
        unit.netInput = new NetControl();
        unit.isDynamic = true;

        // The unit stays disabled and waits for its spawner, which queues it in its lobby order
        // with an unlimited delay until BatchDelivery releases it.
        unit.enabled = false;
        RegisterOnMap(unit);

        // follow original spawning order
        if (bRedTeam)
            redSpawner.SpawnAt(order, unit, Int32.MaxValue);
        else
            blueSpawner.SpawnAt(order, unit, Int32.MaxValue);

        // Answering with our own data lets a player who joined later create our unit too. The RID
        // check in the first lines stops an endless exchange.
        if (unit.RID != csGame.my.RID) // if not me, response about me
            csNetEventHelper.InstantiateUnit(csGame.my, unit.RID);
        if (Stage == StageEnum.TestDrive) // spawn right away for testdrive
        {
            redSpawner.BatchDelivery();
            blueSpawner.BatchDelivery();
        }
    }
    #endregion

#region track and unit list
    /// <summary>
    /// Loads and places the prefab for a type index. It neither registers the unit nor adds it to
    /// UnitList; callers do that through RegisterOnMap.
    /// </summary>
    public static csUnitBase SpawnUnit(bool bRedTeam, player info, int nType, Vector3 position, Quaternion rotation)
    {
        var obj = (GameObject)Instantiate(Resources.Load("Units/Unit_" + szUnitName[nType]), position, rotation);
        var unit = obj.GetComponent<csUnitBase>();
        unit.info = info;
        unit.bRedTeam = bRedTeam;
        return unit;
    }

    public csUnitBase SpawnUnit(bool bRedTeam, player info, UnityEngine.Object pfUnit, Vector3 position, Quaternion rotation)
    {
        var obj = (GameObject)Instantiate(pfUnit, position, rotation);
        var unit = obj.GetComponent<csUnitBase>();
        unit.info = info;
        unit.bRedTeam = bRedTeam;
        return unit;
    }

    /// <summary>
    /// Places a minimap marker at the unit's x/z while keeping the marker's own height. The unit is
    /// added to UnitList only when bAddList is true, so scene units are not added twice.
    /// </summary>
    public void RegisterOnMap(csUnitBase unit, bool bAddList = true)
    {
        // attach a marker
        var marker = ((GameObject)Instantiate(pfMarker)).GetComponent<csMinimapMarker>();
        marker.transform.parent = tMiniMap;
        marker.transform.localPosition = Vector3.zero;
        marker.transform.position = new Vector3(unit.transform.position.x, marker.transform.position.y, unit.transform.position.z);
        marker.SetUnit(unit, bMyTeam);
        unit.marker = marker;

        if (bAddList)
        {
            csList.Enter();
            UnitList.Add(unit);
            csList.Leave();
        }
    }

    /// <summary>
    /// Removes a leaving player's unit and lobby slot, but only before the match is decided and
    /// only when the RID has a unit. The lobby slots left afterwards are counted per team, starting
    /// from the bonus minion counts.
    /// </summary>
    public void DeletePlayer(int RID)
    {
        if (Stage >= StageEnum.Wait4Result || GetUnit(RID) == null)
            return;

        int nRedMembers = nBoostRedMinion;
        int nBlueMembers = nBoostBlueMinion;

        csList.Enter();
        foreach (csUnitBase unit in UnitList.ToArray())
        {
            if (unit.RID == RID)
            {
                AddMessage(string.Format(csText.get(csText.Type.FR_DISCONNECT), unit.info.Name), Color.gray, 10f, false, true);
                if (unit.marker)
                    unit.marker.target = null;

                Destroy(unit.gameObject);
                if (unit.infoDisplay)
                    unit.infoDisplay.SetUnit(null, false);

                UnitList.Remove(unit);
                break;
            }
        }

        // Slots with no player info are removed while the others are counted, so IsRedWin counts
        // only live members later.
        foreach (csSlot slot in csWaitingRoom.slots.ToArray())
        {
            if (slot.info == null) // hole already. remove it
            {
                csWaitingRoom.slots.Remove(slot);
                continue;
            }
            else if (slot.info.RID == RID)
            {
                csWaitingRoom.slots.Remove(slot);
                continue;
            }

            if (slot.info.idTeam == 1) nRedMembers++;
            else nBlueMembers++;
        }

        // Hands the player to PausePlayer, so spawning and the server election follow the
        // departure.
        PausePlayer(RID);

        if (nRedMembers == 0 || nBlueMembers == 0)
        {
            // Within the first 10 s of the match, a team left empty cancels the round.
            // Later it ends the match now and the score decides.
            if (fTimeLeft > fGameTime - 10f)
                CancelGame();
            else
                tEnd = DateTime.UtcNow;
        }
        csList.Leave();
    }

    /// <summary>
    /// Takes a peer out of the server election. A RID that is not in the table returns at once, so
    /// a second pause or a delete after a pause does nothing here. Spawns for that RID are pushed
    /// back by 10 s, and if the RID is our own the respawn countdown is extended to match.
    /// </summary>
    public void PausePlayer(int RID)
    {
        if (Stage == StageEnum.Result)
            return;

        bool bWasServer = bAmIServer;
        if (serverPerfomance.ContainsKey(RID))
            serverPerfomance.Remove(RID);
        else return;

        // once paused, spawner reset.
        blueSpawner.DelaySpawn(RID, 10f);
        redSpawner.DelaySpawn(RID, 10f);

        if (RID == csGame.my.RID && goCountDown)
            goCountDown.GetComponent<csCountDown>().tExact = goCountDown.GetComponent<csCountDown>().tExact.AddSeconds(10);

        // who is the server now
        int ridServer = FindServer();
        // With no peer left, a running match is cancelled inside its first 10 s or ended at once
        // after that, and this peer takes the server role.
        if (Stage != StageEnum.Wait4Enter && ridServer == 0)
        {
            if (fTimeLeft > fGameTime - 10f)
                CancelGame();
            else
                tEnd = DateTime.UtcNow;

            bAmIServer = true;
            return;
        }

        bAmIServer = (csGame.my.RID == ridServer);

        // Only a change of role sets up the units again; peers whose role did not change skip it.
        if (bAmIServer != bWasServer)
            OnCombatStart(false);
    }

    /// <summary>
    /// Appends "+" to the score of the team that led most recently. Example: red 05 and blue 05
    /// after red led shows "05+" and "05".
    /// </summary>
    public void UpdateScore()
    {
        txtRedScore.UpdateText(string.Format("{0:00}", nRedScore) + (nRedRules > 0 ? "+" : String.Empty));
        txtBlueScore.UpdateText(string.Format("{0:00}", nBlueScore) + (nRedRules < 0 ? "+" : String.Empty));
    }
#endregion

#region game scene override
    /// <summary>
    /// Takes over all immediate-mode HUD drawing. When the result screen, a popup or the scoreboard
    /// is showing, only the alert timers run (DrawGUIMessage with bEcho false) and nothing is drawn
    /// over those panels.
    /// </summary>
    void OnGUI()
    {
        SetGUIMatrix();
        GUI.skin = HUDSkin;
        useGUILayout = false;

        if (Stage == StageEnum.Result || csDialog.Popup.Count > 0 ||
            (infoDialog != null && infoDialog.gameObject.activeSelf))
        {
            DrawGUIMessage(false);
            return; // skip direct drawing for content player-score board
        }

        DrawCombatGUI();
        DrawGUIMessage();
    }

    /// <summary>
    /// Each alert takes 25 units of height per line (its newline count plus one). Example: "A\nB"
    /// takes 50. The first pass adds up the total height and smooths yScorllAlert toward it; the
    /// second pass counts alerts down, removes expired ones and subtracts their height at once.
    /// </summary>
    void DrawGUIMessage(bool bEcho = true)
    {
        Rect rect = new Rect();
        float vel = 0;
        float newPos = 0;
        int nChar = -1;
        for (int i = 0; i < AlertList.Count; i++)
        {
            Alert a = AlertList[i];
            do
            {
                newPos += 25;
                nChar = a.strMessage.IndexOf('\n', nChar + 1);
            } while (nChar >= 0);
        }

        yScorllAlert = Mathf.SmoothDamp(yScorllAlert, newPos, ref vel, 0.1f);

        vel = 0;
        foreach (Alert a in AlertList.ToArray())
        {
            // Timers run even while bEcho is false, so alerts keep expiring behind dialogs.
            a.tDuration -= Time.deltaTime;
            if (a.tDuration <= 0f)
            {
                nChar = -1;
                do
                {
                    yScorllAlert -= 25;
                    nChar = a.strMessage.IndexOf('\n', nChar + 1);
                } while (nChar >= 0);
                AlertList.Remove(a);
            }
            else
            {
                if (bEcho)
                {
                    // Color.Lerp clamps its factor, so an alert is drawn at full color until its
                    // last second and then fades out.
                    GUI.color = Color.Lerp(new Color(0, 0, 0, 0), a.color, a.tDuration);
                    rect.Set(DefaultScreenWidth * 0.5f - 0f, DefaultScreenHeight * 0.8f - yScorllAlert + vel, 1, 1);
                    GUI.Label(rect, a.strMessage, GUI.skin.customStyles[1]);
                }
                nChar = -1;
                do
                {
                    vel += 25;
                    nChar = a.strMessage.IndexOf('\n', nChar + 1);
                } while (nChar >= 0);
            }
        }
        // vel now holds the stacked height of the alerts still showing. Above 150, that is more
        // than six lines, the oldest alert is cut to at most 1 s so the stack shrinks.
        if (vel > 150)
            AlertList[0].tDuration = Mathf.Min(1, AlertList[0].tDuration);
    }

    public static string ShortName(string org, int nMax)
    {
        // A null name is returned as null.
        if (org == null || org.Length <= nMax)
            return org;
        // Returns names of at most nMax characters as they are; longer names are cut to nMax
        // characters and get an ellipsis.
        return org.Substring(0, Mathf.Min(org.Length, nMax)) + "…";
    }

    /// <summary>
    /// Enemies are marked where they can be seen and are not cloaked, with the current target
    /// pulsing. Teammates' player units get a name tag. Our own active effects are drawn as icons
    /// in columns of four from the right edge, each new column further left.
    /// </summary>
    void DrawCombatGUI()
    {
        if (myUnit == null)
            return;

        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (unit == myUnit)
                continue;

            if (unit.IsRedTeam != bMyTeam && unit.IsAlive && !unit.IsCloaking)
            {
                DrawDetect(unit, unit == myUnit.unitTarget);
                continue;
            }

            // Not my minion or not player's unit
            if (unit.IsRedTeam != bMyTeam || (int)unit.unitTag < 0 || unit.info == null || unit.info.Name == null)
                continue;

            DrawName(unit);
        }
        csList.Leave();

        infoTarget.SetUnit(myUnit.unitTarget, false);

        // HUD for new target
        if (myControl.unitNewTarget != null)
            DrawNewTarget(myControl.unitNewTarget);

        GUI.color = Color.white;
        // The starting y rises 18 per icon for up to four icons, so a full column is centred on
        // the screen's vertical middle.
        Rect rcEffect = new Rect(DefaultScreenWidth - 35, DefaultScreenHeight / 2 - Mathf.Clamp(myUnit.effects.Count, 0, 4) * 18, 32f, 32f);
        int nRow = 0;
        for (int i = 0; i < myUnit.effects.Count; i++)
        {
            GUI.DrawTexture(rcEffect, (Texture)csControl.texSkills[(int)((csEffect)myUnit.effects[i]).type], ScaleMode.ScaleToFit);
            rcEffect.y += 36;
            if (++nRow >= 4)
            {
                rcEffect.x -= 36;
                rcEffect.y -= 36 * 4;
                nRow = 0;
            }
        }
    }

    /// <summary>
    /// The marker shrinks with distance: 1024 / distance clamped to 12..48, so at 40 units it is
    /// 25.6. It is red within gun range and the dimmer orange beyond. Units behind the camera
    /// (screen z below 0) are skipped.
    /// </summary>
    void DrawDetect(csUnitBase unit, bool bAnimation)
    {
        var radarOrigin = myUnit.GetRadarOrigin;
        var posTarget = unit.posCenter;

        RaycastHit hit;
        // The ground blocks line of sight; an enemy behind it gets no marker.
        if (Physics.Linecast(radarOrigin, posTarget, out hit, 1 << (int)csUnitBase.Layer.Ground))
            return;

        // Only player units (unitTag not negative) with player info show a name. Other enemies get
        // an empty label with the marker style.
        string strName = "";
        Camera cam = unitCam.GetCamera();
        Vector3 scrPos = cam.WorldToScreenPoint(posTarget);
        if (scrPos.z < 0)
            return;
        var fDistance = (posTarget - radarOrigin).magnitude;
        // WorldToScreenPoint counts y from the bottom and GUI counts from the top. The inverse GUI
        // matrix then maps pixels into the scaled GUI space set by SetGUIMatrix.
        scrPos.y = cam.pixelHeight - scrPos.y;
        scrPos = GUI.matrix.inverse.MultiplyPoint(scrPos);
        float size = Mathf.Clamp(1024 / fDistance, 12, 48);
        if (bAnimation) size *= 1f + 0.2f * Mathf.Sin(Time.time * 12);
        Rect rect = new Rect();
        rect.Set(scrPos.x - size * 0.9f, scrPos.y - size, size * 2, size * 2);
        GUI.color = (fDistance < myUnit.Gun_Range) ? Color.red : mySightOFF;
        if (unit.unitTag >= 0 && unit.info != null)
        {
            strName = unit.info.Name;
        }
        GUI.Label(rect, strName, GUI.skin.customStyles[2]);
    }

    /// <summary>
    /// Draws the frame of the newly selected target with its name, HP and AP bars, and its effect
    /// icons. An enemy that no one on our team has detected is not shown.
    /// </summary>
    void DrawNewTarget(csUnitBase unit)
    {
        Camera cam = unitCam.GetCamera();
        Vector3 scrPos = cam.WorldToScreenPoint(unit.posCenter);
        if (scrPos.z < 0 || (!unit.IsDetected && unit.bRedTeam != bMyTeam))
            return;

        string strName = unit.SpecName();
        GUI.color = (unit.IsRedTeam == bMyTeam ? mySightON : allySightON);
        scrPos.y = cam.pixelHeight - scrPos.y;
        scrPos = GUI.matrix.inverse.MultiplyPoint(scrPos);
        var fDistance = (myUnit.posCenter - unit.posCenter).magnitude;
        // The frame size is 4196 / distance clamped to 32..48, so at 100 units it is about 42.
        var size = Mathf.Clamp(4196 / fDistance, 32, 48);
        Rect rect = new Rect();
        rect.Set(scrPos.x + size, scrPos.y - size, 1, 1);

        GUI.Label(rect, strName);

        rect.Set(scrPos.x - size * 0.9f, scrPos.y - size, size * 2, size * 2);
        GUI.Box(rect, "");

        // The bars take a negative height so they grow upward from the lower frame edge. Example:
        // half HP with size 40 gives a bar 32 tall, half of the 64 usable.
        var value = unit.health_point / unit.org_HP;
        rect.Set(scrPos.x - size - 3, scrPos.y + size - 8, 2, -value * (2 * size - 16));
        GUI.Label(rect, "HP", GUI.skin.customStyles[0]);

        value = unit.armor_durability / unit.org_AP;
        rect.Set(scrPos.x + size, scrPos.y + size - 8, 2, -value * (2 * size - 16));
        GUI.Label(rect, "AP", GUI.skin.customStyles[0]);

        GUI.color = Color.white;
        DrawEffect(scrPos.x + size + 4, scrPos.y - size + 16, unit, 24f);
    }

    /// <summary>
    /// Draws a name tag beside a unit, green for our team and red otherwise, with the name cut to
    /// 12 characters.
    /// </summary>
    void DrawName(csUnitBase unit)
    {
        Camera cam = unitCam.GetCamera();
        Vector3 scrPos = cam.WorldToScreenPoint(unit.posCenter);
        if (scrPos.z < 0)
            return;

        GUI.color = (unit.IsRedTeam == bMyTeam ? mySightON : Color.red);
        scrPos.y = cam.pixelHeight - scrPos.y;
        scrPos = GUI.matrix.inverse.MultiplyPoint(scrPos);
        var fDistance = (myUnit.posCenter - unit.posCenter).magnitude;
        var size = Mathf.Clamp(4196 / fDistance, 32, 48);
        Rect rect = new Rect();
        rect.Set(scrPos.x + size, scrPos.y - size, 1, 1);
        GUI.Label(rect, ShortName(unit.info.Name, 12), GUI.skin.customStyles[3]);
    }

    /// <summary>
    /// Lays the effect icons out two per row at the given size, starting from (x, y).
    /// </summary>
    void DrawEffect(float x, float y, csUnitBase u, float fSize = 16)
    {
        int nColumn = 0;
        var scrPos = new Rect(x, y, fSize, fSize);
        for (int i = 0; i < u.effects.Count; i++)
        {
            GUI.DrawTexture(scrPos, (Texture)csControl.texSkills[(int)((csEffect)u.effects[i]).type]);
            scrPos.x += fSize;
            if (++nColumn == 2)
            {
                nColumn = 0;
                scrPos.x = x;
                scrPos.y += fSize;
            }
        }
    }

    /// <summary>
    /// Score changes are ignored once the match is decided. Reaching the goal calls EOG, but the
    /// display, leader flag and message still update for that score.
    /// </summary>
    public void AddScore(bool bRedTeam, int nScore)
    {
        string strAddText = csText.get(csText.Type.ARENA_TEAM).Split('/')[bRedTeam ? 1 : 0];

        if (Stage == StageEnum.Wait4Result || Stage == StageEnum.Result)
            return;

        if (bRedTeam)
        {
            nRedScore += nScore;
            if (nRedScore >= nGoalScore) EOG();
        }
        else
        {
            nBlueScore += nScore;
            if (nBlueScore >= nGoalScore) EOG();
        }

        // A tie leaves nRedRules as it was, so it keeps the team that led last. IsRedWin uses that
        // as a tie-breaker.
        if (nRedScore > nBlueScore) nRedRules = 1;
        if (nRedScore < nBlueScore) nRedRules = -1;

        UpdateScore();

        AddMessage(string.Format(csText.get(csText.Type.ARENA_SCORE), strAddText, nScore), Color.white, 10f, false, true);
        if (bEffect) PlayOneShot(sndScore);
    }

    /// <summary>
    /// Stops any speech in progress before announcing the nuclear warning, so the new text is heard
    /// at once.
    /// </summary>
    public void AddNuclearWarnning()
    {
        csGameHelper.StopTTS();
        AddMessage(csText.get(csText.Type.ARENA_NUKE), Color.magenta, 10f, false, true);
        if (bEffect) PlayOneShot(sndNuclear);
    }

    public enum WarnType
    {
        MinionApproaching, HomeIsUnderAttack, TurretisUnderAttack, NoMoreRepair
    }
    /// <summary>
    /// The text type is ARENA_WARN_MINION plus the warning's ordinal, so WarnType's order must
    /// match the consecutive text entries.
    /// </summary>
    public void AddWarnning(WarnType warn, bool bSound)
    {
        csGameHelper.StopTTS();
        AddMessage(csText.get(csText.Type.ARENA_WARN_MINION + (int)warn), Color.red, 10f, false, true);
        if (bSound && bEffect) PlayOneShot(sndMinion);
    }

    // if bClear == true, you never see the second message. coz if gone.
    public void AddMessage(string strMsg, Color color, float tDuration = 10, bool bClear = false, bool bTTS = false)
    {
        // Clearing also tells the speech helper to interrupt what it is saying.
        if (bClear) AlertList.Clear();
        if(bTTS) csGameHelper.DoTTS(strMsg, bClear);
        AlertList.Add(new Alert(strMsg, tDuration, color));
    }

    // how many turrets left in good condition.
    public int CountOurTurret(bool bRedTeam)
    {
        // The test drive always reports 4, so a respawn delay there works out to 10 + (3 - 4) × 10
        // = 0 s.
        int nCount = 0;

        if (Stage == StageEnum.TestDrive)
            return 4;

        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase tower = UnitList[i];
            if (tower.bRedTeam == bRedTeam && tower.unitTag == csUnitBase.Type.Turret && tower.IsAlive)
                nCount++;
        }
        csList.Leave();

        return nCount;
    }

	#endregion

    /// <summary>
    /// Local input controller for the player's unit; it also holds the newly selected target and
    /// the connection type used in OnSomeoneDead.
    /// </summary>
    public csControl myControl;  // CAMERA control

    public csUnitBase myUnit = null;

    public SmoothFollowAlign unitCam;

    public GUISkin HUDSkin;
    public csMsText txtRedScore;
    public csMsText txtBlueScore;
    public csMsText txtTimer;

    /// <summary>
    /// Player panels. Index 0 is our own unit and teammates follow from idxInformation.
    /// </summary>
    public csPlayerInfo[] infoDisplay;
    public csPlayerInfo infoTarget;
    public csKADDialog infoDialog;
    int idxInformation = 1;

    public csSpawner blueSpawner;
    public csSpawner redSpawner;

    /// <summary>
    /// Every unit in the match: players, minions, turrets and homes. Iterate or change it only
    /// inside csList.Enter/Leave, because several methods here take that lock.
    /// </summary>
    public List<csUnitBase> UnitList = new List<csUnitBase>();
    CriticalSection csList = new CriticalSection();

    public Transform tMiniMap;
	
    // score
    public int nGoalScore = 20;
    public int nRedScore, nBlueScore;
    /// <summary>
    /// 1 when red led last, -1 when blue led last, 0 before anyone has scored.
    /// </summary>
    int nRedRules = 0; // higher

    public float fTimeLeft = GAME_TIME;
    float fGameTime = GAME_TIME;    // the match's clock: 300 s for the half game and the test drive
    /// <summary>
    /// UTC time at which the match clock reaches zero.
    /// </summary>
    DateTime tEnd;

    List<Alert> AlertList = new List<Alert>();

    /// <summary>
    /// goCountDown holds the respawn countdown while our unit waits to return. ShutDownGame and
    /// PausePlayer use it when it exists.
    /// </summary>
    GameObject pfMarker, pfTarget, goCountDown, pfAttention;
	
    public GameObject goUI, goResult;
    public csUIAlign alignScoreBoard;

    public csMsText msGameResult;

    public AudioClip sndWin, sndLose, sndScore, sndNuclear, sndMinion, sndBraaam;

    string strStartingMembers = String.Empty;
    /// <summary>
    /// Comma-separated RIDs of the winning players, sent with a completed mission.
    /// </summary>
    string strWinners = String.Empty;
	
	/// <summary>
	/// Mission code from the server, or -1 for none. Its tens digit picks the row of MissionParam
	/// and its units digit the column, so the digits must be 0–3 and 0–2.
	/// </summary>
	public int typeMission = -1;
	public int nMissionBonus = 0;
    // mission difficulty and parameter
    static public readonly int[,] MissionParam = { { 10, 15, 20 }, 	// score difference
												 { 5,	3,	2 }, 	// time limit
											 	 { 1,	2,	3 }, 	// kill count - minimum 1 - because of accidental death
											 	 { 2,	1,	0 } }; 	// death count - maximum death during match
	
	/// <summary>
	/// Static, so the mode set before the scene loads decides the game length in OnCombatStart.
	/// </summary>
	static public bool bHalfGameMode = false;
	
    /// <summary>
    /// Marker colors: orange for allies, green for our team, and a dim orange for enemies out of
    /// gun range.
    /// </summary>
    readonly Color allySightON = new Color(1, 0.5f, 0), mySightON = Color.green, mySightOFF = new Color(0.75f, 0.375f, 0);

    /// <summary>
    /// Three lanes of waypoints filled from Track0..Track2 in Start and read by GetTrackPosition.
    /// </summary>
    Vector3[][] Track = new Vector3[3][];
    #region Repository
    // reusable pool
    List<GameObject> goInstances = new List<GameObject>();
	/// <summary>
	/// Loaded in Awake and indexed by MarkerType ordinal, so the asset order must follow that enum.
	/// </summary>
	UnityEngine.Object[] matTargets;
	#endregion
	#region MINIMAP MANIPULATION
    public enum MarkerType
    {
        Nuclear, Mine, MedKit, NavGoal
    }

	/// <summary>
	/// Places a minimap target at the world x/z in the minimap's local space at a fixed height of
	/// 65 and returns it, so the caller can remove it later.
	/// </summary>
	public GameObject SetMinimapMarker(Vector3 position, MarkerType type)
	{
        // create marker on HUD
        var obj = (GameObject)Instantiate(pfTarget);
		obj.transform.parent = tMiniMap;
		obj.transform.localPosition = new Vector3( position.x, 65, position.z);
        obj.renderer.material = (Material)matTargets[(int)type];
        return obj;
	}

	/// <summary>
	/// Like SetMinimapMarker but with the attention prefab, and the object is not returned.
	/// </summary>
	public void SetMinimapAttetion(Vector3 position)
	{
		var obj = (GameObject)Instantiate(pfAttention);
		obj.transform.parent = tMiniMap;
		obj.transform.localPosition = new Vector3( position.x, 65, position.z);
	}
	#endregion	
	#region unit manipulations
    /// <summary>
    /// Returns the first live unit with that RID, or null. RIDs are expected to be unique for
    /// players.
    /// </summary>
    public csUnitBase GetUnit(int RID)
    {
        csList.Enter();
        csUnitBase unit = UnitList.Find(delegate(csUnitBase obj) { return obj != null && obj.RID == RID; });
        csList.Leave();
        return unit;
    }

    public csUnitBase GetUnit(GameObject goUnit)
    {
        csList.Enter();
        csUnitBase unit = UnitList.Find(delegate(csUnitBase obj) { return obj != null && obj.gameObject == goUnit; });
        csList.Leave();
        return unit;
    }

    /// <summary>
    /// Adds damage to the hit total of the first unit with that RID, but only for units whose
    /// unitTag is not negative.
    /// </summary>
    public void RecordDamageDeal(int RID, float fImpact)
    {
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (unit.RID == RID)
            {
                if (unit.unitTag >= 0)
                    unit.acc_hit += fImpact;
                break;
            }
        }
        csList.Leave();
    }

    /// <summary>
    /// Positive RIDs name their unit, adding the honorific text for player units. The lock is
    /// released before the text lookup. RIDs of -100 or less give the generic minion name, and
    /// anything else, including a positive RID with no unit, gives the turret name.
    /// </summary>
    public string GetUnitName(int RID)
    {
        if (RID > 0)
        {
            csList.Enter();
            for (int i = 0; i < UnitList.Count; i++)
            {
                csUnitBase unit = UnitList[i];
                if (unit.RID == RID)
                {
                    string str = unit.ToString();
                    csList.Leave();
                    if (unit.unitTag >= 0)
                        str += csText.get(csText.Type.ARENA_NIM);
                    return str;
                }
            }
            csList.Leave();
        }
        return csText.get(RID <= -100 ? csText.Type.UNIT_MINION : csText.Type.UNIT_TURRET);
    }

    /// <summary>
    /// Turns the distance to the nearest living minion of the given team into a 0–4 threat level.
    /// Example: 50 units gives (100 - 50) / 25 = 2, and 100 or more gives 0. With no such minion
    /// the distance stays at float.MaxValue and the level is 0.
    /// </summary>
    public int GetEnemyMinionValue(Vector3 org, bool bEnemyTeam)
    {
        float closeMinion = float.MaxValue, distance = 0;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase minion = UnitList[i];
            if (bEnemyTeam == minion.IsRedTeam && minion.IsAlive && minion.unitTag == csUnitBase.Type.Minion)
            {
                if ((distance = (org - minion.posCenter).magnitude) <= closeMinion) closeMinion = distance;
            }
        }
        csList.Leave();
        closeMinion = Mathf.Clamp((100f - closeMinion) / 25f, 0, 4);
        return Mathf.RoundToInt(closeMinion);
    }

    /// <summary>
    /// Applies the effect to living units of one team within fRange of the spawner's centre,
    /// comparing squared distances so no square root is taken.
    /// </summary>
    public void DoAreaEffect(csUnitBase Spawner, csEffect e, bool bTeam, float fRange)
    {
        fRange *= fRange;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (bTeam != unit.IsRedTeam || !unit.IsAlive)
                continue;
            if ((Spawner.posCenter - unit.posCenter).sqrMagnitude <= fRange)
                unit.AddEffect(e);
        }
        csList.Leave();
    }

    /// <summary>
    /// Same as the spawner form but around a point. bIgnoreY turns the check into a flat circle.
    /// </summary>
    public void DoAreaEffect(Vector3 position, csEffect e, bool bTeam, float fRange, bool bIgnoreY)
    {
        fRange *= fRange;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (bTeam != unit.IsRedTeam || !unit.IsAlive)
                continue;
			Vector3 v2 = position - unit.posCenter;
			if (bIgnoreY) v2.y = 0;
            if (v2.sqrMagnitude <= fRange)
                unit.AddEffect(e);
        }
        csList.Leave();
    }
    /// <summary>
    /// Checks a cylinder: a horizontal radius of fRangeXZ and a vertical band from 2 units below
    /// the point up to fRangeY above it.
    /// </summary>
    public void DoAreaEffect(Vector3 position, csEffect e, bool bTeam, float fRangeXZ, float fRangeY)
    {
        fRangeXZ *= fRangeXZ;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (bTeam != unit.IsRedTeam || !unit.IsAlive)
                continue;
            Vector3 v2 = unit.posCenter - position;
            float fSqrDistXZ = v2.x * v2.x + v2.z * v2.z;
            if (fRangeXZ >= fSqrDistXZ && fRangeY >= v2.y && v2.y >= -2f)
                unit.AddEffect(e);
        }
        csList.Leave();
    }
    /// <summary>
    /// Works on both teams: each living unit in range is cleansed with its own team flag, so allies
    /// lose debuffs and enemies lose the other effects.
    /// </summary>
    public void DoAreaEffectRemove(bool bRedTeam, Vector3 posOrg, float fRange, int nSkillLevel)
    {
        fRange *= fRange;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (!unit.IsAlive)
                continue;
            if ((posOrg - unit.posCenter).sqrMagnitude <= fRange)
                RemoveEffect(unit, unit.IsRedTeam == bRedTeam, nSkillLevel);
        }
        csList.Leave();
    }

    /// <summary>
    /// Only effects that have not expired and whose level is at most nSkillLevel are removed.
    /// Allies lose LockDownShot, ConfuseShot and Threat; enemies lose every other type. Iterating a
    /// copy lets effects be removed during the loop.
    /// </summary>
    public static void RemoveEffect(csUnitBase unit, bool bAlly, int nSkillLevel)
    {
        foreach (csEffect e in unit.effects.ToArray())
        {
            if (e.isExpired || e.nSkillLevel > nSkillLevel)
                continue;
            switch (e.type)
            {
                case csUnitBase.Skill.LockDownShot:
                case csUnitBase.Skill.ConfuseShot:
                case csUnitBase.Skill.Threat:
                    if (bAlly)
                    {
                        e.tDuration = 0;
                        unit.OnEndEffect(e);
                        unit.effects.Remove(e);
                    }
                    break;
                default:
                    if (!bAlly)
                    {
                        e.tDuration = 0;
                        unit.OnEndEffect(e);
                        unit.effects.Remove(e);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Checks the transform position rather than the centre and ignores units more than 1 unit
    /// below the point. It stops at the first match.
    /// </summary>
    public bool IsAnybody(Vector3 position, bool bTeam, float fRange)
    {
        bool bAny = false;
        fRange *= fRange;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit = UnitList[i];
            if (bTeam != unit.IsRedTeam || !unit.IsAlive)
                continue;
            Vector3 v2 = unit.transform.position - position;
            if (v2.y >= -1 && v2.sqrMagnitude <= fRange)
            {
                bAny = true;
                break;
            }
        }
        csList.Leave();
        return bAny;
    }
	#endregion

    /// <summary>
    /// Returns living, uncloaked enemies that are within the shooter's sight and have no ground
    /// between the shooter's radar origin and their centre.
    /// </summary>
    public csUnitBase[] GetTargets(csUnitBase shooter)
    {
        var result = new List<csUnitBase>();
        float fSqrSight = shooter.Sight_Range * shooter.Sight_Range;
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase enemy = UnitList[i];
            if (enemy == shooter || enemy.IsRedTeam == shooter.IsRedTeam)
                continue;
            if (!enemy.IsAlive || enemy.IsCloaking)
                continue;
            Vector3 from = shooter.GetRadarOrigin;
            Vector3 to = enemy.posCenter;
            if (!Physics.Linecast(from, to, 1 << (int)csUnitBase.Layer.Ground) && (to - from).sqrMagnitude < fSqrSight)
                result.Add(enemy);
        }
        csList.Leave();
        return result.ToArray();
    }
	#region Aim Assistance & Homing Missile
	/// <summary>
	/// Returns the unit, of either team, whose projected centre is closest to the screen point and
	/// within r pixels, or null. Squared distances are compared.
	/// </summary>
	public csUnitBase FindTargetByScreenPoint(Vector2 pos, float r)
	{
		float sqrR = r * r, distMin = float.MaxValue, dist;
		var cam = unitCam.GetCamera();
		csUnitBase target = null;
		csList.Enter();
		for (int i = 0; i < UnitList.Count; i++)
		{
			csUnitBase enemy = UnitList[i];
			if (!enemy || enemy == myUnit)
				continue;
			dist = ((Vector2)cam.WorldToScreenPoint(enemy.posCenter) - pos).sqrMagnitude;
			if (sqrR > dist && distMin > dist)
			{
				distMin = dist;
				target = enemy; 
			}
		}
		csList.Leave();
		return target;
	}

	/// <summary>
	/// Picks the nearest visible enemy in gun range. Each hit shrinks distMin, so later candidates
	/// must be closer. If the shooter suffers Threat, the enemy that caused it is chosen at once
	/// when the ray hits.
	/// </summary>
	public csUnitBase FindTarget(csUnitBase shooter, Vector3 posMuzzle)
	{
		csUnitBase ptrTarget = null;

        csEffect threat = null;
        shooter.IsSuffering(csUnitBase.Skill.Threat, out threat);

		RaycastHit hit;
		float distMin = shooter.Gun_Range;
		// Each team's mask holds the ground plus the other team's units and buildings. A hit on
		// the ground means the line of fire is blocked.
		int layerMask = shooter.IsRedTeam
			? (1 << (int)csUnitBase.Layer.BlueBuilding | 1 << (int)csUnitBase.Layer.Ground | 1 << (int)csUnitBase.Layer.BlueTeam)
			: (1 << (int)csUnitBase.Layer.RedBuilding | 1 << (int)csUnitBase.Layer.Ground | 1 << (int)csUnitBase.Layer.RedTeam);
		
		csList.Enter();
		for (int i = 0; i < UnitList.Count; i++)
		{
			csUnitBase enemy = UnitList[i];
			if (enemy.IsRedTeam == shooter.IsRedTeam || enemy.IsCloaking || !enemy.IsAlive)
				continue;
			Vector3 v2 = enemy.posCenter - posMuzzle;
            if (v2.sqrMagnitude > distMin * distMin)
				continue;
			// Ground is in the mask so that a hill in the way is hit first and the candidate is
			// rejected.
			if (Physics.Raycast(posMuzzle, v2, out hit, distMin, layerMask))
			{
				
				if (hit.collider.gameObject.layer == (int)csUnitBase.Layer.Ground)
					continue;							
				
				if (threat != null && enemy.RID == threat.ridFrom)
				{
					ptrTarget = enemy;
					distMin = 0;
					break;
				}

				// An undetected enemy counts only when it is within the shooter's own sight range.
				if (enemy.IsDetected || hit.distance < shooter.Sight_Range)
				{
					if (distMin > hit.distance)
					{
						ptrTarget = enemy;
						distMin = hit.distance;
					}
				}
			}
		}
		csList.Leave();
		return ptrTarget;			
	}
	/// <summary>
	/// Damage falls off in three bands of distance / fRange: below 1 full damage, below 2 a quarter
	/// of dmgW and half of dmgH, below 3 a ninth and a third. Example: fRange 10 at 15 units gives
	/// dmgW/4 and dmgH/2. Iterating a copy lets OnDamage change UnitList.
	/// </summary>
	public void DoAreaHit(int ridFrom, Vector3 groundZero, float fRange, float dmgW, float dmgH)
	{
		csList.Enter();
		foreach (csUnitBase unit in UnitList.ToArray())
		{
            if (!unit.IsAlive) continue;
			Vector3 v2 = groundZero - unit.posCenter;
			// Height above the unit is weighted five times, so units below the blast count as
			// farther. Example: 2 units below counts as 10.
			if (v2.y > 0) v2.y *= 5;
			float fNormal = v2.magnitude / fRange;
			if (fNormal < 1f)
			{
				unit.OnDamage(ridFrom, dmgW, dmgH);
			}
			else if (fNormal < 2f)
			{
				unit.OnDamage(ridFrom, dmgW / 4, dmgH / 2);
			}
			else if (fNormal < 3f)
			{
				unit.OnDamage(ridFrom, dmgW / 9, dmgH / 3);
			}
		}
		csList.Leave();
	}
	#endregion
    #region game progress management
    /// <summary>
    /// Only matters while play is running. Turrets and minions leave UnitList. A dead player is
    /// queued to respawn and, when we are the server, the other team is awarded a point. Our own
    /// death turns on the orbit camera and a respawn countdown.
    /// </summary>
    public void OnSomeoneDead(csUnitBase unitDead, int byRID)
    {
        if (Stage != StageEnum.Combat && Stage != StageEnum.DemoScene && Stage != StageEnum.TestDrive)
            return;

        string strAddText = csText.get(csText.Type.ARENA_TEAM).Split('/')[unitDead.bRedTeam ? 1 : 0];
        UpdateScore();

        Color color = (unitDead.RID == myUnit.RID || byRID == myUnit.RID) ? Color.cyan : Color.yellow;
        switch (unitDead.unitTag)
        {
            case csUnitBase.Type.Home:
                AddMessage(string.Format(csText.get(bMyTeam == unitDead.bRedTeam ? csText.Type.ARENA_GATE_OPEN_2ALLY : csText.Type.ARENA_GATE_OPEN_2ENEMY), strAddText), color, 10f, false, true);
                break;

            case csUnitBase.Type.Turret:
                if (unitDead.marker != null)
                    unitDead.marker.target = null;

                AddMessage(string.Format(csText.get(csText.Type.ARENA_DESTROY_BY), GetUnitName(byRID), unitDead.ToString()), color, 10f, false, true);
                csList.Enter();
                UnitList.Remove(unitDead);
                csList.Leave();
                break;

            case csUnitBase.Type.Minion:
                if (unitDead.marker != null)
                    unitDead.marker.target = null;
                csList.Enter();
                UnitList.Remove(unitDead);
                csList.Leave();
                break;

            default: // player unit
                // The delay grows with turrets lost: 3 turrets give 10 s and 0 give 40 s. The
                // Constants.BOOSTER_TEAM_BRIDGE booster halves it.
                float fDelay = 10 + (3 - CountOurTurret(unitDead.bRedTeam)) * 10;
                if (unitDead.info != null && (unitDead.info.flagBooster & Constants.BOOSTER_TEAM_BRIDGE) != 0)
                    fDelay *= 0.5f;

                csSpawner sp;
                if (unitDead.bRedTeam) sp = csSpawner.Spawn(ref redSpawner, unitDead, fDelay);
                else sp = csSpawner.Spawn(ref blueSpawner, unitDead, fDelay);

                // A unit that destroyed itself is given a new spawn position.
                if (byRID == unitDead.RID) sp.Reposition();

                AddMessage(string.Format(csText.get(csText.Type.ARENA_DESTROY_BY), GetUnitName(byRID), unitDead.ToString() + csText.get(csText.Type.ARENA_NIM)), color, 10f, false, true);
                if (bAmIServer)
                    csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Score, unitDead.bRedTeam ? 0 : 1, 1);
                // The countdown appears only when our own unit is driven by local input.
                if (unitDead == myUnit && myControl.connection == csControl.From.Local)
                {
                    goCountDown = (GameObject)Instantiate(Resources.Load("Arena/pfCountdown"));
                    goCountDown.GetComponent<csCountDown>().tExact = DateTime.UtcNow.AddSeconds(fDelay);
                }
                break;
        }

        if (unitDead == myUnit)
        {
            unitCam.rotateMode = true;
            myControl.CancelAutoNavigation();
        }
    }

    /// <summary>
    /// Turns the orbit camera off again when our unit comes back.
    /// </summary>
    public void OnSomeoneRevived(csUnitBase unitRevived)
    {
        if (unitRevived == myUnit)
        {
            unitCam.rotateMode = false;
        }
    }

    /// <summary>
    /// Calls the handler for the current stage once per frame. The demo scene also runs queued
    /// network events locally, because it has no network connection.
    /// </summary>
    public void Update()
    {
        switch (Stage)
        {
            case StageEnum.Combat:
            case StageEnum.TestDrive:
                Stage_Combat();
                break;

            case StageEnum.CountDown:
                // do nothing
                break;

            case StageEnum.Wait4Result:
                Stage_Wait4Result();
                break;
			case StageEnum.Result:
				Stage_Result();
				break;

            case StageEnum.Wait4Enter:
                Stage_Wait4Enter();
                break;

            case StageEnum.DemoScene:
                while(csGame.netEvent.Count > 0)
                    csNetEventHelper.OnEvent((csNetwork.typeSerialized)csGame.netEvent.Dequeue());
                break;
        }
    }

    /// <summary>
    /// Waits 10 s, then shuts down and shows a result from local scores. This is the fallback when
    /// OnGameResult has not moved the stage on.
    /// </summary>
    void Stage_Wait4Result()
    {
		tmWaiting += Time.deltaTime;
        if (tmWaiting > 10)
        {
            ShutDownGame();
            DisplayResult(theArena.IsRedWin());
        }
    }
	void Stage_Result()
	{
		tmWaiting += Time.deltaTime;
	}
    /// <summary>
    /// Waits until every lobby slot has a unit, posting a "waiting for" message once per whole
    /// second and cancelling after 30 s. Once all are present it enters CountDown and elects the
    /// server. The server starts combat, after requesting a mission on revision 4 or later.
    /// </summary>
    void Stage_Wait4Enter()
    {
        player pPlay = null;
        foreach (csSlot slot in csWaitingRoom.slots)
        {
            if (GetUnit(slot.info.RID) == null)
            {
                pPlay = slot.info;
                break;
            }
        }

        if (pPlay == null)
        {
            Stage = StageEnum.CountDown;
            bAmIServer = (FindServer() == csGame.my.RID);
            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.AutoFireOn, csGame.my.RID, null);
            if (bAmIServer)
            {
                // on the new mission platform and is a server
                if (csGame.nRevision >= 4)
                {
                    // CombatStart is sent only inside the mission reply, so every peer has the
                    // mission before combat starts.
                    csGame.theGame.ShowWait(true);
                    csGame.theGame.RequestMission(-1, 0, String.Empty, strStartingMembers, delegate(csTextFile asp)
                    {
                        csGame.theGame.ShowWait(false);
                        csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.CombatStart, csGame.my.RID, null);

                        typeMission = asp.getIntArg(1);
						if (typeMission >= 0)
						{
							nMissionBonus = asp.getIntArg(4);
                            csNetEventHelper.SyncMission(typeMission, nMissionBonus, 0);
						}
                    });
                }
                else // just start
                {
                    csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.CombatStart, csGame.my.RID, null);
                }
            }
        }
        else
        {
            // True only when this frame crosses a whole second, so the reminder appears once per
            // second.
            if ((int)tmWaiting != (int)(tmWaiting + Time.deltaTime))
                AddMessage(string.Format(csText.get(csText.Type.FR_WAIT4PLAYER), pPlay.Name), Color.white, 1f);

            tmWaiting += Time.deltaTime;
            if (tmWaiting > 30)
                CancelGame();
        }
    }

    /// <summary>
    /// Recomputes the remaining time from tEnd and ends the match when it reaches zero. The timer
    /// text changes when the whole second changes, and each frame stealth detection runs again for
    /// all units.
    /// </summary>
    void Stage_Combat()
    {
        int nOldTime = (int)fTimeLeft;
        fTimeLeft = (float)(tEnd - DateTime.UtcNow).TotalSeconds;
        if (fTimeLeft <= 0)
        {
            EOG();
            return;
        }
        if (nOldTime != (int)fTimeLeft)
        {
            // The running-out warning fires as the clock passes 180, 120 and 60 s. Example: going
            // from 180.2 to 179.9 announces 3 minutes.
            if (nOldTime <= 180 && nOldTime % 60 == 0)
            {
                AddMessage(string.Format(csText.get(csText.Type.ARENA_TIME_RUNNINGOUT), nOldTime / 60), Color.green, 5f, false, true);
                csSimpleSpotSound.Create(this.transform.position, sndBraaam, 500f);
            }
            txtTimer.UpdateText(string.Format("Time {0:00}:{1:00}", (int)fTimeLeft / 60, (int)fTimeLeft % 60));
        }

        #region Stealth unit detection
        // Every flag is cleared first, so a unit counts as detected only while some living enemy
        // is within sight of it this frame.
        csList.Enter();
        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit1 = UnitList[i];
            if (unit1.IsAlive)
                unit1.IsDetected = false;
        }

        for (int i = 0; i < UnitList.Count; i++)
        {
            csUnitBase unit1 = UnitList[i];
            if (!unit1.IsAlive)
                continue;
            float fSqrSight = unit1.Sight_Range * unit1.Sight_Range;
            for (int j = 0; j < UnitList.Count; j++)
            {
                csUnitBase unit2 = UnitList[j];
                if (unit1.IsRedTeam == unit2.IsRedTeam || unit2.IsDetected || !unit2.IsAlive)
                    continue;
                Vector3 v3 = unit1.GetRadarOrigin - unit2.posCenter;
                if (v3.sqrMagnitude < fSqrSight)
                    unit2.IsDetected = true;
            }
        }
        csList.Leave();
        #endregion
    }

    /// <summary>
    /// Leaves the arena without a result. bLose first enters room 1 and skips the "no game" notice.
    /// </summary>
    void CancelGame(bool bLose = false)
    {
        enabled = false;
        if (bLose) 
			csGame.net.EnterRoom(1);
        csGame.net.EnterRoom(0);
        csWaitingRoom.bTeamResume = false;
        if (!bLose)
            csGame.OnNotificaiton(csText.get(csText.Type.ROOM_NOGAME), 10f);
        csGame.returnLevel();
    }

    /// <summary>
    /// Freezes every unit, stops engine sounds when effects are enabled and makes non-kinematic
    /// bodies kinematic. It then closes modal dialogs until none remain and removes the respawn
    /// countdown.
    /// </summary>
    public void ShutDownGame()
    {
        csList.Enter();
        foreach (csUnitBase unit in UnitList)
        {
            unit.enabled = false;
            if (unit.engineSound && csMobileHelper.bEffect)
                unit.engineSound.Stop();
            if (unit.rigidbody && !unit.rigidbody.isKinematic)
            {
                unit.rigidbody.velocity = Vector3.zero;
                unit.rigidbody.isKinematic = true;
            }
        }
        csList.Leave();
		
        while (csDialog.CloseLastModal()) ;
		if(goCountDown != null) Destroy(goCountDown);		
    }

    /// <summary>
    /// Ends the match once. The stage check under the lock makes later calls from the timer or
    /// AddScore return. The server then sends statistics and, for a mission, a completion report.
    /// </summary>
    void EOG()
    {
        csList.Enter();
        if (Stage >= StageEnum.Wait4Result)
        {
            csList.Leave();
            return;
        }

        Stage = StageEnum.Wait4Result;

        if (csMsgLogDialog.theLog != null)
            csMsgLogDialog.theLog.CloseKeyboard();

        tmWaiting = 0;

        if (bAmIServer)
        {
            csUnitBase[] units = UnitList.ToArray();
            csNetEventHelper.SendGameStatistics(units);

            if (typeMission >= 0) 
			{
				// Mission outcome sent to the server: 2 by default and 1 when completed.
				// SyncMission gets 1 for a red win, 2 for a blue win, and -1 for a failed mission.
				int outcome = 2;
                // request update mission board and [game play statistics]
				bool bRedWin = IsRedWin();
				strWinners = String.Empty;
				if (IsMissionCompleted(units, bRedWin))
				{
					outcome = 1;
					// Only winning players (RID above 0) are listed.
					foreach(csUnitBase unit in units) if(unit.bRedTeam == bRedWin && unit.RID > 0) strWinners += unit.RID + ",";
					csNetEventHelper.SyncMission(typeMission, nMissionBonus, bRedWin? 1 : 2);
				}
				else
				{
					csNetEventHelper.SyncMission(typeMission, nMissionBonus, -1);	
				}
				
                csGame.theGame.ShowWait(true);
				csGame.theGame.RequestMission(typeMission, outcome, strWinners, strStartingMembers, delegate(csTextFile asp) {
                    csGame.theGame.ShowWait(false);
				});
            }
        }
        if (csMobileHelper.bEffect) audio.Play();
        csList.Leave();
    }

    /// <summary>
    /// Row 0 needs a score gap of at least param. Row 1 needs the match to end within param minutes
    /// of its clock; for example, param 3 means 180 s or less played. Row 2 needs every winning
    /// player to have at least param kills, and row 3 allows at most param deaths each. Any other
    /// row fails.
    /// </summary>
    bool IsMissionCompleted(csUnitBase[] enders, bool bRedWin)
    {
        int hi = typeMission / 10, nIndex = typeMission % 10;
        int param = MissionParam[hi, nIndex];
        if (hi == 0) // score
        {
            int diff = Mathf.Abs(nRedScore - nBlueScore);
            if (diff >= param)
                return true;
        }

        // Time mission: the match must end within param minutes of its clock. Example:
        // param 3 means 180 s or less played.
        if (hi == 1 && fGameTime - fTimeLeft <= param * 60)
        {
            return true;
        }

        // exceptional case to play some amount of game
        if (hi == 2) // kill parameter
        {
            foreach (csUnitBase unit in enders)
            {
                if (unit.bRedTeam == bRedWin && unit.RID > 0 && unit.nKill < param)
                {
                    return false;
                }
            }
            return true;
        }

        if (hi == 3) // death parameter
        {
            foreach (csUnitBase unit in enders)
            {
                if (unit.bRedTeam == bRedWin && unit.RID > 0 && unit.nDeath > param)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Per-unit records are read while at least 22 bytes remain. A record for a RID with no unit
    /// skips the 18 bytes after its id so the next record lines up. The red score, blue score and
    /// winner flag (1 means red) follow. A 0–0 result outside a test drive cancels the match
    /// instead.
    /// </summary>
    public void OnGameResult(csNetwork.typeSerialized sync)
    {
        ShutDownGame();
        while (sync.Length >= 22)
        {
            csUnitBase unit = GetUnit(sync.GetInt());
            if (unit != null)
            {
                unit.acc_moved = sync.GetFloat();
                unit.acc_hit = sync.GetFloat();
                unit.acc_dmg = sync.GetFloat();
                unit.nKill = sync.GetWord();
                unit.nAssist = sync.GetWord();
                unit.nDeath = sync.GetWord();
            }
            else
            {
                sync.Skip(18);
            }
        }

        nRedScore = sync.GetInt();
        nBlueScore = sync.GetInt();
        if (nRedScore == 0 && nBlueScore == 0 && !csTDControl.theTD)
            CancelGame();
        else
            DisplayResult(sync.GetInt() == 1);
    }

    /// <summary>
    /// Switches to the result screen. It plays the win or lose sound, lists player units with
    /// winners from the top and losers from the bottom, and then, outside a test drive, reports the
    /// outcome and our statistics.
    /// </summary>
    void DisplayResult(bool bRedWin)
    {
        Stage = StageEnum.Result;
        Transform tfResult = goResult.transform.FindChild("Group:Result");
        PlayOneShot(bRedWin == bMyTeam ? sndWin : sndLose);

        Transform tfShare = goResult.transform.FindChild("Group:TopRight/txtCircleButton:Share/Quad:Share");
        if (tfShare)
            tfShare.GetComponent<csSimpleMotion>().DoIt(bRedWin == bMyTeam);

        msGameResult.UpdateText(csText.get(bMyTeam == bRedWin ? csText.Type.ARENA_WIN : csText.Type.ARENA_LOSE));
        if (infoDialog != null)
            Destroy(infoDialog.gameObject);

        goUI.SetActive(false);
        goResult.SetActive(true);
        alignScoreBoard.transform.position = tfResult.transform.TransformPoint(new Vector3(0, -0.45f, 0));

        csList.Enter();
        int nPlayers = 0;
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0)
                nPlayers++;
        }
        csMemberLine.NewRecord(nPlayers);
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0)
                csMemberLine.FindMax(unit);
        }

        // winners from the top, losers from the bottom
        Vector3 posLine = new Vector3(0, 6f, 0);
        // Winners start at y 6 and step down 1.25, so three winners sit at 6, 4.75 and 3.5. Losers
        // start at -6.75 and step up.
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0 && unit.bRedTeam == bRedWin)
            {
                csMemberLine.Create(tfResult, posLine, unit, true);
                posLine += Vector3.down * 1.25f;
            }
        }
        posLine = new Vector3(0, -6.75f, 0);
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0 && unit.bRedTeam != bRedWin)
            {
                csMemberLine.Create(tfResult, posLine, unit, false);
                posLine += Vector3.up * 1.25f;
            }
        }
        csList.Leave();

        if (!csTDControl.theTD)
        {
            csNetEventHelper.EndOfGame(bRedWin == bMyTeam);
            // Distance, hit and damage totals are sent divided by 10 and truncated; kills and
            // assists are sent as one sum.
            csGame.theGame.RequestSRDHKUpdate((int)myUnit.acc_moved / 10, (int)myUnit.acc_hit / 10, (int)myUnit.acc_dmg / 10, myUnit.nKill + myUnit.nAssist, null);
            csAchievement.CheckResult(this);
            csGameHelper.PrepareNextInterstitial();
            tmWaiting = 0;
        }
    }

    /// <summary>
    /// Tie-breakers in order: higher score, the team that led last, a team with no lobby members
    /// loses, more turrets standing, the team of the first unit with the most kills. If all of
    /// these are equal, red wins.
    /// </summary>
    public bool IsRedWin()
    {
        if (nRedScore != nBlueScore)
            return nRedScore > nBlueScore;
        if (nRedRules != 0)
            return nRedRules > 0;

        int nRedMembers = 0, nBlueMembers = 0;
        foreach (csSlot slot in csWaitingRoom.slots.ToArray())
        {
            if (slot.info == null)
                continue;
            if (slot.info.idTeam == 1) nRedMembers++;
            else nBlueMembers++;
        }
        if (nRedMembers == 0) return false;
        if (nBlueMembers == 0) return true;

        int nRedTurret = CountOurTurret(true);
        int nBlueTurret = CountOurTurret(false);
        if (nRedTurret != nBlueTurret)
            return nRedTurret > nBlueTurret;

        // the team of the top killer wins
        int nMaxKill = 0;
        bool bTopRed = false;
        csList.Enter();
        foreach (csUnitBase unit in UnitList)
        {
            if (unit.unitTag >= 0 && unit.nKill > nMaxKill)
            {
                bTopRed = unit.bRedTeam;
                nMaxKill = unit.nKill;
            }
        }
        csList.Leave();
        if (nMaxKill != 0)
            return bTopRed;
        return true;
    }
	#endregion
}
