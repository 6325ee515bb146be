/*
 * Reusable message box driven by three Show overloads. Each one plays the appear sound, activates
 * the panel, clears old button listeners, wires OK to close plus any caller callback, and fills
 * the texts. Show never hides the cancel row or the item icon and never turns highlights back to
 * blue. Reset restores those defaults, so they persist from one Show to the next unless Reset runs
 * in between. Two flags record whether caller callbacks are attached, and Update reads them to
 * decide whether Escape may dismiss the panel.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

[DisallowMultipleComponent]
[AddComponentMenu("[ PeltaVex ]/ModalPanel/ModalPanel", 2)]
public class ModalPanel : MonoBehaviour {

	public Image avatar;
	public Text modalTitle;
	public Text modalText;
	public Image item;
	public Button okButton;
	public Text okText;
	public GameObject okButtonPanel;
	public Button cancelButton;
	public Text cancelText;
	public GameObject cancelButtonPanel;
	public Sprite worker;
	public Sprite host;
	public Sprite hostError;
	public Vector3[] avatarPositions;
	/// <summary>
	/// True when the OK button carries a caller callback in addition to closing.
	/// </summary>
	bool okListeners;
	/// <summary>
	/// True only when the cancel button carries a non-null caller callback.
	/// </summary>
	bool cancelListeners;
	Image okBtnImage;
	Image cancelBtnImage;
	Sprite blueBtn;
	Sprite greenBtn;

	void OnEnable(){
		// Moving to the last sibling draws the panel above its siblings each time it is enabled.
		transform.SetAsLastSibling();
	}

	public void Awake(){
		// Button images and both sprites are cached once here, and every later sprite swap checks
		// that the image exists.
		okBtnImage = okButton.GetComponentInChildren<Image>();
		cancelBtnImage = cancelButton.GetComponentInChildren<Image>();
		blueBtn = VResources.Load<Sprite>("UI/BotonAzulCuadrado");
		greenBtn = VResources.Load<Sprite>("UI/BotonVerdeCuadrado");
	}

	// Update is called once per frame
	public void Update () {
		// Escape dismisses only when no caller callback would be skipped. A cancel callback blocks
		// it, and an OK callback blocks it unless the cancel row is visible. So the plain overload
		// closes on Escape, while the overload with an OK callback alone ignores it.
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(cancelListeners){
				return;
			}
			if(okListeners && !cancelButtonPanel.activeInHierarchy){
				return;
			}
			ClosePanel();
		}
	}

	public void Show(string title, string text, string ok, string item){
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel,0.0f);
		gameObject.SetActive(true);

		// Add Listener to close Window
		okButton.onClick.RemoveAllListeners();
		// OK only closes here, so okListeners is false and Escape can also close.
		okButton.onClick.AddListener(ClosePanel);
		okListeners = false;

		cancelButton.onClick.RemoveAllListeners();
		cancelListeners = false;

		modalTitle.text = title;
		modalText.text = text;
		okText.text = ok;
		okButtonPanel.SetActive(true);
		// An empty key leaves the item icon as it was, because this overload only ever activates
		// it.
		if(!string.IsNullOrEmpty(item)){
			this.item.gameObject.SetActive(true);
			setItemSprite(item);
		}
		if(okBtnImage){
			okBtnImage.sprite = greenBtn;
		}
	}

	public void Show(string title, string text, string ok, UnityAction okEvent){
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel,0.0f);
		gameObject.SetActive(true);

		okButton.onClick.RemoveAllListeners();
		okButton.onClick.AddListener(ClosePanel);
		// ClosePanel is added before okEvent, so the panel hides first and then the callback runs.
		okButton.onClick.AddListener(okEvent);
		okListeners = true;
	
		cancelButton.onClick.RemoveAllListeners();
		cancelListeners = false;

		modalTitle.text = title;
		modalText.text = text;
		okText.text = ok;
		okButtonPanel.SetActive(true);
		if(okBtnImage){
			okBtnImage.sprite = greenBtn;
		}
	}

	public void Show(string title, string text, string ok, 	UnityAction okEvent,
														string cancel, UnityAction cancelEvent,
														string item, string highlighBtn){

		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel,0.0f);
		gameObject.SetActive(true);

		okButton.onClick.RemoveAllListeners();
		okButton.onClick.AddListener(ClosePanel);
		okButton.onClick.AddListener(okEvent);
		okListeners = true;

		cancelButton.onClick.RemoveAllListeners();
		// Cancel always closes the panel, and cancelEvent is added only when it is not null.
		cancelButton.onClick.AddListener(ClosePanel);
		cancelListeners = false;

		if(cancelEvent != null){
			cancelButton.onClick.AddListener(cancelEvent);
			cancelListeners = true;
		}
	
		modalTitle.text = title; 
		modalText.text = text;
		okText.text = ok;
		cancelText.text = cancel;

		okButtonPanel.SetActive(true);
		cancelButtonPanel.SetActive(true);
		if(!string.IsNullOrEmpty(item)){
			this.item.gameObject.SetActive(true);
			setItemSprite(item);
		}

		// "ok" or "cancel" turns that button green, any other non-empty value greens neither, and
		// an empty value defaults to OK.
		if(!string.IsNullOrEmpty(highlighBtn)){
			if(highlighBtn.CompareTo("ok") == 0){
				if(okBtnImage){
					okBtnImage.sprite = greenBtn;	
				}
			}else if(highlighBtn.CompareTo("cancel") == 0){
				if(cancelBtnImage){
					cancelBtnImage.sprite = greenBtn;
				}
			}
		}else if(okBtnImage){
			okBtnImage.sprite = greenBtn;
		}

	}

	private void setItemSprite(string key){
		string sub = string.Empty;
		string subType = string.Empty;
		// Any '-' makes the key a hero, using the part after the first '-' as the sprite name:
		// "hero-abc" gives "abc". Otherwise an '_' splits the key into key and sub: "token_abc"
		// gives token and abc.
		string[] keys = key.Split('-');
		if(keys.Length > 1){
			subType = keys[1];
			key = "hero";
		}else{
			keys = key.Split('_');
			if(keys.Length > 1){
				key = keys[0];
				sub = keys[1];
			}
		}

		// Every non-hero key logs a show event. Tokens log their sub, and any other key logs
		// itself.
		if(key.CompareTo("hero") != 0){
		if(key.CompareTo("token") == 0){
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show,"recharge-token-" + sub);
		}else{
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show,"recharge-" + key);
			}
		}
		// A key not listed here leaves the previous item sprite in place.
		switch(key){
		
		case "gold":
		case "gems":
		case "energy":
		case "arenaTickets":
		case "mojoCoin":
		case "towerCoins":
		case "quickKey":
			item.sprite = Core.Util.getItemSprite("currency",key);
			break;

		case "XBasic":
		case "XPremium":
			item.sprite = Core.Util.getItemSprite("cube",key + "Drop");
			break;

		case "token":
			item.sprite = Core.Util.getItemSprite("token",sub);
			break;

		case "hero":
			item.sprite = Core.Util.getItemSprite("ingame",subType);

			HorizontalLayoutGroup hlg = null; 
			hlg = item.GetComponentInParent<HorizontalLayoutGroup>();
			if(hlg)
			{
				// The negative padding and spacing pull the hero icon against the text, and Reset
				// restores 0 and 10.
				hlg.padding.left = -20;
				hlg.spacing = -20;
			}
			break;
		}
	}

	public void Reset(){
		cancelButtonPanel.SetActive(false);
		okText.text = Core.App.T("ok"); 
		cancelText.text = Core.App.T("no"); 
		avatar.gameObject.SetActive(false);
		avatar.transform.localPosition = new Vector3(0.0f,177.0f,0.0f);

		HorizontalLayoutGroup hlg = item.transform.parent.gameObject.GetComponent<HorizontalLayoutGroup>(); 
		if(hlg){
			hlg.padding.left = 0;
			hlg.spacing = 10;
		}
		item.gameObject.SetActive(false);

		if(okBtnImage){
			okBtnImage.sprite = blueBtn;
		}
		if(cancelBtnImage){
			cancelBtnImage.sprite = blueBtn;
		}
	}
	/// <summary>
	/// Only hides the panel and plays the back sound. Listeners stay attached until the next Show
	/// clears them.
	/// </summary>
	private void ClosePanel(){
		Core.App.PlayUI(Core.AudioCommon.ui_back_click,0.0f);
		gameObject.SetActive(false);
	}

}
