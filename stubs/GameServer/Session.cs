// Stand-in for the game's server: one client connection, read on a thread of its own.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace LocalServer;

public class Session
{
	static int nextId = 1;

	public readonly int Id = Interlocked.Increment(ref nextId) - 1;
	public Account Account;				// set by ACC_LogIn
	public int RoomId;					// 0 = lobby
	public int LastRoomId, RoomType, Team;
	public string Locale = "en";

	readonly GameServer server;
	readonly TcpClient client;
	readonly NetworkStream stream;
	readonly object sendLock = new object();

	public Session(GameServer server, TcpClient client)
	{
		this.server = server;
		this.client = client;
		client.NoDelay = true;
		stream = client.GetStream();
	}

	public void Send(byte type, params object[] fields)
	{
		byte[] frame = Wire.Frame(type, fields);
		try {
			lock (sendLock) stream.Write(frame, 0, frame.Length);
		} catch (Exception) {
			Close();
		}
	}

	public void Close()
	{
		client.Close();
	}

	/// <summary>Reads frames until the connection closes, handing each to the server.</summary>
	public void Run()
	{
		try {
			byte[] len = new byte[4];
			while (true) {
				stream.ReadExactly(len, 0, 4);
				byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(len)];
				stream.ReadExactly(frame, 0, frame.Length);
				BinaryReader br = new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1));
				server.Handle(this, frame[0], br);
			}
		} catch (Exception e) {
			if (!(e is IOException || e is ObjectDisposedException || e is EndOfStreamException)) server.Log("session " + Id + ": " + e);
		}
		server.Closed(this);
		client.Close();
	}
}
