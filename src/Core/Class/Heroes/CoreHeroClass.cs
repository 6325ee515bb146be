/*
 * Holds the hero definition data read from JSON and the math that scales a hero's stats by level,
 * tier and evolution. HeroProperty groups a version entry with two maps of HeroDefinition:
 * playable variants keyed "name.substance", and templates keyed by hero name. HeroDefinition
 * spawns the actor prefab at prefabFullPath and loads skill sprites, textures and icons from paths
 * built on prefabFolder and the substance, so those fields and stats.sustance must be filled
 * before any asset call. calculateStats brings the stored stats back to tier 0, rescales them to
 * the target tier and level, applies evolution percentages, rounds them and sets each skill's
 * tier.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Core.Class.Heroes
{
	[System.Serializable]
	public class HeroesVersion
	{
		public string name;
		public string note;
	};

	/// <summary>
	/// Shape of the deserialized hero JSON; HeroList.Load reads sustances as the playable heroes
	/// and looks up templates by lowercase hero name.
	/// </summary>
	public class HeroProperty
	{
		public readonly HeroesVersion VERSION;
		public readonly Dictionary<string, HeroDefinition> sustances;
		public readonly Dictionary<string, HeroDefinition> templates;
	};

	[System.Serializable]
	public class HeroDefinition
	{
		public string key;
		public string name;
		public string prefabFolder;
		public string prefabFullPath;
		public bool isBoss;
		public bool isMinion;
		public bool showCard;
		public string type;
		public int tier;
		public HeroStats stats;
		public int[] useSkills;
		public string walkSound; /* FX sound name  (sin extension) */
		/// <summary>
		/// Only checked against null here: any non-null map makes canEvolve true and isBasic false.
		/// </summary>
		public Dictionary<string, int> evolve;

		/// <summary>
		/// These defaults hold only until HeroList.Load copies isBoss, isMinion and walkSound from
		/// the hero's template.
		/// </summary>
		public HeroDefinition()
		{
			isBoss = false;
			isMinion = false;
			showCard = false;
			walkSound = "steps";
		}

		//Devuelve el heroe en formato json para debugar
		public override string ToString()
		{
			return "HeroClass:" + JsonUtility.ToJson(this);
		}

		public string getSustanceName()
		{
			return Util.getSustanceKey(stats.sustance);
		}
		public bool canEvolve()
		{
			return evolve != null;
		}
		public bool isBasic()
		{
			return evolve == null && !isBoss;
		}
		/// <summary>
		/// Loads the prefab through VResources on every call; a null newName falls back to the
		/// prefab path as the object name.
		/// </summary>
		public ActorScript SpawnFromVResources(string newName)
		{
			GameObject go = GameObject.Instantiate(VResources.Load<GameObject>(prefabFullPath));
			if (go)
				go.name = newName ?? prefabFullPath;
			return go.GetComponent<ActorScript>();
		}

		/// <summary>
		/// Unlike SpawnFromVResources, this returns null when the cache yields no object, and the
		/// name is used as given with no fallback.
		/// </summary>
		public ActorScript Spawn(string newName, CacheManager cache)
		{
			GameObject go = cache.Instantiate(prefabFullPath);
			if (go != null)
			{
				go.name = newName;
				return go.GetComponent<ActorScript>();
			}
			return null;
		}





		/// <summary>
		/// Rewrites the stored stats in place as their tier-0 base, e.g. attack 200 with
		/// tierBaseFactor[tier] = 2 becomes 100; calling it twice divides twice.
		/// </summary>
		public void recalcBase()
		{
			GameConfig.Data config = App.getGameConfigData();
			var newStats = new HeroStats(this.stats);
			newStats *= (1f / (float)config.tierBaseFactor[this.tier]);
			this.stats = newStats;
		}

		//Permite calcular las estadisticas del heroe segun su lvl y tier
		public HeroStats calculateStats(int level, int newTier, int[] skillTiers = null, int evolveLevel = 0)
		{
			// Cargar datos de configuración	
			GameConfig.Data config = App.getGameConfigData();

			// Works on a new HeroStats built from the stored stats, and assigns back only that new
			// object.
			var newStats = new HeroStats(this.stats);

			newStats.evolveLevel = evolveLevel;

			// Convertir stats a tier-0
			newStats *= (1f / (float)config.tierBaseFactor[this.tier]);

			// Calculo del lvl
			float evolve = (float)Math.Pow(config.evolution[newTier], (level - 1));
			// Calculo del tier
			newStats *= (float)config.tierBaseFactor[newTier];
			//  stat = base * lvl * tier
			newStats *= evolve;

			// Each evolve level adds a percentage: evolveStats.attack 10 at evolveLevel 2 gives
			// attack × 1.2, while speed gets evolveStats.speed × level added instead of
			// multiplied.
			if (evolveLevel > 0)
			{
				// Missing evolveStats only logs; the level and tier scaling above still stands.
				if (stats.evolveStats == null)
				{
					Debug.Log("Evolved error: " + key);
				}
				else
				{				
					newStats.attack *= (1f + ((stats.evolveStats.attack * 0.01f) * evolveLevel));
					newStats.defense *= (1f + ((stats.evolveStats.defense * 0.01f) * evolveLevel));
					newStats.maxHP *= (1f + ((stats.evolveStats.maxHP * 0.01f) * evolveLevel));
					newStats.critical *= (1f + ((stats.evolveStats.critical * 0.01f) * evolveLevel));
					newStats.criticalBonus *= (1f + ((stats.evolveStats.criticalBonus * 0.01f) * evolveLevel));
					newStats.evade *= (1f + ((stats.evolveStats.evade * 0.01f) * evolveLevel));

					newStats.speed += (stats.evolveStats.speed * evolveLevel);
				}
			}

			//Se lo redondeamos a entero
			newStats.Round();

			//Para las estadisticas proporcionadas puede que vengan estas variables a null
			//Creo un array segun su tamaño para poder continuar
			if (skillTiers == null)
			{
				// With no tiers passed, every skill is computed at tier 0; a caller's array must
				// be at least as long as skills, since it is indexed by skill position.
				skillTiers = new int[newStats.skills.Length];
				for (int i = 0, n = skillTiers.Length; i < n; i++)
				{
					skillTiers[i] = 0;
				}
			}

			if (skillTiers != null)
			{
				for (int i = 0, n = newStats.skills.Length; i < n; i++)
				{
					// Null skill slots are left null rather than tiered.
					if ((newStats.skills[i] != null))
					{
						// Calculo de los skills
						newStats.skills[i] = newStats.skills[i].calculateTier(skillTiers[i]);
					}
				}
			}

			// Tier 0 caps at level 10, tier 2 at 20. Worked trace: attack 200 stored at tier 1
			// with factor 2 gives 100; target tier 2 with factor 3 gives 300; evolution[2] = 1.1
			// at level 3 multiplies by 1.1² for 363 before rounding.
			newStats.maxLevel = 10 + (newTier * 5);
			newStats.level = level;
			newStats.tier = newTier;
			// A freshly calculated hero starts at full health.
			newStats.HP = newStats.maxHP; /* Ponemos la vida al tope */

			return newStats;
		}






		/* Advierte de incongruencias en la config de los skills */
		public void CheckValidData()
		{
			// Stops at the first missing stats, skills list, skill or evolution table; evolution
			// rows whose four values are all zero only warn, and the scan goes on.
			string ErrorLine = "<b><color=yellow>HeroDefinition " + key + " Warning!</color></b>\n";
			if (stats == null)
			{
				Debug.LogWarningFormat("{0} No se ha encontrado 'stats'", ErrorLine);
				return;
			}

			if (stats.skills == null)
			{
				Debug.LogWarningFormat("{0} No se ha encontrado 'stats.skills'", ErrorLine);
				return;
			}

			for (int i = 0; i < stats.skills.Length; i++)
			{
				HeroSkill skill = Util.TryGetValue<HeroSkill>(stats.skills, i);
				if (skill == null)
				{
					Debug.LogWarningFormat("{0} No se ha encontrado 'stats.skills #{1}({2})'", ErrorLine, i, null);
					return;
				}

				if (skill.evolution == null)
				{
					Debug.LogWarningFormat("{0} No se ha encontrado 'stats.skills #{1}({2}) evolution'", ErrorLine, i, skill.key);
					return;
				}

				for (int e = 0; e < skill.evolution.Length; e++)
				{
					HeroSkillValues values = skill.evolution[e];
					if (values.power == 0 && values.chance == 0 && values.coolDown == 0 && values.damage == 0)
					{
						Debug.LogWarningFormat("{0} No se ha encontrado 'stats.skills #{1}({2}) evolution #{3}: No values'", ErrorLine, i, skill.key, e);
					}
				}
			}
		}
		public HeroSustance getHeroSubstance()
		{
			return stats.sustance;
		}
		//Devuelve las texturas de los skills del heroe disponibles segun su evolucion
		public Sprite[] getSkillSprites(int evolve)
		{
			// Slots for skills whose evolveUnlock is above the given evolve stay null. Slot 0 uses
			// icon skill0 and slot i uses useSkills[i-1], matching how HeroList.Load fills
			// skills[i+1] from useSkills[i].
			Sprite[] sprites = new Sprite[stats.skills.Length];

			for (int i = 0, n = stats.skills.Length; i < n; i++)
			{
				if (evolve >= stats.skills[i].evolveUnlock)
				{
					int idx = 0;
					if (i > 0)
					{
						idx = useSkills[i - 1];
					}
					string iconPath = string.Format("{0}/assets/skills/skill{1}", this.prefabFolder, idx);
					sprites[i] = VResources.Load<Sprite>(iconPath);

					if (sprites[i] == null)
					{
						Debug.LogWarningFormat("<b>Hero skill#{0} Texture not found!</b>\n{1}", i, iconPath);
						// The fallback comes from Resources, not VResources.
						sprites[i] = Resources.Load<Sprite>("Icons/missing.skill");
					}
				}
			}
			return sprites;
		}

		//Busca las texturas que coresponden con el heroe
		//debido a que estas pueden escoger entre varios tipos
		public Texture2D getTexture(string materialName)
		{
			//textura del heroe
			string textureName = string.Format("T{0}", materialName);
			// The folder is the substance enum formatted as text, while getIcon builds its folder
			// from getSustanceName.
			string path = string.Format("{0}/{1}/{2}", this.prefabFolder, this.getHeroSubstance(), textureName);

			Texture2D texture = VResources.Load<Texture2D>(path);

			if (texture == null)
			{
				texture = VResources.Load<Texture2D>("Textures/missingTexture");
			}

			return texture;
		}

		//Busca el icono
		public Sprite getIcon(string iconName, int evolveLevel)
		{
			// Evolved icons carry an "_e" suffix. Names starting with "card" load as PNG and names
			// starting with "avatar" as JPG; any other name loads as a Sprite.
			if (evolveLevel > 0)
			{
				iconName += "_e";
			}

			Sprite sprite = null;

			if (iconName.StartsWith("card"))
			{
				//Los iconos tipo Card los lee como PNG (para evitar borrosidades en las aplas)
				string iconPath = string.Format("{0}/{1}/{2}", this.prefabFolder, this.getSustanceName(), iconName);
				sprite = VResources.LoadPNG(iconPath);
			}
			else if (iconName.StartsWith("avatar"))
			{
				//AVATARS: HAY QUE CUIDAR ESPECIALMENTE EL PESO, poner a 50% jpeg
				string iconPath = string.Format("{0}/{1}/{2}", this.prefabFolder, this.getSustanceName(), iconName);
				sprite = VResources.LoadJPG(iconPath);
			}
			else
			{
				string iconPath = string.Format("{0}/{1}/{2}", this.prefabFolder, this.getSustanceName(), iconName);
				sprite = VResources.Load<Sprite>(iconPath);
			}
			if (sprite == null)
			{
				// On a miss the suffix is dropped before the fallback lookup: "card_e" tries
				// "Icons/missing.card", then "Icons/missing.icon".
				if (iconName.Substring(iconName.Length - 2, 2) == "_e")
					iconName = iconName.Substring(0, iconName.Length - 2);

				sprite = Resources.Load<Sprite>("Icons/missing." + iconName);

				if (sprite == null)
				{
					sprite = Resources.Load<Sprite>("Icons/missing.icon");
				}
			}

			return sprite;
		}
	}
}
