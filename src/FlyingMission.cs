/*
 * Shows one flying-island mission entry: its title, energy cost, first reward, and lock or
 * completion state. Awake records the reward background color and hides the star template. Init
 * then fills in the texts and reward, and decides the state from the player's level and the saved
 * mission data. Locked and Completed drive the grey or white styling, and setting Locked to true
 * also clears Completed.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class FlyingMission : MonoBehaviour
{
  public Image panel;
  public Text title;
  public Text energyText;
  public Image energyIcon;
  public Image icon;
  public Image iconLock;
  public Image backReward;
  public Text quantity;
  public Text heroLevel;
  public Image substance;
  public Image max;
  public Transform heroStarContent;
  public Button button;
  public GameObject lockObject;
  public GameObject completeObject;
  public Text lvlRequired;
  public Text rewardLabel;
  public GameObject starTemplate;

  string _chapterKey;
  Core.Class.Chapters.ChapterMission _missionInfo;
  Sprite _silverStar;
  Sprite _evolvedStar;


  public bool IsHero
  {
    set
    {
    }
  }

  Color backRewardHighlight;

  public void Awake()
  {
    // Stored so the unlocked style can restore the authored background color after greying.
    backRewardHighlight = backReward.color;
    starTemplate.SetActive(false);
  }

  bool locked = false;
  public bool Locked
  {
    get
    {
      return locked;
    }
    set
    {
      locked = value;

      if (locked)
      {
        lockObject.SetActive(true);
        iconLock.gameObject.SetActive(true);
        backReward.color = Color.gray;
        title.color = Color.gray;
        panel.color = Color.gray;
        energyText.color = Color.gray;
        energyIcon.color = Color.gray;
        max.color = Color.gray;
        quantity.color = Color.gray;
        rewardLabel.color = Color.gray;

        // A locked mission never shows as completed.
        Completed = false;

        // The level label appears only while the player's level is below the requirement; a
        // mission locked for any other reason hides it.
        if (_missionInfo.requireLevel > App.getSaveGame().getPlayerLevel())
        {
          lvlRequired.text = App.T("requireLvl") + "\n" + _missionInfo.requireLevel;
          lvlRequired.gameObject.SetActive(true);
        }
        else
        {
          lvlRequired.gameObject.SetActive(false);
        }
      }
      else
      {
        lockObject.SetActive(false);
        iconLock.gameObject.SetActive(false);
        backReward.color = backRewardHighlight;
        title.color = Color.white;
        panel.color = Color.white;
        energyText.color = Color.white;
        energyIcon.color = Color.white;
        max.color = Color.white;
        quantity.color = Color.white;
        rewardLabel.color = new Color(255f, 210f, 0);
      }
    }
  }

  bool completed = false;
  public bool Completed
  {
    get
    {
      return completed;
    }
    set
    {
      completed = value;
      completeObject.SetActive(completed);
      // Setting this to false only hides completeObject; the colors keep whatever Locked last
      // applied.
      if (completed)
      {
        iconLock.gameObject.SetActive(true);
        backReward.color = Color.gray;
        title.color = Color.gray;
        panel.color = Color.gray;
        energyText.color = Color.gray;
        energyIcon.color = Color.gray;
        max.color = Color.gray;
        quantity.color = Color.gray;
        rewardLabel.color = Color.gray;
      }
    }
  }

  // Use this for initialization
  public void Init(int index, Core.Class.Chapters.ChapterMission missionInfo, string chapterKey)
  {
    _silverStar = VResources.Load<Sprite>("UI/SilverStar");
    _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");

    _chapterKey = chapterKey;
    _missionInfo = missionInfo;

    // Example: chapter key "isle-3" and index 2 give "isle-3-2", which is used both as the mission
    // key and as the localization key for the title.
    string missionKey = chapterKey + "-" + index.ToString();
    _missionInfo.SetKey(missionKey);

    title.text = App.T(missionKey);
    energyText.text = missionInfo.energy.ToString();

    // Only the first reward is displayed; when none is found, FillReward returns without changing
    // anything.
    Core.Class.Chapters.MissionReward reward = Util.TryGetValue<Core.Class.Chapters.MissionReward>(missionInfo.rewards, 0);
    FillReward(reward);

    string[] chapterKeyParts = chapterKey.Split('-');
    string originalChapterKey = chapterKeyParts[0];
    // The chapter key must have at least two dash-separated parts with a numeric second part, or
    // this throws.
    int chapterLevel = System.Convert.ToInt32(chapterKeyParts[1]);

    // A player level below requireLevel locks the mission; otherwise a missing save entry locks
    // it; otherwise it is unlocked, and completed when at least one star is saved.
    if (missionInfo.requireLevel > App.getSaveGame().getPlayerLevel())
    {
      Locked = true;
    }
    else
    {
      Core.Class.SaveGame.SavedMissionInfo mInfo = App.getSaveGame().getMission(originalChapterKey, chapterLevel, index);

      if (mInfo == null)
      {
        Locked = true;
      }
      else
      {
        Locked = false;
        Completed = (mInfo.stars > 0);
      }
    }
  }

  void FillReward(Core.Class.Chapters.MissionReward reward)
  {
    if (reward == null)
      return;

    switch (reward.key)
    {
      case "currency":
      case "token":
      case "crystal":
      case "cube":
      case "xp":
        {
          string missionReward = reward.sub;

          max.gameObject.SetActive(false);
          substance.gameObject.SetActive(false);
          heroLevel.gameObject.SetActive(false);
          heroStarContent.gameObject.SetActive(false);
          // Cube icons are looked up under the sub name with "Drop" appended.
          if (reward.key.CompareTo("cube") == 0)
          {
            missionReward += "Drop";
          }

          icon.sprite = Util.getItemSprite(reward.key, missionReward);
          iconLock.sprite = icon.sprite;

          // A zero or negative quantity shows "x1"; otherwise N0 formatting adds group separators,
          // so 1500 becomes "x1,500" under an English culture.
          quantity.text = (reward.quantity <= 0) ? "x1" : "x" + reward.quantity.ToString("N0", App.getCultureInfo());
          break;
        }
      case "hero":
        {
          Core.Class.Heroes.HeroDefinition heroDef = App.getHeroList()[reward.sub];
          if (heroDef != null)
          {
            icon.sprite = heroDef.getIcon("icon", reward.evolve);
            iconLock.sprite = icon.sprite;
          }

          Core.Class.Heroes.HeroBasicInfo heroReward = new Core.Class.Heroes.HeroBasicInfo(reward);
          if (heroReward != null)
          {
            heroLevel.text = heroReward.level.ToString();
            // For hero rewards, the level, max-level marker, substance panel and tier stars are
            // filled in and shown instead of hidden.
            max.gameObject.SetActive(heroReward.isMaxLevel());

            Util.SetSubstancePanel(reward.sub, ref substance);
            FillStars(heroReward);

            substance.gameObject.SetActive(true);
            heroStarContent.gameObject.SetActive(true);
          }
          quantity.text = (reward.quantity <= 0) ? "x1" : "x" + reward.quantity.ToString("N0", App.getCultureInfo());
          break;
        }
      // Unrecognized reward keys leave every reward widget as authored.
      default:
        {
          break;
        }
    }
  }

  void FillStars(Core.Class.Heroes.HeroBasicInfo heroInfo)
  {
    // One star per tier: basic heroes get the silver sprite, evolved ones the evolved sprite, and
    // the rest keep the template's sprite.
    for(int i = 0; i < heroInfo.tier; ++i)
    {
      GameObject star = GameObject.Instantiate(starTemplate);
      Image starImage = star.GetComponent<Image>();

      if (heroInfo.basic)
      {
        starImage.sprite = _silverStar;
      }
      else if (heroInfo.evolve > 0)
      {
        starImage.sprite = _evolvedStar;
      }
      star.SetActive(true);
      star.transform.SetParent(heroStarContent, false);
    }
  }

  public void SyncLock()
  {
    // Re-applies the locked style so the level label reflects the current player level; unlocked
    // missions are left alone, and locked ones are never unlocked here.
    if (this.Locked)
    {
      Locked = true;
    }
  }

  public Core.Class.Chapters.ChapterMission getMissionInfo()
  {
    return _missionInfo;
  }

  public string getChapterKey()
  {
    return _chapterKey;
  }
}
