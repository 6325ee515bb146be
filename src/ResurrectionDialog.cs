/*
 * Continue offer after a defeat. Start works out the gem price and shows it along with the
 * player's balance. Buying sends a continueGame event carrying the continue count and an event
 * flag, and declining tells the runner noContinueGame. Both paths log analytics and destroy the
 * parent object.
 */
using UnityEngine;
using UnityEngine.UI;
using BattleManager;
using Core.Class.Level;

public class ResurrectionDialog : MonoBehaviour
{
	public Text gemsTotalCount;
	public Text gemsText;
	public int gemCost = 0;
	public int continues = 0;
	public float gemCostScale = 1f;

	public void Start()
	{
		continues = 0;
		// The price is the base revival cost, doubled on event levels, then multiplied by one plus
		// the battle's continues. For example, base 10 on an event level with 2 continues gives 10
		// × 2 × 3 = 60.
		gemCost = Core.App.getGameConfig().getData().gameData.revivalCostGems;
		LevelSetup ls = Core.App.GetSharedLevelData();
		if(ls != null  && Core.Util.isLevelEvent(ls.levelKey))
			gemCost *= 2;

		BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();

		if( bm)
		{
			continues = bm.continues;
			gemCost *= (1 + continues);
		}

		gemsText.text = gemCost.ToString();
		if(gemsTotalCount)
			gemsTotalCount.text = string.Format("{0}: <color=#55ff55>{1}</color>",Core.App.T("gems"),Core.App.getSaveGame().getGems());

		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show,"continueGame");
	}
	
	public void OnBuyWithGems()
	{		
		Debug.Log("ResurrectionDialog Result = \n OnBuyGems");
		Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_light_click);
		
		int isEvent = 0;
		LevelSetup ls = Core.App.GetSharedLevelData();
		if(ls != null  && Core.Util.isLevelEvent(ls.levelKey))
			isEvent = 1;

		System.Collections.Generic.Dictionary<string, object> evData = new System.Collections.Generic.Dictionary<string, object>();
		evData.Add("Continues", continues);
		evData.Add("Event", isEvent);
		// The request carries only the continue count and the event flag, not the price shown in
		// the dialog.
		Core.App.getNetworkManager().queryEvent("continueGame", evData,string.Empty,0.2f);

		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy,"continueGame");
		Close();

	}
	
	public void OnCancelBuy()
	{		
		Debug.Log("ResurrectionDialog Result = \n OnCancelBuy");
		Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_close_click);
		
		Core.Runner runner = Core.App.getNetworkManager().GetRunner();
		if(runner)
			runner.OnAction("noContinueGame",gameObject);


		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel,"continueGame");
		Close();
	}
	
	
	public void Close(){
		gameObject.SetActive(false);
		// Destroys the parent rather than this object, so the dialog has to sit under a container
		// that owns it.
		Destroy(transform.parent.gameObject);
	}
}
