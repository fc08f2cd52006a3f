// Stand-in for the Unity engine: the legacy input state; nothing is pressed unless the host sets it (Down/Up last one frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> releasedThisFrame = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host: sets the value GetAxis/GetAxisRaw return for an axis name ("Mouse X", "Horizontal" ...).</summary>
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        /// <summary>Host: a key pressed: down this frame, then held.</summary>
        public static void PressKey(KeyCode key)
        {
            held.Add(key);
            pressedThisFrame.Add(key);
        }

        /// <summary>Host: a key released: up this frame, no longer held.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            held.Remove(key);
            releasedThisFrame.Add(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressedThisFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return releasedThisFrame.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        /// <summary>Ends the frame: the Down/Up states last one frame; mouse axes go back to 0.</summary>
        internal static void EndFrame()
        {
            pressedThisFrame.Clear();
            releasedThisFrame.Clear();
            axes.Remove("Mouse X");
            axes.Remove("Mouse Y");
            axes.Remove("Mouse ScrollWheel");
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
