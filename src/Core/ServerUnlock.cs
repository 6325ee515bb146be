using System;

namespace Core
{
	/// <summary>
	/// Mission the server has just unlocked.
	/// </summary>
	[Serializable]
	public class ServerUnlock
	{
		public string chapterGroup;
		public int chapter;
		public int mission;
	}
}
