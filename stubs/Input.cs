// Stands in for the Unity engine: Input (keys, mouse, touches), Touch, TouchPhase and KeyCode.
// Nothing reads a device: whoever plays the host's part feeds it, then ends the frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		Return = 13, Escape = 27,
		A = 97, C = 99, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, T = 116, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5,
		RightShift = 303, LeftShift, Menu = 319,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<Touch> touches = new List<Touch>();
		static bool mouseHeld, mouseDown, mouseUp;

		public static Vector3 mousePosition;
		/// <summary>Host: the names of the game pads plugged in.</summary>
		public static string[] joystickNames = new string[0];
		public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>Host: a key goes down (true) or up (false) this frame.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) { if (held.Add(key)) down.Add(key); }
			else if (held.Remove(key)) up.Add(key);
		}

		/// <summary>Host: the first finger / left button at (x, y) in screen pixels (origin bottom left),
		/// pressed or released this frame.</summary>
		public static void SetPointer(float x, float y, bool pressed)
		{
			Vector2 pos = new Vector2(x, y);
			mousePosition = new Vector3(x, y, 0);
			TouchPhase phase;
			if (pressed) { phase = mouseHeld ? TouchPhase.Moved : TouchPhase.Began; mouseDown |= !mouseHeld; mouseHeld = true; }
			else { if (!mouseHeld) return; phase = TouchPhase.Ended; mouseUp = true; mouseHeld = false; }
			touches.Clear();
			touches.Add(new Touch { fingerId = 0, position = pos, phase = phase });
		}

		/// <summary>Host: the frame is over; one-frame states clear and a held touch stands still.</summary>
		public static void EndFrame()
		{
			down.Clear();
			up.Clear();
			mouseDown = mouseUp = false;
			for (int i = touches.Count - 1; i >= 0; i--) {
				Touch t = touches[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) touches.RemoveAt(i);
				else { t.phase = TouchPhase.Stationary; touches[i] = t; }
			}
		}
	}
}
