/*
 * Runs the tower screen. On enable it sets the background and calls UpdateInfo, which builds each
 * floor from the tower data the first time or when that data is marked dirty. UpdateInfo also
 * rebuilds the pending rewards list and starts SnapTo to scroll the floor list to the current
 * floor. The static _currentFloor is kept across enables and decides whether the scroll jumps or
 * animates up from the floor below. While the tower is closed, iUpdateTimer counts down in the
 * timer text. CompleteRun sends a "complete" query to the network manager, and SyncUI passes
 * server rewards to iCompleteRun, which reveals them one at a time and updates the HUD counters.
 */
using Assets.Core.Class.Tower;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TowerManager : MonoBehaviour
{
    public Canvas towerCanvas;

    public ScrollRect towerScrollRect;

    public RectTransform floorsViewport;
    public RectTransform floorsContent;
    public HeroSelectedItem enemyTemplate;
    public ImageLoader background;

    public GameObject buttonsGO;
    public GameObject rewardsGO;
    public GameObject towerCompleteGO;
	
    public List<TowerFloor> floors;
	
    public AudioClip newFloor;
    public AudioClip azoteaOpen;	

    public Transform rewardsContent;
    public QuestRewardScript rTemplate;

    public Transform towerCompleteContent;
    public QuestRewardScript rTemplateComplete;

    public GameObject disabledClaimRewards;
    /// <summary>
    /// Backing flag for ClaimRewardsDisabled. UpdateRewardsInfo sets it to true when the tower
    /// holds no rewards.
    /// </summary>
    private bool claimRewardsDisabled = false;

    /// <summary>
    /// The setter also shows or hides the disabledClaimRewards overlay. CompleteRun reads this flag
    /// to choose between an info message and a confirmation.
    /// </summary>
    public bool ClaimRewardsDisabled {
        get {
            return claimRewardsDisabled;
        }
        set {
            claimRewardsDisabled = value;
            disabledClaimRewards.SetActive(claimRewardsDisabled);
        }
    }

    public HeroSelectionManager heroSelection;

    [Header("TimersCorutina")]
    public float mainWait = 0.5f;
    public float waitBetweenRewards = 1.0f;

    [Header("HUDCounters")]
    public UI.HUDCoinCounter goldCounter;
    public UI.HUDCoinCounter gemsCounter;
    public UI.HUDCoinCounter towerCounter;

	public EnergyPanel energyPanel;
	
    [Header("Timer")]
    public GameObject timerGO;
    public Text timer;

    private bool towerOpen = false;
    /// <summary>
    /// Only the timer's visibility follows this flag. The save game's open state is read separately
    /// through isTowerOpen().
    /// </summary>
    public bool TowerOpen
    {
        get
        {
            return towerOpen;
        }
        set
        {
            towerOpen = value;
            timerGO.SetActive(!towerOpen);
        }
    }

    private bool isInitialized = false;
	
    /// <summary>
    /// Hides the templates so that only their clones appear in the lists.
    /// </summary>
    public void Awake()
    {
        rTemplate.gameObject.SetActive(false);
        rTemplateComplete.gameObject.SetActive(false);
        enemyTemplate.gameObject.SetActive(false);
    }

    public void OnEnable()
    {		
        background.SetImageFilename("FondoTorre.jpg", true);
        UpdateInfo();		
    }
	
    /// <summary>
    /// Static, so it is shared by every TowerManager and survives disable and enable. -1 means no
    /// floor has been shown yet. Otherwise it holds the last floor index snapped to, which
    /// UpdateInfo compares with the new floor.
    /// </summary>
    public static int _currentFloor = -1;

    /// <summary>
    /// Reads the "tower" timer once, then once per second refreshes the text from SecondsTo. When
    /// less than one second remains it ends the loop and sets TowerOpen, which hides the timer.
    /// </summary>
    public IEnumerator iUpdateTimer()
    {
        string szTimer = string.Empty;
        int seconds = Core.App.getSaveGame().getTimer("tower", false);
        bool active = true;

        while (active)
        {
            long seconds_left = Core.App.getTime().SecondsTo(seconds, ref szTimer, true);
            if (seconds_left < 1)
            {
                active = false;
                TowerOpen = true;
            }

            // Shows only the last eight characters of the formatted string, so that string must be
            // at least eight characters long.
            timer.text = szTimer.Substring(szTimer.Length - 8);
            yield return new WaitForSeconds(1.0f);
        }

        yield return new WaitForSeconds(1.0f);
    }

    public void UpdateInfo()
    {
        Assets.Core.Class.Tower.Tower.Data tower = Core.App.getTower();
        if(tower == null)
        {
            return;
        }

        // Builds the floors on the first call or when the tower data is dirty. Floors are reset
        // first only in the dirty case.
        if(!isInitialized || tower.isDirty)
        {
			isInitialized = true;
			
            if(tower.isDirty)
            {
                for(int i=0; i < floors.Count; i++)
                {
                    floors[i].Reset();
                }				
            }
			
            // The dirty flag is cleared before the floors are initialised, so a later UpdateInfo
            // call skips the rebuild unless the data is marked dirty again.
            tower.isDirty = false;
            for(int i=0; i < floors.Count; i++)
            {
                floors[i].Init(enemyTemplate, tower, i);			
            }			

            UpdateRewardsInfo(tower);
        }

        bool towerOpen = Core.App.getSaveGame().isTowerOpen();

		rewardsGO.SetActive(towerOpen);
        buttonsGO.SetActive(towerOpen);

        // Clamps the index to the last floor. For example, with 10 floors and tower.floor at 10
        // (all cleared), the index becomes 9.
        int towerFloor = (tower.floor < tower.floors.Count) ? tower.floor : tower.floors.Count - 1;

        // A first display (-1) or the same floor jumps directly. A higher floor than last time
        // animates up from the floor below it. A lower floor starts no snap at all.
        if(_currentFloor == -1)
        {
            StartCoroutine(SnapTo(floors[towerFloor]));
        }
        else if(_currentFloor == towerFloor)
        {
            StartCoroutine(SnapTo(floors[towerFloor]));
        }
        else if(_currentFloor < towerFloor)
        {
            StartCoroutine(SnapTo(floors[towerFloor], true, floors[towerFloor - 1]));
        }		
		
        _currentFloor = towerFloor;

        // A floor index past the last floor means every floor is cleared. The panels are hidden
        // and CompleteRun(false) runs without the confirmation dialog. The quest event is also
        // reported.
        if (towerOpen && tower.floor >= tower.floors.Count)
        {
			rewardsGO.SetActive(false);
			buttonsGO.SetActive(false);
            CompleteRun(false);
            Core.App.getQuests().OnEvent("tower", "complete", 1, null, true);
        }

        // The tower is closed, so the countdown is started. It sets TowerOpen back to true when
        // the countdown runs out.
        if(!towerOpen)
        {
            TowerOpen = false;
            StartCoroutine("iUpdateTimer");
        }

        Core.App.getTutorialManager().showMsg();
    }
    /// <summary>
    /// Sibling 0 is kept and every other child is destroyed. Then one clone of rTemplate is added
    /// per reward in the dictionary, and ClaimRewardsDisabled is set to true when none exist.
    /// </summary>
    public void UpdateRewardsInfo(Assets.Core.Class.Tower.Tower.Data tower)
    {
        //Remove Rewards
        //Skip the first Children because is the Tile Represent and not a dinamic Element
        foreach (Transform tmp in rewardsContent)
        {
            if (tmp.GetSiblingIndex() == 0)
            {
                continue;
            }
            Destroy(tmp.gameObject);
        }

        bool empty = true;
        if (tower != null && tower.rewards != null)
        {
            foreach (Core.RewardItem item in tower.rewards.Values)
            {
                empty = false;
                QuestRewardScript go = Instantiate(rTemplate);
                go.Init(item);
                go.gameObject.SetActive(true);
                go.transform.SetParent(rewardsContent, false);
            }
        }

        ClaimRewardsDisabled = empty;
    }

    /// <summary>
    /// Hides the completion panel and starts the reopening countdown.
    /// </summary>
    public void CloseTowerComplete()
    {
        towerCompleteGO.SetActive(false);
        TowerOpen = false;
        StartCoroutine("iUpdateTimer");
    }

    /// <summary>
    /// Stops if the tutorial isn't expecting a battle or no floor is found at _currentFloor.
    /// Otherwise it opens hero selection for that floor and hides this screen.
    /// </summary>
    public void Fight()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_generic_click);

        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Battle))
        {
            return;
        }

        TowerFloor floor = Core.Util.TryGetValue(floors, _currentFloor);
        if(floor == null)
        {
            return;
        }

        heroSelection.gameObject.SetActive(true);
        heroSelection.UpdateSelectionManager(floor.floorTitle.text, floor.floorDef);
        gameObject.SetActive(false);

        Analytics.Send_Navigation(Analytics.paramScreen.missionOverview);
    }

    /// <summary>
    /// When checkConditions is true, it only shows a dialog: an info message if nothing can be
    /// claimed, or a confirmation whose "yes" calls this method again with false. When it is false,
    /// it sends the "complete" command over the network.
    /// </summary>
    public void CompleteRun(bool checkConditions=true)
    {
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CompleteTower))
        {
            return;
        }

        if(checkConditions)
        {
            if(ClaimRewardsDisabled)
            {
                Core.App.ShowModalPanel(Core.App.T("tower"), Core.App.T("towerCompleteOne"), Core.ModalPanelManager.Avatar.COLONEL);
            }
            else
            {
                Core.App.ShowModalPanel(Core.App.T("tower"), Core.App.T("towerCompleteConfirm"), Core.App.T("yes"),
                    () =>
                    {
                        CompleteRun(false);
                    }, Core.App.T("no"), null);
			 }
        }
        else
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("command", "complete");
            Core.App.getNetworkManager().queryEvent("TowerManager", data, "completeRun");
        }
    }

    /// <summary>
    /// Starts the reward reveal only when both the response and its reward list are non-null.
    /// </summary>
    public void SyncUI(Core.ServerRewards serverRewards)
    {
        if(serverRewards != null && serverRewards.rewards != null)
        {
            StartCoroutine(iCompleteRun(serverRewards.rewards));
        }
    }

    /// <summary>
    /// Hides the normal panels and shows the completion panel. After mainWait it adds one reward
    /// clone every waitBetweenRewards seconds, syncing the matching counter as each one appears.
    /// </summary>
    public IEnumerator iCompleteRun(List<Core.RewardItem> towerRewards)
    {
        rewardsGO.SetActive(false);
        buttonsGO.SetActive(false);

        towerCompleteGO.SetActive(true);
        yield return new WaitForSeconds(mainWait);

        foreach(Core.RewardItem reward in towerRewards)
        {
            QuestRewardScript rTemplateCompleteReward = Instantiate(rTemplateComplete);
            rTemplateCompleteReward.Init(reward);
            rTemplateCompleteReward.gameObject.SetActive(true);
            rTemplateCompleteReward.transform.SetParent(towerCompleteContent, false);
            SyncCounter(reward);
            yield return new WaitForSeconds(waitBetweenRewards);
        }

        yield return null;
    }

    /// <summary>
    /// Passes each counter the difference between the saved total and its displayed value, so every
    /// counter ends on the saved amount. For example, saved gold 500 with 420 shown passes 80.
    /// Energy is synced through its panel.
    /// </summary>
    public void SyncCounters()
    {
        Core.Class.SaveGame.SaveGame saveGame = Core.App.getSaveGame();

        goldCounter.onCoinReceived(Core.App.getNID(), saveGame.getGold() - goldCounter.value, false);
        gemsCounter.onCoinReceived(Core.App.getNID(), saveGame.getGems() - gemsCounter.value, false);
        towerCounter.onCoinReceived(Core.App.getNID(), saveGame.getTowerCoins() - towerCounter.value, false);

        energyPanel.SyncData();
    }
    /// <summary>
    /// Only rewards with key "currency" and a sub of "gold", "gems" or "towerCoins" move a counter.
    /// Any other reward is ignored.
    /// </summary>
    public void SyncCounter(Core.RewardItem reward)
    {
        if(reward != null)
        {
            if(reward.key != null && reward.key.CompareTo("currency") == 0)
            {
                switch(reward.sub)
                {
                    case "gold":
                        goldCounter.onCoinReceived(Core.App.getNID(), Core.App.getSaveGame().getGold() - goldCounter.value, true);
                        break;
                    case "gems":
                        gemsCounter.onCoinReceived(Core.App.getNID(), Core.App.getSaveGame().getGems() - gemsCounter.value, true);
                        break;
                    case "towerCoins":
                        towerCounter.onCoinReceived(Core.App.getNID(), Core.App.getSaveGame().getTowerCoins() - towerCounter.value, true);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Waits one frame before reading sizes. The target offset is -localY + (floorHeight +
    /// viewportHeight)/2, clamped between viewportHeight - contentHeight and 0. For example, a
    /// floor at y 1000 with height 200 in an 800-high viewport gives -500. With 3000 of content the
    /// floor limit is -2200, so -500 is kept.
    /// </summary>
    private IEnumerator SnapTo(TowerFloor floor, bool async=false, TowerFloor oldFloor = null)
    {
        yield return null;
		
        RectTransform oldRect = null;
        // With an old floor, the content first jumps to that floor (clamped only at 0), turns its
        // lights on with false, and waits half a second before moving on.
        if(oldFloor)
        {
            oldRect = oldFloor.GetComponent<RectTransform>();
            var oldRectRect = oldRect.rect;
            float oldRectHeight = oldRectRect.height;
            var oldFloorPosition = new Vector2(0.0f, -oldFloor.transform.localPosition.y + (oldRectHeight + (floorsViewport.rect.height - oldRectHeight)/2.0f)); 
            if(oldFloorPosition.y > 0)
            {
                oldFloorPosition = Vector2.zero;
            }
            if(oldRect)
            {
                floorsContent.anchoredPosition = oldFloorPosition;
            }

            oldFloor.lightsON(false);
            yield return new WaitForSeconds(0.5f);
        }
		
        var origin = floorsContent.anchoredPosition;
        var target = floor.transform;
        var rectChild = target.GetComponent<RectTransform>();
        var rectRect = rectChild.rect;
        float rectHeight = rectRect.height;
        Vector2 newPosition = new Vector2(0.0f, -target.localPosition.y + (rectHeight + (floorsViewport.rect.height - rectHeight)/2.0f)); 
        Rect frect = floorsViewport.rect;
        float maxPositionY = frect.height - floorsContent.rect.height;
        if(newPosition.y < maxPositionY)
        {
            newPosition = new Vector2(0.0f, maxPositionY);
        }
        if(newPosition.y > 0)
        {
            newPosition = Vector2.zero;
        }
		
        // In the animated case, the old floor's lights go off, the content slides to the target,
        // and the floor's particle object is shown if it has one.
        if(async)
        {
            if(oldFloor)
            {
                oldFloor.lightsOFF();
            }
			
            yield return StartCoroutine(MoveScrollRect(origin, newPosition));
			
            if(floor.particle)
            {
                floor.particle.SetActive(true);
            }
            yield return new WaitForSeconds(0.2f);		
        }
        else 
        {
            floorsContent.anchoredPosition = newPosition;
        }

        yield return null;

        // The arrival sound plays only while the tower is open and not yet complete. The rooftop
        // floor uses its own clip.
        if(!Core.App.getTower().isTowerComplete() && Core.App.getSaveGame().isTowerOpen())
        {
            if(floor.IsRooftop)
            {
                Core.App.PlaySound(azoteaOpen);
            }
            else
            {
                Core.App.PlaySound(newFloor);
            }
        }
        floor.lightsON(true);
	}
	
	
    /// <summary>
    /// Raises the lerp factor by 0.05 each frame, so the content reaches the target in about twenty
    /// frames. Vector2.Lerp clamps the factor at 1, after which the rounded y values match and the
    /// loop ends.
    /// </summary>
    IEnumerator MoveScrollRect(Vector2 origin, Vector2 newPosition)
    {
        float delta = 0.05f;
        while(Math.Round(floorsContent.anchoredPosition.y) != Math.Round(newPosition.y))
        {	
            floorsContent.anchoredPosition = Vector2.Lerp(origin, newPosition, delta);
            delta += 0.05f;		
            yield return null;
        }
    }

}
