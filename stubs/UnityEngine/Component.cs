// Stand-in for the Unity 4 engine's UnityEngine.Component.
namespace UnityEngine
{
	public class Component : Object
	{
	}
}
