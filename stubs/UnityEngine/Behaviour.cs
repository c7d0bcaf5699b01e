// Stand-in for the Unity 4 engine's UnityEngine.Behaviour.
namespace UnityEngine
{
	public class Behaviour : Component
	{
	}
}
