/*
 * Only when the source's caster is on the enemy team, forces Object to a fixed local position and
 * rotation. The values are set at once, again at the end of the frame and then every frame for 15
 * more frames, so other movement in that span is overwritten.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Class.Heroes;
using UI;
namespace BattleManager {

	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-EnemyTransform")]
	public class FXPluginEnemyTransform : FXPluginBase
    {
        public string levelName;
        public UnityEngine.Vector3 newPosition;
        public UnityEngine.Vector3 newRotation;
        public UnityEngine.Transform Object;

		public override void applyPostSpawn(FXNode source)
		{
            StartCoroutine(iReposition(source));
		}

        IEnumerator iReposition(FXNode source)
        {
            if(source.parentActor.teamID == TeamEnum.enemies)
            {
                Object.transform.localPosition = newPosition;
                Object.transform.localEulerAngles = newRotation;
                yield return new UnityEngine.WaitForEndOfFrame();
                for(int i = 0; i < 15; i++)
                {
                    Object.transform.localPosition = newPosition;
                    Object.transform.localEulerAngles = newRotation;
                    yield return null;
                }
            }
            yield break;            
        }
	}
}
