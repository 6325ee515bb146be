using System.Collections.Generic;
using UnityEngine;

namespace BattleManager
{
	/// <summary>
	/// The hit, death and fatality triggers that an actor's animator has. An optional trigger the
	/// animator lacks is null; the death triggers always name one (dead1 falls back to dead0).
	/// </summary>
	public class ActorAnimIDs
	{
		public string damaged0;
		public string damaged1;
		public string dead0;
		public string dead1;
		public string fatalityBoss;
		public string fatalityBurn;
		public string fatalityXRay;

		public ActorAnimIDs(Animator animator)
		{
			HashSet<string> triggers = new HashSet<string>();
			if(animator != null && animator.parameters != null)
			{
				foreach (AnimatorControllerParameter p in animator.parameters)
				{
					if(p.type == AnimatorControllerParameterType.Trigger)
					{
						triggers.Add(p.name);
					}
				}
			}

			damaged0 = triggers.Contains("damaged0") ? "damaged0" : null;
			damaged1 = triggers.Contains("damaged1") ? "damaged1" : null;
			dead0 = "dead0";
			dead1 = triggers.Contains("dead1") ? "dead1" : dead0;
			fatalityBoss = triggers.Contains("fatalityBoss") ? "fatalityBoss" : null;
			fatalityBurn = triggers.Contains("fatalityBurn") ? "fatalityBurn" : null;
			fatalityXRay = triggers.Contains("fatalityXRay") ? "fatalityXRay" : null;
		}
	}
}
