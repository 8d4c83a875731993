// Stand-in for the Input System package (UnityEngine.InputSystem): not the real package; only what the game calls.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem.Controls
{
    // A press or release made between frames (or during one) shows its edge in the next frame run.
    public class ButtonControl
    {
        private int downFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => downFrame == Time.frameCount;
        internal void Set(bool down)
        {
            if (down == isPressed) return;
            isPressed = down;
            if (down) downFrame = Time.frameCount + 1;
        }
        internal void Clear() { isPressed = false; downFrame = -1; }
        internal void EndFrame() { if (downFrame <= Time.frameCount) downFrame = -1; }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() { return value; }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public enum Key
    {
        A, D, E, F, I, S, W,
        F1
    }

    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// This is never null, unlike the Input System, where Keyboard.current is null while no
        /// keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key] { get { if (!keys.TryGetValue(key, out var k)) keys[key] = k = new KeyControl(); return k; } }
        internal IEnumerable<KeyControl> allKeys => keys.Values;
        public KeyControl eKey => this[Key.E];
        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
        public KeyControl iKey => this[Key.I];
        public KeyControl fKey => this[Key.F];
        public KeyControl f1Key => this[Key.F1];
    }

    public class Pointer : InputDevice
    {
        public static Pointer current => Mouse.current;
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; } = new Mouse();
        /// <summary>
        /// InputHost has no call that presses this button, so it stays released here.
        /// </summary>
        public ButtonControl rightButton { get; } = new ButtonControl();
    }

    // Stand-in-only: the host presses keys and moves the pointer through these calls.
    public static class InputHost
    {
        public static void Press(Key key) { Keyboard.current[key].Set(true); }
        public static void Release(Key key) { Keyboard.current[key].Set(false); }
        public static void PointerDown(Vector2 screenPos) { PointerMove(screenPos); Mouse.current.press.Set(true); }
        public static void PointerMove(Vector2 screenPos)
        {
            var m = Mouse.current;
            m.position.value = screenPos;
        }
        public static void PointerUp() { Mouse.current.press.Set(false); }

        // Called by the host at the end of each frame: shown edges are cleared.
        internal static void EndFrame()
        {
            foreach (var k in Keyboard.current.allKeys) k.EndFrame();
            var m = Mouse.current;
            m.press.EndFrame(); m.rightButton.EndFrame();
        }

        internal static void ResetState()
        {
            foreach (var k in Keyboard.current.allKeys) k.Clear();
            var m = Mouse.current;
            m.press.Clear(); m.rightButton.Clear();
            m.position.value = Vector2.zero;
        }
    }
}
