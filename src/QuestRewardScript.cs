/*
 * Fills one reward row with the item sprite and the quantity, so 1500 becomes "x1,500" under an
 * English culture.
 */
using Core;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class QuestRewardScript : MonoBehaviour {

    public Image icon;
    public Text amount;

    public void Init(RewardItem reward) {
        icon.sprite = Util.getItemSprite(reward.key, reward.sub);
        amount.text = "x" + reward.quantity.ToString("N0", App.getCultureInfo());
    }
}
