/*
 * Loads a fixed set of sound clips into a dictionary keyed by AudioCommon, so later lookups are
 * plain dictionary reads. cache() must run before Get, because Get reads clips and clips is null
 * until cache() builds it. Get returns null for any id that cache() did not register.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class AudioCache
    {
        /// <summary>
        /// Null until cache() runs. Each call to cache() replaces it with a new dictionary and
        /// drops the entries loaded before.
        /// </summary>
        public Dictionary<AudioCommon, AudioClip> clips;

        public AudioCache()
        {
        }

        public void cache()
        {
            clips = new Dictionary<AudioCommon, AudioClip>();

            // Every path below is this root plus a clip name, such as root +
            // "sfx_shw_ui_general_click". Entries in the second group add a "ui/" subfolder to the
            // root.
            string audioRootPath = Constants.ASSET_DOWNLOAD_PATH + "/audio/";
            
            // In those cases we use the resource as a prefab, because the script require no repetition sound too close
            clips[AudioCommon.sfx_shw_ui_select_attack] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_ui_select_attack");
            clips[AudioCommon.sfx_shw_ui_general_click] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_ui_general_click");
            clips[AudioCommon.sfx_shw_gp_enemy_appear] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_enemy_appear");
            clips[AudioCommon.sfx_shw_gp_enemy_stun] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_enemy_stun");
            clips[AudioCommon.sfx_shw_gp_enemy_onfire] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_enemy_onfire");
            // Only the hero steps clip is loaded through LoadFromBundle; every other entry uses
            // Load.
            clips[AudioCommon.sfx_shw_gp_hero_steps] = VResources.LoadFromBundle<AudioClip>(audioRootPath+"sfx_shw_gp_hero_steps");
            clips[AudioCommon.sfx_shw_gp_coins_drop] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_coins_drop");
            clips[AudioCommon.sfx_shw_ui_close_click] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_ui_close_click");
            clips[AudioCommon.sfx_shw_ui_light_click] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_ui_light_click");
            clips[AudioCommon.sfx_shw_gp_enemy_dissolve] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_enemy_dissolve");
            // The id and the file name differ here: this entry loads the file whose name ends in
            // "boing1".
            clips[AudioCommon.sfx_shw_gp_enemy_boing] = VResources.Load<AudioClip>(audioRootPath+"sfx_shw_gp_enemy_boing1");
            
            // In those cases we use the resource as an object and handle repetition internally
            clips[AudioCommon.sfx_shw_ui_tutorial] = VResources.Load<AudioClip>(audioRootPath + "ui/sfx_shw_ui_tutorial");
            clips[AudioCommon.sfx_zmen_ui_card_particle] = VResources.Load<AudioClip>(audioRootPath + "ui/sfx_zmen_ui_card_particle");
            clips[AudioCommon.sfx_zmen_ui_power_click] = VResources.Load<AudioClip>(audioRootPath + "ui/sfx_zmen_ui_power_click");
            clips[AudioCommon.ui_appear_panel] = VResources.Load<AudioClip>(audioRootPath + "ui/ui_appear_panel");
            clips[AudioCommon.ui_back_click] = VResources.Load<AudioClip>(audioRootPath + "ui/ui_back_click");
            clips[AudioCommon.ui_generic_click] = VResources.Load<AudioClip>(audioRootPath + "ui/ui_generic_click");
            clips[AudioCommon.ui_select_card] = VResources.Load<AudioClip>(audioRootPath + "ui/ui_select_card");
            clips[AudioCommon.ui_spend_click] = VResources.Load<AudioClip>(audioRootPath + "ui/ui_spend_click");
        }

        /// <summary>
        /// Returns the clip that cache() stored for this id. It returns null when the id was never
        /// added or when its load produced null.
        /// </summary>
        public AudioClip Get(AudioCommon clipID)
        {
            AudioClip result = null;

            if (clips.TryGetValue(clipID, out result))
                return result;
            
            return null;
        }

    }
}
