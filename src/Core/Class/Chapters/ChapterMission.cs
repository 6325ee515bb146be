/*
 * Defines a mission as read from JSON, along with the balance and reward records it carries.
 * ChapterList copies missions through Clone to build the harder difficulties. ApplyPlayerScale can
 * raise enemy levels and balance once, based on the player's level. GenerateEnemies turns a
 * mission into a LevelSetup of battles for online, tower or offline levels. GetName, GetEnergy and
 * GetSavedMissionInfo parse the key in rKey, so SetKey or SetKeyHistory must run first;
 * ChapterList.getMissionInfo does this on every lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Core.Class.Level;
using Core.Class.SaveGame;

namespace Core.Class.Chapters
{
    /// <summary>
    /// GenerateEnemies passes this unchanged into LevelSetup.specialFeatures.
    /// </summary>
    [Serializable]
    public class MissionSpecialFeatures
    {
        public SpecialFeaturesType type;
        public List<string> list;        
    }


    //THE CLASS DEFINE THE STRUCTURE OF CHAPTERS AND MISSIONS
    [Serializable]
    public class ChapterMission
    {               
        public int requireLevel;
        public string scenario;
        public int maxHeroSlots;        
        public string scene;
        /// <summary>
        /// Base energy cost. GetEnergy adds the difficulty digit taken from the key.
        /// </summary>
        public int energy;
        /// <summary>
        /// GenerateEnemies reads the characters at indexes 3, 4 and 5 as digits, giving enemy
        /// points for waves one to three.
        /// </summary>
        public string battleGroup;
        public int recommendedLvl;

        //PVP
        public string rivalID;                
        public string arenaMatchID;

        //METHODS AND VARS                
        private string rKey;

        //BALANCE
        public ChapterBalance balance;

        //SCALING
        public int playerScaleBase;
        /// <summary>
        /// Multiplier for ApplyPlayerScale, which does nothing while this is 0.1 or less. After
        /// scaling it is set to 0, so scaling happens once. A playerScaleBase below 1 also zeroes
        /// it.
        /// </summary>
        public float playerScale;
        public bool isPlayerScaleApplied;

        public MissionReward[] rewards;
        /// <summary>
        /// Index 0 is the boss slot for offline generation, and the rest feed the random pool.
        /// </summary>
        public MissionEnemy[] enemies;

        public MissionSpecialFeatures specialFeatures;

        /// <summary>
        /// Starting values for a new mission: two hero slots, energy 4, scale 1, and everything
        /// else empty.
        /// </summary>
        public ChapterMission()
        {
            isPlayerScaleApplied = false;
            playerScale = 1.0f;
            scenario = null;
            maxHeroSlots = 2;
            scene = null;
            energy = 4;
            battleGroup = null;
            recommendedLvl = 0;
            rivalID = null;
            arenaMatchID = null;
            rKey = null;
            rewards = null;
            enemies = null;
            balance = null;
            specialFeatures = null;
            requireLevel = 0;
        }

        /// <summary>
        /// Copies the value fields and gives the copy its own rewards, enemies and balance through
        /// their Clone methods, so edits to the copy's enemies leave the source alone. rKey is not
        /// copied, so a clone needs SetKey. rewards and enemies must not be null.
        /// </summary>
        internal ChapterMission Clone()
        {
            ChapterMission copy = new ChapterMission();
            copy.requireLevel = this.requireLevel;
            copy.scenario = this.scenario;
            copy.maxHeroSlots = this.maxHeroSlots;
            copy.playerScale = this.playerScale;
            copy.playerScaleBase = this.playerScaleBase;
            copy.scene = this.scene;
            copy.energy = this.energy;
            copy.battleGroup = this.battleGroup;
            copy.recommendedLvl = this.recommendedLvl;
            copy.rivalID = this.rivalID;
            copy.arenaMatchID = this.arenaMatchID;

            copy.rewards = new MissionReward[this.rewards.Length];
            copy.isPlayerScaleApplied = this.isPlayerScaleApplied;
            for (int i=0; i< this.rewards.Length; i++)
            {
                copy.rewards[i] = this.rewards[i].Clone();
            }

            copy.enemies = new MissionEnemy[this.enemies.Length];
            for (int i = 0; i < this.enemies.Length; i++)
            {
                copy.enemies[i] = this.enemies[i].Clone();
            }

            if (this.balance != null)
            {
                copy.balance = this.balance.Clone();
            }

            return copy;
        }

        //return name from a mission key
        public string GetName()
        {            
            // "history_2-3-4" splits into "history" and "2-3-4". Dropping the digit gives
            // "history-3-4", so every difficulty uses the Normal mission's name. A key without '_'
            // is translated as it is.
            string[] parts = rKey.Split('_');
            string title = parts.Length <= 1 ? parts[0] : parts[0] + parts[1].Substring(1); //substring removes first character _n1-1-1_n 
            return App.T(title);
        }

        public int GetStars()
        {
            // Always -1 here.
            return -1;
        }

        //SCALE CHAPTER DIFFICULTY
        internal void ApplyPlayerScale()
        {
            // A base below 1 turns scaling off for good by zeroing playerScale.
            if (playerScaleBase < 1)
            {
                playerScale = 0.0f;
                return;
            }

            // Scales only while playerScale is above 0.1. The zeroing at the end makes any later
            // call a no-op.
            if (playerScale > 0.1f)
            {
                bool balanceScaled = false;
                foreach (MissionEnemy enemy in enemies)
                {
                    float levelOriginal = enemy.level;
                    float levelTest = enemy.level;

                    // PLAYERLEVEL is how many levels the player stands above playerScaleBase. It
                    // is read again for each enemy.
                    int PLAYERLEVEL = App.getSaveGame().getPlayerLevel() - playerScaleBase;

                    if (PLAYERLEVEL < 1)
                    {
                        // Returning here leaves playerScale and isPlayerScaleApplied unchanged. A
                        // later call can still scale once the player passes the base.
                        return;
                    }

                    // For example, with playerScale 1 and 50 levels above the base: FACTOR is
                    // 0.008, the level goes up by 0.4 and is then rounded up. minions gets
                    // multiplied by about 1.3756 once for the mission.
                    float FACTOR = playerScale * 0.00016f * PLAYERLEVEL;

                    //float level adicional                    
                    levelTest += PLAYERLEVEL * FACTOR;                    
                    // Rounding up means any positive gain adds at least one level. At one level
                    // above the base the gain is 0.00016, so a level-10 enemy becomes 11.
                    enemy.level = UnityEngine.Mathf.CeilToInt(levelTest);

                    if (balance == null)
                    {
                        // A missing balance is created at 1/1 and stored in the mission, so the
                        // multipliers below have something to act on.
                        balance = new ChapterBalance(1.0f, 1.0f);
                    }

                    // The balance multipliers are applied only once for the whole mission.
                    if (!balanceScaled)
                    {
                        balance.minions *= 1 + ((FACTOR * 0.08f) + (PLAYERLEVEL * 0.0075f));
                        // In the example above, boss gets 1 + 0.00116 + 0.375, about 1.3762. The
                        // 0.0075-per-level term dominates: 20 levels above the base add 15%.
                        balance.boss *= 1 + ((FACTOR * 0.145f) + (PLAYERLEVEL * 0.0075f));
                        balanceScaled = true;
                    }
                    
                    UnityEngine.Debug.LogFormat("LEVEL PLAYER SCALE ->> {0} / {1} (FACTOR:{2} TIER:{3}) = {4},{5}", levelOriginal, levelTest, FACTOR, enemy.tier,balance.minions,balance.boss);
                }

                this.isPlayerScaleApplied = true;
                playerScale = 0.0f;
            }
        }

        /// <summary>
        /// Adds the digit right after '_' in the key. "history_2-3-4" costs energy + 2 and
        /// "history-3-4" costs energy + 0. A null key, or a non-digit in that place, lands in the
        /// catch and keeps the starting extra of 10.
        /// </summary>
        public int GetEnergy()
        {
            int extra = 10;
            try
            {                
                string[] parts = this.rKey.Split('_');   //myMission n2_1 = min/hard mode
                extra = parts.Length <= 1 ? 0 : System.Convert.ToInt32(parts[1].Substring(0,1));//substring removes first character _n1-1-1_n 
            }
            catch (Exception)
            {                
                UnityEngine.Debug.Log("BAD KEY:" + rKey);
            }

            return this.energy + extra;

        }

        /// <summary>
        /// A missing balance gives a new 1/1 record that is not stored. An existing balance is
        /// raised in place so that neither multiplier is below 0.8; a boss of 0.5, for example,
        /// stays 0.8 from then on.
        /// </summary>
        public ChapterBalance GetBalance()
        {
            if (balance == null)
            {
                return new ChapterBalance();
            }

            if (balance.boss < 0.8f)
            {
                balance.boss = 0.8f;
            }
            if (balance.minions < 0.8f)
            {
                balance.minions = 0.8f;
            }
            return balance;
        }

        public void SetKey(string key)
        {
            rKey = key;
        }

        /// <summary>
        /// Builds the key format that getMissionInfo reads. Difficulty 0 gives "history-3-4" and
        /// difficulty 2 gives "history_2-3-4".
        /// </summary>
        public void SetKeyHistory(int difficultyID, int chapterIndex, int missionID)
        {
            string strDifficult = difficultyID != 0 ? "_"+difficultyID : string.Empty;
            rKey = "history"+ strDifficult + "-" + chapterIndex + "-" + missionID;            
        }
        public string GetKey()
        {
            return rKey;
        }

        /// <summary>
        /// Needs exactly three dash-separated parts with a numeric chapter and mission. The group
        /// part keeps any difficulty suffix, so saved progress is looked up per group. Any other
        /// key, including a null rKey, logs a warning and returns null.
        /// </summary>
        public SavedMissionInfo GetSavedMissionInfo()
        {            
            try
            {
                string[] pieces = rKey.Split('-');
                if (pieces.Length != 3)
                {
                    Debug.LogWarning("ChapterMission Warning! Invalid Chapter Format (should be chapter-X-X)\nKey=" + rKey);
                    return null;
                }
                string id = pieces[0];
                int ch = int.Parse(pieces[1]);
                int m = int.Parse(pieces[2]);

                return App.getSaveGame().getMission(id, ch, m);
            }

            catch (Exception)
            {
                Debug.LogWarning("ChapterMission Warning! Invalid Chapter Format-ParseInt (should be chapter-X-X)\nKey=" + rKey);
                return null;
                
            }
        }

        /// <summary>
        /// Returns the first reward whose key matches exactly, or null when none does.
        /// </summary>
        public MissionReward GetMissionReward(string key)
        {
            foreach (MissionReward item in rewards)
            {
                if (item.key == key)
                {
                   return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts non-null slots only, so a sparse array reports fewer than its length. A null
        /// array counts as 0.
        /// </summary>
        public int CountEnemies()
        {
            int found = 0;
            if (enemies == null)
            {
                return 0;
            }
            else
            {
                foreach (MissionEnemy enemy in enemies)
                {
                    if (enemy != null)
                    {
                        found++;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Stops at the first non-null enemy marked as boss.
        /// </summary>
        public bool hasBoss()
        {
            bool result = false;
            foreach (MissionEnemy enemy in enemies)
            {
                if (enemy == null)
                {
                    continue;
                }
                if (enemy.boss)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Online and tower levels return a single battle straight away. Offline levels build
        /// maxBattles waves of up to five enemies each, drawing on a boss slot, an optional fixed
        /// distribution and a weighted random pool. Tower keys without a floor number, or with no
        /// floor mission, return null.
        /// </summary>
        public LevelSetup GenerateEnemies(string levelKey,int heroCapacity)
        {
            LevelSetup result = new LevelSetup();
            int maxBattles = 1;

            //SETOUT HERO CAPACITY
            result.levelKey = levelKey;
            result.heroesCap = heroCapacity;

            //SETOUT ADVANCED BATTLE SETUP
            result.arenaMatchID = this.arenaMatchID;
            result.rivalID = this.rivalID;
            result.specialFeatures = this.specialFeatures;            
            
            //RIVAL TEAM!
            if (Util.isLevelOnline(levelKey))
            {
                BattleData battleData = new BattleData();                
                result.battles = new List<BattleData>();
                result.battles.Add(battleData);
                
                // Only enemies 0 to 3 are used. TryGetValue gives null past the end, and null
                // slots are skipped.
                for (int i=0; i<4; i++)
                {
                    MissionEnemy enemy = Util.TryGetValue(enemies, i);
                    if (enemy != null)
                    {
                        battleData.Add(enemy);
                    }
                }
                return result;
            }

            //TOWER MODE!
            if (Util.isLevelTower(levelKey))
            {                
                // The floor number is the second dash-separated piece of levelKey. A non-numeric
                // piece leaves it at 0.
                string[] pieces = levelKey.Split('-');
                string sLvl = Util.TryGetValue(pieces, 1);
                if (string.IsNullOrEmpty(sLvl))
                    return null;
                
                int lvl = 0;
                int.TryParse(sLvl, out lvl);
                // The floor's own enemies are used, not this mission's.
                ChapterMission mission = App.getTower().getFloorInfo(lvl);                
                if (mission == null)
                    return null;

                if (mission.enemies == null)
                    return null;

                BattleData battleData = new BattleData();
                result.battles = new List<BattleData>();
                result.battles.Add(battleData);

                for (int i = 0; i < 4; i++)
                {
                    MissionEnemy enemy = Util.TryGetValue(mission.enemies, i);                    
                    if (enemy != null)
                    {
                        battleData.Add(enemy);                        
                    }
                }
                return result;
            }

            
            // The wave count is the digit at index 1 of scene. A non-digit makes TryParse set it
            // to 0, which produces no waves.
            int.TryParse(scene.Substring(1, 1), out maxBattles);      //OFFLINE - specific waves per chapter
            
            //DISTRIBUTE BASE ON RESOURSES
            int enemyDistributionPoints = 0;
            int enemyDistributionIndex = 0;
            int distributionPoints1 = 0;
            int distributionPoints2 = 0;
            int distributionPoints3 = 0;

            // Points stay 0 when there are no enemies or no battleGroup, so the fixed distribution
            // adds nothing and every slot is random.
            if (enemies.Length > 0 && !string.IsNullOrEmpty(battleGroup))
            {
                int.TryParse(battleGroup.Substring(3, 1), out distributionPoints1);      //OFFLINE - specific waves per chapter
                int.TryParse(battleGroup.Substring(4, 1), out distributionPoints2);      //OFFLINE - specific waves per chapter
                int.TryParse(battleGroup.Substring(5, 1), out distributionPoints3);      //OFFLINE - specific waves per chapter
                int enemyDistributionTotalPoints = distributionPoints1 + distributionPoints2 + distributionPoints3;

                // The points are shared among the non-boss enemies. For example, with 2+3+4 points
                // and 4 enemies, 9/3 = 3 copies each. A single enemy gets no points.
                enemyDistributionPoints = enemies.Length > 1 ? (distributionPoints1 + distributionPoints2 + distributionPoints3) / (enemies.Length - 1) : 0;     //-1:NO MORE ENEMIES

                Debug.LogFormat("TOTAL ENEMIES POINTS:\n{0} , each {1}", enemyDistributionTotalPoints, enemyDistributionPoints);
            }

            if (Util.isLevelAtlantis(levelKey))
            {
                maxBattles = Constants.ATLANTIS_WAVES;
                // Atlantis replaces both values. With maxBattles 4 and 5 enemies, 20 / 5 - 1 gives
                // 3 copies each.
                enemyDistributionPoints = (((maxBattles*5)/enemies.Length)-1);
            }

            RandomSelect<MissionEnemy> randomSelector = new RandomSelect<MissionEnemy>();
            List<MissionEnemy> enemyDistribution = new List<MissionEnemy>();

            //SELECT ENEMY TEAM
            int generatorIdx = Util.isLevelAtlantis(levelKey) ? 0 : 1;
            // Outside Atlantis, index 0 is kept out of the pool because it is saved for the last
            // wave's boss slot.
            for (int i = generatorIdx; i < enemies.Length; i++)
            {
                MissionEnemy enemy = enemies[i];
                // Boss enemies never enter the random pool or the distribution list.
                if (!enemy.boss)
                {
                    //registra randomizer
                    randomSelector.Add(enemy.p, enemy);

                    //registra distribuición posible
                    for (int j = 0; j < enemyDistributionPoints; j++)
                    {
                        enemyDistribution.Add(enemy);
                    }
                }
            }

            //SHUFFLE ENEMYPOSBILITIES
            for (int ns = 0; ns < 5; ns++)
            {

                // The shuffles set the order in which the fixed slots below use up the list.
                Util.shuffle(ref enemyDistribution);                
            }

            float debug_AttackPowerCalc  = 0;
            GameConfig.GameData gamedata = App.getGameConfigData().gameData;            
            for (int i = 0; i < maxBattles; i++)
            {
                //rellenar cada wave
                BattleData wave = new BattleData();  
                // last marks the wave whose slot 0 gets enemies[0].
                bool last = (i == (maxBattles - 1));

                //SELECT EACH HERO WITH CALIBRATED RANDOM?                
                for (int j = 0; j < 5; j++)
                {                    
                    MissionEnemy subEnemy = null;

                    //CALIBRATE ENEMY HEROES
                    //DESPLEGAR ENEMIGO ONLY IN A PART BATTLE 
                    if (gamedata!= null && gamedata.enemyDistributionMode == 1)
                    {                        
                        // In mode 1 the first three waves take some slots from the shuffled list
                        // in order. With points 2, 3 and 4, wave one fills slots 0-1, wave two
                        // fills 0-2, and wave three fills 1-3 because its slot 0 is excluded.
                        // Later waves use only the random pool.
                        bool test = false;
                        if (i == 0 && distributionPoints1 > 0 && j < distributionPoints1)
                        {
                            test = true;
                        }
                        if (i == 1 && distributionPoints2 > 0 && j < distributionPoints2)
                        {
                            test = true;
                        }
                        if (i == 2 && distributionPoints3 > 0 && j < distributionPoints3 && j >0)
                        {
                            test = true;
                        }
                        if (test)
                        {
                            subEnemy = Util.TryGetValue(enemyDistribution, enemyDistributionIndex);
                            // The index is shared across waves. Once it runs past the list,
                            // TryGetValue returns null and the slot falls back to a random pick.
                            enemyDistributionIndex++;
                        }
                    }

                    //DEFAULT RANDOM
                    if (subEnemy == null)
                    {
                        subEnemy = randomSelector.DoSelect();                        
                    }
                    
                    if (j == 0)         //POS 0: BOSS SLOT
                    {
                        if ((last) && (!Util.isLevelAtlantis(levelKey)))      //BOSS WAVE
                        {
                            // The boss replaces whatever was picked for slot 0 of the last wave,
                            // except in Atlantis levels.
                            subEnemy = enemies[0];                            
                        }
                    }


                    // A null pick is left out, so a wave can hold fewer than five enemies.
                    if (subEnemy != null)
                    {                        
                        wave.Add(subEnemy);
                    }
                }

                result.AddBattle(wave);
                // The attack-power total is only used in the log below.
                debug_AttackPowerCalc += wave.debug_getAttackPower();

            }
            
            result.battleGroup = battleGroup;
            Debug.LogFormat("<b>Level Generator - Scene '{0}.unity'</b>\nBattle points:{1}, Enemies:{2} BattleGroup:{3} AttackPower:{4}\n", scene, maxBattles, enemies.Length, battleGroup, debug_AttackPowerCalc);

            return result;
        }
    }

    /// <summary>
    /// Multipliers for minion and boss strength, where 1 means unchanged. GetBalance keeps both at
    /// 0.8 or above.
    /// </summary>
    [Serializable]
    public class ChapterBalance
    {

        public float minions;
        public float boss;

        public ChapterBalance()
        {
            this.minions = 1.0f;
            this.boss = 1.0f;
        }

        public ChapterBalance(float minions, float boss)
        {
            this.minions = minions;
            this.boss = boss;
        }

        internal ChapterBalance Clone()
        {
            ChapterBalance copy = new ChapterBalance();
            copy.minions = this.minions;
            copy.boss = this.boss;

            return copy;
        }
    }


    /// <summary>
    /// The RewardItem constructor leaves p at 0 and qualityChance null. Clone copies every field.
    /// </summary>
    [Serializable]
    public class MissionReward
    {
        public string key;
        public string sub;
        public int p;
        public int quantity;
        public float[] qualityChance;

        //DESIGN: Specifc Hero rewards
        public int evolve;
        public int tier;

        public MissionReward() { }
        public MissionReward(RewardItem item)
        {
            key = item.key;
            sub = item.sub;            
            quantity = item.quantity;
            evolve = item.evolve;
            tier = item.tier;
        }

        internal MissionReward Clone()
        {
            MissionReward copy = new MissionReward();
            copy.key = this.key;
            copy.sub = this.sub;
            copy.p = this.p;
            copy.quantity = this.quantity;
            if (this.qualityChance != null)
            {
                // The chance values are copied into a new array, so each clone has its own.
                copy.qualityChance = (float[])this.qualityChance.Clone();
            }
            copy.evolve = this.evolve;
            copy.tier = this.tier;

            return copy;
        }

        /// <summary>
        /// Only a key equal to "hero" counts.
        /// </summary>
        public bool isHero()
        {
            return (key.CompareTo("hero") == 0);
        }
    }

}
