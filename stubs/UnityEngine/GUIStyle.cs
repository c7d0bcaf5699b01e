// Stand-in for the Unity 4 engine's UnityEngine.GUIStyle.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name = "";
		public TextAnchor alignment = TextAnchor.UpperLeft;
	}
}
