/*
 * Holds one text in several languages and returns the one matching the device language code. Any
 * code not listed uses xx.
 */
using UnityEngine;

[System.Serializable]
public class UI_Text {

    public string es;
	public string en;
	public string de;
	public string fr;
	public string it;
	public string pt;
	public string xx;
	
	public string getLanguage()
	{
		string name = null;
		string code = Core.Util.getLanguageCode();

		switch(code)
		{
			case "es":
				name = es;
			break;
			case "de":
				name = de;
			break;
			case "fr":
				name = fr;
			break;
			case "it":
				name = it;
			break;
			case "pt":
				name = pt;
			break;
			case "en":
				name = en;
			break;
            default:
				name = xx;
			break;
		}

		// A null entry falls back to xx, and "?undefined" is used if xx is also null. Empty
		// strings are returned as they are.
		if(name == null)
		{
			name = xx;
		}
		
		if(name == null)
		{
			name = "?undefined";
		}
		
		return name;
	}
}
