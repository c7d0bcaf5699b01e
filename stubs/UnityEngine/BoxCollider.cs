// Stand-in for the Unity 4 engine's UnityEngine.BoxCollider: a box of a size around a centre, in the object's space.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// The world box around the eight corners.
		public override Bounds bounds
		{
			get
			{
				Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				return b;
			}
		}
	}
}
