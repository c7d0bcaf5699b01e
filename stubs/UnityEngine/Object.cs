// Stand-in for the Unity 4 engine's UnityEngine.Object: the base of every engine object.
namespace UnityEngine
{
	public class Object
	{
	}
}
