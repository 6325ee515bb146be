namespace Core
{
	/// <summary>
	/// Common UI and gameplay sounds. AudioCache maps each one to its clip.
	/// </summary>
	public enum AudioCommon
	{
		sfx_shw_ui_select_attack,
		sfx_shw_ui_general_click,
		sfx_shw_gp_enemy_appear,
		sfx_shw_gp_enemy_stun,
		sfx_shw_gp_enemy_onfire,
		sfx_shw_gp_hero_steps,
		sfx_shw_gp_coins_drop,
		sfx_shw_ui_close_click,
		sfx_shw_ui_light_click,
		sfx_shw_gp_enemy_dissolve,
		sfx_shw_gp_enemy_boing,
		sfx_shw_ui_tutorial,
		sfx_zmen_ui_card_particle,
		sfx_zmen_ui_power_click,
		ui_appear_panel,
		ui_back_click,
		ui_generic_click,
		ui_select_card,
		ui_spend_click
	}
}
