/*
 * Shows queued quest alerts one at a time. Queue appends quests, and Update starts the first one
 * whenever no alert is showing. Init fills the texts, icon and reward rows and restarts the
 * animation. AnimationEnded then clears the showing flag, drops the finished quest from the queue,
 * and destroys the alert object once the queue is empty.
 */
using Core;
using Core.Class.Quests;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class QuestAlert : MonoBehaviour {
    public Image icon;
    public Text title;
    public Text info;
    public Transform rewardsContent;
    public Animator animator;
    public GameObject rewardTemplate;

    private List<QuestItem> _questQueue;
    private QuestItem _currentQuest;
    /// <summary>
    /// Set by Update before Init and cleared only in AnimationEnded, so at most one alert plays at
    /// a time.
    /// </summary>
    private bool _showingQuest = false;

    public void Awake() {
        _questQueue = new List<QuestItem>();
    }

    // Update is called once per frame
    public void Update() {
        if (!_showingQuest && _questQueue.Count > 0) {
            QuestItem item = Util.TryGetValue(_questQueue, 0);
            if (item != null) {
                _showingQuest = true;
                Init(_questQueue[0]);
            } else {
                // A null entry is dropped so it cannot block the head of the queue on later
                // frames.
                _questQueue.Remove(item);
            }
        }
    }

    public void Init(QuestItem quest) {
        _currentQuest = quest;

        title.text = quest.getTitle();
        info.text = quest.getInfo();
        icon.sprite = quest.getIcon();

        CleanRewards();
        foreach (RewardItem item in quest.rewards) {
            GameObject newReward = Instantiate(rewardTemplate);
            newReward.SetActive(true);
            QuestRewardScript script = newReward.GetComponent<QuestRewardScript>();
            script.transform.SetParent(rewardsContent, false);
            script.Init(item);
        }

        // Layer -1 with normalized time 0 restarts the clip from its first frame, even if it is
        // already playing.
        animator.Play("QuestAlert",-1,0f);
    }

    private void CleanRewards() {
        foreach (Transform child in rewardsContent) {
            if (child.gameObject.activeInHierarchy) {
                Destroy(child.gameObject);
            }
        }
    }

    public void AnimationEnded() {
        try
        {
            if (_currentQuest != null && _currentQuest.GoogleKey != null)
            {
                App.getNetworkManager().UnlockGoogleAchievement(_currentQuest.GoogleKey);
            }
        } catch (System.Exception e)
        {
            Debug.Log("Google Trophy Unlock Err: " + e);
        }
        _showingQuest = false;
        if (_currentQuest!= null) {
            // Removes only the first matching entry, so a quest queued twice is shown again.
            _questQueue.Remove(_currentQuest);
        }
        if (_questQueue.Count == 0) {
            Destroy(this.gameObject);
        }
    }

    public void Queue(QuestItem item) {
        _questQueue.Add(item);
    }
}
