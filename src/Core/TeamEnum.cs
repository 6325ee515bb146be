namespace Core
{
	/// <summary>
	/// Side of an actor in battle. Heroes are the player's team.
	/// </summary>
	public enum TeamEnum
	{
		heroes,
		enemies,
	}
}
