/*
 * Renders one mission entry inside a special chapter. Init derives the mission key, localized
 * title and energy cost, and takes the first enemy's portrait, level, tint and tier stars. It then
 * looks up save data to decide the lock state and earned stars. A mission with no saved record is
 * shown locked and greyed; otherwise its stars are filled from the save. SpecialMissionsManager
 * reads the mission info and chapter key back through the two getters when the entry is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Class.SaveGame;
using Core.Class.Chapters;
using Core.Class.Heroes;
using Core;
using Core.Class;

public class SpecialMission : MonoBehaviour {
    public Image panel;
    public Text title;
    public Text energyText;
    public Image energyIcon;
    public MissionStarManager starManager;
    public Image icon;
    public Image iconLock;
    public Image substance;
    public Text lvl;
    public Button button;
    public GameObject lockObject;
    public Transform heroStars;
    public GameObject templateStar;

    private string _chapterKey;
    private ChapterMission _missionInfo;

    private bool locked;
    public bool Locked {
        get { return locked; }
        set {
            locked = value;
            if (locked) {
                this.lockObject.SetActive(true);
                this.iconLock.gameObject.SetActive(true);
                // Greys the title, panel and energy graphics with a dark, mostly opaque colour;
                // unlocking restores white.
                this.title.color = this.panel.color = this.energyText.color = this.energyIcon.color = new Color32(72, 72, 72, 240);
            } else {
                this.lockObject.SetActive(false);
                this.iconLock.gameObject.SetActive(false);
                this.title.color = this.panel.color = this.energyText.color = this.energyIcon.color = Color.white;
            }
        }
    }

    public void Start() {
        // Hides only the template star; the copies made by InitStars set themselves active.
        this.templateStar.SetActive(false);
    }

    public void Init(int index, ChapterMission missionInfo, string chapterKey) {
        this._chapterKey = chapterKey;
        this._missionInfo = missionInfo;
        // Example: chapter key "cosmus-2" and index 3 give "cosmus-2-3", which is also the
        // translation key for the title.
        string missionKey = chapterKey + "-" + index;
        this._missionInfo.SetKey(missionKey);
        this.title.text = App.T(missionKey);
        this.energyText.text = missionInfo.energy.ToString();
        // When no first enemy comes back, the icon, level, tint and stars keep their template
        // values.
        var enemy = Util.TryGetValue<MissionEnemy>(missionInfo.enemies, 0);
        if (enemy != null) {
            HeroBasicInfo hInfo = new HeroBasicInfo(enemy);
            this.icon.sprite = Util.getHeroSprite(hInfo, "icon");
            this.iconLock.sprite = this.icon.sprite;
            this.lvl.text = enemy.level.ToString();
            this.substanceTint(enemy.key);
            this.InitStars(enemy.tier);
        }
        // Requires a chapter key of the form name-number: "cosmus-2" splits into chapter "cosmus"
        // and number 2. A key without a numeric second part makes Convert.ToInt32 or the index
        // throw.
        string[] comp = chapterKey.Split(new char[] { '-' });
        string chapter = comp[0];
        int originalChapter = System.Convert.ToInt32(comp[1]);
        SavedMissionInfo smInfo = App.getSaveGame().getMission(chapter, originalChapter, index);
        if (smInfo == null) {
            this.Locked = true;
        } else {
            this.Locked = false;
            this.starManager.FillStars(smInfo.stars);
        }
    }

    public ChapterMission getMissionInfo() {
        return this._missionInfo;
    }

    public string getChapterKey() {
        return this._chapterKey;
    }

    private void substanceTint(string key) {
        var substanceName = App.getHeroList()[key].getSustanceName();
        // Names not listed leave the current colour unchanged; a null or empty name gives gray.
        if (!string.IsNullOrEmpty(substanceName)) {
            switch (substanceName) {
                case "blue":
                    this.substance.color = Constants.HUDBOX_BLUE;
                    break;
                case "dark":
                    this.substance.color = Constants.HUDBOX_DARK;
                    break;
                case "red":
                    this.substance.color = Constants.HUDBOX_RED;
                    break;
                case "green":
                    this.substance.color = Constants.HUDBOX_GREEN;
                    break;
                case "light":
                    this.substance.color = Constants.HUDBOX_LIGHT;
                    break;
            }
        } else {
            this.substance.color = Color.gray;
        }
    }

    private void InitStars(int tier) {
        // A tier of 0 or less adds no stars.
        for (int i = 0; i < tier; i++) {
            GameObject go = Instantiate(this.templateStar);
            go.transform.SetParent(this.heroStars, false);
            go.SetActive(true);
        }
    }
}
