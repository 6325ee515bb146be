namespace BattleManager
{
	/// <summary>
	/// State of a battle level: between waves, fighting a wave, or closing with the results.
	/// </summary>
	public enum LevelStatus
	{
		IDLE,
		INBATTLE,
		FINISHING,
	}
}
