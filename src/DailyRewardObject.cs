/*
 * Drives one day's cell in the daily-reward grid. Init sizes the cell and fills its day number,
 * amount and icon, then UpdateClaimStatus reads the day's status from the save game and wires the
 * button. A click registers the cell in the manager's inProgressRewards and sends a
 * claimDailyReward network event; the Claimed setter shows the claimed state with its animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using Core;

[AddComponentMenu("[ PeltaVex ]/DailyRewardManager/DailyRewardObject", 1)]
[DisallowMultipleComponent]
public class DailyRewardObject : MonoBehaviour
{
    [Header("Properties")]
    public Button button;
    public Text days;
    public Image icon;
    public Text amount;
    public GameObject claimedObject;
    public Animator animator;
    public GameObject highlight;
    public GameObject main;
    public Text dateInfo;

    bool isClaimable = false, claimed = false;
    private DailyRewardManager dailyManager;

    public bool IsClaimable { get { return isClaimable; } }

    public bool Claimed
    {
        get { return claimed; }
        // Setting true switches the cell to its claimed look and fires the Claimed trigger;
        // setting false only stores the flag and leaves the visuals as they are.
        set
        {
            claimed = value;
            if (claimed)
            {
                button.interactable = false;
                claimedObject.SetActive(true);
                highlight.SetActive(false);
                animator.SetTrigger("Claimed");
                isClaimable = false;
            }
        }
    }

    public void OnEnable()
    {
        // Puts the highlight back when the cell is enabled again while still waiting to be
        // claimed.
        if (isClaimable && !claimed)
            highlight.SetActive(true);
    }

    public void Init(DailyRewardManager dailyManager, RewardItem dailyReward, int day0)
    {
        // Every sixth cell gets emphasis: (day0 + 1) % 6 == 0 holds for day0 = 5 and 11, i.e. days
        // 6 and 12, whose icon, amount, main body and claimed overlay are scaled or resized and
        // shifted 25 units right.
        RectTransform rectTransform = icon.GetComponent<RectTransform>();

        //checando se o item é o último, é preciso dar um destaque a ele
        if ((day0 + 1) % 6 == 0)
        {
            //aumentando tamanho da moedinha no bau final.
            if (rectTransform)
                rectTransform.localScale = new Vector3(1.3f, 1.3f, 1.0f);

            //aumetando tamanho do amount quantity para 20% a mais para dar destaque ao item semanal.
            RectTransform amountRect = amount.GetComponent<RectTransform>();
            if (amountRect)
                amountRect.localScale = new Vector3(1.2f, 1.2f, 1.0f);

            //aumentando um pouco o botão
            RectTransform mainRectTransform = main.GetComponent<RectTransform>();
            if (mainRectTransform)
            {
                mainRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 150);
                mainRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120);
                mainRectTransform.anchoredPosition = new Vector2(mainRectTransform.anchoredPosition.x + 25.0f, mainRectTransform.anchoredPosition.y);
            }

            //claimed objetc resize
            RectTransform claimedObjectRect = claimedObject.GetComponent<RectTransform>();
            if (claimedObjectRect)
            {
                claimedObjectRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 175);
                claimedObjectRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 150);
                claimedObjectRect.anchoredPosition = new Vector2(claimedObjectRect.anchoredPosition.x + 25.0f, claimedObjectRect.anchoredPosition.y);

            }
        }

        this.dailyManager = dailyManager;
        days.text = (day0 + 1).ToString();
        amount.text = App.T("x") + " " + dailyReward.quantity.ToString("N0", App.getCultureInfo());
        icon.sprite = dailyReward.getSprite();

        // A reward with key token and sub special gets a fixed 52 by 52 icon; on a sixth-day cell
        // this adds to the 1.3 scale set above.
        if (!string.IsNullOrEmpty(dailyReward.key) && !string.IsNullOrEmpty(dailyReward.sub)
            && dailyReward.key.CompareTo("token") == 0 && dailyReward.sub.CompareTo("special") == 0
            && rectTransform)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 52.0f);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 52.0f);
        }

        // The date label shows on the cell whose zero-based day equals the login count minus one,
        // e.g. a login count of 3 shows it on day0 = 2.
        if (day0 == (App.getSaveGame().getDailyRewardLoginCount() - 1))
            dateInfo.gameObject.SetActive(true);

        // Passing false makes an already claimed day jump to its end state instead of replaying
        // the claim animation.
        UpdateClaimStatus(day0, false);
    }

    public void UpdateClaimStatus(int day0, bool showClaimAnim = true)
    {
        int status = App.getSaveGame().getDailyRewardStatus(day0);
        // Status 1 means claimable and 2 means claimed; isClaimable is recomputed on every call.
        isClaimable = status == 1;

        if (showClaimAnim)
            Claimed = status == 2;
        else if (status == 2)
        {
            // Without animation the claimed state is set directly, the date label is hidden, and
            // the Animator is jumped to the end of Claimed (normalized time 1) when it can play.
            claimed = true;
            claimedObject.SetActive(true);
            isClaimable = false;
            if (dateInfo)
                dateInfo.gameObject.SetActive(false);
            if (gameObject.activeSelf && animator.isActiveAndEnabled)
                animator.Play("Claimed", -1, 1.0f);
        }

        highlight.SetActive(isClaimable);
        // A claimable day enables the button and adds a click listener bound to this day0.
        if (isClaimable)
        {
            button.interactable = true;
            button.onClick.AddListener(() => { onClick(day0); });
        }
    }

    public void onClick(int day0)
    {
        // While an entry for this day exists in inProgressRewards, further clicks do nothing, so
        // one claimDailyReward request goes out per pending day.
        if (!dailyManager.inProgressRewards.ContainsKey(day0))
        {
            App.PlayUI(AudioCommon.ui_spend_click);
            dailyManager.inProgressRewards.Add(day0, this);
            Dictionary<string, object> p = new Dictionary<string, object>();
            p.Add("day", day0);
            App.getNetworkManager().queryEvent("claimDailyReward", p, day0.ToString());
        }
    }

}
