/*
 * Moves a spawned effect to a fixed world position and rotation, but only in the scene named by
 * levelName. An empty name never matches.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Class.Heroes;
using UI;
namespace BattleManager {

	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-LevelTransform")]
	public class FXPluginLevelTransform : FXPluginBase
    {
        public string levelName;
        public UnityEngine.Vector3 newPosition;
        public UnityEngine.Vector3 newRotation;
        public UnityEngine.Renderer linked;

        /// <summary>
        /// In the matching scene (exact name), hides the linked renderer until repositioning is
        /// done.
        /// </summary>
        public void Awake() {
            string curLevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (levelName.Length <= 0 || curLevel.CompareTo(levelName) != 0)
                return;

            if (linked != null)
            {
                linked.enabled = false;
            }
        }

        public override void applyPostSpawn(FXNode source)
		{
            string curLevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            // This match ignores case, unlike the one in Awake.
            if (levelName.Length <= 0 || string.Compare(levelName, curLevel, true) != 0)
                return;

            StartCoroutine(iReposition());
            UnityEngine.Debug.Log("FX-Plugin-LevelTransform Apply Special Scene:" + curLevel);
		}

        /// <summary>
        /// The pose is forced through the end of the frame and for 15 more frames; only then is the
        /// linked renderer shown, so it never appears at the old spot.
        /// </summary>
        IEnumerator iReposition()
        {
            transform.position = newPosition;
            transform.eulerAngles = newRotation;
            yield return new UnityEngine.WaitForEndOfFrame();
            for(int i = 0; i < 15; i++)
            {
                transform.position = newPosition;
                transform.eulerAngles = newRotation;
                yield return null;
            }

            if (linked != null)
            {
                linked.enabled = true;
            }
            yield break;            
        }
	}
}
