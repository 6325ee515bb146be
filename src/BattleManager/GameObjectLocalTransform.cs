/*
 * Pins this object to a fixed position, rotation and scale, but only when the active scene's name
 * matches levelName. Optionally, the current battle must also be the last one. Start decides once
 * whether to apply; after that, Update rewrites the transform every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

 namespace BattleManager
{
    /// <summary>
    /// Representa una configuración local de Transform basada en una escena.
    /// </summary>
    [AddComponentMenu("[ PeltaVex ]/GameObject/LevelTransform")]
    public class GameObjectLocalTransform : MonoBehaviour
    {

        public string levelName;
        public bool onlyLastBattle;
        public Vector3 newPosition;
        public Vector3 newRotation;
        public Vector3 newScale = Vector3.one;

        bool doApply = false;

        public void Awake()
        {
            doApply = false;
        }

        public void Start()
        {

            // Apply Settings
            string name = SceneManager.GetActiveScene().name;
            // An empty levelName never applies. With onlyLastBattle set, the override also needs a
            // BattleManager in the scene that reports the last battle.
            if (levelName.Length > 0)
            {
                if( levelName.CompareTo(name) == 0 )
                {
                    doApply = true;
                    if (onlyLastBattle)
                    {
                        doApply = false;
                        // && is_last_battle
                        BattleManager battleManager = BattleManager.getSceneInstance();
                        if (battleManager != null)
                        {
                            if(battleManager.isLastBattle())
                            {
                                doApply = true;
                                Debug.Log("LAST BATTLE");
                            }
                        }
                    }
                }
            }

            if(doApply)
            {
                Debug.Log("GameObjectLocalTransform Apply Special Scene:" + name);
            }
        }

        public void Update()
        {
            if (!this.doApply)
                return;

            // Written every frame, so the world position, rotation and scale override any other
            // movement of this object. newPosition is used as a world position.
            this.transform.position = newPosition;
            this.transform.eulerAngles = newRotation;
            
            this.transform.localScale = newScale;
        }

    }

}
