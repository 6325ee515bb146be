/*
 * Serializable data classes that make up a player's saved state, nested from SavedPlayer down to
 * missions, inventory and quests. TutorialStatus judges tutorial progress by the numeric order of
 * its enum. MemNewHeroesUIDS keeps a list of uid strings in PlayerPrefs as JSON. It loads the list
 * lazily on first use, edits it in memory, and writes it back only on Save or Clear.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Class.SaveGame;
using UnityEngine;

namespace Core.Class.SaveGame
{
[Serializable]
public class SavedPlayer
{
    public int difficulty;
    public int slots;
    public string avatar;
    public PlayerLevelInfo levelInfo;

    public TutorialStatus tutorialStatus;
    public SavedInventory inventory;
    public Dictionary<string, SavedHeroInfo> heroes;
    public Dictionary<string, Assets.Core.Class.SaveGame.SavedRuneInfo> runes;
    public Dictionary<string, Friend> friends;

    public Dictionary<string, List<SavedChapterInfo> > campaign;
    public List<string> collection;
    public List<string> defenders;

    public SavedDailyRewards dailyRewards;
    public SavedQuestsInfo quests;

    public Dictionary<string, int> timers;
    public Dictionary<string, List<int> > eventsProgress;
    public float PBL;
    public List<int> trainLocked;
    public Dictionary<string, XPBoostInfo> xpBoost;
    public List<SpecialTokens> specialTokens;

    public int marketExtraSlots;
    public SaveGame.ClanJoinRequest clanJoinRequest;

    public Dictionary<string,int> purchaseList;
}


[Serializable]
public class SpecialTokens
{
    /// <summary>
    /// These fields are readonly and nothing shown assigns them, so they keep their defaults unless
    /// a serializer writes readonly fields.
    /// </summary>
    public readonly string uid;
    public readonly List<RewardItem> heroes;
    public readonly int startTS;
    public readonly int endTS;
}

[Serializable]
public class XPBoostInfo
{
    public readonly int xpAmount;
    public readonly List<int> tsInterval;
}

[Serializable]
public class ClockOfferInfo
{
    public string eventName;
    public long endTS;
}


[Serializable]
public class Friend
{
    public string name;
    public int level;
    public int unlockLvl;
    public int nextUseTS;
    public SavedHeroInfo hero;
}

[Serializable]
public class TutorialStatus
{
    public TutorialManager.MainSteps main;
    public List<TutorialManager.MainSteps> events;

    public bool IsGuidedTutorialCompleted()
    {
        // The check compares underlying int values, so every step declared at or after
        // ThirdMissionConfirm counts as complete; it relies on the enum's declaration order.
        return (int)main >= (int)TutorialManager.MainSteps.ThirdMissionConfirm;
    }

    public void GuidedTutorialCompleted()
    {
        // This sets main to exactly the threshold, so the check above then returns true; a main
        // that was already later is moved back to it.
        main = TutorialManager.MainSteps.ThirdMissionConfirm;
    }
}

[Serializable]
public class PlayerLevelInfo
{
    public int level;
    public int xp;
}

[Serializable]
public class SavedMissionInfo
{
    public int stars;
}

[Serializable]
public class SavedChapterInfo
{
    public int stars;
    public List<SavedMissionInfo> missions;
    public int startTS;
    public int endTS;
}

[Serializable]
public class SavedQuestsInfo
{
    public int dailyTS;
    public Dictionary<string, int> daily;
    public Dictionary<string, int> others;
}

[Serializable]
public class SavedDailyRewards
{
    public int beginnerRewardID;
    public int lastLoginDay;
    public int loginCount;
    public int month;
    public int monthDays;
    public int[] status;
}

/// <summary>
/// A null list means it has not been loaded yet; every member except Clear calls Init first, so
/// callers never see null.
/// </summary>
public class MemNewHeroesUIDS
{
    List<string> newHeroesUIDS;

    public MemNewHeroesUIDS()
    {
    }

    private void Init()
    {
        if (newHeroesUIDS == null)
        {
            // Whatever JSON was last stored is read back here, whether by Save or as the "[]"
            // written by Clear.
            var json = PlayerPrefs.GetString(Constants.PLAYER_PREFS_SEEN_HEROES_UIDS);
            try
            {
                newHeroesUIDS = Util.JSON_Deserialize<List<string>>(json);
            }
            catch (Exception)
            {
                // Malformed JSON leaves the list null, and the check below then turns that into an
                // empty list instead of failing.
                newHeroesUIDS = null;
            }
            if (newHeroesUIDS == null)
            {
                newHeroesUIDS = new List<string>();
            }
        }
    }

    public List<string> uids()
    {
        Init();
        return newHeroesUIDS;
    }

    public void AddHero(string uid)
    {
        Init();
        // The Contains check keeps the list free of duplicates; adding the same uid twice leaves
        // one entry.
        if (!newHeroesUIDS.Contains(uid))
        {
            newHeroesUIDS.Add(uid);
        }
    }

    public void RemoveHero(string uid)
    {
        Init();
        if (newHeroesUIDS.Contains(uid))
        {
            newHeroesUIDS.Remove(uid);
        }
    }

    /// <summary>
    /// Init runs first so that a Save before any read serializes the stored or empty list rather
    /// than null.
    /// </summary>
    public void Save()
    {
        Init();
        var json = Util.JSON_Serialize(newHeroesUIDS);
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_SEEN_HEROES_UIDS, json);
        PlayerPrefs.Save();
    }

    public void Clear()
    {
        // No Init is needed here: both the memory copy and the stored value are replaced with an
        // empty list and flushed at once.
        newHeroesUIDS = new List<string>();
        PlayerPrefs.SetString(Constants.PLAYER_PREFS_SEEN_HEROES_UIDS, "[]");
        PlayerPrefs.Save();
    }
}
}
