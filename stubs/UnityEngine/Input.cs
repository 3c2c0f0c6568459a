// Stand-in for UnityEngine.Input: the Player sets which named buttons are down in a frame; the
// axes "Horizontal" and "Vertical" follow the Left/Right and Down/Up buttons, and the mouse
// buttons are "Mouse0".."Mouse2".
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, B = 98, P = 112, Escape = 27, Return = 13, Space = 32 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
		public int fingerId;
	}

	public static class Input
	{
		static HashSet<string> next = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>();
		static HashSet<string> previous = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static bool reset;

		public static Vector3 mousePosition { get; set; } = new Vector3(-1, -1, 0);
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }

		/// <summary>Sets the buttons held in the coming frame (Player).</summary>
		public static void SetHeld(IEnumerable<string> buttons)
		{
			next = new HashSet<string>(buttons);
		}
		/// <summary>Sets an axis such as "Mouse ScrollWheel" for the coming frame (Player).</summary>
		public static void SetAxis(string name, float value) { axes[name] = value; }

		internal static void BeginFrame()
		{
			previous = reset ? new HashSet<string>(next) : down;
			reset = false;
			down = new HashSet<string>(next);
		}

		internal static void Reset()
		{
			next = new HashSet<string>(); down = new HashSet<string>(); previous = new HashSet<string>();
			axes.Clear();
			mousePosition = new Vector3(-1, -1, 0);
		}

		public static bool GetButton(string name) { return down.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name) && !previous.Contains(name); }
		public static bool GetButtonUp(string name) { return !down.Contains(name) && previous.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetButtonDown(key.ToString()); }
		public static bool GetKey(KeyCode key) { return GetButton(key.ToString()); }
		public static bool GetMouseButtonDown(int button) { return GetButtonDown("Mouse" + button); }
		public static bool GetMouseButton(int button) { return GetButton("Mouse" + button); }
		public static bool GetMouseButtonUp(int button) { return GetButtonUp("Mouse" + button); }

		public static float GetAxisRaw(string name)
		{
			if (name == "Horizontal") return (GetButton("Right") ? 1 : 0) - (GetButton("Left") ? 1 : 0);
			if (name == "Vertical") return (GetButton("Up") ? 1 : 0) - (GetButton("Down") ? 1 : 0);
			float v;
			return axes.TryGetValue(name, out v) ? v : 0f;
		}
		public static float GetAxis(string name) { return GetAxisRaw(name); }

		/// <summary>Drops the presses of this frame: nothing reads as pressed until it is released.</summary>
		public static void ResetInputAxes()
		{
			previous = new HashSet<string>(down);
			reset = true;
		}
	}
}
