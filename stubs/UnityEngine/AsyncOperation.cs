// Stand-in for the Unity 4 engine's UnityEngine.AsyncOperation (what LoadLevelAsync returns): the level loads at the end of the frame, as LoadLevel does.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
	}
}
