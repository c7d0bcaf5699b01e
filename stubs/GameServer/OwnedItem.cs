// Stand-in for the game's server: an item an account owns (a mech's info is its spec).
namespace LocalServer;

public class OwnedItem
{
	public int Id, Count, Used;
	public string Info = "";

	public OwnedItem(int id, int count, int used, string info)
	{
		Id = id;
		Count = count;
		Used = used;
		Info = info;
	}
}
