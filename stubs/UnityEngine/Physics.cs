// Stand-in for the Unity 4 engine's UnityEngine.Physics: no simulation; queries test the world boxes (Collider.bounds) of the enabled
// colliders of active objects in the layer mask, nearest first. A ray starting inside a box does not hit it, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static List<Collider> Colliders(int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in GameObject.live)
				if ((layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Collider && ((Collider)c).enabled) found.Add((Collider)c);
			return found;
		}

		// The distance along a unit direction at which the ray enters the box; false when it misses or starts inside.
		static bool Enter(Bounds b, Vector3 origin, Vector3 dir, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 min = b.min, max = b.max;
			for (int i = 0; i < 3; i++) {
				if (dir[i] == 0f) {
					if (origin[i] < min[i] || origin[i] > max[i]) { distance = 0f; return false; }
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = near;
			return near <= far && near >= 0f;
		}

		// The nearest box hit by a ray, each grown by a half size (a box swept along the ray), skipping one body's colliders.
		internal static bool Cast(Vector3 origin, Vector3 direction, Vector3 halfSize, out RaycastHit hitInfo, float distance, int layerMask, Rigidbody skip)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider c in Colliders(layerMask)) {
				if (skip != null && c.attachedRigidbody == skip) continue;
				Bounds b = c.bounds;
				b.extents += halfSize;
				float t;
				if (!Enter(b, origin, dir, out t) || t > distance || (found && t >= hitInfo.distance)) continue;
				found = true;
				hitInfo.point = origin + dir * t;
				hitInfo.distance = t;
				hitInfo.collider = c;
			}
			return found;
		}

		public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return Raycast(ray, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, Vector3.zero, out hitInfo, distance, layerMask, null);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hitInfo;
			return Linecast(start, end, out hitInfo, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		// The colliders whose box comes within the radius of the point.
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0)
		{
			return Colliders(layerMask).FindAll(c => (c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius).ToArray();
		}
	}
}
