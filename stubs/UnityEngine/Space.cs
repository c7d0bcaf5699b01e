// Stand-in for the Unity 4 engine's UnityEngine.Space.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
