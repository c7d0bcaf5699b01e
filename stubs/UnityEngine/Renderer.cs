// Stand-in for the Unity 4 engine's UnityEngine.Renderer: keeps its material and enabled flag; nothing is drawn.
// As in Unity, material gives this renderer's own copy of the shared material, made on first use.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool ownMaterial;

		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
				ownMaterial = true;
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		// World bounds: the mesh of a MeshFilter on the same object, else a unit box at the transform's scale.
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter != null && filter.mesh != null && filter.mesh.vertexCount > 0) {
					Bounds local = filter.mesh.bounds;
					Vector3 min = local.min, max = local.max;
					Bounds world = new Bounds(t.TransformPoint(min), Vector3.zero);
					for (int i = 1; i < 8; i++)
						world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
					return world;
				}
				Vector3 s = t.lossyScale;
				return new Bounds(t.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}
}
