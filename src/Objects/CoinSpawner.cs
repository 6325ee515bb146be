using System.Collections;
using UnityEngine;

using Core;

namespace Objects
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Objects/CoinSpawner")]
    public class coinSpawner : MonoBehaviour
    {
        /// <summary>
        /// Objeto base a clonar
        /// </summary>
        [Tooltip("Objeto base a clonar")]
        public coin baseInstance;

        [Tooltip("Sonido de las monedas al caer")]
        public AudioClip sndDrop;

        [Tooltip("Sonido de las monedas viajando")]
        public AudioClip sndTravel;

        private int uid;

        /// <summary>
        /// Valor que se añade al marcador
        /// </summary>
        [Tooltip("Valor que se añade al marcador")]
        public int value = 16;

        /// <summary>
        /// Número de instancias de monedas que se ven
        /// </summary>
        [Tooltip("Número de instancias de monedas que se ven")]
        public int numCoins = 1;

        /// <summary>
        /// Tiempo entre monedas y monedas
        /// </summary>
        [Tooltip("Tiempo entre monedas y monedas")]
        public float timeOffset = 0.25f;

        private void Start()
        {
            uid = App.getNID();
            // The template stays hidden, and clones are switched on one by one as they spawn.
            baseInstance.gameObject.SetActive(false);
            StartCoroutine(spawnInstances(timeOffset));
        }

        /// <summary>
        /// One visible coin per point of value, kept between 1 and 8. For example, a value of 20
        /// shows 8 coins, and each coin carries the full value of 20.
        /// </summary>
        public void Setup(int _value, UI.HUDCoinCounter hc)
        {
            value = _value;
            // Set on the template so every clone gets the HUD attractor. Setup must therefore run
            // before Start spawns the coins.
            baseInstance.attractor = hc;

            numCoins = _value;
            if (numCoins > 8)
            {
                numCoins = 8;
            }
            if (numCoins < 1)
            {
                numCoins = 1;
            }
        }

        private IEnumerator spawnInstances(float t)
        {
            App.PlaySound(sndDrop, 0.5f);
            yield return new WaitForSeconds(t);

            for (var i = 0; i < numCoins; i++)
            {
                Vector3 np = new Vector3();
                // Each coin starts 0.25 units further along X and Z and 0.5 units higher than the
                // one before, all at least 4 units above the spawner.
                np.x = transform.position.x + i * 0.25f;
                np.y = transform.position.y + i * 0.5f + 4f;
                np.z = transform.position.z + i * 0.25f;
                var newCoin = Instantiate(baseInstance, np, transform.rotation);
                newCoin.transform.parent = transform;
                newCoin.spawnUID = uid;
                newCoin.spawnValue = value;
                newCoin.gameObject.SetActive(true);
                yield return new WaitForSeconds(t);
            }

            App.PlaySound(sndTravel, 0.5f);
            // The spawner and its coin children are destroyed after 5 s, or once the last coin has
            // had its attraction time and its flight (at most 0.75 s), so every coin is credited.
            Destroy(gameObject, Mathf.Max(5f, baseInstance.attractorTime + 1f));
        }
    }
}
