// Stand-in for the Unity 4 engine's UnityEngine.MeshFilter: holds the mesh.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		public Mesh mesh;
	}
}
