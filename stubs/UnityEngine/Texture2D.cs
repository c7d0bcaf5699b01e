// Stand-in for the Unity 4 engine's UnityEngine.Texture2D: a blank image; nothing is read from the screen.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		// A placeholder of a view or a resource.
		internal Texture2D() : this(8, 8)
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		// No pixels to encode here: an empty image file.
		public byte[] EncodeToJPG(int quality)
		{
			return new byte[0];
		}
	}
}
