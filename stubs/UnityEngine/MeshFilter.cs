// Stand-in for the Unity 4 engine's UnityEngine.MeshFilter: holds the mesh; as in Unity, mesh makes an empty one when none is set.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null) sharedMesh = new Mesh();
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
