// Stand-in for the Unity 4 engine's UnityEngine.Light: nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
	}
}
