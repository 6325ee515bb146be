/*
 * Builds and switches the special-chapter tabs. The first enable creates a SpecialChapter for each
 * definition returned for "cthulhu" and then "cosmus". Every enable then re-checks each tab's
 * status and picks a tab to open. A static level key, set through SetLevelKey before the panel
 * opens, steers that pick once and is then cleared. Tab clicks pass a tutorial gate before
 * SwitchTab shows the chosen chapter's missions. Clicks on unlocked missions hand the mission to
 * the hero selection screen and hide both this panel and the map. SpecialChapter calls
 * DeactiveChapter when it turns itself off, so the same tab can be selected again later.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Chapters;
using Core.Class;
using System.Collections.Generic;

public class SpecialMissionsManager : MonoBehaviour {
    public GameObject missionTemplate;
    public GameObject chapterTemplate;
    public Transform contentChapters;
    public Transform contentMissions;
    public HeroSelectionManager heroSelectionManager;
    public GameObject mapGroup;

    private List<SpecialChapter> mSpecialChapters;
    private SpecialChapter _lastSelected;

    private bool _initialized = false;

    /// <summary>
    /// Static, so it survives this object being disabled or recreated; SelectTab empties it after
    /// every pass.
    /// </summary>
    private static string _levelKey;
    public static void SetLevelKey(string levelKey) {
        if (string.IsNullOrEmpty(levelKey)) {
            return;
        }
        // Example: "cosmus-2-5" becomes "cosmus-2"; keys with one or two parts are stored as
        // given.
        string[] comp = levelKey.Split(new char[] { '-' });
        if (comp.Length == 3) {
            levelKey = comp[0] + "-" + comp[1];
        }
        _levelKey = levelKey;
    }

    public void InitSetup() {
        // The chapter list is built once; later enables only refresh status and selection.
        if (_initialized) return;
        this.mSpecialChapters = new List<SpecialChapter>();
        this.missionTemplate.SetActive(false);        
        this.chapterTemplate.SetActive(false);
        this.AddSpecialChapter("cthulhu");
        this.AddSpecialChapter("cosmus");
        _initialized = true;
    }

    private void SelectTab() {        
        // With no requested key, the first chapter in creation order that is active and unlocked
        // is opened.
        if (string.IsNullOrEmpty(_levelKey)) {
            foreach (var sc in mSpecialChapters) {
                sc.CheckStatus();                
                if (sc.Active && !sc.Locked) {
                    this.SwitchTab(sc);
                    _levelKey = string.Empty;
                    break;
                }
            }
        } else {
            string[] divided = _levelKey.Split(new char[] { '-' });
            foreach (var sc in mSpecialChapters) {
                sc.CheckStatus();
                // A key with no dash matches by prefix, so "cosmus" opens the first available
                // "cosmus-" tab; any other key needs an exact match. A matching tab that is
                // inactive or locked is passed over.
                if (sc.Key.CompareTo(_levelKey)==0 || (divided.Length==1 && sc.Key.StartsWith(divided[0]))) {
                    if (sc.Active && !sc.Locked) {
                        this.SwitchTab(sc);
                        _levelKey = string.Empty;
                        break;
                    }
                }
            }
        }
        _levelKey = string.Empty;
    }

    public void AddSpecialChapter(string key) {
        List<ChapterDefinition> ch = App.getChapterList().getSpecialChapters(key);
        if (ch == null) {
            return;
        }

        foreach (ChapterDefinition c in ch) {
            SpecialChapter sc = GameObject.Instantiate(this.chapterTemplate).GetComponent<SpecialChapter>();
            // Init may set Active to false, which calls back into DeactiveChapter through the
            // template's specialManager reference, so that field must be set on the template.
            sc.Init(c);
            sc.button.onClick.AddListener(() => {
                this.SwitchTab(sc, true);
            });
            sc.transform.SetParent(this.contentChapters, false);
            this.mSpecialChapters.Add(sc);
        }
    }

    public void OnEnable() {
        InitSetup();
        this.CheckStatus();
    }

    public void CheckStatus() {
        if (this.mSpecialChapters != null) {
            this.SelectTab();
        }
    }

    public void SwitchTab(SpecialChapter sc, bool initialized = false) {
        // A value of true marks a user click: it plays the click sound, and a key that
        // ExpectedTutorialEvent rejects stops here. That includes any key not listed there.
        if (initialized) {
            App.PlayUI(AudioCommon.sfx_shw_ui_general_click);
            if (!ExpectedTutorialEvent(sc.Key)) return;
        }
        // Clicking the tab already selected does nothing; a locked tab only shows the
        // locked-chapter message and keeps the old selection.
        if (this._lastSelected != sc) {
            if (sc.Locked) {
                App.ShowModalPanel(App.T("cthulhuLocked"), App.T("cthulhuLockedInfo"), ModalPanelManager.Avatar.COLONEL, string.Empty);
            } else {
                this._lastSelected = sc;
                foreach (SpecialChapter scTmp in this.mSpecialChapters) {
                    scTmp.selected.SetActive(false);
                }
                foreach (Transform t in this.contentMissions) {
                    t.gameObject.SetActive(false);
                }
                sc.Selected();
            }
        }
    }

    private bool ExpectedTutorialEvent(string tab) {
        switch (tab) {
            case "cosmus-0":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CosmusDark);
            case "cosmus-1":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CosmusLight);
            case "cosmus-2":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CosmusRed);
            case "cosmus-3":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CosmusGreen);
            case "cosmus-4":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CosmusBlue);
            case "cthulhu-0":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.Cthulhu);
            case "rocks-0":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockDark);
            case "rocks-1":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockLight);
            case "rocks-2":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockRed);
            case "rocks-3":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockGreen);
            case "rocks-4":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockBlue);
            case "rocks-5":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockRainbow);
            case "rocks-6":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.RockSkill);
            default:
                return false;
        }
    }

    public void OnClickMission(SpecialMission m) {
        // The lock state is read from the entry's lockObject rather than its Locked property.
        if (m.lockObject.activeInHierarchy) {
            App.ShowModalPanel(App.T("missionLocked"), App.T("completePreviousMissions"), ModalPanelManager.Avatar.COLONEL, string.Empty);
        } else {
            if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.SpecialMission)) {
                return;
            }
            App.PlayUI(AudioCommon.ui_generic_click);
            this.heroSelectionManager.gameObject.SetActive(true);
            this.heroSelectionManager.UpdateSelectionManager(App.T(m.getChapterKey()), m.getMissionInfo(), true, false);
            this.mapGroup.SetActive(false);
            // Disabling this panel means its next OnEnable runs CheckStatus again.
            this.gameObject.SetActive(false);
        }
    }

    public void DeactiveChapter(SpecialChapter sc) {
        // Clearing the reference lets SwitchTab treat the tab as new when it becomes active again.
        if (this._lastSelected == sc) {
            this._lastSelected = null;
        }
    }
}
