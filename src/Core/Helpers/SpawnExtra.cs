/*
 * Carries inspector-editable settings with no behavior of its own. These are a start delay limited
 * to 0–60 seconds and an enemy override whose default string is "level". Level (1–50) and evolve
 * (0–1) overrides are each gated by a bool. It also holds mini-boss flags with a default scale of
 * 1.25 and a keepAngle option that is on by default.
 */
using BattleManager;
using Core;
using UnityEngine;

namespace Core.Helpers
{
    [AddComponentMenu("[ PeltaVex ]/Helpers/SpawnExtra")]
    [DisallowMultipleComponent]
    public class SpawnExtra : MonoBehaviour
    {
        [Range(0f, 60f)]
        [Tooltip("Tiempo de retraso para el inicio(Enemigos)")]
        public float timeDelay = 0f;
        [Tooltip("Sobreescribe el enemigo a utilizar. Usa 'level' para dejar el por defecto(Enemigos)")]
        public string overrideEnemy = "level";
        [Tooltip("Sobreescribe el nivel del enemigo a utilizar?. Usa 'enemyLevel' para establecer el nivel(Enemigos)")]
        public bool overrideLevel = false;
        [Range(1, 50)]
        public int enemyLevel = 1;
        [Tooltip("Sobreescribe el dato de evolucion del enemigo a utilizar?. Usa 'enemyEvolve' para establecer el dato de evolucion(Enemigos)")]
        public bool overrideEvolve = false;
        [Range(0, 1)]
        public int enemyEvolve = 0;
        [Header("MiniBoss")]
        public bool isMiniBoss = false;
        [Header("MiniBoss Mode 2")]
        public bool useMiniBossAnim2 = false;
        public float miniBossScale = 1.25f;
        [Tooltip("Mantiene el angulo de spawn del transform, en vez usar el predefinido. Tambien evita que se flipeen las coordenadas")]
        public bool keepAngle = true;
    }
}
