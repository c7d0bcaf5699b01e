using UnityEngine;

/// <summary>The motion of a rigidbody kept while it is frozen (LockDownShot).</summary>
public class csDynamic {
	public Vector3 velocity;
	public Vector3 angularVelocity;

	public void Store(Rigidbody rb) {
		velocity = rb.velocity;
		angularVelocity = rb.angularVelocity;
	}

	public void Restore(Rigidbody rb) {
		rb.velocity = velocity;
		rb.angularVelocity = angularVelocity;
	}
}
