/*
 * Describes one enemy in a mission: hero key, level, tier, boss flag, evolve, selection weight,
 * and optional skills, artefacts and runes. The parameterised constructor and Clone both give the
 * new enemy its own collections. Check only logs an error when the key is missing from the hero
 * list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core.Class.SaveGame;
using Assets.Core.Class.SaveGame;

namespace Core.Class
{
    [Serializable]
    public class MissionEnemy
    {
        public string key;

        //Stats
        public int level;
        public int tier;
        public bool boss;

        //specific design
        public int evolve;

        //Misc
        public int p;

        //SKILLS
        public int[] skills;

        //Artefacts
        public Dictionary<string, int> artefacts;
        //RUNES
        public SavedRuneInfo[] runes;

        public MissionEnemy()
        {
            level = 1;
            tier = 0;
            boss = false;
            evolve = 0;
            // GenerateEnemies registers each enemy in its random pool with p as the weight. New
            // enemies start at 100.
            p = 100;
        }

        public MissionEnemy(string _key, int _level, int _tier = 0, int _evolve = 0, int[] _skills = null, Dictionary<string, int> _artefacts = null, SavedRuneInfo[] _runes = null)
        {
            // Keys are stored in lower case, and a null key throws here.
            key = _key.ToLower();
            level = _level;
            tier = _tier;
            evolve = _evolve;
            skills = null;
            // An empty skills array is stored as null, the same as a missing one. Otherwise the
            // values are copied.
            if (_skills != null && _skills.Length > 0)
            {
                skills = new int[_skills.Length];
                for (int i = 0; i < _skills.Length; i++)
                {
                    skills[i] = _skills[i];
                }
            }

            if (_artefacts != null)
            {
                artefacts = new Dictionary<string, int>(_artefacts);
            }
            
            if (_runes != null)
            {
                runes = new SavedRuneInfo[_runes.Length];
                for (int i = 0; i < _runes.Length; i++)
                {
                    if (_runes[i] != null)
                    {
                        runes[i] = _runes[i].Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the skills array, the artefact dictionary and the rune array, cloning each
        /// non-null rune. Key, level, tier, boss, evolve and p are copied as values.
        /// </summary>
        internal MissionEnemy Clone()
        {
            MissionEnemy copy = new MissionEnemy();
            copy.key = this.key;
            copy.level = this.level;
            copy.tier = this.tier;
            copy.boss = this.boss;
            copy.evolve = this.evolve;
            copy.p = this.p;
            if (this.skills != null)
            {
                copy.skills = (int[])this.skills.Clone();
            }
            if (this.artefacts != null)
            {
                copy.artefacts = new Dictionary<string, int>(this.artefacts);
            }
            if (this.runes != null)
            {
                copy.runes = new SavedRuneInfo[this.runes.Length];
                for (int i = 0; i < this.runes.Length; i++)
                {
                    // Null rune entries, which the constructor allows, stay null in the copy.
                    if (this.runes[i] != null)
                    {
                        copy.runes[i] = this.runes[i].Clone();
                    }
                }
            }
            return copy;
        }

        public bool Check()
        {
            // A missing key is only logged, and the result is true either way.
            if (key == null || (App.getHeroList()[key] == null))
            {
                Debug.LogErrorFormat("<b>Error añadiendo enemigo a BattleData.</b>\nHeroKey = {0}\n", key);
            }

            return true;
        }
    }

}
