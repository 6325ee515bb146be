/*
 * BattleData holds the MissionEnemy entries of one battle. Add lazily recreates the list if it is
 * null and rejects enemies whose Check fails. debug_getAttackPower sums each enemy's computed
 * attack through its hero definition from App.getHeroList. HeroData and EnemyData are small
 * serializable holders.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Core.Class.Heroes;

namespace Core.Class.Level
{
    [Serializable]
    public class BattleData
    {

        public List<MissionEnemy> enemies;
        
        //----

        public BattleData()
        {
            Reset();
        }

        public void Reset()
        {
            enemies = new List<MissionEnemy>();
        }

        public bool Add(MissionEnemy enemy)
        {

            if (enemies == null)
                Reset();

            // enemy must be non-null. An enemy whose Check fails is not added, and Add returns
            // false.
            if (!enemy.Check())
                return false;

            enemies.Add(enemy);

            return true;
        }

        public MissionEnemy getEnemy(int id)
        {
            if (enemies == null) return null;
            // id must lie in 0..Count-1, since the list indexer throws ArgumentOutOfRangeException
            // otherwise.
            return enemies[id];
        }

        public int enemyCount()
        {
            if (enemies == null) return 0;
            return enemies.Count;
        }

        public override string ToString()
        {
            return Util.JSON_Serialize(enemies, false);
        }

        public float debug_getAttackPower()
        {
            try
            {
                float attackPower = 0;
                for (var i = 0; i < enemies.Count; i++)
                {
                    var enemy = enemies[i];
                    if (enemy == null)
                        continue;
                    var enemyDef = App.getHeroList()[enemy.key];
                    var tier = enemyDef.tier;
                    // An enemy tier of 0 means the hero definition's own tier is used.
                    if (enemy.tier != 0)
                        tier = enemy.tier;
                    var stats = enemyDef.calculateStats(enemy.level, tier, enemy.skills, enemy.evolve);
                    attackPower += stats.attack;
                }
                return attackPower;

            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("LevelSetup Debug\n" + e.ToString());
                // Any exception during the sum is logged and -10000 is returned, a value a real
                // sum of attacks would not normally reach.
                return -10000;
            }
        }




    }

    [Serializable]
    public class HeroData
    {
        public string UID;
        public string key;

        public HeroData()
        {
        }

        public override string ToString()
        {
            return Util.JSON_Serialize(this, true);
        }
    }

    [Serializable]
    public class EnemyData
    {

        public int quantity;
        public MissionEnemy enemyInfo;

        public EnemyData(MissionEnemy enemy)
        {
            // Each new entry starts with a quantity of one.
            quantity = 1;
            enemyInfo = enemy;
        }
    }
}
