/*
 * Holds one hero skill: its text key, target pick mode, tier, template ID, power multipliers, AI
 * hints, base values, per-tier evolution values and a runtime cooldown counter. calculateTier
 * returns a deep copy whose values include the evolution bonuses summed up to a given tier.
 * getPower turns a HeroStats into skill power through the multipliers, plus the damage bonus of
 * the evolution entry at tier-2. The cooldown methods add to runtime.coolDown and clamp it at
 * zero. getNextLevelInfo and GetDescription build display text from App.T translation keys.
 */
using System;
using UnityEngine;

namespace Core.Class.Heroes
{
    [System.Serializable]
    public class HeroSkill
    {

        public HeroSkill() { }
        /// <summary>
        /// Deep copy: IA, values and each evolution entry are rebuilt through their own copy
        /// constructors, so editing the copy's values leaves the source untouched. A null src keeps
        /// every field at its initializer, and runtime is never taken from src.
        /// </summary>
        public HeroSkill(HeroSkill src)
        {

            if (src == null)
                return;

            IA = new HeroSkillAI(src.IA);
            values = new HeroSkillValues(src.values);

            // A null evolution array stays null in the copy.
            if (src.evolution != null)
            {
                evolution = new HeroSkillValues[src.evolution.Length];
                for (int index = 0; index < evolution.Length; index++)
                    evolution[index] = new HeroSkillValues(src.evolution[index]);
            }

            key = src.key;
            tier = src.tier;
            pick = src.pick;
            multiplier = src.multiplier;
            idTemplate = src.idTemplate;
            evolveUnlock = src.evolveUnlock;
        }

        [Tooltip("Se usa para después obtener los textos")]
        public string key;

        [Tooltip("Se seleccionan los aliados o enemigos?")]
        public BattleManager.BattlePickMode pick;

        [Tooltip("Nivel de la skill")]
        public int tier;
        [Tooltip("ID de la Skill (con referencia a la lista de skills del template)")]
        public int idTemplate;

        //multiplicador del poder del heroe que se aplica al calculo del poder de la skill
        public HeroSkillMultiplier multiplier = new HeroSkillMultiplier();
        //información que puede ser útil para saber cuándo usar o no la skill, etc...
        [Tooltip("Información adicional para la IA")]
        public HeroSkillAI IA = new HeroSkillAI();

        public HeroSkillValues values = new HeroSkillValues();
        public HeroSkillValues[] evolution;
        /// <summary>
        /// HeroStats.TryGetSkill hides this skill while evolveUnlock is greater than the hero's
        /// evolveLevel.
        /// </summary>
        public int evolveUnlock = 0; // Debe ser evolveLevel >= unlock

        [Space(5)]
        [Header("Runtime")]
        public HeroSkillRuntime runtime = new HeroSkillRuntime();

        //-[CALC]---------------------------------------------------------------

        //Que siempre sea desde la ID del template (especificar en el evo de la Skill)
        public HeroSkill calculateTier(int _tier)
        {

            // The clone is made first, but the early return below hands back this instance, not
            // the clone. Callers asking for tier 1 or less therefore get the original object.
            HeroSkill clHeroSkill = new HeroSkill(this);
            clHeroSkill.tier = _tier;
            // After the decrement, _tier is the number of evolution steps to sum: a requested tier
            // 3 sums evolution[0] and evolution[1].
            _tier--;

            if (_tier < 1)
                return this;

            //First calculate bonus
            double bonusChance = 0f;
            double bonusDmg = 0f;
            double bonusCD = 0f;
            double bonusPwr = 0f;

            for (int index = 0; index < _tier; index++)
            {
                // Indices for which Util.TryGetValue yields null add nothing, so a short evolution
                // array simply stops contributing.
                HeroSkillValues skillTier = Util.TryGetValue(evolution, index);
                if (skillTier != null)
                {
                    bonusChance += evolution[index].chance;
                    bonusDmg += evolution[index].damage;
                    bonusCD += evolution[index].coolDown;
                    bonusPwr += evolution[index].power;
                }
            }

            // Chance and power floor the sum of base and bonus; damage and coolDown floor only the
            // bonus and apply it to the clone's copied base. Example: chance 20 with bonuses 5 and
            // 7.5 gives floor(32.5) = 32, and coolDown 5 with a bonus of 2 gives 3.
            clHeroSkill.values.chance = Math.Floor(values.chance + bonusChance);
            clHeroSkill.values.damage += Math.Floor(bonusDmg);
            clHeroSkill.values.coolDown -= Math.Floor(bonusCD);
            clHeroSkill.values.power = Math.Floor(values.power + bonusPwr);

            //Debug
            if (App.verbose)
                Debug.LogFormat("<b>Apply Skill {0} Tier Evolution for {1} levels</b>\nChance: {2}% DamageBonus: {3}% Cooldown: {4} Power:{5}", key, _tier, bonusChance, bonusDmg, bonusCD, bonusPwr);

            return clHeroSkill;
        }

        //-[RUNTIME]------------------------------------------------------------
        public int setRuntimeCoolDown()
        {
            // A fractional cooldown rounds up before it is added, so 2.5 adds 3 turns.
            var bonus = (int)Math.Ceiling(values.coolDown);
            return changeRuntimeCoolDown(bonus);
        }
        /// <summary>
        /// A negative inc counts the cooldown down, and any result under 1 becomes 0: 1 + (-1) = 0,
        /// and 0 + (-1) also stays 0.
        /// </summary>
        public int changeRuntimeCoolDown(int inc)
        {
            runtime.coolDown += inc;
            if (runtime.coolDown < 1)
                runtime.coolDown = 0;
            return runtime.coolDown;
        }

        //SHORT CUTS
        //Skills de Daño Directo
        public float getPower(HeroStats stats)
        {

            //In-Battle Power
            float atk = stats.attack * multiplier.attack;
            float def = stats.defense * multiplier.defense;
            float hp = stats.HP * multiplier.HP;
            float mxHp = stats.maxHP * multiplier.maxHP;

            // Power is the multiplier-weighted sum of four stats. Example: attack 100 with
            // multiplier 1.2 and the other multipliers at 0 gives 120.
            float pwr = atk + mxHp + hp + def;

            //Evolution skill
            //El daño en tier es de 1 a 6, por lo que el evolve "lv4" es en realidad el tier 5
            var activeEffect = Util.TryGetValue(evolution, (tier - 2));
            if (activeEffect != null && activeEffect.damage > 0.01)
            {
                var newPower = Mathf.Ceil(pwr * (float)(1 + (activeEffect.damage * 0.01)));
                Debug.LogFormat("<b>HeroSkill {0} Power Bonus</b>\n{1} + {2}% = {3}", key, pwr, activeEffect.damage, newPower);
                return newPower;
            }

            return pwr;
        }


        //---- API Misc. ----
        public string getNextLevelInfo(int currentLevel)
        {
            // currentLevel 1 describes evolution[0]. "MAX" is returned when there is no entry for
            // that level. Otherwise the first field above 0.001, checked in the order chance,
            // coolDown, damage, power, picks the line, and its value is truncated to an int. "?"
            // is returned when all four fields are zero.
            var levelIndex = currentLevel - 1;
            var cTier = Util.TryGetValue(evolution, levelIndex);
            if (cTier == null)
                return "MAX";

            if (cTier.chance > 0.001f)
            {
                return string.Format("{0} +{1}%", App.T("chance"), (int)cTier.chance);
            }
            else if (cTier.coolDown > 0.001f)
            {
                return string.Format("{0} -{1}", App.T("cooldownNextLvl"), (int)cTier.coolDown);
            }
            else if (cTier.damage > 0.001f)
            {
                return string.Format("{0} +{1}%", App.T("damage"), (int)cTier.damage);
            }
            else if (cTier.power > 0.001f)
            {
                return string.Format("{0} +{1}%", App.T("power"), (int)cTier.power);
            }

            return "?";
        }

        public bool GetDescription(out string header, out string info, bool inGame = false)
        {

            // In game the color is a color name; elsewhere it is a hex value. Either way it goes
            // into the <color=...> tags below.
            string yellow = "#55FF55";
            if (inGame) yellow = "green";

            header = null;
            info = null;

            // The header and body texts come from the translation keys "hero-<key>-header" and
            // "hero-<key>-info".
            header = App.T("hero-" + key + "-header");

            if (inGame && tier > 0)
            {
                header += " L" + tier;
            }

            info = App.T("hero-" + key + "-info");
            // Values are stored as whole percents. power 150 becomes 1.5, which "P0" prints as a
            // percent. Any space in the formatted text is turned into a non-breaking space so the
            // number and its sign stay on one line.
            info = info.Replace("{power}", string.Format("<color={0}><size=20>{1}</size></color>", yellow, (values.power * 0.01).ToString("P0").Replace(' ', '\u00A0')));
            info = info.Replace("{damage}", string.Format("<color={0}><size=20>{1}</size></color>", yellow, (values.damage * 0.01).ToString("P0").Replace(' ', '\u00A0')));
            info = info.Replace("{chance}", string.Format("<color={0}><size=20>{1}</size></color>", yellow, (values.chance * 0.01).ToString("P0").Replace(' ', '\u00A0')));

            //BONUS AL NIVEL
            if (values.damage > 0)
            {
                string label = App.T("damageBonus");
                info += "\n";
                info += string.Format("<color={0}>{1}</color>", yellow, label.Replace("{0}", (values.damage * 0.01).ToString("P0")));
            }

            if (values.coolDown >= 2)
            {
                string label = App.T("cooldown");
                info += "\n";
                info += string.Format("<color={0}>{1}</color>", yellow, label.Replace("{0}", values.coolDown.ToString("#")));
            }
            return true;
        }

    }
}
