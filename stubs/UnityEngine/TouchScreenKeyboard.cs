// Stand-in for the Unity 4 engine's UnityEngine.TouchScreenKeyboard and TouchScreenKeyboardType: an open keyboard whose text, done, active and wasCanceled the host sets (EnginePlayer.Keyboard, EnginePlayer.Type).
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default,
		ASCIICapable,
		NumbersAndPunctuation,
		URL,
		NumberPad,
		PhonePad,
		NamePhonePad,
		EmailAddress
	}

	public class TouchScreenKeyboard
	{
		// The last keyboard opened.
		internal static TouchScreenKeyboard last;

		public string text;
		public bool active;
		public bool done;
		public bool wasCanceled;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
			keyboard.text = text;
			keyboard.active = true;
			last = keyboard;
			return keyboard;
		}
	}
}
