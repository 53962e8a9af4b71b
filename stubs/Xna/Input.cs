// Stand-in for Microsoft XNA Framework 3.1: keyboard and gamepad (Microsoft.Xna.Framework.Input).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>XNA's key names; the values are the Windows virtual-key codes.</summary>
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
        ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
        Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
        BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
        MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180,
        SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223,
        OemBackslash = 226, ProcessKey = 229, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249, Play = 250,
        Zoom = 251, Pa1 = 253, OemClear = 254
    }

    public enum ButtonState { Released, Pressed }

    /// <summary>A value snapshot of the keys held when it was taken.</summary>
    public struct KeyboardState
    {
        private readonly Keys[] _keys;

        public KeyboardState(params Keys[] keys)
        {
            _keys = keys == null ? new Keys[0] : (Keys[])keys.Clone();
        }

        public bool IsKeyDown(Keys key) { return _keys != null && Array.IndexOf(_keys, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        /// <summary>Keys held now: filled by the game window, or directly by tests.</summary>
        internal static readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();

        /// <summary>
        /// Builds the snapshot from HeldKeys instead of reading the keyboard hardware as XNA does,
        /// so a key counts as down only while something has put it in that set.
        /// </summary>
        public static KeyboardState GetState()
        {
            Keys[] keys = new Keys[HeldKeys.Count];
            HeldKeys.CopyTo(keys);
            return new KeyboardState(keys);
        }

        public static KeyboardState GetState(PlayerIndex playerIndex) { return GetState(); }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; private set; }
    }

    public struct GamePadDPad
    {
        internal GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right) : this()
        {
            Up = up; Down = down; Left = left; Right = right;
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadButtons
    {
        internal GamePadButtons(ButtonState a, ButtonState b) : this() { A = a; B = b; }

        public ButtonState A { get; private set; }
        public ButtonState B { get; private set; }
    }

    public struct GamePadState
    {
        internal GamePadState(GamePadThumbSticks thumbSticks, GamePadDPad dPad, GamePadButtons buttons) : this()
        {
            IsConnected = true;
            ThumbSticks = thumbSticks;
            DPad = dPad;
            Buttons = buttons;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public GamePadButtons Buttons { get; private set; }
    }

    /// <summary>Pad One is driven by the keyboard (DPad = arrows, A = Enter, B = Escape); the others are not connected.</summary>
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
                return new GamePadState();
            KeyboardState k = Keyboard.GetState();
            // The thumbsticks are always at rest here, unlike a real pad, which reports stick
            // deflection.
            return new GamePadState(
                new GamePadThumbSticks(),
                new GamePadDPad(Pressed(k, Keys.Up), Pressed(k, Keys.Down), Pressed(k, Keys.Left), Pressed(k, Keys.Right)),
                new GamePadButtons(Pressed(k, Keys.Enter), Pressed(k, Keys.Escape)));
        }

        private static ButtonState Pressed(KeyboardState state, Keys key)
        {
            return state.IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
