/*
 * Loads the hero catalogue from JSON, turns each playable variant into a complete HeroDefinition,
 * and answers lookups and sorted lists for the UI. Load deserializes a HeroProperty and splits
 * each key "name.substance" to set the name and substance. It chooses a bundled or downloaded
 * asset folder, copies shared fields from the template named after the hero, and rebuilds the
 * skill array from template skill 0 plus the template skills listed in useSkills. Most queries
 * read the loaded maps without a null check, so Load must succeed first. The file also holds small
 * serializable skill value types.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Core.Class.Heroes
{
	public class HeroList
	{
		/// <summary>
		/// Hero names whose assets ship inside the app; any other hero's assets are looked up under
		/// Constants.ASSET_DOWNLOAD_PATH.
		/// </summary>
		List<string> bundledHeroes;

		/// <summary>
		/// Stays "0" until a Load reaches its end.
		/// </summary>
		public string md5;
		private Dictionary<string, HeroDefinition> _heroes;
		private HeroProperty _heroesProperty;

		/* Constructor */
		public HeroList()
		{
			this.md5 = "0";
			this.bundledHeroes = new List<string>();
			this.bundledHeroes.Add("thor");
			this.bundledHeroes.Add("hotgirl");
			this.bundledHeroes.Add("bowman");
			this.bundledHeroes.Add("pandillero1");
			this.bundledHeroes.Add("pandillero2");
			this.bundledHeroes.Add("juancho");
		}

		/// <summary>
		/// Returns false when the bundled text is null; otherwise loads with no md5.
		/// </summary>
		public bool LoadFromFile(string filename)
		{
			var json = Util.LoadBundledText(filename);
			if (json == null) {
				return false;
			}
			return Load(json, null);
		}

		/// <summary>
		/// Returns false only when deserialization throws; a success edits the deserialized
		/// definitions in place.
		/// </summary>
		public bool Load(string json, string _md5)
		{
			try
			{
				_heroesProperty = Util.JSON_Deserialize<HeroProperty>(json);
			}
			catch (System.Exception)
			{
				return false;
			}

			_heroes = _heroesProperty.sustances;

			//Paso informacion adicional al objeto
			foreach (KeyValuePair<string, HeroDefinition> item in _heroes)
			{
				HeroDefinition heroDefinition = item.Value;
				// Each definition learns its own key from the dictionary entry.
				heroDefinition.key = item.Key;

				// "Bowman.Abc" gives the name "bowman" and the substance looked up from "abc". A
				// key without exactly one dot only logs, and name and substance keep their JSON
				// values.
				List<string> temp = new List<string>(heroDefinition.key.Split('.'));
				if (temp.Count != 2)
				{
					Debug.LogErrorFormat("<b>HeroList</b> ID de heroe invalido: {0}\nFormato correcto:  heroe.sustancia", heroDefinition.key);
				}
				else
				{
					heroDefinition.name = temp[0].ToLower();
					heroDefinition.stats.sustance = Util.getSustanceByKey(temp[1].ToLower());
				}

				// For "thor": prefabFolder "heroes/thor", prefabFullPath "heroes/thor/thor". A
				// non-bundled hero gets "<ASSET_DOWNLOAD_PATH>/heroes/<name>".
				if (this.bundledHeroes != null && this.bundledHeroes.Contains(heroDefinition.name)) {
					heroDefinition.prefabFolder = string.Format("heroes/{0}", heroDefinition.name);
				} else {
					heroDefinition.prefabFolder = string.Format("{0}/heroes/{1}", Constants.ASSET_DOWNLOAD_PATH, heroDefinition.name);
				}
				heroDefinition.prefabFullPath = string.Format("{0}/{1}", heroDefinition.prefabFolder, heroDefinition.name);

				HeroDefinition templateHero = _heroesProperty.templates[heroDefinition.name];
				if (templateHero == null)
				{
					Debug.LogErrorFormat("<b>HeroList</b> No se ha encontrado el template del héroe: ", heroDefinition.key);
				}

				/* Carga de datos globales compartidas por el template */

				heroDefinition.stats.skills = templateHero.stats.skills; //Llevar todos los skills base primero
				heroDefinition.stats.critical = templateHero.stats.critical;
				heroDefinition.stats.criticalBonus = templateHero.stats.criticalBonus;
				heroDefinition.stats.evade = templateHero.stats.evade;
				heroDefinition.stats.evolveStats = templateHero.stats.evolveStats;
				heroDefinition.isBoss = templateHero.isBoss;
				heroDefinition.isMinion = templateHero.isMinion;
				heroDefinition.walkSound = templateHero.walkSound;
				heroDefinition.tier = templateHero.tier;

				if (heroDefinition.useSkills == null)
				{
					heroDefinition.useSkills = new int[0];
				}
				// With useSkills [2, 4], skills becomes [template skill 0, new skill from template
				// 2, new skill from template 4], and only the last gets evolveUnlock 1. Slot 0
				// holds the template's own skill object.
				int n = heroDefinition.useSkills.Length;
				heroDefinition.stats.skills = new HeroSkill[1 + n];
				heroDefinition.stats.skills[0] = templateHero.stats.skills[0];

				for (int i = 0; i < n; i++)
				{
					int idx = heroDefinition.useSkills[i];

					//Copiar los datos del skill 
					HeroSkill skill = new HeroSkill(templateHero.stats.skills[idx]);

					skill.idTemplate = idx;

					//El ultimo skill se activa en la evol. 1
					if (i == n - 1)
					{
						skill.evolveUnlock = 1;
					}

					//Skills a evol=0 para los boss (Desbloqueados todos)
					if (heroDefinition.isBoss) {
						skill.evolveUnlock = 0;
					}

					heroDefinition.stats.skills[i + 1] = skill;
				}
				// Runs after the rebuild so it checks the final skill array; it only logs.
				heroDefinition.CheckValidData();
			}

			// Set only after every definition has been processed, from Util.CalculateHASH of the
			// passed md5 and the JSON.
			md5 = Util.CalculateHASH(_md5, json);

			if (_heroesProperty != null && _heroesProperty.VERSION != null)
				Debug.Log("<b><color=green>HeroList - Loaded</color></b>\nNote: " + _heroesProperty.VERSION.note + " - " + _heroesProperty.VERSION.name);

			return true;
		}

		/* tries to convert any id into proper id for resource-loading */
		public static string getHeroPrefabFolder(string key) {
			List<string> temp = new List<string>(key.Split('.'));
			if (temp.Count != 2)
			{
				Debug.LogErrorFormat("<b>HeroList: getHeroPrefabFolder</b> ID de heroe invalido: {0}\nFormato correcto:  heroe.sustancia", key);
				return null;
			}

			string heroName = temp[0].ToLower();
			string sustanceClass = temp[1].ToLower();

			return string.Format("Heroes/{0}/{1}", heroName, sustanceClass);
		}

		/// <summary>
		/// Keys come out in dictionary enumeration order, not sorted.
		/// </summary>
		public List<string> getKeyList()
		{
			List<string> keys = new List<string>();
			foreach (var item in _heroes)
			{
				keys.Add(item.Key);
			}
			return keys;
		}

		/// <summary>
		/// Template keys are hero names, and each one is returned as a bundle name.
		/// </summary>
		public List<string> getAssetBundleList()
		{
			List<string> bundles = new List<string>();
			foreach (var item in _heroesProperty.templates)
			{
				bundles.Add(item.Key);
			}
			return bundles;
		}
		/* Busca un heroe por su identificador "name.class" */
		public HeroDefinition this[string key]
		{
			get
			{
				if (_heroes == null)
					return null;

				HeroDefinition heroDefinition;
				_heroes.TryGetValue(key, out heroDefinition);
				return heroDefinition;
			}
		}

		/// <summary>
		/// On a miss, tries "&lt;name&gt;.&lt;substance&gt;" for each HeroSustance value in enum
		/// order; the first hit is returned and written back through key. If none matches, it logs
		/// and returns null.
		/// </summary>
		public HeroDefinition getWithAlternative(ref string key)
		{
			HeroDefinition value;
			if (!_heroes.TryGetValue(key, out value))
			{
				string heroName = key.Split('.')[0];
				foreach (HeroSustance sus in (HeroSustance[])Enum.GetValues(typeof(HeroSustance)))
				{
					string attempt = heroName + "." + sus.ToString().ToLower();

					value = this[attempt];
					if (value != null)
					{
						Debug.LogWarningFormat("<b>HeroList - Unable to find {0}</b>\nFound alternative: <b>{1}</b>", key, attempt);
						key = attempt;
						return value;
					}
				}
				Debug.LogWarningFormat("HeroList - Not found alternative for {0}.\n", key);
			}
			return value;
		}

		/// <summary>
		/// One icon per template skill, named by template index i, unlike getSkillSprites, which
		/// uses useSkills indices. Returns null for an unknown template key.
		/// </summary>
		public Sprite[] getAllTemplateSkillSprites(string heroTemplateKey) {
			HeroDefinition templateHero;
			if (!_heroesProperty.templates.TryGetValue(heroTemplateKey, out templateHero)) {
				return null;
			}

			Sprite[] sprites = new Sprite[templateHero.stats.skills.Length];
			for (int i = 0; i < templateHero.stats.skills.Length; i++) {

				string iconPath;
				if (this.bundledHeroes != null && this.bundledHeroes.Contains(heroTemplateKey)) {
					iconPath = string.Format("heroes/{0}/assets/skills/skill{1}", heroTemplateKey, i);
				} else {
					iconPath = string.Format("{0}/heroes/{1}/assets/skills/skill{2}", Constants.ASSET_DOWNLOAD_PATH, heroTemplateKey, i);
				}

				sprites[i] = VResources.Load<Sprite>(iconPath);

				if (sprites[i] == null)
				{
					sprites[i] = VResources.Load<Sprite>("Icons/missing.skill");
				}
			}
			return sprites;
		}

		public HeroSkill[] getHeroSkillEvolution(string heroTemplateKey) {
			HeroDefinition templateHero;
			if (!_heroesProperty.templates.TryGetValue(heroTemplateKey, out templateHero)) {
				return null;
			}
			// Returns the template's skill array itself, so changes to it reach every variant's
			// slot 0 skill.
			return templateHero.stats.skills;
		}

		/// <summary>
		/// A substance value of 0 keeps all substances, and only showCard heroes count. A hero adds
		/// an evolved entry when canEvolve and a non-evolved entry when its tier is not 0, so a
		/// tier-0 hero with no evolve map adds nothing.
		/// </summary>
		public List<HeroBasicInfo> getHeroCollection(HeroSustance substance = HeroSustance.unknown)
		{
			List<HeroBasicInfo> list = new List<HeroBasicInfo>();

			foreach (KeyValuePair<string, HeroDefinition> item in _heroes)
			{
				if (substance == 0 || substance == item.Value.getHeroSubstance())
				{
					if (item.Value.showCard == true)
					{
						if (item.Value.canEvolve())
						{
							HeroBasicInfo heroInfo = new HeroBasicInfo(item.Value, true, 0); //true => evolve
							list.Add(heroInfo);
						}

						if (item.Value.tier != 0)
						{
							HeroBasicInfo heroInfo = new HeroBasicInfo(item.Value, false, 0); // false => no evolve
							list.Add(heroInfo);
						}
					}
				}
			}

			// Order: evolve descending, then basic ascending, then tier descending, then name
			// ascending.
			list.Sort((h1, h2) => {
				int eq = h2.evolve.CompareTo(h1.evolve);

				if (eq == 0)
				{
					eq = h1.basic.CompareTo(h2.basic);
				}

				if (eq == 0)
				{
					eq = h2.tier.CompareTo(h1.tier);
				}

				if (eq == 0)
				{
					eq = h1.name.CompareTo(h2.name);
				}

				return eq;
			});

			return list;
		}

		/// <summary>
		/// Selects by membership in Constants.AVATARS, with no showCard check; entries are added by
		/// the same evolve and tier rule as getHeroCollection.
		/// </summary>
		public List<HeroBasicInfo> getHeroAvatars()
		{
			List<HeroBasicInfo> list = new List<HeroBasicInfo>();

			foreach (KeyValuePair<string, HeroDefinition> item in _heroes)
			{
				if (Constants.AVATARS.Contains(item.Key))
				{
					if (item.Value.canEvolve())
					{
						HeroBasicInfo heroInfo = new HeroBasicInfo(item.Value, true, 0); //true => evolve
						list.Add(heroInfo);
					}

					if (item.Value.tier != 0)
					{
						HeroBasicInfo heroInfo = new HeroBasicInfo(item.Value, false, 0); // false => no evolve
						list.Add(heroInfo);
					}
				}
			}

			// Order opposite to the collection list: evolve ascending, basic descending, tier
			// ascending, then name.
			list.Sort((h1, h2) => {
				int eq = h1.evolve.CompareTo(h2.evolve);

				if (eq == 0)
				{
					eq = h2.basic.CompareTo(h1.basic);
				}

				if (eq == 0)
				{
					eq = h1.tier.CompareTo(h2.tier);
				}

				if (eq == 0)
				{
					eq = h1.name.CompareTo(h2.name);
				}

				return eq;
			});

			return list;
		}

		/// <summary>
		/// Collects every variant whose key starts with the same hero name; two variants resolving
		/// to the same substance would make Dictionary.Add throw.
		/// </summary>
		public Dictionary<HeroSustance, HeroBasicInfo> GetHeroVariants(string key, bool evolved)
		{
			string heroName = key.Split('.')[0];
			Dictionary<HeroSustance, HeroBasicInfo> list = new Dictionary<HeroSustance, HeroBasicInfo>();

			foreach (KeyValuePair<string, HeroDefinition> item in _heroes)
			{
				if (item.Key.Split('.')[0] == heroName)
				{
					HeroBasicInfo heroInfo = new HeroBasicInfo(item.Value, evolved, 0);
					list.Add(item.Value.getHeroSubstance(), heroInfo);
				}
			}
			return list;
		}
	};

	[System.Serializable]
	public class HeroSkillAI
	{
		public float p0;
		public float p1;

		/// <summary>
		/// Defaults are 5 and 10; the second constructor copies both values from src.
		/// </summary>
		public HeroSkillAI()
		{
			p0 = 5;
			p1 = 10;
		}

		public HeroSkillAI(HeroSkillAI src)
		{
			p0 = src.p0;
			p1 = src.p1;
		}
	};

	[System.Serializable]
	public class HeroSkillValues
	{
		public double coolDown;
		public double power;
		public double chance;
		public double damage;
		/// <summary>
		/// Highest index the indexer maps; the loops use &lt;= so indices 0 to 3 reach all four
		/// fields.
		/// </summary>
		public const int MAX_VALUE = 3;


		public HeroSkillValues()
		{
			for (int i = 0; i <= MAX_VALUE; i++)
			{
				this[i] = 0;
			}
		}

		public HeroSkillValues(HeroSkillValues src)
		{
			for (int i = 0; i <= MAX_VALUE; i++)
			{
				this[i] = src[i];
			}
		}

		/// <summary>
		/// 0 is coolDown, 1 power, 2 chance and 3 damage; any other key reads 0 and ignores writes.
		/// </summary>
		public double this[int key]
		{
			get
			{
				switch (key)
				{
					case 0: return this.coolDown;
					case 1: return this.power;
					case 2: return this.chance;
					case 3: return this.damage;
					default: return 0;
				}
			}
			set
			{
				switch (key)
				{
					case 0: this.coolDown = value; break;
					case 1: this.power = value; break;
					case 2: this.chance = value; break;
					case 3: this.damage = value; break;
				}
			}
		}

	};

	[System.Serializable]
	public class HeroSkillRuntime
	{
		/// <summary>
		/// The inspector limits this cooldown to 0 through 9.
		/// </summary>
		[Range(0, 9)]
		[Tooltip("Tiempo de espera hasta poder utilizarlo de nuevo")]
		public int coolDown;

		[Tooltip("Se utiliza para modificar la probabilidades de los FX-Plugins")]
		public int failCount;
	};

	[System.Serializable]
	public class HeroSkillMultiplier
	{
		public float attack;
		public float maxHP;
		public float HP;
		public float defense;
	};
}
