/*
 * Groups the settings each FXNode holds as config: FXNode reads attachOnStart and sndSpawn, the
 * subclasses pass damageClass into attacks, and some also pass fatalityFX, while FXOdin uses
 * autoDestroyTimeOut.
 */
using UnityEngine;
namespace BattleManager {


    [System.Serializable]
    public class FXCommon {
        public bool debug;



        [Tooltip("¿El nodo se ata directamente al padre al crearse?")]
        public bool attachOnStart;
        [Tooltip("¿El nodo se destruye al morir el ActorInstance padre? Se usa por ejemplo en los sistemas de particulas atados(hotgirl,...)")]
        public bool destroyOnDead;

        [Tooltip("Tipo de daño (ID - animación)")]
        public DamageClass damageClass;

        [Tooltip("Al impactar, espera un tiempo antes de continuar con el siguiente turno")]
        [Range(0f,5f)]
        public float nextTurnDelay;

        [Tooltip("¿Tiene un fatality asociado?")]
        public FatalityFX fatalityFX;

        [Tooltip("Sonido que realiza al spawnear")]
        public AudioClip sndSpawn;
        /// <summary>
        /// FXOdin passes this to Destroy as the delay in seconds once its sequence ends.
        /// </summary>
        [Tooltip("Tiempo máximo para destruirse despues de realizar el efecto (No se aplica en FX-Base)"),Range(0.1f, 10)]
        public float autoDestroyTimeOut = 2.0f;
    }
}
