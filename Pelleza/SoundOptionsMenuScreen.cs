/*
 * Offers a menu for sound and music volume in which each change is applied to SoundManager at
 * once. Save persists the levels, and Cancel reloads the stored settings. Selecting a volume entry
 * puts it in an adjusting mode, and while it is adjusting, HandleInput sends all input to that
 * entry instead of the menu. A or B on a gamepad ends the mode, and B also puts back the level
 * from before the selection.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    class SoundOptionsMenuScreen : MenuScreen
    {
        #region Nested Classes

        /// <summary>
        /// A menu entry holding a volume from 0 to 100 in steps of 10, raising VolumeChanged on
        /// each step or cancel.
        /// </summary>
        private class VolumeMenuEntry : MenuEntry
        {
            public delegate void OnVolumeChangedDelegate(object sender, EventArgs args);
            /// <summary>
            /// The event is raised without a null check; both entries in this screen subscribe in
            /// the constructor, before any input can reach them.
            /// </summary>
            public event OnVolumeChangedDelegate VolumeChanged;

            private int _volumeLevel;
            /// <summary>
            /// The level at the time of selection, put back when B cancels the adjustment.
            /// </summary>
            private int _oldVolumeLevel;

            private bool _isAdjusted;

            public VolumeMenuEntry(string text, int volumeLevel)
                : base(text)
            {
                _volumeLevel = volumeLevel;
            }

            /// <summary>
            /// Example: 95 rises to 105 and is clamped to 100. The event is raised even when the
            /// level is already 100.
            /// </summary>
            public void VolumeUp()
            {
                _volumeLevel += 10;
                if (_volumeLevel > 100)
                {
                    _volumeLevel = 100;
                }

                VolumeChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Example: 5 falls to -5 and becomes 0, which Draw shows as muted.
            /// </summary>
            public void VolumeDown()
            {
                _volumeLevel -= 10;
                if (_volumeLevel <= 0)
                {
                    _volumeLevel = 0;
                }

                VolumeChanged(this, EventArgs.Empty);
            }

            public int VolumeLevel { get { return _volumeLevel; } }
            public bool IsAdjusted { get { return _isAdjusted; } set { _isAdjusted = value; } }

            /// <summary>
            /// Method for raising the Selected event.
            /// </summary>
            protected internal override void OnSelectEntry()
            {
                base.OnSelectEntry();

                // Entering adjust mode makes the screen send its input to AdjustVolume instead of
                // the menu.
                _isAdjusted = true;

                // Backup old value
                _oldVolumeLevel = _volumeLevel;
            }

            public override void Draw(MenuScreen screen, Vector2 position,
                                      bool isSelected, GameTime gameTime)
            {
                base.Draw(screen, position, isSelected, gameTime);

                ScreenManager manager = screen.ScreenManager;
                SpriteFont font = manager.Font;
                SpriteBatch spriteBatch = manager.SpriteBatch;

                // Center point left and vertically
                Vector2 origin = new Vector2(0, font.LineSpacing / 2);

                // Red while adjusting; the alpha follows the screen transition, so the value fades
                // with the menu.
                Color color = IsAdjusted ? Color.Red : Color.White;
                color = new Color(
                    color.R,
                    color.G,
                    color.B,
                    screen.TransitionAlpha);

                string value = "";
                if (!_isAdjusted)
                {
                    value = _volumeLevel + "%";
                }
                else
                {
                    value = "< " + _volumeLevel + "% >";
                }
                // A level of zero replaces the percentage text in either mode.
                if (_volumeLevel == 0)
                {
                    value = IsAdjusted ? "< muted >" : "muted";
                }

                // The value column sits 340 pixels right of the label; position is a copied
                // struct, so the caller's value is unchanged.
                position.X += 340;

                // Draw text, centered on the middle of the line.
                spriteBatch.DrawString(font, value, position, color, 0, origin, 1, SpriteEffects.None, 0);
            }

            /// <summary>
            /// Polls every gamepad slot; a step happens only on the frame a stick crosses 0.3 or a
            /// D-pad button is first pressed, so holding a direction does not repeat. A keeps the
            /// current level, while B restores the level saved at selection and raises
            /// VolumeChanged so SoundManager follows.
            /// </summary>
            public void AdjustVolume(InputState input)
            {
                for (int i = 0; i < InputState.MaxInputs; i++)
                {
                    if (input.CurrentGamePadStates[i].IsConnected)
                    {
                        // Stick & DPad inputs
                        if ((input.CurrentGamePadStates[i].ThumbSticks.Left.X < -0.3 && input.LastGamePadStates[i].ThumbSticks.Left.X > -0.3) ||
                            (input.CurrentGamePadStates[i].DPad.Left == ButtonState.Pressed && input.LastGamePadStates[i].DPad.Left == ButtonState.Released))
                        {
                            SoundManager.Instance.PlaySound("menuselect");
                            VolumeDown();
                        }
                        else if ((input.CurrentGamePadStates[i].ThumbSticks.Left.X > 0.3 && input.LastGamePadStates[i].ThumbSticks.Left.X < 0.3) ||
                            (input.CurrentGamePadStates[i].DPad.Right == ButtonState.Pressed && input.LastGamePadStates[i].DPad.Right == ButtonState.Released))
                        {
                            SoundManager.Instance.PlaySound("menuselect");
                            VolumeUp();
                        }
                    }

                    // Fire (accept) input
                    if (input.CurrentGamePadStates[i].Buttons.A == ButtonState.Pressed &&
                        input.LastGamePadStates[i].Buttons.A == ButtonState.Released)
                    {
                        SoundManager.Instance.PlaySound("menuchoose");

                        _isAdjusted = false;
                    }

                    // Escape (back) input
                    if (input.CurrentGamePadStates[i].Buttons.B == ButtonState.Pressed &&
                        input.LastGamePadStates[i].Buttons.B == ButtonState.Released)
                    {
                        SoundManager.Instance.PlaySound("menuback");

                        _isAdjusted = false;

                        // Restore old value
                        _volumeLevel = _oldVolumeLevel;
                        VolumeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region Fields

        VolumeMenuEntry _soundVolume;
        VolumeMenuEntry _musicVolume;

        #endregion

        public SoundOptionsMenuScreen() : base("Options")
        {
            // The entries start from SoundManager's current levels, and each change is written
            // back at once through these handlers.
            _soundVolume = new VolumeMenuEntry("Sound Volume", SoundManager.Instance.SoundVolumeLevel);
            _soundVolume.VolumeChanged += OnSoundVolumeChanged;
            MenuEntries.Add(_soundVolume);

            _musicVolume = new VolumeMenuEntry("Music Volume", SoundManager.Instance.MusicVolumeLevel);
            _musicVolume.VolumeChanged += OnMusicVolumeChanged;
            MenuEntries.Add(_musicVolume);            

            MenuEntry btnSave = new MenuEntry("Save");
            btnSave.Selected += OnSave;
            MenuEntries.Add(btnSave);

            MenuEntry btnCancel = new MenuEntry("Cancel");
            btnCancel.Selected += OnCancel;
            MenuEntries.Add(btnCancel);
        }

        private void OnSoundVolumeChanged(object sender, EventArgs e)
        {
            SoundManager.Instance.SoundVolumeLevel = _soundVolume.VolumeLevel;
        }

        private void OnMusicVolumeChanged(object sender, EventArgs e)
        {
            SoundManager.Instance.MusicVolumeLevel = _musicVolume.VolumeLevel;
        }

        /// <summary>
        /// Reloading the stored settings undoes any levels that were applied live since the screen
        /// opened.
        /// </summary>
        protected override void OnCancel()
        {
            // Restore Settings...
            SoundManager.Instance.LoadSettings();

            base.OnCancel();
        }

        private void OnSave(object sender, EventArgs e)
        {
            // Persists the levels that the handlers have already applied, and then closes the
            // screen.
            SoundManager.Instance.SaveSettings();
            SoundManager.Instance.PlaySound("menuchoose");
            ExitScreen();
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // While an entry is adjusting, the base menu is bypassed, so no other entry can be
            // selected; only one entry is ever adjusting at a time.
            if (_soundVolume.IsAdjusted)
            {
                _soundVolume.AdjustVolume(input);
            }
            else if (_musicVolume.IsAdjusted)
            {
                _musicVolume.AdjustVolume(input);
            }
            else
                base.HandleInput(input);
        }
    }
}
