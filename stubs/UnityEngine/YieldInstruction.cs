// Stand-in for the Unity 4 engine's UnityEngine.YieldInstruction: the base of what a coroutine yields.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
