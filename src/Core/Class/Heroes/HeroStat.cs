/*
 * Defines a hero's stat block and how it is copied, scaled, rounded and boosted. The copy
 * constructor deep-copies the skills, so applyBonus and applySpecialBonus can change a clone and
 * return it while the source stays as it was. applyBonus layers, in order: the player PBL
 * percentage on attack, artefact percentages on HP, attack and defense, each rune option, and then
 * rune set bonuses. applySpecialBonus doubles or divides the HP and attack of heroes listed by a
 * mission feature. ResolveCategoryBonus gives the sustance modifier between attacker and target.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Core.Class.SaveGame;

using Core.Class.Chapters;

namespace Core.Class.Heroes
{
    [Serializable]
    public class EvolveStats
    {
        public float attack;
        public float defense;
        public float speed;
        public float maxHP;
        public float critical;
        public float criticalBonus;
        public float evade;

        /// <summary>
        /// Default values set for a new instance.
        /// </summary>
        public EvolveStats()
        {
            attack = 10;
            defense = 10;
            speed = 0;
            maxHP = 10;
            critical = 2;
            criticalBonus = 10;
            evade = 2;
        }
    }

    [Serializable]
    public class HeroStats
    {
        public HeroSkill[] skills;

        [Header("Básicos")]
        public HeroSustance sustance;
        [Tooltip("Daño base a los enemigos")]
        public float attack;
        [Tooltip("Resta este daño de los ataques enemigos")]
        public float defense;
        [Tooltip("Velocidad de ataque (para establecer turnos)")]
        public float speed;
        [HideInInspector]
        public float turnSpeed;
        [Tooltip("MAX HP")]
        public float maxHP;
        [Tooltip("Current HP")]
        public float HP;

        [Space(10)]
        [Header("Especiales")]
        [Range(0, 100f), Tooltip("Probabilidad de crítico (0%-100%)")]
        public float critical;
        [Range(0, 100f), Tooltip("Daño extra por crítico (En %)")]
        public float criticalBonus;
        [Range(0, 100f), Tooltip("Probabilidad de evadir impactos (0%-100%)")]
        public float evade;

        /// <summary>
        /// Compared against HeroSkill.evolveUnlock in TryGetSkill to decide which skills are
        /// available.
        /// </summary>
        [Range(0, 1f), Tooltip("Nivel de evolución del héroe")]
        public int evolveLevel;

        public EvolveStats evolveStats;

        [Space(10)]
        [Header("Evolución")]
        [Range(0, 99), Tooltip("Nivel del héroe con el que se han calculado las stats")]
        public int level = 1;
        [Range(0, 99), Tooltip("Máximo nivel que puede alcanzar el héroe con el que se han calculado las stats")]
        public int maxLevel = 1;
        [Range(1, 6), Tooltip("Tier del héroe con el que se han calculado las stats")]
        public int tier = 1;

        public HeroStats()
        {
            this.skills = null;
        }

        /// <summary>
        /// src.skills must be non-null because its Length is read. Each skill is deep-copied
        /// through the HeroSkill copy constructor, so bonus methods working on a clone never change
        /// the original's skills.
        /// </summary>
        public HeroStats(HeroStats src)
        {

            if (src == null)
                return;

            sustance = src.sustance;
            attack = src.attack;
            defense = src.defense;
            speed = src.speed;
            maxHP = src.maxHP;
            HP = src.HP;
            critical = src.critical;
            criticalBonus = src.criticalBonus;
            evade = src.evade;
            skills = new HeroSkill[src.skills.Length];
            level = src.level;
            tier = src.tier;
            evolveLevel = src.evolveLevel;
            for (int index = 0; index < skills.Length; index++)
                skills[index] = new HeroSkill(src.skills[index]);
        }

        /// <summary>
        /// Scales attack, defense, maxHP and HP in place and returns the same left operand, not a
        /// new object. Example: attack 10 × 1.5 becomes 15 on a itself.
        /// </summary>
        public static HeroStats operator *(HeroStats a, float s)
        {
            a.attack *= s;
            a.defense *= s;
            a.maxHP *= s;
            a.HP *= s;
            return a;
        }

        /// <summary>
        /// maxHP is rounded down to a multiple of 5 (137 becomes 135). HP is then reset to full, so
        /// any damage already taken is discarded.
        /// </summary>
        public void Round()
        {
            attack = Mathf.Floor(attack);
            defense = Mathf.Floor(defense);
            maxHP = Mathf.Floor(maxHP / 5) * 5;
            HP = maxHP;
            speed = Mathf.Floor(speed);
            critical = Mathf.Floor(critical);
            criticalBonus = Mathf.Floor(criticalBonus);
            evade = Mathf.Floor(evade);
        }



        /// <summary>
        /// skillID is an index into skills. The method returns null when Util.TryGetValue gives
        /// nothing or when the skill is still locked: evolveUnlock 2 against evolveLevel 1 returns
        /// null.
        /// </summary>
        public HeroSkill TryGetSkill(int skillID)
        {
            if (skills == null) return null;

            var skill = Util.TryGetValue(skills, skillID);
            if (skill != null && skill.evolveUnlock > evolveLevel)
                return null;
            return skill;
        }

        public override string ToString()
        {
            return Util.JSON_Serialize(this, false);
        }

        //=================

        public static float ResolveCategoryBonus(HeroSustance attacker, HeroSustance target)
        {
            // The result is a fraction: +0.15 for an advantage, -0.30 for a disadvantage, 0
            // otherwise. red beats green, green beats blue and blue beats red. light and dark each
            // get the bonus against the other but never the malus, and any other pairing returns
            // 0.
            var bonus = 15f * 0.01f;
            var malus = -30f * 0.01f;
            switch (attacker)
            {
                case HeroSustance.red:
                    {
                        if (target == HeroSustance.green)
                            return bonus;
                        else if (target == HeroSustance.blue)
                            return malus;
                        break;
                    }
                case HeroSustance.green:
                    {
                        if (target == HeroSustance.blue)
                            return bonus;
                        else if (target == HeroSustance.red)
                            return malus;
                        break;
                    }
                case HeroSustance.blue:
                    {
                        if (target == HeroSustance.red)
                            return bonus;
                        else if (target == HeroSustance.green)
                            return malus;
                        break;
                    }
                case HeroSustance.light:
                    {
                        if (target == HeroSustance.dark)
                            return bonus;
                        break;
                    }
                case HeroSustance.dark:
                    {
                        if (target == HeroSustance.light)
                            return bonus;
                        break;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Returns this instance when there is no feature, when the type is neither case, or when
        /// the hero's base key is not in the list. Otherwise it returns a rounded clone. Example
        /// for heroesPowerUp: maxHP 137 doubles to 274, and Round cuts it to 270 with HP set to
        /// 270.
        /// </summary>
        internal HeroStats applySpecialBonus(string heroKey, MissionSpecialFeatures specialFeatures)
        {
            if (specialFeatures == null)
                return this;

            switch (specialFeatures.type)
            {
                case SpecialFeaturesType.heroesPowerUp:
                    {
                        var clHeroStats = new HeroStats(this);
                        // The list is matched against the base key from Util.getHeroBase, not
                        // against heroKey itself.
                        var heroBase = Util.getHeroBase(heroKey);

                        if (specialFeatures.list.Contains(heroBase))
                        {
                            Debug.Log("<color=green><b>** CHARACTER APPLY MISSION SPECIAL BONUS : heroesPowerUp</b></color>\n" + heroKey);
                            clHeroStats.maxHP *= 2;
                            clHeroStats.attack *= 2;
                            clHeroStats.Round();

                            return clHeroStats;
                        }
                        break;
                    }

                case SpecialFeaturesType.heroesWeakened:
                    {
                        var clHeroStats = new HeroStats(this);
                        var heroBase = Util.getHeroBase(heroKey);

                        if (specialFeatures.list.Contains(heroBase))
                        {
                            Debug.Log("<color=green><b>** CHARACTER APPLY MISSION SPECIAL BONUS : heroesWeakened</b></color>\n" + heroKey);
                            // Divide-by-3 example: maxHP 300 becomes 100, and attack 50 becomes
                            // 16.67, which Round floors to 16.
                            clHeroStats.maxHP /= 3;
                            clHeroStats.attack /= 3;
                            clHeroStats.Round();

                            return clHeroStats;
                        }
                        break;
                    }
            }

            return this;
        }

        /// <summary>
        /// Works on a clone and returns it. PBL and artefact steps multiply the clone's current
        /// value, so they compound. Percentage runes and set bonuses read this instance's unboosted
        /// values, so they do not compound with each other or with artefacts.
        /// </summary>
        internal HeroStats applyBonus(Dictionary<string, int> artefacts, SavedRuneInfo[] runes, bool applyPBL = false)
        {
            var clHeroStats = new HeroStats(this);
            var log = string.Empty;

            // PBL is read from the save data on every call. It applies only when applyPBL is set
            // and the value is not near zero. Example: attack 200 with PBL 10 gives floor(200 ×
            // 110 × 0.01) = 220, and with PBL -10 gives 180.
            float pebble = App.getSaveGame().getData().player.PBL;
            if (pebble > 0.001f || pebble < -0.001f)
            {
                if (applyPBL)
                {
                    Debug.Log("APPLY PBL:" + pebble);
                    var _atk = clHeroStats.attack;
                    clHeroStats.attack = Mathf.Floor(clHeroStats.attack * (100f + pebble) * 0.01f);
                    if (App.verbose)
                        log += string.Format(" + (dpl {0}%: {1} >> {2})", pebble, _atk, clHeroStats.attack);
                }
            }

            if (artefacts != null)
            {
                GameConfig.ArtefactInfo.LevelStatus artefactLvl;

                // An artefact counts only when its key is in the dictionary, the config knows it
                // and getInfo returns a level entry; otherwise it is skipped. iBonus is a percent
                // increase: maxHP 500 with iBonus 20 gives floor(500 × 120 × 0.01) = 600, and HP
                // is refilled.
                int balsamLvl = -1;
                if (artefacts.TryGetValue("balsamo", out balsamLvl))
                {

                    GameConfig.ArtefactInfo artefactProps = App.getGameConfigData().getArtefact("balsamo");
                    if (artefactProps != null)
                        artefactLvl = artefactProps.getInfo(balsamLvl);
                    else
                        artefactLvl = null;

                    if (artefactLvl != null)
                    {
                        clHeroStats.maxHP = Mathf.Floor(clHeroStats.maxHP * (100f + (float)artefactLvl.iBonus) * 0.01f);
                        clHeroStats.HP = clHeroStats.maxHP;
                        if (App.verbose)
                            log += string.Format(" + (balsamo {0}: {1} >> {2})", artefactLvl.sBonus, this.maxHP, clHeroStats.maxHP);
                    }
                }

                int gloveLvl = -1;
                if (artefacts.TryGetValue("guante", out gloveLvl))
                {

                    GameConfig.ArtefactInfo artefactProps = App.getGameConfigData().getArtefact("guante");
                    if (artefactProps != null)
                        artefactLvl = artefactProps.getInfo(gloveLvl);
                    else
                        artefactLvl = null;
                    if (artefactLvl != null)
                    {
                        // This multiplies the attack left by the PBL step, so both boosts stack
                        // multiplicatively.
                        clHeroStats.attack = Mathf.Floor(clHeroStats.attack * (100f + (float)artefactLvl.iBonus) * 0.01f);
                        if (App.verbose)
                            log += string.Format(" + (guante {0}: ATK {1} >> {2})", artefactLvl.sBonus, this.attack, clHeroStats.attack);
                    }
                }

                int medallionLvl = -1;
                if (artefacts.TryGetValue("medallon", out medallionLvl))
                {

                    GameConfig.ArtefactInfo artefactProps = App.getGameConfigData().getArtefact("medallon");
                    if (artefactProps != null)
                        artefactLvl = artefactProps.getInfo(medallionLvl);
                    else
                        artefactLvl = null;

                    if (artefactLvl != null)
                    {
                        clHeroStats.defense = Mathf.Floor(clHeroStats.defense * (100f + (float)artefactLvl.iBonus) * 0.01f);
                        if (App.verbose)
                            log += string.Format(" + (medallon {0}: DEF {1} >> {2})", artefactLvl.sBonus, this.defense, clHeroStats.defense);
                    }
                }
            }

            if(runes != null)
            {
                Dictionary<string, int> SetList = new Dictionary<string, int>();
                var runeCfg = App.getGameConfigData().runes;

                // Each non-null slot counts one piece toward its set key s, even when it has no
                // options, and then applies each of its options.
                foreach (var slot in runes)
                {
                    //null slot
                    if (slot == null)
                        continue;

                    //Increase Rune Set
                    if (SetList.ContainsKey(slot.s))
                        SetList[slot.s] = SetList[slot.s] + 1;
                    else
                        SetList.Add(slot.s, 1);

                    //Apply rune bonus
                    if (slot.o == null) continue;
                        foreach (var option in slot.o)
                    {
                        if (string.IsNullOrEmpty(option)) continue;
                        // An option reads "type[-suffix...]_value". "atk-p_13" is a 13% attack
                        // boost, "atk-t3_13" is a flat +13, and "hp-p-t3_20" is a 20% HP boost,
                        // since only the second dash segment is checked for the percent marker.
                        var PROP = option.Split('_');
                        if (PROP.Length < 2) continue;

                        /* 
                         *  Este es el formato en el que se guardan las runeas
                         *  Si lleva P implica que hay que calcularlo en porcentaje
                         *  Si lleva T significa que es un T3
                         * 
                         *  PROP[0] = hp-p-t3 | atk-t3 | def-p
                         *  PROP[1] = 20 | 13
                         */

                        //TIPO DE PROPIEDAD
                        var _type = Util.TryGetValue(PROP, 0);
                        var _typeSub = _type.Split('-');
                        _type = Util.TryGetValue(_typeSub, 0);
                        var _sufix = Util.TryGetValue(_typeSub, 1);
                        // A second segment equal to the percent marker marks the option as a percentage.
                        bool _pct = string.Equals(_sufix, "p", StringComparison.OrdinalIgnoreCase);
                        if (string.IsNullOrEmpty(_type)) continue;

                        //VALOR
                        float _value = 0;
                        // The value is parsed with the invariant culture, so "12.5" parses the
                        // same on any device locale. Unparseable values skip the option.
                        if (!float.TryParse(Util.TryGetValue(PROP, 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _value))
                            continue;

                        switch (_type)
                        {
                            case "hp":
                                {
                                    // A flat value is added as is. A percent reads the source
                                    // maxHP: 500 with hp-p 20 adds floor(100) = 100, however many
                                    // HP runes came before. HP is refilled after every HP option.
                                    if (!_pct)
                                    {
                                        clHeroStats.maxHP += _value;
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}: HP {1} >> {2})", _value, this.maxHP, clHeroStats.maxHP);
                                    }
                                    else
                                    {
                                        clHeroStats.maxHP += Mathf.Floor(this.maxHP * _value * 0.01f);
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}%: HP {1} >> {2})", _value, this.maxHP, clHeroStats.maxHP);
                                    }

                                    clHeroStats.HP = clHeroStats.maxHP;
                                    break;
                                }
                            case "atk":
                                {
                                    if (!_pct)
                                    {
                                        clHeroStats.attack += _value;
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}: ATK {1} >> {2})", _value, this.attack, clHeroStats.attack);
                                    }
                                    else
                                    {
                                        clHeroStats.attack += Mathf.Floor(this.attack * _value * 0.01f);
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}%: ATK {1} >> {2})", _value, this.attack, clHeroStats.attack);
                                    }
                                    break;
                                }
                            case "def":
                                {
                                    if (!_pct)
                                    {
                                        clHeroStats.defense += _value;
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}: DEF {1} >> {2})", _value, this.defense, clHeroStats.defense);
                                    }
                                    else
                                    {
                                        clHeroStats.defense += Mathf.Floor(this.defense * _value * 0.01f);
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}%: DEF {1} >> {2})", _value, this.defense, clHeroStats.defense);
                                    }
                                    break;
                                }
                            case "spd":
                                {
                                    if (!_pct)
                                    {
                                        clHeroStats.speed += _value;
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}: SPD {1} >> {2})", _value, this.speed, clHeroStats.speed);
                                    }
                                    else
                                    {
                                        clHeroStats.speed += Mathf.Floor(this.speed * _value * 0.01f);
                                        if (App.verbose)
                                            log += string.Format(" + (runa {0}%: SPD {1} >> {2})", _value, this.speed, clHeroStats.speed);
                                    }
                                    break;
                                }
                            // ctr and ctd ignore the percent flag and add the value directly,
                            // because these stats are already percentages. Type names not listed
                            // are skipped silently.
                            case "ctr":
                                {
                                    clHeroStats.critical += _value;
                                    if (App.verbose)
                                        log += string.Format(" + (runa {0}%: CTR {1} >> {2})", _value, this.critical, clHeroStats.critical);
                                    break;
                                }
                            case "ctd":
                                {
                                    clHeroStats.criticalBonus += _value;
                                    if (App.verbose)
                                        log += string.Format(" + (runa {0}%: CTD {1} >> {2})", _value, this.criticalBonus, clHeroStats.criticalBonus);
                                    break;
                                }
                        }
                    }
                }

                //Apply Set Bonus
                foreach (var slot in SetList)
                {

                    // A set needs getSetPieces pieces, and a 0 result skips the set, which also
                    // avoids dividing by zero. Complete sets use integer division: 5 pieces of a
                    // 2-piece set count as 2. With a set effect of 10, that gives 20, and attack
                    // 200 gains floor(200 × 20 × 0.01) = 40.
                    int _SetCount = runeCfg.getSetPieces(slot.Key);
                    if (_SetCount == 0)
                        continue;

                    if (slot.Value < _SetCount)
                        continue;

                    var _set = slot.Value / _SetCount;
                    var _setEffect = _set * runeCfg.getSetEffect(slot.Key);

                    // Set keys are matched against the same stat names as rune options, so the set
                    // key also chooses the stat it boosts.
                    switch (slot.Key)
                    {
                        case "hp":
                            {
                                clHeroStats.maxHP += Mathf.Floor(this.maxHP * System.Convert.ToInt32(_setEffect) * 0.01f);
                                clHeroStats.HP = clHeroStats.maxHP;

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: HP {1} >> {2})", _setEffect, this.maxHP, clHeroStats.maxHP);
                                break;
                            }
                        case "atk":
                            {
                                clHeroStats.attack += Mathf.Floor(this.attack * System.Convert.ToInt32(_setEffect) * 0.01f);

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: ATK {1} >> {2})", _setEffect, this.attack, clHeroStats.attack);
                                break;
                            }
                        case "def":
                            {
                                clHeroStats.defense += Mathf.Floor(this.defense * System.Convert.ToInt32(_setEffect) * 0.01f);

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: DEF {1} >> {2})", _setEffect, this.defense, clHeroStats.defense);
                                break;
                            }
                        case "spd":
                            {
                                clHeroStats.speed += Mathf.Floor(this.speed * System.Convert.ToInt32(_setEffect) * 0.01f);

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: SPD {1} >> {2})", _setEffect, this.speed, clHeroStats.speed);
                                break;
                            }
                        case "ctr":
                            {
                                clHeroStats.critical += System.Convert.ToInt32(_setEffect);

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: CTR {1} >> {2})", _setEffect, this.critical, clHeroStats.critical);

                                break;
                            }
                        case "ctd":
                            {
                                clHeroStats.criticalBonus += System.Convert.ToInt32(_setEffect);

                                if (App.verbose)
                                    log += string.Format(" + (runa {0}%: CTD {1} >> {2})", _setEffect, this.criticalBonus, clHeroStats.criticalBonus);
                                break;
                            }
                    }
                }




            }

            // The log accumulates only in verbose mode and is printed when at least one bonus was
            // recorded.
            if (App.verbose && log != string.Empty)
                Debug.Log("<b><color=green>GLOBAL BONUS :</color></b>\n" + log);

            return clHeroStats;
        }
    }
}
