// Stand-in for UnityEngine (engine): Input as the host sets it (Engine.SetMouse / PressKey), Time, Screen, SystemInfo.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Return = 13, Escape = 27 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static Vector3 s_mousePos, s_pendingPos;
		static bool s_held, s_prevHeld, s_pendingHeld;
		static readonly HashSet<KeyCode> s_pendingKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>(), s_keysUp = new HashSet<KeyCode>();

		internal static void SetMouse(Vector3 pos, bool held) { s_pendingPos = pos; s_pendingHeld = held; }
		internal static void PressKey(KeyCode key) { s_pendingKeys.Add(key); }

		internal static void BeginFrame()
		{
			s_prevHeld = s_held;
			s_held = s_pendingHeld;
			s_mousePos = s_pendingPos;
			s_keysUp = s_keysDown;
			s_keysDown = new HashSet<KeyCode>(s_pendingKeys);
			s_pendingKeys.Clear();
		}

		public static Vector3 mousePosition { get { return s_mousePos; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_held && !s_prevHeld; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_held && s_prevHeld; }
		public static bool GetKeyUp(KeyCode key) { return s_keysUp.Contains(key); }
		/// <summary>
		/// Only "Fire1" is known here, mapped to the left mouse button; other names give false,
		/// where Unity throws for a button that is not set up.
		/// </summary>
		public static bool GetButton(string name) { return name == "Fire1" && GetMouseButton(0); }
		public static bool GetButtonDown(string name) { return name == "Fire1" && GetMouseButtonDown(0); }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }
		public static bool simulateMouseWithTouches { get; set; }
	}

	public static class Time
	{
		public static float time { get { return Engine.s_time; } }
		public static float deltaTime { get { return Engine.s_deltaTime; } }
		public static float unscaledTime { get { return Engine.s_time; } }
		/// <summary>
		/// Gives game time here, unlike Unity's real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return Engine.s_time; } }
		public static int frameCount { get { return Engine.s_frameCount; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed size, unlike Unity's actual screen size.
		/// </summary>
		public static int width { get { return 480; } }
		public static int height { get { return 800; } }
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
	}
}
