/*
 * Fills a rune detail panel. It toggles between content and the no-rune placeholder and passes the
 * rune to the item view. It then hides every option line and re-enables one line per option string
 * through NanoOption. Finally, it writes the set bonus from the rune settings in the game config.
 */
using System.Collections.Generic;
using Assets.Core.Class.SaveGame;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class NanobotInfo : MonoBehaviour
{
	public NanobotItem nanobotItem;
	public Text nanoName;
	public List<NanoOption> options;
	public Text setInfo;

	public GameObject content;
	public GameObject noRune;

	public Text shopCostText;
	public ButtonEx shopBuy;

	public void Init(SavedRuneInfo rune)
	{
		if (content)
			content.SetActive(rune != null);

		if (noRune)
			noRune.SetActive(rune == null);

		if (rune == null)
			return;
		
		nanobotItem.Init(rune);

		ResetOptions();

		if (rune.o != null && rune.o.Length > 0)
		{
			int i;
			for (i = 0; i< rune.o.Length; i++)
			{
				options[i].Init(rune.o[i]);
			}
		}

		Core.Class.GameConfig.Runes r = App.getGameConfigData().runes;
		string set = rune.s;
		// Only the translation key is renamed; getSetPieces and getSetEffect still receive the raw
		// set code.
		if (set.CompareTo("ctr") == 0)
			set = "critRate";
		if (set.CompareTo("ctd") == 0)
			set = "critDmg";
		
		setInfo.text = "Bonus Set " + r.getSetPieces(rune.s).ToString() + ": <color=#00dd00>" + 
			App.T(set + "Short") + " +" + r.getSetEffect(rune.s).ToString() + " %</color>";
	}

	public void Close()
	{
		// Drops the attached buy handlers so that later openings do not keep old listeners.
		shopBuy.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}

	void ResetOptions()
	{
		foreach (NanoOption op in options)
		{
			op.gameObject.SetActive(false);
		}
	}
}
