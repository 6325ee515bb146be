namespace BattleManager
{
	/// <summary>
	/// Which actors a skill may target.
	/// </summary>
	public enum BattlePickMode
	{
		enemies,
		allies,
		myself,
	}
}
