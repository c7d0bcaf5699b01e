// Stand-in for the Unity 4 engine's UnityEngine.Coroutine.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal string methodName;

		internal Coroutine()
		{
		}
	}
}
