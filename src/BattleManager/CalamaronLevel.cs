/*
 * Debug level for the Calamaron fight: it turns on hero debug mode, trims each battle to its first
 * enemy, accepts every actor as valid for a turn and returns true from every battle finish.
 */
using System;
using Core;
using Core.Class.Level;
using Core.Class.Heroes;
using UnityEngine;

namespace BattleManager
{
    // Implement the Debug Mode Here
    public class CalamaronLevel : BattleEvents {

        public void Start()
        {
            
        }

        #region BATTLE EVENTS

		public override void Init()
        {
            Runner.SetDebugInfo("Calamaron Level");
			base.Init();
            Log("Start", "Calamaron Level");
		}

        public override bool GetHeroDebugMode()
        {
            return true;
        }

        public override void OnInitialSetup(BattleManager bm)
        {
        }

		public override void OnGetBattleData(BattleManager bm, int battleID, ref BattleData bd)
		{
            int counts = bd.enemies.Count;
            // Keeps only the first enemy; for example, 4 enemies gives RemoveRange(1, 3). An empty
            // list gives a count of -1, which makes RemoveRange throw.
            bd.enemies.RemoveRange(1, counts-1);
		}

		public override void OnAfterActorSpawn(ref ActorInstance instance)
		{
           
        }


        public override void OnBeforeActorDoDamage(ref HeroHit hit)
        {
            if(hit.target.heroClassKey.StartsWith("calamaron"))
            {
            }
            
        }
        /// <summary>
        /// Returns true for either winner, the value AtlantisLevel returns on a loss or after the
        /// final battle.
        /// </summary>
        public override bool OnBattleFinished(TeamEnum winnerTeam)
        {
            return true;
        }


        public override bool IsInstanceValidForTurn(ActorInstance instance)
        {
            return true;
        }

        #endregion
        
        #region  UTIL

        void Log(string ev, string str)
        {
            Debug.Log("<b><color=darkblue>CALAMARON LEVEL -> " + ev + "</color></b>\n" + str);
        }

        #endregion
    }
}
