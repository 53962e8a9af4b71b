/*
 * Draws centered, shadowed text tables for race results, race and lap records, trick results and
 * trick records through a shared SpriteBatch. LoadContent must run first to supply the font,
 * device, batch and background texture, and the caller must have begun the batch, since these
 * methods only queue draws. Each table method anchors on the viewport center plus Offset, writes a
 * header row, leaves a 10-pixel gap, then steps down one font line per row. Live results are
 * copied and sorted with TimeSorter or ScoreSorter before ranking, while record tables are drawn
 * in their stored order. Alpha rebuilds every text color so a whole table can fade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pelleza
{
    public class ResultsTable
    {
        SpriteFont _font;
        SpriteFont _fontBold;

        GraphicsDevice _graphicsDevice;
        SpriteBatch _spriteBatch;
        Texture2D _texture;

        /// <summary>
        /// Offset is added to the viewport center in every table and to the background rectangle,
        /// so one value moves the whole display.
        /// </summary>
        Vector2 _offset = Vector2.Zero;
        public Vector2 Offset { get { return _offset; } set { _offset = value; } }		

        byte _alpha = 255;
        /// <summary>
        /// Assigning through this setter rebuilds all five text colors. The background takes half
        /// of this value at draw time.
        /// </summary>
        public byte Alpha { get { return _alpha; } 
            set
            {
                _alpha = value;
                UpdateColors();
            }
        }

        Color _titleColor;
        Color _firstLineColor;
        Color _frontColor;
        Color _backColor;
        /// <summary>
        /// Grey text for record entries whose PlayerIndex is not -1. The other entries use white.
        /// </summary>
        Color _frontColor2;

        /// <summary>
        /// Each color keeps a fixed RGB and takes only the current alpha: red title, yellow header,
        /// white rows, black shadow and grey marked records.
        /// </summary>
        void UpdateColors()
        {
            _titleColor = new Color(255, 0, 0, _alpha);
            _firstLineColor = new Color(255, 255, 0, _alpha);
            _frontColor = new Color(255, 255, 255, _alpha);
            _backColor = new Color(0, 0, 0, _alpha);
            _frontColor2 = new Color(128, 128, 128, _alpha);
        }

        public ResultsTable()
        {
            // Builds the colors at full alpha so tables can draw before Alpha is ever set.
            UpdateColors();
        }

        public void LoadContent(GraphicsDevice device, ContentManager content, SpriteBatch spriteBatch)
        {
            _font = content.Load<SpriteFont>(Constants.ResultsTableFont);
            _fontBold = content.Load<SpriteFont>(Constants.ResultsTableFontBold);
            _graphicsDevice = device;
            _spriteBatch = spriteBatch;
            // The background texture is loaded by a fixed asset name and is used only by
            // DrawBackground.
            _texture = content.Load<Texture2D>("result_background");
        }

        public void DrawRaceResultsSmall(List<Vehicle> players)
        {
            // No background is drawn here, unlike the other tables. Sorting a copy leaves the
            // caller's list order unchanged.
            List<Vehicle> sortedPlayers = new List<Vehicle>(players);
            sortedPlayers.Sort(TimeSorter);

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            // Centers a block of five lines plus the 10-pixel gap on the anchor, using integer
            // division. With LineSpacing 30, (150 + 10) / 2 = 80, so the header sits 80 above
            // center. More than four rows run past that block.
            float maxY = pos.Y - ((_font.LineSpacing * 5 + 10) / 2);
            Vector2 rankPos = new Vector2(pos.X - 210, maxY);
            Vector2 namePos = new Vector2(pos.X - 160, maxY);
            Vector2 timePos = new Vector2(pos.X + 100, maxY);


            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Total Time", timePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            timePos.Y += 10;

            for (int i = 0; i < sortedPlayers.Count; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                timePos.Y += _font.LineSpacing;

                DrawString((i + 1) + ".", rankPos, _frontColor);
                DrawString(sortedPlayers[i].Name, namePos, _frontColor);
                // Retired takes priority over everything else. A vehicle shows its total only once
                // it has at least as many lap times as the track's lap count; otherwise it shows
                // as still running.
                if (sortedPlayers[i].Retired)
                    DrawString("RETIRED", timePos, _frontColor);
                else if (sortedPlayers[i].LapTimes.Count >= Track.Instance.NumLaps)
                    DrawString(FormatTime(sortedPlayers[i].TotalTime), timePos, _frontColor);
                else
                    DrawString("RUNNING...", timePos, _frontColor);
            }
        }

        public void DrawRaceResultsBig(List<Vehicle> players)
        {
            List<Vehicle> sortedPlayers = new List<Vehicle>(players);
            sortedPlayers.Sort(TimeSorter);

            DrawBackground();

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            // Centers room for eleven font lines. The title goes 50 above the header and is
            // centered horizontally by its measured width.
            float maxY = pos.Y - (((_font.LineSpacing) * 11) / 2);
            Vector2 rankPos = new Vector2(pos.X - 400, maxY);
            Vector2 namePos = new Vector2(pos.X - 350, maxY);
            Vector2 timePos = new Vector2(pos.X - 50, maxY);
            Vector2 bestLapTimePos = new Vector2(pos.X + 250, maxY);

            string title = "RESULTS";
            Vector2 titleSize = _font.MeasureString(title);
            DrawString(title, new Vector2(pos.X - titleSize.X / 2, maxY - 50), _titleColor);
            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Total Time", timePos, _firstLineColor);
            DrawString("Best Lap Time", bestLapTimePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            timePos.Y += 10;
            bestLapTimePos.Y += 10;

            for (int i = 0; i < sortedPlayers.Count; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                timePos.Y += _font.LineSpacing;
                bestLapTimePos.Y += _font.LineSpacing;

                Vehicle player = sortedPlayers[i];

                DrawString((i + 1) + ".", rankPos, _frontColor);
                DrawString(player.Name, namePos, _frontColor);
                // Unlike the small table, there is no finished check here, and the best lap is
                // shown even for retired vehicles.
                if (player.Retired)
                    DrawString("RETIRED", timePos, _frontColor);
                else
                    DrawString(FormatTime(player.TotalTime), timePos, _frontColor);
                DrawString(FormatTime(player.BestLapTime), bestLapTimePos, _frontColor);
            }
        }

        public void DrawBestRaceTimes(RaceHighScore raceHighScore)
        {
            DrawBackground();

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            float maxY = pos.Y - (((_font.LineSpacing) * 11) / 2);
            Vector2 rankPos = new Vector2(pos.X - 400, maxY);
            Vector2 namePos = new Vector2(pos.X - 350, maxY);
            Vector2 timePos = new Vector2(pos.X - 50, maxY);
            Vector2 bestLapTimePos = new Vector2(pos.X + 250, maxY);

            string title = "Track Records on " + raceHighScore.TrackName; ;
            Vector2 titleSize = _font.MeasureString(title);
            DrawString(title, new Vector2(pos.X - titleSize.X / 2, maxY - 50), _titleColor);
            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Total Time", timePos, _firstLineColor);
            DrawString("Best Lap Time", bestLapTimePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            timePos.Y += 10;
            bestLapTimePos.Y += 10;

            Color color = _frontColor;
            // Walks a fixed number of slots, so RaceTimes must hold at least MaxRaceTimes entries.
            // Rows keep their stored order, and that order gives the rank.
            for (int i = 0; i < RaceHighScore.MaxRaceTimes; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                timePos.Y += _font.LineSpacing;
                bestLapTimePos.Y += _font.LineSpacing;

                RaceHighScore.RaceTime entry = raceHighScore.RaceTimes[i];
                // Entries with a PlayerIndex other than -1 are drawn grey to set them apart from
                // the rest.
                if (entry.PlayerIndex != -1)
                    color = _frontColor2;
                else
                    color = _frontColor;

                DrawString((i + 1) + ".", rankPos, color);
                DrawString(entry.Name, namePos, color);
                DrawString(FormatTime(entry.TotalTime), timePos, color);
                DrawString(FormatTime(entry.BestLapTime), bestLapTimePos, color);
            }
        }

        public void DrawBestLapTimes(RaceHighScore raceHighScore)
        {
            DrawBackground();

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            float maxY = pos.Y - (((_font.LineSpacing) * 11) / 2);
            Vector2 rankPos = new Vector2(pos.X - 400, maxY);
            Vector2 namePos = new Vector2(pos.X - 350, maxY);
            // With only three columns, the lap time takes the far-right position that the big
            // tables use for the best lap.
            Vector2 timePos = new Vector2(pos.X + 250, maxY);

            string title = "Best Lap Times on " + raceHighScore.TrackName; ;
            Vector2 titleSize = _font.MeasureString(title);
            DrawString(title, new Vector2(pos.X - titleSize.X / 2, maxY - 50), _titleColor);
            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Lap Time", timePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            timePos.Y += 10;

            Color color = _frontColor;
            // The same fixed-slot walk as the race records, bounded here by MaxLapTimes.
            for (int i = 0; i < RaceHighScore.MaxLapTimes; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                timePos.Y += _font.LineSpacing;

                RaceHighScore.LapTime entry = raceHighScore.LapTimes[i];
                if (entry.PlayerIndex != -1)
                    color = _frontColor2;
                else
                    color = _frontColor;


                DrawString((i + 1) + ".", rankPos, color);
                DrawString(entry.Name, namePos, color);
                DrawString(FormatTime(entry.Time), timePos, color);
            }
        }

        public static int ScoreSorter(Vehicle a, Vehicle b)
        {
            // The arguments are reversed so higher scores sort first: for scores 120 and 80, (120,
            // 80) gives 80.CompareTo(120) = -1.
            return  b.Score.CompareTo(a.Score);
        }

        public void DrawTrickResults(List<Vehicle> players)
        {
            List<Vehicle> sortedPlayers = new List<Vehicle>(players);
            sortedPlayers.Sort(ScoreSorter);

            DrawBackground();

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            float maxY = pos.Y - (((_font.LineSpacing) * 11) / 2);
            Vector2 rankPos = new Vector2(pos.X - 400, maxY);
            Vector2 namePos = new Vector2(pos.X - 350, maxY);
            Vector2 scorePos = new Vector2(pos.X + 250, maxY);

            string title = "RESULTS";
            Vector2 titleSize = _font.MeasureString(title);
            DrawString(title, new Vector2(pos.X - titleSize.X / 2, maxY - 50), _titleColor);
            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Score", scorePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            scorePos.Y += 10;

            for (int i = 0; i < sortedPlayers.Count; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                scorePos.Y += _font.LineSpacing;

                Vehicle player = sortedPlayers[i];

                DrawString((i + 1) + ".", rankPos, _frontColor);
                DrawString(player.Name, namePos, _frontColor);
                // Retired vehicles keep their sorted place but show RETIRED instead of a score.
                if (player.Retired)
                    DrawString("RETIRED", scorePos, _frontColor);
                else
                    DrawString(player.Score.ToString(), scorePos, _frontColor);
            }
        }

        public void DrawTrickRecords(TricksHighScore score)
        {
            DrawBackground();

            float width = _graphicsDevice.Viewport.Width;
            float height = _graphicsDevice.Viewport.Height;

            Vector2 pos = new Vector2(width / 2, height / 2) + _offset;

            float maxY = pos.Y - (((_font.LineSpacing) * 11) / 2);
            Vector2 rankPos = new Vector2(pos.X - 400, maxY);
            Vector2 namePos = new Vector2(pos.X - 350, maxY);
            Vector2 scorePos = new Vector2(pos.X + 250, maxY);
            

            string title = "Best Trick scores on " + score.TrackName; ;
            Vector2 titleSize = _font.MeasureString(title);
            DrawString(title, new Vector2(pos.X - titleSize.X / 2, maxY - 50), _titleColor);
            DrawString("#", rankPos, _firstLineColor);
            DrawString("Name", namePos, _firstLineColor);
            DrawString("Score", scorePos, _firstLineColor);

            rankPos.Y += 10;
            namePos.Y += 10;
            scorePos.Y += 10;

            Color color = _frontColor;
            // A fixed walk over MaxScores slots of Entries, in stored order.
            for (int i = 0; i < TricksHighScore.MaxScores; i++)
            {
                rankPos.Y += _font.LineSpacing;
                namePos.Y += _font.LineSpacing;
                scorePos.Y += _font.LineSpacing;

                TricksHighScore.Entry entry = score.Entries[i];
                if (entry.PlayerIndex != -1)
                    color = _frontColor2;
                else
                    color = _frontColor;


                DrawString((i + 1) + ".", rankPos, color);
                DrawString(entry.Name, namePos, color);
                DrawString(entry.Score.ToString(), scorePos, color);
            }
        }

        public void DrawResults(List<Player> players)
        {

        }

        void DrawBackground()
        {
            // The rectangle is a fixed 1000 by 500 at 140, 110 plus Offset and is not derived from
            // the viewport. Its center is 640, 360 plus Offset, which matches the table anchor
            // when the viewport is 1280 by 720.
            Rectangle rect = new Rectangle(140 + (int)_offset.X, 110 + (int)_offset.Y, 1000, 500);
            // The alpha is halved with integer division: 255 gives 127, so the background is never
            // more than half opaque.
            _spriteBatch.Draw(_texture, rect, new Color(255, 255, 255, (byte)(_alpha / 2)));
        }

        void DrawString(string s, Vector2 pos, Color color)
        {
            // The black copy, one pixel down and to the right, is queued first so the colored text
            // lands on top when the batch draws in call order.
            _spriteBatch.DrawString(_font, s, pos + new Vector2(1, 1), _backColor);
            _spriteBatch.DrawString(_font, s, pos, color);
        }

        /// <summary>
        /// Builds minutes.seconds:milliseconds, with seconds padded to two digits, milliseconds
        /// padded to three and minutes unpadded. For example, 1 min 5 s 7 ms gives 1.05:007, and
        /// 42.35 s gives 0.42:350. Only the Minutes component is read, so whole hours do not
        /// appear.
        /// </summary>
        string FormatTime(TimeSpan time)
        {
            // mm.ss:mmm

            string s = "";

            if (time.Minutes == 0)
                s += "0";
            else
                s += time.Minutes;

            s += ".";

            if (time.Seconds == 0)
                s += "00";
            else if (time.Seconds < 10)
                s += "0" + time.Seconds;
            else
                s += time.Seconds;

            s += ":";

            if (time.Milliseconds == 0)
                s += "000";
            else if (time.Milliseconds < 10)
                s += "00" + time.Milliseconds;
            else if (time.Milliseconds < 100)
                s += "0" + time.Milliseconds;
            else
                s += time.Milliseconds;

            return s;
        }


        /// <summary>
        /// Orders by more laps completed first, then by lower total time, then by lower
        /// CurrentCheckpoint. Equal vehicles return 0.
        /// </summary>
        public static int TimeSorter(Vehicle a, Vehicle b)
        {
            // first compare lap count
            if (a.LapTimes.Count < b.LapTimes.Count)
                return 1;
            // A vehicle with more recorded laps always ranks first: 3 laps beats 2 laps even with
            // a larger total time.
            if (a.LapTimes.Count > b.LapTimes.Count)
                return -1;

            // then compare total times
            if (a.TotalTime < b.TotalTime)
                return -1;
            // Reached only when lap counts are equal; for example, 1:25 ranks before 1:30.
            if (a.TotalTime > b.TotalTime)
                return +1;

            // sort by checkpoint pass
            if (a.CurrentCheckpoint < b.CurrentCheckpoint)
                return -1;
            // Reached only when both lap count and total time match.
            if (a.CurrentCheckpoint > b.CurrentCheckpoint)
                return +1;


            // List.Sort is not stable, so vehicles that compare equal may come out in any order.
            return 0;
        }
    }
}
