// Stand-in for the Unity engine: the host's side of the Input System (UnityStandIn.InputHost sets keys, buttons, sticks, mouse).
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityStandIn
{
    /// <summary>
    /// Input the host gives the game. Changes made between two frames show at the next frame: isPressed is the state
    /// then, wasPressedThisFrame/wasReleasedThisFrame are true if the button went down/up since the previous frame
    /// (both when it went down and up again in between). Mouse delta and scroll count for the next frame only;
    /// stick values and buttons stay until changed. Keyboard and mouse are present, a gamepad is not, by default.
    /// </summary>
    public static class InputHost
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        internal static readonly Gamepad gamepad = new Gamepad();

        static InputHost()
        {
            Engine.FrameStarted += BeginFrame;
        }

        public static bool KeyboardPresent { get; set; } = true;
        public static bool MousePresent { get; set; } = true;
        public static bool GamepadPresent { get; set; }

        public static void Press(Key key) => keyboard[key].Set(1f);
        public static void Release(Key key) => keyboard[key].Set(0f);

        /// <summary>Any button or key control, e.g. <c>InputHost.SetButton(Gamepad.current.buttonSouth, true)</c>.</summary>
        public static void SetButton(ButtonControl control, bool pressed)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            control.Set(pressed ? 1f : 0f);
        }

        /// <summary>0 left, 1 right, 2 middle, 3 back, 4 forward.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            ButtonControl control;
            switch (button)
            {
                case 0: control = mouse.leftButton; break;
                case 1: control = mouse.rightButton; break;
                case 2: control = mouse.middleButton; break;
                case 3: control = mouse.backButton; break;
                case 4: control = mouse.forwardButton; break;
                default: throw new ArgumentOutOfRangeException(nameof(button));
            }
            control.Set(pressed ? 1f : 0f);
        }

        public static void SetMousePosition(Vector2 position) => mouse.position.Set(position);
        public static void SetMouseDelta(Vector2 delta) => mouse.delta.SetPending(delta);
        public static void SetScroll(Vector2 scroll) => mouse.scroll.SetPending(scroll);

        /// <summary>Holds both sticks where given (each axis -1..1) until changed.</summary>
        public static void SetGamepadStick(Vector2 left, Vector2 right)
        {
            gamepad.leftStick.Set(left);
            gamepad.rightStick.Set(right);
        }

        /// <summary>Releases everything and restores the default devices (keyboard and mouse, no gamepad).</summary>
        public static void Reset()
        {
            keyboard.ResetState();
            mouse.ResetState();
            gamepad.ResetState();
            KeyboardPresent = true;
            MousePresent = true;
            GamepadPresent = false;
        }

        private static void BeginFrame()
        {
            keyboard.BeginFrame();
            mouse.BeginFrame();
            gamepad.BeginFrame();
        }
    }
}
