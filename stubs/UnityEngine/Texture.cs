// Stand-in for the Unity 4 engine's UnityEngine.Texture: a blank image of a size.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
}
