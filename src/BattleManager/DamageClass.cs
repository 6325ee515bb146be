namespace BattleManager
{
	/// <summary>
	/// Damage ID passed as an int to onDoAttack, choosing the hit animation: light (-1) plays none,
	/// normal plays damaged0, strong damaged1. A higher ID replays the hit animation within the
	/// same turn.
	/// </summary>
	public enum DamageClass
	{
		light = -1,
		normal = 0,
		strong = 1,
		downAndUp = 2,
	}
}
