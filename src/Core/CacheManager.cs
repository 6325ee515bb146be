/*
 * Caches prefabs loaded through VResources by name. Names are added with AddItem. Preload seeds a
 * dictionary entry for each non-empty name, then a coroutine loads one prefab per frame and
 * creates an inactive clone under this object. isLoaded reports true only when that coroutine has
 * finished. GetResource and Instantiate load on demand, so they work before or without Preload.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Core
{

    [AddComponentMenu("[ PeltaVex ]/BattleManager/CacheManager", 4)]
    [System.Serializable]
    public class CacheManager : MonoBehaviour
    {
        public List<string> listArray;
        /// <summary>
        /// Maps each name to its loaded prefab. A null value means the prefab is not loaded yet, or
        /// its load failed.
        /// </summary>
        Dictionary<string, GameObject> ListDictionary;
        bool preloaded;

        //-------------------------------------
        //-- CORE
        public void Start()
        {
            preloaded = false;
        }

        public bool isLoaded()
        {
            return preloaded;
        }

        public void AddItem(string name)
        {
            // Linear scan keeps names unique in the list, so Preload sees each key once.
            for (int i = 0; i < listArray.Count; i++)
            {
                if (listArray[i] == name)
                {
                    //no need
                    return;
                }
            }

            listArray.Add(name);
        }

        public void Preload()
        {
            if (ListDictionary == null)
            {
                ListDictionary = new Dictionary<string, GameObject>();
            }

            //preload empty dictionary
            for (int i = 0; i < listArray.Count; i++)
            {
                string key = listArray[i];
                // Empty names are skipped, so they never become dictionary keys.
                if (key.CompareTo(string.Empty) == 0)
                {
                    continue;
                }
                // Keys already present, from an earlier Preload or an on-demand load, are kept as
                // they are.
                if (!ListDictionary.ContainsKey(key)) ListDictionary.Add(key, null);
            }

            // Loading runs over several frames. Callers should poll isLoaded before relying on the
            // preload being complete.
            StartCoroutine(iPreload());
        }

        IEnumerator iPreload()
        {
            // The keys are copied because PreloadResource writes into the dictionary while the
            // loop is running, which would break an enumerator over Keys.
            List<string> keys = new List<string>(ListDictionary.Keys);

            foreach (string key in keys)
            {
                // A name that fails to load is skipped. Its entry stays null, so a later request
                // tries the load again.
                GameObject go = PreloadResource(key);
                if (go == null) continue;
                try
                {
                    //deploy object
                    GameObject clone = Instantiate(ListDictionary[key]) as GameObject;
                    clone.transform.SetParent(transform);
                    clone.SetActive(false);
                }
                catch (System.Exception e)
                {
                    Debug.LogErrorFormat("<b>Error instanciando item</b> - " + key + "\nInfo:" + e.ToString());
                }
                // One prefab is processed per frame.
                yield return null;
            }

            preloaded = true;
        }

        public GameObject Instantiate(string key)
        {
            if (key == null) return null;

            GameObject go = GetResource(key);
            if (go == null) return null;

            // Passing a GameObject calls UnityEngine.Object.Instantiate, not this string overload,
            // so a new copy of the cached prefab is returned.
            return Instantiate(go) as GameObject;
        }

        public GameObject GetResource(string key)
        {
            if (key == null) return null;

            GameObject go = null;
            // Loads the prefab into the cache if needed, then reads it back. A failed load leaves
            // no prefab to return, so the result is null.
            PreloadResource(key);

            if (ListDictionary.TryGetValue(key, out go))
            {
                return go;
            }

            return null;
        }

        public GameObject PreloadResource(string key)
        {
            if (ListDictionary == null)
            {
                ListDictionary = new Dictionary<string, GameObject>();
            }

            GameObject go = null;

            // Loads when the key is missing or still holds null, so the placeholders seeded by
            // Preload are filled here.
            if (!ListDictionary.TryGetValue(key, out go) || go == null)
            {
                //load item
                go = VResources.Load<GameObject>(key);
                if (go == null)
                {
                    Debug.LogWarningFormat("<b>CacheManager</b> Error loading resource.\n{0}", key);
                    return null;
                }

                //save in dictionary
                ListDictionary[key] = go as GameObject;
            }

            // Reads the entry back from the dictionary, so the return value is always the cached
            // prefab.
            if (!ListDictionary.TryGetValue(key, out go) || go == null)
            {
                Debug.LogWarningFormat("<b>CacheManager</b> Error loading resource.\n{0}", key);
                return null;
            }

            return go;
        }
    }

}
