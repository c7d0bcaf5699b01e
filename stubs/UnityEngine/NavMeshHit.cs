// Stand-in for the Unity 4 engine's UnityEngine.NavMeshHit.
namespace UnityEngine
{
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}
}
