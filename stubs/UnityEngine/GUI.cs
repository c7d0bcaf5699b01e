// Stand-in for the Unity 4 engine's UnityEngine.GUI: nothing is drawn; each control is written as a line of text to EnginePlayer.GuiText,
// a button or toggle is clicked by a touch that ends in its rect, and a text field tapped opens the keyboard whose text it then returns.
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin m_skin;
		static GUISkin defaultSkin;

		// The keyboard opened by tapping a text field, and that field's rect.
		static TouchScreenKeyboard fieldKeyboard;
		static Rect fieldRect;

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

		// Unity resets these before each OnGUI.
		internal static void Reset()
		{
			m_skin = null;
			color = contentColor = Color.white;
			matrix = Matrix4x4.identity;
		}

		// Records the control with the screen point at its centre (from the bottom left, as touches are given).
		static void Record(string kind, Rect position, string text)
		{
			Vector3 centre = matrix.MultiplyPoint(new Vector3(position.x + position.width / 2f, position.y + position.height / 2f, 0f));
			EnginePlayer.RecordGui(kind, text, new Vector2(centre.x, Screen.height - centre.y));
		}

		// A touch (or the mouse) released in the rect this frame.
		static bool Clicked(Rect position)
		{
			if (!Input.GetMouseButtonUp(0)) return false;
			Vector3 m = Input.mousePosition;
			Vector3 p = matrix.inverse.MultiplyPoint(new Vector3(m.x, Screen.height - m.y, 0f));
			return position.Contains(p);
		}

		public static void Label(Rect position, string text)
		{
			Record("Label", position, text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", position, text);
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", position, text);
		}

		public static bool Button(Rect position, string text)
		{
			Record("Button", position, text);
			return Clicked(position);
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			if (Clicked(position)) value = !value;
			Record(value ? "Toggle on" : "Toggle off", position, text);
			return value;
		}

		public static string TextField(Rect position, string text, int maxLength)
		{
			bool same = fieldKeyboard != null && fieldRect.x == position.x && fieldRect.y == position.y && fieldRect.width == position.width && fieldRect.height == position.height;
			if (!same && Clicked(position)) {
				fieldKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false, false, "");
				fieldRect = position;
			} else if (same) {
				if (!fieldKeyboard.wasCanceled) text = fieldKeyboard.text;
				if (text.Length > maxLength && maxLength > 0) text = text.Substring(0, maxLength);
				if (!fieldKeyboard.active) fieldKeyboard = null;
			}
			Record("TextField", position, text);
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
