/*
 * Heals the target, or the attacker, after a hit. The amount comes from the hit's damage or from
 * the recipient's maxHP, in that order of precedence. A skill is required, and a recipient with
 * the nerf_unrecoverable effect gets a BLOCKED text instead of HP.
 */
using UnityEngine;
using Core;
using Core.Class.Heroes;
using UI;
namespace BattleManager {
	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-RecoveryHP")]
    [UnityEngine.DisallowMultipleComponent]
    public class FXPluginRecoveryHP : FXPluginBase
    {
        [UnityEngine.Tooltip("Obtiene el % de recuperación del param. power del skill")]
        public bool recoveryScaleFromPower;

        [UnityEngine.Header("Recuperacion basada en el maxHP y el param. power del skill")]
        public bool basedOnSkillPowerValue;

        [UnityEngine.Header("Varios")]
        [UnityEngine.Tooltip("Se aplica al heroe fuente del skill?")]
        public bool applyToAttacker;

        [UnityEngine.Header("Recuperacion basada en el daño realizado - Ex.RayDude, NinjaSnail")]
		public bool basedOnHitDamage = true;

        [UnityEngine.Tooltip("Escala de recuperacion de HP (%)")]
        [UnityEngine.Range(5,100)]
        public float recoveryScale = 100;
        
		public override void applyPostAttack(HeroHit hit)
		{
            if(hit == null || hit.skill == null)
            {
                UnityEngine.Debug.LogWarning("<b>FXPluginRecovery:\nSe necesita una Skill" );
                return;
            }
            float h = 0;
            ActorInstance pp = hit.target;
            if (applyToAttacker)
            {
                pp = hit.attacker;
            }
            if(pp == null)
            {
                UnityEngine.Debug.LogWarning("<b>FXPluginRecovery:\nSe necesita una instancia");
                return;
            }
            // Damage mode wins when both modes are set. Example: damage 57 at scale 30 heals
            // ceil(17.1) = 18.
            if (basedOnHitDamage)
            {
                //Basado en el valor de ataque realizado: Ex. Ninja Snail / Raydude (Fatality-1)
                float d = hit.damage;
                h = UnityEngine.Mathf.Ceil(d * recoveryScale * 0.01f);
                // Skill power replaces recoveryScale as the percentage of damage healed.
                if (recoveryScaleFromPower)
                {
                    h = UnityEngine.Mathf.Ceil(d * (float)hit.skill.values.power * 0.01f);
                }
                // Unlike the other modes, this log is written even without verbose.
                UnityEngine.Debug.LogFormat("<b>[PluginRecovery] Apply Mode HitDamage +{0}</b>\nPower {1} recoveryScale {2}", h, d, recoveryScale);
            }
            else if (basedOnSkillPowerValue)
            {
                //Basado en la potencia del skill y la potencia maxima de la skill
                float power = (float)hit.skill.values.power;
                // Example: power 15 and maxHP 1000 heal 150.
                h = UnityEngine.Mathf.Ceil((float)hit.skill.values.power * 0.01f * pp.stats.maxHP);
                if (App.verbose)
                {
                    UnityEngine.Debug.LogFormat("<b>[PluginRecovery] Apply Mode SkillPowerValue +{0}</b>\nPower {1} maxHP {2}", h, power, pp.stats.maxHP);
                }
            }
            else
            {
                if (App.verbose)
                {
                    UnityEngine.Debug.LogWarning("<b>FXPluginRecoveryHP</b> No se ha establecido el modo de recuperación.\n Source: " + hit.attacker.name);
                }
                // With neither mode set, nothing is healed.
                return;
            }

            if(pp.HasEffect(HeroEffectID.nerf_unrecoverable) != null)
            {
                pp.AddHUDText("BLOCKED!", Constants.HITCOLOR_NEGATIVE, UnityEngine.Vector3.zero, global::UI.HUDText.MoveClass.ZoomOut);
                return;
            }

			pp.AddHP(h);
			pp.AddHUDText(string.Format("{0}\n{1}", "Recovery", h), Constants.COLOR_HP_RECOVER, UnityEngine.Vector3.zero, global::UI.HUDText.MoveClass.YUp);
		}
	}
}
