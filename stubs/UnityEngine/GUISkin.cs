// Stand-in for the Unity 4 engine's UnityEngine.GUISkin: a set of named styles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUISkin : Object
	{
		public GUIStyle[] customStyles = new GUIStyle[0];

		readonly Dictionary<string, GUIStyle> builtInStyles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		// A custom style of that name, else the skin's own style of that name (made on first use).
		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle style in customStyles)
				if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase)) return style;
			GUIStyle s;
			if (!builtInStyles.TryGetValue(styleName, out s)) {
				s = new GUIStyle();
				s.name = styleName;
				builtInStyles[styleName] = s;
			}
			return s;
		}
	}
}
