// Stand-in for the Unity 4 engine's UnityEngine.Collision: what OnCollisionEnter is given.
namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
