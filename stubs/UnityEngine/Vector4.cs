// Stand-in for the Unity 4 engine's UnityEngine.Vector4 (mesh tangents).
namespace UnityEngine
{
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;
	}
}
