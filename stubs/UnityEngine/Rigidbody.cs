// Stand-in for the Unity 4 engine's UnityEngine.Rigidbody: keeps the values code sets; there is no physics simulation, so forces move nothing; SweepTest moves its colliders' box.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 centerOfMass;
		public RigidbodyConstraints constraints;
		public int solverIterationCount = 7;

		public void AddRelativeForce(Vector3 force)
		{
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
		}

		public void Sleep()
		{
		}

		// The body's colliders' box moved along the direction: the nearest other collider it meets.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			Collider[] own = GetComponentsInChildren<Collider>();
			if (own.Length == 0) return false;
			Bounds b = own[0].bounds;
			foreach (Collider c in own) b.Encapsulate(c.bounds);
			return Physics.Cast(b.center, direction, b.extents, out hitInfo, distance, Physics.DefaultRaycastLayers, this);
		}

		// The closest point on the bounds of the body's collider (on it or below it), else the body's position.
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Collider col = GetComponentInChildren<Collider>();
			return col != null ? col.ClosestPointOnBounds(position) : transform.position;
		}
	}
}
