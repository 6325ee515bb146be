/*
 * Adjusts each actor as it spawns, using saved tower state. Heroes are matched by UID and enemies
 * by spawn index, and actors without a record are left unchanged. The record's percentage scales
 * HP, and saved cooldowns are applied to skills.
 */
using Core;
using Core.Class.Heroes;
using BattleManager;

using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

using Assets.Core.Class.Tower;

public class TowerLevel : BattleEvents
{
    public override void OnBeforeActorSpawn( ref BattleManager.ActorInstance instance )
    {
        Tower.Data tower = App.getTower();
        Tower.TowerHeroInfo towerInfo = null;

        if (tower == null)
            return;


        // HP is scaled by the record's percentage, so 800 HP with a saved hp of 25 becomes 200.
        if (instance.teamID == TeamEnum.heroes)
        {
            if (tower.heroes == null)
                return;

            string id = instance.UID;

            if (!tower.heroes.TryGetValue(id, out towerInfo))
                return;
        }
        else if (instance.teamID == TeamEnum.enemies)
        {
            if (tower.enemies == null)
                return;

            // Records come from the enemies list by spawn index, and a missing entry leaves the
            // enemy unchanged.
            var record = tower.enemies.TryGetValue(instance.index);

            if (record == null)
                return;

            towerInfo = record.Clone(); // we need to clone for avoid mess-up with cooldowns in the next battle
            
            tower.enemies[instance.index] = null; // this clear all cooldown..
        }


        // change basic actor stats
        instance.stats.HP = instance.stats.HP * towerInfo.hp / 100f;


        // update all cooldowns
        int[] idArray = towerInfo.coolDowns;

        if (idArray == null)
            return;
            
        // Array slot id maps to skill id+1, so slot 0 changes skill 1. Slots holding -1 are
        // skipped.
        for (int id = 0; id < idArray.Length; id++)
        {
            HeroSkill data = instance.stats.TryGetSkill(id+1);

            if (data != null)
            {
                // -1.. the default value is -1.. 
                if (idArray[id] != -1)
                    data.changeRuntimeCoolDown(  idArray[id] );
            }
        }
    }
}
