/*
 * Rating prompt that logs being shown, accepted or declined, and removes itself after either
 * answer.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasRateUs : MonoBehaviour
{
	public void Start(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show,"rateus");
	}
	
	public void Rate(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info,"rateus_YES");
		ServerDialog sd = GetComponent<ServerDialog>();
		// The store link is the second entry of the attached ServerDialog's parameters. The rated
		// flag is saved and the link opened only when exactly two parameters exist; otherwise the
		// dialog just closes.
		if(sd != null && sd.paramList != null && sd.paramList.Length == 2)
		{
			PlayerPrefs.SetInt(Core.Constants.PLAYER_PREFS_RATEUS,1);
			Application.OpenURL(sd.paramList[1]);
		}
		Close();
	}
	
	public void NotNow(){
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel,"rateus");
		Close();
	}
	
	public void Close(){
		gameObject.SetActive(false);
		Destroy(transform.gameObject);
	}
}
