/*
 * Shows the next beginner reward with a countdown and lets the player claim it. The widget stays
 * hidden until the tutorial step ThirdMissionConfirm is done. UpdatePrize reads the next reward
 * from the save game and picks its icon, and Update refreshes the countdown each frame from the
 * save timer. OnClick sends a claim request once the timer has run out, or opens a reward tooltip
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class BeginnerRewards : MonoBehaviour {
    public Text timeOut;
    public GameObject activeParticle;
    public Image icon;
    public GameObject redeemFX;
    public int currentID;

    public AudioClip sndRedeem;

    [Header("Runtime - Debug")]
    public RewardItem nextReward;

    void Awake()
    {
        // -1 keeps the first UpdatePrize from matching a saved reward ID and skipping the setup.
        currentID = -1;
    }

    void Start () {

        if (App.getTutorialManager() == null)
        {
            return;
        }

        if (App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ThirdMissionConfirm) == false)
        {
            gameObject.SetActive(false);
        }
        else
        {
            this.UpdatePrize();
        }
    }

    private void OnEnable()
    {
        if (App.getTutorialManager() == null)
        {
            return;
        }

        if (App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.ThirdMissionConfirm) == false)
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdatePrize()
    {
        if (App.getSaveGame() == null)
        {
            return;
        }

        // Returns early when the reward ID has not changed, so repeated calls do not rebuild the
        // icon.
        if (App.getSaveGame().getNextBeginnerRewardID() == this.currentID)
        {
            Debug.Log("SAVE BEGINNER-REWARD ID =" + this.currentID);
            return;
        }

        this.nextReward = null;
        this.timeOut.text = string.Empty;
        activeParticle.SetActive(false);
        if (App.getSaveGame() == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        this.currentID = App.getSaveGame().getNextBeginnerRewardID();
        this.nextReward = App.getSaveGame().getNextBeginnerReward();

        if (this.nextReward == null)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            Sprite preview = null;
            Vector2 dim = new Vector3(0.75f, 0.75f, 1f);
            // Icon choice: gold currency uses the gold stack sprite, a hero uses its in-game
            // sprite at full scale when one exists, and a rune uses the rune set sprite at 0.6;
            // anything left without a sprite falls back to the reward's own sprite at 0.75.
            if (this.nextReward.key == "currency" && this.nextReward.sub == "gold")
            {
                preview = Util.getItemSprite("stack", "goldStack");
            }

            if (this.nextReward.key == "hero")
            {
                preview = Util.getItemSprite("ingame", this.nextReward.sub);

                if (preview != null)
                {
                    dim = Vector3.one;
                }
            }

            if (this.nextReward.key == "rune")
            {
                preview = Util.getItemSprite("runeSet", "runeSet");
                dim = new Vector3(0.6f, 0.6f, 1f);
            }

            if (preview == null)
            {
                preview = this.nextReward.getSprite();
                dim = new Vector3(0.75f, 0.75f, 1f);
            }

            icon.sprite = preview;
            this.icon.transform.localScale = dim;
        }
    }

    void Update () {

        if (nextReward == null)
        {
            return;
        }

        string diff = string.Empty;

        if(App.getSaveGame() == null){
            return;
        }

        // The nextBeginnerReward timer is compared with the current time; SecondsTo returns the
        // seconds left and writes a readable form into diff.
        int timeOut = App.getSaveGame().getTimer("nextBeginnerReward", false);

        long secs = Core.App.getTime().SecondsTo(timeOut, ref diff, true);

        if (secs > 0)
        {
            this.timeOut.text = diff;
        }
        else
        {
            // Once time is up, the particle marks the reward as ready and the countdown text is
            // cleared.
            if (activeParticle.activeSelf == false)
            {
                activeParticle.SetActive(true);
            }
            this.timeOut.text = string.Empty;
        }
    }

    public void ShowRedeemInfo()
    {
        ToastManager.Show(Core.App.T("mysteryCardOpen"));

        if (this.redeemFX != null)
        {
            // The effect is spawned as a child of this widget.
            GameObject fx = GameObject.Instantiate(this.redeemFX, transform);

            if (fx != null)
            {
                fx.SetActive(true);
            }
        }
    }

    public void OnClick()
    {

        // Clicks are ignored unless the tutorial accepts the BeginnerReward event at this point.
        if (App.getTutorialManager().expectedEvent(TutorialManager.Events.BeginnerReward) == false)
        {
            return;
        }

        App.PlayUI(AudioCommon.ui_appear_panel);

        string diff = string.Empty;

        int timeOut = App.getSaveGame().getTimer("nextBeginnerReward", false);

        long secs = Core.App.getTime().SecondsTo(timeOut, ref diff, true);

        // Claims only when a reward exists and less than one second remains; otherwise the reward
        // is previewed.
        if (nextReward != null && secs < 1)
        {
            // request redeem
            Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
            data.Add("day", 0);
            data.Add("type", "beginnerReward");

            // The claim reuses the claimDailyReward event, told apart by type beginnerReward and
            // day 0.
            App.getNetworkManager().queryEvent("claimDailyReward", data, "beginnerReward", 0.2f);

            if (sndRedeem != null)
            {
                App.PlayUI(sndRedeem, 0f, false);
            }
        }
        else
        {
            GameObject preview = TooltipReward.Open(this.nextReward);

            if (preview != null)
            {
                CanvasScaler scaler = preview.GetComponent<CanvasScaler>();

                if (scaler != null)
                {
                    // The tooltip canvas is scaled against an 800 by 700 reference and matches
                    // height only (matchWidthOrHeight 1).
                    scaler.referenceResolution = new Vector2(800, 700);
                    scaler.matchWidthOrHeight = 1f;
                }
            }

            MenuManager mmInstance = MenuManager.getSceneInstance();

            if (mmInstance != null)
            {
                mmInstance.HideCharacterDialog();
            }
        }
    }
}
