/*
 * Shows a set of hidden objects when any collider enters its trigger. The trigger works once,
 * because its collider is switched off. Each object calls Init after its own delayStart.
 */
using UnityEngine;
using System.Collections;


namespace BattleManager
{
    [DisallowMultipleComponent]
    [AddComponentMenu( "[ PeltaVex ]/BattleManager/ObjectsActivator" )]
    public class ObjectsActivator : MonoBehaviour
    {
        //-------------------------------------
        //-- VARIABLES
        [Header("Lista de objetos")]
        public jokeInstance[] objectsList;
        //-------------------------------------
        //-- CORE

        //setup objects
        private void Start()
        {
            // All listed objects start hidden until the trigger fires.
            foreach (jokeInstance ji in objectsList)
            {
                ji.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// There is no tag check here, so any collider entering the trigger fires it.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            
            Collider c = GetComponent<Collider>();
            c.enabled = false; //force single execution

            foreach (jokeInstance ji in objectsList)
            {
                StartCoroutine(iSpawn(ji));
            }
        }


        IEnumerator iSpawn(jokeInstance instance)
        {
            // Each object has its own coroutine, so their delays run in parallel from the moment
            // of entry, not one after another.
            yield return new WaitForSeconds(instance.delayStart);

            instance.Init();
        }
    }
}
