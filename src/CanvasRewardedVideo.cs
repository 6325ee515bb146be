using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Asks the player whether to watch a rewarded video for a bonus. The caller wires okButton and
/// cancelButton; FindAndClose removes the open dialog.
/// </summary>
public class CanvasRewardedVideo : MonoBehaviour
{
    public enum RewardedVideo
    {
        safe,
    }

    public Button okButton;
    public Button cancelButton;
    public Text info;
    public RewardItemScript reward;

    private static CanvasRewardedVideo runtimeCanvas;

    public void Init(RewardedVideo type, RewardItem item)
    {
        runtimeCanvas = this;
        info.text = App.T("rewardedVideo_" + type.ToString());
        reward.Init(item);
    }

    /// <summary>
    /// Returns true when a dialog was open and is now closed.
    /// </summary>
    public static bool FindAndClose()
    {
        if (!runtimeCanvas)
        {
            return false;
        }
        Destroy(runtimeCanvas.gameObject);
        runtimeCanvas = null;
        return true;
    }
}
