/*
 * Tosses a spawned coin with a random impulse and later pulls it into a HUD counter. Start applies
 * the impulse and, when an attractor is set and spawnUID is not 0, starts AttractionMode. For
 * attractorTime seconds that coroutine only caps the speed at maxVelocity. It then turns off
 * gravity and the sphere collider and pushes the body toward attractor.worldPosition each frame,
 * scaled by attractorPower, until the coin is within 8 units or 0.75 s have passed. At that point
 * the coin is scheduled for destruction and its spawnUID and spawnValue are reported to the
 * attractor.
 */
using System.Collections;
using UnityEngine;

namespace Objects
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Objects/Coin")]
    public class coin : MonoBehaviour
    {
        public UI.HUDCoinCounter attractor;

        /// <summary>
        /// Vector de fuerza aplicado a la creación de una moneda
        /// </summary>
        public Vector3 force = new Vector3(1f, 0, 1f);

        /// <summary>
        /// Tiempo de disipación (o atracción) de la moneda al HUD
        /// </summary>
        [Range(1f, 10f)]
        public float attractorTime = 5f;

        [Range(1f, 512f)]
        public float attractorPower = 150f;

        [Range(1f, 64f)]
        public float maxVelocity = 32f;

        [HideInInspector]
        public int spawnUID = 0;
        [HideInInspector]
        public int spawnValue = 0;

        private Rigidbody rb;

        private void Start()
        {
            rb = GetComponent<Rigidbody>();
            if (rb == null)
                return;

            // The horizontal components are symmetric around zero, while the vertical one stays
            // between 75% and 100% of force.y. With the default force.y of 0 the toss is flat.
            rb.AddForce(new Vector3(
                Random.Range(-force.x, force.x),
                Random.Range(force.y * 0.75f, force.y),
                Random.Range(-force.z, force.z)), ForceMode.Impulse);
            
            if (attractor == null)
                return;

            // A spawnUID of 0 marks a coin whose spawner never assigned one. It still gets its
            // toss but is never attracted or credited.
            if (spawnUID == 0)
            {
                Debug.LogWarningFormat("<b>No se ha definido el spawnUID para el objeto 'coin': {0}</b>\nCancelando ítem.", transform.parent == null ? "?" : transform.parent.name);
                return;
            }

            StartCoroutine(AttractionMode(attractorTime));
        }

        private IEnumerator AttractionMode(float t)
        {
            var lifeTime = 0f;

            var ct = 0f;
            if (rb)
            {
                while (ct < t)
                {
                    ct += Time.deltaTime;
                    // Limit velocity
                    rb.velocity = Vector3.ClampMagnitude(rb.velocity, maxVelocity);

                    yield return null;
                }

                rb.useGravity = false;
                SphereCollider sph = GetComponent<SphereCollider>();
                if (sph)
                {
                    sph.enabled = false;
                }

                while (true)
                {
                    lifeTime += Time.deltaTime;
                    var distance = Vector3.Distance(attractor.worldPosition, transform.position);
                    var v = (Vector3.Normalize(attractor.worldPosition - transform.position) * ((1f / distance) * distance)) * attractorPower;
                    rb.AddForce(v);

                    if (distance < 8 || lifeTime > 0.75f)
                    {
                        Destroy(gameObject, 0.1f);
                        attractor.onCoinReceived(spawnUID, spawnValue, true);
                        break;
                    }

                    yield return null;
                }
            }

            yield return null;
        }
    }
}
