using System;
using System.Buffers.Binary;
using UnityEngine;

/// <summary>
/// The client of the game server: connection, rooms, in-match messages, pings and the ASP page
/// requests whose replies come back as csTextFile. Everything that needs the real connection is
/// issue 4. The readers of typeSerialized and Float2Half are plain and work now.
/// </summary>
public class csNetwork {
	public delegate void OnNetwork_AckURL(csTextFile src);
	public delegate void OnNetwork_Connect(csNetwork con, bool bConnected);
	public delegate void OnNetwork_Disconnect(csNetwork con);
	public delegate void OnNetwork_Notification(string strMessage, float tAlive);
	public delegate void OnNetwork_SystemNotify(typeNotify msg);
	public delegate void OnNetwork_Talk(int idFrom, byte type, byte[] data);
	public delegate void OnNetwork_EnterRoom(int nRoomID);
	public delegate void OnNetwork_FindRoom(int idRoom, player[] members);	// a negative id is a locked room
	public delegate void OnNetwork_EnterPlayer(int nSecondsLeft, player p);
	public delegate void OnNetwork_LeavePlayer(int RID);
	public delegate void OnNetwork_Ping(int mili);

	public enum TeamPlay { OpenRoom, CloseRoom, LockRoom, Started, GameWin, GameLose };
	public enum TalkProtocol { Command_GameStatistics, Mission };

	/// <summary>A notice from the server; type 1 = server going down in nParam1 seconds (≤0: now).</summary>
	public struct typeNotify {
		public int nNotifyType;
		public int nParam1;
	}

	/// <summary>
	/// One in-match message: sender, event type and payload, read in order (little-endian).
	/// A struct, so readers given it by ref move the caller's read position.
	/// </summary>
	public struct typeSerialized {
		public int idFrom;
		public byte idSub;
		public byte[] szStream;
		int nRead;

		public typeSerialized(int idFrom, byte idSub, byte[] szStream)
		{
			this.idFrom = idFrom;
			this.idSub = idSub;
			this.szStream = szStream;
			nRead = 0;
		}

		/// <summary>Bytes still unread.</summary>
		public int Length { get { return (szStream == null ? 0 : szStream.Length) - nRead; } }

		public void Skip(int n) { nRead += n; }

		public byte GetByte() { return szStream[nRead++]; }

		public ushort GetWord()
		{
			ushort v = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 2));
			nRead += 2;
			return v;
		}

		public int GetInt()
		{
			int v = BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 4));
			nRead += 4;
			return v;
		}

		public float GetFloat()
		{
			float v = BinaryPrimitives.ReadSingleLittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 4));
			nRead += 4;
			return v;
		}

		/// <summary>A 16-bit half float, as written by Float2Half.</summary>
		public float GetHalf()
		{
			Half v = BinaryPrimitives.ReadHalfLittleEndian(new ReadOnlySpan<byte>(szStream, nRead, 2));
			nRead += 2;
			return (float)v;
		}

		public Vector3 GetVector3()
		{
			float x = GetFloat();
			float y = GetFloat();
			float z = GetFloat();
			return new Vector3(x, y, z);
		}
	}

	public static int nRoomID = 0;		// 0 = lobby, ≥0x40000000 = team room
	public static int gameIdx;			// Talk target of the server's game handler; set by the connection (issue 4)

	/// <summary>The bits of the 16-bit half float nearest to f.</summary>
	public static ushort Float2Half(float f)
	{
		return BitConverter.HalfToUInt16Bits((Half)f);
	}

	public int idConnection;			// the server index given to Connect

	public OnNetwork_Connect cbConnect;
	public OnNetwork_Disconnect cbDisconnect;
	public OnNetwork_Notification cbNotification;
	public OnNetwork_SystemNotify cbSystemNotify;
	public OnNetwork_Talk cbTalk;
	public OnNetwork_EnterRoom cbEnterRoom;
	public OnNetwork_FindRoom cbFindRoom;

	OnNetwork_EnterPlayer cbEnterPlayer;
	OnNetwork_LeavePlayer cbLeavePlayer;

	public int miliAvgPing { get { throw new NotImplementedException("issue 4: network"); } }

	public void Connect(int idConnection, string ip, int port, OnNetwork_Connect cb, OnNetwork_Disconnect cbDisconnect)
	{
		throw new NotImplementedException("issue 4: network");
	}

	public bool isConnected() { throw new NotImplementedException("issue 4: network"); }
	public void Disconnect() { throw new NotImplementedException("issue 4: network"); }
	public void DelayedDisconnect(float tDelay = 0) { throw new NotImplementedException("issue 4: network"); }
	public void CancelDelayedDisconnect() { throw new NotImplementedException("issue 4: network"); }
	public void Poll() { throw new NotImplementedException("issue 4: network"); }
	public void SetLocale() { throw new NotImplementedException("issue 4: network"); }

	public void EnterRoom(int idRoom) { throw new NotImplementedException("issue 4: network"); }
	public void JoinRoomEX(int idRoom) { throw new NotImplementedException("issue 4: network"); }
	public void CreateRoom(int nRoomType) { throw new NotImplementedException("issue 4: network"); }
	public void FindRoomEX(int nRoomType) { throw new NotImplementedException("issue 4: network"); }
	public void ReloadRoomEX() { throw new NotImplementedException("issue 4: network"); }
	public void ReportTeamAction(TeamPlay action) { throw new NotImplementedException("issue 4: network"); }
	public void UpdateMyChange(int idTeam) { throw new NotImplementedException("issue 4: network"); }

	/// <summary>Either callback may be null.</summary>
	public void SetTeamPlayCallBacks(OnNetwork_EnterPlayer cbEnterPlayer, OnNetwork_LeavePlayer cbLeavePlayer)
	{
		this.cbEnterPlayer = cbEnterPlayer;
		this.cbLeavePlayer = cbLeavePlayer;
	}

	public void EnablePing(bool bEnable) { throw new NotImplementedException("issue 4: network"); }
	public void CheckPing(OnNetwork_Ping cb, bool bRepeat) { throw new NotImplementedException("issue 4: network"); }

	/// <summary>target 0 = the room, gameIdx = the server's game handler, else one player's RID.</summary>
	public void Talk(int target, int RID, byte type, byte[] data) { throw new NotImplementedException("issue 4: network"); }
	public void Sync(int RID, byte type, byte[] data) { throw new NotImplementedException("issue 4: network"); }
	public void Report(int code, int param = 0) { throw new NotImplementedException("issue 4: network"); }

	/// <summary>Asks for an ASP page ("X.asp?..."); the reply comes to cb as a csTextFile.</summary>
	public void ReqURL(string strPage, OnNetwork_AckURL cb) { throw new NotImplementedException("issue 4: network"); }

	public int ReadInt() { throw new NotImplementedException("issue 4: network"); }
	public string ReadString(int nLength) { throw new NotImplementedException("issue 4: network"); }
}
