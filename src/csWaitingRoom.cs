/*
 * Runs a team-play waiting room: network callbacks such as room found, player entered, player
 * left, ping and incoming text change a static slot list under a critical section and raise a
 * dirty counter. Update then rebuilds the 3D unit models, applies queued view changes between the
 * garage and the waiting room, and ticks the button cooldowns. A non-negative tLeftTime starts a
 * countdown coroutine, which ends in StartGame loading an arena scene. Room locking and forced
 * starts are sent to the room as Talk messages with negative ids and are handled again in
 * OnTextIncomming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class csWaitingRoom : csMobileHelper
{
	/// <summary>
	/// Pings above this many milliseconds count down a slot's tLeftBeforeBan in CheckPing, and each
	/// expiry resets it to TEST_DURATION seconds.
	/// </summary>
	public const int      PLAYABLE_PING_LIMIT = 300;
	public const float    TEST_DURATION       = 5;
	/// <summary>
	/// Set in Start; gives other code access to the active instance.
	/// </summary>
	public static csWaitingRoom theWaitRoom = null;
	/// <summary>
	/// Shared roster of the room; each entry pairs a player record with its spawned model and
	/// nametag.
	/// </summary>
	public static List<csSlot> slots = new List<csSlot>();
	
	/// <summary>
	/// Room changes requested from callbacks are stored here and carried out by Update; CountDown
	/// freezes most of Update.
	/// </summary>
	enum  State_enum : int { Idle = 0, Change2Waiting, Change2Garage, CountDown };

	public Camera       unitCam;
	public GameObject   uiWaitingRoom;
	public GameObject   uiGarage;
	
	public csMsText[]   msCTButtons;
	public csMsText[]   msBoosters;
	public csMsText     msHelp;
	public csMsText     msCountDown;
	public csMsText     msPing;
	public csMsText     msBonusInfo;
	public Transform    unitRoot;
	public Transform    inputBox;
	public Transform    bonusTimer;
	public Transform    imgNextMap;
	public AudioClip    sndCountDown;
	public AudioClip    sndTick;
	public AudioClip    sndEnter;
	public AudioClip    sndQuit;
	
	public csSimpleTriggerGlow  btnRoomLock;
	public csSimpleTriggerGlow  btnForcedMatchLock;
	public csSimpleColorLerp    lerpForcedMatch;
	public Light[]      spotLights;

	/// <summary>
	/// Guards slots for the callbacks and for UpdateUnits; GetRoomMember, GetOrder(int), OnFocus
	/// and OnTextIncomming read it without entering.
	/// </summary>
	private CriticalSection syncMembers = new CriticalSection();
	private List<csMinionHeli> minions = new List<csMinionHeli>();
	private Queue strHelps = Queue.Synchronized(new Queue());
	/// <summary>
	/// -999 means no countdown is running; any value at or above zero makes Update start the
	/// CountDown coroutine.
	/// </summary>
	private float tLeftTime = -999;
	private float tLastEntered = 0;
	private string strChat = string.Empty;
	/// <summary>
	/// Counts mech and team changes since entering the room and scales their cooldown: the first
	/// sets 30 seconds, the second 60, and so on.
	/// </summary>
	private int nOperation = 0;
	/// <summary>
	/// Each increment asks for one UpdateUnits and help-text refresh; Update consumes one per
	/// frame, so three increments give three refreshes on successive frames.
	/// </summary>
	private int nDirty = 0;
	private csSlot mySlot = null;
	private bool bRoomLocked = false;
	private bool bForceMatch = false;
	private TouchScreenKeyboard keyboard = null;

	public GUISkin    skin;
	private string    strText;
	private State_enum nState = State_enum.Idle;
	/// <summary>
	/// Index i labels msCTButtons[i] and shares tIdleTime[i] as its cooldown.
	/// </summary>
	private csText.Type[] typeButtons = { csText.Type.FR_CHANGE, csText.Type.FR_TEAM_SWAP, csText.Type.FR_INVITE, 
											csText.Type.FR_INVITE_ROOM_LOCK, csText.Type.WAIT_FORCE_START };
	/// <summary>
	/// Cooldowns in seconds: 0 mech change, 1 team change, 2 invite, 3 room lock, 4 force start; a
	/// value at or below zero means ready.
	/// </summary>
	private float[] tIdleTime = new float[5];
	
	protected Coroutine countdown = null;

	public static float waitingBonus = 0;
	/// <summary>
	/// When true, the next FindRoom reloads the previous room instead of searching for a new one.
	/// </summary>
	public static bool bTeamResume = false;

	public override void Start()
	{
		base.Start();
		theWaitRoom = this;
		slots.Clear();
		foreach (Light l in spotLights)	l.gameObject.SetActive(false);

		csNetEventHelper.net = csGame.net;
		csGame.net.cbEnterRoom = OnEnterRoom;
		csGame.net.cbFindRoom  = OnFindRoom;
		csGame.netEvent.Clear();
		
		csGame.net.SetTeamPlayCallBacks(null, null);
		csGame.net.EnablePing(true);
		
		csArena.OnNewRoomEnter();
		// Older revisions hide every control button from index 2 on: invite, room lock and force
		// start.
		if(csGame.nRevision < 3)
		{
			for(int i = 2; i < msCTButtons.Length; ++i)
				msCTButtons[i].transform.parent.gameObject.SetActive(false);
		}
		else if(csGame.mySNStype == csGame.SNS.ForKakao)
		{
			typeButtons[2] = csText.Type.FR_INVITE_FRIEND;
		}
		
		// Rejoins an invited room immediately; FindRoom sees bTeamResume and reloads instead of
		// searching.
		if(csGameHelper.INVITED_ROOM != 0 && bTeamResume)
		{
			FindRoom();
		}
	}
	
	public void CreateRoom()
	{
		csGame.net.SetTeamPlayCallBacks(OnEnterPlayer, csNetEventHelper.OnPlayerDisconect);
		bTeamResume = false;
		csGame.net.CreateRoom(csGarage.nRoomType);
	}
	
	public void FindRoom()
	{
		csGame.net.SetTeamPlayCallBacks(OnEnterPlayer, csNetEventHelper.OnPlayerDisconect);
		// The room is reported as open before searching, so a later CloseRoom or LockRoom starts
		// from a known state.
		csGame.net.ReportTeamAction(csNetwork.TeamPlay.OpenRoom);
		if(bTeamResume)
		{
			bTeamResume = false;
			csGame.net.ReloadRoomEX();
		}
		else
			csGame.net.FindRoomEX(csGarage.nRoomType);
	}
	
	public bool IsUpdateAllowed()
	{
		// False only during the last three seconds of a running countdown.
		return tLeftTime > 3 || tLeftTime == -999;
	}
	
	public int GetMinSupportedRevision()
	{
		int nResult = int.MaxValue;
		syncMembers.Enter();
		// An empty slot list returns -1, which ForceStartGame uses as an index into the '/'-split
		// failure text.
		if(slots.Count == 0) { syncMembers.Leave(); return -1; } // Room is Invalid/
		// Slots without a model are skipped, and a player whose ping has not arrived counts as -1.
		// Revisions 3, 2 and one unchecked player give -1; if no slot has a model the result stays
		// int.MaxValue.
		foreach(csSlot s in slots)
		{
			if(s.unit != null)
			{
				int nRevision = 0;
				if(s.bPingChecked)
					nRevision = s.nSupportedRevision;
				else nRevision = -1;
				
				if(nResult > nRevision)
					nResult = nRevision;
			}
		}
		syncMembers.Leave();
		return nResult;
	}
	
	public void AddHelp(string strHelp)
	{
		// Keeps only the last four messages, rebuilding strText with each one on its own line.
		if(strHelps.Count >= 4)
			strHelps.Dequeue();
		
		strHelps.Enqueue(strHelp);
		strText = string.Empty;
		foreach(string s in strHelps)
			strText = strText + "\n" + s;
		
		nDirty++;
	}
	
	private int RoomControl(int nRoomID)
	{
		// A negative id carries the locked flag: -1234 marks the room locked and returns 1234.
		if(nRoomID < 0)
		{
			bRoomLocked = true;
			nRoomID = -nRoomID;
		}
		else bRoomLocked = false;
		
		btnRoomLock.bTrigger = bRoomLocked;
		return nRoomID;
	}
	
	public void OnEnterRoom(int nRoomID)
	{
		// Room ids at or above 0x40000000 (2^30) mean the client is now inside a waiting room;
		// anything lower sends the view back to the garage. The change is only queued here and
		// applied by Update on the main thread.
		if(nRoomID >= 0x40000000)
		{
			nState = State_enum.Change2Waiting;
			csGame.net.EnablePing(true);
		}
		else
		{
			tLeftTime = -999;
			nState = State_enum.Change2Garage;
		}
	}
	
	/// <summary>
	/// Merges the server's roster into slots by RID. New players get a slot without a model, and
	/// UpdateUnits spawns it later on the main thread.
	/// </summary>
	public void OnFindRoom(int idRoom, player[] ps)
	{
		idRoom = RoomControl(idRoom);
		csGame.nGameRID = idRoom;
		csGame.net.CheckPing(OnNetworkPing, true);
		if(ps != null)
		{
			syncMembers.Enter();
			for(int i = 0; i < ps.Length; ++i)
			{
				player p = ps[i];
				csSlot slot = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == p.RID; });
				
				// The local entry is swapped for csGame.my so that the slot and the local player
				// share one record.
				if(p.RID == csGame.my.RID)
				{
					CopyPlayerMC(p, csGame.my);
					p = csGame.my;
				}
				
				if(slot != null)
				{
					CopyPlayerMC(p, slot.info);
				}
				else slots.Add(new csSlot(p, null));
			}
			syncMembers.Leave();
			// Sends our average ping once the roster is merged, so the others can fill in our ping
			// and revision.
			csNetEventHelper.SendPingTime(csNetEventHelper.net.miliAvgPing);
		}
		
		// Entering a room resets all cooldowns, the cooldown multiplier and the waiting bonus.
		tIdleTime = new float[5];
		nOperation = 0;
		waitingBonus = 0;
		csGarage.tmEnterAvail = DateTime.UtcNow.AddSeconds(30);
		nDirty++;
	}

	/// <summary>
	/// Copies only these six fields; Name, RID and RP keep the destination's values.
	/// </summary>
	private void CopyPlayerMC(player src, player dst)
	{
		dst.Avatar = src.Avatar;
		dst.idTeam = src.idTeam;
		dst.Exp = src.Exp;
		dst.SPEC = src.SPEC;
		dst.SRDHK = src.SRDHK;
		dst.FID = src.FID;
	}
	
	/// <summary>
	/// nT is the countdown value from the server. A newcomer always sets it, while a known player
	/// only sets it outside a forced match or when positive, so a forced match keeps its 10-second
	/// countdown.
	/// </summary>
	public void OnEnterPlayer(int nT, player p)
	{
		if(p != null)
		{
			syncMembers.Enter();
			csSlot slot = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == p.RID; });
			if(p.RID == csGame.my.RID)
			{
				CopyPlayerMC(p, csGame.my);
				p = csGame.my;
			}
				
			if(slot == null)
			{
				slots.Add(new csSlot(p, null));
				AddHelp(string.Format(csText.get(csText.Type.FR_ENTERED), p.Name));
				tLeftTime = nT;
			}
			else
			{
				CopyPlayerMC(p, slot.info);
				if(!bForceMatch || nT > 0)
					tLeftTime = nT;
			}
			
			nDirty++;
			syncMembers.Leave();
			// Only a newcomer triggers a ping broadcast, so the joiner learns our ping and
			// revision.
			if(slot == null)
				csNetEventHelper.SendPingTime(csNetEventHelper.net.miliAvgPing);
		
		}
		else tLeftTime = nT;
		nDirty++;
	}
	
	public void OnPlayerDisconect(int RID)
	{
		// Only clears the slot's info; UpdateUnits later removes the slot and plays the exit
		// animation.
		syncMembers.Enter();
		csSlot slot = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == RID; });
		if(slot != null)
		{
			AddHelp(string.Format(csText.get(csText.Type.FR_LEFT), slot.info.Name));
			slot.info = null;
		}
		nDirty++;
		syncMembers.Leave();
	}
	
	public bool ForceStartGame()
	{
		// Acts as a toggle. While a forced match is pending, this reopens the room and sends the
		// -5 cancel message; otherwise it needs every player to report revision 1 or higher before
		// closing the room and sending -4.
		if(bForceMatch)
		{
			csGame.net.ReportTeamAction(csNetwork.TeamPlay.OpenRoom);
			csGame.net.Talk(0, -5, 0, Encoding.UTF8.GetBytes(mySlot.info.Name.ToCharArray()));
			return true;
		}
		else
		{
			int nRevision = GetMinSupportedRevision();
			if(nRevision < 1)
			{
				// A minimum revision of 0 picks the first part of the failure text and -1 picks
				// the second.
				AddHelp(csText.get(csText.Type.WAIT_FORCE_FAILED).Split('/')[Mathf.Abs(nRevision)]);
				btnForcedMatchLock.bTrigger = false;
				bForceMatch = false;
				return false;
			}
			
			csGame.net.ReportTeamAction(csNetwork.TeamPlay.CloseRoom);
			csGame.net.Talk(0, -4, 0, Encoding.UTF8.GetBytes(mySlot.info.Name.ToCharArray()));
			return true;
		}
	}
	
	public void StartGame()
	{
		if(!csGame.net.isConnected())
		{
			return;
		}
		
		csGame.StoreUserData();
		bTeamResume = false;
		CloseKeyboard();
		
		csGame.net.EnablePing(true);
		
		int nRed = countTeamMember(1);
		int nBlue = countTeamMember(0);
		// The smaller team gets boosted minions equal to the head-count gap, capped at 5: 3 red
		// against 1 blue gives blue 2 and red 0.
		csArena.nBoostBlueMinion = Mathf.Clamp(nRed-nBlue, 0, 5);
		csArena.nBoostRedMinion  = Mathf.Clamp(nBlue-nRed, 0, 5);
		csArena.bHalfGameMode = slots.Count < 8;
		csArena.tRealtimeSinceLoadStart = DateTime.UtcNow;
		csGame.net.ReportTeamAction(csNetwork.TeamPlay.Started);
		csGame.pauseBGM();
		
		csGame.theGame.enabled = false;
		
		csGame.net.SetTeamPlayCallBacks(null, csNetEventHelper.OnPlayerDisconect);
		// Drops references to the waiting-room models before the arena scene loads.
		foreach(csSlot s in slots)
			s.unit = null;

		if(csGame.nRevision < 2)
			csGame.CallLevel(csGame.Scene.Arena00, false);
		else
		{
            // The last six Scene values are not arenas, and the arena is picked by room id modulo
            // the arena count. With 4 arenas, room 10 loads Arena00 + 2, and ShowNextMap shows
            // image 3 for the same room.
            int cntSceneArea = Enum.GetValues(typeof(csGame.Scene)).Length - 6;
			csGame.CallLevel(csGame.Scene.Arena00 + (csNetwork.nRoomID % cntSceneArea), false);
		}
	}
	
	private void Clear()
	{
		syncMembers.Enter();
		foreach(csSlot s in slots)
		{
			if(s.unit != null)
			{
				GameObject.Destroy(s.unit.gameObject);
			}
		}
		slots.Clear();
		syncMembers.Leave();
	}
	
	private void OnFocus(csUnitBase unit)
	{
		// Highlights the tapped unit's nametag and resets every other nametag.
		csSlot slot = slots.Find(delegate(csSlot obj) { return obj.info.RID == unit.info.RID; });
		if(slot != null && slot.nametag != null)
		{
			slot.nametag.OnTrigger();
			
			foreach(csSlot s in slots)
			{
				if(s != slot)	s.nametag.OnReset();
			}
		}
	}
	
	private void UpdateUnits()
	{
		int nFocusIndex = 0;
		syncMembers.Enter();
		// Iterates a copy because emptied slots are removed from the list during the loop.
		foreach(csSlot s in slots.ToArray())
		{
			if(s.info == null)
			{
				if(s.unit != null)
				{
					if(s.unit.RID != csGame.my.RID)
					{
						PlayOneShot(sndQuit);
						
						// XOR clears the Z freeze set below, letting a departing player's model
						// drive off under a backward input before it is destroyed three seconds
						// later.
						s.unit.rigidbody.constraints ^= RigidbodyConstraints.FreezePositionZ;
						s.unit.netInput = new NetControl();
						s.unit.netInput.vertical = -2.0f;
					}
					
					GameObject.Destroy(s.unit.gameObject, 3f);
				}
				slots.Remove(s);
			}
		}
		
		foreach(csSlot s in slots)
		{
			// The top byte of Avatar holds the unit type, matching how createRandomPlayer packs
			// it.
			csUnitBase.Type type = (csUnitBase.Type)(s.info.Avatar >> 24);

			s.nOrder = GetOrder(s.info);
			
			float fY;
			// A rebuilt model keeps the height of the one it replaces, or takes the spotlight
			// height when new.
			if(s.unit == null)
				fY = spotLights[0].transform.position.y;
			else
				fY = s.unit.transform.position.y;
			
			// The model is rebuilt when missing or when the player's unit type or team no longer
			// matches it.
			if(s.unit == null || type != s.unit.unitTag || (s.info.idTeam == 1) != s.unit.bRedTeam)
			{
				if(s.unit != null)
				{
					GameObject.Destroy(s.unit.gameObject);
					
				} else if(s.info.RID != csGame.my.RID)
	    		{
					PlayOneShot(sndEnter);
				}
				
				s.unit = CreateUnit(s.info);
				s.nametag = csGeneralInfo.Create(s.info);
				
				s.nametag.transform.parent = s.unit.transform;
				// Nametags alternate in height by rank, 8 for even and 11 for odd.
				s.nametag.transform.localPosition =  new Vector3(0, 8 + (s.nOrder % 2) * 3, 0);
				s.nametag.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
				s.nametag.camLook = unitCam;

				if(s.bPingChecked)	s.nametag.SetPing(s.miliPing);
				if(s.info.RID == csGame.my.RID) mySlot = s;
			}
			
			// Each team owns five consecutive spotlights: team 1, rank 2 stands at light 7.
			Vector3 pos = spotLights[(s.info.idTeam) * 5 + s.nOrder].transform.position;
			pos.y = fY;
			s.unit.transform.position = pos;
			s.unit.rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
			s.unit.transform.localRotation = Quaternion.LookRotation(s.info.idTeam==0? Vector3.forward: Vector3.back);
			if(s.info.RID == csGame.my.RID) nFocusIndex = s.info.idTeam * 5 + s.nOrder;
		}
		
		// Lights only the spotlight under the local player; it stays at index 0 if the local
		// player is not found.
		for(int i = 0; i < 10; ++i)
		{
			spotLights[i].gameObject.SetActive(i == nFocusIndex);
		}
		syncMembers.Leave();
		
		// Redraws the minions during a forced match so they match the current team sizes.
		if(bForceMatch)	ShowMinions();
		if(!bForceMatch)
		{
			btnForcedMatchLock.bTrigger = false;
			lerpForcedMatch.tAutoFlash = 0;
		}
	}
	
	private int countTeamMember(int idTeam)
	{
		int nCount = 0;
		syncMembers.Enter();
		foreach(csSlot s in slots)
		{
			if(s.info != null && s.info.idTeam == idTeam)
				++nCount;
		}
		syncMembers.Leave();
		return nCount;
	}
	
	/// <summary>
	/// Ranks a player inside their team by higher RP first, then lower RID. With RPs 1200, 1000
	/// (RID 5) and 1000 (RID 9), the RID 9 player gets rank 2.
	/// </summary>
	private int GetOrder(player p)
	{
		int nOrder = 0;
		syncMembers.Enter();
		foreach(csSlot s in slots)
		{
			if(s.info == null)	continue;
			if(s.info.idTeam != p.idTeam) continue;
			if(s.info.RP > p.RP || (s.info.RP == p.RP && s.info.RID < p.RID))
				 ++nOrder;
		}
		syncMembers.Leave();
		return nOrder;
	}
	
	private csUnitBase CreateUnit(player p)
	{
		csUnitBase unit = csArena.SpawnUnit(p.idTeam==1, p, p.Avatar>>24, Vector3.zero, Quaternion.identity);
		unit.transform.parent = unitRoot;
		unit.info = p;
		unit.RID = p.RID;
		return unit;
	}

	/// <summary>
	/// Marks every slot empty so the next UpdateUnits removes all models.
	/// </summary>
	private void RemoveAll()
	{
		syncMembers.Enter();
		foreach(csSlot s in slots)
			s.info = null;
		
		nDirty++;
		syncMembers.Leave();
	}
	
	/// <summary>
	/// Spawns one minion helicopter for each player missing from the smaller team. With 1 red and 3
	/// blue, red gets helicopters at ranks 1 and 2, at x 10.5 and 0. Equal teams or an unverified
	/// player leave everything cleared, which also ends the forced match.
	/// </summary>
	private void ShowMinions()
	{
		int nRed = countTeamMember(1);
		int nBlue = countTeamMember(0);
		bool bRedTeam = false;
		int nFrom = 0;
		int nTo 	= 0;
		
		ClearMinions();
		if(nRed == nBlue || GetMinSupportedRevision() < 1) return;
		
		bRedTeam = nRed < nBlue;
		nFrom = Mathf.Min(nRed, nBlue);
		nTo 	= Mathf.Max(nRed, nBlue);
		for(; nFrom < nTo; ++nFrom)
		{
			csMinionHeli mH = (csMinionHeli)csArena.SpawnUnit(bRedTeam, null, 5, Vector3.zero, Quaternion.identity);
			mH.transform.parent = unitRoot;
			mH.transform.localScale *= 3;
			mH.enabled = false;
			mH.transform.localPosition = bRedTeam ? new Vector3(21 - (10.5f * nFrom), 3, 13) : new Vector3(-21 + (10.5f * nFrom), 3, -13);
			minions.Add(mH);
		}
		// A forced match also shows the room as locked.
		btnForcedMatchLock.bTrigger = true;
		bForceMatch = true;
		bRoomLocked = true;
		btnRoomLock.bTrigger = true;
	}
	
	private void ClearMinions()
	{
		foreach(csMinionHeli m in minions)
			GameObject.Destroy(m.gameObject);
			
		minions.Clear();
		
		btnForcedMatchLock.bTrigger = false;
		bForceMatch = false;
		bRoomLocked = false;
		btnRoomLock.bTrigger = false;
	}
	
	/// <summary>
	/// A caller that omits the revision leaves it at 0, which blocks force start through
	/// GetMinSupportedRevision.
	/// </summary>
	public void OnPlayerPing(int RID, int mili, int nSupportedRevision = 0)
	{
		syncMembers.Enter();
		foreach(csSlot s in slots)
		{
			if(s.info != null && s.info.RID == RID)
			{
				s.miliPing = mili;
				s.nSupportedRevision = nSupportedRevision;
				if(s.nametag != null)	s.nametag.SetPing(mili);
				s.bPingChecked = true;
			}
		}
		syncMembers.Leave();
	}
	
	public bool CheckPing()
	{
		// Returns false with no room and true with only one slot; otherwise over-limit slots are
		// timed and reported one at a time.
		if(csNetwork.nRoomID == 0)
		{
			return false;
		}
		
		if(slots.Count == 1)
		{
			return true;
		}
		
		bool bPlayable = true;
		syncMembers.Enter();
		foreach(csSlot s in slots)
		{
			if(s.bPingChecked && s.miliPing > PLAYABLE_PING_LIMIT)
			{
				// Time above the limit builds up over frames; after five seconds the slot is
				// reported and its timer restarts.
				s.tLeftBeforeBan -= Time.deltaTime;
				if(s.tLeftBeforeBan <= 0)
				{
					s.tLeftBeforeBan = TEST_DURATION;
					AddHelp(string.Format(csText.get(csText.Type.WAIT_CAUSE), s.info.Name));
					bPlayable = false;
					// If the slow player is us, we leave the room and get a dialog whose first
					// button opens the server dialog.
					if(s.info.RID == mySlot.info.RID)
					{
						tLeftTime = -999;
						csGame.net.EnterRoom(0);
						RemoveAll();
						csGarage.theGarage.ReselectDefault();
						string[] strOK = csText.get(csText.Type.WAIT_DECLINED).Split('/');
						csDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_NOTIFY), strOK[0], new string[] { strOK[1], csText.get(csText.Type.DLG_CLOSE) }, delegate(int idButton)
						{
							if(idButton == 0) csServerDialog.Create(this, null);
							return false;
						});
					}
					// A false result makes Update set tLeftTime to -999, which stops any
					// countdown.
					break;
				}
			}
		}
		syncMembers.Leave();
		return bPlayable;
	}
	
	public void OnNetworkPing(int mili)
	{
		csNetEventHelper.SendPingTime(mili);
	}
	
	public static player GetRoomMember(int RID)
	{
		csSlot s = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == RID; });
		return s != null ? s.info : null;
	}
	
	public static int GetOrder(int RID)
	{
		csSlot s = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == RID; });
		// A player who is not found gets rank 4.
		return s != null ? s.nOrder : 4;
	}
	
	public override bool OnClick(int idButton, object param)
	{
		base.OnClick(idButton, param);
		// Every button is ignored during the last three seconds before the start.
		if(nState == State_enum.CountDown) return false;
		
		switch(idButton)
		{
		// Leave-room button: cancels the countdown, leaves on the server, empties the roster and
		// returns to the garage selection.
		case -999:
			tLeftTime = -999;
			csGame.theGame.ShowWait(true);
			csGame.net.EnterRoom(0);
			RemoveAll();
			ClearMinions();
			CloseKeyboard();
			csGarage.theGarage.ReselectDefault();
			break;
		case 2: // Mech Change
			if(tIdleTime[0] <= 0 && mySlot != null)
			{
				csMechChangeDialog m = (csMechChangeDialog)csMechChangeDialog.Create(null, mySlot.info.Avatar);
				m.SetCallBack(delegate(int index)
				{
					// The cooldown starts only when the dialog closes with index 0.
					if(index == 0) tIdleTime[0] = (++nOperation) * 30;
					return false;
				});
			}
			else return false;
			break;
		case 1: // Change Team
			if(tIdleTime[1] <= 0)
			{
				// Flips the local team between 0 and 1.
				csGame.net.UpdateMyChange(1 - csGame.my.idTeam);
				tIdleTime[1] = (++nOperation) * 30;
			}
			else return false;
			break;
		case 3: // Chat
			// The first click opens the input box and keyboard; the next click sends any text and
			// closes it.
			if(inputBox.gameObject.activeSelf)
			{
				strChat.Trim();
				if(strChat.Length > 0)
				{
					// Chat is sent under our own RID; negative ids are kept for control messages.
					csGame.net.Talk(0, csGame.my.RID, 0, Encoding.UTF8.GetBytes(strChat.ToCharArray()));
				}
				inputBox.gameObject.SetActive(false);
				CloseKeyboard();
			}
			else
			{
				inputBox.gameObject.SetActive(true);
				strChat = string.Empty;
				keyboard = TouchScreenKeyboard.Open(
					strChat,
					TouchScreenKeyboardType.Default,
					false,
					false,
					false,false,string.Empty);
			}
			break;
		case 4: // Invite or NameTag
			if(csGame.DEBUG_MODE)
			{
				csFriendsDialog.Create(null);
				return true;
			}

			if(csGame.mySNStype == csGame.SNS.ForKakao)
			{
				csFriendsDialog.Create(null);
				return true;
			}
			else if (tIdleTime[2] <= 0)
			{
				SendInvitation(0);
				// Invites use a fixed 10-second cooldown instead of the growing one.
				tIdleTime[2] = 10;
			}
			else return false;
			break;
		case 5: // Lock Room
			if(tIdleTime[3] <= 0)
			{
				RoomControl();
				tIdleTime[3] = 30;
			}
			else return false;
			break;
		case 6: // Force Start
			if(tIdleTime[4] <= 0)
			{
				if(ForceStartGame())
					tIdleTime[4] = 30;
				else return false;
			}
			else return false;
			break;
		default:
			// Buttons 8004 to 8006 toggle booster bits 0 to 2: 8005 flips bit 1, value 2.
			if(idButton >= 8004 && idButton <= 8006)
			{
				csGame.my.flagBooster ^= 1 << (idButton-8004);
			}
			break;
		}	
		return true;
	}
	
	public void SendInvitation(int RID)
	{
		string[] talkMsg = csText.get(csText.Type.FR_INVITE_MSG).Split('/');
		// FR_INVITE_MSG holds a title and body separated by '/'. An empty result shows the failure
		// notice; otherwise "inviter/invited" is sent to the room under id -1.
		csGame.theGame.Invite(RID, string.Format(talkMsg[0], mySlot.info.Name), talkMsg[1], delegate(string strInvited)
		{
			if(strInvited == null || strInvited.Length == 0)
			{
				string strInviteFailed = csText.get(csText.Type.FR_INVITE_RESULT).Split('/')[1];
				csGame.OnNotificaiton(strInviteFailed, 5);
			}
			else
			{
				strInvited = mySlot.info.Name + "/" + strInvited;
				csGame.net.Talk(0, -1, 0, Encoding.UTF8.GetBytes(strInvited.ToCharArray()));
			}
		});
	}
	
	private void RoomControl()
	{
		// Asks to toggle the lock without changing bRoomLocked here; the flag follows when the -2
		// or -3 message or a new room id arrives.
		csGame.net.ReportTeamAction(bRoomLocked ? csNetwork.TeamPlay.OpenRoom : csNetwork.TeamPlay.LockRoom);
		csGame.net.Talk(0, bRoomLocked ? -3 : -2, 0, Encoding.UTF8.GetBytes(mySlot.info.Name.ToCharArray()));
	}
	
	public void OnTextIncomming(int rid, byte[] raw)
	{
		// Text from a known member becomes a speech bubble on their nametag; anything else is
		// treated as a control message and added to the help text.
		csSlot slot = slots.Find(delegate(csSlot obj) { return obj.info != null && obj.info.RID == rid; });
		if(slot != null)
		{
			slot.nametag.SetMessage(Encoding.UTF8.GetString(raw));
		}
		else
		{
			string strRaw = string.Empty;
			string name = string.Empty;
			if(raw != null)
			{
				strRaw = Encoding.UTF8.GetString(raw);
				name = strRaw;
			}

			// Messages with negative rids are control messages whose payload is a name, or
			// "inviter/invited" for -1. names[1] needs that '/' to be present.
			string[] names = strRaw.Split('/');
			switch(rid)
			{
			case -1:
				strRaw = string.Format(csText.get(csText.Type.FR_INVITE_RESULT).Split('/')[0], names[0], names[1]);
				break;
			case -2:
				bRoomLocked = true;
				btnRoomLock.bTrigger = true;
				strRaw = string.Format(csText.get(csText.Type.FR_INVITE_LOCK).Split('/')[0], name);
				break;
			case -3:
				bRoomLocked = false;
				btnRoomLock.bTrigger = false;
				strRaw = string.Format(csText.get(csText.Type.FR_INVITE_LOCK).Split('/')[1], name);
				break;
			case -4:
				// A forced start runs a 10-second countdown and shows minions for the smaller
				// team.
				tLeftTime = 10;
				ShowMinions();
				strRaw = string.Format(csText.get(csText.Type.WAIT_FORCE_MSG).Split('/')[0], name);
				break;
			case -5:
				strRaw = string.Format(csText.get(csText.Type.WAIT_FORCE_MSG).Split('/')[1], name);
				ClearMinions();
				// A cancelled forced start removes the minions and stops the countdown.
				tLeftTime = -999;
				break;
			}
			AddHelp(strRaw);
		}
	}
	
	private void CloseKeyboard()
	{
		if(keyboard != null && keyboard.active)
		{
			inputBox.gameObject.SetActive(false);
			keyboard.active = false;
			keyboard = null;
		}
		strChat = string.Empty;
	}
	
	void OnGUI()
	{
		// Draws nothing unless the chat input box is shown.
		if(!inputBox.gameObject.activeSelf)	return;
		
		SetGUIMatrix();
		GUI.skin = skin;
		
		Rect r = new Rect();
		// Maps the input box's world bounds to GUI space; y is flipped because screen coordinates
		// start at the bottom and GUI coordinates at the top.
		Vector3 posMin = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.min));
		Vector3 posMax = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(inputBox.renderer.bounds.max));
		r.width	 = posMax.x - posMin.x;
		r.height = posMax.y - posMin.y;
		r.x = posMin.x;
		r.y = DefaultScreenHeight - posMin.y - r.height;
		GUIStyle gs = GUI.skin.GetStyle("TextField");
		gs.alignment = TextAnchor.MiddleLeft;
		
		if(keyboard != null)
		{
			// The typed text is trimmed and cut to 64 UTF-8 bytes on every GUI pass.
			strChat = makeShort(keyboard.text.Trim(), 64);
			if (keyboard.wasCanceled)
			{
				strChat = string.Empty;
				// Cancelling empties the text first, so the chat click path closes the box without
				// sending anything.
				OnClick(3, null);
			}
			else if (keyboard.done)
			{
				OnClick(3, null);
			}
		}
	}
	
	private string makeShort(string raw, int nBytes)
	{
		// Drops trailing characters until the UTF-8 encoding fits. Thirty 3-byte characters, 90
		// bytes, shrink to 21 characters, 63 bytes, for a 64-byte limit; an empty string comes
		// back unchanged.
		char[] c = raw.ToCharArray();
		for(int i = c.Length; i > 0; --i)
		{
			if(Encoding.UTF8.GetBytes(c, 0, i).Length <= nBytes) return new string(c, 0, i);
		}
		return raw;
	}
	
	public void UpdateBooster()
	{
		waitingBonus = 0;
		for(int i = 0 ; i < msBoosters.Length; ++i)
		{
			csSimpleTriggerGlow sM = msBoosters[i].transform.parent.GetComponent<csSimpleTriggerGlow>();
			ShopItem it = csItemHelper.GetItem(sM.id);
			// A booster with stock shows its count. One without stock is hidden and its bit
			// cleared, so an owned-out booster cannot stay selected.
			if(it != null && it.nParam > 0)
			{
				sM.gameObject.SetActive(true);
				msBoosters[i].UpdateText(csItemHelper.GetInfo(sM.id).lsTitle + "(" + it.nParam + ")");
			}
			else
			{
				csGame.my.flagBooster &= ~(1 << i);
				sM.gameObject.SetActive(false);
			}
			
			sM.bTrigger = (csGame.my.flagBooster & (1<<i)) != 0;
		}
		msBoosters[0].transform.parent.parent.GetComponent<csUIAlign>().Recalc(true);
	}
	
	public void Update()
	{
		msPing.UpdateText(csGame.net.miliAvgPing + " ms");
		// Handles one dirty request per frame and records when the roster last changed.
		if(nDirty > 0)
		{
			tLastEntered = Time.time;
			UpdateUnits();
			msHelp.UpdateText(strText);
			nDirty--;
		}

		if(!CheckPing())
		{
			tLeftTime = -999;
		}
		
		switch(nState)
		{
		case State_enum.Change2Garage:	_ChangeRoom(false);	Clear();	nState = State_enum.Idle;	break;
		case State_enum.Change2Waiting:	ShowNextMap();	_ChangeRoom(true);	UpdateBooster();	nState = State_enum.Idle;	break;
		// During the last three seconds only the exit check runs; the state returns to Idle once
		// the countdown is cancelled.
		case State_enum.CountDown:	if(tLeftTime == -999)	nState = State_enum.Idle;	return;	// Don't touch anythings at countdown time/
		case State_enum.Idle:			UpdateTouch();		UpdateBonus();
										for(int i = 0; i < 5; ++i)
										{
											tIdleTime[i] -= Time.deltaTime;
											// Labels show the remaining seconds rounded to two
											// digits, so 5.2 shows 05, and show the button text
											// once ready.
											msCTButtons[i].UpdateText(tIdleTime[i] <= 0 ? csText.get(typeButtons[i]) : string.Format("{0:00.}", tIdleTime[i]));
										}
										btnRoomLock.bEnable = (tIdleTime[3] <= 0) && !bForceMatch;
										// Force start is enabled only when the teams differ in
										// size.
										btnForcedMatchLock.bEnable = tIdleTime[4] <= 0 && (countTeamMember(0) != countTeamMember(1));
										
										unitRoot.rotation = Quaternion.Lerp(unitRoot.rotation, 
																			Quaternion.LookRotation(csGame.my.idTeam==0?Vector3.forward:Vector3.back), 
																			Time.deltaTime * 5);
										break;
		}
		
		if(tLeftTime >= 0)
		{
			// The countdown field keeps a second coroutine from starting.
			if(countdown == null) countdown = StartCoroutine("CountDown");
		}
		else
		{
			msCountDown.UpdateText("--");
		}
	}
	
	/// <summary>
	/// Once per second, tLeftTime drops by one and its truncated value is shown; from 3 and below
	/// the room enters the CountDown state. Starting from 4.5, the display shows 3 with no
	/// countdown sound, since the value never equals 3 exactly. At zero the game starts, while -999
	/// set elsewhere exits without starting.
	/// </summary>
	private IEnumerator CountDown()
	{
		do
		{
			if(tLeftTime > 0) 
			{
				msCountDown.UpdateText(((int)(tLeftTime-=1)).ToString());
				if(tLeftTime <= 3)
				{
					nState = State_enum.CountDown;
					if(tLeftTime == 3)
						PlayOneShot(sndCountDown);
				}
				else
				{
					PlayOneShot(sndTick);
				}
			}
			yield return new WaitForSeconds(1);
		}
		while(tLeftTime > 0);
		
		countdown = null;
		if(tLeftTime != -999)
		{
			StartGame();
		}
	}
	
	private void UpdateBonus()
	{
		waitingBonus += Time.deltaTime;
		// The fractional part shows when a whole second has just passed, so the label refreshes
		// about once per second.
		float nRemainSeconds = waitingBonus - (int)waitingBonus;
		if(nRemainSeconds <= Time.deltaTime)
		{
			// The bonus grows 10 per full minute up to 50: 150 seconds give 20.
			msBonusInfo.UpdateText(string.Format(csText.get(csText.Type.ROOM_WAITBONUS), Mathf.Clamp((int)(waitingBonus / 60) * 10, 0, 50)));
		}
		// The timer fills over each minute and stays full from 300 seconds on.
		bonusTimer.renderer.material.SetFloat("_Ratio", waitingBonus >= 300? 1: waitingBonus % 60 / 60);
		
		// The force-match button flashes when no countdown runs and the roster has been unchanged
		// for 10 seconds.
		lerpForcedMatch.tAutoFlash = (tLeftTime < 0 && tLastEntered < Time.time - 10)? 1: 0;
	}

	private void ShowNextMap()
	{
		if(csGame.nRevision >= 2)
		{
            int cntSceneArea = Enum.GetValues(typeof(csGame.Scene)).Length - 6;
			imgNextMap.renderer.material.mainTexture = (Texture)Resources.Load("imgMap/"+(csNetwork.nRoomID % cntSceneArea + 1));
		}
	}

	private void UpdateTouch()
	{
		foreach(Touch touch in Input.touches)
		{
			if(touch.phase == TouchPhase.Began)
			{
				Ray ray = unitCam.ScreenPointToRay(touch.position);
				RaycastHit hitInfo;
				// Only touches that start on a red or blue team unit, and not over static UI,
				// count; the first hit each frame wins.
				if(Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, (1 << (int)csUnitBase.Layer.RedTeam) | (1 << (int)csUnitBase.Layer.BlueTeam)) && !IsThereStaticUI(touch.position))
				{
					OnFocus(hitInfo.collider.attachedRigidbody.GetComponent<csUnitBase>());
					break;
				}
			}
		}
	}
	
	public bool ChangeRoom(bool bWaitingRoom)
	{
		// Requests are accepted only when Idle, so a pending change or countdown turns them away.
		if(nState == State_enum.Idle)
		{
			nState = bWaitingRoom? State_enum.Change2Waiting : State_enum.Change2Garage;
			return true;
		}
		return false;
	}
	
	private void _ChangeRoom(bool bWaitingRoom)
	{
		AnimationState anim = unitCam.gameObject.animation["waiting2garage"];
		// A speed of -1 is treated as already showing the waiting room, so a request that matches
		// the current direction does nothing.
		if(anim.speed == -1 == bWaitingRoom) return;
		
		ShowAnimation(unitCam.gameObject, "waiting2garage", !bWaitingRoom);
		uiWaitingRoom.SetActive(bWaitingRoom);  uiGarage.SetActive(!bWaitingRoom);
		
		csGame.theGame.ShowWait(false);
	}
	
	private void AddAIUser(int seed, int nMember)
	{
		// Seeding first makes the same seed produce the same guests.
		UnityEngine.Random.seed = seed;
		
		syncMembers.Enter();
		int nOldCount = slots.Count;
		// Adds guests until nMember are added or the room holds 10 slots.
		for(int i = 0; i < nMember && nOldCount + i < 10; ++i)
		{
			player guest = createRandomPlayer(nOldCount + i, seed + i);
			slots.Add(new csSlot(guest, null));
			AddHelp(string.Format(csText.get(csText.Type.FR_ENTERED), guest.Name));
		}
		nDirty++;
		syncMembers.Leave();
	}
	
	private player createRandomPlayer(int idx, int seed)
	{
		UnityEngine.Random.seed = seed;
		player p = new player();
		// Guest RIDs are negative, starting at -16 for index 0, and teams alternate by index
		// parity.
		p.RID = -(idx + 16);
		p.RP = 1000;
		p.Exp = UnityEngine.Random.Range(500, 5000);
		p.idTeam = idx & 1;
		int cType = UnityEngine.Random.Range(0, 5);
		int nParts2 = (int)csGarage.AvailSkills[cType, 0];
		int nParts1 = (int)csGarage.AvailSkills[cType, 1];
		// Packs the unit type into the top byte, with the two part values placed at bits 8 and 0.
		p.Avatar = cType << 24 | nParts1 << 8 | nParts2;
		p.SRDHK = 0x20820820;
		p.Name = "Guest" + UnityEngine.Random.Range(10000, 100000);
		p.SPEC = "00000000000000000000000000" + UnityEngine.Random.Range(0, 8);
		p.FID  = "http://avatars.example/ms4/" + UnityEngine.Random.Range(0, 1033) + ".jpg";
		p.LOC = csText.GetRandom("kr/jp/us/de/an/ar/br/ca/cn/gb/gf/id/");
		return p;
	}
}
