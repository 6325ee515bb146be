/// <summary>
/// Shared helpers of the scenes.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Physics and render layers of the battle actors. Layer 9 (not named here) marks an actor
	/// that can be picked.
	/// </summary>
	public enum LAYERS
	{
		MovingCharacter = 8,
		HEROES = 10,
		ENEMIES = 11,
	}
}
