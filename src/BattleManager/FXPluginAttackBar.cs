/*
 * Changes an actor's attack bar after a hit by a percentage, or sets it to a fixed value. Bosses
 * are never changed.
 */
using UnityEngine;
using Core;
using Core.Class.Heroes;

namespace BattleManager
{
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-AttackBar")]
    public class FXPluginAttackBar : FXPluginBase
    {
        [Header("TIP > Se decrementa en funcion de valor 'power' del skill")]
        public bool setBarValue;
        public int newAttackValue;
        [Tooltip("Si >0, aplica esta constante en vez del 'power' del skill")]
        [Range(-100,100)]
        public int applyConstantPower;
        [Tooltip("Si activo, el cambio se aplica al lanzador del skill")]
        public bool applyToSource;
        public override void applyPostAttack(HeroHit hit)
        {
            if (hit != null && hit.target != null)
            {
                if (hit.target.IsBoss())
                {
                    return;
                }
                // Skill power is a percentage. Example: a bar of 80 with power 25 gives 80 - 20 =
                // 60.
                float p = (float)hit.skill.values.power * 0.01f;
                float b = hit.target.attackBar;

                // Any nonzero constant replaces the skill power, and negative values raise the
                // bar: -50 turns 80 into 120.
                if (applyConstantPower != 0)
                {
                    p = applyConstantPower * 0.01f;
                }

                float newValue = b - (b * p);
                if (App.verbose)
                {
                    if (setBarValue)
                    {
                        Debug.LogFormat("FXPluginAttackBar\n{0} -> Set NewValue = {1}", b, newAttackValue);
                    }
                    else { 
                        Debug.LogFormat("FXPluginAttackBar\n{0} -> NewValue = {1} Reduction:{2}", b, newValue, p * 100f);
                    }
                }
                if (setBarValue)
                {
                    newValue = newAttackValue;
                }
                // With applyToSource, the value is still computed from the target's bar but
                // written to the attacker.
                if (applyToSource && hit != null && hit.attacker != null)
                {
                    hit.attacker.SetAttackBar(newValue);
                }
                else
                {
                    hit.target.SetAttackBar(newValue);
                }
            }
        }
    }
}
