using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// One layer of the game that the ScreenManager updates and draws: a menu, a popup or a race.
    /// A screen transitions on when added and off when it exits, and is removed once it is off.
    /// </summary>
    public abstract class GameScreen
    {
        bool _isPopup = false;
        TimeSpan _transitionOnTime = TimeSpan.Zero;
        TimeSpan _transitionOffTime = TimeSpan.Zero;
        float _transitionPosition = 1;
        ScreenState _screenState = ScreenState.TransitionOn;
        bool _isExiting = false;
        bool _otherScreenHasFocus;
        ScreenManager _screenManager;

        /// <summary>
        /// A popup lets the screens below it show and keep running their transitions.
        /// </summary>
        public bool IsPopup
        {
            get { return _isPopup; }
            protected set { _isPopup = value; }
        }

        public TimeSpan TransitionOnTime
        {
            get { return _transitionOnTime; }
            protected set { _transitionOnTime = value; }
        }

        public TimeSpan TransitionOffTime
        {
            get { return _transitionOffTime; }
            protected set { _transitionOffTime = value; }
        }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return _transitionPosition; }
            protected set { _transitionPosition = value; }
        }

        /// <summary>
        /// 255 when fully on, 0 when fully off.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState
        {
            get { return _screenState; }
            protected set { _screenState = value; }
        }

        /// <summary>
        /// Set by ExitScreen: the screen transitions off and the manager then removes it.
        /// </summary>
        public bool IsExiting
        {
            get { return _isExiting; }
            protected internal set { _isExiting = value; }
        }

        /// <summary>
        /// True while this screen has the focus and is on or coming on.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !_otherScreenHasFocus &&
                       (_screenState == ScreenState.TransitionOn ||
                        _screenState == ScreenState.Active);
            }
        }

        public ScreenManager ScreenManager
        {
            get { return _screenManager; }
            internal set { _screenManager = value; }
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Runs every frame, whatever the focus, so that transitions go on under other screens.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                      bool coveredByOtherScreen)
        {
            _otherScreenHasFocus = otherScreenHasFocus;

            if (_isExiting)
            {
                _screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, _transitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                if (UpdateTransition(gameTime, _transitionOffTime, 1))
                {
                    _screenState = ScreenState.TransitionOff;
                }
                else
                {
                    _screenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (UpdateTransition(gameTime, _transitionOnTime, -1))
                {
                    _screenState = ScreenState.TransitionOn;
                }
                else
                {
                    _screenState = ScreenState.Active;
                }
            }
        }

        /// <summary>
        /// Moves the transition position one frame towards direction; false once it is at the end.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            if (time == TimeSpan.Zero)
            {
                transitionDelta = 1;
            }
            else
            {
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                                          time.TotalMilliseconds);
            }

            _transitionPosition += transitionDelta * direction;

            if ((direction < 0 && _transitionPosition <= 0) ||
                (direction > 0 && _transitionPosition >= 1))
            {
                _transitionPosition = MathHelper.Clamp(_transitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the topmost active screen gets input.
        /// </summary>
        public virtual void HandleInput(InputState input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Transitions the screen off; a screen without an off transition goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                _isExiting = true;
            }
        }
    }
}
