using UnityEngine;

namespace Core.Class.Heroes
{
	/// <summary>
	/// Holds the result of a single hit. The constructor that takes only a skill leaves attacker
	/// and target null.
	/// </summary>
	public class HeroHit
	{
		public int damage;                 /* Daño realizado */
		public HeroSkill skill;            /* HeroSkill que ha inflingido el daño */
		/// <summary>
		/// Defaults to white unless the caller sets a colour.
		/// </summary>
		public Color HUDcolor = Color.white;    /* Color hexa para el hud */
		public BattleManager.ActorInstance attacker;    /* Actor(heroe) que realiza el ataque rapido */
		public BattleManager.ActorInstance target;       /* Ese objetivo del ataque rapido */
		public bool isCritical;            /* Indica si fue critico */
		public bool isFinalBlow;                /* Indica si ha sido el golpe definitivo (fatal blow) */
		public BattleManager.FatalityFX fatalityFX;        /* Cinematica (plugin FatalBlow) */
		public int damageLine;              /* Pct viene del script del plugin, para switchar el hud */

		public HeroHit(HeroSkill _skill)
		{
			skill = _skill;
		}

		public HeroHit(BattleManager.ActorInstance _attacker, BattleManager.ActorInstance _target, HeroSkill _skill)
		{
			attacker = _attacker;
			target = _target;
			skill = _skill;
		}
	};
}
