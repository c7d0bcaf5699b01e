// Stand-in for the Unity 4 engine's UnityEngine.Resources; issue 3 reads prefab views here, until then nothing is found.
namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return null;
		}

		public static Object[] LoadAll(string path)
		{
			return new Object[0];
		}
	}
}
