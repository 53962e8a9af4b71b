/*
 * Shared static settings read by other classes: content paths for fonts, car images and tracks,
 * the per-player ribbon colours, screen timings, aspect factors and the ghost-data sample rate.
 * Fields are public and not readonly, so any code can change them at run time.
 */
using System;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class Constants
    {
        #region Font
        public static string FontBasePath = "Fonts\\";
        /// <summary>
        /// Static field initializers run in textual order, so FontBasePath must stay declared above
        /// every path built from it; moved below, the concatenation would see null and yield just
        /// "CounterFont".
        /// </summary>
        public static string CounterFontPath = FontBasePath + "CounterFont";
        #endregion

        #region Textures
        public static string CarTextureBasePath = "CarImages\\";
        /// <summary>
        /// Holds four names, and PlayerRibbonColors below also holds four entries.
        /// </summary>
        public static string[] ChassisTextureNames = { "chassis_red", "chassis_green", "chassis_blue", "chassis_yellow" };
        public static string WheelTextureName = "Wheel";
        /// <summary>
        /// Each colour has a fourth component of 0.7.
        /// </summary>
        public static Vector4[] PlayerRibbonColors = {
            new Vector4(0.7f,0,0,0.7f),
            new Vector4(0,1,0,0.7f),
            new Vector4(0,0,1,0.7f),
            new Vector4(1,1,0,0.7f)
        };
        #endregion

        #region Screen Details
        /// <summary>
        /// All four overlay and results font paths are built on FontBasePath, so they depend on the
        /// same declaration order as CounterFontPath.
        /// </summary>
        public static string OverlayInfoFont = FontBasePath + "InfoFont";
        public static string OverlayInfoFontSmall = FontBasePath + "InfoFontSmall";
        public static string ResultsTableFont = FontBasePath + "ResultFont";
        public static string ResultsTableFontBold = FontBasePath + "ResultFontBold";
        public static TimeSpan SplashTime = TimeSpan.FromSeconds(2.0f);
        #endregion

        #region Tracks
        public static string TrackBasePath = "Content\\Tracks\\";
        public static string TrackExtension = ".xml";
        #endregion

        #region Multiplayer standings
        public static TimeSpan PlayerSetupDelay = TimeSpan.FromSeconds(2.0f);
        public static TimeSpan CountdownTime = TimeSpan.FromSeconds(3.0f);
        #endregion

        /// <summary>
        /// Both start at 1; MultiplayerResultsScreen multiplies its text scale by YAspect, so
        /// changing it resizes that table.
        /// </summary>
        public static float XAspect = 1;
        public static float YAspect = 1;

        public static float GhostDataSampleRate = 0.02f;

    }
}
