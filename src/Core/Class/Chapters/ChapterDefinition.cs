/*
 * Holds one chapter's key, timings, missions and rewards, and makes a separate copy of them
 * through Clone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using static Core.Class.Heroes.HeroDefinition;

namespace Core.Class.Chapters
{
    [System.Serializable]
    public class ChapterDefinition
    {
        public string key;
        public int duration, wait;
        public ChapterMission[] missions;
        public Dictionary<string, List<RewardItem>> chapterReward;
        public RewardItem runeReward;

        public ChapterDefinition()
        {
        }

        /// <summary>
        /// Each mission and each reward item is cloned into new lists, so edits to the copy leave
        /// this definition untouched. duration and wait are set to -1 instead of copied, and
        /// runeReward is not set. A null missions array throws, and a null or empty chapterReward
        /// gives an empty dictionary.
        /// </summary>
        internal ChapterDefinition Clone()
        {
            ChapterDefinition result = new ChapterDefinition();
            result.key = key;
            result.duration = -1;
            result.wait = -1;
            result.missions = new ChapterMission[missions.Length];
            result.chapterReward = new Dictionary<string, List<RewardItem>>();
            for (int i = 0; i < missions.Length; ++i)
            {
                result.missions[i] = missions[i].Clone();
            }
            if(chapterReward != null && chapterReward.Count > 0)
            {
                foreach(var item in chapterReward)
                {
                    List<RewardItem> rewardItems = new List<RewardItem>();
                    foreach(var rItem in item.Value)
                    {
                        rewardItems.Add(rItem.Clone());
                    }
                    result.chapterReward.Add(item.Key, rewardItems);
                }
            }
            return result;
        }
    }
}
