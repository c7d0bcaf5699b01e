// Stand-in for the Unity 4 engine's UnityEngine.ContactPoint.
namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
	}
}
