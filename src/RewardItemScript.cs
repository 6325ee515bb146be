/*
 * Fills one reward slot from a MissionReward, choosing a layout by its key: hero, gold currency,
 * rune, or any other item. Each branch sets key and Description, picks sprites, and hides the
 * Image objects its layout does not use. Awake must run first, since it loads the star prefab and
 * star sprites that InitStars uses. The RewardItem overload converts to a MissionReward and takes
 * the same path.
 */
using Core;
using Core.Class.Heroes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardItemScript : MonoBehaviour
{
    [Header("Properties")]
    public Text descriptionText;
    public Image heroIcon;
    public Image itemIcon;
    public Image runeIcon;
    public Image runeType;
    public Image runeSet;
    public Image runeRndSet;
    public Image runeSetIcon1;
    public Image runeSetIcon2;
    public Image runeSet1;
    public Image runeSet2;
    public GameObject stars;
    public Text level;
    public Image sustance;
    public Text quantity;
    public GameObject guaranteed;
    public Button button;

    [Header("Runtime(Debug)")]
    public string key;
    [HideInInspector]
    public HeroBasicInfo heroInfo;

    private GameObject _prefab;
    private Sprite _silverStar, _evolvedStar;

    /// <summary>
    /// Write-only; stores the text and copies it to descriptionText when that reference is set.
    /// </summary>
    public string Description
    {
        set
        {
            description = value;
            if (descriptionText)
            {
                descriptionText.text = description;
            }
        }
    }
    private string description;

    /// <summary>
    /// Loads the star prefab and the silver and evolved star sprites once per object, ahead of any
    /// Init call.
    /// </summary>
    public void Awake()
    {
        var path = "UI/Windows/Characters/CharacterStar";
        _prefab = VResources.Load<GameObject>(path);

        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
    }

    /// <summary>
    /// index only matters for crystal rewards; the default -1 leaves sub unchanged.
    /// </summary>
    public void Init(Core.Class.Chapters.MissionReward info, int index = -1)
    {
        if (info.key == "hero")
        {
            heroInfo = new HeroBasicInfo(info);
            key = info.sub;

            level.text = heroInfo.level.ToString();

            Description = App.T("fullHero") + " " + App.T(heroInfo.name) + " " + App.T("sustance-" + heroInfo.substance.ToString());

            if (info.evolve > 0)
            {
                heroIcon.sprite = Util.getHeroSprite(heroInfo, "icon");
            }
            else
            {
                heroIcon.sprite = Util.getHeroSprite(heroInfo, "icon");
            }

            Util.SetSubstancePanel(key, ref sustance);

            // Star count equals heroInfo.tier; InitStars reads heroInfo, so heroInfo must be
            // assigned before this call, as it is above.
            InitStars(heroInfo.tier);

            itemIcon.gameObject.SetActive(false);
            runeIcon.gameObject.SetActive(false);
            runeType.gameObject.SetActive(false);
            runeSet.gameObject.SetActive(false);
            runeSet1.gameObject.SetActive(false);
            runeSet2.gameObject.SetActive(false);
            runeRndSet.gameObject.SetActive(false);
        }
        else if (info.key == "currency" && info.sub == "gold")
        {

            key = info.sub;
            itemIcon.sprite = Util.getItemSprite("stack", "goldStack");
            Description = App.T(info.sub + "Stack");
            heroIcon.gameObject.SetActive(false);
            runeIcon.gameObject.SetActive(false);
            runeType.gameObject.SetActive(false);
            runeSet.gameObject.SetActive(false);
            runeSet1.gameObject.SetActive(false);
            runeSet2.gameObject.SetActive(false);
            runeRndSet.gameObject.SetActive(false);

            // A zero or negative quantity leaves the quantity text untouched rather than hiding
            // it.
            if (quantity && info.quantity > 0)
            {
                quantity.text = "x" + info.quantity.ToString("N0", App.getCultureInfo()); ;
                quantity.gameObject.SetActive(true);
            }
        }
        else if (info.key == "rune")
        {
            // This first pass uses the raw sub; both branches below may rebuild key from a trimmed
            // sub.
            key = info.sub + "RuneSet";
            Description = App.T(key);

            // Random rune subs are read as three '-' parts; e.g. "rndA-x_y-2" gives rnd "rndA",
            // runeset "x_y" and type "2", and the type part is dropped from sub and key.
            if (info.sub.StartsWith("rnd"))
            {
                var temp = info.sub.Split('-');
                var rnd = Util.TryGetValue(temp, 0);
                var runeset = Util.TryGetValue(temp, 1);
                var type = Util.TryGetValue(temp, 2);

                info.sub = rnd + "-" + runeset;
                key = info.sub + "RuneSet";
                Description = App.T(key);

                if (!String.IsNullOrEmpty(runeset))
                {
                    // The set part holds two names joined by '_'; with "x_y", name1 is "x" and
                    // name2 is "y", and both must be non-empty or the set images keep their prefab
                    // sprites.
                    var temp1 = runeset.Split('_');
                    var name1 = Util.TryGetValue(temp1, 0);
                    var name2 = Util.TryGetValue(temp1, 1);
                    if (!String.IsNullOrEmpty(name1) && !String.IsNullOrEmpty(name2))
                    {
                        if (!String.IsNullOrEmpty(type))
                        {
                            var ntype = 0;
                            // A type that does not parse leaves ntype at 0; the text shows ntype +
                            // 1, so "2" reads as type 3.
                            Int32.TryParse(type, out ntype);

                            Assets.Core.Class.SaveGame.SavedRuneInfo rune1 = null;
                            Assets.Core.Class.SaveGame.SavedRuneInfo rune2 = null;
                            rune1 = new Assets.Core.Class.SaveGame.SavedRuneInfo(name1, ntype, 1);
                            rune2 = new Assets.Core.Class.SaveGame.SavedRuneInfo(name2, ntype, 1);
                            Util.setNanobot(ref runeSetIcon1, ref runeSet1, rune1);
                            Util.setNanobot(ref runeSetIcon2, ref runeSet2, rune2);
                            Description = App.T(key) + " - " + App.T("type") + " " + (ntype + 1);
                        }
                        else
                        {
                            // Without a type, the two set sprites are loaded by name from
                            // Resources and their icon images are switched off.
                            runeRndSet.sprite = Resources.Load<Sprite>("Items/rune/runeSet2");
                            runeSet1.sprite = Resources.Load<Sprite>( String.Format("Items/rune/{0}", name1));
                            runeSet2.sprite = Resources.Load<Sprite>( String.Format("Items/rune/{0}", name2));
                            runeSetIcon1.enabled = false;
                            runeSetIcon2.enabled = false;
                        }
                    }
                }
                heroIcon.gameObject.SetActive(false);
                runeIcon.gameObject.SetActive(false);
            }
            else
            {
                // Plain rune subs are "name-type"; "x-4" gives a SavedRuneInfo for x with type 4,
                // and the text shows type 5.
                var temp = info.sub.Split('-');
                var name = Util.TryGetValue(temp, 0);
                var type = Util.TryGetValue(temp, 1);


                Assets.Core.Class.SaveGame.SavedRuneInfo petInfo = null;
                var intType = 0;
                if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(type))
                {
                    Int32.TryParse(type, out intType);
                    petInfo = new Assets.Core.Class.SaveGame.SavedRuneInfo(name, intType, 1);
                }

                info.sub = name;
                key = info.sub + "RuneSet";

                // Without a '-', sub already equals name, so the Description set above still
                // matches key.
                if (String.IsNullOrEmpty(type))
                {
                    runeIcon.sprite = Util.getItemSprite("runeSet", info.sub);
                    runeSet.sprite = Resources.Load<Sprite>( String.Format("Items/rune/{0}", info.sub));
                    runeType.gameObject.SetActive(false);
                }
                else
                {
                    Util.setNanobot(ref runeIcon, ref runeType, petInfo);
                    runeSet.gameObject.SetActive(false);
                    Description = App.T(key) + " - " + App.T("type") + " " + (intType + 1);
                }
                heroIcon.gameObject.SetActive(false);
                runeSet1.gameObject.SetActive(false);
                runeSet2.gameObject.SetActive(false);
                runeRndSet.gameObject.SetActive(false);
            }
            // Both rune branches hide itemIcon; the random branch leaves runeType, runeSet and the
            // set images visible.
            itemIcon.gameObject.SetActive(false);
        }
        else
        {
            var itemKey = info.sub;
            // Crystal subs get their last character replaced by index, so "abc1" with index 3
            // becomes "abc3"; sub must be non-empty here.
            if (info.key == "crystal" && index != -1)
            {
                itemKey = itemKey.Remove(itemKey.Length - 1);
                itemKey += index;
            }

            key = itemKey;
            // Keys containing XBasic or XPremium use the sprite named with a Drop suffix.
            if (itemKey.Contains("XBasic") || itemKey.Contains("XPremium"))
            {
                itemIcon.sprite = Util.getItemSprite(info.key, itemKey + "Drop");
            }
            else
            {
                itemIcon.sprite = Util.getItemSprite(info.key, itemKey);
            }

            if (info.key == "crystal")
            {
                Description = App.T(itemKey);
            }
            else if (info.key == "token" && info.sub != "tokens")
            {
                // Specific tokens are "hero.substance"; key becomes token_ plus the hero part, and
                // a missing substance part empties its placeholder.
                var temp = info.sub.Split('.');
                var heroKey = Util.TryGetValue(temp, 0);
                var substanceKey = Util.TryGetValue(temp, 1);

                if (!String.IsNullOrEmpty(heroKey))
                {
                    key = "token_" + heroKey;
                    var desc = App.T("tokenSpecific").Replace("{hero}", App.T(heroKey));
                    if (String.IsNullOrEmpty(substanceKey))
                    {
                        desc = desc.Replace("{substance}", String.Empty);
                    }
                    else
                    {
                        desc = desc.Replace("{substance}", App.T("sustance-" + substanceKey));
                    }
                    Description = desc;
                }

                // A "special" sub also passes the branch above, so its Description is replaced
                // here and key stays "token_special"; the icon is shrunk to 90 percent of its
                // current scale.
                if (info.sub.CompareTo("special") == 0)
                {
                    var initalS = itemIcon.transform.localScale;
                    initalS *= 0.9f;
                    itemIcon.transform.localScale = initalS;
                    Description = App.T("tokenSpecial");
                }
            }
            else
            {
                Description = App.T(itemKey + "Drop");
            }

            heroIcon.gameObject.SetActive(false);
            runeIcon.gameObject.SetActive(false);
            runeType.gameObject.SetActive(false);
            runeSet.gameObject.SetActive(false);
            runeSet1.gameObject.SetActive(false);
            runeSet2.gameObject.SetActive(false);
            runeRndSet.gameObject.SetActive(false);

            if (quantity && info.quantity > 0)
            {
                quantity.text = "x" + info.quantity.ToString("N0", App.getCultureInfo());
                quantity.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Goes through the default index, so the crystal renaming never applies on this path.
    /// </summary>
    public void Init(RewardItem item)
    {
        var info = new Core.Class.Chapters.MissionReward(item);
        Init(info);
    }

    /// <summary>
    /// Basic heroes get the silver sprite and evolved ones the evolved sprite; others keep the
    /// prefab's own sprite.
    /// </summary>
    private void InitStars(int tier)
    {
        for (int i = 0; i < tier; i++)
        {
            var instance = Instantiate(_prefab);
            var image = instance.GetComponent<Image>();

            if (heroInfo.basic)
            {
                image.sprite = _silverStar;
            }
            else if (heroInfo.evolve > 0)
            {
                image.sprite = _evolvedStar;
            }
            // SetParent with false keeps the star's local layout values instead of preserving its
            // world position.
            instance.transform.SetParent(stars.transform, false);
        }
    }
}
