/*
 * Encodes and decodes the game's network events. OnEvent takes an incoming serialized message,
 * switches on its sub-id and passes it to the waiting room, the message log, the arena or the
 * sending unit. The Shoot, Sync and Talk helpers pack payloads with BinaryWriter. When the static
 * net is null they enqueue the message into csGame.netEvent; otherwise they send it through net.
 * Each payload's write order must match the read order in the matching OnEvent case. The only
 * static state is net and the tGlobalCool button cooldown.
 */
using System.IO;
using UnityEngine;

public class csNetEventHelper {
  /// <summary>
  /// A null net means there is no connection, so outgoing events are looped back through
  /// csGame.netEvent instead of being sent.
  /// </summary>
  public static csNetwork net = null;
  /// <summary>
  /// Values travel as the byte idSub. No member uses 1 or 2, and counting resumes at NetStream = 3,
  /// so NetControl = 4 and PushButton0Position through PushButton1 are 5 to 8. The PushButton
  /// members must stay adjacent because index arithmetic is done on them.
  /// </summary>
  public enum NetEvent : int {
    NetText,        //0 세션채팅
    NetStream = 3,  //유닛스트림
    NetControl,     //유닛인풋
    PushButton0Position,//버튼0누름/위치포함
    PushButton1Position,//버튼1누름/위치포함
    PushButton0,    //버튼0누름
    PushButton1,    //버튼1누름
    UseXtraSkill,   //크진케만 쓰는 키
    ChangeAimTarget,
    ClickOnTarget,
    Stop,
    AutoFireOn,
    AutoFireOff,
    CombatStart,    //전투시작
    OnPlayerDisconect,    //누군가 나감(WR, GM)
    OnPlayerPause,    //누가 일시 정지
    IamReady,       //준비되었다
    InstantiateUnit,  //유닛생성
    Revive,           //부활(키누름)
    NukeAt,           //무케 쏨
    Napalm,           //내팜 쏨
    StartSpawn,       //사당에서 부활신호
    Spawn,            //사당에서 부활
    Score,            //점수
    Damaged,          //타격입음
    Destroyed,        //유닛파괴
    AreaDamage,       //범위데미지
    GameResult,       //결과
    ReportPing,       //핑
    AddEffect,        //이펙트
    MineExplode,      //지뢰
  };
  /// <summary>
  /// Holds a realtime timestamp. PushButton refuses every press until Time.realtimeSinceStartup
  /// passes it.
  /// </summary>
  static float tGlobalCool = 0f;
  public const float GlobalCoolTime = 0.5f;
  public static void OnEvent(csNetwork.typeSerialized sync) {
    int nFrom = sync.idFrom;
    // Session-wide and arena-wide events are handled here. Every other id falls to default and is
    // treated as input for the sender's unit.
    switch ((NetEvent)sync.idSub) {
      case NetEvent.NetText:
        if (csWaitingRoom.theWaitRoom != null) csWaitingRoom.theWaitRoom.OnTextIncomming(nFrom, sync.szStream);
        if (csMsgLogDialog.theLog != null) csMsgLogDialog.theLog.OnTextIncomming(nFrom, sync.szStream);
        break;
      case NetEvent.InstantiateUnit:          //최초 전투 시작하면 받는 메시지 (전투중 유닛생성 없음)
        if (csArena.theArena != null) csArena.theArena.InstantiateUnit(sync); 
        return;
      case NetEvent.IamReady:
        csArena.OnReadyPlayer(sync.idFrom, sync.GetInt());
        return;
      case NetEvent.CombatStart:
        if (csArena.theArena != null) csArena.theArena.OnCombatStart(true);
        return;
      // The arena takes precedence. Without an arena the waiting room handles the disconnect, and
      // if neither exists the event is re-enqueued locally with no payload.
      case NetEvent.OnPlayerDisconect:
        if (csArena.theArena != null) {
          csArena.theArena.DeletePlayer(nFrom);
        } else {
          if (csWaitingRoom.theWaitRoom != null) csWaitingRoom.theWaitRoom.OnPlayerDisconect(nFrom);
          else OnPlayerDisconect(nFrom);
        }
        break;
      case NetEvent.OnPlayerPause:
        if (csArena.theArena != null) csArena.theArena.PausePlayer(nFrom);
        break;
      case NetEvent.Score:
        // The first argument is true only when the sender id is 1.
        if (csArena.theArena != null) csArena.theArena.AddScore(nFrom == 1, sync.GetInt());
        break;
      case NetEvent.AreaDamage:
        if (csArena.theArena != null) {
          // The read order mirrors ShootAreaDamage: a 12-byte vector, then the radius, w and h.
          Vector3 gz = sync.GetVector3();
          float fr = sync.GetFloat();
          float w = sync.GetFloat();
          float h = sync.GetFloat();
          csArena.theArena.DoAreaHit(nFrom, gz, fr, w, h);
        }
        break;
      case NetEvent.GameResult:
        if (csArena.theArena != null) csArena.theArena.OnGameResult(sync);
        break;
      case NetEvent.ReportPing:
        if (csWaitingRoom.theWaitRoom != null) {
          // SendPingTime writes two ints, which is 8 bytes. A 4-byte payload carries only the
          // ping, so 0 is passed as the second value.
          if (sync.Length == 4) csWaitingRoom.theWaitRoom.OnPlayerPing(nFrom, sync.GetInt(), 0);
          else csWaitingRoom.theWaitRoom.OnPlayerPing(nFrom, sync.GetInt(), sync.GetInt());
        }
        break;
      case NetEvent.MineExplode:
        // This case needs no arena check, unlike the unit events below.
        csMine.Trigger(nFrom, sync.GetVector3());
        break;
      default://유닛관련
        // Unit events are silently dropped when there is no arena or no unit for the sender id.
        if (csArena.theArena == null) return;

        csUnitBase u = csArena.theArena.GetUnit(nFrom);
        if (u == null) return;
        switch ((NetEvent)sync.idSub) {
          case NetEvent.NetStream:
            u.SyncRead(ref sync);
            break;
          case NetEvent.NetControl:
            u.netInput.SyncFrom(ref sync);
            break;
          case NetEvent.PushButton0Position:
          case NetEvent.PushButton1Position:
            // The offset gives the button index: id 5 gives 0 and id 6 gives 1. The target
            // position comes from the payload.
            u.DoAction(sync.idSub - (int)NetEvent.PushButton0Position, sync.GetVector3());
            break;
          case NetEvent.PushButton0:
          case NetEvent.PushButton1:
            // Buttons without a payload act at the unit's current position.
            u.DoAction(sync.idSub - (int)NetEvent.PushButton0, u.transform.position);
            break;
          case NetEvent.UseXtraSkill:
            u.UseXtra();
            break;
          case NetEvent.ChangeAimTarget:
            u.ChangeTarget(csArena.theArena.GetUnit(sync.GetInt()));
            break;
          case NetEvent.ClickOnTarget:
            // Only the pending target on netInput is stored. ChangeAimTarget, by contrast, calls
            // ChangeTarget directly.
            u.netInput.unitNewTarget = csArena.theArena.GetUnit(sync.GetInt());
            break;
          case NetEvent.Stop:
            u.Stop();
            break;
          case NetEvent.AutoFireOn:
            u.bAutoFire = true;
            break;
          case NetEvent.AutoFireOff:
            u.bAutoFire = false;
            break;
          case NetEvent.Revive:
            // The sender id is revived by the spawner of its own team.
            if (u.bRedTeam) csArena.theArena.redSpawner.Revive(sync.idFrom);
            else csArena.theArena.blueSpawner.Revive(sync.idFrom);
            break;
          case NetEvent.NukeAt:
            (u as csNuker).ShootNuke(sync.GetVector3());
            break;
          case NetEvent.Napalm:
            (u as csDealer).ExhaleNaplm(csArena.theArena.GetUnit(sync.GetInt()));
            break;
          case NetEvent.StartSpawn:
            (u as csHome).OnStartSpawn(sync.GetInt());
            break;
          case NetEvent.Spawn:
            (u as csHome).Spawn(sync.GetInt());
            break;
          case NetEvent.Damaged: {
            // Reads int, float, float, the same order ShootDamaged writes.
            int ridFrom = sync.GetInt();
            float w = sync.GetFloat();
            float h = sync.GetFloat();
            u.OnDamage(ridFrom, w, h);
          }
            break;
          case NetEvent.Destroyed:
            // Health is forced to 0 before OnDestroyed receives the killer id from the payload.
            u.health_point = 0;
            u.OnDestroyed(sync.GetInt());
            break;
          case NetEvent.AddEffect: {
              int ridFrom = sync.GetInt();
              // Mirrors SyncEffect: an int source, then byte skill, byte level and a
              // half-precision duration.
              csUnitBase.Skill sk = (csUnitBase.Skill)sync.GetByte();
              int nLevel = sync.GetByte();
              float fDuration = sync.GetHalf();
              u.AddEffect(new csEffect(sk, ridFrom, fDuration, nLevel));
            }
            break;
        }
        break;
    }
  }
  public static void OnPlayerDisconect(int RID) {
    // Only enqueues locally; nothing is sent to other peers.
    csGame.netEvent.Enqueue(new csNetwork.typeSerialized(RID, (byte)NetEvent.OnPlayerDisconect, null));
  }
  /// <summary>
  /// A null data argument sends the event with no payload, as UseXtraSkill and the plain PushButton
  /// events do.
  /// </summary>
  public static void ShootEvent(NetEvent evt, int RID, byte[] data = null) {
    if (net == null) csGame.netEvent.Enqueue(new csNetwork.typeSerialized(RID, (byte)evt, data));
    else net.Sync(RID, (byte)evt, data);
  }
  public static void ShootEvent(NetEvent evt, int RID, int v) {
    // The payload is the int's 4 bytes, little-endian as BinaryWriter always writes.
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write(v);
    ShootEvent(evt, RID, ms.ToArray());
  }
  /// <summary>
  /// The payload is 12 bytes: x, y, z as full floats.
  /// </summary>
  public static void ShootEvent(NetEvent evt, int RID, Vector3 v) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    WriteVector3(ref bw, v);
    ShootEvent(evt, RID, ms.ToArray());
  }
  /// <summary>
  /// Uses the same local-or-network routing as ShootEvent, but takes a raw byte id that need not be
  /// a NetEvent.
  /// </summary>
  public static void SyncObject(int RID, byte iRID, byte[] syncData) {
    if (net == null) csGame.netEvent.Enqueue(new csNetwork.typeSerialized(RID, iRID, syncData));
    else net.Sync(RID, iRID, syncData);
  }
  /// <summary>
  /// Offline, OnEvent is called immediately instead of being queued. Online, the message is talked
  /// to idTalkTarget.
  /// </summary>
  public static void InstantiateUnit(player info, int idTalkTarget = 0) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write((byte)info.idTeam);
    // The avatar bytes go out as the top byte, then the low byte, then bits 8–15, then bits 16–23.
    // For example, 0x04030201 is written as 04 01 02 03.
    bw.Write((byte)(info.Avatar >> 24));
    bw.Write((byte)(info.Avatar & 255));
    bw.Write((byte)((info.Avatar>>8) & 255));
    bw.Write((byte)((info.Avatar>>16) & 255));
    bw.Write(info.flagBooster);
    if (net == null) OnEvent(new csNetwork.typeSerialized(info.RID, (byte)NetEvent.InstantiateUnit, ms.ToArray()));
    else net.Talk(idTalkTarget, info.RID, (byte)NetEvent.InstantiateUnit, ms.ToArray());
  }
  public static void ShootDamaged(int RID, int ridFrom, float w, float h) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write(ridFrom);
    bw.Write(w);
    bw.Write(h);
    ShootEvent(NetEvent.Damaged, RID, ms.ToArray());
  }
  public static void ShootAreaDamage(int RID, Vector3 gz, float fr, float w, float h) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    WriteVector3(ref bw, gz);
    bw.Write(fr);
    bw.Write(w);
    bw.Write(h);
    ShootEvent(NetEvent.AreaDamage, RID, ms.ToArray());
  }
  /// <summary>
  /// Returns false when the unit is disabled, dead or out of charges for that button. It also
  /// returns false during the cooldown.
  /// </summary>
  public static bool PushButton(csUnitBase unit, int idxButton) {
    if (!unit.enabled || !unit.IsAlive || unit.nLeftAux[idxButton] <= 0) return false;
    if (tGlobalCool > Time.realtimeSinceStartup) return false;
    // The cooldown is armed before the skill checks, so a refused Nuke still blocks presses. For
    // example, a press at 10.0 s sets 10.5 s, and a press at 10.3 s then fails.
    tGlobalCool = Time.realtimeSinceStartup + csNetEventHelper.GlobalCoolTime;
    // Index 2 is the extra skill. It only needs a charge in nLeftAux[2] and never consults
    // typeAux.
    if (idxButton == 2) {
      ShootEvent(NetEvent.UseXtraSkill, unit.RID);
      return true;
    }
    switch (unit.typeAux[idxButton]) {
      case csUnitBase.Skill.Mine:
      case csUnitBase.Skill.AreaSlow:
      case csUnitBase.Skill.AreaShield:
      case csUnitBase.Skill.RemoveBuff:
      case csUnitBase.Skill.DropMedKit:
        // Placed skills carry the unit's current position. Button 1 becomes PushButton1Position.
        ShootEvent(NetEvent.PushButton0Position + idxButton, unit.RID, unit.transform.position);
        return true;
      case csUnitBase.Skill.Nuke:
        // Nuke is refused with a sound unless the unit is nearly stationary (_velocity at most
        // 0.1) and ltq is 0.
        if (unit._velocity > 0.1f || unit.ltq != 0) {
          unit.PlayOneShot(csUnitBase.sndIllegal);
          return false;
        }
        goto default;
      default:
        ShootEvent(NetEvent.PushButton0 + idxButton, unit.RID);
        return true;
    }
  }

  public static void SyncEffect(int RID, csEffect e) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write(e.ridFrom);
    bw.Write((byte)e.type);
    bw.Write((byte)e.nSkillLevel);
    // The duration is packed to half precision and decoded with GetHalf on receipt.
    bw.Write(csNetwork.Float2Half(e.tDuration));
    ShootEvent(NetEvent.AddEffect, RID, ms.ToArray());
  }
  public static void ReportXtraUsed() {
    if (net != null) {
      net.Report((int)csGame.ReportCode.ClaimedXtra);
      // The arena is marked dirty only when a connection exists.
      csArena.theArena.bDirtyDB = true;
    }
  }
  public static void ReportBoosterUsed() {
    if (net != null) {
      net.Report((int)csGame.ReportCode.UseBooster, csGame.my.flagBooster);
    }
  }
  public static void EndOfGame(bool bWin) {
    if (net != null) {
      net.ReportTeamAction((bWin) ? csNetwork.TeamPlay.GameWin : csNetwork.TeamPlay.GameLose);
    }
  }
  public static void SendGameStatistics(csUnitBase[] units) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);

    // Each record is the RID, the three accumulators and then three UInt16 counts. Units with RID
    // ≤ 0 are skipped, and no record count is written.
    foreach (csUnitBase u in units) {
      if (u.RID <= 0) continue;
      bw.Write(u.RID);
      bw.Write(u.acc_moved);
      bw.Write(u.acc_hit);
      bw.Write(u.acc_dmg);
      // The UInt16 cast keeps only the low 16 bits of each count.
      bw.Write((System.UInt16)u.nKill);
      bw.Write((System.UInt16)u.nAssist);
      bw.Write((System.UInt16)u.nDeath);
    }
    // The trailer is both scores, then an int that is 1 if red won and 0 otherwise.
    bw.Write(csArena.theArena.nRedScore);
    bw.Write(csArena.theArena.nBlueScore);
    bw.Write((csArena.theArena.IsRedWin())?1:0);
    net.Talk(csNetwork.gameIdx, csGame.my.RID
      , (byte)csNetwork.TalkProtocol.Command_GameStatistics, ms.ToArray());
  }
  public static void SendPingTime(int mili) {
    // Negative ping measurements are dropped without sending.
    if (mili < 0) return;
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write(mili);
    bw.Write(csGame.nSupportRevision);
    ShootEvent(NetEvent.ReportPing, csGame.my.RID, ms.ToArray());
  }
  public static void SyncMission(int nType, int nBonus, int nAction) {
    MemoryStream ms = new MemoryStream();
    BinaryWriter bw = new BinaryWriter(ms);
    bw.Write(nType);
    bw.Write(nBonus);
    bw.Write(nAction);
    // Sends through csGame.net rather than the static net, with -1 as the sender id.
    csGame.net.Talk(csNetwork.gameIdx, -1, (byte)csNetwork.TalkProtocol.Mission, ms.ToArray());
  }
  /// <summary>
  /// Writes 12 bytes of full-precision floats, matching GetVector3 on the reading side.
  /// </summary>
  public static void WriteVector3(ref BinaryWriter bw, Vector3 v) {
    bw.Write(v.x);
    bw.Write(v.y);
    bw.Write(v.z);
  }
  /// <summary>
  /// Half-precision variant: each component goes through Float2Half.
  /// </summary>
  public static void WriteHalf3(ref BinaryWriter bw, Vector3 v) {
    bw.Write(csNetwork.Float2Half(v.x));
    bw.Write(csNetwork.Float2Half(v.y));
    bw.Write(csNetwork.Float2Half(v.z));
  }
  /// <summary>
  /// Writes the components in x, y, z, w order, each as a half.
  /// </summary>
  public static void WriteQuaternion(ref BinaryWriter bw, Quaternion q) {
    bw.Write(csNetwork.Float2Half(q.x));
    bw.Write(csNetwork.Float2Half(q.y));
    bw.Write(csNetwork.Float2Half(q.z));
    bw.Write(csNetwork.Float2Half(q.w));
  }
}
