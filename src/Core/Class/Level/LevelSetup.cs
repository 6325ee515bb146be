using System.Collections.Generic;
using Core.Class.Chapters;
using Debug = UnityEngine.Debug;
using GameSparks.Core;
using Core.Class.SaveGame;

namespace Core.Class.Level
{
  /// <summary>
  /// Setup de un nivel de juego (definición del nivel).
  /// </summary>
  [System.Serializable]
  public class LevelSetup
  {
    public bool isDebugLevel;
    public List<BattleData> battles; // Datos de las batallas para este nivel
    public List<HeroData> heroes; // Datos de cada héroe que se incorporará a la batalla
    public List<EnemyData> enemies; // Datos de cada enemigo que se incorporará a la batalla
    public int heroesCap; // Cantidad máxima de Héroes que pueden ir a la batalla
    public string levelKey; // <-- La clave (único) de nivel generado (para validación)
    public string battleGroup; // <-- Grupo de batallas
    public Dictionary<string, int> drops; // Recompensas por completar el nivel o mision
    public int killsCount;
    public int enemyCount;
    public bool battleWon;
    public string rivalID; // Para saber contra cuál rival se está enfrentando (modo PvP)
    public string arenaMatchID; // Para saber cuál es el "match" actual (en modo Arena)
    public MissionSpecialFeatures specialFeatures;

    /// <summary>
    /// Starts from the same empty state Reset gives, so every list and the drops dictionary are
    /// usable right after construction.
    /// </summary>
    public LevelSetup()
    {
      this.Reset();
    }

    /// <summary>
    /// Replaces the collections with new empty ones instead of clearing them, so anything still
    /// holding the old lists keeps its old contents.
    /// </summary>
    public void Reset()
    {
      this.arenaMatchID = null;
      this.rivalID = null;
      this.killsCount = 0;
      this.enemyCount = 0;
      this.levelKey = string.Empty;
      this.battleGroup = null;
      this.isDebugLevel = false;
      this.battles = new List<BattleData>();
      this.heroes = new List<HeroData>();
      this.enemies = new List<EnemyData>();
      this.drops = new Dictionary<string, int>();
      this.battleWon = false;
      this.specialFeatures = null;
    }

    public bool AddHero(string uid)
    {
      var hero = new HeroData();
      SavedHeroInfo shi = App.getSaveGame().getSavedHeroInfo(uid);
      if (shi == null)
      {
        Debug.LogWarning("LevelSetup: No encontrado Hero\nUID=" + uid);
        return false;
      }

      hero.UID = uid;
      hero.key = shi.key;

      heroes.Add(hero);

      return true;
    }

    public bool AddBattle(BattleData b)
    {
      // A deserialized instance can arrive with null lists; Reset rebuilds them, but it also wipes
      // heroes, enemies and drops already set.
      if (battles == null) Reset();

      // The check runs before adding, so a sixth battle is still accepted and only the seventh is
      // refused (Count 6 > 5).
      if (battles.Count > Constants.MAX_LEVEL_BATTLES)
      {
        Debug.LogWarning("Demasiadas batallas en definición del nivel!. Max = Constants.MAX_LEVEL_BATTLES");
        return false;
      }

      battles.Add(b);

      return true;
    }

    public void AddEnemy(MissionEnemy enemyInfo, bool isBoss)
    {
      if (enemies == null) Reset();

      // The boss goes in at index 0 and is never merged with an equal enemy, so code reading
      // enemies[0] gets the boss once one has been added.
      if (isBoss)
      {
        var enemy = new EnemyData(enemyInfo);
        enemies.Insert(0, enemy); // Siempre ubicar el jefe en la posición 0 para fácil acceso	
      }
      else
      {
        // Regular enemies are grouped by key, evolve, tier and level; an exact match only raises
        // its quantity instead of adding a new entry.
        var index = -1;
        for (var i = 0; i < enemies.Count; i++)
        {
          var enemy = enemies[i].enemyInfo;
          if ((enemy.key == enemyInfo.key) && (enemy.evolve == enemyInfo.evolve) && (enemy.tier == enemyInfo.tier) && (enemy.level == enemyInfo.level))
          {
            index = i;
            break;
          }
        }

        if (index != -1)
        {
          enemies[index].quantity++;
        }
        else
        {
          var enemy = new EnemyData(enemyInfo);
          enemies.Add(enemy);
        }
      }

    }

    public void GenerateDummy()
    {
      Reset();
      isDebugLevel = true;

      // Seven battles are tried, but AddBattle refuses the seventh, so the dummy level ends with
      // six.
      for (var i = 0; i < 7; i++)
      {
        var bd = new BattleData();
        var ed = new MissionEnemy("pandillero1.red", 1);
        bd.Add(ed);
        bd.Add(ed);
        bd.Add(ed);
        bd.Add(ed);
        bd.Add(ed);
        AddBattle(bd);
      }

      // These Add calls rely on the Reset above having left drops empty; a key already present
      // would throw.
      drops.Add("gold", 0);
      drops.Add("gems", 0);
      drops.Add("energy", 0);
    }

    /// <summary>
    /// Amounts add up per key; for example gold 50 then gold 20 gives gold 70.
    /// </summary>
    public void AddDrop(string key, int amount)
    {
      if (!drops.ContainsKey(key))
      {
        drops.Add(key, amount);
      }
      else
      {
        drops[key] = drops[key] + amount;
      }
    }

    /// <summary>
    /// No bounds check here, unlike tryGetHero; an id outside battles throws.
    /// </summary>
    public BattleData getBattleData(int id)
    {
      var b = battles[id];
      return b;
    }

    public HeroData tryGetHero(int id)
    {
      // Returns null instead of throwing for a null list or an out-of-range id.
      if (heroes == null || id < 0 || id >= heroes.Count) return null;
      return heroes[id];
    }

    public List<string> GetHeroesUIDs()
    {
      List<string> uids = new List<string>();
      foreach (HeroData hero in heroes)
      {
        // Null entries are skipped, so the result can be shorter than heroes.
        if (hero == null) continue;
        uids.Add(hero.UID);
      }
      return uids;
    }

    public string getJSON()
    {
      string json = Util.JSON_Serialize(this);
      return json;
    }

  }

}
