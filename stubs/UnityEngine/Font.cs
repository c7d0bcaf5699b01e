// Stand-in for the Unity 4 engine's UnityEngine.Font: a placeholder asset.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
