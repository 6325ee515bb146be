/*
 * Fills one shop tile from a Shop.ShopItem, and Init must run before the tile is shown. Init loads
 * the star sprites, resets the icons, stores the uid and tab, then takes one of two paths. Market
 * and Tower items switch on the item key (tokens, runes, heroes, crystals, cubes, currency,
 * locks), while other tabs pick a title, card and price. Packs then override the title and may
 * show the cheapest price among the IAP items of their open events. The Amount, Cost and
 * CurrencyKey setters write their values straight into the tile's texts and currency sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Core;
using Core.Class.Heroes;
using Core.Class.Shop;

using static Core.Class.ArenaPlayer;

public class ShopItemScript : MonoBehaviour {

    public Animator textAnim;
    public Shop.ShopItem shopInfo;

    public Text title;

    public ButtonEx button;
    public Image card;
    public GameObject purchased;
    public Image blueprint;
    public GameObject nanochip;
    public Text heroName;
    public GameObject starTemplate;
    public Transform starsContent;
    public Text amountText;
    public Image currencyImage;
    public Text costText;
    public Text subtitle;
    public GameObject youHaveGO;
    public Slider youHave;
    public Text tokensAmount;
    public GameObject lockGO;
    public GameObject notificationMark;

    public Image sustanceIco;
    public Image sustanceIcoBack;

    int amount;
    /// <summary>
    /// Setting Amount rewrites amountText with an x prefix and culture digit grouping, e.g. 1500
    /// shows as x1,500 under an English culture.
    /// </summary>
    public int Amount
    {
        get { return amount; }
        set
        {
            amount = value;
            amountText.text = "x" + this.amount.ToString("N0", App.getCultureInfo());
        }
    }
    int cost;
    /// <summary>
    /// Formats like Amount but without the prefix; Init writes costText directly for runes, string
    /// prices and pack prices.
    /// </summary>
    public int Cost
    {
        get { return cost; }
        set
        {
            cost = value;
            costText.text = this.cost.ToString("N0", App.getCultureInfo());
        }
    }

    string currencyKey;
    /// <summary>
    /// Setting the key also loads the matching currency sprite.
    /// </summary>
    public string CurrencyKey
    {
        get { return currencyKey; }
        set
        {
            currencyKey = value;
            currencyImage.sprite = Util.getItemSprite("currency", currencyKey);
        }
    }

    ShopManager.ShopTab type;
    /// <summary>
    /// Read-only; Init sets it to the given tab, except that one fixed uid is reported as
    /// GamePacks.
    /// </summary>
    public ShopManager.ShopTab Type
    {
        get { return type; }
    }

    string uid;
    /// <summary>
    /// For Cash items this is the IAP product header constant followed by the item uid; otherwise
    /// it is the item uid.
    /// </summary>
    public string UID
    {
        get { return uid; }
    }

    Sprite _silverStar;
    Sprite _evolvedStar;

    public void Init(Shop.ShopItem info, ShopManager.ShopTab type)
    {
        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");

        // The template stays hidden; FillStars clones it for each star.
        starTemplate.SetActive(false);
        // Substance icons start disabled and are turned on only for token and hero items whose
        // hero is found.
        if (sustanceIco)
            sustanceIco.enabled = false;
        if (sustanceIcoBack)
            sustanceIcoBack.enabled = false;

        shopInfo = info;
        uid = info.uid;

        #region Basic
        if (type == ShopManager.ShopTab.Cash)
        {
            this.uid = Constants.IAP_PRODUCT_HEADER_ANDROID + info.uid;
        }

        UI_Text uiSubtitle = info.subtitle;
        subtitle.gameObject.SetActive(uiSubtitle != null);
        if (uiSubtitle != null)
        {
            subtitle.text = uiSubtitle.getLanguage();
        }
        #endregion Subtitle

        #region TypeAndIcon
        this.type = type;
        // This override changes only the Type property; the branches below still test the type
        // parameter.
        if (uid == "s00000000")
            this.type = ShopManager.ShopTab.GamePacks;

        if (type == ShopManager.ShopTab.Market || type == ShopManager.ShopTab.Tower)
        {

            title.text = info.title;

            // A zero quantity hides the amount text instead of showing x0.
            if (info.quantity == 0)
                amountText.gameObject.SetActive(false);
            else
                Amount = info.quantity;

            Cost = info.cost;
            CurrencyKey = info.currency;

            purchased.SetActive(info.purchased);

            switch (info.key)
            {
                case "token":

                    int amount = 0;
                    int amountToCompleteToken = 0;

                    // Special tokens compare the saved special token count with the special cost;
                    // any other sub names a hero whose tokens are compared with the cost for its
                    // tier.
                    if (info.sub.CompareTo("special") == 0)
                    {
                        blueprint.sprite = Util.getItemSprite(info.key, info.sub);
                        blueprint.gameObject.SetActive(true);

                        amount = App.getSaveGame().getSpecialTokens();
                        amountToCompleteToken = App.getGameConfigData().creationTokens.getSpecialCost();
                    }
                    else
                    {
                        HeroDefinition specialHero = App.getHeroList()[info.sub];
                        // If no hero is found, both counts stay 0 and the tile shows 0/0 with an
                        // empty slider.
                        if (specialHero != null)
                        {
                            HeroBasicInfo hinfo = new HeroBasicInfo(specialHero, false, 0);
                            blueprint.sprite = Util.getHeroSprite(hinfo, "blueprint", -1);
                            blueprint.gameObject.SetActive(true);

                            if (sustanceIco)
                            {
                                sustanceIco.sprite = Util.getSustanceSprite(hinfo.substance, string.Empty);
                                sustanceIco.enabled = true;

                                if (sustanceIcoBack)
                                {
                                    sustanceIcoBack.sprite = Util.getSustanceSprite(hinfo.substance, "m");
                                    sustanceIcoBack.enabled = true;
                                }
                            }

                            amount = App.getSaveGame().getTokens(hinfo.key);
                            amountToCompleteToken = 0;
                            int marks;
                            App.getGameConfigData().creationTokens.getCost(hinfo.tier, out amountToCompleteToken, out marks);
                        }
                    }

                    card.sprite = Util.getItemSprite(string.Empty, string.Empty);
                    // Shows owned over required, e.g. 12/50, and the slider below uses the same
                    // pair as value and maximum.
                    tokensAmount.text = amount.ToString("N0", App.getCultureInfo()) + "/" + amountToCompleteToken.ToString("N0", App.getCultureInfo());

                    youHave.maxValue = (float)amountToCompleteToken;
                    youHave.value = (float)amount;
                    youHaveGO.SetActive(true);
                    break;

                case "rune":
                    NanobotItem nano = nanochip.GetComponent<NanobotItem>();
                    if (nano)
                    {
                        nano.Init(info.runeInfo, false);
                        nanochip.SetActive(true);
                    }
                    card.sprite = Util.getItemSprite(string.Empty, string.Empty);
                    // Runes show a localized info label in place of a price, with the currency
                    // icon hidden.
                    costText.text = App.T("info");
                    currencyImage.gameObject.SetActive(false);
                    break;

                case "hero":
                    HeroDefinition hero = App.getHeroList()[info.sub];
                    if (hero != null)
                    {
                        HeroBasicInfo hinfo = new HeroBasicInfo(hero, false, info.tier);
                        card.sprite = Util.getHeroSprite(hinfo, "card", -1);
                        card.gameObject.SetActive(true);

                        amountText.gameObject.SetActive(false);
                        heroName.text = App.T(hero.name);
                        heroName.gameObject.SetActive(true);

                        FillStars(hinfo);

                        // Food heroes keep the name text set but disabled.
                        if (hinfo.food)
                            heroName.enabled = false;

                        if (sustanceIco)
                        {
                            sustanceIco.sprite = Util.getSustanceSprite(hinfo.substance, string.Empty);
                            sustanceIco.enabled = true;

                            if (sustanceIcoBack)
                            {
                                sustanceIcoBack.sprite = Util.getSustanceSprite(hinfo.substance, "m");
                                sustanceIcoBack.enabled = true;
                            }
                        }
                    }
                    break;

                case "crystal":
                case "cube":
                    // Crystal and cube cards are looked up under their own key with sub plus
                    // _card; currency cards use the currency category.
                    card.sprite = Util.getItemSprite(info.key, info.sub + "_card");
                    break;

                case "currency":
                    card.sprite = Util.getItemSprite("currency", info.sub + "_card");
                    break;

                case "lock":
                    lockGO.SetActive(true);
                    break;
            }

        }
        else
        {
            // Cash and GamePacks titles are shown as given; other tabs treat the title as a
            // translation key.
            switch (type)
            {
                case ShopManager.ShopTab.Cash:
                case ShopManager.ShopTab.GamePacks:
                    title.text = info.title; //NO se toca.
                    break;

                default:
                    title.text = App.T(info.title);
                    break;
            }

            // Without an icon, XBasic and XPremium take their card from the cube category and
            // every other key from the currency category.
            if (String.IsNullOrEmpty(info.icon))
            {
                switch (info.key)
                {
                    case "XBasic":
                        card.sprite = Util.getItemSprite("cube", info.key + "_card");
                        break;

                    case "XPremium":
                        card.sprite = Util.getItemSprite("cube", info.key + "_card");
                        break;

                    default:
                        card.sprite = Util.getItemSprite("currency", info.key + "_card");
                        break;
                }
            }
            else
            {
                card.sprite = Util.getShopCard(info.icon);
            }
            Amount = info.quantity;

            // A preset cost string replaces the numeric price and hides the currency icon.
            if (!string.IsNullOrEmpty(info.costString))
            {
                costText.text = info.costString;
                currencyImage.gameObject.SetActive(false);
            }
            else
            {
                Cost = info.cost;
                CurrencyKey = info.currency;
            }
        }
        #endregion typeandicon

        // Pack handling runs after both tab paths, so its title and hidden amount replace the
        // values set above.
        if (info.pack)
        {
            if (info.packtitle != null)
                title.text = info.packtitle.getLanguage();

            this.amountText.gameObject.SetActive(false);
            // Only packs with two or more open events search for a cheapest price; events, IAP
            // uids or items that cannot be found are skipped.
            if (info.openEvents != null && info.openEvents.Count > 1)
            {
                List<Product> cheapests = new List<Product>();
                // Starting minimum; costText is rewritten each time a lower costIAP appears, so it
                // ends with the lowest price after the fromShop label, and stays as set above when
                // no item qualifies.
                decimal minvalue = new decimal(99999999);
                for (int iopenevent = 0; iopenevent < info.openEvents.Count; iopenevent++)
                {
                    EventList.Item evt = App.getEvents().GetByName(info.openEvents[iopenevent]);
                    if (evt == null)
                        continue;

                    string UID_IAP = EventCanvas.getAssociatedIAP_UID(evt);
                    if (UID_IAP == null)
                        continue;

                    Shop.ShopItem itm_iap = App.getShopDef().getIAPItem(UID_IAP);
                    if (itm_iap == null)
                        continue;

                    if (itm_iap.costIAP < minvalue)
                    {
                        minvalue = itm_iap.costIAP;
                        costText.text = String.Format("{0} {1}", App.T("fromShop"), itm_iap.costString);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Adds one star per tier under starsContent, e.g. three for tier 3: silver for basic heroes,
    /// evolved when evolve is above 0, otherwise the template's own sprite.
    /// </summary>
    void FillStars(HeroBasicInfo hb)
    {
        for (int i = 0; i < hb.tier; i++)
        {
            GameObject star = Instantiate(starTemplate);
            star.SetActive(true);
            Image starImage = star.GetComponent<Image>();
            if (hb.basic)
            {
                starImage.sprite = _silverStar;
            }
            else if (hb.evolve > 0)
            {
                starImage.sprite = _evolvedStar;
            }
            // Passing false keeps the clone's local layout values under the parent instead of
            // preserving its world position.
            star.transform.SetParent(starsContent, false);
        }
    }
}
