// Stand-in for the Input System package: the list of connected devices (none until one is added), actions bound to control paths, and interactive rebinding.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged, SoftReset, HardReset }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static int s_NextDeviceId = 1;

        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> activeRebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        public static IReadOnlyList<InputDevice> devices { get { return s_Devices; } }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            TDevice device = new TDevice();
            if (!string.IsNullOrEmpty(name))
            {
                device.name = name;
            }
            AddDevice(device);
            return device;
        }

        // Names are kept unique the way device paths need them: a second "Gamepad" becomes "Gamepad1".
        public static void AddDevice(InputDevice device)
        {
            if (device == null || s_Devices.Contains(device))
            {
                return;
            }
            string baseName = device.name;
            int suffix = 1;
            while (s_Devices.Exists(d => string.Equals(d.name, device.name, StringComparison.OrdinalIgnoreCase)))
            {
                device.name = baseName + suffix++;
            }
            device.deviceId = s_NextDeviceId++;
            device.added = true;
            s_Devices.Add(device);
            device.MakeCurrent();
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !s_Devices.Remove(device))
            {
                return;
            }
            device.added = false;
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        // Writes a new value into a control, as a state event from the device would, and lets listening rebinds see it.
        public static void QueueDeltaStateEvent<TDelta>(InputControl control, TDelta delta, double time = -1) where TDelta : struct
        {
            // This stub writes the value into the control at once and hands it to the active
            // rebinds in the same call. The Input System only queues the event, and the control's
            // state changes on the next input update.
            control.WriteValueFromObject(delta);
            control.device.lastUpdateTime = time >= 0 ? time : Time.realtimeSinceStartup;
            foreach (var op in activeRebinds.ToArray())
            {
                op.OnControlActuated(control);
            }
        }
    }

    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }

        public string effectivePath { get { return overridePath ?? path; } }

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            overridePath = null;
        }

        public override string ToString()
        {
            return effectivePath;
        }
    }

    // An action reads the most actuated of the controls its binding paths resolve to among the connected devices.
    public class InputAction : IDisposable
    {
        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = default(InputActionType), string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding))
            {
                m_Bindings.Add(new InputBinding(binding, name, null, processors, interactions));
            }
        }

        public string name { get; private set; }
        public InputActionType type { get; private set; }
        public string expectedControlType { get; set; }
        public bool enabled { get; private set; }

        public IReadOnlyList<InputBinding> bindings { get { return m_Bindings; } }

        public IReadOnlyList<InputControl> controls
        {
            get
            {
                List<InputControl> result = new List<InputControl>();
                foreach (InputBinding b in m_Bindings)
                {
                    foreach (InputControl c in InputControlPath.FindControls(b.effectivePath))
                    {
                        if (!result.Contains(c)) result.Add(c);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// In this stub the active control is the bound control with the largest current magnitude.
        /// When all are at zero it is the first one, and it is found even while the action is
        /// disabled. In the Input System it is the control that last drove the action, and it is
        /// null while the action is disabled.
        /// </summary>
        public InputControl activeControl
        {
            get
            {
                InputControl best = null;
                float bestMagnitude = 0f;
                foreach (InputControl c in controls)
                {
                    float m = c.EvaluateMagnitude();
                    if (best == null || m > bestMagnitude)
                    {
                        best = c;
                        bestMagnitude = m;
                    }
                }
                return best;
            }
        }

        public void Enable() { enabled = true; }
        public void Disable() { enabled = false; }
        public void Dispose() { enabled = false; }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled)
            {
                return default(TValue);
            }
            InputControl control = activeControl;
            if (control == null)
            {
                return default(TValue);
            }
            object v = control.ReadValueAsObject();
            if (v is TValue typed)
            {
                return typed;
            }
            // Reading a float from a Vector2 control returns the vector's magnitude in this stub,
            // and other mismatches go through Convert.ChangeType. The Input System throws
            // InvalidOperationException when the requested type does not match the control's value
            // type.
            if (typeof(TValue) == typeof(float) && v is Vector2)
            {
                return (TValue)(object)control.EvaluateMagnitude();
            }
            return (TValue)Convert.ChangeType(v, typeof(TValue));
        }

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            m_Bindings.Add(new InputBinding(path, name, groups, processors, interactions));
        }

        public void AddBinding(InputControl control)
        {
            AddBinding(control.path);
        }

        public override string ToString()
        {
            return name;
        }
    }

    // Control paths: "/DeviceName/control/child" or "<Layout>/control"; "*" matches any name.
    public static class InputControlPath
    {
        public const char Separator = '/';

        internal static bool IsLayout(InputControl control, string layoutName)
        {
            if (string.Equals(control.layout, layoutName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            for (Type t = control.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (string.Equals(t.Name, layoutName, StringComparison.OrdinalIgnoreCase)) return true;
                if (t.Name.EndsWith("Control") && string.Equals(t.Name.Substring(0, t.Name.Length - 7), layoutName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private static bool MatchesPart(InputControl control, string part)
        {
            if (part == "*")
            {
                return true;
            }
            if (part.StartsWith("<") && part.EndsWith(">"))
            {
                return IsLayout(control, part.Substring(1, part.Length - 2));
            }
            return string.Equals(control.name, part, StringComparison.OrdinalIgnoreCase);
        }

        public static List<InputControl> FindControls(string path)
        {
            List<InputControl> result = new List<InputControl>();
            if (string.IsNullOrEmpty(path))
            {
                return result;
            }
            string[] parts = path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (InputDevice device in InputSystem.devices)
            {
                if (parts.Length > 0 && MatchesPart(device, parts[0]))
                {
                    Collect(device, parts, 1, result);
                }
            }
            return result;
        }

        private static void Collect(InputControl control, string[] parts, int index, List<InputControl> result)
        {
            if (index == parts.Length)
            {
                result.Add(control);
                return;
            }
            foreach (InputControl child in control.children)
            {
                if (MatchesPart(child, parts[index]))
                {
                    Collect(child, parts, index + 1, result);
                }
            }
        }

        public static bool Matches(string expected, InputControl control)
        {
            return FindControls(expected).Contains(control);
        }

        // "<Gamepad>/leftStick/x" reads "leftStick/x [Gamepad]".
        public static string ToHumanReadableString(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string[] parts = path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return string.Empty;
            }
            string device = parts[0].Trim('<', '>');
            if (parts.Length == 1)
            {
                return device;
            }
            return string.Join("/", parts, 1, parts.Length - 1) + " [" + device + "]";
        }
    }

    public static class InputActionRebindingExtensions
    {
        // Waits for a control to be actuated past a threshold, then hands it to OnComplete.
        public sealed class RebindingOperation : IDisposable
        {
            private readonly List<string> m_ExcludePaths = new List<string>();
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;
            private float m_Threshold = 0.2f;

            public InputControl selectedControl { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithControlsExcluding(string path) { m_ExcludePaths.Add(path); return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                started = true;
                completed = false;
                canceled = false;
                if (!InputSystem.activeRebinds.Contains(this))
                {
                    InputSystem.activeRebinds.Add(this);
                }
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled)
                {
                    return;
                }
                canceled = true;
                InputSystem.activeRebinds.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Dispose()
            {
                InputSystem.activeRebinds.Remove(this);
            }

            private bool Accepts(InputControl control)
            {
                if (control.synthetic || control.noisy)
                {
                    return false;
                }
                return !m_ExcludePaths.Exists(p => InputControlPath.Matches(p, control));
            }

            internal void OnControlActuated(InputControl control)
            {
                // A stick moving reports through its axes too: the control itself and its parents are candidates.
                for (InputControl c = control; c != null && !(c is InputDevice); c = c.parent)
                {
                    if (Accepts(c) && c.EvaluateMagnitude() >= m_Threshold)
                    {
                        Complete(c);
                        return;
                    }
                }
            }

            private void Complete(InputControl control)
            {
                selectedControl = control;
                completed = true;
                InputSystem.activeRebinds.Remove(this);
                m_OnComplete?.Invoke(this);
            }
        }
    }
}
