// Stand-in for the Unity 4 engine's UnityEngine.LayerMask.
namespace UnityEngine
{
	public struct LayerMask
	{
		// The engine's built-in layer names by index; the project's own layers are used by number.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water" };

		public static int NameToLayer(string layerName)
		{
			return System.Array.IndexOf(names, layerName);
		}
	}
}
