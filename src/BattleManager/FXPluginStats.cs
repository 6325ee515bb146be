/*
 * Changes a copy of the attacker's stats passed by ref before damage, using the skill's chance and
 * power values. Null stats are left alone, and both options can apply.
 */
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;
namespace BattleManager
{
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-Stats")]
    [DisallowMultipleComponent]
    public class FXPluginStats : FXPluginBase
    {
        [Tooltip("Aplica siempre los bonus basados en probabilidad?")]
        public bool applyAlways;
        [Tooltip("El bonus por probabilidad(skill-Chance) afecta al critico?")]
        public bool bonusCritical;
        [Tooltip("El bonus de poder(power %) se aplica al ataque.")]
        public bool power;

        public override void applyStats(HeroSkill skill, ref HeroStats stats)
        {
            if (stats == null)
                return;
            if (bonusCritical)
            {
                float origin = stats.critical;
                // Chance is added in percentage points: critical 15 plus chance 20 gives 35.
                // applyAlways then forces 100 whatever the sum.
                stats.critical += (float)skill.values.chance;
                if (applyAlways)
                {
                    stats.critical = 100;
                }
                if (App.verbose)
                {
                    Debug.LogFormat("<b><color=#505050>FXPluginStats - {0}</color></b>\nCritical {1}% -> {2}%", name, origin, stats.critical);
                }
            }
            if (power)
            {
                float origin = stats.attack;
                // Example: attack 200 with power 50 becomes 300.
                stats.attack *= (1 + ((float)skill.values.power * 0.01f));
                if (App.verbose)
                {
                    Debug.LogFormat("<b><color=#505050>FXPluginStats - {0}</color></b>\nDamage {1} -> {2}", name, origin, stats.attack);
                }
            }
        }
    }
}
