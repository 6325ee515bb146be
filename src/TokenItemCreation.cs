/*
 * Sets up one entry for a hero's creation tokens. Init maps the token key to a hero, fills in the
 * icon, name, sustance name and cost data, and then assigns Amount. The Amount setter writes the
 * count text, colours the item white or red against tokensNeeded, and sets Available to match.
 * Init has to run before Amount is set, because tokensNeeded comes from the tier cost lookup
 * inside Init.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Core.Class.Heroes;

public class TokenItemCreation : MonoBehaviour
{
    //######################################
    // - FIELDS

    // Runtime
    [Header("Runtime(Debug)")]
    public string key;
    public int cost;
    public int tokensNeeded;
    public string sustanceName;
    [Header("Properties")]

    // UI
    public Image icon;
    public Text currentAmount;
    public Text separator;
    public Text requiredAmount;
    public GameObject highlighted;

    public ButtonEx button;

    //######################################
    // - PRIVATE FIELDS
    private int amount;
    private bool _available;

    //######################################
    // - PROPERTIES
    public int Amount
    {
        get { return amount; }
        set
        {
            amount = value;
            currentAmount.text = amount.ToString();

            // Reaching the threshold exactly counts as enough: 10 tokens with 10 needed shows
            // white and sets Available to true.
            if (amount >= tokensNeeded)
            {
                currentAmount.color = Color.white;
                separator.color = Color.white;
                requiredAmount.color = Color.white;
                icon.color = Color.white;

                Available = true;
            }
            else
            {
                currentAmount.color = Color.red;
                separator.color = Color.red;
                requiredAmount.color = Color.red;
                // A zero alpha makes the icon fully transparent, not just greyed, while tokens are
                // short.
                icon.color = new Color(0.5f, 0.5f, 0.5f, 0f);

                Available = false;
            }
        }
    }

    public bool Available { get => _available; set => _available = value; }

    // ######################################
    // - METHODS

    public bool Init(KeyValuePair<string, int> token)
    {
        // The hero lookup and the object name use the dotted form, so "a_b" becomes "a.b", while
        // key keeps the raw underscored form.
        string _key = token.Key.Replace('_', '.');

        // Buscar heroe en la lista
        HeroDefinition hero = Core.App.getHeroList()[_key];
        if (hero == null)
        {
            Debug.LogWarning($"<color=purple><b>TokenItemCreation - Error</b></color>\n" +
                $"Not found HeroKey:{_key}");
            return false;
        }
        HeroBasicInfo heroinfo = new HeroBasicInfo(hero, false, 0);
        if (heroinfo == null)
        {
            return false;
        }

        // Fields are written only after the hero is found, so an Init that returns false leaves
        // them unchanged.
        key = token.Key;
        sustanceName = "X-" + hero.name;
        // Set Name
        name = _key;
        // Set Icon
        this.icon.sprite = Core.Util.getHeroSprite(heroinfo, "blueprint", -1);
        // Buscar en la lista
        Core.App.getGameConfigData().creationTokens.getCost(heroinfo.tier, out tokensNeeded, out cost);


        // Set Amount
        Amount = token.Value;

        // Set Needed
        requiredAmount.text = tokensNeeded.ToString();

        // Everything OK
        return true;
    }

}
