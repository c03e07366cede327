// Stands in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent). Nothing is
// drawn: each call keeps what it was asked to show, and GUI.Button answers true when the host clicked
// inside its rectangle this frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle
	{
		public Font font;
		public int fontSize = 16;
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();

		/// <summary>Half a font size a narrow character, a whole one a wide one.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0;
			foreach (char c in content.text ?? string.Empty) w += c < 0x100 ? fontSize / 2f : fontSize;
			return new Vector2(w + padding.left + padding.right, fontSize + padding.top + padding.bottom);
		}
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		public static Color color = Color.white;

		/// <summary>What was shown since the host last cleared it: each label's and button's text.</summary>
		public static readonly List<string> shown = new List<string>();

		/// <summary>Host: a click at (x, y) in GUI coordinates (origin top left) for the next OnGUI pass.</summary>
		public static Vector2? click;

		public static void Label(Rect position, string text) { shown.Add(text); }

		public static void Box(Rect position, string text) { shown.Add(text); }

		public static bool Button(Rect position, string text)
		{
			shown.Add(text);
			return click.HasValue && position.Contains(click.Value);
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			shown.Add(text);
			return click.HasValue && position.Contains(click.Value) ? !value : value;
		}
	}
}
