// Stand-in for the game's server: the frame layout shared with src/csNetwork.cs (described at its top).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace LocalServer;

public static class Wire
{
	// Message types, as in csNetwork.
	public const byte SetLocale = 1, EnterRoom = 2, FindRoom = 3, CreateRoom = 4, JoinRoom = 5, ReloadRoom = 6, TeamAction = 7,
		UpdateMyChange = 8, Talk = 9, Sync = 10, Report = 11, Ping = 12, Page = 13;
	public const byte Hello = 100, PageReply = 101, TalkFrom = 102, EnteredRoom = 103, FoundRoom = 104, EnterPlayer = 105,
		LeavePlayer = 106, Notification = 107, SystemNotify = 108, Pong = 109;

	/// <summary>int32 length, type, then the fields: int, byte, float, string (counted UTF-8) or byte[] (as is).</summary>
	public static byte[] Frame(byte type, params object[] fields)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write(0);
		bw.Write(type);
		foreach (object o in fields) {
			if (o is int) bw.Write((int)o);
			else if (o is byte) bw.Write((byte)o);
			else if (o is float) bw.Write((float)o);
			else if (o is string) WriteString(bw, (string)o);
			else if (o is byte[]) bw.Write((byte[])o);
		}
		byte[] frame = ms.ToArray();
		BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
		return frame;
	}

	public static void WriteString(BinaryWriter bw, string str)
	{
		byte[] b = Encoding.UTF8.GetBytes(str);
		bw.Write(b.Length);
		bw.Write(b);
	}

	public static string ReadString(BinaryReader br)
	{
		return Encoding.UTF8.GetString(br.ReadBytes(br.ReadInt32()));
	}
}
