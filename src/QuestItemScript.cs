/*
 * Drives one quest row in the quest list. Init must run first: it loads the three button sprites,
 * stores the quest, names the object after the quest uid, fills text and icon, adds a reward row
 * per reward and calls SyncProgress. SyncProgress reads the shared quest state from App.getQuests
 * and picks one of four looks: claimed, ready to collect, showable, or in progress. The query
 * methods and OnEnable read the same stored quest, and OnEnable returns early until Init has set
 * it.
 */
using Core.Class.Quests;
using Core;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;

public class QuestItemScript : MonoBehaviour {

    public Image icon;
    public Text title;
    public Text info;
    public Slider progress;
    public GameObject progressPanel;
    public Transform rewardsContent;
    public ButtonEx button;
    public Animator animator;
    public Image buttonImage;
    public Text buttonText;
    public CanvasGroup disabledGroup;
    public GameObject divider;
    public QuestScreenManager.QuestType type;
    public GameObject rewardTemplate;
    public GameObject panel;
    public GameObject mask;
    public NotificationMark newMark;

    private QuestItem _questInfo;
    private Sprite _inProgressSprite;
    private Sprite _collectSprite;
    private Sprite _goSprite;

    /// <summary>
    /// The setter applies the "show me" look whatever the value, and only the mask follows it.
    /// SyncProgress relies on this by setting it to false and then overwriting the text, sprite and
    /// button for the in-progress look.
    /// </summary>
    public bool Showable {
        get {
            return _showable;
        }
        set {
            _showable = value;
            buttonText.text = App.T("qShowMe");
            buttonImage.sprite = _goSprite;
            button.interactable = true;
            progressPanel.SetActive(true);
            rewardsContent.gameObject.SetActive(true);
            disabledGroup.alpha = 1f;
            mask.SetActive(_showable);
        }
    }
    private bool _showable;

    public void OnEnable() {
        if (_questInfo == null) {
            return;
        }

        Quests quests = App.getQuests();

        // The animator's Completed flag is on only when any prerequisite quest is satisfied and
        // this quest is completed but not yet claimed.
        if (dependantClaimed() && Collectable()) {
            animator.SetBool("Completed", true);
        }
        else {
            animator.SetBool("Completed", false);
        }
    }

    public void Start() {
        // Hides the template itself. Init activates each copy explicitly, so the copies show
        // regardless of whether Start has run yet.
        rewardTemplate.SetActive(false);
    }

    public void Init(QuestItem questInfo, QuestScreenManager.QuestType type) {
        this._inProgressSprite = Resources.Load<Sprite>("UI/BotonAzulCuadrado");
        this._collectSprite = Resources.Load<Sprite>("UI/BotonVerdeCuadrado");
        this._goSprite = Resources.Load<Sprite>("UI/BotonNaranjaCuadrado");

        this._questInfo = questInfo;
        this.name = questInfo.uid;
        this.type = type;

        title.text = questInfo.getTitle();
        info.text = questInfo.getInfo();
        icon.sprite = questInfo.getIcon();

        foreach (RewardItem item in questInfo.rewards) {
            GameObject newReward = Instantiate(rewardTemplate);
            newReward.SetActive(true);
            QuestRewardScript script = newReward.GetComponent<QuestRewardScript>();
            script.transform.SetParent(rewardsContent, false);
            script.Init(item);
        }

        SyncProgress();
    }

    public void SyncProgress() {

        Quests quests = App.getQuests();

        // For the daily summary quest, progress is recomputed before the percentage is read. With
        // five visible daily quests of which two are completed and one claimed, progress becomes
        // 3.
        if (_questInfo.uid.CompareTo("q0_daily") == 0) {
            //Hay que contar cuantas misiones están completadas o reclamadas de la lista diaria
            int completed = 0;
            foreach (QuestItem item in quests.GetDailyList()) {
                if (!item.hide) {
                    if (quests.isClaimed(item) || quests.isCompleted(item)) {
                        completed++;
                    }
                }
            }
            quests.SetProgressValue("q0_daily", completed);
        }

        progress.value = (float)quests.GetProgressPercentage(_questInfo);
        // Claimed is checked before completed, so a quest that is both gets the finished look:
        // dimmed to 0.45 alpha with the button disabled.
        if (quests.isClaimed(_questInfo)) {
            buttonText.text = App.T("completed");
            buttonImage.sprite = _collectSprite;
            button.interactable = false;
            progressPanel.SetActive(false);
            rewardsContent.gameObject.SetActive(false);
            disabledGroup.alpha = 0.45f;
            mask.SetActive(false);
        }
        else if (quests.isCompleted(_questInfo)) {
            buttonText.text = App.T("collect");
            buttonImage.sprite = _collectSprite;
            button.interactable = true;
            progressPanel.SetActive(true);
            rewardsContent.gameObject.SetActive(true);
            disabledGroup.alpha = 1f;
            mask.SetActive(false);
        }
        else if (quests.isShowable(_questInfo)) {
            this.Showable = true;
        }
        else {
            this.Showable = false;
            buttonText.text = App.T("qInProgress");
            buttonImage.sprite = _inProgressSprite;
            button.interactable = true;
            progressPanel.SetActive(true);
            rewardsContent.gameObject.SetActive(true);
            disabledGroup.alpha = 1f;
        }
    }

    public bool InProgress() {
        // True for every unclaimed quest, including completed ones still waiting to be collected.
        return !App.getQuests().isClaimed(_questInfo);
    }

    public bool Collectable() {
        Quests quests = App.getQuests();
        return quests.isCompleted(_questInfo) && !quests.isClaimed(_questInfo);
    }

    public bool Claimed() {
        Quests quests = App.getQuests();
        return quests.isClaimed(_questInfo);
    }

    public bool isHidden() {
        return _questInfo.hide;
    }



    public bool dependantClaimed() {

        // A quest without a dependency counts as satisfied.
        if (string.IsNullOrEmpty(_questInfo.dependant)) {
            return true;
        }

        return App.getSaveGame().DependencySatified(_questInfo);
    }

    public bool showNew() {
        // A row reads as new while its dependantActive flag is still false and it is unclaimed;
        // markAsSeen sets that flag.
        if (_questInfo.dependantActive == false && Claimed() == false) {
            return true;
        }
        return false;
    }

    public void markAsSeen() {
        // The flag is only set once the prerequisite is satisfied, so a locked quest keeps showing
        // as new.
        if (dependantClaimed()) {
            if(_questInfo.dependantActive == false && Claimed() == false) {
                _questInfo.dependantActive = true;
            }
        }
    }

    public string GetQuestUID() {
        return _questInfo.uid;
    }

    public int GetOrder() {
        return _questInfo.order;
    }

    public string GetInfo() {
        return _questInfo.getInfo();
    }
}
