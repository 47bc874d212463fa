// Stand-in for the Unity engine (not Unity's code): the Input System's keyboard and mouse, whose state the host sets.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class InputControl
    {
        public string name { get; internal set; }
    }
    public abstract class InputControl<TValue> : InputControl
    {
        public abstract TValue ReadValue();
    }
    public class AxisControl : InputControl<float>
    {
        internal float value;
        public override float ReadValue() => value;
    }
    public class ButtonControl : AxisControl
    {
        internal bool target, now, before;
        public bool isPressed => now;
        public bool wasPressedThisFrame => now && !before;
        public bool wasReleasedThisFrame => !now && before;
        internal void Advance() { before = now; now = target; value = now ? 1 : 0; }
    }
    public class KeyControl : ButtonControl { }
    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        /// <summary>
        /// Each read builds a new AxisControl holding the value at that moment. In the Input
        /// System, x and y are fixed child controls that keep following the vector.
        /// </summary>
        public AxisControl x => new AxisControl { value = value.x };
        public AxisControl y => new AxisControl { value = value.y };
        public override Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();
        private static readonly string[] Names = { "Space", "Enter", "Escape", "LeftArrow", "RightArrow", "UpArrow", "DownArrow", "Shift", "NumpadEnter", "PageUp", "PageDown", "A", "D", "E", "F", "G", "P", "R", "S", "T", "W", "X", "Z", "Digit0", "Digit1", "Digit2", "Digit3", "Digit4", "Digit5", "Digit6", "Digit7", "Digit8", "Digit9", "F5" };
        /// <summary>
        /// This keyboard always exists, so current is never null here. In the Input System it is
        /// null when no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private Keyboard()
        {
            foreach (string n in Names) keys[n] = new KeyControl { name = n };
        }

        internal KeyControl this[string keyName] => keys.TryGetValue(keyName, out KeyControl k) ? k : null;
        internal IEnumerable<KeyControl> AllKeys => keys.Values;

        public KeyControl spaceKey => this["Space"];
        public KeyControl enterKey => this["Enter"];
        public KeyControl escapeKey => this["Escape"];
        public KeyControl leftArrowKey => this["LeftArrow"];
        public KeyControl rightArrowKey => this["RightArrow"];
        public KeyControl upArrowKey => this["UpArrow"];
        public KeyControl downArrowKey => this["DownArrow"];
        public KeyControl shiftKey => this["Shift"];
        public KeyControl numpadEnterKey => this["NumpadEnter"];
        public KeyControl pageUpKey => this["PageUp"];
        public KeyControl pageDownKey => this["PageDown"];
        public KeyControl aKey => this["A"];
        public KeyControl dKey => this["D"];
        public KeyControl eKey => this["E"];
        public KeyControl fKey => this["F"];
        public KeyControl gKey => this["G"];
        public KeyControl pKey => this["P"];
        public KeyControl rKey => this["R"];
        public KeyControl sKey => this["S"];
        public KeyControl tKey => this["T"];
        public KeyControl wKey => this["W"];
        public KeyControl xKey => this["X"];
        public KeyControl zKey => this["Z"];
        public KeyControl digit0Key => this["Digit0"];
        public KeyControl digit1Key => this["Digit1"];
        public KeyControl digit2Key => this["Digit2"];
        public KeyControl digit3Key => this["Digit3"];
        public KeyControl digit4Key => this["Digit4"];
        public KeyControl digit5Key => this["Digit5"];
        public KeyControl digit6Key => this["Digit6"];
        public KeyControl digit7Key => this["Digit7"];
        public KeyControl digit8Key => this["Digit8"];
        public KeyControl digit9Key => this["Digit9"];
        public KeyControl f5Key => this["F5"];
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };
        internal float pendingScroll;
    }

    // The per-frame edges: what the host set between frames becomes this frame's state.
    internal static class InputState
    {
        internal static void BeginFrame()
        {
            foreach (KeyControl k in Keyboard.current.AllKeys) k.Advance();
            Mouse m = Mouse.current;
            m.leftButton.Advance();
            // Only the vertical axis of scroll is filled, so x is always 0 here, whereas the Input
            // System also reports horizontal scroll.
            m.scroll.value = new Vector2(0, m.pendingScroll);
            m.pendingScroll = 0;
        }

        internal static void Reset()
        {
            foreach (KeyControl k in Keyboard.current.AllKeys) k.target = k.now = k.before = false;
            Mouse m = Mouse.current;
            m.leftButton.target = m.leftButton.now = m.leftButton.before = false;
            m.pendingScroll = 0;
            m.scroll.value = Vector2.zero;
            m.position.value = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
    }
}
