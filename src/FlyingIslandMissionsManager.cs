/*
 * Builds the mission list of the first flying-island chapter once, when first enabled, and routes
 * clicks on each entry. A locked mission opens an explanatory modal panel. An open, uncompleted
 * mission switches to hero selection when the tutorial allows it. SyncLocks lets callers refresh
 * the lock visuals later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class FlyingIslandMissionsManager : MonoBehaviour
{
  public GameObject missionTemplate;
  public Transform contentMissions;
  public HeroSelectionManager heroSelectionManager;
  public GameObject mapGroup;

  List<FlyingMission> _flyingMissions;

  bool _initialized;
  static string _levelKey;

  public static void SetLevelKey(string levelKey)
  {
    if (string.IsNullOrEmpty(levelKey))
      return;

    // A three-part key such as "a-2-5" is cut to its first two parts, "a-2"; any other key is
    // stored unchanged.
    string[] key = levelKey.Split('-');
    if (key.Length == 3)
    {
      levelKey = key[0] + "-" + key[1];
    }

    _levelKey = levelKey;
  }

  public void Awake()
  {
    _flyingMissions = new List<FlyingMission>();
  }

  public void InitSetup()
  {
    if (_initialized)
      return;

    missionTemplate.SetActive(false);

    FillMissions();

    _initialized = true;
  }

  public void OnEnable()
  {
    InitSetup();
  }

  public void FillMissions()
  {
    List<Core.Class.Chapters.ChapterDefinition> flyingChapters = App.getChapterList().getFlyingChapters();
    Core.Class.Chapters.ChapterDefinition chapter = Util.TryGetValue<Core.Class.Chapters.ChapterDefinition>(flyingChapters, 0);

    if (chapter != null)
    {
      for (int i = 0; i < chapter.missions.Length; ++i)
      {
        FlyingMission fm = GameObject.Instantiate(missionTemplate).GetComponent<FlyingMission>();
        // Activated before Init because the template was deactivated, and the clone's Awake, which
        // records the reward background color, runs only once the clone is active.
        fm.gameObject.SetActive(true);
        fm.Init(i, chapter.missions[i], chapter.key);
        // fm is declared inside the loop, so each listener captures its own entry.
        fm.button.onClick.AddListener(() => OnClickMission(fm));
        fm.transform.SetParent(contentMissions, false);

        _flyingMissions.Add(fm);
      }

      // The seen flag is only raised from 0 to 1; when the key is absent, it stays absent.
      if ((PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND)) && (PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND) == 0))
      {
        PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_FLYINGISLAND, 1);
      }
    }
  }

  public void OnClickMission(FlyingMission f)
  {
    if (f.Locked)
    {
      // Tells a too-low player level apart from missions still waiting on earlier ones.
      if (f.getMissionInfo().requireLevel > App.getSaveGame().getPlayerLevel())
      {
        App.ShowModalPanel(
          App.T("missionLocked"),
          App.T("flyingMissionLocked").Replace("{level}", f.getMissionInfo().requireLevel.ToString()) + "", ModalPanelManager.Avatar.COLONEL, "");
      }
      else
      {
        App.ShowModalPanel(App.T("missionLocked"), App.T("completePreviousMissions"), ModalPanelManager.Avatar.COLONEL, "");
      }
    }
    else if (f.Completed == false)
    {
      // Hero selection opens for an uncompleted mission only when the tutorial manager accepts the
      // FlyingMission event; clicks on completed missions do nothing.
      if (App.getTutorialManager().expectedEvent(TutorialManager.Events.FlyingMission, null))
      {
        App.PlayUI(AudioCommon.ui_generic_click, 0f);

        heroSelectionManager.gameObject.SetActive(true);
        heroSelectionManager.UpdateSelectionManager(
          App.T(f.getChapterKey()),
          f.getMissionInfo(),
          true,
          false
        );

        mapGroup.SetActive(false);

        gameObject.SetActive(false);
      }
    }
  }

  public void SyncLocks()
  {
    if (_flyingMissions == null)
      return;

    foreach (FlyingMission fm in _flyingMissions)
    {
      // Skips entries whose objects were destroyed.
      if (fm == null) continue;
      fm.SyncLock();
    }
  }
}
