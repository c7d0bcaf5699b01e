// Stand-in for the Unity 4 engine's UnityEngine.ScaleMode.
namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit
	}
}
