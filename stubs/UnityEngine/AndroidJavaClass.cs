// Stand-in for the Unity 4 engine's UnityEngine.AndroidJavaClass: there is no Android host here, so making one throws.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
