// Stand-in for the game's server: the console program (dotnet run --project stubs/GameServer [port] [--revision N]).
using System;
using System.Threading;

namespace LocalServer;

public static class Program
{
	/// <summary>
	/// Listens on 127.0.0.1 (port 17470 or the argument) and logs every page; --revision N: the
	/// revision the login reports (GameServer.Revision). Console
	/// commands: "notice TEXT" (a toast for everyone), "down SECONDS" (the server-down notice; 0
	/// disconnects now), "accounts", "quit".
	/// </summary>
	public static void Main(string[] args)
	{
		GameServer server = new GameServer();
		server.LogTo = Console.Out;
		int port = GameServer.PORT;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--revision") server.Revision = int.Parse(args[++i]);
			else port = int.Parse(args[i]);
		}
		server.Start(port);
		Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port + ", " + server.Catalogue.Count + " catalogue items, revision " + server.Revision);

		while (true) {
			string line = Console.ReadLine();
			if (line == null) { Thread.Sleep(Timeout.Infinite); }
			string[] cmd = line.Trim().Split(new char[] { ' ' }, 2);
			switch (cmd[0]) {
			case "notice":	server.Notify(cmd.Length > 1 ? cmd[1] : "", 5f);	break;
			case "down":	server.ServerDown(int.Parse(cmd[1]));	break;
			case "accounts":
				lock (server.Sync)
					foreach (Account a in server.Accounts)
						Console.WriteLine(a.RID + " " + a.Name + " UUID " + a.UUID + " gold " + a.Gold + " MS " + a.MS + " exp " + a.Exp + " " + a.Win + "/" + a.Lose + " RP " + a.RP + " items " + a.Items.Count);
				break;
			case "quit":	server.Stop();	return;
			}
		}
	}
}
