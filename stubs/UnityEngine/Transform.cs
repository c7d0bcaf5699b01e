// Stand-in for the Unity 4 engine's UnityEngine.Transform.
namespace UnityEngine
{
	public class Transform : Component
	{
	}
}
