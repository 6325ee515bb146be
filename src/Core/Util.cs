namespace Core
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.IO;
  using System.Security.Cryptography;
  using Core;
  using static Core.Class.ArenaPlayer;
  using Core.Class.Heroes;
  using AssetBundles;
  using FullSerializer;
  using Assets.Core.Class.SaveGame;

  using SmartLocalization;

  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.Rendering;

  using LZString;

  using Debug = UnityEngine.Debug;

  public static class Util
  {
    private static List<String> validRewards = new List<String> {
            Constants.ITEM_HERO,
            Constants.ITEM_TOKEN,
            "crystal",
            Constants.ITEM_STACK,
            "cube",
            "rune",
            "currency_quickKey",
            Constants.ITEM_CLAN,
    };

    private static List<String> validQuickLootOrChestRewards = new List<String> {
            "currency_gems",
            "currency_gold",
            "currency_energy"
    };

    public class MissionKeyParser
    {
      public string missionKey;
      public int difficultyID;
      public string chapterGroup;
      public int chapterID;
      public int missionID;
      public bool isValid;
      public bool isHistoryMode;

      public MissionKeyParser(string key)
      {
        try
        {
          missionKey = key;
          missionID = 0;
          chapterID = 0;
          difficultyID = 0;
          isValid = false;
          isHistoryMode = false;

          string[] keyParts = missionKey.Split('-');
          if (keyParts.Length == 3)
          {
            chapterGroup = keyParts[0];
            int.TryParse(keyParts[1], out chapterID);
            int.TryParse(keyParts[2], out missionID);
            isValid = true;

            switch (chapterGroup)
            {
              case "history":
                difficultyID = 0;
                isHistoryMode = true;
                break;

              case "history_1":
                difficultyID = 1;
                isHistoryMode = true;
                break;
              case "history_2":
                difficultyID = 2;
                isHistoryMode = true;
                break;
              default:
                difficultyID = 0;
                break;
            }
          }
        }
        catch (Exception e)
        {
          isValid = false;
        }

      }
    }

    #region roman

    private static Dictionary<int, string> RomanRules = new Dictionary<int, string> {
            {1000, "M"},
            {900, "CM"},
            {500, "D"},
            {400, "CD"},
            {100, "C"},
            {90, "XC"},
            {50, "L"},
            {40, "XL"},
            {10, "X"},
            {9, "IX"},
            {5, "V"},
            {4, "IV"},
            {1, "I"},
    };

    #endregion

    #region common

    private static Texture2D mBlackTexture;

    public static Texture2D blackTexture
    {
      get
      {
        if (mBlackTexture == null)
        {
          // 2x2 pixel black picture.

          mBlackTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
          for (int y = 0; y < 2; ++y)
          {
            for (int x = 0; x < 2; ++x)
            {
              mBlackTexture.SetPixel(x, y, Color.black);
            }
          }
          mBlackTexture.Apply();
        }
        return mBlackTexture;
      }
    }

    private static Texture2D mLoadTexture;

    public static Texture2D loadTexture
    {
      get
      {
        if (mLoadTexture == null)
          mLoadTexture = Resources.Load<Texture2D>("loadTexture");
        return mLoadTexture;
      }

    }

    private static Texture2D mLoadTextureLogo;

    public static Texture2D loadTextureLogo
    {
      get
      {
        if (mLoadTextureLogo == null)
          mLoadTextureLogo = Resources.Load<Texture2D>("gamelogo");
        return mLoadTextureLogo;
      }

    }
    /// <summary>
    /// Compare two UnityEngine.Color and return true if match
    /// </summary>
    public static bool Compare(Color a, Color b)
    {
      if (Mathf.Approximately(a.r, b.r)
           && Mathf.Approximately(a.g, b.g)
           && Mathf.Approximately(a.b, b.b)
           && Mathf.Approximately(a.a, b.a))
      {
        return true;
      }
      return false;
    }

    public static string CalculateHASH(string _md5, string json)
    {
      string last_md5 = "0";
      if (!string.IsNullOrEmpty(_md5))
      {
        last_md5 = _md5;
      }
      else
      {
        if (json != null)
        {
          last_md5 = Util.GetMD5(json);
        }
        else
        {
          last_md5 = null;
        }
      }

      return last_md5;
    }

    public static T InstanceGlobal<T>(string prefabName, string name, string sceneTemplate = null)
    {
      App.TraceTime("-");

      GameObject predefinedMainUI = null;

      // Attempt to get pre-defined TutorialManager from the scene
      if (prefabName == "Globals/TutorialManager")
      {
        GameObject predefinedTutorialManager = GameObject.Find("TutorialManager");
        if (predefinedTutorialManager)
        {
          Debug.Log("Found TutorialManager in Scene. Using this one");
          predefinedTutorialManager.name = name;
          GameObject.DontDestroyOnLoad(predefinedTutorialManager);
          return predefinedTutorialManager.GetComponent<T>();
        }
      }

      // Load and instance prefab
      if (predefinedMainUI == null)
        predefinedMainUI = VResources.Load<GameObject>(prefabName);

      GameObject globs = GameObject.Instantiate(predefinedMainUI);
      globs.name = name;
      GameObject.DontDestroyOnLoad(globs);

      T result = globs.GetComponent<T>();
      return result;
    }

    public static string LoadFileTextFromDataPath(string filename)
    {
      string fullpath = Path.Combine(App.internalPersistentDataPath(), filename);
      string defConfigURL = null;
      if (System.IO.File.Exists(fullpath))
      {
        using (StreamReader sr = new StreamReader(fullpath, System.Text.Encoding.UTF8))
        {
          defConfigURL = sr.ReadToEnd();
        }
      }
      return defConfigURL;

    }

    public static void shuffle<T>(ref List<T> myList)
    {
      if (myList == null)
        return;
      if (myList.Count < 2)
        return;

      for (int ii = 0; ii < 10; ii++)
      {
        int thisIndex = UnityEngine.Random.Range(0, myList.Count);
        int randomIndex = UnityEngine.Random.Range(0, myList.Count);

        T tmp = myList[thisIndex];
        myList[thisIndex] = myList[randomIndex];
        myList[randomIndex] = tmp;
      }
    }

    public static void DeleteChilds(Transform go, GameObject keepTemplate = null)
    {
      if (go == null)
        return;

      for (int ii = 0; ii < go.childCount; ii++)
      {
        GameObject child = go.GetChild(ii).gameObject;
        if (child == keepTemplate)
          continue;

        UnityEngine.Object.Destroy(child);
      }
    }

    public static T TryGetValue<T>(this T[] array, int index)
    {
      if (array == null)
      {
        return default(T);
      }

      if (index >= 0 && index < array.Length)
      {
        return array[index];
      }

      return default(T);
    }

    public static T TryGetValue<T>(this List<T> array, int index)
    {
      if (array == null)
      {
        return default(T);
      }

      if (index >= 0 && index < array.Count)
      {
        return array[index];
      }

      return default(T);
    }

    public static string GetPath(this GameObject obj)
    {
      string path = "/" + obj.name;
      while (obj.transform.parent != null)
      {
        obj = obj.transform.parent.gameObject;
        path = "/" + obj.name + path;
      }

      return path;
    }
    #endregion

    #region md5

    public static bool isLevelAtlantis(string levelKey)
    {
      if (String.IsNullOrEmpty(levelKey))
      {
        return false;
      }

      return levelKey.StartsWith("flyingIsland-");
    }

    public static bool isLevelOnline(string levelKey)
    {
      if (levelKey == Constants.LEVELKEY_ONLINE ||
        levelKey == Constants.LEVELKEY_ONLINE_REVENGE ||
        levelKey == Constants.LEVELKEY_ONLINE_NPC
      )
      {
        return true;
      }
      return false;
    }

    public static bool isLevelEvent(string levelKey)
    {
      if (String.IsNullOrEmpty(levelKey))
      {
        return false;
      }

      return levelKey.StartsWith("event-");
    }
    public static bool isLevelTower(string levelKey)
    {
      if (String.IsNullOrEmpty(levelKey))
      {
        return false;
      }

      return levelKey.StartsWith("tower");
    }
    public static bool isLevelHistory(string levelKey)
    {
      if (String.IsNullOrEmpty(levelKey))
      {
        return false;
      }

      return levelKey.StartsWith("history");
    }
    public static bool isLevelCosmus(string levelKey)
    {
      if (String.IsNullOrEmpty(levelKey))
      {
        return false;
      }

      return levelKey.StartsWith("cosmus");
    }
    #endregion

    #region packing

    public static string GetMD5(string src)
    {
      MD5 md5 = MD5.Create();
      byte[] bs = Encoding.ASCII.GetBytes(src);
      byte[] hash = md5.ComputeHash(bs);
      StringBuilder buff = new StringBuilder();
      for (int i = 0; i < hash.Length; i++)
      {
        buff.Append(hash[i].ToString("x2"));
      }
      return buff.ToString();
    }

    public static string Unpack(string pak)
    {
      if (pak == null || pak == String.Empty)
      {
        return null;
      }
      return LZString.decompressFromBase64(pak);
    }

    /// <summary>
    /// Helper method that knows how to take a type and serialize the state of an object
    /// of that type into JSON using fsSerializer.
    /// </summary>
    public static string JSON_Serialize<T>(T input)
    {
      return JSON_Serialize<T>(input, true);
    }

    public static string JSON_Serialize<T>(T input, bool compressMode)
    {
      fsData data = new fsData();
      fsSerializer _serializer = new fsSerializer();
      fsResult result = _serializer.TrySerialize(input, out data);
      if (result.Failed)
      {
        Debug.LogError("<b>JSON Serialize error.</b>\n" + result.RawMessages);
      }

      if (compressMode)
      {
        return fsJsonPrinter.CompressedJson(data);
      }
      else
      {
        return fsJsonPrinter.PrettyJson(data);
      }
    }

    /// <summary>
    /// Helper method that knows how to take a serialized JSON state and safely
    /// convert the serialized state back into an instance of the object.
    /// </summary>
    public static T JSON_Deserialize<T>(string json)
    {
      fsData data = fsJsonParser.Parse(json);
      T deserialized = default(T);
      fsSerializer _serializer = new fsSerializer();
      fsResult result = _serializer.TryDeserialize(data, ref deserialized);
      if (result.Failed)
      {
        Debug.LogError("<b>JSON Deserialize error.</b>\n" + json);
        throw new Exception("Corrupted JSON");
      }
      return deserialized;
    }

    /// <summary>
    /// Helper method that knows how to take a serialized JSON state and safely
    /// convert the serialized state back into an instance of the object.
    /// </summary>
    public static T JSON_DeserializeSafe<T>(string json)
    {
      T deserialized = default(T);
      if (json == null || string.IsNullOrEmpty(json))
      {
        return deserialized;
      }
      try
      {
        if (!json.TrimStart(' ').StartsWith("{"))
        {
          return deserialized;
        }
        deserialized = JSON_Deserialize<T>(json);
      }
      catch (Exception e)
      {

      }
      return deserialized;
    }

    #endregion


    #region atomic

    /// <summary>
    /// Load the file from a bundled TextAsset
    /// </summary>
    public static string LoadBundledText(string name)
    {
      TextAsset textAsset = Resources.Load(name, typeof(TextAsset)) as TextAsset;
      if (textAsset == null || textAsset.text == null)
      {
        return null;
      }

      Debug.LogFormat("<b>Loaded bundled text << {0}</b>\n<color=#333366>MD5 [{1}]</color>", name, GetMD5(textAsset.text));
      return textAsset.text;
    }

    /// <summary>
    ///  Coloca a nivel del suelo el objeto del parámetro mediante raycast
    /// <param name="t">
    ///   Transform del objeto a colocar
    /// </param>
    /// </summary>
    public static void placeOverGround(Transform t, float offset = 0.05f, float maxDistance = 1000f)
    {
      if (t == null)
        return;

      RaycastHit rci = new RaycastHit();
      if (Physics.Raycast(t.position - 25 * Vector3.down, Vector3.down, out rci, maxDistance, 1 << 14))
        t.position = rci.point + new Vector3(0, offset, 0);
    }

    /// <summary>
    /// Coloca a nivel del suelo el vector proporcionado
    /// <param name="p">
    ///   Posición a colocar
    /// </param>
    /// </summary>
    public static void placeOverGround(ref Vector3 p, float offset = 0.05f, float maxDistance = 1000f)
    {
      RaycastHit rci = new RaycastHit();
      if (Physics.Raycast(p - 25 * Vector3.down, Vector3.down, out rci, maxDistance, 1 << 14))
        p = rci.point + new Vector3(0, offset, 0);
    }


    /// <summary>
    /// Intenta reproducir la animación del nodo en caso de que esté activo
    /// </summary>
    public static bool TryPlayAnimation(GameObject obj, string animationName)
    {
      if (obj == null)
      {
        return false;
      }
      if (!obj.activeInHierarchy)
      {
        return false;
      }

      Animator a = obj.GetComponent<Animator>();
      if (a == null)
      {
        return false;
      }
      {

        a.Play(animationName);
      }
      a.Update(0.0f);
      return true;
    }
    #endregion

    #region prefab

    /// <summary>
    /// <param name="origin">nodo de partida</param>
    /// Sólo funciona con gameobjects tipo:
    /// "nombreX" donde X es el índice desde 0 de los gameObject contenidos
    /// </summary>
    public static Transform[] findChildArray(Transform origin, string header)
    {
      Transform containerNode = origin;
      if (containerNode == null)
      {
        Debug.LogError("No se ha encontrado el nodos con cabecera:" + header);
        return null;
      }

      List<Transform> transforms = new List<Transform>();
      for (int ii = 0; ii < origin.transform.childCount; ii++)
      {
        string monsterNodeName = header + ii;
        Transform t = containerNode.Find(monsterNodeName);
        if (t != null)
        {
          transforms.Add(t);
        }
      }

      return transforms.ToArray();
    }

    // Sólo funciona con gameobject tipo "nombreX" donde X es el índice desde 0 de los gameObject contenidos
    public static GameObject[] findGameObjects(Transform origin, string header)
    {
      if (origin == null)
      {
        Debug.LogError("No se ha encontrado el nodo root.");
        return null;
      }

      List<GameObject> gameObjects = new List<GameObject>();

      for (int ii = 0; ii < origin.childCount; ii++)
      {
        string nodeName = header + gameObjects.Count;
        Transform transform = origin.Find(nodeName);
        if (transform == null)
        {
          break;
        }
        gameObjects.Add(transform.gameObject);
      }

      GameObject[] gos = gameObjects.ToArray();
      #if UNITY_EDITOR
      if(gos == null || gos.Length == 0)
      {
        Debug.LogWarning("findGameObject no ha encontrado ningun nodo válido en:" + origin.name);
      }
      #endif

      return gos;
    }
    #endregion

    /// <summary>
    ///  Desactiva todos los objetos que tengan el tag dummy.
    /// Se suelen añadir estos para consultar en el editor que se esta cargando.
    /// </summary>
    public static void RemoveSceneDummies()
    {
      GameObject[] ghostObjects = GameObject.FindGameObjectsWithTag("Dummy");
      foreach (var go in ghostObjects)
      {
        go.SetActive(false);
      }
    }

    public static void setLayerRecursive(this Transform t, int layerMask)
    {
      t.gameObject.layer = layerMask;
      foreach (Transform child in t)
        setLayerRecursive(child, layerMask);
    }


    #region HeroImageHandling

    public static Sprite getHeroSprite(HeroBasicInfo heroInfo, string iconName = "icon", int fixedEvolve = -1)
    {

      HeroDefinition heroDef = App.getHeroList()[heroInfo.key.Split('-')[0]];
      if (heroDef == null)
      {
        UnityEngine.Debug.LogWarningFormat("<b>Util.getHeroSprite: {0}-{1}</b>\nNo se ha encontrado el recurso de imagen asociado (getSprite)", heroInfo.key, iconName);
        Sprite s = Resources.Load<Sprite>("Icons/missing." + iconName);
        if (s == null)
        {
          s = Resources.Load<Sprite>("Icons/missing.icon");
        }
        return s;
      }
      return heroDef.getIcon(iconName, fixedEvolve == -1 ? heroInfo.evolve : fixedEvolve);
    }

    public static String getHeroBase(string heroKey)
    {
      if (heroKey == null)
        return null;
      String[] v = heroKey.Split('.');
      if (v == null || v.Length < 1)
        return null;

      return (v[0]);
    }
    #endregion

    public static Sprite getEmblemSprite(int emblemID, bool hd = false)
    {
      string emblemName = emblemID.ToString();
      if (hd == true)
      {
        emblemName += "_HD";
      }
      string path = "jpg/emblems/" + emblemName.ToString();
      return VResources.LoadPNG(path);
    }

    public static Sprite getAllianceRankSprite(AllianceManager.AllianceRanks rank)
    {
      string path = "UI/Windows/Alliance/" + rank.ToString().ToLowerInvariant();
      return VResources.Load<Sprite>(path);
    }

    public static Sprite getChestSprite(string gameMode, int level, string type = "icon")
    {
      string iconSpriteName = (type.CompareTo("icon") == 0) ? "Chests/Icons/" : "Chests/Images/";
      switch(gameMode)
      {
        case "alliance":
          switch(level)
          {
            case 1: iconSpriteName += "S"; break;
            case 2: iconSpriteName += "S2"; break;
            case 3: iconSpriteName += "M"; break;
            case 4: iconSpriteName += "M2"; break;
            case 5: iconSpriteName += "L"; break;
            default: iconSpriteName += "SGeneric"; break;
          }
          break;

        case "arena":
          switch (level)
          {
            case 0: iconSpriteName += "L3"; break;
            case 1: iconSpriteName += "M3"; break;
            case 2: iconSpriteName += "SL3"; break;
            case 3: iconSpriteName += "S3"; break;
            default: iconSpriteName += "SGeneric"; break;
          }
          break;

        default:
          iconSpriteName += "SGeneric";
          break;
      }
      return UnityEngine.Resources.Load<Sprite>(iconSpriteName);
    }

    public static Sprite getChestIconSprite(string gameMode, int level)
    {
      string iconSpriteName = "UI/CajaFuerte";
      return UnityEngine.Resources.Load<Sprite>(iconSpriteName);
    }

    public static Sprite getXPBoostSprite(string type = "")
    {
     if (type.CompareTo("battle") == 0)
        type = String.Empty;

      string xpSpriteName = "UI/Windows/XPBoost/XP" + type;
      return VResources.Load<Sprite>(xpSpriteName);
    }

    /// <summary>
    /// Obtiene el avatar del héroe para mostrar en el roster.
    /// Si el héroe tiene activa su evolución, se buscará el arte pertinente.
    /// </summary>
    public static UnityEngine.Sprite getAvatarSprite(HeroBasicInfo heroInfo)
    {

      string spriteName;
      string[] heroKeys = heroInfo.key.Split('.');
      string heroBase = heroKeys[0];

      // Hero evolution active?
      if (heroInfo.evolve > 0)
      {
        spriteName = String.Format("jpg/{0}_e", heroBase);
      }
      else
      {
        spriteName = String.Format("jpg/{0}", heroBase);
      }
      // Buscar el sprite en el atlas
      return VResources.LoadJPG(spriteName);
    }

    /// <summary>
    /// Obtiene el avatar del héroe para mostrar en el roster.
    /// Si el héroe tiene activa su evolución, se buscará el arte pertinente.
    /// </summary>
    public static byte[] getAvatarJPG(Core.Class.Heroes.HeroBasicInfo heroInfo)
    {
      string spriteName;
      string[] heroKeys = heroInfo.key.Split('.');
      string heroBase = heroKeys[0];

      // Hero evolution active?
      if (heroInfo.evolve > 0)
      {
        spriteName = String.Format("jpg/{0}_e", heroBase);
      }
      else
      {
        spriteName = String.Format("jpg/{0}", heroBase);
      }
      // Buscar el sprite en el atlas
      TextAsset texture = Resources.Load<TextAsset>(spriteName + ".jpg");
      if (texture != null)
      {
        return (texture.bytes);
      }
      return null;

    }

    /// <summary>
    /// Retorna el avatar del rival mediante la key
    /// </summary>
    public static Sprite getRivalAvatar(string rivalKey)
    {
      string spriteName = String.Format("jpg/{0}", rivalKey);
      return VResources.LoadJPG(spriteName);
    }

    /// <summary>
    /// Retorna el icono de la sustancia required
    /// </summary>
    public static Sprite getSustanceSprite(string substance)
    {
      Sprite s = Resources.Load<Sprite>(String.Format("UI/Sustances/{0}", substance));
      if (s == null)
        UnityEngine.Debug.LogWarningFormat("<b>Util.getSustanceSprite: {0}</b>\nNo se ha encontrado el recurso de imagen asociado (getSprite)", substance);
      return s;
    }

    /// <summary>
    /// Retorna el icono de la sustancia required
    /// </summary>
    public static Sprite getSustanceSprite(HeroSustance category, string header = "")
    {
      Sprite s = null;
      string substance = string.Empty;

      switch (category)
      {
        case HeroSustance.blue: substance = "blue"; break;
        case HeroSustance.green: substance = "green"; break;
        case HeroSustance.red: substance = "red"; break;
        case HeroSustance.light: substance = "light"; break;
        case HeroSustance.dark: substance = "dark"; break;
        case HeroSustance.unknown: default: break;
      }

      s = VResources.Load<Sprite>(String.Format("UI/Sustances/{0}", header + substance));
      if (s == null)
        UnityEngine.Debug.LogWarningFormat("<b>Util.getSustanceSprite: {0}</b>\nNo se ha encontrado el recurso de imagen asociado (getSprite)", substance);
      return s;
    }

    /// <summary>
    /// Setea la substancia del héroe al panel que se le indique por parámetro
    /// </summary>
    public static void SetSubstancePanel(string heroKey, ref Image substancePanel)
    {
      var substanceName = App.getHeroList()[heroKey].getSustanceName();
      if (!String.IsNullOrEmpty(substanceName))
      {
        switch (substanceName)
        {
          case "blue": substancePanel.color = Constants.HUDBOX_BLUE; break;
          case "dark": substancePanel.color = Constants.HUDBOX_DARK; break;
          case "red": substancePanel.color = Constants.HUDBOX_RED; break;
          case "green": substancePanel.color = Constants.HUDBOX_GREEN; break;
          case "light": substancePanel.color = Constants.HUDBOX_LIGHT; break;
        }
      }
      else
      {
        substancePanel.color = Color.gray;
      }
    }

    public static bool isValidReward(RewardItem item, bool showCurrencies = false)
    {
      if (item.quantity <= 0)
        return false;

      if (validRewards.Contains(item.key))
        return true;

      if (validRewards.Contains(item.key + "_" + item.sub))
        return true;

      if (showCurrencies && validQuickLootOrChestRewards.Contains(item.key + "_" + item.sub))
        return true;

      return false;
    }

    /// <summary>
    /// Retorna el sprite de la recompensa a mostrar
    /// Además se pueden aplicar filtros si es una tarjeta y posee evolución. Si no, se retorna
    /// la tarjeta normal de ese item
    /// </summary>
    public static Sprite getItemSprite(string key, string sub)
    {
      Sprite s = null;
      if (key != null)
      {
        switch (key)
        {
          case Constants.ITEM_STACK:
            s = Resources.Load <Sprite>(String.Format("Items/stack/{0}", sub)); break;

          case Constants.ITEM_RUNE:
          case Constants.ITEM_RUNE2:
            s = Resources.Load<Sprite>(String.Format("Items/rune/{0}", key)); break;

          case Constants.ITEM_CURRENCY_GEMS:
          case Constants.ITEM_CURRENCY_CUBE:
          case Constants.ITEM_CURRENCY_CRYSTAL:
            if (sub.EndsWith("_card"))
            {
              s = VResources.LoadPNG(String.Format("Items/{0}/{1}", key, sub)); break;
            }
            else
            {
              s = Resources.Load<Sprite>(String.Format("Items/{0}/{1}", key, sub)); break;
            }

          case Constants.ITEM_TOKEN:
            if (sub.CompareTo("special") == 0)
            {
              s = Resources.Load<Sprite>(String.Format("Items/{0}/{1}", key, sub));
              break;
            }
            if (App.getHeroList() == null)
              break;
            var hero = App.getHeroList()[sub.Replace('_', '.')];
            if (hero!=null)
                s = hero.getIcon("blueprint", 0);
            else
                s = Resources.Load<Sprite>("Icons/missing.blueprint");
            break;

          case Constants.ITEM_CRYSTAL:
            if (App.getHeroList() == null)
              break;
            var hero2 = App.getHeroList()[sub.Replace('_', '.')];
            if (hero2!=null)
                s = hero2.getIcon("ingame", 0);
            else
                s = Resources.Load<Sprite>("Icons/missing.ingame");
            break;

          case Constants.ITEM_HERO:
            String[] wordsHero = sub.Replace('_', '.').Split('.');
            string heroName = wordsHero.TryGetValue(0);
            string evolveIndex = wordsHero.TryGetValue(1);
            if (heroName!=null && evolveIndex!=null)
            {
              s = VResources.LoadPNG(String.Format("Heroes/{0}/{1}/icons/card", heroName, evolveIndex));
            }
            break;

          case Constants.ITEM_XP:
          case Constants.ITEM_PACK:
            s = Resources.Load<Sprite>(String.Format("Items/{0}", key));
            break;

          case Constants.ITEM_CLAN:
            s = Resources.Load<Sprite>(String.Format("Items/{0}/{1}", key, sub));
            break;

          default:
            s = Resources.Load<Sprite>("Items/baseCard");
            break;
        }
      }
      else
      {
        s = Resources.Load<Sprite>("Items/baseCard");
      }

      if (s == null)
      {
        UnityEngine.Debug.LogWarningFormat("<b>Util.getItemSprite: {0}-{1}</b>\nNo se ha encontrado el recurso de imagen asociado (getSprite)", key, sub);
      }
      return s;
    }

    public static void setNanobot(ref Image nanobotSprite, ref Image typeSprite, SavedRuneInfo runeInfo)
    {
      string typeName = runeInfo.s.ToUpper();
      typeSprite.sprite = Resources.Load<Sprite>(String.Format("Items/rune/{0}", typeName));

      String levelName = String.Empty;
      int runeLevel = runeInfo.o != null ? runeInfo.o.Length : 0;
      switch(runeLevel)
      {
        case 1: levelName = "NORMAL"; break;
        case 2: levelName = "MAGIC"; break;
        case 3: levelName = "RARE";break;
        case 4: levelName = "EPIC";break;
        case 5: levelName = "LEGEND"; break;
      }
      nanobotSprite.sprite = Resources.Load<Sprite>(String.Format("Items/rune/{0}_{1}",runeInfo.p, levelName));

      RectTransform rt = typeSprite.GetComponent<RectTransform>();
      if (rt == null)
        return;

      switch(runeInfo.p)
      {
        case 0: rt.anchoredPosition = new Vector2(-1.5f, -3f); break;
        case 1: rt.anchoredPosition = new Vector2(-2.5f, 0f); break;
        case 2: rt.anchoredPosition = new Vector2(-0.8f, +3.15f); break;
        case 3: rt.anchoredPosition = new Vector2(+2.6f, +3.15f); break;
        case 4: rt.anchoredPosition = new Vector2(+2.3f, 0f); break;
        case 5: rt.anchoredPosition = new Vector2(+3.8f, -3f); break;
      }
    }

    public static Sprite getDivisionBadge(int divisionID, bool lowRes = false)
    {
      string spriteName = string.Format("UI/Badges/Medalla{0:D2}", divisionID+1);
      if (lowRes)
      {
        spriteName += "_Low";
      }
      Sprite s = VResources.Load<Sprite>(spriteName);
      return s;
    }

    /// <summary>
    /// Retorna el card para la recompensa que se le indique por parámetro
    /// Solo puede ser item o héroe.
    /// </summary>
    public static Sprite getItemCard(string key, string sub, int evolve = 0)
    {
      HeroDefinition h = null;
      Sprite s = null;
      if (key != null)
      {
        switch (key)
        {
          case Constants.ITEM_CURRENCY_CUBE:
          case Constants.ITEM_CURRENCY_GEMS:
          case Constants.ITEM_CURRENCY_CRYSTAL:
            s = VResources.LoadPNG(String.Format("Items/{0}/{1}_card", key, sub));
            break;
          case Constants.ITEM_TOKEN:
            h = App.getHeroList()[sub.Replace('_', '.')];
            if (h != null)
            {
              s = h.getIcon("card", evolve);
            }
            break;
          case Constants.ITEM_HERO:
            h = App.getHeroList()[sub.Replace('_', '.')];
            if (h != null)
            {
              HeroBasicInfo heroInfo = new HeroBasicInfo(h, evolve > 0, 0);
              s = getHeroSprite(heroInfo, "card");
            }
            break;
          case Constants.ITEM_XP:
          default:
            break;
        }
      }
      if (s == null)
      {
        UnityEngine.Debug.LogWarningFormat("<b>Util.getItemCard: {0}-{1}</b>\nNo se ha encontrado el recurso de imagen asociado (getItemCard)", key, sub);
      }
      return s;

    }

    public static Sprite getShopCard(string key)
    {
      Sprite s = null;
      s = VResources.LoadPNG(String.Format("Items/shop/{0}", key));
      if (s == null)
      {
        UnityEngine.Debug.LogWarningFormat("<b>Util.getShopCard: {0}</b>\nNo se ha encontrado el recurso de imagen asociado (getShopCard)", key);
      }

      return s;
    }

    /// <summary>
    /// Obtiene el objeto HeroSustance que mapea el string key introducido por parámetro
    /// </summary>
    public static HeroSustance getSustanceByKey(string key)
    {
      switch (key)
      {
        case "dark": return HeroSustance.dark;
        case "light": return HeroSustance.light;
        case "blue": return HeroSustance.blue;
        case "red": return HeroSustance.red;
        case "green": return HeroSustance.green;
      }
      return HeroSustance.unknown;
    }

    public static string getLanguageCode()
    {
      LanguageManager lm = LanguageManager.Instance;
      if (lm)
      {
        return lm.CurrentlyLoadedCulture.languageCode;
      }
      return ("en");
    }


    public static string getSustanceKey(HeroSustance sustance)
    {
      switch (sustance)
      {
        case HeroSustance.blue: return "blue";
        case HeroSustance.dark: return "dark";
        case HeroSustance.green: return "green";
        case HeroSustance.light: return "light";
        case HeroSustance.red: return "red";
      }
      return "unknown";
    }

    public static string getHeroFullPath(string heroKey)
    {
      HeroDefinition def = App.getHeroList()[heroKey];
      if (def != null)
      {
        return def.prefabFullPath;
      }

      return null;
    }

    public static ResourceRequest loadBundledHeroAsync(string heroKey)
    {
      string minifabPath = getHeroFullPath(heroKey) + "_mini";

      ResourceRequest request = Resources.LoadAsync<GameObject>(minifabPath);
      return request;
    }

    public static GameObject loadBundledHeroSync(string heroKey)
    {
      string vanillaPath = getHeroFullPath(heroKey) + "_mini";

      return Resources.Load<GameObject>(vanillaPath);
    }

    public static AssetBundles.AssetBundleLoadAssetOperation loadHeroAsync(string heroKey)
    {
      // LOAD MINI HERO
      string minifabPath = getHeroFullPath(heroKey) + "_mini";
      AssetBundleManager.FileMap miniheroInBundle = AssetBundleManager.GetAssetInfo(minifabPath);
      if (miniheroInBundle != null)
      {
        Debug.Log("+ LOADING MINI HERO:" + minifabPath);
        return AssetBundleManager.LoadAssetAsync(miniheroInBundle.assetBundle, miniheroInBundle.fullPath, typeof(GameObject));
      }

      // LOAD BIG HERO
      string heroPath = getHeroFullPath(heroKey);
      AssetBundleManager.FileMap heroIntBundle = AssetBundleManager.GetAssetInfo(heroPath);
      if (heroIntBundle != null)
      {
        Debug.Log("+ LOADING HERO:" + heroPath);
        return AssetBundleManager.LoadAssetAsync(heroIntBundle.assetBundle, heroIntBundle.fullPath, typeof(GameObject));
      }

      return null;
    }

    public static GameObject loadHeroSync(string heroKey)
    {
      string heroMinifab = getHeroFullPath(heroKey) + "_mini";
      if (heroMinifab != null)
      {
        AssetBundleManager.FileMap information = AssetBundleManager.GetAssetInfo(heroMinifab);
        if (information != null)
        {
          return AssetBundleManager.LoadAsset<GameObject>(heroMinifab);
        }

        string heroPrefab = getHeroFullPath(heroKey);
        AssetBundleManager.FileMap information2 = AssetBundleManager.GetAssetInfo(heroPrefab);
        if (information2 != null)
        {
          return AssetBundleManager.LoadAsset<GameObject>(heroPrefab);
        }
      }
      return null;
    }

    public static String getDummyByHero(string heroKey)
    {
      string[] words = heroKey.Split('.');
      string fullPath = null;
      string gender = null;

      switch (words[0])
      {
        case "perro1": case "zeno": case "wildthing": 
            fullPath = "Objects/chihuahua/chihuahua";
            break;
        case "robot": 
            fullPath = "Objects/tostadora/tostadora"; 
            break;

        // Hero with female dummy
        case "hotgirl": case "ladydragon": case "eastwind":
        case "doubleshoot": case "valkiria": case "icequeen":
        case "cubewoman": case "thuy":
          gender = "female";
          break;

        default: 
            gender = "male";
            break;
      }

      if (!String.IsNullOrEmpty(gender))
      {
        List<String> maleDummies = new List<string>{
          "cubefat","cubehipster", "genericman"
        };
        List<String> femaleDummies = new List<string>{
          "cubeabuela", "cubetwerk", "cubemum", "cubeboard"
        };

        if (gender.CompareTo("male") == 0)
        {
          int index = UnityEngine.Random.Range(0, maleDummies.Count);
          fullPath = "Objects/" + maleDummies[index] + "/" +  maleDummies[index];
        }
        else if (gender.CompareTo("female") == 0)
        {
          int index = UnityEngine.Random.Range(0, femaleDummies.Count);
          fullPath = "Objects/" + femaleDummies[index] + "/" + femaleDummies[index];
        }
      }

      return fullPath;
    }

    public static string NumberToRoman(int n) {
      if(n <= 0) return string.Empty;

      foreach(var pair in RomanRules) {
        if(pair.Key <= n) {
          return pair.Value + NumberToRoman(n - pair.Key);
        }
      }
      return string.Empty;
    }

    internal static int getAspectRatio()
    {
      float ratio = (float)Screen.width/(float)Screen.height;
      if (ratio < 1.55f)
      {
        return 43;
      }
      else if (ratio > 1.6f)
      {
        return 169;
      }
      return 0;
    }

    /// <param name="status">Status.</param>
    /// <param name="TimeOut">Text place</param>
    public static void FillTimerCounter_Arena(ArenaPlayerLeagueStatus status, Text TimeOut, out TimeSpan timeLeft, out TimeSpan timeToStart, string colorString = "yellow")
    {
      long seasonEnd =  status.seasonID + (long)(status.seasonDays * 24 * 60 * 60);
      long seasonStart =  status.seasonID;
      long res = App.getTime().SecondsTo(seasonEnd, out timeLeft);
      string label = App.T("eventTimeOut");
      if( App.getTime().SecondsTo(seasonStart, out timeToStart) > 0 )
      {
        timeLeft = timeToStart;
        label = App.T("eventTimeStart");
      }
      if (timeLeft.TotalSeconds < 0)
      {
        TimeOut.text = App.T("seasonClosed");
      }
      else
      {
        TimeOut.text = GetTimeSpanFormat(timeLeft, label, colorString);
      }
    }

    public static string GetTimeSpanFormat(TimeSpan timeLeft, string label, string colorString = "yellow")
    {
      if (timeLeft.TotalSeconds < 60)
      {
        return string.Format("{0}  {1}"
          ,label
          ,App.T("less1min"));
      }

      if (timeLeft.Days < 1)
      {
        return string.Format("{0}  <color={1}><size=20>{2}<size=16> H, </size>{3:D2}<size=16> M </size></size></color>"
          ,label
          ,colorString
          ,timeLeft.Hours
          ,timeLeft.Minutes
          );
      }
      return string.Format("{0}  <color={1}><size=20>{2}<size=16> D, </size>{3:D2}<size=16> H </size>{4:D2}<size=16> M.</size></size></color>"
        ,label
        , colorString
        , timeLeft.Days
        , timeLeft.Hours
        , timeLeft.Minutes
        );
    }
  }
}
