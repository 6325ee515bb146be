/*
 * Builds a fixed catalogue of battle effects, buffs and nerfs, each with an ID, a name, a numeric
 * value and a buff flag, and links each to a HUD sprite. HeroEffectsList fills a dictionary from a
 * hard-coded table in its constructor. It then loads every sprite in one Resources folder and
 * attaches each sprite to the definition whose name matches the sprite's name. Lookups go through
 * the indexer by HeroEffectID. A static helper tells which effect IDs stack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Class.Heroes
{
	/// <summary>
	/// All fields are set once in the constructor and only read through getters, except spriteRef,
	/// which HeroEffectsList assigns after matching sprite names.
	/// </summary>
	[System.Serializable]
	public class HeroEffectDef
	{
		private HeroEffectID mId;
		private string mName;
		private float mValue;
		private bool mIsBuff;
		public Sprite spriteRef;

		public HeroEffectDef(HeroEffectID _id, string _name, float _value, bool _isBuff)
		{
			mId = _id;
			mName = _name;
			mValue = _value;
			mIsBuff = _isBuff;
			spriteRef = null;
		}

		public string GetName() { return mName; }
		public HeroEffectID GetID() { return mId; }
		public float GetValue() { return mValue; }
		public bool IsBuff() { return mIsBuff; }
	}

	[System.Serializable]
	public class HeroEffectsList
	{
		/// <summary>
		/// Keyed by HeroEffectID; Dictionary.Add throws on a repeated key, so each ID may appear
		/// only once in the table below.
		/// </summary>
		private Dictionary<HeroEffectID, HeroEffectDef> _list;

		/*  Para cargar iconos  */
		private Sprite[] spriteList;
		public HeroEffectsList(string json)
		{
			_list = new Dictionary<HeroEffectID, HeroEffectDef>();
			// Each entry's name string is also the sprite lookup key, so a name must match its
			// sprite asset's name (case ignored) or that effect gets no icon. The table holds 13
			// buffs (flag true) and 11 nerfs (flag false).
			_list.Add(HeroEffectID.buff_revenge            , new HeroEffectDef(HeroEffectID.buff_revenge           , "buff_revenge"            , 50f , true));
			_list.Add(HeroEffectID.buff_attack             , new HeroEffectDef(HeroEffectID.buff_attack            , "buff_attack"             , 50f , true));
			_list.Add(HeroEffectID.buff_regeneration       , new HeroEffectDef(HeroEffectID.buff_regeneration      , "buff_regeneration"       , 15f , true));
			_list.Add(HeroEffectID.buff_CRI_rate           , new HeroEffectDef(HeroEffectID.buff_CRI_rate          , "buff_CRI_rate"           , 15f , true));
			_list.Add(HeroEffectID.buff_brand              , new HeroEffectDef(HeroEffectID.buff_brand             , "buff_brand"              , 10f , true));
			_list.Add(HeroEffectID.buff_counterattack      , new HeroEffectDef(HeroEffectID.buff_counterattack     , "buff_counterattack"      , 100f, true));
			_list.Add(HeroEffectID.buff_endure             , new HeroEffectDef(HeroEffectID.buff_endure            , "buff_endure"             , 100f, true));
			_list.Add(HeroEffectID.buff_CRI_protection     , new HeroEffectDef(HeroEffectID.buff_CRI_protection    , "buff_CRI_protection"     , 50f , true));
			_list.Add(HeroEffectID.buff_defense            , new HeroEffectDef(HeroEffectID.buff_defense           , "buff_defense"            , 50f , true));
			_list.Add(HeroEffectID.buff_speed              , new HeroEffectDef(HeroEffectID.buff_speed             , "buff_speed"              , 33f , true));
			_list.Add(HeroEffectID.buff_invincibility      , new HeroEffectDef(HeroEffectID.buff_invincibility     , "buff_invincibility"      , 100f, true));
			_list.Add(HeroEffectID.buff_reflect            , new HeroEffectDef(HeroEffectID.buff_reflect           , "buff_reflect"            , 33f , true));
			_list.Add(HeroEffectID.buff_immunity           , new HeroEffectDef(HeroEffectID.buff_immunity          , "buff_immunity"           , 100f, true));
			_list.Add(HeroEffectID.nerf_attack             , new HeroEffectDef(HeroEffectID.nerf_attack            , "nerf_attack"             , 50f , false));
			_list.Add(HeroEffectID.nerf_defense            , new HeroEffectDef(HeroEffectID.nerf_defense           , "nerf_defense"            , 50f , false));
			_list.Add(HeroEffectID.nerf_speed              , new HeroEffectDef(HeroEffectID.nerf_speed             , "nerf_speed"              , 33f , false));
			_list.Add(HeroEffectID.nerf_autodamage         , new HeroEffectDef(HeroEffectID.nerf_autodamage        , "nerf_autodamage"         , 5f  , false));
			_list.Add(HeroEffectID.nerf_stun               , new HeroEffectDef(HeroEffectID.nerf_stun              , "nerf_stun"               , 100f, false));
			_list.Add(HeroEffectID.nerf_provoke            , new HeroEffectDef(HeroEffectID.nerf_provoke           , "nerf_provoke"            , 100f, false));
			_list.Add(HeroEffectID.nerf_unrecoverable      , new HeroEffectDef(HeroEffectID.nerf_unrecoverable     , "nerf_unrecoverable"      , 100f, false));
			_list.Add(HeroEffectID.nerf_buffs              , new HeroEffectDef(HeroEffectID.nerf_buffs             , "nerf_buffs"              , 100f, false));
			_list.Add(HeroEffectID.nerf_minime             , new HeroEffectDef(HeroEffectID.nerf_minime            , "nerf_minime"             , 30f , false));
			_list.Add(HeroEffectID.nerf_weakened           , new HeroEffectDef(HeroEffectID.nerf_weakened          , "nerf_weakened"           , 25f , false));
			_list.Add(HeroEffectID.nerf_silence            , new HeroEffectDef(HeroEffectID.nerf_silence           , "nerf_silence"            , 100f, false));

			// If the folder holds no sprites, the array is empty and every spriteRef stays null.
			spriteList = Resources.LoadAll<Sprite>("UI/HUD/Effects");

			foreach (var sprite in spriteList)
			{
				foreach (var item in _list)
				{
					// Case-insensitive comparison, e.g. sprite "Buff_Attack" matches
					// "buff_attack". If several sprites match one name, the one latest in the
					// loaded array wins.
					if (string.Compare(item.Value.GetName(), sprite.name, true) == 0)
					{
						item.Value.spriteRef = sprite;
					}
				}
			}
		}

		/// <summary>
		/// An ID missing from the table yields null rather than an exception.
		/// </summary>
		public HeroEffectDef this[HeroEffectID keyID]
		{
			get
			{
				HeroEffectDef skillDef;
				_list.TryGetValue(keyID, out skillDef);
				return skillDef;
			}
		}

		/// <summary>
		/// Only self-damage and regeneration are reported as stacking; every other ID returns
		/// false.
		/// </summary>
		public static bool IsAcumulable(HeroEffectID id)
		{
			if (id == HeroEffectID.nerf_autodamage || id == HeroEffectID.buff_regeneration)
				return true;

			return false;
		}
	};
}
