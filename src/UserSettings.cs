using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Core;

/// <summary>
/// Options the player chooses (sound, music, notifications, battle speed and auto-play) and the
/// last team used in each mission. Kept as JSON in Application.persistentDataPath.
/// </summary>
[Serializable]
public class UserSettings
{
    const string FILENAME = "settings.json";

    public bool SFXEnabled = true;
    public bool MusicEnabled = true;
    public bool NotificationsEnabled = true;
    public float SFXVolume = 1f;
    public float MusicVolume = 1f;
    public bool AutoPlay = false;
    public int Speed = 1;

    /// <summary>
    /// Hero UIDs by slot (null for an empty slot), by mission key.
    /// </summary>
    public Dictionary<string, List<string>> rosters = new Dictionary<string, List<string>>();

    static string FilePath()
    {
        return Path.Combine(Application.persistentDataPath, FILENAME);
    }

    /// <summary>
    /// Reads the saved settings; a missing or unreadable file keeps the current values.
    /// </summary>
    public void Load()
    {
        string path = FilePath();
        if (!File.Exists(path))
        {
            return;
        }
        try
        {
            UserSettings saved = Util.JSON_Deserialize<UserSettings>(File.ReadAllText(path));
            if (saved == null)
            {
                return;
            }
            SFXEnabled = saved.SFXEnabled;
            MusicEnabled = saved.MusicEnabled;
            NotificationsEnabled = saved.NotificationsEnabled;
            SFXVolume = saved.SFXVolume;
            MusicVolume = saved.MusicVolume;
            AutoPlay = saved.AutoPlay;
            Speed = saved.Speed;
            rosters = saved.rosters ?? new Dictionary<string, List<string>>();
        }
        catch (Exception e)
        {
            Debug.LogWarning("UserSettings - Unable to read " + path + "\n" + e.Message);
        }
    }

    public void Save()
    {
        string path = FilePath();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Util.JSON_Serialize(this));
        }
        catch (Exception e)
        {
            Debug.LogWarning("UserSettings - Unable to write " + path + "\n" + e.Message);
        }
    }

    /// <summary>
    /// Sets the battle speed as the game's time scale.
    /// </summary>
    public void ApplySpeed()
    {
        App.SetTimeScale(Speed);
    }

    /// <summary>
    /// The saved team of the mission, one entry per slot, or null when none is saved.
    /// </summary>
    public List<string> GetRoster(string missionKey, int slots)
    {
        List<string> saved;
        if (missionKey == null || rosters == null || !rosters.TryGetValue(missionKey, out saved) || saved == null)
        {
            return null;
        }
        List<string> result = new List<string>();
        for (int i = 0; i < slots; i++)
        {
            result.Add(i < saved.Count ? saved[i] : null);
        }
        return result;
    }

    public void SetRoster(string missionKey, int slots, List<string> heroUIDs)
    {
        if (missionKey == null) { return; }
        if (rosters == null) { rosters = new Dictionary<string, List<string>>(); }
        List<string> roster = new List<string>();
        for (int i = 0; i < slots; i++)
        {
            roster.Add(heroUIDs != null && i < heroUIDs.Count ? heroUIDs[i] : null);
        }
        rosters[missionKey] = roster;
        Save();
    }

    /// <summary>
    /// Number of saved teams, of missions whose key starts with the given one, that hold at least
    /// one hero.
    /// </summary>
    public int CountRosterValid(string missionKey)
    {
        int count = 0;
        if (rosters == null) { return 0; }
        foreach (KeyValuePair<string, List<string>> pair in rosters)
        {
            if (!pair.Key.StartsWith(missionKey) || pair.Value == null) { continue; }
            foreach (string uid in pair.Value)
            {
                if (!string.IsNullOrEmpty(uid))
                {
                    count++;
                    break;
                }
            }
        }
        return count;
    }
}
