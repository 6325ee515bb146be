/*
 * Loads the chapter catalogue from JSON, gives each chapter of every group a key, and builds two
 * harder copies of the main story: Intense in history_1 and Impossible in history_2. Each history
 * chapter is cloned and its enemies get higher levels, tiers, evolve and balance. Lookups go
 * through getMissionInfo, which turns a dash-separated mission key into a chapter array, a chapter
 * index and a mission index, and sets that key on the mission it returns. Load must succeed before
 * the getters are called, because they read _data directly. A failed load leaves _data null, and
 * md5 changes only on success.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core.Class.SaveGame;

namespace Core.Class.Chapters
{
    public class ChapterList
    {
        /// <summary>
        /// Name and note from the JSON's VERSION block; they are read only for the load log.
        /// </summary>
        [Serializable]
        public class ChaptersVersion
        {
            public string name;
            public string note;
        }    

        /// <summary>
        /// Shape of the JSON root. Whatever the JSON puts in history_1 and history_2 is replaced by
        /// Load, which rebuilds both from history.
        /// </summary>
        [Serializable]
        public class Data
        {
            public ChaptersVersion VERSION;
            public ChapterDefinition[] history;

            public ChapterDefinition[] history_1;
            public ChapterDefinition[] history_2;

            public ChapterDefinition[] cosmus;

            //Cthulhu's Lair
            public ChapterDefinition[] cthulhu;

            //Rocks
            public ChapterDefinition[] rocks;

            //Fyring Island
            public ChapterDefinition[] flyingIsland;
        }

        /// <summary>
        /// Null until a load succeeds, and set back to null when a load throws.
        /// </summary>
        private Data _data;
        /// <summary>
        /// Holds "0" until a load succeeds. After that it holds the hash that Util.CalculateHASH
        /// makes from the md5 passed in and the JSON text.
        /// </summary>
        public string md5;

        public ChapterList()
        {
            this.md5 = "0";
        }

        /// <summary>
        /// A missing bundled file returns false and leaves _data and md5 alone. Otherwise the text
        /// goes to Load with no md5.
        /// </summary>
        public bool LoadFromFile(string filename)
        {
            string text = Util.LoadBundledText(filename);
            
            if (text == null)
                return false;
            return Load(text, null);
        }

        /// <summary>
        /// Deserializes the JSON, keys every group, then builds history_1 and history_2 by chapter
        /// index i, mission j and enemy k. Everything runs inside one try: any exception, including
        /// one from a missing history array, is logged, sets _data to null and returns false. If
        /// deserialization yields null, every step is skipped and the load still counts as a
        /// success.
        /// </summary>
        public bool Load(string json, string _md5)
        {
            //INIT DATA & DABUG
            try
            {
                
                this._data = Util.JSON_Deserialize<Data>(json);
                if (_data != null)
                {
                    if (_data.VERSION != null)
                    {
                        Debug.Log("<b><color=green>Chapters - Loaded</color></b>\nNote: " + _data.VERSION.note + " - " + _data.VERSION.name);
                    }

                    if (_data.history != null)
                    {
                        for (int i = 0; i < _data.history.Length; i++)
                        {
                            // A key is the group name plus the array index, so the third history
                            // chapter becomes "history-2". The difficulty copies are cloned after
                            // this step.
                            _data.history[i].key = "history-" + i;
                        }
                    }
                    if (_data.cosmus != null)
                    {
                        for (int i = 0; i < _data.cosmus.Length; i++)
                        {
                            _data.cosmus[i].key = "cosmus-" + i;
                        }
                    }
                    if (_data.cthulhu != null)
                    {
                        for (int i = 0; i < _data.cthulhu.Length; i++)
                        {
                            _data.cthulhu[i].key = "cthulhu-" + i;
                        }
                    }
                    if (_data.flyingIsland != null)
                    {
                        for (int i = 0; i < _data.flyingIsland.Length; i++)
                        {
                            _data.flyingIsland[i].key = "flyingIsland-" + i;
                        }
                    }
                    if (_data.rocks != null)
                    {
                        for (int i = 0; i < _data.rocks.Length; i++)
                        {
                            _data.rocks[i].key = "rocks-" + i;
                        }
                    }

                    //CHAPTER +
                    int DIFF = 15;
                    //CONFIG CHAPTER CALCULATOR FORMULA
                    GameConfig.Data cfgdata = Core.App.getGameConfigData();
                    float minionsBase = cfgdata.gameData.hellBalanceMinions > 0f ? cfgdata.gameData.hellBalanceMinions : 1f;
                    float bossBase = cfgdata.gameData.hellBalanceBoss > 0f ? cfgdata.gameData.hellBalanceBoss : 1f;
                    // A null hellBalance skips the Impossible balance step further down.
                    GameConfig.HellBalance hellBalance = cfgdata.hellBalance;

                    // Both arrays match history in length and order, so chapter i is the same
                    // chapter in all three arrays.
                    _data.history_1 = new ChapterDefinition[_data.history.Length];
                    _data.history_2 = new ChapterDefinition[_data.history.Length];

                    for (int i = 0; i < _data.history.Length; i++)
                    {
                        _data.history_1[i] = _data.history[i].Clone();
                        _data.history_2[i] = _data.history[i].Clone();
                        // The loops walk the base chapter's missions and enemies and index the
                        // clones with the same j and k. The clones must therefore keep the same
                        // mission and enemy counts.
                        for (int j = 0; j < _data.history[i].missions.Length; j++)
                        {
                                //history_1
                            for (int k = 0; k < _data.history[i].missions[j].enemies.Length; k++)
                            {
                                MissionEnemy enemies_1 = _data.history_1[i].missions[j].enemies[k];
                                // Intense levels shift by 15 minus the chapter index. Chapter 0
                                // gains 15, chapter 3 gains 12, and chapter 20 loses 5.
                                enemies_1.level += (DIFF - i);
                                if (App.getHeroList()!= null && App.getHeroList()[enemies_1.key] != null)
                                {
                                    // A tier of 0 first takes the hero's own tier from the hero
                                    // list, then one is added. A tier-0 enemy whose hero has tier
                                    // 2 becomes tier 3, and an explicit tier 4 becomes 5.
                                    enemies_1.tier = (enemies_1.tier == 0 ? App.getHeroList()[enemies_1.key].tier : enemies_1.tier) + 1;
                                }
                                else
                                {
                                    Debug.LogWarning("ChapterList Warning!\nNot found Hero:" + enemies_1.key);
                                }                                    
                                _data.history_1[i].missions[j].enemies[k] = enemies_1;

                                //history_2
                                MissionEnemy enemies_2 = _data.history_2[i].missions[j].enemies[k];
                                // Impossible tier sets every enemy to level 40 and adds two tiers; as in
                                // Intense, an enemy missing from the hero list keeps its tier.
                                enemies_2.level = 40;
                                if (App.getHeroList()[enemies_2.key] != null)
                                {
                                    enemies_2.tier = (enemies_2.tier == 0 ? App.getHeroList()[enemies_2.key].tier : enemies_2.tier) + 2;
                                }

                                
                                // The first enemy of each mission is forced to tier 6, overriding
                                // the tier set above. GenerateEnemies uses enemies[0] as the boss
                                // of the last offline wave.
                                if (k == 0)
                                {
                                    enemies_2.tier = 6;
                                }

                                //AÑADE RARS
                                if (i > 2)
                                {
                                    // From chapter index 3 onward, non-boss enemies whose hero
                                    // definition is not basic get evolve 1.
                                    Core.Class.Heroes.HeroDefinition hero = App.getHeroList()[enemies_2.key];

                                    if (hero != null && !hero.isBasic() && !enemies_2.boss)
                                    {
                                        enemies_2.evolve = 1;
                                    }
                                }
                            

                                //AÑADE HELLBALANCE
                                if (hellBalance != null && k == 0)
                                {
                                    // Both factors grow linearly with the chapter index. For
                                    // example, baseMinions 1 with minionsScale 0.1 gives 1.4 at
                                    // chapter 4.
                                    float minionsFactor = hellBalance.baseMinions + (i * hellBalance.minionsScale);                                        
                                    float bossFactor = hellBalance.baseBoss + (i * hellBalance.bossScale);

                                        // This runs once per mission (at its first enemy): an
                                        // existing balance is multiplied by the factor, a missing
                                        // one is created with it.
                                        if (_data.history_2[i].missions[j].balance != null)
                                        {
                                            _data.history_2[i].missions[j].balance.minions*= minionsFactor;
                                            _data.history_2[i].missions[j].balance.boss *= bossFactor;
                                        }
                                        else
                                        {
                                            _data.history_2[i].missions[j].balance = new ChapterBalance(minionsFactor,bossFactor);
                                        }                                        
                                }

                                _data.history_2[i].missions[j].enemies[k] = enemies_2;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error with the Level configurations:\n"+ex.ToString());

                this._data = null;
                return false;
            }

            // Reached only on success. LoadFromFile passes null for _md5.
            md5 = Util.CalculateHASH(_md5, json);
            return true;
        }

        /// <summary>
        /// Returns a new list over the stored chapter objects. Adding or removing items leaves
        /// _data as it is, but changes made to a chapter are shared. flyingIsland is not handled
        /// here (getFlyingChapters covers it), and any other name logs a warning and returns null.
        /// </summary>
        public List<ChapterDefinition> getSpecialChapters(string name)
        {
            switch (name)
            {
                case "cosmus":        return new List<ChapterDefinition>(_data.cosmus);
                case "cthulhu":       return new List<ChapterDefinition>(_data.cthulhu);
                case "rocks" :        return new List<ChapterDefinition>(_data.rocks);                
            }
            Debug.LogWarning("ChapterList. Not found Special Chapter\nKey:" + name);                        
            return null;
        }

        public List<ChapterDefinition> getFlyingChapters()
        {
            return new List<ChapterDefinition>(_data.flyingIsland);
        }

        /// <summary>
        /// Returns the stored arrays themselves, not copies. Any difficulty other than 1 or 2 gives
        /// the Normal chapters.
        /// </summary>
        public ChapterDefinition[] getHistoryDefinition(int difficulty = 0)
        {
            switch(difficulty)
            {
                case 0: return _data.history;       //Normal
                case 1: return _data.history_1;     //Intense                
                case 2: return _data.history_2;     //Impossible
                default: return _data.history;
            }
        }

        /// <summary>
        /// True when getMissionInfo finds a mission. As a side effect, that mission's key is set to
        /// missionKey.
        /// </summary>
        public bool checkExistMission(string missionKey)
        {
            string chapterTitle;
            string mapKey;
            
            if (getMissionInfo(missionKey, out chapterTitle, out mapKey) == null)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Builds the key of the next mission in the same chapter, so "history_1-2-4" checks
        /// "history_1-2-5". It never moves into the next chapter. It returns false for keys without
        /// exactly three parts and for event keys, and non-numeric parts throw from
        /// Convert.ToInt32.
        /// </summary>
        public bool checkExistNextMission(string missionKey)
        {
            if (missionKey == null)
            {
                return false;
            }

            string[] parts = missionKey.Split('-');
            if (parts.Length == 3)
            {
                if (parts[0] == "event")
                    return false;

                string id = parts[0];
                int ch = System.Convert.ToInt32(parts[1]);
                int m  = System.Convert.ToInt32(parts[2]) + 1;

                string nextMissionCode = id + "-" + ch + "-" + (m);
                if (checkExistMission(nextMissionCode))
                    return true;                
            }

            return false;
        }

        /// <summary>
        /// Keys look like "history_2-3-4". A missing or unparsable chapter or mission number counts
        /// as 0. An unknown group returns null.
        /// </summary>
        public ChapterMission getMissionInfo(string missionKey, out string chapterTitle, out string mapKey)
        {
            int chapterId = 0;
            int missionId = 0;
            string[] parts = missionKey.Split('-');
            string id = parts[0];

            // With fewer than three parts both indexes stay 0, so a bare "cosmus" looks up chapter
            // 0, mission 0.
            if (parts.Length > 2)
            {
                Int32.TryParse(parts[1], out chapterId);       // ch
                Int32.TryParse(parts[2], out missionId);    
            }
            // Default title. The history_1 and history_2 cases replace it with the Normal
            // chapter's title, so all difficulties share chapter names.
            chapterTitle = App.T(id + "-" + chapterId);
            mapKey = string.Empty;

            ChapterDefinition[] chapters;
            ChapterDefinition chapter;            
            ChapterMission mission = null;
            switch (id)
            {
                case "history":
                    chapters = _data.history;
                    // TryGetValue gives null for an out-of-range index, which leaves mission null.
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    // The history map key is per chapter, such as "history-3". The difficulty
                    // groups below use the same Normal map.
                    mapKey = id + "-" + chapterId;
                    break;

                case "history_1":
                    chapters = _data.history_1;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    mapKey = "history" + "-" + chapterId;
                    chapterTitle = App.T("history" + "-" + chapterId);
                    break;

                case "history_2":
                    chapters = _data.history_2;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    mapKey = "history" + "-" + chapterId;
                    chapterTitle = App.T("history" + "-" + chapterId);
                    break;

                case "cosmus":
                    chapters = _data.cosmus;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    mapKey = id;
                    break;

                case "cthulhu":
                    chapters = _data.cthulhu;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    // cthulhu missions are shown on the cosmus map.
                    mapKey = "cosmus";
                    break;

                case "rocks":
                    chapters = _data.rocks;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    // rocks missions, like cthulhu's, are special missions on the cosmus map.
                    mapKey = "cosmus";
                    break;

                case "flyingIsland":
                    chapters = _data.flyingIsland;
                    chapter = Util.TryGetValue(chapters, chapterId);
                    if (chapter != null && chapter.missions != null)
                    {
                        mission = Util.TryGetValue(chapter.missions, missionId);
                    }
                    mapKey = "flyingIsland";
                    break;

            }
            
            // The key is written onto the stored mission object. It stays there for GetKey,
            // GetEnergy and GetName until a later lookup of the same mission writes another key.
            if (mission != null)
            {
                mission.SetKey(missionKey);
            }

            return mission;
        }

        /// <summary>
        /// All three history groups read runeReward from the Normal chapter, so Intense and
        /// Impossible give the same rune reward as Normal. Keys the parser does not mark as history
        /// mode, and chapters without a reward, return null.
        /// </summary>
        public RewardItem getChapterRuneReward(string missionKey)
        {
            Util.MissionKeyParser parser = new Util.MissionKeyParser(missionKey);
            if (parser == null)
            {
                return null;
            }

            if (!parser.isHistoryMode)
            {
                return null;
            }

            switch (parser.chapterGroup)
            {
                case "history":
                case "history_1":
                case "history_2":
                    ChapterDefinition[] chapters = _data.history;
                    ChapterDefinition chapter = Util.TryGetValue(chapters, parser.chapterID);
                    if (chapter != null && chapter.runeReward != null)
                    {
                        return chapter.runeReward;
                    }
                    break;

                default:
                    break;
                
            }

            return null;
        }
    }
}
