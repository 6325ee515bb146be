/*
 * Displays one inbox entry. Init reads an InboxItem, picks the icon, reward sprite, amount and
 * localized message from its key, sub and flags, and then marks the item active. While it is
 * active, a coroutine started on enable refreshes the remaining time every second, and when time
 * runs out the item hides itself and reports its uid to the InboxManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Heroes;
using Core.Class.Inbox;

// ReSharper disable once InconsistentNaming
public class InboxItemScript : MonoBehaviour
{
    #region Inspector Properties
    public GameObject panel;
    public Image icon;
    public Text message;
    public Image item;
    public Image runeType;
    public Transform starsContent;
    public Text amount;
    public Text boostType;
    public Text timeLeft;
    public Button button;
    public InboxManager inboxManager;
    public Sprite shopPack;

    public GameObject starTemplate;
    #endregion

    /// <summary>
    /// Set by Init; the Active setter, the timer and IsType read it, so Init must run before them.
    /// </summary>
    private InboxItem mInboxInfo;
    private bool claimed;
    private bool active;
    private bool gift;

    private Sprite _silverStar;
    private Sprite _evolvedStar;

    #region Public Properties
    public bool Claimed { get { return claimed; } set { claimed = value; } }
    /// <summary>
    /// Setting false hides the object and tells the manager the item expired; setting true shows
    /// it, which also runs OnEnable and starts the timer if the object was inactive.
    /// </summary>
    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
            active = value;
            gameObject.SetActive(active);
            if(!active)
            {
                inboxManager.ItemExpired(mInboxInfo.uid);
            }
        }
    }
    public bool Gift { get { return gift; } set { gift = value; } }
    #endregion

    #region Unity Events
    public void OnEnable()
    {
        // The timer loop runs only while the active field is true, so if this runs before Init
        // sets Active, the coroutine ends at once.
        StartCoroutine(iUpdateTimer());
    }
    #endregion

    #region Public Methods
    public void Init(InboxItem inboxItem)
    {
        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
        mInboxInfo = inboxItem;

        // The object name sets tutorial and welcome packs apart from ordinary items.
        if (inboxItem.key.CompareTo("pack") == 0 && inboxItem.sub.CompareTo("tutorial") == 0)
        {
            name = "TutorialPack";
        }
        else if (inboxItem.key.CompareTo("pack") == 0 && inboxItem.sub.CompareTo("welcome") == 0)
        {
            name = "WelcomePack";
        }
        else
        {
            name = "InboxItem";
        }

        // An empty message or the gift key turns the entry into a gift with the gift icon and the
        // gift message.
        if(string.IsNullOrEmpty(inboxItem.message) || inboxItem.message == "peltaVexGift")
        {
            inboxItem.message = "peltaVexGift";
            inboxItem.gift = true;
            icon.sprite = VResources.Load<Sprite>("Icons/icoRegalo");
        }

        Gift = inboxItem.gift;

        message.text = App.T(inboxItem.message);

        // Pack entries use the message as an event id: the header of the matching event fills
        // {pack}, otherwise a default pack message is shown.
        if(inboxItem.pack)
        {
            icon.sprite = shopPack;
            //Set message
            EventList.Item packInfo = App.getEvents().Get(inboxItem.message);
            if(packInfo != null)
            {
                message.text = App.T("inboxPackMsg").Replace("{pack}", packInfo.header.getLanguage());
            }
            else
            {
                message.text = App.T("inboxPackMsgDefault");
            }
        }

        if (inboxItem.chapterReward)
        {
            // Example for a message like "c3_2-5": arr is ["c3_2","5"], chapterHell is ["c3","2"],
            // hell is 2 so type is "hell", and chapter becomes "c3-5"; a suffix of 1 gives "hard".
            // Without an underscore the whole message is the chapter key, and the underscore form
            // expects a '-' part after it.
            string[] arr = inboxItem.message.Split(new char[] { '-' });
            string[] chapterHell = arr[0].Split(new char[] { '_' });
            int hell = 0;
            string chapter = inboxItem.message;
            if (chapterHell.Length > 1)
            {
                int.TryParse(chapterHell[1], out hell);
                string type = hell != 1 ? "hell" : "hard";
                chapter = chapterHell[0] + "-" + arr[1];
                message.text = App.T("inboxChapterReward").Replace("{chapter}", App.T(chapter) + " - " + App.T(type));
            }
            else
            {
                message.text = App.T("inboxChapterReward").Replace("{chapter}", App.T(chapter));
            }
        }

        if (inboxItem.chapter3Stars)
        {
            // Same parsing as the chapter reward, using the three-star message.
            string[] arr = inboxItem.message.Split(new char[] { '-' });
            string[] chapterHell = arr[0].Split(new char[] { '_' });
            int hell = 0;
            string chapter = inboxItem.message;
            if (chapterHell.Length > 1)
            {
                int.TryParse(chapterHell[1], out hell);
                string type = hell != 1 ? "hell" : "hard";
                chapter = chapterHell[0] + "-" + arr[1];
                message.text = App.T("inboxChapter3Stars").Replace("{chapter}", App.T(chapter) + " - " + App.T(type));
            }
            else
            {
                message.text = App.T("inboxChapter3Stars").Replace("{chapter}", App.T(chapter));
            }
        }

        if (inboxItem.key.CompareTo("hero") == 0)
        {
            amount.gameObject.SetActive(false);
            starsContent.gameObject.SetActive(true);
            HeroDefinition heroDef = App.getHeroList()[inboxItem.sub];
            if(heroDef != null)
            {
                item.sprite = heroDef.getIcon("ingame", inboxItem.evolve);
            }
            item.transform.localScale *= 1.35f;
            
            if (!inboxItem.pack && !inboxItem.chapterReward && !inboxItem.chapter3Stars)
            {
                message.text = App.T("inboxNewHero").Replace("{hero}", App.T(inboxItem.message));
            }
            HeroBasicInfo info = new HeroBasicInfo(heroDef, inboxItem.evolve > 0);
            // A tier of zero or less keeps the tier the info took from the hero definition.
            info.tier = inboxItem.tier <= 0 ? info.tier : inboxItem.tier;
            FillStars(info);
        }
        else if (inboxItem.key.CompareTo("rune") == 0)
        {
            amount.gameObject.SetActive(false);
            runeType.gameObject.SetActive(true);
            if (!inboxItem.pack && !inboxItem.chapterReward && !inboxItem.chapter3Stars)
            {
                message.text = App.T("inboxNewRune");
            }
            // Rune rewards show the rune type image instead of an amount, and setNanobot fills
            // both images from runeInfo.
            Util.setNanobot(ref item, ref runeType, inboxItem.runeInfo);
        }
        else if(inboxItem.key.CompareTo("xpBoost") == 0)
        {
            item.sprite = Util.getXPBoostSprite(inboxItem.sub);
            // Quantity is a percent bonus: 50 gives 1 + 0.5, shown as "x1.5".
            float boost = 1f + (inboxItem.quantity / 100f);
            amount.text = string.Format("x{0}", boost.ToString());
            amount.transform.localScale *= 1.2f;
            // Boosts other than battle move the amount label to a y position of 0.
            if (inboxItem.sub.CompareTo("battle") != 0)
                amount.rectTransform.anchoredPosition = new Vector3(amount.rectTransform.anchoredPosition.x, 0, 0);

            boostType.text = App.T(inboxItem.sub);
            boostType.gameObject.SetActive(true);
        }
        else if(inboxItem.key.CompareTo("chest") == 0)
        {
            // The translation key is "chest" plus the sub: alliance gives "chestAlliance" with a
            // level text built from quantity, and arena gives "chestArena" with the division text;
            // any other sub keeps "chest" and whatever text the amount label already held.
            string chest = inboxItem.key;
            if(inboxItem.sub.CompareTo("alliance") == 0)
            {
                icon.sprite = VResources.Load<Sprite>("Icons/icoAlianza");
                chest += "Alliance";
                amount.text = App.T("level") + " " + inboxItem.quantity;
            }
            else if(inboxItem.sub.CompareTo("arena") == 0)
            {
                icon.sprite = VResources.Load<Sprite>("Icons/icoOnline");
                chest += "Arena";
                amount.text = App.T("seasonDivision" + inboxItem.quantity);
            } 
            message.text = App.T(chest).Replace("{level}", amount.text);
            item.sprite = Util.getChestSprite(inboxItem.sub, inboxItem.quantity);
            // The amount text was only needed to fill {level}, so the label itself is hidden.
            amount.gameObject.SetActive(false);
        }
        else
        {
            if(inboxItem.key.CompareTo("token") == 0 && inboxItem.sub.CompareTo("special") == 0)
            {
                item.transform.localScale *= 0.8f;
            }
            // Other items show the quantity with group separators in the app culture, for example
            // 1000 as "x1,000" in English formatting.
            amount.text = string.Format("x{0}", inboxItem.quantity.ToString("N0", App.getCultureInfo()));
            item.sprite = Util.getItemSprite(inboxItem.key, inboxItem.sub);
        }

        if(inboxItem.message.CompareTo("inboxArenaReward") == 0)
        {
            icon.sprite = VResources.Load<Sprite>("Icons/icoOnline");
        }

        // A custom message is applied last, so it replaces every message set above.
        if(inboxItem.customMsg != null)
        {
            message.text = getCustomText(inboxItem.customMsg);
        }

        // Marks the item live, which shows it and lets the timer loop run.
        Active = true;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Returns the corresponding localized mesagge.
    /// If there's no message for that language it goes to english.
    /// </summary>
    /// <param name="messageLanguages"></param>
    /// <returns></returns>
    private string getCustomText(Dictionary<string, string> messageLanguages)
    {
        if (messageLanguages == null)
            return App.T("peltaVexGift");

        string message;
        // Only es, de, fr, it, pt and en are looked up by their own code; any other language reads
        // the "xx" entry.
        switch (Util.getLanguageCode())
        {
            case "es":
                messageLanguages.TryGetValue("es", out message);
                break;
            case "de":
                messageLanguages.TryGetValue("de", out message);
                break;
            case "fr":
                messageLanguages.TryGetValue("fr", out message);
                break;
            case "it":
                messageLanguages.TryGetValue("it", out message);
                break;
            case "pt":
                messageLanguages.TryGetValue("pt", out message);
                break;
            case "en":
                messageLanguages.TryGetValue("en", out message);
                break;
            default:
                messageLanguages.TryGetValue("xx", out message);
                break;
        }

        // A missing or empty entry for the chosen code falls back to the translated gift message.
        if (string.IsNullOrEmpty(message))
            message = App.T("peltaVexGift");

        return message;
    }

    private void FillStars(HeroBasicInfo heroInfo)
    {
        // Adds one star per tier under starsContent; heroes that are neither basic nor evolved
        // keep the template's sprite.
        for (int i = 0; i < heroInfo.tier; i++)
        {
            GameObject newImage = Instantiate(starTemplate);
            Image imgComponent = newImage.GetComponent<Image>();
            if (heroInfo.basic)
            {
                imgComponent.sprite = _silverStar;
            }
            else if (heroInfo.evolve > 0)
            {
                imgComponent.sprite = _evolvedStar;
            }
            newImage.SetActive(true);
            newImage.transform.SetParent(starsContent, false);
        }
    }

    public IEnumerator iUpdateTimer()
    {
        string tmp = string.Empty;
        while (active)
        {
            int seconds = mInboxInfo.expireTS;
            // An expire time of -1 means no expiry: the text is set once and the loop ends by
            // clearing the field directly, so the item stays visible and the manager is not told.
            if (seconds == -1)
            {
                timeLeft.text = App.T("noExpire");
                active = false;
            }
            else
            {
                // SecondsTo writes the formatted remaining time into tmp, and a returned count
                // below 1 makes the item hide itself and report its expiry.
                long total = App.getTime().SecondsTo(seconds, ref tmp, true);
                if (total < 1)
                    Active = false;

                timeLeft.text = tmp;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    #endregion

    #region Public Methods
    public InboxItem GetInboxInfo()
    {
        return mInboxInfo;
    }

    public bool IsType(string key, string sub)
    {
        // True only when both key and sub compare equal to this item's values.
        if (mInboxInfo.key.CompareTo(key) == 0 && mInboxInfo.sub.CompareTo(sub) == 0)
            return true;

        return false;
    }
    #endregion
}
