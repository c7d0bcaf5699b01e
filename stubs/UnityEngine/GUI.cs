// Stand-in for the Unity 4 engine's UnityEngine.GUI: keeps the skin, colours and matrix; the controls draw nothing and return their plain defaults.
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin m_skin;
		static GUISkin defaultSkin;

		// As in Unity, a null skin means the built-in one.
		public static GUISkin skin
		{
			get
			{
				if (m_skin != null) return m_skin;
				if (defaultSkin == null) defaultSkin = new GUISkin();
				return defaultSkin;
			}
			set { m_skin = value; }
		}

		public static Color color = Color.white;
		public static Color contentColor = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static void Box(Rect position, string text)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return value;
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			return text;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
		}
	}
}
