/*
 * Plays a sequence of dialogue steps for a level, shown in a left or right speaker panel.
 * showStory loads the steps and shows the first, and each later UpdateInfo call shows the next.
 * When none remains, or the player skips, the panels are hidden and the scene's BattleManager, if
 * one exists, gets closeStory with the start flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using BattleManager;
using System.Collections.Generic;

public class StoryScript : MonoBehaviour {
    public GameObject LeftPanel;
    public GameObject RightPanel;
    public GameObject skipGO;
    public GameObject disabled;

    public ImageLoader leftImg;
    public ImageLoader rightImg;

    public Text leftTxt;
    public Text rightTxt;

    private string _levelKey;
    private bool _start;
    private int _storyStep;
    List<StoryConfig.StoryStep> _steps;

    public void showStory(string levelKey, bool start = true) {
        this._levelKey = levelKey;
        this._start = start;
        this._storyStep = 0;
        // With no steps the story closes at once, without showing anything.
        this._steps = App.getStory().getStorySteps(this._levelKey, start);
        if (this._steps == null) {
            this.hideStory();
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
            if (bm) bm.closeStory(this._start);
            return;
        }
        this.UpdateInfo();
    }

    public void UpdateInfo() {
        StoryConfig.StoryStep step = Util.TryGetValue<StoryConfig.StoryStep>(this._steps, this._storyStep);
        if (step == null) {
            this.hideStory();
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
            if (bm) bm.closeStory(this._start);
            return;
        }
        // Positions other than "left" and "right" leave both panels as they were, but the step
        // still counts and the overlay stays up.
        switch (step.p) {
            case "left":
                this.leftImg.SetImageFilename(step.img);
                this.leftTxt.text = this.getLanguage(step.txt);
                this.LeftPanel.SetActive(true);
                this.RightPanel.SetActive(false);
                break;
            case "right":
                this.rightImg.SetImageFilename(step.img);
                this.rightTxt.text = this.getLanguage(step.txt);
                this.LeftPanel.SetActive(false);
                this.RightPanel.SetActive(true);
                break;
        }
        this.gameObject.SetActive(true);
        this.skipGO.SetActive(true);
        this.disabled.SetActive(true);
        // With three steps, the calls show indices 0, 1 and 2; the fourth call asks for index 3
        // and closes the story.
        this._storyStep++;
    }

    private void hideStory() {
        this.gameObject.SetActive(false);
        this.skipGO.SetActive(false);
        this.RightPanel.SetActive(false);
        this.LeftPanel.SetActive(false);
    }

    public void skipStory() {
        this.hideStory();
        BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
        if (bm) bm.closeStory(this._start);
    }

    public string getLanguage(Dictionary<string, string> languages) {
        string st = null;
        // Falls back from the current language code to the "xx" entry, then to the literal
        // "?undefined".
        languages.TryGetValue(Util.getLanguageCode(), out st);
        if (st == null) {
            languages.TryGetValue("xx", out st);
        }
        if (st == null) {
            st = "?undefined";
        }
        return st;
    }
}
