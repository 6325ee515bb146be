/*
 * Panel for combining crystals of one power into a crystal of the next power. Open works out the
 * source crystal key, takes the crystal and gold cost from game config and reads how many the
 * player owns. The property setters keep the labels in sync, and CrystalAmount turns the required
 * count red when the player has too few. Combine sends a combineCrystal network request, and Close
 * records a cancel unless a combine was sent.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using System.Collections.Generic;

public class CombineCrystals : MonoBehaviour {

	public Text crystal1AmountText;
	public Image crystal1;
	public Image crystal2;
	public Text crystal1Text;
	public Text crystal2Text;
	public Text goldCostText;

	private int _GoldCost;
	public int GoldCost {
		get {
			return _GoldCost;
		} 
		set {
			_GoldCost = value;
			goldCostText.text = _GoldCost.ToString ("N0", App.getCultureInfo ());
		}
	}

	private int _CrystalRequired;
	public int CrystalRequired {
		get {
			return _CrystalRequired;
		} 
		set {
			_CrystalRequired = value;
			crystal1Text.text = _CrystalRequired.ToString ();
		}
	}

	private int _CrystalAmount;
	public int CrystalAmount {
		get {
			return _CrystalAmount;
		} 
		set {
			_CrystalAmount = value;
			crystal1AmountText.text = App.T("youHave") + " " + _CrystalAmount.ToString ();
			// Compares against CrystalRequired, so that must be set first, as Open does.
			crystal1Text.color = (_CrystalAmount < CrystalRequired ? Color.red : Color.white);
		}
	}

	private string crystal1Key;
	private string crystal2Key;

	private bool buying;

	public void Open(CharacterEvolveMaterial crystal) {
		App.PlayUI (AudioCommon.ui_appear_panel);

		crystal2Key = crystal.key;
		// Replaces every occurrence of the power digit with power minus one, e.g. power 3 turns
		// each "3" in the key into "2".
		crystal1Key = crystal.key.Replace(crystal.power.ToString(), (crystal.power - 1).ToString());

		crystal1.sprite = Util.getItemSprite ("crystal", crystal1Key);
		crystal2.sprite = Util.getItemSprite ("crystal", crystal.key);

		crystal2Text.text = "1";

		var combine = App.getGameConfigData ().combine;
		// Only powers 2 and 3 set costs; other powers keep the previous values.
		switch(crystal.power) {
			case 2:
				CrystalRequired = combine.mediumCrystalCost;
				GoldCost = combine.mediumGoldCost;
				break;
			case 3:
				CrystalRequired = combine.highCrystalCost;
				GoldCost = combine.highGoldCost;
				break;
		}

		CrystalAmount = App.getSaveGame().getCrystal(crystal1Key);

		gameObject.SetActive (true);
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.show, "combine-" + crystal2Key);
	}

	public void UpdateCrystals(Dictionary<string,int> crystals) {
		int amount = CrystalAmount;
		// The amount changes only when the dictionary contains the source crystal key.
		if (crystals.TryGetValue (crystal1Key, out amount)) {
			CrystalAmount = amount;
		}
	}

	public void Combine() {
		// The red color from the CrystalAmount setter is the shortage check; in that case a modal
		// explains and no request is sent.
		if (crystal1Text.color == Color.red) {
			App.ShowModalPanel(App.T("combine"), string.Format(App.T("notEnoughCombine"), App.T(crystal1Key + "Short")),ModalPanelManager.Avatar.COLONEL, string.Empty);
			return;
		}
		
		buying = true;
		App.PlayUI (AudioCommon.ui_spend_click);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add ("target", crystal2Key); // Objetivo
		App.getNetworkManager().queryEvent ("combineCrystal", data);

		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, "combine-" + crystal2Key);
	}

	public void Close() {
		App.PlayUI (AudioCommon.ui_back_click);
		gameObject.SetActive (false);

		if (!buying){
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.cancel, "combine-" + crystal2Key);
		}
		// Reset so the next Open starts as not buying.
		buying = false;
	}
}
