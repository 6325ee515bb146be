using UnityEngine;
using System.Collections;
using Core;

namespace BattleManager
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/TimerActivator")]
    [DisallowMultipleComponent]
    public class TimerActivator : MonoBehaviour
    {
        [Header("Lista de objetos")]
        public GameObject linkObject;
        public float delayStart;

        void Start()
        {
            if (gameObject)
            {
                gameObject.gameObject.SetActive(false);
                StartCoroutine(iSpawn(gameObject));
            }
        }

        IEnumerator iSpawn(GameObject instance)
        {
            yield return new WaitForSeconds(delayStart);
            gameObject.SetActive(true);
            yield break;
        }
    }
}
