/*
 * Runs the pre-race "3, 2, 1, GO!" countdown and tells the race when it may start. Update latches
 * a start time on its first call after Reset and stops tracking after five seconds. Draw compares
 * the elapsed time with fixed marks and posts each label to the overlay exactly once, using
 * _number as a step counter. Go reports whether the countdown time has passed. The overlay must be
 * assigned, and Update called at least once, before Draw shows anything.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Pelleza
{
  public class StartCounter
  {
    private SpriteFont _font;
    private GraphicsDevice _graphicsDevice;
    private TimeSpan _startTime;
    private bool _started;
    private bool _ended;
    private TimeSpan _currentTime;
    private SpriteBatch _spriteBatch;
    private Overlay _overlay;
    /// <summary>
    /// Counts labels already posted, from 0 to 4, so each one goes to the overlay only once.
    /// </summary>
    private int _number;

    public Overlay Overlay
    {
      set { _overlay = value; }
    }

    public StartCounter()
    {
    }

    public void LoadContent(GraphicsDevice device, ContentManager content, SpriteBatch spriteBatch)
    {
      _font = content.Load<SpriteFont>(Constants.CounterFontPath);
      _graphicsDevice = device;
      _spriteBatch = spriteBatch;
    }

    public bool Go()
    {
      if(!_started)
        return false;
      // False until the first Update after a Reset, since the start time is not latched before
      // that.
      return (_currentTime - _startTime) >= Constants.CountdownTime;
    }

    public void Reset()
    {
      this._started = false;
      this._ended = false;
      this._number = 0;
    }

    public void Update(GameTime gameTime)
    {
      if (_ended)
        return;
      // Takes the time from the first Update as the starting point, so the count begins when
      // updating begins, not when the object is built.
      this._currentTime = gameTime.TotalGameTime;
      if (!_started)
      {
        this._startTime = this._currentTime;
        this._started = true;
      }

      TimeSpan elapsed = _currentTime - _startTime;
      // Once this is set, _currentTime is frozen, and Go works from the last recorded time.
      if (elapsed >= TimeSpan.FromSeconds(5.0))
        _ended = true;
    }

    public void Draw()
    {
      if (_ended)
        return;
      if (!_started)
        return;
      TimeSpan elapsed = _currentTime - _startTime;
      string text = "3";
      if (_number == 0)
      {
        _number++;
        _overlay.AddText(0, text, TimeSpan.FromSeconds(1.0), Color.White);
      }
      // These checks are not chained with else, so a single late frame can post several labels in
      // a row; e.g. 2.1 s elapsed on the first Draw posts "3", "2" and "1" together.
      if (elapsed >= TimeSpan.FromSeconds(1.0) && _number == 1)
      {
        text = "2";
        _number++;
        _overlay.AddText(0, text, TimeSpan.FromSeconds(1.0), Color.White);
      }
      if (elapsed >= TimeSpan.FromSeconds(2.0) && _number == 2)
      {
        text = "1";
        _number++;
        _overlay.AddText(0, text, TimeSpan.FromSeconds(1.0), Color.White);
      }
      if (elapsed >= Constants.CountdownTime && _number == 3)
      {
        text = "GO!";
        _number++;
        _overlay.AddText(0, text, TimeSpan.FromSeconds(1.0), Color.White);
      }
    }
  }
}
