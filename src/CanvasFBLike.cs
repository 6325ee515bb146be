/*
 * Reward popup for a like: it logs being shown, displays the configured reward as "x" plus the
 * amount, and logs whichever answer is picked. Only Like asks the network manager to register the
 * like, and both answers destroy the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasFBLike : MonoBehaviour
{
	public Text rewardAmount;

	public void Start(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show,"fbLike");
		rewardAmount.text = "x" + Core.App.getGameConfigData().gameData.fbLikeReward.ToString();
	}
	public void Like(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info,"fbLike_YES");
		Core.App.getNetworkManager().FBLike();
		Close();
	}
	public void NotNow(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel,"fbLike");
		Close();
	}
	public void Close(){
		gameObject.SetActive(false);
		Destroy(transform.gameObject);
	}
}
