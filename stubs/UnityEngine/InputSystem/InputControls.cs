// Stand-in for the Input System package: controls hold the value last written to them; devices are trees of named controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        private readonly List<InputControl> m_Children = new List<InputControl>();
        private string m_DisplayName;

        public string name { get; internal set; }
        public string layout { get; internal set; }
        public InputControl parent { get; private set; }
        public InputDevice device { get; internal set; }
        public bool noisy { get; set; }
        public bool synthetic { get; set; }

        public string displayName
        {
            get { return m_DisplayName ?? name; }
            set { m_DisplayName = value; }
        }

        public string path { get { return (parent != null ? parent.path : string.Empty) + "/" + name; } }

        public IReadOnlyList<InputControl> children { get { return m_Children; } }

        public abstract object ReadValueAsObject();

        internal abstract void WriteValueFromObject(object value);

        // How far the control is actuated: 0 at rest, 1 fully.
        public virtual float EvaluateMagnitude()
        {
            // Values of any other type give 0 here. The Input System's base implementation gives
            // -1 to mean the control has no magnitude.
            object v = ReadValueAsObject();
            if (v is float f) return Math.Abs(f);
            if (v is int i) return Math.Abs(i);
            if (v is Vector2 v2) return Mathf.Min(1f, (float)Math.Sqrt(v2.x * v2.x + v2.y * v2.y));
            return 0f;
        }

        // Whether the control is moved off its rest value by more than threshold.
        public bool IsActuated(float threshold = 0f)
        {
            // This stub only tests magnitude > threshold. Unity's IsActuated returns false while
            // the control is at its default state, true for any change when the threshold is 0,
            // and otherwise tests magnitude >= threshold.
            return EvaluateMagnitude() > threshold;
        }

        protected T Add<T>(string controlName, string controlLayout, string controlDisplayName = null) where T : InputControl, new()
        {
            T control = new T { name = controlName, layout = controlLayout };
            control.displayName = controlDisplayName;
            control.parent = this;
            control.device = device;
            m_Children.Add(control);
            return control;
        }

        internal void CollectDescendants(List<InputControl> into)
        {
            foreach (InputControl child in m_Children)
            {
                into.Add(child);
                child.CollectDescendants(into);
            }
        }

        internal void SetDevice(InputDevice d)
        {
            device = d;
            foreach (InputControl child in m_Children)
            {
                child.SetDevice(d);
            }
        }

        public override string ToString()
        {
            return layout + ":" + path;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue m_Value;

        public virtual TValue ReadValue()
        {
            return m_Value;
        }

        public override object ReadValueAsObject()
        {
            return ReadValue();
        }

        internal virtual void WriteValue(TValue newValue)
        {
            m_Value = newValue;
        }

        internal override void WriteValueFromObject(object value)
        {
            WriteValue((TValue)Convert.ChangeType(value, typeof(TValue)));
        }
    }

    public struct InputDeviceDescription
    {
        public string deviceClass { get; set; }
    }

    public class InputDevice : InputControl
    {
        private List<InputControl> m_AllControls;

        public InputDevice()
        {
            device = this;
            layout = GetType().Name;
            name = layout;
        }

        public InputDeviceDescription description { get; set; }
        public int deviceId { get; internal set; }
        public bool added { get; internal set; }
        public double lastUpdateTime { get; internal set; }

        public override object ReadValueAsObject()
        {
            return null;
        }

        internal override void WriteValueFromObject(object value)
        {
        }

        public override float EvaluateMagnitude()
        {
            return 0f;
        }

        public IReadOnlyList<InputControl> allControls
        {
            get
            {
                if (m_AllControls == null)
                {
                    m_AllControls = new List<InputControl>();
                    CollectDescendants(m_AllControls);
                }
                return m_AllControls;
            }
        }

        public virtual void MakeCurrent()
        {
        }

        // Every control belongs to this device once the tree is built.
        protected void FinishSetup()
        {
            SetDevice(this);
            m_AllControls = null;
        }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; private set; }
        public Vector2Control delta { get; private set; }
        public Vector2Control radius { get; private set; }
        public AxisControl pressure { get; private set; }
        public ButtonControl press { get; private set; }

        public Pointer()
        {
            position = Add<Vector2Control>("position", "Vector2", "Position").Setup();
            delta = Add<Vector2Control>("delta", "Delta", "Delta").Setup();
            radius = Add<Vector2Control>("radius", "Vector2", "Radius").Setup();
            pressure = Add<AxisControl>("pressure", "Axis", "Pressure");
            press = Add<ButtonControl>("press", "Button", "Press");
            FinishSetup();
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; private set; }

        public Vector2Control scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }

        public Mouse()
        {
            scroll = Add<Vector2Control>("scroll", "Delta", "Scroll").Setup();
            leftButton = Add<ButtonControl>("leftButton", "Button", "Left Button");
            rightButton = Add<ButtonControl>("rightButton", "Button", "Right Button");
            middleButton = Add<ButtonControl>("middleButton", "Button", "Middle Button");
            Add<AxisControl>("pointerId", "Digital", "pointerId");
            description = new InputDeviceDescription { deviceClass = "Mouse" };
            FinishSetup();
        }

        public override void MakeCurrent() { current = this; }
    }

    public class Pen : Pointer
    {
        public ButtonControl tip { get; private set; }

        public Pen()
        {
            tip = Add<ButtonControl>("tip", "Button", "Tip");
            description = new InputDeviceDescription { deviceClass = "Pen" };
            FinishSetup();
        }
    }

    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }

        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        public AnyKeyControl anyKey { get; private set; }

        public Keyboard()
        {
            anyKey = Add<AnyKeyControl>("anyKey", "AnyKey", "Any Key");
            anyKey.keyboard = this;
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None)
                {
                    continue;
                }
                string n = key.ToString();
                // Digit1 becomes digit1 here, but the Input System names digit keys by the digit
                // alone, as /Keyboard/1, so their paths differ.
                string controlName = char.ToLowerInvariant(n[0]) + n.Substring(1);
                KeyControl control = Add<KeyControl>(controlName, "Key", n);
                control.keyCode = key;
                m_Keys[key] = control;
            }
            description = new InputDeviceDescription { deviceClass = "Keyboard" };
            FinishSetup();
        }

        public IEnumerable<KeyControl> allKeys { get { return m_Keys.Values; } }

        public override void MakeCurrent() { current = this; }
    }

    public class Joystick : InputDevice
    {
        public static Joystick current { get; private set; }

        public ButtonControl trigger { get; private set; }
        public StickControl stick { get; private set; }
        public AxisControl twist { get; private set; }

        public Joystick()
        {
            trigger = Add<ButtonControl>("trigger", "Button", "Trigger");
            stick = (StickControl)Add<StickControl>("stick", "Stick", "Stick").Setup();
            twist = Add<AxisControl>("twist", "Axis", "Twist");
            description = new InputDeviceDescription { deviceClass = "Joystick" };
            FinishSetup();
        }

        public override void MakeCurrent() { current = this; }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl buttonWest { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public DpadControl dpad { get; private set; }

        public Gamepad()
        {
            dpad = (DpadControl)Add<DpadControl>("dpad", "Dpad", "D-Pad").Setup();
            buttonSouth = Add<ButtonControl>("buttonSouth", "Button", "Button South");
            buttonNorth = Add<ButtonControl>("buttonNorth", "Button", "Button North");
            buttonEast = Add<ButtonControl>("buttonEast", "Button", "Button East");
            buttonWest = Add<ButtonControl>("buttonWest", "Button", "Button West");
            leftStickButton = Add<ButtonControl>("leftStickPress", "Button", "Left Stick Press");
            rightStickButton = Add<ButtonControl>("rightStickPress", "Button", "Right Stick Press");
            leftShoulder = Add<ButtonControl>("leftShoulder", "Button", "Left Shoulder");
            rightShoulder = Add<ButtonControl>("rightShoulder", "Button", "Right Shoulder");
            startButton = Add<ButtonControl>("start", "Button", "Start");
            selectButton = Add<ButtonControl>("select", "Button", "Select");
            leftStick = (StickControl)Add<StickControl>("leftStick", "Stick", "Left Stick").Setup();
            rightStick = (StickControl)Add<StickControl>("rightStick", "Stick", "Right Stick").Setup();
            leftTrigger = Add<ButtonControl>("leftTrigger", "Button", "Left Trigger");
            rightTrigger = Add<ButtonControl>("rightTrigger", "Button", "Right Trigger");
            description = new InputDeviceDescription { deviceClass = "Gamepad" };
            FinishSetup();
        }

        public override void MakeCurrent() { current = this; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
    }

    public class ButtonControl : AxisControl
    {
        /// <summary>
        /// This stub fixes the press point at 0.5. In the Input System the field defaults to -1,
        /// which means the press point comes from the global input settings (0.5 unless changed).
        /// </summary>
        public float pressPoint = 0.5f;

        public bool isPressed { get { return ReadValue() >= pressPoint; } }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    // Pressed while any key of its keyboard is pressed.
    public class AnyKeyControl : ButtonControl
    {
        internal Keyboard keyboard;

        public override float ReadValue()
        {
            if (keyboard != null)
            {
                foreach (KeyControl key in keyboard.allKeys)
                {
                    if (key.isPressed) return 1f;
                }
            }
            return 0f;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; private set; }
        public AxisControl y { get; private set; }

        internal virtual Vector2Control Setup()
        {
            x = Add<AxisControl>("x", "Axis", "X");
            y = Add<AxisControl>("y", "Axis", "Y");
            return this;
        }

        public override Vector2 ReadValue()
        {
            return x != null ? new Vector2(x.ReadValue(), y.ReadValue()) : base.ReadValue();
        }

        internal override void WriteValue(Vector2 newValue)
        {
            base.WriteValue(newValue);
            if (x != null)
            {
                x.WriteValue(newValue.x);
                y.WriteValue(newValue.y);
            }
        }
    }

    // A stick or d-pad: x/y axes plus directional buttons that follow them.
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; private set; }
        public ButtonControl down { get; private set; }
        public ButtonControl left { get; private set; }
        public ButtonControl right { get; private set; }

        internal override Vector2Control Setup()
        {
            base.Setup();
            up = Add<ButtonControl>("up", "Button", "Up");
            down = Add<ButtonControl>("down", "Button", "Down");
            left = Add<ButtonControl>("left", "Button", "Left");
            right = Add<ButtonControl>("right", "Button", "Right");
            return this;
        }

        internal override void WriteValue(Vector2 newValue)
        {
            base.WriteValue(newValue);
            if (up != null)
            {
                up.WriteValue(Mathf.Max(0f, newValue.y));
                down.WriteValue(Mathf.Max(0f, -newValue.y));
                left.WriteValue(Mathf.Max(0f, -newValue.x));
                right.WriteValue(Mathf.Max(0f, newValue.x));
            }
        }
    }

    /// <summary>
    /// Here the four buttons follow the written vector, and writing a button leaves the vector
    /// unchanged. The Input System's d-pad works the other way and reads its vector from the four
    /// buttons.
    /// </summary>
    public class DpadControl : StickControl
    {
    }
}
