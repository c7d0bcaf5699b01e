// Stand-in for the Unity 4 engine's UnityEngine.GameObject.
namespace UnityEngine
{
	public class GameObject : Object
	{
	}
}
