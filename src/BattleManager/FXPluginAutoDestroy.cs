/*
 * After spawning, schedules its own GameObject for destruction after timeOut seconds.
 */
using Core.Class.Heroes;
using UnityEngine;
namespace BattleManager
{
    public class FXPluginAutoDestroy : FXPluginBase
    {
        [Range(0.1f, 10)]
        [Tooltip("Tiempo para la autodestruccion del objeto")]
        public float timeOut = 10;
        public override void applyPostSpawn(FXNode source)
        {
            base.applyPostSpawn(source);
            Destroy(gameObject, timeOut);
        }
    }
}
