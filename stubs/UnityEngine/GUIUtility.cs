// Stand-in for the Unity 4 engine's UnityEngine.GUIUtility.
namespace UnityEngine
{
	public static class GUIUtility
	{
		// Turns GUI.matrix by angle degrees around a point on the screen.
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 pivot = pivotPoint;
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
