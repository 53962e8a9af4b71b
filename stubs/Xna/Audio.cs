// Stand-in for Microsoft XNA Framework 3.1: silent audio and music (Microsoft.Xna.Framework.Audio and .Media).
namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect
    {
        static SoundEffect() { MasterVolume = 1; }

        internal SoundEffect() { }

        public static float MasterVolume { get; set; }

        public bool Play() { return true; }
        public bool Play(float volume, float pitch, float pan) { return true; }
        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(); }
    }

    /// <summary>Silent; State follows Play, Pause and Stop.</summary>
    public class SoundEffectInstance
    {
        internal SoundEffectInstance() { Volume = 1; State = SoundState.Stopped; }

        public float Volume { get; set; }
        public float Pitch { get; set; }
        public bool IsLooped { get; set; }
        public SoundState State { get; private set; }

        public void Play() { State = SoundState.Playing; }
        public void Pause() { if (State == SoundState.Playing) State = SoundState.Paused; }
        public void Stop() { State = SoundState.Stopped; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song
    {
        internal Song() { }
    }

    /// <summary>Silent; State follows Play and Stop.</summary>
    public static class MediaPlayer
    {
        private static float _volume = 1;

        public static MediaState State { get; private set; }
        public static bool IsRepeating { get; set; }

        public static float Volume
        {
            get { return _volume; }
            set { _volume = MathHelper.Clamp(value, 0, 1); }
        }

        public static void Play(Song song) { State = MediaState.Playing; }
        public static void Stop() { State = MediaState.Stopped; }
    }
}
