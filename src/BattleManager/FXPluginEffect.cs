/*
 * Applies a status effect to the target, or to the attacker, after a hit. Whether it applies
 * depends on applyAlways, a low-HP check or the skill's chance roll. The component can disable
 * itself after applying, or after its first try. Once disabled, the guard at the top skips later
 * calls.
 */
using UnityEngine;
using Core;
using Core.Class.Heroes;

namespace BattleManager {
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-Effect")]
    public class FXPluginEffect : FXPluginBase {
        public HeroEffectID id;

        [Header("Condiciones Extra")]
        [Tooltip("Aplica siempre, o utiliza el valor 'chance' de la skill?")]
        public bool applyAlways;
        [Tooltip("Solo aplica el efecto si el objetivo tiene poca HP (<30%)")]
        public bool onlyApplyIfLowerHP;

        [Header("Varios")]
        [Tooltip("Sobreescribe el valor por defecto del Efecto usando el param. power del Skill?")]
        public bool overrideDefaultPower;
        [Tooltip("Aplica el efecto al atacante, en vez de al atacado?")]
        public bool applyToAttacker;
        [Tooltip("Si está activo, solo lo aplica la primera vez. Ex. Prob. de aturdir de un 20%, pero da 3 golpes.")]
        public bool onlyOneTry;
        [Range(1,10)]
        public int turns = 5;
        [Range(5, 100)]
        public float hpThreshold = 30;

        [Tooltip("Si en el impacto se aplica el efecto, se desactiva para evitar la acumulación. Dejar desactivado si se aplica a varios targets (ej. Bufos a aliados)")]
        public bool autoDisable = true;

        public override void applyPostAttack(HeroHit hit)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if(id != HeroEffectID.none && hit != null)
            {
                bool apply = false;
                float chance = 0;
                if(hit.skill != null)
                {
                    chance = (float)hit.skill.values.chance;
                }
                if (applyAlways)
                {
                    apply = true;
                }
                // Example: maxHP 1000 and hpThreshold 30 apply below 300 HP. When this option is
                // set, the chance roll below is never made.
                if (onlyApplyIfLowerHP)
                {
                    float th = hit.target.stats.HP;
                    if(th < hit.target.stats.maxHP * hpThreshold * 0.01f){
                        apply = true;
                    }
                }
                else if(!apply && hit.skill != null)
                {
                    // The chance roll is dependent, updating the skill's runtime failCount. It is
                    // skipped when the hit has no skill.
                    apply = MathUtil.DependentRandom(chance, ref hit.skill.runtime.failCount);
                }

                if (apply)
                {
                    // The effect lasts turns turns and records the attacker as its source.
                    ActorEffect e = new ActorEffect(id, turns, hit.attacker);
                    if (overrideDefaultPower)
                    {
                        float origin = e.power;
                        e.power = (float)hit.skill.values.power;
                        if (App.verbose)
                        {
                            Debug.LogFormat("<b>FXPluginEffect > Override Effect power</b>\n{0}: {1} >> {2}", id, origin, e.power);
                        }
                    }

                    if (applyToAttacker)
                    {
                        if (hit.attacker != null)
                        {
                            hit.attacker.AddEffect(e);
                        }
                    }
                    else
                    {
                        hit.target.AddEffect(e);
                    }
                    // Disabling here stops the same hit sequence from stacking the effect; keep it
                    // off when several targets must each receive it.
                    if (autoDisable)
                        enabled = false;
                }
            }
            // This runs whether or not the effect was applied, so only the first call gets a
            // chance.
            if (onlyOneTry)
            {
                enabled = false;
            }
        }
    }
}
