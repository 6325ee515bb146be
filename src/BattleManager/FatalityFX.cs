namespace BattleManager
{
	/// <summary>
	/// Special death of a final blow.
	/// </summary>
	public enum FatalityFX
	{
		none,
		burn,
		xray,
	}
}
