using System;
using System.Collections.Generic;
using Core;
using Core.Class.Chapters;

namespace Assets.Core.Class.Tower
{
    /// <summary>
    /// The player's tower run as the server reports it: the floors of the current run, the floor
    /// reached, the health and cooldowns carried between fights, and the rewards still to claim.
    /// </summary>
    [Serializable]
    public class Tower
    {
        public Data _data;

        public Tower(string json)
        {
            _data = new Data();
            if (json != null)
            {
                try
                {
                    _data = Util.JSON_Deserialize<Data>(json);
                }
                catch (Exception)
                {
                    _data = new Data();
                }
            }
        }

        [Serializable]
        public class Data
        {
            // -1 until the server has sent the tower, so the map asks for it before opening.
            public int floor = -1;
            public int completed;
            public List<ChapterMission> floors;
            // Enemies of the current floor by spawn index; heroes by hero UID.
            public List<TowerHeroInfo> enemies;
            public Dictionary<string, TowerHeroInfo> heroes;
            public Dictionary<string, RewardItem> rewards;

            // Set when new server data arrives, so the tower screen rebuilds its floors.
            [NonSerialized]
            public bool isDirty;

            public Data()
            {
                floors = new List<ChapterMission>();
                enemies = new List<TowerHeroInfo>();
                heroes = new Dictionary<string, TowerHeroInfo>();
                rewards = new Dictionary<string, RewardItem>();
            }

            /// <summary>
            /// Takes over the server's tower. A reply without tower data leaves it as it is.
            /// </summary>
            public void syncTower(Data tower)
            {
                if (tower == null)
                {
                    return;
                }

                floor = tower.floor;
                completed = tower.completed;
                if (tower.floors != null)
                {
                    floors = tower.floors;
                }
                enemies = tower.enemies ?? new List<TowerHeroInfo>();
                heroes = tower.heroes ?? new Dictionary<string, TowerHeroInfo>();
                rewards = tower.rewards ?? new Dictionary<string, RewardItem>();
                isDirty = true;
            }

            /// <summary>
            /// The mission of a floor, counted from zero; null outside the run.
            /// </summary>
            public ChapterMission getFloorInfo(int floorID)
            {
                return floors.TryGetValue(floorID);
            }

            /// <summary>
            /// The run is complete once the floor reached is past the last floor.
            /// </summary>
            public bool isTowerComplete()
            {
                return floors != null && floors.Count > 0 && floor >= floors.Count;
            }
        }

        /// <summary>
        /// Health in percent of the maximum and the cooldown of skills 1 and up (-1: default).
        /// </summary>
        [Serializable]
        public class TowerHeroInfo
        {
            public float hp;
            public int[] coolDowns;

            public TowerHeroInfo Clone()
            {
                TowerHeroInfo info = new TowerHeroInfo();
                info.hp = hp;
                if (coolDowns != null)
                {
                    info.coolDowns = (int[])coolDowns.Clone();
                }
                return info;
            }
        }
    }
}
