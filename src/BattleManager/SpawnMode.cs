namespace BattleManager
{
	/// <summary>
	/// How an FX node is placed when spawned: linked to the parent node (keeping or not its world
	/// pose), at its position (with or without its rotation), or at its transform and then
	/// detached. Animation events pass it as an int.
	/// </summary>
	public enum SpawnMode
	{
		ParentLinkedKeep,
		ParentLinked,
		ParentPosition,
		ParentPositionKeepRotation,
		ParentTransform,
	}
}
