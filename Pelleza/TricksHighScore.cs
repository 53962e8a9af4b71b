/*
 * Holds the top trick scores for one track, stored in an XML file named after the track. Load
 * reads the file or, if that yields null, builds a table of MaxScores placeholder entries. Entries
 * exposes the live list, Sort orders it by score from highest to lowest, and Save clears the
 * player index on every entry before writing.
 */
using System;
using System.Collections.Generic;

namespace Pelleza
{
  public class TricksHighScore
  {
    public static int MaxScores = 10;

    [Serializable]
    public class Entry
    {
      public string Name;

      public int Score;

      /// <summary>
      /// -1 marks an entry not linked to a player in the current session.
      /// </summary>
      public int PlayerIndex;

      public Entry() { }

      public Entry(string name, int score, int playerIndex)
      {
        Name = name;
        Score = score;
        PlayerIndex = playerIndex;
      }

      public static int Compare(Entry a, Entry b)
      {
        // Swaps the usual operand order to sort highest first; scores 5 and 9 sort as 9, 5.
        return b.Score.CompareTo(a.Score);
      }
    }

    [Serializable]
    public class Data
    {
      public string TrackName;

      public List<Entry> Entries;
    }

    private Data _data;

    /// <summary>
    /// Private, so instances are made only through Load.
    /// </summary>
    private TricksHighScore(Data data)
    {
      _data = data;
    }

    public string TrackName
    {
      get { return _data.TrackName; }
    }

    public List<Entry> Entries
    {
      get { return _data.Entries; }
    }

    public void Sort()
    {
      _data.Entries.Sort(Entry.Compare);
    }

    public static TricksHighScore Load(string trackName)
    {
      Data data = null;
      data = (Data)FileManager.Instance.LoadObjectFromXMLFile(typeof(Data),
          trackName + "_score_trick.xml");
      if (data == null)
      {
        data = new Data();
        data.TrackName = trackName;
        data.Entries = new List<Entry>();

        // Placeholders score 0, so any positive score outranks them.
        for (int i = 0; i < MaxScores; i++)
          data.Entries.Add(new Entry("Unique", 0, -1));
      }

      return new TricksHighScore(data);
    }

    public void Save()
    {
      // Changes the entries in memory too, not just the saved copy.
      foreach (Entry entry in _data.Entries)
        entry.PlayerIndex = -1;

      FileManager.Instance.SaveObjectToXMLFile(_data,
          typeof(Data), TrackName + "_score_trick.xml");
    }
  }
}
