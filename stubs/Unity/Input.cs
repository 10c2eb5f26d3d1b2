// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Input, set by the host (keys, buttons, axes, touches).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The keys the scripts read, with the engine's values.</summary>
    public enum KeyCode { Alpha1 = 49, Alpha2, Alpha3, E = 101, Q = 113 }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    /// <summary>A finger on the screen; the host fills it in and passes it to Input.SetTouches.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input state set by the host with SetKey / SetButton / SetAxis / SetTouches (also reachable as
    /// EngineHost.SetKey etc.). Held states persist until changed. "Down" is true during the first frame after a press
    /// (a release and press between two frames both count), "Up" during the first frame after a release. Keys and
    /// buttons are independent (no mapping from keys to "Fire1"); GetAxis returns the value the host set (no
    /// smoothing). Touches stay as set until the host sets them again.</summary>
    public static class Input
    {
        sealed class Edge { public bool held, pressed, released, down, up; }
        static readonly Dictionary<string, Edge> buttons = new Dictionary<string, Edge>();
        static readonly Dictionary<KeyCode, Edge> keys = new Dictionary<KeyCode, Edge>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];

        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var e) && e.down;
        public static bool GetButton(string buttonName) => buttons.TryGetValue(buttonName, out var e) && e.held;
        public static bool GetButtonDown(string buttonName) => buttons.TryGetValue(buttonName, out var e) && e.down;
        public static bool GetButtonUp(string buttonName) => buttons.TryGetValue(buttonName, out var e) && e.up;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static int touchCount => touchList.Length;
        public static Touch[] touches => (Touch[])touchList.Clone();

        // ---- host setters ----
        public static void SetKey(KeyCode key, bool held) => Set(keys.TryGetValue(key, out var e) ? e : (keys[key] = new Edge()), held);
        public static void SetButton(string name, bool held) => Set(buttons.TryGetValue(name, out var e) ? e : (buttons[name] = new Edge()), held);
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetTouches(params Touch[] touches) => touchList = touches == null ? new Touch[0] : (Touch[])touches.Clone();

        static void Set(Edge e, bool held)
        {
            if (held && !e.held) e.pressed = true;
            if (!held && e.held) e.released = true;
            e.held = held;
        }

        internal static void BeginFrame()
        {
            foreach (var e in buttons.Values) Latch(e);
            foreach (var e in keys.Values) Latch(e);
        }
        static void Latch(Edge e) { e.down = e.pressed; e.up = e.released; e.pressed = e.released = false; }

        internal static void EndFrame()
        {
            foreach (var e in buttons.Values) e.down = e.up = false;
            foreach (var e in keys.Values) e.down = e.up = false;
        }

        internal static void ResetAll()
        {
            buttons.Clear(); keys.Clear(); axes.Clear();
            touchList = new Touch[0];
        }
    }
}
