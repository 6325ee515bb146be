/*
 * Drives one tab in the special-missions list. Init takes a ChapterDefinition, creates one
 * SpecialMission item per mission, and uses the saved timer to decide whether the tab is shown.
 * Chapters whose key contains "cthulhu" skip the timer and count as active whatever it says; they
 * stay locked until a saved "history" chapter 5 record exists. Turning Active off hides the tab
 * and its missions and tells SpecialMissionsManager to forget it as the last selection. While the
 * timer is visible, a coroutine refreshes the countdown once a second and switches the tab off
 * when time runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Core.Class.Heroes;
using Core;
using Core.Class;
using System;
using System.Linq;
using Core.Class.Chapters;
using Core.Class.SaveGame;

public class SpecialChapter : MonoBehaviour {
    public SpecialMissionsManager specialManager;

    public ButtonEx button;
    public GameObject selected;
    public GameObject lockedObject;
    public Text title;

    public GameObject timerObject;
    public Text timer;
    public GameObject missionTemplate;
    public Transform contentMissions;
    public Image icon;

    [HideInInspector]
    public ChapterDefinition chapterInfo;

    private List<SpecialMission> specialMissions;
    private bool active;
    /// <summary>
    /// Setting this to false walks specialMissions, so that list must already be filled; Init does
    /// this by calling FillMissions before it assigns Active. Deactivating the GameObject also
    /// stops the timer coroutine.
    /// </summary>
    public bool Active {
        get { return active; }
        set {
            active = value;
            this.gameObject.SetActive(active);
            if (!active) {
                this.DeactiveMissions();
                this.specialManager.DeactiveChapter(this);
            }
        }
    }

    private bool locked;
    public bool Locked {
        get { return locked; }
        set {
            locked = value;
            this.lockedObject.SetActive(locked);
        }
    }

    private string key;
    public string Key {
        get { return key; }
    }

    /// <summary>
    /// The cthulhu branch of Init hides timerObject, so those tabs never start the countdown
    /// coroutine.
    /// </summary>
    public void OnEnable() {
        if (this.timerObject.activeInHierarchy) {
            StartCoroutine(this.iUpdateTimer());
        }
    }

    public void Init(ChapterDefinition chapter) {
        this.key = chapter.key;
        this.title.text = App.T(this.key);
        this.chapterInfo = chapter;
        if (this. key.Contains("cthulhu")) {
            this.timerObject.SetActive(false);
            this.icon.overrideSprite = Util.getItemSprite("stack", "Iconic_GoldStack");
            SavedChapterInfo ch = App.getSaveGame().getChapterInfo("history", 5);
            if (ch != null) {
                this.Locked = false;
            } else {
                this.Locked = true;
            }
        }
        this.FillMissions();
        int seconds = App.getSaveGame().getTimer(this.key, false);
        // The tab is active when getTimer returns more than 1, so a value of 1 or 0 leaves it
        // hidden; cthulhu keys are active regardless.
        if (seconds > 1 || this.key.Contains("cthulhu")) {
            this.Active = true;
        } else {
            this.Active = false;
        }
    }

    public void CheckStatus() {
        int seconds = App.getSaveGame().getTimer(this.key, false);
        if(seconds > 1 || this.key.Contains("cthulhu")) {
            this.Active = true;
        } else {
            this.Active = false;
        }
    }

    public IEnumerator iUpdateTimer() {
        string tmp = string.Empty;
        while (active) {
            int seconds = App.getSaveGame().getTimer(this.key, false);
            if (App.getTime().SecondsTo(seconds, ref tmp, true) < 1) {
                this.Active = false;
            }
            // Keeps only the last 8 characters, so an 11-character string loses its first 3.
            if (tmp.Length > 8) {
                tmp = tmp.Substring(tmp.Length - 8);
            }
            this.timer.text = tmp;            
            yield return new WaitForSeconds(1f);
        }        
    }

    public void FillMissions() {
        specialMissions = new List<SpecialMission>();
        for (int i = 0; i < this.chapterInfo.missions.Length; i++) {
            SpecialMission sm = GameObject.Instantiate(this.missionTemplate).GetComponent<SpecialMission>();
            sm.Init(i, this.chapterInfo.missions[i], this.key);
            // sm is declared inside the loop, so each listener captures its own mission.
            sm.button.onClick.AddListener(() => {
                this.OnSpecialMissionClick(sm);
            });
            sm.transform.SetParent(this.contentMissions, false);
            this.specialMissions.Add(sm);
        }
    }

    public void OnSpecialMissionClick(SpecialMission sm) {
        this.specialManager.OnClickMission(sm);
    }

    public void Selected() {
        this.selected.SetActive(true);
        foreach (SpecialMission sm in this.specialMissions) {
            sm.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the mission items without touching the selected marker; the manager clears markers
    /// itself in SwitchTab.
    /// </summary>
    public void DeactiveMissions() {
        foreach (SpecialMission sm in this.specialMissions) {
            sm.gameObject.SetActive(false);
        }
    }
}
