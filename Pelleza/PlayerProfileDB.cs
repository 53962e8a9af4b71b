/*
 * Holds one shared list of player profiles, read from and written to an XML file named players.xml
 * under an optional path prefix. Load must run before the current-profile methods, since they read
 * the list it fills. SetCurrentProfile clears the first profile found current before flagging the
 * new one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using System.Xml.Schema;

namespace Pelleza
{
    public class PlayerProfileDB
    {
        public List<PlayerProfile> Profiles; // when loaded
        private static PlayerProfileDB _instance; // internal singleton reference

        /// <summary>
        /// Prepended as is, so it must end with its own separator: "saves/" gives
        /// "saves/players.xml".
        /// </summary>
        public string BasePath = ""; // if basepath is set for loading and saving, 

        private PlayerProfileDB()
        {
            
        }

        public static PlayerProfileDB Instance
        {
            get
            {
                if (_instance == null) // lazy load
                {
                    _instance = new PlayerProfileDB();
                }
                return _instance;
            }
        }

        public PlayerProfile GetCurrentProfile()
        {
            for (int i = 0; i < Profiles.Count; i++)
            {
                // The first flagged profile wins; an empty list or no flag gives null.
                if (Profiles[i].IsCurrent) return Profiles[i];
            }
            return null;
        }

        public void SetCurrentProfile(PlayerProfile profile)
        {
            PlayerProfile old = GetCurrentProfile();
            if (old != null)
            {
                old.IsCurrent = false;
            }
            // Passing the already current profile leaves it current, since the flag is cleared and
            // then set again.
            profile.IsCurrent = true;

        }

        public void Load()
        {
            Profiles = (List<PlayerProfile>)FileManager.Instance.LoadObjectFromXMLFile(typeof(List<PlayerProfile>), BasePath + "players.xml");

            // A null result from the loader becomes an empty list, so later loops over Profiles
            // still work.
            if (Profiles == null)
            {
                Profiles = new List<PlayerProfile>();
            }
        }

        public void Save()
        {
            FileManager.Instance.SaveObjectToXMLFile(Profiles, typeof(List<PlayerProfile>), BasePath + "players.xml");

        }
    }
}
