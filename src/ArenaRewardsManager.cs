using UnityEngine;
using Core;

/// <summary>
/// The arena's season rewards panel; its mark stays on until the player has looked at the chests
/// of the divisions once.
/// </summary>
public class ArenaRewardsManager : MonoBehaviour
{
    public GameObject newMark;

    public void OnEnable()
    {
        newMark.SetActive(!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_CHEST_REWARDS));
    }

    public void markSeasonRewardsAsSeen()
    {
        newMark.SetActive(false);
        if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_CHEST_REWARDS))
        {
            PlayerPrefs.SetString(Constants.PLAYER_PREFS_CHEST_REWARDS, "true");
            PlayerPrefs.Save();
        }
    }
}
