namespace Core
{
	/// <summary>
	/// Skill slot of an attack. Skill_N is slot N of the actor's skills array (the AI casts the
	/// slot index to it); None is no skill.
	/// </summary>
	public enum AttackEnum
	{
		None = -1,
		Skill_0 = 0,
		Skill_1 = 1,
		Skill_2 = 2,
		Skill_3 = 3,
		Skill_4 = 4,
	}
}
