/*
 * Shows an object that was hidden in the scene and plays its spawn sound after soundDelay. If
 * lifeTime is set, the object is also destroyed after that many seconds.
 */
using UnityEngine;
using Core;
using Core.Simulation;

namespace BattleManager
{
    [DisallowMultipleComponent]
    [AddComponentMenu("[ PeltaVex ]/BattleManager/JokeInstance")]
    public class jokeInstance : MonoBehaviour
    {
        [Range(0f, 16.0f)]
        public float delayStart = 0f; //delay de inicio

        [Range(0f, 32.0f)]
        public float lifeTime = 0f;

        [Header("Sound")]
        public AudioClip soundSpawn;
        [Range(0f, 16.0f)]
        public float soundDelay = 0f;

        public void Init()
        {
            gameObject.SetActive(true);
            if (soundSpawn)
            {
                App.PlaySound(soundSpawn, soundDelay);
            }

            // A lifeTime of 0 keeps the object forever. Any positive value destroys the GameObject
            // that many seconds after Init.
            if (lifeTime > 0.0001f)
            {
                Destroy(gameObject, lifeTime);
            }
        }
    }

}
