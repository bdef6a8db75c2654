// Stand-in for the Unity engine: the host's side of the Input System (UnityStandIn.InputHost sets keys, the mouse delta and its right button).
using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityStandIn
{
    /// <summary>
    /// Input the host gives the game. Changes made between two frames show at the next frame: isPressed is the state
    /// then, wasPressedThisFrame/wasReleasedThisFrame are true if the button went down/up since the previous frame
    /// (both when it went down and up again in between). Mouse delta counts for the next frame only.
    /// Keyboard and mouse are present, a gamepad is not, by default.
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

        public static void SetMouseDelta(Vector2 delta) => mouse.delta.SetPending(delta);

        /// <summary>Holds or lets go of the right mouse button, the one the game's camera looks with.</summary>
        public static void HoldRightButton(bool held) => mouse.rightButton.Set(held ? 1f : 0f);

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
