/*
 * Shows one reward item in a popup canvas and, for nanobot runes, offers to sell it. The static
 * Open creates the canvas prefab, names it so isOpen can find it, and assigns the reward, dimming
 * and scale before activating it. Start then runs Preload, hides every window and picks one by
 * data.key, either filling texts, icons and stars or starting a delayed coroutine that loads a 3D
 * cube or hero model. Unknown keys or a missing hero end in CloseEx. SellRune confirms through a
 * modal panel before it sends the sell event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Core;
using Core.Class.Heroes;
using BattleManager;

public class TooltipReward : MonoBehaviour
{
    /// <summary>
    /// The reward being shown. Open assigns it before activation, and Start, SellRune and both
    /// coroutines read it, so Start expects it to be set.
    /// </summary>
    public RewardItem data;

    [Header("Generic")]
    public Text header;
    public Text body;
    public Image icon;
    /// <summary>
    /// Its parent object is hidden at every Start and shown again only for hero-specific tokens.
    /// </summary>
    public Image sustanceIcon;
    /// <summary>
    /// Serves only as a pattern: token rewards clone it once per tier, and the clones go under the
    /// template's own parent.
    /// </summary>
    public GameObject starTemplate;
    public GameObject backgroundDim;


    [Header("Character")]
    public GameObject characterRoot;
    public CharacterPositionUI characterPositionUI;
    public Image characterCard;
    public Text characterClass;


    [Header("CUBE 3D")]
    public GameObject cube3D;


    [Header("Windows")]
    public GameObject root;
    public GameObject genericWindow;
    public GameObject heroWindow;
    public GameObject runeWindow;



    [Header("SellButton")]
    public ButtonEx sellBtn;



    // Is Preloaded
    private bool isPreloaded = false;

    /// <summary>
    /// Finds an open tooltip by the object name that Open assigns, so renaming either string breaks
    /// the one-at-a-time check.
    /// </summary>
    public static bool isOpen()
    {
        GameObject isOpen = GameObject.Find("Runtime-CanvasToolTipReward");

        if (isOpen != null)
            return true;

        return false;
    }

    /// <summary>
    /// Returns the new canvas, or null when one is already open, the prefab fails to load or it has
    /// no TooltipReward. With scale 0.5, root becomes half size in x and y while z stays 1.
    /// </summary>
    public static GameObject Open(RewardItem myReward, bool backgroundDim = true, float scale = 1f)
    {
        if ( isOpen() )
            return null;

        GameObject prefab = GameObject.Instantiate(VResources.Load<GameObject>("RewardCanvas")) as GameObject;

        if (prefab == null)
            return null;

        Canvas c = prefab.GetComponent<Canvas>();

        if (c != null)
        {
            // Uses whatever camera is main when the tooltip opens, not one stored in the prefab.
            c.worldCamera = Camera.main;
        }

        // This name must match the string that isOpen searches for.
        prefab.name = "Runtime-CanvasToolTipReward";

        TooltipReward tooltip = prefab.GetComponent<TooltipReward>();

        if (tooltip == null)
            return null;

        // Set before activation because Start reads data at once and has no other source for it.
        tooltip.data = myReward;
        tooltip.backgroundDim.SetActive(backgroundDim);
        tooltip.root.transform.localScale = new Vector3(scale, scale, 1);

        prefab.SetActive(true);

        return prefab;
    }

    /// <summary>
    /// The isPreloaded flag makes repeated calls do nothing. For hero rewards it fetches the card
    /// sprite early, turning underscores in sub into dots, so "a_b" is looked up as "a.b".
    /// </summary>
    public void Preload()
    {
        if (isPreloaded)
            return;

        if (data == null)
            return;

        if (data.key == "hero")
        {
            string hkey = data.sub.Replace('_', '.');

            characterCard.sprite = Core.Util.getItemCard("hero", hkey, data.evolve);
        }

        isPreloaded = true;
    }

    void Start()
    {
        Preload();

        // Collapses the tooltip to zero width and height, keeping z at 1.
        transform.localScale = new Vector3(0, 0, 1);

        string key = data.key;
        // The dotted form is used for hero and token lookups. Crystal, currency, cube and stack
        // cases read the raw data.sub instead.
        string sub = data.sub.Replace('_', '.');

        // reset some states
        if (sustanceIcon)
            sustanceIcon.transform.parent.gameObject.SetActive(false);

        // Every window and the sell button are turned off first, so only the one the case
        // activates is visible.
        heroWindow.SetActive(false);
        genericWindow.SetActive(false);
        runeWindow.SetActive(false);
        sellBtn.gameObject.SetActive(false);

        if (key != null)
        {
            
            switch(key)
            {
                // HERO
                case "hero":
                {
                    CharacterInfoModal hwindow = heroWindow.GetComponent<CharacterInfoModal>();

                    if (hwindow != null)
                    {
                        HeroDefinition myhero = App.getHeroList()[sub];
                        if (myhero != null)
                        {
                            // Any evolve value above zero counts as evolved. The tier comes from
                            // the reward itself.
                            HeroBasicInfo hinfo = new HeroBasicInfo(myhero, data.evolve > 0, data.tier);

                            hwindow.Init(hinfo);

                            // CHANGE HEROCLASS
                            if (characterClass != null)
                            {
                                // Basic heroes get the silver label in grey, and all others the
                                // gold label in yellow.
                                if (hinfo.basic)
                                {
                                    characterClass.text = App.T("silverHero");
                                    characterClass.color = new Color(0.65f, 0.65f, 0.65f);
                                }
                                else
                                {
                                    characterClass.text = App.T("goldHero");
                                    characterClass.color = new Color(1f, 0.97f, 0f);
                                }
                            }

                            // HERO PREVIEW
                            heroWindow.SetActive(true);
                            StartCoroutine(iSetupHeroPreview(sub));

                            // Returning here skips the quantity suffix at the end of Start. If the
                            // modal component or the hero definition is missing, control falls
                            // through to CloseEx instead.
                            return;
                        }
                    }

                    CloseEx(false);
                    break;
                }

                    // HERO TOKEN  [ hero.evolve.special.substance ]
                case "token":
                {
                    // Special tokens show fixed texts plus the owned count against the special
                    // creation cost.
                    if (sub.CompareTo("special") == 0)
                    {
                        header.text = App.T("tokenSpecial");
                        body.text = App.T("tokenSpecialInfo");
                        icon.sprite = data.getSprite();

                        // With 3 tokens owned and a cost of 1500, a comma-grouping culture appends
                        // a new line reading "<youHave> 3/1,500" in green rich text.
                        body.text += string.Format("\n<color=#AAFFAA>{0} {1}/{2}</color>",
                            App.T("youHave"),
                            App.getSaveGame().getTokens(sub),
                            App.getGameConfigData().creationTokens.getSpecialCost().ToString("N0", App.getCultureInfo())
                        );

                        // GENERIC WINDOW
                        genericWindow.SetActive(true);
                    }
                    else
                    {
                        // Other token subs are split on dots, so "a.b" gives hero key "a" and
                        // substance "b".
                        string[] param = sub.Split('.');

                        string heroKey = param.TryGetValue(0);
                        string substance = param.TryGetValue(1);

                        // reset some states
                        if (sustanceIcon)
                            sustanceIcon.transform.parent.gameObject.SetActive(true);

                        if (!string.IsNullOrEmpty(heroKey))
                        {
                            string sHeroKey = App.T(heroKey);
                            // The substance label is looked up under the "sustance-" prefix.
                            string sSustance = App.T("sustance-" + substance);

                            // The localised templates carry {hero} and {substance} placeholders,
                            // which are filled by plain string replacement.
                            header.text = App.T("tokenSpecific").
                                Replace("{hero}", sHeroKey).
                                Replace("{substance}", sSustance);

                            body.text = App.T("tokenSpecificInfo").
                                Replace("{hero}", sHeroKey).
                                Replace("{substance}", sSustance);

                            icon.sprite = data.getSprite();

                            // The whole dotted sub is used as the hero key here, not just heroKey.
                            HeroDefinition hd = App.getHeroList()[sub];
                            if (hd != null)
                            {
                                // Later assignments win, so the evolved star overrides the silver
                                // one, and the silver one overrides the default mini star.
                                Sprite starIcon = VResources.Load<Sprite>("UI/MiniStar");

                                if (hd.isBasic())
                                    starIcon = VResources.Load<Sprite>("UI/SilverStar");

                                if (data.evolve > 0)
                                    starIcon = VResources.Load<Sprite>("UI/EvolvedStar");

                                // A reward tier of 0 falls back to the hero's own tier. For
                                // example, a hero tier of 4 draws four stars and asks for the tier
                                // 4 cost.
                                int tier = data.tier;

                                if (tier == 0)
                                    tier = hd.tier;

                                for (int t = 0; t < tier; t++)
                                {
                                    GameObject star = Instantiate(starTemplate);

                                    if (star != null)
                                    {
                                        Image starImage = star.GetComponent<Image>();

                                        if (starImage != null)
                                        {
                                            starImage.sprite = starIcon;
                                        }

                                        // Passing false keeps the clone's local transform values
                                        // instead of its world position.
                                        star.transform.SetParent(starTemplate.transform.parent, false);
                                        star.SetActive(true);
                                    }
                                }

                                int max;
                                int cost = 0;
                                // The token cost for this tier becomes the target shown after the
                                // owned count.
                                App.getGameConfigData().creationTokens.getCost(tier, out cost, out max);

                                body.text += string.Format("\n<color=#AAFFAA>{0} {1}/{2}</color>",
                                    App.T("youHave"),
                                    App.getSaveGame().getTokens(sub),
                                    cost
                                );
                            }


                            // The substance sprite is set only when the hero definition was found.
                            if (sustanceIcon && hd != null)
                            {
                                sustanceIcon.sprite = Util.getSustanceSprite(hd.getHeroSubstance());
                            }


                            // GENERIC WINDOW
                            genericWindow.SetActive(true);
                        }
                    }

                    break;
                }

                // HERO CRYSTAL
                case "crystal":
                {
                    icon.sprite = data.getSprite();

                    // The header and body use sub and sub plus "Info" as translation keys.
                    string sub2 = data.sub;

                    header.text = App.T(sub2);
                    body.text = App.T(sub2 + "Info");


                    // GENERIC WINDOW
                    genericWindow.SetActive(true);

                    break;
                }

                case "currency":
                {
                    icon.sprite = data.getSprite();

                    string sub2 = data.sub;

                    header.text = App.T(sub2);
                    body.text = App.T(sub2 + "Info");

                    // GENERIC WINDOW
                    genericWindow.SetActive(true);

                    break;
                }

                case "clan":
                {
                    icon.sprite = data.getSprite();

                    // Prefixes the key, so sub "X" uses the keys "clanX" and "clanXInfo".
                    string myKey = data.key + data.sub;

                    header.text = App.T(myKey);
                    body.text = App.T(myKey + "Info");


                    // GENERIC WINDOW
                    genericWindow.SetActive(true);

                    break;
                }

                // SPECIAL STACK
                case "stack":
                {
                    icon.sprite = data.getSprite();

                    string sub2 = data.sub;

                    // The header already shows the formatted quantity with the gold label.
                    header.text = data.quantity.ToString("N0", App.getCultureInfo()) + " " + App.T("q-gold");
                    body.text = App.T(sub2 + "Info");

                    // GENERIC WINDOW
                    genericWindow.SetActive(true);

                    // Returning here keeps the quantity from being appended a second time by the
                    // suffix below.
                    return;
                }

                // CUBES
                case "cube":
                {
                    // The sprite is still assigned, but the icon is then hidden because the 3D
                    // cube takes its place.
                    icon.sprite = data.getSprite();

                    string sub2 = data.sub;

                    header.text = App.T(sub2);
                    body.text = App.T(sub2 + "Info");

                    // hide icon
                    icon.enabled = false;

                    // GENERIC WINDOW
                    genericWindow.SetActive(true);

                    // Loads the cube model after a short delay.
                    StartCoroutine(iSetupCube(sub2));

                    break;
                }

                // RUNE 
                case "rune":
                {
                    NanobotInfo rinfo = runeWindow.GetComponent<NanobotInfo>();

                    if (rinfo != null)
                    {
                        rinfo.Init(data.runeInfo);
                        runeWindow.SetActive(true);
                            



                        // tutorial trigger
                        if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipReward))
                        {
                            // Shows the tutorial message only while the nano chip reward step is
                            // in progress.
                            App.getTutorialManager().showMsg();    
                        }
                    }


                    // Runs whether or not the rune window component exists, and hides the button
                    // during any active tutorial.
                    sellBtn.gameObject.SetActive(!App.getTutorialManager().isActive());

                    break;
                }

                // default close tooltip
                default:
                    // CloseEx only schedules destruction, so Start still runs on to the quantity
                    // suffix.
                    CloseEx(false);
                    break;
            }
        }
        else
        {
            CloseEx(false);
        }


        // Appends the quantity, so 1200 adds "  x1,200" in a comma-grouping culture.
        if ( data.quantity >= 1 || (data.key.CompareTo("currency") == 0 && data.quantity >= 1))
            header.text +=  string.Format("  x{0}", data.quantity.ToString("N0", Core.App.getCultureInfo()));
    }
    


     /// <summary>
     /// Works in two passes: with checkConditions true it shows a confirmation with the price, and
     /// "yes" calls it again with false, which sends the sale. The tutorial gate is checked on both
     /// passes.
     /// </summary>
     public void SellRune(bool checkConditions = true)
    {
        // Tutorial trigger
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.RuneSell))
            return;


        if (checkConditions)
        {
            // The sell price depends on the rune's t value.
            int sellCoins = App.getGameConfigData().runes.getSellCoins(data.runeInfo.t);

            App.ShowModalPanel(App.T("nanoBots"), 
                
	            App.T("runesSell").Replace("{price}", sellCoins.ToString("N0", App.getCultureInfo())),

                App.T("yes"), delegate()
                {
                    SellRune(false);
                },

                App.T("no"), null,
                
                ModalPanelManager.Avatar.COLONEL,

                string.Empty, // DO NOT SHOW ANYMORE KEY NAME
		        "cancel"
            );

            return;
        }



        // The payload always holds the sell command and adds the rune UID only when rune info is
        // present.
        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("command",    "sell");

        if (data.runeInfo != null)
            d.Add("runeUID", data.runeInfo.uid);
            
        // Sends the payload as a RuneManager event. No response is handled in this method.
        App.getNetworkManager().queryEvent("RuneManager", d, "sellRune");

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "sellRune");
    }

    /// <summary>
    /// Waits 0.15 s, then loads the model from a path built from the cube name, so name "A" gives
    /// "Items/cube/A3D/A3D".
    /// </summary>
    IEnumerator iSetupCube(string name)
    {
        yield return new WaitForSeconds(0.15f);

        // Load prefab .. from 0.0 xyz
        string path = string.Format("Items/cube/{0}3D/{0}3D", name);

        GameObject prefab = VResources.Load<GameObject>(path);
        GameObject go = Instantiate(prefab);

        if (go != null)
        {
            // Passing false keeps the model's local transform relative to cube3D.
            go.transform.SetParent(cube3D.transform, false);
        }

        yield break;
    }


    // Async. load a 'Character' prefab
    IEnumerator iSetupHeroPreview(string key)
    {
        // Waits 0.25 s, then waits for the HeroLoader coroutine to finish before using its asset.
        yield return new WaitForSeconds(0.25f);

        HeroLoader hero_load = new HeroLoader(key);
        yield return StartCoroutine(HeroLoader.iLoadHero(hero_load, true));

        if (hero_load.loadedAsset != null)
        {
            var go = Instantiate(hero_load.loadedAsset);

            // INCLUDE TO CHARACTER VIEW
            characterPositionUI.SetHeroKey(key);
            go.transform.SetParent(characterRoot.transform, false);

            // go set as trigger other units - side effect - 
            Rigidbody rigid = go.GetComponent<Rigidbody>();

            // A kinematic body is not moved by physics forces, so the preview stays where it is
            // placed.
            if (rigid != null)
                rigid.isKinematic = true;


            ActorScript actorScript = go.GetComponentInChildren<ActorScript>();

            if (actorScript != null)
            {
                // SET DEFAULT COLOR
                actorScript.DefaultTintColor = Color.white;

                // STATIC SHADOW
                actorScript.shadow = DecalShadow.CreateGameObjectShadow(actorScript.gameObject);
                // The shadow is created for the actor and marked static.
                actorScript.shadow.isStatic = true;

                actorScript.ApplySustanceGFX(key, data.evolve);
                actorScript.PlayAnimationSafe("SpawnMenu");

                // Moves the whole actor hierarchy onto one layer.
                actorScript.transform.setLayerRecursive(19);
            }

            // Disable Core Trails
            if (actorScript != null)
                actorScript.ShowTrails(0);

            // Deactivates every particle object except those whose name contains "RewardCanvas".
            ParticleSystem[] psAll = go.GetComponentsInChildren<ParticleSystem>();
            if (psAll != null)
            {
                foreach (var ps in psAll)
                {
                    if ( !ps.name.Contains("RewardCanvas") )
                        ps.gameObject.SetActive(false);
                }
            }

            // Trails
            TrailRenderer[] trailsAll = go.GetComponentsInChildren<TrailRenderer>();
            if (trailsAll != null)
            {
                foreach (var trail in trailsAll)
                {
                    // Trail renderers are disabled, not destroyed.
                    trail.enabled = false;
                }
            }
        }


        yield break;
    }


    /// <summary>
    /// The tutorial gate can refuse the close entirely. Otherwise it logs the reward as JSON,
    /// optionally plays the back sound, and destroys the canvas 0.01 s later.
    /// </summary>
    public void CloseEx(bool playSound)
    {
        // Tutorial trigger
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CloseReward))
            return;

        if (data != null)
        {
            Debug.Log("<b>CLOSE TOOLTIP REWARD</b>\n" + Util.JSON_Serialize<RewardItem>(data));
        }

        if (playSound)
            App.PlayUI(AudioCommon.ui_back_click);

        GameObject.Destroy(gameObject, 0.01f);
    }

    /// <summary>
    /// Closes with the back-click sound.
    /// </summary>
    public void Close()
    {
        CloseEx(true);
    }
}
