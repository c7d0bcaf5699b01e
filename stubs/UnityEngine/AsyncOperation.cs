// Stand-in for the Unity 4 engine's UnityEngine.AsyncOperation (what LoadLevelAsync returns).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
	}
}
