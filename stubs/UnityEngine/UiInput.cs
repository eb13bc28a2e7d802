// Stand-in for Unity (not Unity): the Input System keyboard and mouse that the game's scripts read.
// Their state is set by the host once a frame (Keyboard.SetFrame / Mouse.SetFrame).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // Unity's key codes, same names and values (named after the US layout).
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, AltGr = RightAlt, LeftCtrl, RightCtrl,
        LeftMeta, RightMeta, LeftWindows = LeftMeta, RightWindows = RightMeta,
        LeftApple = LeftMeta, RightApple = RightMeta, LeftCommand = LeftMeta, RightCommand = RightMeta,
        ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp,
        Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5,
        IMESelected = 0x0081,
    }

    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public class InputControl
    {
        internal InputControl(string displayName) { this.displayName = displayName; }
        public string displayName { get; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string displayName) : base(displayName) { }
        public abstract TValue ReadValue();
    }

    public struct ReadOnlyArray<TValue> : IEnumerable<TValue>
    {
        /// <summary>
        /// Enumeration only, whereas Unity's ReadOnlyArray also offers Count and an indexer.
        /// </summary>
        readonly TValue[] a;
        internal ReadOnlyArray(TValue[] a) { this.a = a; }
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(a ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Keyboard
    {
        /// <summary>
        /// Always present here; in Unity, Keyboard.current is null when no keyboard is connected,
        /// so a script's null check never fires against this stub.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        readonly KeyControl[] teclas = new KeyControl[(int)Key.OEM5 + 1];   // indexed by Key
        HashSet<Key> ahora = new HashSet<Key>(), antes = new HashSet<Key>();

        Keyboard()
        {
            var todas = new List<KeyControl>();
            for (int i = 1; i < teclas.Length; i++)
                todas.Add(teclas[i] = new KeyControl((Key)i, this));
            allKeys = new ReadOnlyArray<KeyControl>(todas.ToArray());
            anyKey = new AnyKeyControl(this);
        }

        // Keys held this frame; the previous frame's set gives wasPressed/wasReleasedThisFrame.
        internal void SetFrame(ICollection<Key> down)
        {
            (antes, ahora) = (ahora, antes);
            ahora.Clear();
            foreach (var k in down) ahora.Add(k);
        }
        internal bool Abajo(Key k, bool previo) => (previo ? antes : ahora).Contains(k);
        internal bool Alguna(bool previo) => (previo ? antes : ahora).Count > 0;

        public KeyControl this[Key key] => (int)key > 0 && (int)key < teclas.Length
            ? teclas[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        public ReadOnlyArray<KeyControl> allKeys { get; }
        public AnyKeyControl anyKey { get; }

        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f11Key => this[Key.F11];
    }

    public class Pointer
    {
        internal Vector2 pos, mov;
        internal Pointer()
        {
            position = new Vector2Control("Position", () => pos);
            delta = new Vector2Control("Delta", () => mov);
        }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        /// <summary>
        /// Likewise never null, unlike Unity's Mouse.current when no mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        Vector2 rueda;
        readonly bool[] ahora = new bool[3], antes = new bool[3];   // left, right, middle

        Mouse()
        {
            scroll = new Vector2Control("Scroll", () => rueda);
            leftButton = new ButtonControl("Left Button", p => (p ? antes : ahora)[0]);
            rightButton = new ButtonControl("Right Button", p => (p ? antes : ahora)[1]);
            middleButton = new ButtonControl("Middle Button", p => (p ? antes : ahora)[2]);
        }

        internal void SetFrame(Vector2 position, Vector2 delta, Vector2 scroll, bool left, bool right, bool middle)
        {
            pos = position; mov = delta; rueda = scroll;
            Array.Copy(ahora, antes, 3);
            ahora[0] = left; ahora[1] = right; ahora[2] = middle;
        }

        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        readonly Func<bool, bool> abajo;   // abajo(previo): held now (false) or on the previous frame (true)
        internal ButtonControl(string nombre, Func<bool, bool> abajo) : base(nombre) { this.abajo = abajo; }
        public bool isPressed => abajo(false);
        public bool wasPressedThisFrame => abajo(false) && !abajo(true);
        public bool wasReleasedThisFrame => !abajo(false) && abajo(true);
        public override float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key k, Keyboard kb) : base(Nombre(k), p => kb.Abajo(k, p)) { keyCode = k; }
        public Key keyCode { get; }

        // What a US layout shows: letters and digits as such, other keys their name in words.
        static string Nombre(Key k)
        {
            // Names are fixed from the enum: LeftShift gives "Left Shift", Numpad1 gives "Numpad
            // 1", Digit1 gives "1" and F11 stays "F11". Unity's key display names follow the
            // keyboard layout in use.
            string s = k.ToString();
            if (k >= Key.A && k <= Key.Z) return s;
            if (k >= Key.Digit1 && k <= Key.Digit0) return s.Substring(5);
            var b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && (char.IsUpper(s[i]) && !char.IsUpper(s[i - 1]) || char.IsDigit(s[i]) && !char.IsDigit(s[i - 1]) && s[0] != 'F' && s[0] != 'O'))
                    b.Append(' ');
                b.Append(s[i]);
            }
            return b.ToString();
        }
    }

    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl(Keyboard kb) : base("Any Key", p => kb.Alguna(p)) { }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        readonly Func<Vector2> valor;
        internal Vector2Control(string nombre, Func<Vector2> valor) : base(nombre) { this.valor = valor; }
        public override Vector2 ReadValue() => valor();
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    // No touch screen here: the type exists for the scripts' using alias only.
    public struct Touch { }
}

namespace UnityEngine.InputSystem.XR
{
    // Keeps the namespace present for `using UnityEngine.InputSystem.XR;`.
    internal static class SinXR { }
}
