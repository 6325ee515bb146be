/*
 * Drives one creation-source button for cubes, gems or hero tokens. InitWithCube or InitTokens
 * sets the type, key, icons and background tint, then UpdateItemAmount reads the matching count
 * from the save game. That count goes through Amount, whose setter refreshes the count text and
 * dims it when the source cannot be used. Only the init methods fetch the canvas group, so Amount
 * cannot dim anything until one of them has run.
 */
using System;
using SmartLocalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Core.Class.GameConfig;
using Core.Class.Heroes;

public class SustanceItemCreation : MonoBehaviour {
	[Header("Runtime(Debug)")]
	public string key;
	public string sustanceName;
	public int cost;

	[Header("Properties")]
	public NotificationMark newMark;
	public Image icon;
	public Image charactersImage;
	public Text sustanceNameText;
	public GameObject tiersInfo;
	public GameObject amountObject;
	public Text tiers;
	public Text label;
	public Text amountAvailable;
	public Button button;
	public GameObject highlighted;
	public Image background;
	public enum CreationType {Cube, Gems, Token, X};
	public CreationType type;

	[HideInInspector]
	public int tokensNeeded;
	[HideInInspector]
	public CreationCube cubeInfo;

	private CanvasGroup cg;
	private int amount;

	/// <summary>
	/// Cube and token counts show as a bare number and dim to 0.6 alpha at 0 or below. Gems show
	/// "amount/cost", for example 40/50, and stay dimmed while the amount is below cost. Type X
	/// only stores the value.
	/// </summary>
	public int Amount {
		get{
			return amount;
		}
		set {
			amount = value;
			if (type == CreationType.Cube || type == CreationType.Token)
			{
				amountAvailable.text = amount.ToString();
				if (cg)cg.alpha = (amount <= 0) ? 0.6f : 1;
			}
			else if (type == CreationType.Gems) {
                amountAvailable.text = amount + "/" + cost;
				if (cg)cg.alpha = (amount < cost) ? 0.6f : 1;
			}
		}
	}

	public void InitWithCube(string cubeClass){
		cg = amountObject.GetComponent<CanvasGroup>();
		// Only the class "XGems" is treated as gems; every other class is a cube. key is set here,
		// before TintBackground, which reads it.
		type = (cubeClass.CompareTo("XGems") == 0) ? SustanceItemCreation.CreationType.Gems : SustanceItemCreation.CreationType.Cube;
		this.name = key = cubeClass;
		this.cubeInfo = Core.App.getGameConfigData().creationCubes[cubeClass];
		cost = cubeInfo.cost;
		icon.sprite = getSprite(cubeClass);
		charactersImage.sprite = getCharactersSprite(cubeClass);

		TintBackground();

		sustanceName = cubeClass;
		sustanceNameText.text = Core.App.T(sustanceName);
		// Shows the cube's tier range, so minTier 2 and maxTier 4 display as "2-4".
		tiers.text = cubeInfo.minTier + "-" + cubeInfo.maxTier;
		tiersInfo.SetActive(true);
		label.text = Core.App.T("amount:");
		UpdateItemAmount();
	}

    public void InitTokens()
    {
        cg = amountObject.GetComponent<CanvasGroup>();
        type = CreationType.Token;
        this.name = "token";
        key = "XToken";
        sustanceName = "XToken";
        sustanceNameText.text = Core.App.T(sustanceName);
        // An empty key always gives the missing-blueprint icon.
        icon.sprite = getBlueprintSprite(string.Empty);
        charactersImage.sprite = getCharactersSprite("XTokens");

        TintBackground();

        label.text = Core.App.T("tokenHeroAvailable");
        UpdateItemAmount();
    }

	/// <summary>
	/// Splits key on 'X' and matches the lowercased second part, so "XPremium" gives ["",
	/// "Premium"] and then "premium". An unknown name, or a missing or empty second part, leaves
	/// the background colour unchanged.
	/// </summary>
	private void TintBackground()
	{
		if (string.IsNullOrEmpty(key))
			return;


		string subtancia = string.Empty;

		string[] parts = key.Split(new char[] { 'X' });
		subtancia = Core.Util.TryGetValue(parts, 1);

		if (string.IsNullOrEmpty(subtancia))
			return;
	
		subtancia = subtancia.ToLower();

		switch (subtancia)
		{
            case "token":
				background.color = new Color(1, 0.6f, 0);
				break;
			case "basic":
				background.color = new Color(0, 0.15f, 1f);
				break;
			case "premium":
				background.color = new Color(0.6f, 0.15f, 0);
				break;
			case "gems":
				background.color = new Color(0, 0.7f, 0f);
				break;
			case "green":
				background.color = new Color(0.1f, 0.6f, 0.1f);
				break;
			case "red":
				background.color = new Color(0.6f, 0.1f, 0.1f);
				break;
			case "blue":
				background.color = new Color(0.4f, 0.4f, 0.8f);
				break;
			case "dark":
				background.color = new Color(0.6f, 0.2f, 0.6f);
				break;
			case "light":
				background.color = new Color(0.9f, 0.9f, 0.9f);
				break;
		}
	}

	public void UpdateItemAmount()
	{
		if (type == CreationType.Cube)
		{
			this.Amount = App.getSaveGame().getCubes(this.key);
            
		}
		else if (type == CreationType.Gems)
		{
			this.Amount = App.getSaveGame().getGems();
		}
        else if (type == CreationType.Token)
        {
            // Token counts come from CountTokensAvailable(true). Type X matches no branch, so
            // Amount is left unchanged.
            this.Amount = App.getSaveGame().CountTokensAvailable(true);            
        }
	}
		
	public Sprite getSprite(string sub){
		// "XGems" loads the gems currency icon; any other class loads Items/cube/ followed by the
		// class name.
		return (sub.CompareTo("XGems") == 0) ? Resources.Load<Sprite>("Items/currency/gems") :Resources.Load<Sprite>("Items/cube/" + sub);
	}

	public Sprite getBlueprintSprite(string key){
		return (string.IsNullOrEmpty(key)) ?
			Resources.Load<Sprite>("Icons/missing.blueprint") :
			VResources.Load<Sprite>(Core.Class.Heroes.HeroList.getHeroPrefabFolder(key) + "/icons/blueprint");
	}

	/// <summary>
	/// Builds a sprite from image bytes stored as a TextAsset at JPG/&lt;key&gt;.png. It logs a
	/// warning and returns null when that asset is absent, and returns null on any exception.
	/// </summary>
	public Sprite getCharactersSprite(string key){
		try
		{
			var path = string.Format("JPG/{0}.png", key);
			var textureFile = Resources.Load<TextAsset>(path);

			if (textureFile == null)
			{
				Debug.LogWarning("<b>getCharactersSprite : " + path + "</b>\nFile not found!", null);
				return null;
			}

			// LoadImage replaces the 4x4 size with the image's own size, and passing true drops
			// the CPU-side copy after upload. The sprite's pivot is its bottom-left corner.
			var tex = new Texture2D(4, 4, TextureFormat.BGRA32, false, true);
			tex.LoadImage(textureFile.bytes, true);
			var sprite = Sprite.Create(tex, 
				new Rect(0f, 0f, tex.width, tex.height), new Vector2(0f, 0f));
			return sprite;
		}
		catch (Exception)
		{
			return null;
		}
	}
}
