/*
 * Lists the effect ids with none first, so the enum's default value, 0, means no effect; the buff
 * entries come next and the nerf entries after them, each numbered by its position.
 */
namespace Core.Class.Heroes
{
	/// <summary>
	/// Buffs and nerfs an actor can carry.
	/// </summary>
	public enum HeroEffectID
	{
		none,

		buff_attack,
		buff_defense,
		buff_speed,
		buff_CRI_rate,
		buff_CRI_protection,
		buff_regeneration,
		buff_counterattack,
		buff_immunity,
		buff_invincibility,
		buff_reflect,
		buff_revenge,
		buff_endure,
		buff_brand,

		nerf_attack,
		nerf_defense,
		nerf_speed,
		nerf_stun,
		nerf_silence,
		nerf_provoke,
		nerf_autodamage,
		nerf_unrecoverable,
		nerf_buffs,
		nerf_weakened,
		nerf_minime
	}
}
