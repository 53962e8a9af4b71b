using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    /// <summary>
    /// Keyboard and gamepad states of four players, this frame's and the last, read once per
    /// frame by the ScreenManager and handed to the topmost screen.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];

        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// True only on the frame the key goes down.
        /// </summary>
        public bool IsNewKeyPress(Keys key)
        {
            return CurrentKeyboardStates[0].IsKeyDown(key) && LastKeyboardStates[0].IsKeyUp(key);
        }

        public bool MenuUp
        {
            get { return IsNewKeyPress(Keys.Up); }
        }

        public bool MenuDown
        {
            get { return IsNewKeyPress(Keys.Down); }
        }

        public bool MenuSelect
        {
            get { return IsNewKeyPress(Keys.Enter) || IsNewKeyPress(Keys.Space); }
        }

        public bool MenuCancel
        {
            get { return IsNewKeyPress(Keys.Escape); }
        }

        public bool PauseGame
        {
            get { return IsNewKeyPress(Keys.Escape); }
        }
    }
}
