using System;

namespace Core
{
	/// <summary>
	/// What caused a server reply: the event (gsEvent) and the object it acted on (uid).
	/// </summary>
	[Serializable]
	public class SourceInfo
	{
		public string uid;
		public string gsEvent;

		public SourceInfo()
		{
		}

		public SourceInfo(string _uid, string _gsEvent)
		{
			uid = _uid;
			gsEvent = _gsEvent;
		}
	}
}
