// Stand-in for the Unity 4 engine's UnityEngine.PhysicMaterial: a placeholder asset.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}
}
