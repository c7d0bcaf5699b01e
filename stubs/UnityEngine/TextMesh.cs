// Stand-in for the Unity 4 engine's UnityEngine.TextMesh: keeps its text and colour.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}
}
