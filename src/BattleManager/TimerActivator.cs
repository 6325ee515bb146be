/*
 * Hides the linked object as soon as the component starts, then a coroutine waits delayStart
 * scaled seconds and shows it again. With no linked object assigned, nothing is hidden or
 * scheduled.
 */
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
            if (linkObject)
            {
                linkObject.gameObject.SetActive(false);
                StartCoroutine(iSpawn(linkObject));
            }
        }

        IEnumerator iSpawn(GameObject instance)
        {
            yield return new WaitForSeconds(delayStart);
            instance.SetActive(true);
            yield break;
        }
    }
}
