/*
 * Base plugin with empty hooks for stat changes, post-attack and post-spawn; subclasses override
 * only the hooks they need.
 */
using UnityEngine;
using Core.Class.Heroes;

namespace BattleManager
{
    public class FXPluginBase : MonoBehaviour
    {
        public virtual void applyStats(HeroSkill skill, ref HeroStats stats)
        {
            
        }
        public virtual void applyPostAttack(HeroHit hit)
        {

        }
        public virtual void applyPostSpawn(FXNode source)
        {

        }
    }
}
