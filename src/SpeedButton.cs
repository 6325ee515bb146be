/*
 * Cycles the game speed 1→2→3→1 on each click, applies it as the time scale, saves it in the
 * settings and updates the "xN" label. Start loads the saved speed, except in the TutorialAlpha
 * scene where the inspector value is kept, and applies it.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using UnityEngine.SceneManagement;
using UI;
using static Core.Class.GameConfig;

public class SpeedButton : MonoBehaviour
{
	[Range (1, 10)]
	public int Speed = 1;
	public Tooltip lockToolTip;
	Text label;

	void Start ()
	{
		if (SceneManager.GetActiveScene().name.CompareTo("TutorialAlpha") != 0)
			Speed = App.getSettings().Speed;

		label = GetComponentInChildren<Text> ();

		UpdateLabel ();

		App.SetTimeScale (Speed);

	}

	void UpdateLabel()
	{
		label.text = "x" + Speed;
	
	}



	public void onClick()
	{
		App.PlayUI(Core.AudioCommon.sfx_shw_ui_general_click);

		//check lvl
		var levelneeded = false;
		if(App.getSaveGame().getPlayerLevel() < 3)
		{
			levelneeded = true;
		}

		//Disable fast forward for a while
		levelneeded = false;
		if (levelneeded && lockToolTip != null)
			{
				lockToolTip.SetHeaderAndInfo(App.T("lockedFeature"), App.T("lockedFastForward"));
				lockToolTip.gameObject.SetActive(true);
				return;
			}
		Speed ++;
		// Example: 3 becomes 4 and wraps to 1. The inspector range goes up to 10, but clicks never
		// go above 3.
		if (Speed > 3)
			Speed = 1;

		App.getSettings().Speed = Speed;
		App.getSettings().Save();

		App.SetTimeScale (Speed);

		UpdateLabel ();
		// Analytics gets the new speed after the settings are saved and the time scale is applied.
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "speedTo->"+Speed );
	}


}
