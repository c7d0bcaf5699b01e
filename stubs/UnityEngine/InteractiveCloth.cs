// Stand-in for the Unity 4 engine's UnityEngine.InteractiveCloth: keeps its settings; the cloth does not move.
namespace UnityEngine
{
	public class InteractiveCloth : Component
	{
		public Vector3 externalAcceleration;
		public float density = 1f;
	}
}
