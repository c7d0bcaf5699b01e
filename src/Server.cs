/// <summary>One game server of the list in csGame.servers: its shown name and its address.</summary>
public class Server {
	public string name;
	public string ip;

	public Server(string name, string ip)
	{
		this.name = name;
		this.ip = ip;
	}
}
