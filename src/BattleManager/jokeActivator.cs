/*
 * Like ObjectsActivator, but only an object tagged GameController fires the trigger, and null
 * entries are skipped. Each listed jokeInstance is hidden at start and then, once, activated
 * through Init after its own delay.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Simulation;

namespace BattleManager
{

    [DisallowMultipleComponent]
    [AddComponentMenu("[ PeltaVex ]/BattleManager/JokeActivator")]
    public class jokeActivator : MonoBehaviour
    {
        //-------------------------------------
        //-- VARIABLES
        [Header("Lista de bromas")]
        public jokeInstance[] jokesList; //lista de bromas a mostrar

        //-------------------------------------
        //-- CORE

        //setup jokes
        private void Start()
        {
            foreach (jokeInstance ji in jokesList)
            {
                if (ji != null)
                {
                    ji.gameObject.SetActive(false);
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag != "GameController") return;
            Collider c = GetComponent<Collider>();
            // The collider is disabled on the first qualifying entry, so later entries cannot
            // start the jokes again.
            c.enabled = false; //force single execution

            foreach (jokeInstance ji in jokesList)
            {
                if (ji == null) continue;
                // Each joke has its own coroutine, so all delays count from this moment in
                // parallel.
                StartCoroutine(iSpawn(ji));
            }
        }


        IEnumerator iSpawn(jokeInstance instance)
        {
            yield return new WaitForSeconds(instance.delayStart);

            instance.Init();
        }
    }
}
