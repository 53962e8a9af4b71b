using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Pelleza
{
    /// <summary>
    /// Plays the named sound effects and the music, and keeps one engine and one boost sound per
    /// player. The volume levels run from 0 to 100 and are kept in an XML file in Content.
    /// </summary>
    public class SoundManager
    {
        public enum MusicType
        {
            MenuMusic,
            GameMusic
        }

        /// <summary>
        /// What SaveSettings writes.
        /// </summary>
        public class Settings
        {
            public int SoundVolumeLevel;
            public int MusicVolumeLevel;
        }

        const string SettingsFileName = "sound_settings.xml";
        const int DefaultSoundVolumeLevel = 80;
        const int DefaultMusicVolumeLevel = 60;

        static SoundManager _instance = null;

        ContentManager _content;
        Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();
        SoundEffectInstance[] _engineSounds = new SoundEffectInstance[0];
        SoundEffectInstance[] _boostSounds = new SoundEffectInstance[0];
        Song _song;

        int _soundVolumeLevel = DefaultSoundVolumeLevel;
        int _musicVolumeLevel = DefaultMusicVolumeLevel;

        public static SoundManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SoundManager();
                }
                return _instance;
            }
        }

        SoundManager()
        {
        }

        /// <summary>
        /// Sets the sound effect volume at once.
        /// </summary>
        public int SoundVolumeLevel
        {
            get { return _soundVolumeLevel; }
            set
            {
                _soundVolumeLevel = value;
                SoundEffect.MasterVolume = value / 100f;
            }
        }

        /// <summary>
        /// Sets the music volume at once.
        /// </summary>
        public int MusicVolumeLevel
        {
            get { return _musicVolumeLevel; }
            set
            {
                _musicVolumeLevel = value;
                MediaPlayer.Volume = value / 100f;
            }
        }

        public void LoadContent(ContentManager content)
        {
            _content = content;
        }

        SoundEffect GetSound(string name)
        {
            SoundEffect sound;
            if (!_sounds.TryGetValue(name, out sound))
            {
                sound = _content.Load<SoundEffect>("Sounds\\" + name);
                _sounds.Add(name, sound);
            }
            return sound;
        }

        /// <summary>
        /// A new music starts from its beginning; the music already playing goes on.
        /// </summary>
        public void PlayMusic(MusicType type)
        {
            Song song = _content.Load<Song>(type == MusicType.MenuMusic ? "Music\\menu" : "Music\\game");
            if (song == _song && MediaPlayer.State == MediaState.Playing)
            {
                return;
            }
            _song = song;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(song);
        }

        public void PlaySound(string name)
        {
            GetSound(name).Play();
        }

        /// <summary>
        /// The player's sounds play alike, whoever they are.
        /// </summary>
        public void PlaySound(int player, string name)
        {
            PlaySound(name);
        }

        /// <summary>
        /// Makes the looping engine and boost sounds for this many players.
        /// </summary>
        public void SetNumPlayers(int numPlayers)
        {
            StopSounds();
            _engineSounds = new SoundEffectInstance[numPlayers];
            _boostSounds = new SoundEffectInstance[numPlayers];
            for (int i = 0; i < numPlayers; i++)
            {
                _engineSounds[i] = GetSound("engine").CreateInstance();
                _engineSounds[i].IsLooped = true;
                _boostSounds[i] = GetSound("boost").CreateInstance();
                _boostSounds[i].IsLooped = true;
            }
        }

        /// <summary>
        /// The engine plays louder and higher with the speed.
        /// </summary>
        public void UpdatePlayerEngineSound(int player, Vector2 position, float throttle)
        {
            SoundEffectInstance engine = _engineSounds[player];
            engine.Volume = MathHelper.Clamp(0.4f + throttle * 0.3f, 0, 1);
            engine.Pitch = MathHelper.Clamp(throttle * 0.5f - 0.5f, -1, 1);
            if (engine.State != SoundState.Playing)
            {
                engine.Play();
            }
        }

        /// <summary>
        /// The boost plays while its strength is above zero, as loud as it is strong.
        /// </summary>
        public void UpdatePlayerBoostSound(int player, Vector2 position, float boost)
        {
            SoundEffectInstance sound = _boostSounds[player];
            if (boost <= 0)
            {
                sound.Stop();
                return;
            }
            sound.Volume = MathHelper.Clamp(boost, 0, 1);
            if (sound.State != SoundState.Playing)
            {
                sound.Play();
            }
        }

        public void StopPlayerEngineSound(int player)
        {
            _engineSounds[player].Stop();
        }

        public void PauseEngineSounds()
        {
            foreach (SoundEffectInstance sound in _engineSounds)
            {
                sound.Pause();
            }
            foreach (SoundEffectInstance sound in _boostSounds)
            {
                sound.Pause();
            }
        }

        /// <summary>
        /// Stops the engine and boost sounds; the music goes on.
        /// </summary>
        public void StopSounds()
        {
            foreach (SoundEffectInstance sound in _engineSounds)
            {
                sound.Stop();
            }
            foreach (SoundEffectInstance sound in _boostSounds)
            {
                sound.Stop();
            }
        }

        public void StopAll()
        {
            StopSounds();
            MediaPlayer.Stop();
        }

        public void SaveSettings()
        {
            Settings settings = new Settings();
            settings.SoundVolumeLevel = _soundVolumeLevel;
            settings.MusicVolumeLevel = _musicVolumeLevel;
            FileManager.Instance.SaveObjectToXMLFile(settings, typeof(Settings), SettingsFileName);
        }

        /// <summary>
        /// Without a settings file the default levels apply.
        /// </summary>
        public void LoadSettings()
        {
            Settings settings = (Settings)FileManager.Instance.LoadObjectFromXMLFile(typeof(Settings), SettingsFileName);
            if (settings == null)
            {
                settings = new Settings();
                settings.SoundVolumeLevel = DefaultSoundVolumeLevel;
                settings.MusicVolumeLevel = DefaultMusicVolumeLevel;
            }
            SoundVolumeLevel = settings.SoundVolumeLevel;
            MusicVolumeLevel = settings.MusicVolumeLevel;
        }
    }
}
