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
			damaged0 = find(animator, "damaged0");
			damaged1 = find(animator, "damaged1");
			dead0 = "dead0";
			dead1 = find(animator, "dead1") ?? dead0;
			fatalityBoss = find(animator, "fatalityBoss");
			fatalityBurn = find(animator, "fatalityBurn");
			fatalityXRay = find(animator, "fatalityXRay");
		}

		/// <summary>
		/// The name when the animator has that animation (layer 0, as ActorScript.PlayAnimationSafe
		/// checks), else null.
		/// </summary>
		static string find(Animator animator, string name)
		{
			if(animator != null && animator.HasState(0, Animator.StringToHash(name)))
			{
				return name;
			}
			return null;
		}
	}
}
