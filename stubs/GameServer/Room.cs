// Stand-in for the game's server: a team room (id 0x40000000 and up); its members are the sessions in it.
using System;

namespace LocalServer;

public class Room
{
	public const int FIRST_ID = 0x40000000, MAX_MEMBERS = 10, COUNTDOWN = 20;

	public int Id, Type;
	public bool Locked;				// LockRoom: not found by FindRoom, sent with a negative id
	public bool Closed;				// CloseRoom / Started: nobody joins any more
	public DateTime? Start;			// when full: the time the countdown ends
}
