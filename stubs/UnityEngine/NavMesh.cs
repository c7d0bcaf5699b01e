// Stand-in for the Unity 4 engine's UnityEngine.NavMesh: no navigation mesh here, so the way is always clear and a path is the straight line.
namespace UnityEngine
{
	public static class NavMesh
	{
		// A Unity 5 name that the code uses.
		public const int AllAreas = -1;

		// True when something stops the line before its target: nothing does here.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit();
			hit.position = targetPosition;
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.corners = new Vector3[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
}
