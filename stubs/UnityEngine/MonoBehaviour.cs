// Stand-in for the Unity 4 engine's UnityEngine.MonoBehaviour.
namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
	}
}
