// Stand-in for the Unity 4 engine's UnityEngine.WheelCollider: keeps the torques and angle code sets; the wheel turns only when the host sets rpm.
namespace UnityEngine
{
	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;

		public float rpm { get; internal set; }
	}
}
