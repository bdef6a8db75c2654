// Stand-in for the Unity engine: UnityEngine.InputSystem devices (Keyboard, Mouse, Pointer, Gamepad), Key and the controls
// (UnityEngine.InputSystem.Controls). State is set by the host through UnityStandIn.InputHost and advanced once per frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityStandIn;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        Space = 1,
        Enter = 2,
        Tab = 3,
        Backquote = 4,
        Quote = 5,
        Semicolon = 6,
        Comma = 7,
        Period = 8,
        Slash = 9,
        Backslash = 10,
        LeftBracket = 11,
        RightBracket = 12,
        Minus = 13,
        Equals = 14,
        A = 15,
        B = 16,
        C = 17,
        D = 18,
        E = 19,
        F = 20,
        G = 21,
        H = 22,
        I = 23,
        J = 24,
        K = 25,
        L = 26,
        M = 27,
        N = 28,
        O = 29,
        P = 30,
        Q = 31,
        R = 32,
        S = 33,
        T = 34,
        U = 35,
        V = 36,
        W = 37,
        X = 38,
        Y = 39,
        Z = 40,
        Digit1 = 41,
        Digit2 = 42,
        Digit3 = 43,
        Digit4 = 44,
        Digit5 = 45,
        Digit6 = 46,
        Digit7 = 47,
        Digit8 = 48,
        Digit9 = 49,
        Digit0 = 50,
        LeftShift = 51,
        RightShift = 52,
        LeftAlt = 53,
        RightAlt = 54,
        LeftCtrl = 55,
        RightCtrl = 56,
        LeftMeta = 57,
        RightMeta = 58,
        ContextMenu = 59,
        Escape = 60,
        LeftArrow = 61,
        RightArrow = 62,
        UpArrow = 63,
        DownArrow = 64,
        Backspace = 65,
        PageDown = 66,
        PageUp = 67,
        Home = 68,
        End = 69,
        Insert = 70,
        Delete = 71,
        CapsLock = 72,
        NumLock = 73,
        PrintScreen = 74,
        ScrollLock = 75,
        Pause = 76,
        NumpadEnter = 77,
        NumpadDivide = 78,
        NumpadMultiply = 79,
        NumpadPlus = 80,
        NumpadMinus = 81,
        NumpadPeriod = 82,
        NumpadEquals = 83,
        Numpad0 = 84,
        Numpad1 = 85,
        Numpad2 = 86,
        Numpad3 = 87,
        Numpad4 = 88,
        Numpad5 = 89,
        Numpad6 = 90,
        Numpad7 = 91,
        Numpad8 = 92,
        Numpad9 = 93,
        F1 = 94,
        F2 = 95,
        F3 = 96,
        F4 = 97,
        F5 = 98,
        F6 = 99,
        F7 = 100,
        F8 = 101,
        F9 = 102,
        F10 = 103,
        F11 = 104,
        F12 = 105,
        OEM1 = 106,
        OEM2 = 107,
        OEM3 = 108,
        OEM4 = 109,
        OEM5 = 110,
        IMESelected = 111,
        AltGr = RightAlt,
        LeftWindows = LeftMeta,
        RightWindows = RightMeta,
        LeftApple = LeftMeta,
        RightApple = RightMeta,
        LeftCommand = LeftMeta,
        RightCommand = RightMeta,
    }

    public abstract class InputControl
    {
        internal InputControl(string name) { this.name = name; displayName = name; }

        public string name { get; }
        public string displayName { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => device == null || ReferenceEquals(device, this) ? "/" + name : device.path + "/" + name;
        /// <summary>
        /// This prefixes the C# class name, as in "KeyControl:/Keyboard/A". Unity prefixes the
        /// control's layout name instead, as in "Key:/Keyboard/a".
        /// </summary>
        public override string ToString() => GetType().Name + ":" + path;

        /// <summary>Called once at the start of every frame: the events since the last frame become this frame's state.</summary>
        internal virtual void BeginFrame() { }
        internal virtual void ResetState() { }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name) : base(name) { }

        public TValue ReadValue() => ReadCurrent();
        internal abstract TValue ReadCurrent();
    }

    public abstract class InputDevice : InputControl
    {
        private static int s_NextId = 1;
        internal readonly List<InputControl> controls = new List<InputControl>();

        internal InputDevice(string name) : base(name) { deviceId = s_NextId++; device = this; }

        public int deviceId { get; }

        internal T Add<T>(T control) where T : InputControl
        {
            control.device = this;
            controls.Add(control);
            return control;
        }

        internal override void BeginFrame() { foreach (InputControl control in controls) control.BeginFrame(); }
        internal override void ResetState() { foreach (InputControl control in controls) control.ResetState(); }
    }

    /// <summary>The keyboard; present unless the host turns it off (InputHost.KeyboardPresent).</summary>
    public class Keyboard : InputDevice
    {
        public const int KeyCount = (int)Key.OEM5;

        private readonly KeyControl[] m_Keys = new KeyControl[KeyCount];

        internal Keyboard() : base("Keyboard")
        {
            for (int i = 0; i < KeyCount; i++) m_Keys[i] = Add(new KeyControl((Key)(i + 1)));
            shiftKey = Add(new ButtonControl("shift", this[Key.LeftShift], this[Key.RightShift]));
            ctrlKey = Add(new ButtonControl("ctrl", this[Key.LeftCtrl], this[Key.RightCtrl]));
            altKey = Add(new ButtonControl("alt", this[Key.LeftAlt], this[Key.RightAlt]));
            imeSelected = Add(new ButtonControl("imeSelected"));
            anyKey = Add(new AnyKeyControl(m_Keys));
        }

        public static Keyboard current => InputHost.KeyboardPresent ? InputHost.keyboard : null;

        public KeyControl this[Key key]
        {
            get
            {
                int index = (int)key - 1;
                if (index < 0 || index >= m_Keys.Length) throw new ArgumentOutOfRangeException(nameof(key));
                return m_Keys[index];
            }
        }

        public AnyKeyControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public ButtonControl imeSelected { get; }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl qKey => this[Key.Q];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string name) : base(name)
        {
            position = Add(new Vector2Control("position"));
            delta = Add(new DeltaControl("delta"));
            press = Add(new ButtonControl("press"));
        }

        public Vector2Control position { get; }
        public DeltaControl delta { get; }
        public ButtonControl press { get; }
    }

    /// <summary>The mouse; present unless the host turns it off (InputHost.MousePresent). press is the left button.</summary>
    public class Mouse : Pointer
    {
        internal Mouse() : base("Mouse")
        {
            rightButton = Add(new ButtonControl("rightButton"));
            middleButton = Add(new ButtonControl("middleButton"));
            forwardButton = Add(new ButtonControl("forwardButton"));
            backButton = Add(new ButtonControl("backButton"));
            scroll = Add(new DeltaControl("scroll"));
        }

        public static Mouse current => InputHost.MousePresent ? InputHost.mouse : null;

        public ButtonControl leftButton => press;
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }
        public DeltaControl scroll { get; }
    }

    /// <summary>A gamepad; current is null unless the host connects one (InputHost.GamepadPresent).</summary>
    public class Gamepad : InputDevice
    {
        internal Gamepad() : base("Gamepad")
        {
            buttonWest = Add(new ButtonControl("buttonWest"));
            buttonNorth = Add(new ButtonControl("buttonNorth"));
            buttonSouth = Add(new ButtonControl("buttonSouth"));
            buttonEast = Add(new ButtonControl("buttonEast"));
            leftStickButton = Add(new ButtonControl("leftStickButton"));
            rightStickButton = Add(new ButtonControl("rightStickButton"));
            startButton = Add(new ButtonControl("start"));
            selectButton = Add(new ButtonControl("select"));
            leftShoulder = Add(new ButtonControl("leftShoulder"));
            rightShoulder = Add(new ButtonControl("rightShoulder"));
            leftTrigger = Add(new ButtonControl("leftTrigger"));
            rightTrigger = Add(new ButtonControl("rightTrigger"));
            dpad = Add(new DpadControl("dpad"));
            leftStick = Add(new StickControl("leftStick"));
            rightStick = Add(new StickControl("rightStick"));
            foreach (InputControl part in dpad.parts) Add(part);
            foreach (InputControl part in leftStick.parts) Add(part);
            foreach (InputControl part in rightStick.parts) Add(part);
        }

        public static Gamepad current => InputHost.GamepadPresent ? InputHost.gamepad : null;

        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public DpadControl dpad { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control; either set by the host or derived from another control.</summary>
    public class AxisControl : InputControl<float>
    {
        internal float current;
        internal Func<float> source;

        internal AxisControl(string name) : base(name) { }
        internal AxisControl(string name, Func<float> source) : base(name) { this.source = source; }

        internal override float ReadCurrent() => source != null ? source() : current;
        internal override void ResetState() { current = 0f; }
    }

    /// <summary>
    /// A button. Presses and releases the host makes between two frames become wasPressedThisFrame /
    /// wasReleasedThisFrame for the next frame (a press and release in between counts as both). A button made of
    /// others (shift, anyKey) is pressed while any of them is; a button derived from an axis (stick up...) is pressed
    /// past the press point.
    /// </summary>
    public class ButtonControl : AxisControl
    {
        public static float s_GlobalDefaultButtonPressPoint = 0.5f;

        internal ButtonControl[] children;
        private bool m_PendingPress, m_PendingRelease, m_FramePress, m_FrameRelease, m_Previous;

        internal ButtonControl(string name) : base(name) { }
        internal ButtonControl(string name, Func<float> source) : base(name, source) { }
        internal ButtonControl(string name, params ButtonControl[] children) : base(name) { this.children = children; }

        public float pressPoint = -1f;
        public float pressPointOrDefault => pressPoint > 0f ? pressPoint : s_GlobalDefaultButtonPressPoint;
        public bool isPressed => ReadValue() >= pressPointOrDefault;
        public bool wasPressedThisFrame => m_FramePress;
        public bool wasReleasedThisFrame => m_FrameRelease;

        internal override float ReadCurrent()
        {
            if (children == null) return base.ReadCurrent();
            foreach (ButtonControl child in children) if (child.isPressed) return 1f;
            return 0f;
        }

        /// <summary>Host side: sets the value (1 pressed, 0 released) and records the edge.</summary>
        internal void Set(float value)
        {
            if (children != null || source != null) return;
            bool was = isPressed;
            current = value;
            bool now = isPressed;
            if (!was && now) m_PendingPress = true;
            if (was && !now) m_PendingRelease = true;
        }

        internal override void BeginFrame()
        {
            if (children == null && source == null)
            {
                m_FramePress = m_PendingPress;
                m_FrameRelease = m_PendingRelease;
                m_PendingPress = m_PendingRelease = false;
                return;
            }
            bool now = isPressed, anyPress = false, anyRelease = false;
            if (children != null)
                foreach (ButtonControl child in children)
                {
                    anyPress |= child.wasPressedThisFrame;
                    anyRelease |= child.wasReleasedThisFrame;
                }
            m_FramePress = !m_Previous && (now || anyPress);
            m_FrameRelease = (m_Previous && !now) || (!m_Previous && !now && anyPress && anyRelease);
            m_Previous = now;
        }

        internal override void ResetState()
        {
            base.ResetState();
            m_PendingPress = m_PendingRelease = m_FramePress = m_FrameRelease = m_Previous = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        /// <summary>
        /// The control is named after the enum member as written, so paths read /Keyboard/A or
        /// /Keyboard/LeftShift. Unity's key controls have lower-camel-case names such as "a" and
        /// "leftShift", so a path written for Unity does not match here.
        /// </summary>
        internal KeyControl(Key key) : base(key.ToString()) { keyCode = key; }

        public Key keyCode { get; }
    }

    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl(ButtonControl[] keys) : base("anyKey", keys) { }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name) : base(name)
        {
            // These axes are never passed to a device's Add, so their device stays null and path
            // gives "/x" and "/y". In Unity the same controls report full paths such as
            // "/Mouse/position/x". The up, down, left and right axes of a delta behave the same
            // way.
            x = new AxisControl("x");
            y = new AxisControl("y");
        }

        internal Vector2Control(string name, AxisControl x, AxisControl y) : base(name)
        {
            this.x = x;
            this.y = y;
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        internal override Vector2 ReadCurrent() => new Vector2(x.ReadValue(), y.ReadValue());

        internal void Set(Vector2 value)
        {
            x.current = value.x;
            y.current = value.y;
        }

        internal override void ResetState() { x.current = 0f; y.current = 0f; }
    }

    /// <summary>Motion over a frame: the value the host sets counts for the next frame only.</summary>
    public class DeltaControl : Vector2Control
    {
        private Vector2 m_Pending;

        internal DeltaControl(string name) : base(name)
        {
            up = new AxisControl("up", () => Math.Max(0f, y.current));
            down = new AxisControl("down", () => Math.Max(0f, -y.current));
            left = new AxisControl("left", () => Math.Max(0f, -x.current));
            right = new AxisControl("right", () => Math.Max(0f, x.current));
        }

        public AxisControl up { get; }
        public AxisControl down { get; }
        public AxisControl left { get; }
        public AxisControl right { get; }

        internal void SetPending(Vector2 value) => m_Pending = value;

        internal override void BeginFrame()
        {
            Set(m_Pending);
            m_Pending = Vector2.zero;
        }

        internal override void ResetState() { base.ResetState(); m_Pending = Vector2.zero; }
    }

    /// <summary>A stick held where the host puts it; its directions are buttons pressed past half way.</summary>
    public class StickControl : Vector2Control
    {
        /// <summary>
        /// The stick reads back exactly the x and y the host stored, and its direction buttons
        /// compare those raw values with the press point. Unity's gamepad sticks pass through a
        /// stick deadzone processor, so small offsets read as zero there and larger ones are
        /// rescaled.
        /// </summary>
        internal StickControl(string name) : base(name)
        {
            up = new ButtonControl(name + "/up", () => Math.Max(0f, y.current));
            down = new ButtonControl(name + "/down", () => Math.Max(0f, -y.current));
            left = new ButtonControl(name + "/left", () => Math.Max(0f, -x.current));
            right = new ButtonControl(name + "/right", () => Math.Max(0f, x.current));
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal IEnumerable<InputControl> parts => new InputControl[] { up, down, left, right };
    }

    /// <summary>The d-pad: four buttons the host presses; its value is (right - left, up - down).</summary>
    public class DpadControl : Vector2Control
    {
        internal DpadControl(string name) : this(name, new ButtonControl(name + "/up"), new ButtonControl(name + "/down"),
            new ButtonControl(name + "/left"), new ButtonControl(name + "/right")) { }

        private DpadControl(string name, ButtonControl up, ButtonControl down, ButtonControl left, ButtonControl right)
            : base(name, new AxisControl("x", () => right.ReadValue() - left.ReadValue()), new AxisControl("y", () => up.ReadValue() - down.ReadValue()))
        {
            this.up = up;
            this.down = down;
            this.left = left;
            this.right = right;
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal IEnumerable<InputControl> parts => new InputControl[] { up, down, left, right };

        internal override void ResetState() { }
    }
}
