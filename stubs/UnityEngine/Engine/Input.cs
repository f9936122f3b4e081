// Stand-in for UnityEngine Input: mouse, keys and touches as the host (StandIn.Player) sets them for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), queuedDown = new HashSet<KeyCode>(), queuedUp = new HashSet<KeyCode>();
		internal static Touch[] touchList = new Touch[0];
		internal static Vector3 mouse;
		internal static Gyroscope gyroscope = new Gyroscope();
		public static bool touchSupported { get; internal set; }
		public static Vector3 mousePosition => mouse;
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		/// <summary>
		/// Each axis jumps straight to -1, 0 or 1 from the arrow and WASD keys held, and an unknown
		/// axis name gives 0. Unity smooths these axes over time and throws for an axis that is not
		/// set up.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Horizontal" ? Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A) : axisName == "Vertical" ? Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S) : 0f;
		static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) => (GetKey(plus) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus) || GetKey(minus2) ? 1f : 0f);
		public static int touchCount => touchList.Length;
		public static Touch[] touches => (Touch[])touchList.Clone();
		public static Gyroscope gyro => gyroscope;
	}

	public partial class Gyroscope
	{
		public bool enabled { get; set; }
	}

	public partial struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum TouchPhase
	{
		Began, Moved, Stationary, Ended, Canceled
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
