/*
 * Shows one rune stat line from a coded string. The part before '_' holds a key and an optional
 * marker after '-', and the part after '_' holds the number. For example, "key-p_12.7" shows the
 * translation of "keyShort" and "+12 %".
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class NanoOption : MonoBehaviour
{
	public Text option;
	public Text value;

	#region Public methods
	public void Init(string opt)
	{
		if (string.IsNullOrEmpty(opt))
			return;

		string[] strOption1 = opt.Split('_');

		if (strOption1.Length < 2)
			return;

		// Set the Rune Option
		string[] strOption2 = Util.TryGetValue<string>(strOption1, 0).Split('-');
		string runeOption = Util.TryGetValue<string>(strOption2, 0);
		string runeSymbol= Util.TryGetValue<string>(strOption1, 1);
		string percentageSymbol = Util.TryGetValue<string>(strOption2, 1);

		if (string.IsNullOrEmpty(runeOption) || string.IsNullOrEmpty(runeSymbol))
			return;

		// The ctr and ctd keys are renamed for translation and always shown as percentages.
		if (runeOption.CompareTo("ctr") == 0)
		{
			runeOption = "critRate";
			percentageSymbol = "p";
		}
		
		if (runeOption.CompareTo("ctd") == 0)
		{
			runeOption = "critDmg";
			percentageSymbol = "p";
		}

		option.text = App.T(runeOption + "Short");
		// Parsed with the invariant culture so that '.' works as the decimal point in every
		// locale, then floored: 12.7 becomes 12.
		value.text = "+" + Mathf.FloorToInt((float)System.Convert.ToDouble(runeSymbol, System.Globalization.CultureInfo.InvariantCulture));

		if (percentageSymbol == "p")
			value.text = value.text + " %";
		
		// Early returns leave the object's active state as it was.
		gameObject.SetActive(true);
	}
	#endregion
}
