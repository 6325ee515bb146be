/*
 * Runs the hero fusion screen. The player fills six slots with owned heroes: slot 0 is the main
 * hero and slots 1 to 5 are materials. The screen previews the gold cost, the XP gain or the
 * tier-up stats, then sends either a "heroBoostXP" or a "heroTierUp" network event. Three
 * structures carry the shared state: heroesSelected (uids by slot), mHeroSelectionDictionary (uid
 * to list item) and mHeroModelDictionary (uid to 3D model). A successful response stores the
 * rewards, applies them to the save game and starts iFuse. iFuse plays the effects, swaps material
 * models for dummies and hands off to iUpdateMainHero, which refreshes the main hero, removes
 * consumed materials and shows the OK button. ResetScene then clears the materials but keeps the
 * main hero selected. Open must run before the scene loads, so that its static parameters reach
 * iProcessOpenParams, which Start launches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Core;
using Core.Class.Heroes;
using Core.Network;
using Core.Class.SaveGame;
using static Core.Class.GameConfig;
using Core.Class;
using UI;

/// <summary>
/// Extends Runner and overrides its lifecycle, input, network, overlay, sync, tutorial and shop
/// hooks. All selection, preview and fusion-cutscene logic lives on this one scene component.
/// </summary>
public class FuseManager : Runner
{
	/// <summary>
	/// Only element 0 of spawnParticles is ever used. SpawnParticle clones it whenever a model
	/// appears in a slot or dissolves out of one.
	/// </summary>
	[Header("Click Particles")]
	public List<GameObject> spawnParticles;

    /// <summary>
    /// Each main particle object is enabled together with its direct children when iFuse starts,
    /// and both are disabled again in iSkipAnim. Null entries are skipped only in iFuse.
    /// </summary>
    public List<GameObject> mainParticles;

    /// <summary>
    /// Indexed by slot minus one, so slot 1 uses element 0 and slot 5 uses element 4. The list
    /// therefore needs at least five entries for a full selection.
    /// </summary>
    public List<GameObject> materialParticles;

    /// <summary>
    /// Updated with the difference between the saved gold and the counter's current value, so a
    /// refresh animates only the change.
    /// </summary>
    public HUDCoinCounter goldCounter;
    public AudioClip fuseSound;

    /// <summary>
    /// The back button. Whether it is active decides if Escape may call Close, and it is hidden
    /// while a help or info modal is open or while a fusion request is in flight.
    /// </summary>
    public GameObject close;
    public GameObject uiGroup;

    /// <summary>
    /// Shown at the end of iUpdateMainHero once the result is displayed, and hidden again by
    /// iResetScene.
    /// </summary>
    public GameObject okButton;
    /// <summary>
    /// Visible only during the first part of iFuse, from the start of the effects until the dummy
    /// swap. Pressing it calls skipAnim.
    /// </summary>
    public GameObject skipButton;

    [Header("Debug - Particles")]
    
    //tiempo hasta puestos spawns de particulas: materiales y dummys
    public float waitTillMaterials = 2f;
    /// <summary>
    /// These delays drive iFuse: waitTillMaterials runs before the material particles and camera
    /// shake, and waitTillDummyChange runs before the dummy swap. waitTillFuseInfo runs before the
    /// main hero result, and waitTillShowOK before the OK button appears.
    /// </summary>
    public float waitTillDummyChange = 0.5f;

    //tiempo hasta mostrar descripcion main
    public float waitTillFuseInfo = 0.4f;

    //tiempo hasta mostrar boton Ok
    public float waitTillShowOK = 0.2f;

    public CharacterInfoModal infoModal;
    public GameObject helpModal;
    public HelpTierUp helpTierModal;

    /// <summary>
    /// The "Entry" and "Exit" triggers slide the fuse info panel in and out. DeselectAll reads the
    /// current state name so it does not fire "Exit" twice.
    /// </summary>
    public Animator infoAnimator;
    /// <summary>
    /// The "Activate" bool is true only while the hint asks for the main hero.
    /// SetNextSelectionAvailable turns it off once materials are being chosen.
    /// </summary>
    public Animator hintAnimator;

    public Image mainIcon;

    /// <summary>
    /// FillTier keeps child 0 of tierIcon and rebuilds every later child from tierTemplate, one per
    /// tier.
    /// </summary>
    public Transform  tierIcon;
    public GameObject tierTemplate;


    /// <summary>
    /// Active when the panel shows a tier-up preview rather than an XP bar. UpdateFuseInfo skips
    /// its level prediction whenever this is active.
    /// </summary>
    public GameObject tierContent;
    /// <summary>
    /// TierDestroyChildren keeps the first child of tierCurrent, but it clears every child of
    /// tierNext.
    /// </summary>
    public Transform  tierCurrent;
    public GameObject tierSeparator;
    public Transform  tierNext;
    public GameObject starTemplate;

    public Slider xpSlider;
    public AudioClip soundProgress;
    public Text xpText;
    /// <summary>
    /// Percentage shown on the XP bar. It can exceed 100, because UpdateFuseInfo adds 100 for each
    /// level the preview gains.
    /// </summary>
    private int xp;
    /// <summary>
    /// The setter pushes the value to both the slider and the label with a " %" suffix. For
    /// example, a preview of two levels gained and 30% into the next level shows "230 %".
    /// </summary>
    public int XP {
        get { return xp; }
        set { xp = value;
              xpSlider.value = xp;
              xpText.text = xp + " %";
        }
    }

    public GameObject NextInfo;
    public GameObject Maxed;

    public GameObject maxLvlCurrentObject;
    public GameObject maxLvlNextObject;

    public GameObject skillUpObject;
    public GameObject skillUpNextObject;

    public Text skillUpNext;

    public Text maxLvlCurrent;
    public Text maxLvlNext;
    public Text lvlCurrent;
    public Text lvlNext;
    public Text hpCurrent;
    public Text hpNext;
    public Text atkCurrent;
    public Text atkNext;
    public Text defCurrent;
    public Text defNext;

    public GameObject powerupDisabled;
    public GameObject powerupReflex;
    public Text powerUpCostText;
    /// <summary>
    /// Gold cost of the power-up. Zero means no material is selected or no main hero is selected.
    /// </summary>
    private int powerUpCost;
    /// <summary>
    /// The setter formats the cost with thousands separators in the app's culture. A cost of zero
    /// shows the disabled overlay and hides the reflex effect; any other value does the opposite.
    /// </summary>
    public int PowerUpCost
    {
        get { return powerUpCost; }
        set {
            powerUpCost = value;
            powerUpCostText.text = powerUpCost.ToString("N0", Core.App.getCultureInfo());
            powerupDisabled.SetActive(powerUpCost == 0);
            powerupReflex.SetActive(!(powerUpCost == 0));
        }
    }

    public GameObject evolveDisabled;
    public GameObject evolveParticle;
    public GameObject animatorRectangular;
    public GameObject evolveReflex;
    public Text evolveCostText;
    private int evolveCost;
    /// <summary>
    /// Gold cost of the tier-up. It is zero unless the main hero is at max level and below tier 6.
    /// </summary>
    public int EvolveCost
    {
        get { return evolveCost; }
        set
        {
            // The scale pop plays only on a change from zero to a non-zero cost. Later updates
            // that keep a non-zero cost do not replay it.
            if (evolveCost == 0 && value != 0)
            {
                iTween.ScaleFrom(evolveDisabled.transform.parent.parent.gameObject, new Vector3(1.2f, 1.2f, 1), 1);
            }

            evolveCost = value;
            evolveCostText.text = evolveCost.ToString("N0", Core.App.getCultureInfo());
            evolveDisabled.SetActive(evolveCost == 0);
            evolveReflex.SetActive(!(evolveCost == 0));


            //cosa de la animacion en el cutscene
            animatorRectangular.SetActive(!(evolveCost == 0));
            evolveParticle.SetActive(!(evolveCost == 0));
        }
    }

    public ScrollRect scrollEx;
	public Transform heroesContent;
	public Transform progressBarPanel;
    public GameObject template;
    /// <summary>
    /// Indexed by slot, like heroesSelected. Loaded models, dummies and spawn particles are
    /// parented under the matching transform.
    /// </summary>
    public Transform[] heroPositions;
    
    /// <summary>
    /// heroesSelected (next line) holds six uids. Index 0 is the main hero and indices 1 to 5 are
    /// materials, and a null or empty entry marks a free slot. Start and DeselectAll replace it
    /// with a new array.
    /// </summary>
    [Header("RUNTIME")]
    public string[] heroesSelected;
    /// <summary>
    /// Keyed by hero uid. The Update raycast also looks items up by the hit model's name, which
    /// iLoadModel sets to the uid.
    /// </summary>
    private Dictionary<string, HeroSelectionItem> mHeroSelectionDictionary;
    /// <summary>
    /// Maps a uid to the model currently standing in its slot. Entries are removed before a model
    /// dissolves, and iReplaceDummies swaps material entries for dummies after a fusion.
    /// </summary>
    private Dictionary<string, GameObject> mHeroModelDictionary;

    public GameObject evolveMsg;

    public AudioClip tierupSound;
    public GameObject[] evolveMsgStars;
    /// <summary>
    /// These five sprites are loaded in Awake. The silver and evolved stars mark tiers in the info
    /// panel, and the left, right and centre stars build the arc in SetEvolveMsg.
    /// </summary>
    private Sprite _silverStar;
    private Sprite _evolvedStar;
    private Sprite _leftStar;
    private Sprite _centerStar;
    private Sprite _rightStar;

    public GameObject skillUpgraded;
    public AudioClip skillSound;
    public Image skillIcon;
    public Text skillName;
    public Text skillLvlText;
    private int skillLvl;
    /// <summary>
    /// The setter writes the level to the skill-up popup label. SetSkillUpgraded assigns it before
    /// showing the popup.
    /// </summary>
    public int SkillLvl
    {
        get { return skillLvl; }
        set {
            skillLvl = value;
            skillLvlText.text = skillLvl.ToString();
        }
    }

    public Text hint;

    /// <summary>
    /// Stores the parameters in static fields, then loads the "Fuse" scene. Static fields survive
    /// the scene change, so iProcessOpenParams and Close can read them from the new instance.
    /// Passing "Characters" as fromScreen makes Close return to the character screen.
    /// </summary>
    public static void Open(string[] paramList, string fromScreen = null)
    {
        s_openParams = paramList;
        _fromScreen = fromScreen;
        Core.App.getNetworkManager().GetRunner().LoadSceneAsync("Fuse", false, 0f);
    }

    /// <summary>
    /// Resets the touch and evolving flags and loads the star sprites. Both templates are hidden so
    /// that only their clones appear.
    /// </summary>
    public override void Awake()
    {
        _forceAllowBack = false;
        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");

        _leftStar = VResources.Load<Sprite>("UI/Windows/victory/Sprites/star_Left");
        _rightStar = VResources.Load<Sprite>("UI/Windows/victory/Sprites/star_Right");
        _centerStar = VResources.Load<Sprite>("UI/Windows/victory/Sprites/star_Center");

        _heroTouchDisabled = false;
        _evolving = false;
        starTemplate.SetActive(false);
        tierTemplate.SetActive(false);
    }

    /// <summary>
    /// Nothing is built if StartCheck fails. Otherwise one list item is cloned per saved hero, both
    /// costs are reset, and the first hint is shown. iProcessOpenParams runs last, because it needs
    /// the dictionaries to be filled.
    /// </summary>
    public override void Start()
    {
        if (!StartCheck()) { return; }

        Core.App.getTutorialManager().showMsg();


        //Modifcaciones UI montaje de todo HEROES UI Y PROGRESOS DE HEROES
        mHeroSelectionDictionary = new Dictionary<string, HeroSelectionItem>();
        // nextSelection is never set here, so it keeps its default of 0 and the first click or
        // open parameter fills the main slot.
        mHeroModelDictionary = new Dictionary<string, GameObject>();
        
		heroesSelected = new string[6];//6 hero slots for fusion

        Dictionary<string, SavedHeroInfo> heroesInfo = Core.App.getSaveGame().getSavedHeroesInfo(false);

        List<string> defenders = Core.App.getSaveGame().GetDefenders();

        //Fill THE LIST OF HEROES
        foreach (KeyValuePair<string, SavedHeroInfo> item in heroesInfo)
        {
            // The template is still active at this point, so each clone starts active. The
            // template is disabled only after the loop.
            GameObject obj = Instantiate(template);
            HeroSelectionItem heroItem = obj.GetComponent <HeroSelectionItem>();

            ButtonEx btnEx = obj.GetComponent<ButtonEx>();
            ButtonProgress progress = heroItem.GetComponent<ButtonProgress>();
            // During the tutorial the long-press progress buttons are disabled.
            // reEnableProgressButton turns them back on when the tutorial ends.
            if (Core.App.getTutorialManager().isActive()){
                progress.disabled = true;
            }
			progress.progressPanel = progressBarPanel;
            progress.contentPanel = heroesContent;
            heroItem.transform.SetParent(heroesContent, false);
            heroItem.Init(item.Key, item.Value);
            // heroItem is declared inside the loop, so each listener captures its own item.
            btnEx.onClick.AddListener(delegate { OnHeroClick(heroItem); });
            // The GameObject is named by the hero key, while the dictionary and uid field use the
            // save-game uid.
            obj.name = item.Value.key;//key es el nombre del sprite
            heroItem.uid   = item.Key;
            mHeroSelectionDictionary.Add(item.Key, heroItem);
            if (defenders != null && defenders.Contains(heroItem.uid)){
                heroItem.SetDefenderLockSprite();
            }
        }

        // Once the template is disabled, later clones made in the marketManager response start
        // inactive, which is why that path calls SetActive(true).
        template.SetActive(false);

        // Setting both costs to zero shows the disabled overlays. EvolveCost skips its pop
        // animation because it stays at zero.
        PowerUpCost = 0;
        EvolveCost = 0;

        ActivateFuseHint(true);
        hint.text = App.T("fuseHintMain");
        hintAnimator.SetBool("Activate",true);

        StartCoroutine(iProcessOpenParams());
    }

    /// <summary>
    /// Returns true only when all three hold: the hero is at its max level, it is at
    /// Constants.MAX_TIER, and the save game reports all its skills maxed. OnHeroClick refuses such
    /// heroes in any slot, and DisableHeroes leaves their overlay alone.
    /// </summary>
    private bool isFullyMax(HeroSelectionItem item)
    {
        HeroBasicInfo heroInfo = item.heroInfo;
        HeroDefinition heroDef = App.getHeroList()[heroInfo.key];
        HeroStats stats = heroDef.calculateStats(heroInfo.level, heroInfo.tier, evolveLevel: heroInfo.evolve);

        if (stats.level < stats.maxLevel) { return false; }

        if (heroInfo.tier < Constants.MAX_TIER) { return false; }

        if (!App.getSaveGame().areSkillsMax(item.uid)) { return false; }

        return true;
    }

    /// <summary>
    /// Escape closes the topmost layer first: an event canvas, then the info modal, then the help
    /// modal, then the tier help. Only if none is open, and the back button is showing, does it
    /// call Close. Nothing happens while a modal, network request or shop is active.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (Input.GetKeyDown(KeyCode.Escape) && !Core.App.isActiveModal() && !Core.App.getNetworkManager().isRequestActive() && !Core.App.getNetworkManager().isShopActive())
        {
            if (GameObject.Find("Runtime - EventCanvas"))
            {
                EventCanvas.FindAndClose();
            }
            else if (infoModal.gameObject.activeInHierarchy){
                CloseInfoModal();
            }else if (helpModal.gameObject.activeInHierarchy){
                CloseHelp();
            }
            else if (helpTierModal.gameObject.activeInHierarchy)
            {
                CloseHelpTierUp();
            }
            else if(close.activeInHierarchy){
                Close();
            }
        }

        //mouse click on objects
        if (!_heroTouchDisabled && !App.isActiveModal() && !infoModal.gameObject.activeInHierarchy && !helpModal.gameObject.activeInHierarchy && Input.GetMouseButtonDown(0))
        {
            RaycastHit hit = new RaycastHit();
            // The mask 1 << 9 hits only layer 9, which iLoadModel assigns to every loaded hero
            // model. The ray reaches 1000 units.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000.0f, (1 << 9)))
            {
                GameObject obj = hit.collider.gameObject;

                if (obj)
                {
					HeroSelectionItem item = null;
					// The model's name is its uid, so this finds the list item for the hero
					// standing in the slot.
					mHeroSelectionDictionary.TryGetValue(obj.name, out item);

                    if (item)
                    {
                        OnHeroClick(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles a hero in or out of the selection and then refreshes the costs and preview. The
    /// tutorial can veto the click before anything changes.
    /// </summary>
    public void OnHeroClick(HeroSelectionItem item)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Hero, item.gameObject)){
            return;
        }
        if (item.Selected)
        {
            App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
            App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);
            // Removing the main hero clears every slot, because the materials and costs only make
            // sense against a main hero.
            if (item.selectedPosition == 0)
            {
                DeselectAll();
            }
            else
            {
                // A material leaves only its own slot. Its model is removed from the dictionary
                // before it dissolves, so selecting the hero again loads a fresh model.
                heroesSelected[item.selectedPosition] = null;
                item.Selected = false;
                item.highlight.SetActive(false);
                GameObject model = null;
                mHeroModelDictionary.TryGetValue(item.uid, out model);
                if (model != null)
                {
                    mHeroModelDictionary.Remove(item.uid);
                    StartCoroutine(iDissapear(model));
                }
            }
            // The lowest free index becomes the next slot. If slot 2 of 1, 2 and 3 is freed, the
            // next pick fills slot 2.
            SetNextSelectionAvailable();
        }
        else
        {
            // Refusals are checked in this order: fully maxed, defender, favourite. The defender
            // and favourite flags are set by LockHeroes once a main hero is chosen.
            if (isFullyMax(item))
            {
                App.ShowModalPanel(App.T("fuse"), App.T("fuseSkillsMaxLvl"), ModalPanelManager.Avatar.COLONEL);
            }
            else if (item.DefenderLock)
            {
                App.ShowModalPanel(App.T("fuse"), App.T("fuseDefenderLocked"), ModalPanelManager.Avatar.COLONEL);
            }
            else if (item.FavLock)
            {
                App.ShowModalPanel(App.T("fuse"), App.T("fuseFavLocked"), ModalPanelManager.Avatar.COLONEL);
            }
            else
            {
                // A nextSelection of -1 means all six slots are taken, so the click is ignored.
                if (nextSelection != -1)
                {
                    App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);

                    // A food hero cannot be the main hero. This path returns before UpdateButtons
                    // and UpdateFuseInfo, so nothing else changes.
                    if(nextSelection == 0 && item.heroInfo.food) {
                        App.ShowModalPanel(App.T("error"), App.T("fuseFoodAsMain"), ModalPanelManager.Avatar.COLONEL);
                        return;
                    }
                    item.selectedPosition = nextSelection;
                    heroesSelected[nextSelection] = item.uid;
                    item.Selected = true;
                    item.highlight.SetActive(true);
                    // Choosing the main hero locks defenders and favourites against being used as
                    // materials. It also fills the info panel from that hero and slides the panel
                    // in.
                    if (nextSelection == 0)
                    {
                        LockHeroes(item, true);
                        InitFuseInfo(item);
                        infoAnimator.SetTrigger("Entry");
                    }
                    // The model loads over several frames. iLoadModel checks that the slot still
                    // holds this uid before it places the model.
                    StartCoroutine(iLoadModel(item, nextSelection));
                    SetNextSelectionAvailable();
                }
            }
        }

        UpdateButtons();
        UpdateFuseInfo();
    }

    /// <summary>
    /// Evolve cost is read from the game config by the main hero's tier, and applies only below
    /// tier 6 at max level. Power-up cost is the sum of getGoldInfo(main tier, material tier) over
    /// the filled material slots. If the table gives 100 and 150 for two materials, the button
    /// shows 250.
    /// </summary>
    public void UpdateButtons()
    {
        if (!string.IsNullOrEmpty(heroesSelected[0]))
        {
            HeroSelectionItem mainItem;
            mHeroSelectionDictionary.TryGetValue(heroesSelected[0], out mainItem);

            if (mainItem)
            {
                HeroBasicInfo mainInfo = mainItem.heroInfo;
                HeroDefinition mainDef = App.getHeroList()[mainInfo.key];
                mainIcon.sprite = Core.Util.getHeroSprite(mainInfo, "ingame");
                HeroStats stats = mainDef.calculateStats(mainInfo.level, mainInfo.tier, evolveLevel: mainInfo.evolve);
				// Tier 6 is treated as the last tier here, and Evolve uses the same value.
				if (mainInfo.tier != 6 && stats.level == stats.maxLevel)
                {
                    EvolveCost = App.getGameConfig().getData().fuse.getEvolveInfo(mainItem.heroInfo.tier);
                }
                else
                {
                    EvolveCost = 0;
                }

                int powerUpCost = 0;
                for (int j = 1; j < heroesSelected.Length; j++)
                {
                    if (!string.IsNullOrEmpty(heroesSelected[j]))
                    {
                        HeroSelectionItem materialItem = null;
                        mHeroSelectionDictionary.TryGetValue(heroesSelected[j],out materialItem);
                        if (materialItem)
                        {
                            HeroBasicInfo materialInfo = materialItem.heroInfo;
                            powerUpCost += App.getGameConfig().getData().fuse.getGoldInfo(mainItem.heroInfo.tier, materialInfo.tier);
                        }
                    }
                }
                PowerUpCost = powerUpCost;
            }
        }
        else
        {
            PowerUpCost = 0;
            EvolveCost = 0;
        }
    }

    /// <summary>
    /// Rebuilds the preview for the current selection. Total XP is the main hero's training XP plus
    /// each material's getXPInfo value. A material whose key matches the main hero's base key adds
    /// one to the skill-up count.
    /// </summary>
    public void UpdateFuseInfo()
    {
        if (!string.IsNullOrEmpty(heroesSelected[0]))
        {
			HeroSelectionItem mainItem;
            mHeroSelectionDictionary.TryGetValue(heroesSelected[0], out mainItem);


            if (mainItem)
            {
                int newSkillLvl = 0;

                // Reset on every call and set again only when the prediction reaches max level.
                // PowerUp reads it to choose between the waste warning and the plain confirmation.
                wastingXP = false;
                HeroBasicInfo mainInfo = mainItem.heroInfo;
                int xpMainTraining = App.getGameConfigData().getXPTraining(mainInfo.training, mainInfo.tier, mainInfo.level, mainInfo.xp);
                int totalXP = xpMainTraining;
                List<int> materialXPBoosts = new List<int>();
                bool isAnyMaterialSelected = false;
                for (int i = 1; i < heroesSelected.Length; i++)
                {
                    if (!string.IsNullOrEmpty(heroesSelected[i]))
                    {
                        HeroSelectionItem materialItem = null;
						mHeroSelectionDictionary.TryGetValue(heroesSelected[i],out materialItem);
                        if (materialItem)
                        {
                            bool foodAndSameSubstance = false;
                            isAnyMaterialSelected = true;
                            HeroBasicInfo materialInfo = materialItem.heroInfo;
                            // Only a food material that has evolved and shares the main hero's
                            // substance passes the bonus flag to getXPInfo.
                            if (materialInfo.food && materialInfo.evolve > 0)
                            {
                                if (mainInfo.substance == materialInfo.substance)
                                {
                                    foodAndSameSubstance = true;
                                }
                            }
                            int xpMat = App.getGameConfig().getData().fuse.getXPInfo(materialInfo.level, materialInfo.tier, materialInfo.food, foodAndSameSubstance);
                            totalXP += xpMat;

                            materialXPBoosts.Add(xpMat);

                            // The base key is the text before the first '.'. Two materials that
                            // are variants of the main hero therefore give "+2".
                            if (mainInfo.key.Split('.')[0].CompareTo(materialInfo.key.Split('.')[0]) == 0)
                            {
                                newSkillLvl++;
                            }
                        }
                    }
                }
                bool printSkillLvl = true;
                // The level prediction runs only in XP mode. In tier-up mode InitFuseInfo has
                // already filled the next column with next-tier values.
                if (!tierContent.gameObject.activeInHierarchy)
                {
                    Leveling leveling = App.getGameConfigData().leveling;
                    // The lookup starts from the current level with the combined XP. The loop
                    // below carries any overflow into later levels.
                    XPInfo info = leveling.getInfo(mainInfo.tier, mainInfo.level, mainInfo.xp+totalXP);
                    int level = mainInfo.level;
                    int xp = mainInfo.xp;
                    
                    // With a 100 XP requirement per level and 250 XP, the first pass gives level+1
                    // with 150 left over and the second gives level+2 with 50. The loop stops
                    // early when the requirement is below 1, which is how max level is reported.
                    while (info.XP > info.nextXP)
                    {
                        level++;
                        xp = info.XP - info.nextXP;
                        info = leveling.getInfo(mainInfo.tier, level, xp);
                        if (info.nextXP < 1)//error
                        {
                            break;
                        }
                    }


                    // At max level, XP is flagged as wasted if the leftover is at least one
                    // material's contribution, because that material added nothing.
                    if (info.nextXP == -1)
                    {
                        foreach (int mat_xp in materialXPBoosts)
                        {
                            if (xp >= mat_xp)
                            {
                                wastingXP = true;
                                break;
                            }
                        }
                    }

                    // 100 is added per level gained plus the progress into the next level. At max
                    // level only the whole levels count.
                    if (info.nextXP != -1)
                    {
                        XP = ((level - mainInfo.level) * 100) + info.nextProgress;
                    }
                    else
                    {
                        XP = (level - mainInfo.level) * 100;
                    }

                    HeroDefinition mainDef = App.getHeroList()[mainInfo.key];
                    HeroStats stats;
                    if (level > mainInfo.level)
                    {
                        stats = mainDef.calculateStats(level, mainInfo.tier, evolveLevel: mainInfo.evolve);
                    }
                    else
                    {
                        stats = mainDef.calculateStats(mainInfo.level, mainInfo.tier, evolveLevel: mainInfo.evolve);
                    }
                    lvlNext.text = stats.level.ToString();
                    hpNext.text = stats.HP.ToString();
                    atkNext.text = stats.attack.ToString();
                    defNext.text = stats.defense.ToString();

                    // When the prediction reaches max level, printSkillLvl stays true and NextInfo
                    // may be hidden at tier 6. In tier-up mode it stays true by default.
                    printSkillLvl = (stats.level == stats.maxLevel);
                }

				// NextInfo shows only when some material is selected and the main hero is either
				// below tier 6 or not predicted to hit max level.
				NextInfo.SetActive(isAnyMaterialSelected && (mainInfo.tier != 6 || !printSkillLvl));
                // Skill-up text is updated only while some skill can still rise. When NextInfo is
                // hidden the label shifts 15 units left to fill the gap.
                if (!Core.App.getSaveGame().areSkillsMax(mainItem.uid))
                {
                    skillUpObject.SetActive(newSkillLvl > 0);
                    skillUpNext.text = "+" + newSkillLvl;

                    RectTransform rt = skillUpNext.transform.parent.GetComponent<RectTransform>();
                    if (!NextInfo.activeInHierarchy)
                    {
                        if (rt)
                        {
                            rt.anchoredPosition = new Vector2(-15, 0);
                        }
                    }
                    else
                    {
                        if (rt)
                        {
                            rt.anchoredPosition = new Vector2(0, 0);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Sets DefenderLock on heroes the save game lists as defenders and FavLock on other heroes
    /// with a locked value of 1. Every hero except the given one is affected. A null item applies
    /// the change to all heroes; DeselectAll uses this to unlock everything.
    /// </summary>
    private void LockHeroes(HeroSelectionItem item, bool locked)
    {
        List<string> defenders = App.getSaveGame().GetDefenders();

        foreach (KeyValuePair<string, HeroSelectionItem> mHero in mHeroSelectionDictionary)
        {
            if (item != null && mHero.Key.CompareTo(item.uid) == 0) { continue; }

            if(defenders!=null && defenders.Contains(mHero.Key)){
                mHero.Value.DefenderLock = locked;
            }else{
                if(mHero.Value.heroInfo.locked == 1){
                    mHero.Value.FavLock = locked;
                }
            }
        }
    }


    /// <summary>
    /// Shows the current tier count of stars in tierCurrent and, if requested, one more star in
    /// tierNext. Basic heroes get silver stars and evolved heroes get evolved stars. Any other hero
    /// keeps the template's own sprite.
    /// </summary>
    private void FillStars(HeroBasicInfo heroInfo, bool showNextTier)
    {
        TierDestroyChildren();

        int currTier = heroInfo.tier;
        int nextTier = heroInfo.tier + 1;

        for (int i = 0; i < currTier; i++)
        {
            GameObject obj = Instantiate(starTemplate);
            Image objImage = obj.GetComponent<Image>();
            if (heroInfo.basic)
            {
                objImage.sprite = _silverStar;
            }
            else if (heroInfo.evolve > 0)
            {
                objImage.sprite = _evolvedStar;
            }
            obj.SetActive(true);
            obj.transform.SetParent(tierCurrent, false);
        }

        tierSeparator.SetActive(showNextTier);
        if (showNextTier)
        {
            for (int i = 0; i < nextTier; i++)
            {
                GameObject obj = Instantiate(starTemplate);
                Image objImage = obj.GetComponent<Image>();
                if (heroInfo.basic)
                {
                    objImage.sprite = _silverStar;
                }
                else if (heroInfo.evolve > 0)
                {
                    objImage.sprite = _evolvedStar;
                }
                obj.SetActive(true);
                obj.transform.SetParent(tierNext, false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the tier stars next to the main icon, one per tier, using the same sprite rule as
    /// FillStars.
    /// </summary>
    private void FillTier(HeroBasicInfo hb)
    {
        // Unity's Destroy takes effect only at the end of the frame, so childCount does not shrink
        // while this loop runs.
        for (int i = 1; i < tierIcon.childCount; i++)
        {
            Destroy(tierIcon.GetChild(i).gameObject);
        }

        for (int i = 0; i < hb.tier; i++)
        {
            GameObject newTier = Instantiate(tierTemplate);
            Image newTierImage = newTier.GetComponent<Image>();
            if (hb.basic)
            {
                newTierImage.sprite = _silverStar;
            }
            else if (hb.evolve > 0)
            {
                newTierImage.sprite = _evolvedStar;
            }
            newTier.SetActive(true);
            newTier.transform.SetParent(tierIcon, false);
        }
    }

    /// <summary>
    /// Removes stars left by a previous FillStars. The first child of tierCurrent is kept, while
    /// tierNext is emptied completely.
    /// </summary>
    private void TierDestroyChildren()
    {
        for (int i = 1; i < tierCurrent.childCount; i++)
        {
            Destroy(tierCurrent.GetChild(i).gameObject);
        }

        for (int i = 0; i < tierNext.childCount; i++)
        {
            Destroy(tierNext.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Clears every slot. If keepMainHero is set and slot 0 is filled, the main hero, its highlight
    /// and its model stay in place. An empty slot 0 turns keepMainHero off.
    /// </summary>
    private void DeselectAll(bool keepMainHero = false)
    {
        string mainUid = string.Empty;
        GameObject mainModel = null;

        if (keepMainHero)
        {
            if (!string.IsNullOrEmpty(heroesSelected[0]))
            {
                mainUid = heroesSelected[0];
            }
            else
            {
                keepMainHero = false;
            }
        }

        if (!keepMainHero)
        {
            // "Exit" fires, and the locks are released, only when the panel is not already in its
            // Exit state.
            if (!infoAnimator.GetCurrentAnimatorStateInfo(0).IsName("Exit"))
            {
                infoAnimator.SetTrigger("Exit");
                LockHeroes(null, false);
            }
        }

        foreach (HeroSelectionItem item in mHeroSelectionDictionary.Values)
        {
            bool selected;
            selected = (keepMainHero && item.uid.CompareTo(mainUid) == 0);
            item.Selected = selected;
            item.highlight.SetActive(selected);
        }

        // Every model except the kept main hero's dissolves. The dictionary is then cleared and
        // the main entry added back, which is how its model survives.
        foreach (KeyValuePair<string, GameObject> model in mHeroModelDictionary)
        {
            if (keepMainHero && model.Key.CompareTo(mainUid) == 0)
            {
                mainModel = model.Value;
                continue;
            }
            StartCoroutine(iDissapear(model.Value));
        }
        mHeroModelDictionary.Clear();
        heroesSelected = new string[6];

        if (keepMainHero)
        {
            // mainModel is null here if no model had been stored for the main hero.
            mHeroModelDictionary.Add(mainUid, mainModel);
            heroesSelected[0] = mainUid;
        }
    }

    /// <summary>
    /// Clones the click particle 4 units above the source transform in local space. With a null
    /// source it stays where the prefab places it.
    /// </summary>
    private void SpawnParticle(Transform src)
    {
        GameObject spawn = Instantiate(spawnParticles[0]);
        if (spawn != null)
        {
            if (src != null)
            {
                spawn.transform.SetParent(src, false);
                spawn.transform.localPosition = new Vector3(0, 4, 0);
                spawn.transform.localEulerAngles = Vector3.zero;
            }
            spawn.SetActive(true);
        }
    }

    /// <summary>
    /// Fades a model out and destroys it. Objects without an ActorScript are simply destroyed after
    /// 0.2 seconds. Otherwise the effects marked destroyOnDead are hidden and the tint is lerped to
    /// clear.
    /// </summary>
    IEnumerator iDissapear(GameObject model)
    {
        ActorScript aScript = model.GetComponent<ActorScript>();
        if (aScript == null)
        {
            Destroy(model, 0.2f);
            yield break;
        }
        SpawnParticle(aScript.transform);

        BattleManager.FXNode[] fxList = aScript.gameObject.GetComponentsInChildren<BattleManager.FXNode>();
        foreach (BattleManager.FXNode fx in fxList)
        {
            if (fx.config.destroyOnDead)
            {
                fx.gameObject.SetActive(false);
            }
        }
        aScript.SetShaderGroup(1);
        aScript.SetMaterialsColor(aScript.Tint);

        float t = 0;
        while (t <= 1)
        {
            // t grows by 3 per second, so the fade takes about a third of a second before the
            // model is destroyed.
            t += 3f * Time.deltaTime;
            Color useTint = Color.LerpUnclamped(aScript.Tint, Color.clear, t);
            aScript.SetMaterialsColor(useTint);
            yield return null;
        }
        aScript.SetMaterialsColor(Color.clear);
        Destroy(aScript.gameObject);
        yield break;
    }

    /// <summary>
    /// Points nextSelection at the lowest free slot, unlocks the overlays and shows the main or
    /// material hint. When every slot is full it sets -1 and greys out all unselected heroes.
    /// </summary>
    private void SetNextSelectionAvailable()
    {
        for (int i = 0; i < heroesSelected.Length; i++)
        {
            if (string.IsNullOrEmpty(heroesSelected[i]))
            {
                nextSelection = i;
                DisableHeroes(false);
                if (i == 0)
                {
                    hint.text = App.T("fuseHintMain");
                    hintAnimator.SetBool("Activate", true);
                }
                else
                {
                    hint.text = App.T("fuseHintMaterial");
                    hintAnimator.SetBool("Activate", false);
                }
                ActivateFuseHint(true);
                return;
            }
        }

        nextSelection = -1;
        DisableHeroes(true);
        ActivateFuseHint(true);
    }

    /// <summary>
    /// While the tutorial is active the hint stays hidden, whatever value is passed.
    /// </summary>
    private void ActivateFuseHint(bool activate)
    {
        if (App.getTutorialManager().isActive()){
            hintAnimator.gameObject.SetActive(false);
        } else {
            hintAnimator.gameObject.SetActive(activate);
        }
    }

    /// <summary>
    /// Toggles the grey overlay on every hero. Fully maxed heroes, selected heroes and heroes whose
    /// lock icon is visible are skipped, so their look is never overwritten.
    /// </summary>
    private void DisableHeroes(bool disable)
    {
        foreach (KeyValuePair<string, HeroSelectionItem> item in mHeroSelectionDictionary)
        {
            if (!isFullyMax(item.Value) && !item.Value.Selected && !item.Value.locked.gameObject.activeInHierarchy)
            {
                item.Value.disabled.gameObject.SetActive(disable);
            }
        }
    }

    /// <summary>
    /// Plays the spawn particle at the slot, then loads the hero asset over the following frames.
    /// The clone goes on layer 9 and is named by uid, so the Update raycast can find it. It is
    /// turned 50 degrees about Y.
    /// </summary>
    IEnumerator iLoadModel(HeroSelectionItem item, int pos)
    {
        SpawnParticle(heroPositions[pos]);
        yield return null;
        HeroLoader hl = new HeroLoader(item.key);
        yield return StartCoroutine(HeroLoader.iLoadHero(hl,false));

        // The player may have deselected or replaced the hero while it loaded. In that case the
        // asset is dropped and no model is added.
        if (!string.IsNullOrEmpty(heroesSelected[pos]) && heroesSelected[pos].CompareTo(item.uid) == 0)
        {
            if (hl.loadedAsset == null)
            {
                Debug.LogErrorFormat("<b>iLoadModel - CharacterManager: {0}</b>\nNo se ha encontrado el modelo asociado", item.key);
            }
            else
            {
				GameObject newHero = Instantiate(hl.loadedAsset);
                newHero.layer = 9;
                newHero.name = item.uid;
				ActorScript newHeroActorScript = newHero.GetComponentInChildren<ActorScript>();
                if(newHeroActorScript != null){
					newHeroActorScript.ApplySustanceGFX(item.key, item.heroInfo.evolve);
                    newHeroActorScript.PlayAnimationSafe("SpawnMenu");
                }
                newHero.transform.Rotate(new Vector3(0, -50f, 0));
                newHero.transform.SetParent(heroPositions[pos], false);

                mHeroModelDictionary.Add(item.uid, newHero);
            }
        }
        hl = null;
    }

    /// <summary>
    /// Fills the info panel for a hero. On a fusion result without a tier-up it shows
    /// _mainHeroInfo, captured in OnNetworkResponse before the rewards were applied, and iXPCounter
    /// then animates the gain.
    /// </summary>
    public void InitFuseInfo(HeroSelectionItem item, bool deactivateNext = false, bool evolving = false, bool fuseResult = false)
    {
        if (item == null) { return; }

        HeroBasicInfo itemInfo = item.heroInfo;
        if (fuseResult == true)
        {
            if (_evolving == false)
            {
                itemInfo = (_mainHeroInfo != null ? _mainHeroInfo : itemInfo);
            }
        }
        HeroDefinition hDef = App.getHeroList()[itemInfo.key];
        mainIcon.sprite = Core.Util.getHeroSprite(itemInfo, "ingame");

        FillTier(itemInfo);

        HeroStats stats = null;
        stats = hDef.calculateStats(itemInfo.level, itemInfo.tier, evolveLevel: itemInfo.evolve);

        Maxed.SetActive(false);
        NextInfo.SetActive(true);
        skillUpNextObject.SetActive(true);
        maxLvlCurrent.color = Color.white;
        lvlCurrent.color = Color.white;
        hpCurrent.color = Color.white;
        atkCurrent.color = Color.white;
        defCurrent.color = Color.white;


        // At max level, or during a tier-up result, the panel shows the tier layout. The current
        // column holds today's stats and the next column holds the stats at level 1 of the next
        // tier.
        if (stats.level >= stats.maxLevel || evolving == true)
        {
            xpSlider.transform.parent.gameObject.SetActive(false);
            tierContent.gameObject.SetActive(true);

            maxLvlCurrentObject.SetActive(true);
            maxLvlNextObject.SetActive(true);

			HeroStats maxedStats = hDef.calculateStats(1, itemInfo.tier + 1, evolveLevel: itemInfo.evolve);

            maxLvlCurrent.text = stats.maxLevel.ToString();
            lvlCurrent.text = stats.level.ToString();
            hpCurrent.text = stats.HP.ToString();
            atkCurrent.text = stats.attack.ToString();
            defCurrent.text = stats.defense.ToString();

            maxLvlNext.text = maxedStats.maxLevel.ToString();
			lvlNext.text = maxedStats.level.ToString();
            hpNext.text = maxedStats.HP.ToString();
            atkNext.text = maxedStats.attack.ToString();
            defNext.text = maxedStats.defense.ToString();

            // At the top tier there is nothing to preview, so the next column and the skill-up
            // arrow are hidden.
            bool isMaxTier = (itemInfo.tier == Constants.MAX_TIER);
			if (isMaxTier)
            {
                NextInfo.SetActive(false);
                skillUpNextObject.SetActive(false);
            }

            FillStars(itemInfo, (!isMaxTier && !deactivateNext));

            // On a fusion result the current column turns green to show the new values.
            if (fuseResult)
            {
                maxLvlCurrent.color = Color.green;
                lvlCurrent.color    = Color.green;
                hpCurrent.color     = Color.green;
                atkCurrent.color    = Color.green;
                defCurrent.color    = Color.green;
            }
        }
        else
        {
            // In XP mode both columns start with the same values. UpdateFuseInfo then overwrites
            // the next column once materials are chosen.
            xpSlider.transform.parent.gameObject.SetActive(true);
            tierContent.gameObject.SetActive(false);

            maxLvlCurrentObject.SetActive(false);
            maxLvlNextObject.SetActive(false);

            Leveling leveling = App.getGameConfigData().leveling;
            int xpMainTraining = App.getGameConfigData().getXPTraining(itemInfo.training, itemInfo.tier, itemInfo.level, itemInfo.xp);
            // Training XP is included, so the bar matches the starting point UpdateFuseInfo uses.
            XP = leveling.getInfo(itemInfo.tier, itemInfo.level, itemInfo.xp+ xpMainTraining).nextProgress;

            lvlCurrent.text = itemInfo.level.ToString();
            lvlNext.text = itemInfo.level.ToString();

            hpCurrent.text = stats.HP.ToString();
            hpNext.text = stats.HP.ToString();

            atkCurrent.text = stats.attack.ToString();
            atkNext.text = stats.attack.ToString();

            defCurrent.text = stats.defense.ToString();
            defNext.text = stats.defense.ToString();
        }

        if (deactivateNext)
        {
            NextInfo.SetActive(false);
        }
        skillUpObject.SetActive(false);
    }

    /// <summary>
    /// Works in two passes. With checkConditions true it only validates and opens a confirmation;
    /// the "yes" callback calls PowerUp(false), which skips the checks and sends the request.
    /// During the tutorial, below max level, the confirmation is skipped and the request goes out
    /// at once.
    /// </summary>
    public void PowerUp(bool checkConditions = true)
    {
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.PowerUp)) { return; }

        bool canContinue = true;
        if (checkConditions)
        {
            HeroSelectionItem mainItem;
            // A null key would make Dictionary.TryGetValue throw, so an empty string is used when
            // slot 0 is free.
            mHeroSelectionDictionary.TryGetValue(heroesSelected[0] != null ? heroesSelected[0] : string.Empty, out mainItem);

			if (mainItem)
            {
                // A non-zero cost is how the method knows a main hero and at least one material
                // are selected.
                if (PowerUpCost != 0)
                {
                    HeroBasicInfo mainInfo = mainItem.heroInfo;
                    HeroDefinition mainDef = App.getHeroList()[mainInfo.key];
                    HeroStats stats = mainDef.calculateStats(mainInfo.level, mainInfo.tier, evolveLevel: mainInfo.evolve);

                    // At max level, materials can only raise skills. That needs every material to
                    // share the main hero's base key and at least one skill that is not yet maxed.
                    if (stats.level == stats.maxLevel)
                    {
                        if (WrongMaterial())
                        {
                            App.ShowModalPanel(App.T("oops"), App.T("fuseMaxLvlWrongHero").Replace("{hero}", App.T(mainInfo.name)), ModalPanelManager.Avatar.COLONELERROR);
                            // Lets Close skip the tutorial's Back check after this error.
                            _forceAllowBack = true;
                        }
                        else if (App.getSaveGame().areSkillsMax(heroesSelected[0]))
                        {
                            App.ShowModalPanel(App.T("oops"), App.T("fuseSkillsMaxLvl"), ModalPanelManager.Avatar.COLONELERROR);
                        }
                        else
                        {
                            App.ShowModalPanel(App.T("power-up"), App.T("fuseMaxLvl"), App.T("yes"), delegate { PowerUp(false); }, App.T("no"), null, ModalPanelManager.Avatar.COLONEL);
                        }
                        canContinue = false;
                    }
                    else if (!App.getTutorialManager().isActive())
                    {
                        if(wastingXP){
                            App.ShowModalPanel(App.T("watchOut"), App.T("fuseWastingXP"), App.T("yes"), delegate { PowerUp(false); }, App.T("no"), delegate { CancelPowerup(); }, ModalPanelManager.Avatar.COLONEL, string.Empty, "cancel");
                        }
                        else{
                            App.ShowModalPanel(App.T("power-up"), App.T("fuseConfirm"), App.T("yes"), delegate { PowerUp(false); }, App.T("no"), delegate { CancelPowerup(); }, ModalPanelManager.Avatar.COLONEL);
                        }
                        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, "powerup");
                        canContinue = false;
                    }
                }
                else
                {
                    App.ShowModalPanel(App.T("power-up"), App.T("fuseNoMaterials"), ModalPanelManager.Avatar.COLONEL);
                    canContinue = false;
                }
            }
            else
            {
                App.ShowModalPanel(App.T("power-up"), App.T("fuseSelect"), ModalPanelManager.Avatar.COLONEL);
                canContinue = false;
            }
        }

        if (canContinue)
        {
            App.PlayUI(AudioCommon.ui_spend_click);

            List<string> heroesUIDSelected = new List<string>();
			//sending query as FUSION
            for (int i = 1; i < heroesSelected.Length; i++)
            {
                // Materials are sent in slot order and empty slots are skipped.
                if (!string.IsNullOrEmpty(heroesSelected[i]))
                {
                    heroesUIDSelected.Add(heroesSelected[i]);
                }
            }

            string mainhero = heroesSelected[0];
            // Snapshots the skill levels before the request, so iUpdateMainHero can detect which
            // skills rose.
            _currentSkills = Core.App.getSaveGame().getSavedHeroSkills(mainhero);

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            string materials = "[]";
            materials = Util.JSON_Serialize(heroesUIDSelected);
            var tutorial = (App.getTutorialManager().isActive()) ? 1 : 0;
            eventData.Add("heroUID",   mainhero);
            eventData.Add("materials", materials);
            eventData.Add("tutorial",  tutorial);
            
            App.getNetworkManager().queryEvent("heroBoostXP", eventData, "", 0.2f);
            
            // The UI hides and touches are blocked until the response arrives. The error branches
            // of OnNetworkResponse restore all of this.
            uiGroup.SetActive(false);
            close.SetActive(false);
            infoAnimator.SetTrigger("Exit");
            _heroTouchDisabled = true;
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "powerup");
        }
    }

    private void CancelPowerup()
    {
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "powerup");
    }

    /// <summary>
    /// Requires a main hero below tier 6 at max level, and exactly as many materials as its tier,
    /// all of that same tier. A tier-3 hero with two tier-3 materials opens the tier-up help; a
    /// tier-2 material among them shows the wrong-material error.
    /// </summary>
    public void Evolve(bool checkConditions = true)
    {
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.TierUp)) { return; }

        List<string> heroesUIDSelected = new List<string>();
        bool incorrectTier = false;
        string wrongFood = string.Empty;
        bool canContinue = true;
        if (checkConditions)
        {
            HeroSelectionItem mainItem;
            mHeroSelectionDictionary.TryGetValue(heroesSelected[0] != null ? heroesSelected[0] : string.Empty, out mainItem);

            if (mainItem)
            {
                HeroBasicInfo mainInfo = mainItem.heroInfo;
                HeroDefinition mainDef = App.getHeroList()[mainInfo.key];

                if (mainInfo.tier != 6)
                {
                    HeroStats stats = mainDef.calculateStats(mainInfo.level, mainInfo.tier, evolveLevel: mainInfo.evolve);
                    if (stats.level == stats.maxLevel)
                    {
                        int tierReq = mainInfo.tier;
                        for (int i = 1; i < heroesSelected.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(heroesSelected[i]))
                            {
                                HeroSelectionItem materialItem = null;

                                mHeroSelectionDictionary.TryGetValue(heroesSelected[i],out materialItem);

                                if (materialItem)
                                {
                                    // The first material of the wrong tier stops the scan, so the
                                    // list is then incomplete. The incorrectTier branch handles
                                    // that case first.
                                    if (materialItem.heroInfo.tier == tierReq)
                                    {
                                        // Food of the right tier is accepted but brings up a
                                        // warning, with the last such hero's icon.
                                        if (materialItem.heroInfo.food)
                                        {
                                            wrongFood = materialItem.heroInfo.key;
                                        }
                                        heroesUIDSelected.Add(heroesSelected[i]);
                                    }
                                    else
                                    {
                                        incorrectTier = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (incorrectTier)
                        {
                            App.ShowModalPanel(App.T("error"), App.T("evolveWrongMaterial").Replace("{tier}", tierReq.ToString()), ModalPanelManager.Avatar.COLONEL);
                            canContinue = false;
                        }
                        else if (heroesUIDSelected.Count != tierReq)
                        {
                            OpenHelpTierUp(mainInfo);
                            canContinue = false;
                        }
                        else if (!string.IsNullOrEmpty(wrongFood))
                        {
                            App.ShowModalPanel(App.T("error"), App.T("evolveWrongFood"), App.T("yes"), delegate { Evolve(false); }, App.T("no"), delegate { CancelTierUp(); }, ModalPanelManager.Avatar.COLONELERROR, "hero-" + wrongFood, "cancel");
                            canContinue = false;
                        }
                        else
                        {
                            App.ShowModalPanel(App.T("tier-up"), App.T("fuseConfirm"), App.T("yes"), delegate { Evolve(false); }, App.T("no"), delegate { CancelTierUp(); }, ModalPanelManager.Avatar.COLONEL);
                            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, "tierup");
                            canContinue = false;
                        }
                    }
                    else
                    {
                        App.ShowModalPanel(App.T("tier-up"), App.T("evolveReachMaxLvl").Replace("{level}", stats.maxLevel.ToString()), ModalPanelManager.Avatar.COLONEL);
                        canContinue = false;
                    }
                }
                else
                {
                    App.ShowModalPanel(App.T("tier-up"), App.T("evolveReachMaxTier"), ModalPanelManager.Avatar.COLONEL);
                    canContinue = false;
                }
            }
            else
            {
                App.ShowModalPanel(App.T("tier-up"), App.T("fuseSelect"), ModalPanelManager.Avatar.COLONEL);
                canContinue = false;
            }
        }

        if (canContinue)
        {
            App.PlayUI(AudioCommon.ui_spend_click);

            // On the confirmed pass (checkConditions false) the list is still empty, so it is
            // rebuilt from every filled material slot.
            if (heroesUIDSelected.Count == 0)
            {
                for (int i = 1; i < heroesSelected.Length; i++)
                {
                    if (!string.IsNullOrEmpty(heroesSelected[i]))
                    {
                        heroesUIDSelected.Add(heroesSelected[i]);
                    }
                }
            }

            string mainhero = heroesSelected[0];
            _currentSkills = Core.App.getSaveGame().getSavedHeroSkills(mainhero);

            Dictionary<string, object> eventData = new Dictionary<string, object>();
            string materials = "[]";
            materials = Util.JSON_Serialize(heroesUIDSelected);
            eventData.Add("heroUID",   mainhero);
            eventData.Add("materials", materials);

            App.getNetworkManager().queryEvent("heroTierUp", eventData, "", 0.2f);

            uiGroup.SetActive(false);
            close.SetActive(false);
            infoAnimator.SetTrigger("Exit");
            _heroTouchDisabled = true;
            // Tells iUpdateMainHero and InitFuseInfo to show the tier-up result instead of the XP
            // counter.
            _evolving = true;
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "tierup");
        }
    }

    private void CancelTierUp()
    {
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "tierup");
    }

    /// <summary>
    /// The panel sound plays even when the tutorial blocks the help.
    /// </summary>
    public void OpenHelp()
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Help)) { return; }
        close.SetActive(false);
        helpModal.SetActive(true);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "fuseHelp");
    }

    public void OpenHelpTierUp(HeroBasicInfo heroInfo)
    {
        App.PlayUI(AudioCommon.ui_appear_panel);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Help)) { return; }
        close.SetActive(false);
        helpTierModal.Show(heroInfo);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "fuseHelpTier");
    }

    public void CloseHelp()
    {
        close.SetActive(true);
        helpModal.SetActive(false);
    }

    public void CloseHelpTierUp()
    {
        close.SetActive(true);
        helpTierModal.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the skip button, starts a 2-second fade and jumps to the end of the cutscene.
    /// </summary>
    public void skipAnim()
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        skipButton.SetActive(false);
        Analytics.ftueVariant = 1;
        FadeInOut(2f);
        StartCoroutine(iSkipAnim());
    }

    public IEnumerator iSkipAnim()
    {
        // StopCoroutine with a name stops only coroutines started by that name, which is how
        // OnNetworkResponse starts iFuse.
        StopCoroutine("iFuse");
        yield return new WaitForSeconds(.2f);
        // Waits 0.2 seconds for the fade, then turns off the particles, returns the main hero to
        // Idle and silences the fuse sound. Dummies and the result follow as in iFuse.
        foreach (GameObject obj in mainParticles)
        {
            obj.SetActive(false);
            foreach (Transform trans in obj.transform)
            {
                trans.gameObject.SetActive(false);
            }
        }

        GameObject mainHero;
        mHeroModelDictionary.TryGetValue(heroesSelected[0]!=null?heroesSelected[0]:string.Empty, out mainHero);
        if (mainHero)
        {
            ActorScript mainHeroScript = mainHero.GetComponent<ActorScript>();
            if (mainHeroScript)
            {
                mainHeroScript.PlayAnimationSafe("Idle");
            }
        }

        for (int i = 1; i < heroesSelected.Length; i++)
        {
            if (!string.IsNullOrEmpty(heroesSelected[i]))
            {
                materialParticles[i - 1].SetActive(false);
            }
        }
        Core.App.FadeOutSound(fuseSound, 0.2f);

        // Uses the dummy paths iFuse built before it showed the skip button.
        yield return StartCoroutine(iReplaceDummies(_dummysDictionary));

        yield return StartCoroutine(iUpdateMainHero());
    }

    /// <summary>
    /// Runs only if the tutorial accepts the FuseOk event. If accepting it ended the tutorial, the
    /// progress buttons are re-enabled. It fades the screen, fades out sounds on the current
    /// models, then resets.
    /// </summary>
    public void ResetScene()
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        bool wasTutorialActive = App.getTutorialManager().isActive();
        if (App.getTutorialManager().expectedEvent(TutorialManager.Events.FuseOk))
        {
            if (wasTutorialActive != App.getTutorialManager().isActive())
            {
                reEnableProgressButton();
            }

            HeroSelectionItem mainHero = null;
            if (!string.IsNullOrEmpty(heroesSelected[0]))
            {
                mHeroSelectionDictionary.TryGetValue(heroesSelected[0], out mainHero);
            }

            FadeInOut(2f);
            foreach (GameObject model in mHeroModelDictionary.Values)
            {
                PlaySound scriptSound = model.GetComponent<PlaySound>();
                if (scriptSound)
                {
                    Core.App.FadeOutSound(scriptSound.sound, 0.2f);
                }
            }
            StartCoroutine(iResetScene(mainHero));
        }
    }

    /// <summary>
    /// Waits out part of the fade and restores the UI. It keeps the main hero selected and rebuilds
    /// the panel, hints and costs from its updated info.
    /// </summary>
    private IEnumerator iResetScene(HeroSelectionItem item)
    {
        yield return new WaitForSeconds(.2f);
        okButton.SetActive(false);
        uiGroup.SetActive(true);
        close.SetActive(true);
        evolveMsg.SetActive(false);
        _heroTouchDisabled = false;
        DeselectAll(true);
        InitFuseInfo(item);
        SetNextSelectionAvailable();
        UpdateButtons();
        UpdateFuseInfo();
    }

    private void reEnableProgressButton()
    {
        foreach (HeroSelectionItem item in mHeroSelectionDictionary.Values)
        {
            ButtonProgress progress = item.GetComponent<ButtonProgress>();
            progress.disabled = App.getTutorialManager().isActive();
        }
    }

    /// <summary>
    /// Returns true as soon as a material's base key (the text before the first '.') differs from
    /// slot 0's. The keys are read from the save game. If slot 0 is empty, refMain stays empty and
    /// any material counts as wrong.
    /// </summary>
    private bool WrongMaterial()
    {
        string refMain = string.Empty;

        for (int i = 0; i < heroesSelected.Length; i++)
        {
            if (!string.IsNullOrEmpty(heroesSelected[i]))
            {
                string key = App.getSaveGame().getSavedHeroInfo(heroesSelected[i]).key;
                key = key.Split('.')[0];

                if (i == 0)
                {
                    refMain = key;
                }
                else
                {
                    if (key.CompareTo(refMain) != 0)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the button's long-press flag and opens the info modal for the hero. The back button
    /// stays hidden until CloseInfoModal.
    /// </summary>
    public void OnHeroLongPress(HeroSelectionItem item)
    {
		App.PlayUI(AudioCommon.ui_appear_panel);
        ButtonEx button = item.GetComponent<ButtonEx>();
        button.firedLongPress = false;
        close.SetActive(false);
        infoModal.gameObject.SetActive(true);
        infoModal.Init(item.heroInfo);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "hero-" + item.heroInfo.key);
    }

    public void CloseInfoModal()
    {
        close.SetActive(true);
        infoModal.Close();
    }

    /// <summary>
    /// Scrolls the hero list toward the target item. The new x is clamped between canvas width
    /// minus content width and 0. With a 1000-wide canvas and 2500-wide content the range is -1500
    /// to 0.
    /// </summary>
    public System.Collections.IEnumerator iMoveTo(GameObject target)
    {

        Canvas fuseCanvas = this.GetComponent<Canvas>();
        RectTransform fuseHeroesRect = heroesContent.GetComponent<RectTransform>();
        RectTransform mainHeroRect = target.GetComponent<RectTransform>();

        Rect mainHeroWindow = mainHeroRect.rect;
        // A target 200 wide at x 900 gives 200 - 900 = -700, which is inside the clamp range.
        Vector2 newPosition = new Vector2(mainHeroWindow.width - mainHeroRect.anchoredPosition.x, 0);
        Rect fuseCanvasWindow = fuseCanvas.GetComponent<RectTransform>().rect;

        float maxPositionX = fuseCanvasWindow.width - fuseHeroesRect.rect.width;
        if (newPosition.x < maxPositionX)
        {
            newPosition = new Vector2(maxPositionX, 0);
        }

        if (newPosition.x > 0)
        {
            newPosition = new Vector2(0, 0);
        }


        Vector2 origin = fuseHeroesRect.anchoredPosition;
        float delta = .05f;
        // Vector2.Lerp clamps t to 1, and t starts at 0.05 and grows by 0.1 each frame. The list
        // therefore reaches its target within about ten frames, and the loop then ends.
        while (Mathf.Round(fuseHeroesRect.anchoredPosition.x) != Mathf.Round(newPosition.x))
		{
			fuseHeroesRect.anchoredPosition = Vector2.Lerp(origin, newPosition, delta);
			delta += .1f;
            yield return null;
		}
    }

	/// <summary>
	/// "moveTo" scrolls the list to the sender. Any other key sent by an object with a
	/// HeroSelectionItem opens that hero's info modal. The base handler always runs afterwards.
	/// </summary>
	public override bool OnAction(string key, GameObject sender)
	{
		if (key.CompareTo("moveTo") == 0 && sender != null)
		{
			StartCoroutine(iMoveTo(sender));
		}
		else if (sender != null)
		{
            HeroSelectionItem item = sender.GetComponent<HeroSelectionItem>();
			if (item != null)
			{
				OnHeroLongPress(item);
			}
		}
		return base.OnAction (key, sender);
	}

    /// <summary>
    /// Both fusion queries follow one pattern. On error a modal appears and the UI and touches are
    /// restored. On success the reward data and pre-fusion main info are stored before applyRewards
    /// changes the save game, and iFuse is started by name so iSkipAnim can stop it.
    /// </summary>
    public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
    {
        if (query == "heroTierUp")
        {
            if (response.HasErrors)
            {
                Debug.LogWarning("Error Evolving Hero\n" + response.JSONString);
                string err = response.Error;
                if (! string.IsNullOrEmpty(err))
                {
                    // Running out of gold offers a shortcut to the gold recharge tab of the shop.
                    if (err == "noEnoughGold")
                    {
                        App.ShowModalPanel(App.T("error"), App.T("rechargeGold"), App.T("ok"),delegate { ShopManager.Open("gold_recharge"); }, App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "gold");
                    }
                    else
                    {
                        App.ShowModalPanel(App.T("error"), string.Format(App.T(err)), ModalPanelManager.Avatar.COLONELERROR);
                    }
                }
                uiGroup.SetActive(true);
                close.SetActive(true);
                _heroTouchDisabled = false;
                infoAnimator.SetTrigger("Entry");
            }
            else
            {
                Debug.Log("EVOLVE SUCCESS");

                ServerRewards sRewards = Util.JSON_Deserialize<ServerRewards>(response.Data);
                _serverRewards = sRewards;
                sRewards.fromQuery = query;
                // Material definitions are read from the save game, so they must be gathered
                // before applyRewards runs.
                _materialDefinitions = getHeroDefinitions(sRewards.materials);
                _mainHeroInfo = getMainHeroInfo();
                Core.App.getSaveGame().applyRewards(sRewards);
                SyncUI(sRewards, true);
                StartCoroutine("iFuse");
            }
        }
        
        if (query == "heroBoostXP")
        {
            if (response.HasErrors)
            {
                Debug.LogWarning("Error Powering Up Hero\n" + response.JSONString);
                string err = response.Error;
                if (!string.IsNullOrEmpty(err))
                {
                    if (err == "noEnoughGold")
                    {
                        App.ShowModalPanel(App.T("error"), App.T("rechargeGold"), App.T("ok"), delegate { ShopManager.Open("gold_recharge"); }, App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "gold");
                    }
                    else
                    {
                        App.ShowModalPanel(App.T("error"), string.Format(App.T(err)), ModalPanelManager.Avatar.COLONELERROR);
                    }
                }
                uiGroup.SetActive(true);
                close.SetActive(true);
                _heroTouchDisabled = false;
                infoAnimator.SetTrigger("Entry");
            }
            else
            {
                Debug.Log("POWERUP SUCCESS");

                // A successful power-up moves the fusion tutorial steps on to their confirmation
                // steps.
                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.Fusion)){
                    App.getTutorialManager().SetStatus(TutorialManager.MainSteps.FusionConfirm);
                }

                if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.FusionSkillIntro)){
                    App.getTutorialManager().SetStatus(TutorialManager.MainSteps.FusionSkillConfirm);
                }

                ServerRewards sRewards = Util.JSON_Deserialize<ServerRewards>(response.Data);
                _serverRewards = sRewards;
                sRewards.fromQuery = query;

                _mainHeroInfo = getMainHeroInfo();
                // Only the power-up stores an XP amount for iXPCounter. A tier-up leaves it at 0.
                _fuseXP = getFuseXP(sRewards.rewards);
                _materialDefinitions = getHeroDefinitions(sRewards.materials);

                Core.App.getSaveGame().applyRewards(sRewards);

                //Hardsync UI
                SyncUI(sRewards, true);
                // After SyncUI updates the gold counter, the cutscene starts by name.
                StartCoroutine("iFuse");
            }
        }
        else if(query == "marketManager")
        {
            // Adds list items for heroes just received from the market.
            string err = response.Error;

            if (!string.IsNullOrEmpty(err))
            {
                App.ShowModalPanel(App.T("market"), string.Format(App.T(err)), ModalPanelManager.Avatar.COLONELERROR);
            }
            else
            {
                ServerRewards sReward_aux = Util.JSON_Deserialize<ServerRewards>(response.Data);
                if (sReward_aux != null && sReward_aux.heroes != null)
                {
                    foreach (KeyValuePair<string, SavedHeroInfo> heroData in sReward_aux.heroes)
                    {
                        //get Position
                        int position = (App.getSaveGame().getSortHeroIndex(heroData.Key) + 1);
                        // Each new item is inserted at the hero's sort index plus one. It is
                        // cloned from the now disabled template, so it must be activated.
                        GameObject obj = Instantiate(template);
                        obj.SetActive(true);

                        HeroSelectionItem heroItem = obj.GetComponent<HeroSelectionItem>();

                        ButtonEx btnEx = obj.GetComponent<ButtonEx>();
                        ButtonProgress progress = heroItem.GetComponent<ButtonProgress>();
                        if (App.getTutorialManager().isActive())
                        {
                            progress.disabled = true;
                        }
                        progress.progressPanel = progressBarPanel;
                        progress.contentPanel = heroesContent;
                        heroItem.transform.SetParent(heroesContent, false);
                        heroItem.transform.SetSiblingIndex(position);
                        heroItem.Init(heroData.Key, heroData.Value);
                        btnEx.onClick.AddListener(delegate { OnHeroClick(heroItem); });
                        obj.name = heroData.Value.key;//key es el nombre del sprite
                        heroItem.uid = heroData.Key;
                        mHeroSelectionDictionary.Add(heroData.Key, heroItem);
                    }
                }
            }
        }
        else if (query == "expandHeroSlots") {
            var err = response.Error;
            if(!string.IsNullOrEmpty(err)) {
                App.ShowModalPanel(Core.App.T("expandSlots"), string.Format(App.T(err)), ModalPanelManager.Avatar.COLONELERROR);
            }else {
                // On success the open shop, if any, is refreshed with the rewards before the
                // confirmation appears.
                if(Core.App.getNetworkManager().isShopActive()) {
                    Core.App.getNetworkManager().GetShop().SyncUI(sReward, true);
                }
                App.ShowModalPanel(Core.App.T("expandSlots"), Core.App.T("expandSlotsConfirm"), ModalPanelManager.Avatar.COLONEL);
            }
        }else if (query == "buyItemIAP") {
            OnCommonBuyItemIAP(response, uid, sReward);
        }

        return base.OnNetworkResponse(query, response, uid, sReward);
    }


    /// <summary>
    /// Update the UI with the server data
    /// </summary>
    public override void OnOverlayEvent(string eventName, string overlayType = ""){
        // The event name is split on '_'. Only a "close" event refreshes the gold counter. Closing
        // the shop overlay also reports navigation back to this screen.
        if(string.IsNullOrEmpty(eventName) ) {
            return;
        }

        string[] parameters = eventName.Split('_');
        string eventType    = Util.TryGetValue<string>(parameters, 0);
        string eventParam   = Util.TryGetValue<string>(parameters, 1);

        if (eventType.CompareTo("close") == 0){
            //Refresh UI
            var saveGame = Core.App.getSaveGame();
            goldCounter.onCoinReceived(Core.App.getNID(), saveGame.getGold()-goldCounter.value);
            if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0){
                Analytics.Send_Navigation(Analytics.paramScreen.fuse);
            }
        }
    }

    /// <summary>
    /// The fusion cutscene. It quits if the rewards or material definitions were already cleared.
    /// It builds the dummy path per material one frame at a time, turns on the main particles and
    /// the fuse sound, and plays the main hero's "Fuse" animation.
    /// </summary>
    IEnumerator iFuse()
    {
        if(_serverRewards == null || _materialDefinitions == null)
        {
            yield break;
        }

        _dummysDictionary = new Dictionary<string, string>();
        foreach (var uidDef in _materialDefinitions)
        {
            string dummyPath = Util.getDummyByHero(uidDef.Value.key);
            _dummysDictionary.Add(uidDef.Key, dummyPath);
            yield return null;
        }

        skipButton.SetActive(true);
        foreach (GameObject part in mainParticles)
        {
            if (part == null) {
                continue;
			}
            part.SetActive(true);
            foreach (Transform trans in part.transform)
            {
                trans.gameObject.SetActive(true);
            }
        }
        App.PlaySound(fuseSound);

        GameObject mainHero;
        mHeroModelDictionary.TryGetValue(heroesSelected[0] != null ? heroesSelected[0] : string.Empty, out mainHero);
        if (mainHero)
        {
            ActorScript mainHeroScript = mainHero.GetComponent<ActorScript>();
            if (mainHeroScript)
            {
                mainHeroScript.PlayAnimationSafe("Fuse");
            }
        }

        // After waitTillMaterials (2 s by default) the camera shakes for 1.73 s and each filled
        // material slot lights its particle.
        yield return new WaitForSeconds(waitTillMaterials);
        ShakeCamera(1.73f, 2.55f);
        for (int i = 1; i < heroesSelected.Length; i++)
        {
            if (!string.IsNullOrEmpty(heroesSelected[i]))
            {
                materialParticles[i - 1].SetActive(true);
            }
        }

        yield return new WaitForSeconds(waitTillDummyChange);
        // The skip button goes away once the dummy swap begins, so iSkipAnim cannot start a second
        // swap.
        skipButton.SetActive(false);
        yield return null;
        yield return StartCoroutine(iReplaceDummies(_dummysDictionary));
        yield return new WaitForSeconds(waitTillFuseInfo);
        yield return StartCoroutine(iUpdateMainHero());
    }

    /// <summary>
    /// Replaces each consumed material's model with its dummy at the same slot, turned by a random
    /// angle within ±20 degrees. It then shuffles the dummies: the first starts after 0.2 s and the
    /// third after another 0.5 s. The second, the fourth and any later dummy get no trigger.
    /// </summary>
    public IEnumerator iReplaceDummies(Dictionary<string, string> dummysDictionary)
    {
        if (dummysDictionary == null)
        {
            yield break;
        }

        List <GameObject> dummys = new List<GameObject>();
        // The loop walks _materialDefinitions, not the dictionary passed in, so both must cover
        // the same uids.
        foreach (string uid in _materialDefinitions.Keys)
        {
            string dummyPath;
            if (dummysDictionary.TryGetValue(uid, out dummyPath))
            {
                GameObject dummy = VResources.Load<GameObject>(dummyPath);
                int posIdx = getHeroSelectedIndex(uid);
                if (posIdx != -1)
                {
                    GameObject oldModel;
                    mHeroModelDictionary.TryGetValue(uid, out oldModel);
                    if (oldModel != null)
                    {
                        mHeroModelDictionary.Remove(uid);
                        Destroy(oldModel);
                    }

                    GameObject newModel = Instantiate(dummy);
                    dummys.Add(newModel);
                    newModel.transform.Rotate(new Vector3(0, Random.Range(-20f, 20f), 0));
                    newModel.transform.SetParent(heroPositions[posIdx], false);
                    mHeroModelDictionary.Add(uid, newModel);
                }
            }
        }

        Util.shuffle<GameObject>(ref dummys);
        for (int i = 0; i < dummys.Count; i++)
        {
            if (i == 0)
            {
                yield return new WaitForSeconds(.2f);
                Animator dummyAnimator = dummys[i].GetComponent<Animator>();
                if (dummyAnimator)
                {
                    dummyAnimator.SetTrigger("Start");
                }
                PlaySound dummySound = dummys[i].GetComponent<PlaySound>();
                if (dummySound)
                {
                    dummySound.enabled = true;
                }
            }
            else if (i == 1)
            {
                continue;
            }
            else if (i == 2)
            {
                yield return new WaitForSeconds(.5f);
                Animator dummyAnimator = dummys[i].GetComponent<Animator>();
                if (dummyAnimator)
                {
                    dummyAnimator.SetTrigger("Start");
                }
                PlaySound dummySound = dummys[i].GetComponent<PlaySound>();
                if (dummySound)
                {
                    dummySound.enabled = true;
                }
            }
            else if (i == 3)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Shows the result for the first entry of the rewarded heroes; the break ends the loop after
    /// one entry either way. It then destroys the consumed materials' list items, clears the fusion
    /// state and shows the OK button.
    /// </summary>
    public IEnumerator iUpdateMainHero()
    {
        if (_serverRewards.heroes != null)
        {
            foreach (KeyValuePair<string, SavedHeroInfo> info in _serverRewards.heroes)
            {
                HeroSelectionItem item;
                if (mHeroSelectionDictionary.TryGetValue(info.Key, out item))
                {
                    if (_evolving == true)
                    {
                        // On a tier-up the star message shows the new tier for 2 seconds before
                        // the panel updates.
                        SetEvolveMsg(info.Value.tier);
                        yield return new WaitForSeconds(2f);
                    }

                    int[] updatedSkills = Core.App.getSaveGame().getSavedHeroSkills(info.Key);
                    if (updatedSkills != null)
                    {
                        // Without a snapshot the old levels count as 0, so every skill above level
                        // 1 triggers a popup.
                        if (_currentSkills == null)
                        {
                            _currentSkills = new int[updatedSkills.Length];
                        }

                        //Check skills Level for displaying Congrats or not
                        for (int i = 0; i < updatedSkills.Length; ++i)
                        {
                            // One popup per raised skill above level 1. Each waits until the
                            // previous popup is hidden, either by its timer or by
                            // skipSkillUpgrade.
                            if (updatedSkills[i] > 1 && _currentSkills[i] < updatedSkills[i])
                            {
                                while (skillUpgraded.activeInHierarchy)
                                {
                                    yield return new WaitForSeconds(0.1f);
                                }
                                SetSkillUpgraded(i, updatedSkills[i]);
                            }
                        }
                    }

                    yield return new WaitForSeconds(.2f);
                    // The list item takes the new data first. InitFuseInfo then still shows the
                    // pre-fusion snapshot for a power-up, so iXPCounter can count up from it.
                    item.Init(info.Key, info.Value);
                    InitFuseInfo(item, deactivateNext: true, evolving: _evolving, fuseResult: true);
                    infoAnimator.SetTrigger("Entry");
                    if (_evolving == false)
                    {
                        yield return StartCoroutine(iXPCounter());
                    }
                    _evolving = false;
                }

                break;
            }
        }

        if (_serverRewards.materials != null)
        {
            foreach (string item in _serverRewards.materials)
            {
                HeroSelectionItem material;
                if (mHeroSelectionDictionary.TryGetValue(item, out material))
                {
                    mHeroSelectionDictionary.Remove(item);
                    Destroy(material.gameObject);
                }
            }
        }
        yield return new WaitForSeconds(waitTillShowOK);
        _serverRewards = null;
        _fuseXP = 0;
        _mainHeroInfo = null;
        _materialDefinitions = null;
        if (_dummysDictionary!=null){
            _dummysDictionary.Clear();
        }

        okButton.SetActive(true);
        App.getTutorialManager().showMsg();
    }

    /// <summary>
    /// Animates the XP bar from the pre-fusion state in 51 ticks, one per frame. Ticks 0 to 49 each
    /// add _fuseXP / 50 and the last adds the remainder. For 1234 XP each tick adds 24, the last
    /// adds 34, and 50 × 24 + 34 = 1234.
    /// </summary>
    IEnumerator iXPCounter()
    {
        if (_mainHeroInfo == null) { yield break; }

        int counterSteps = 50;

        HeroBasicInfo hInfo = _mainHeroInfo;
        int tier  = hInfo.tier;
        int level = hInfo.level;
        int xp    = hInfo.xp;

        Leveling leveling = App.getGameConfigData().leveling;
        XPInfo info = leveling.getInfo(tier, level, xp);
        UpdateProgress(info);

        int stepXP = _fuseXP / counterSteps;
        int remainingXP = _fuseXP - (stepXP * counterSteps);

        yield return new WaitForSeconds(0.75f);

        Color normalColor = new Color(0.1f, 0.1f, 0.1f, 1);
        Color flashColor = new Color(0.3f, 0.3f, 0.3f, 1);

        // Starting at 1 makes the first tick play the sound. After that it plays whenever the
        // summed frame time passes 0.1 s.
        float delaySound = 1f;

        for (int i = 0; i <= counterSteps; i++)
        {
            delaySound += Time.deltaTime;
            if (delaySound > 0.1f)
            {
                App.PlaySound(soundProgress);
                delaySound = 0f;
            }

            if (i == counterSteps){
                xp += remainingXP;
            }
            else {
                xp += stepXP;
            }

            info = leveling.getInfo(tier, level, xp,ref info);
            // Level-ups carry over only while a next level exists. A nextXP of -1 means max level,
            // which stops the carry. Each level gained costs one extra frame.
            if (info.nextXP > 0)
            {
                while (info.XP > info.nextXP)
                {
                    level++;
                    xp = info.XP - info.nextXP;
                    info = leveling.getInfo(tier, level, xp, ref info);

                    if (info.nextXP == -1)
                    {
                        break;
                    }

                    yield return null;
                }
            }

            UpdateProgress(info);
            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// A non-positive nextXP means max level, so the bar shows 100. Once the counted level passes
    /// the pre-fusion level, the current column turns green with stats recalculated for that level.
    /// </summary>
    private void UpdateProgress(XPInfo info)
    {
        if (info.nextXP > 0)
        {
            XP = info.nextProgress;
        }
        else
        {
            XP = 100;
        }

        if (_mainHeroInfo != null)
        {
            if (info.level > _mainHeroInfo.level)
            {
                lvlCurrent.color = Color.green;
                hpCurrent.color = Color.green;
                atkCurrent.color = Color.green;
                defCurrent.color = Color.green;

                HeroDefinition hDef = App.getHeroList()[_mainHeroInfo.key];
                HeroStats aux_stats = hDef.calculateStats(info.level, _mainHeroInfo.tier, evolveLevel: _mainHeroInfo.evolve);
                lvlCurrent.text = aux_stats.level.ToString();
                hpCurrent.text = aux_stats.HP.ToString();
                atkCurrent.text = aux_stats.attack.ToString();
                defCurrent.text = aux_stats.defense.ToString();
            }
        }
    }

    /// <summary>
    /// Hiding the popup early releases the wait loop in iUpdateMainHero, which moves on to the next
    /// raised skill.
    /// </summary>
    public void skipSkillUpgrade()
    {
        AutoHide skillAutoHide = skillUpgraded.GetComponent<AutoHide>();
        skillAutoHide.ResetTimer();

        Core.App.FadeOutSound(skillSound, 0.2f);
        skillUpgraded.SetActive(false);
    }

    /// <summary>
    /// Shakes only if the main camera has a LevelCamera component; otherwise nothing happens.
    /// </summary>
    private void ShakeCamera(float duration, float magnitude)
    {
        var levelCamera = Camera.main.GetComponent<BattleManager.LevelCamera>();
        if (levelCamera)
        {
            levelCamera.Shake(duration, magnitude);
        }
    }

    /// <summary>
    /// Looks for the hero XP reward. If several match, the last one wins, because each match
    /// replaces the value instead of adding to it.
    /// </summary>
    private int getFuseXP(List<Core.RewardItem> rewards)
    {
        int xp = 0;
        if (rewards != null)
        {
            foreach (var reward in rewards)
            {
                if (reward.key.CompareTo("xp") == 0 && reward.sub.CompareTo("heroes") == 0)
                {
                    xp = reward.quantity;
                }
            }
        }
        return xp;
    }

    /// <summary>
    /// Returns the main hero's current info object, or null if no main hero is selected or its item
    /// is missing.
    /// </summary>
    private HeroBasicInfo getMainHeroInfo()
    {
        if (mHeroSelectionDictionary == null) { return null; }
        if (string.IsNullOrEmpty(heroesSelected[0])) { return null; }

        HeroSelectionItem item;
        mHeroSelectionDictionary.TryGetValue(heroesSelected[0], out item);
        if (!item) { return null; }

        HeroBasicInfo heroInfo = item.heroInfo;

        return heroInfo;
    }

    /// <summary>
    /// Maps each material uid to its hero definition through the save game. A uid with no saved
    /// hero or definition is left out.
    /// </summary>
    private Dictionary<string, HeroDefinition> getHeroDefinitions(List<string> materials)
    {
        Dictionary<string, HeroDefinition> dico = new Dictionary<string, HeroDefinition>();

        Dictionary<string, SavedHeroInfo> data = Core.App.getSaveGame().getSavedHeroesInfo(false);
        foreach (string uid in materials)
        {
            SavedHeroInfo refInfo = null;
            data.TryGetValue(uid, out refInfo);
            if (refInfo != null)
            {
                HeroDefinition heroDef = App.getHeroList()[refInfo.key];
                if(heroDef != null)
                {
                    dico.Add(uid, heroDef);
                }
            }
        }
        return dico;
    }

    /// <summary>
    /// Refreshes only the gold counter, with particles, from the saved gold total.
    /// </summary>
    public override void SyncUI(ServerRewards serverRewards, bool showFX)
    {
        var saveGame = Core.App.getSaveGame();
        goldCounter.onCoinReceived(Core.App.getNID(), saveGame.getGold()-goldCounter.value, showParticles: true);
    }

    /// <summary>
    /// The intro and main fusion steps need the save game's fuse requirements, and the skill intro
    /// needs the skill requirements. The two confirmation steps are always valid here, and any
    /// other step is not.
    /// </summary>
    public override bool isValid(TutorialManager.MainSteps step)
    {
        switch(step) {
            case TutorialManager.MainSteps.FusionIntro:
            case TutorialManager.MainSteps.FusionMainHero:
            case TutorialManager.MainSteps.FusionMainHeroInfo:
            case TutorialManager.MainSteps.FusionMaterial:
            case TutorialManager.MainSteps.Fusion:{
                return Core.App.getSaveGame().hasFuseTutorialRequirements();
            }
            case TutorialManager.MainSteps.FusionSkillIntro:{
                return Core.App.getSaveGame().hasFuseSkillTutorialRequirements();
            }
            case TutorialManager.MainSteps.FusionConfirm:
            case TutorialManager.MainSteps.FusionSkillConfirm:
                return true;                

            default:
            return false;
        }
    }

    /// <summary>
    /// Fills and shows the skill-up popup for one skill index. The name comes from the skill at the
    /// hero's current stats, and the icon from the skill sprites for its evolve level. Nothing is
    /// shown without a main hero.
    /// </summary>
    private void SetSkillUpgraded(int skillIndex, int skillLvl)
    {
        HeroSelectionItem mainItem = null;
        mHeroSelectionDictionary.TryGetValue(heroesSelected[0], out mainItem);

        if (mainItem)
        {
            HeroBasicInfo heroInfo = mainItem.heroInfo;
            HeroDefinition heroDef = App.getHeroList()[mainItem.key];
            HeroStats stats = heroDef.calculateStats(heroInfo.level, heroInfo.tier, evolveLevel: heroInfo.evolve);

            HeroSkill skill = stats.TryGetSkill(skillIndex);
            if (skill != null)
            {
                string skillNameStr;
                string skillDescStr;
                skill.GetDescription(out skillNameStr, out skillDescStr);
                skillName.text = skillNameStr;
            }
            SkillLvl = skillLvl;
            skillIcon.sprite = heroDef.getSkillSprites(mainItem.heroInfo.evolve)[skillIndex];

            Core.App.PlayUI(skillSound);
            skillUpgraded.SetActive(true);
        }
    }

    /// <summary>
    /// The click sound plays even if the tutorial refuses the shop event.
    /// </summary>
    public override void OpenShop(string tab)
    {
        App.PlayUI(AudioCommon.ui_generic_click);
        if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop)) { return; }
        ShopManager.Open(tab);
    }

    /// <summary>
    /// Swaps material models for dummies like iReplaceDummies, without the shuffle or delays. Each
    /// dummy's "Start" trigger fires at once, and one frame passes per material.
    /// </summary>
    public IEnumerator iLoadDummys(Dictionary<string, HeroDefinition> uidDefinitions)
    {
        Dictionary<string, string> dummysDictionary = new Dictionary<string, string>();
        foreach (var uidDef in uidDefinitions)
        {
            string dummyPath = Util.getDummyByHero(uidDef.Value.key);
            dummysDictionary.Add(uidDef.Key, dummyPath);
        }

        foreach (var uid in uidDefinitions.Keys)
        {
            string dummyPath;
            if (dummysDictionary.TryGetValue(uid, out dummyPath))
            {
                GameObject dummy = VResources.Load<GameObject>(dummyPath);
                int posIdx = getHeroSelectedIndex(uid);
                if (posIdx != -1)
                {
                    GameObject oldModel;
                    mHeroModelDictionary.TryGetValue(uid, out oldModel);
                    if (oldModel != null)
                    {
                        mHeroModelDictionary.Remove(uid);
                        Destroy(oldModel);
                    }

                    GameObject newModel = Instantiate(dummy);
                    Animator dummyAnimator = newModel.GetComponent<Animator>();
                    newModel.transform.SetParent(heroPositions[posIdx], false);
                    dummyAnimator.SetTrigger("Start");
                    mHeroModelDictionary.Add(uid, newModel);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Lights the first newTier stars of the tier-up message in an arc. The outer stars use the
    /// right and left sprites and sit lower; the centre ones sit at 0. For tier 5 the offsets are
    /// -38, -14, 0, -14, -38. Tier 1 keeps the stars' existing sprite and position.
    /// </summary>
    private void SetEvolveMsg(int newTier)
    {
        foreach (GameObject star in evolveMsgStars)
        {
            star.SetActive(false);
        }

        for (int i = 0; i < newTier; i++)
        {
            GameObject star = evolveMsgStars[i];
            star.SetActive (true);
            Image starImg = star.GetComponentInChildren<Image>();
            RectTransform rt = starImg.GetComponent<RectTransform>();

            if (newTier == 2)
            {
                starImg.sprite = _centerStar;
                rt.anchoredPosition = new Vector2(0, 0);
            }
            else if (newTier == 3)
            {
                if (i == 0)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                else if (i == 1)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                //i == 2
                else{
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
            }
            else if (newTier == 4)
            {
                if (i == 0)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                else if (i == 1)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                else if (i == 2)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                //i == 3
                else{
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
            }
            else if (newTier == 5)
            {
                if (i == 0)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-38);
                }
                else if (i == 1)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                else if (i == 2)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                else if (i == 3)
                {
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                //i == 4
                else{
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-38);
                }
            }

            else if (newTier == 6)
            {
                if (i == 0)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-38);
                }
                else if (i == 1)
                {
                    starImg.sprite = _rightStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                else if (i == 2)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                else if (i == 3)
                {
                    starImg.sprite = _centerStar;
                    rt.anchoredPosition = new Vector2(0,0);
                }
                else if (i == 4)
                {
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-14);
                }
                else if (i == 5)
                {
                    starImg.sprite = _leftStar;
                    rt.anchoredPosition = new Vector2(0,-38);
                }

            }
        }

        Core.App.PlayUI(tierupSound);

        evolveMsg.SetActive(true);
    }

    /// <summary>
    /// Returns the slot holding the uid, or -1 if it is in no slot.
    /// </summary>
    private int getHeroSelectedIndex(string uid)
    {
        for (int i = 0; i < heroesSelected.Length; i++)
        {
            if (!string.IsNullOrEmpty(heroesSelected[i]) && heroesSelected[i].CompareTo(uid) == 0)
            {
                return i;
            }
        }
        return -1;
    }

	/// <summary>
	/// Ignored while a scene is loading. The tutorial can block it unless _forceAllowBack was set.
	/// Coming from "Characters", it reopens that screen on the selected main hero, or plainly if
	/// none is selected; from anywhere else it loads "Menu".
	/// </summary>
	public void Close()
	{	
		if (App.loadingScene == false) 
		{
            if (!_forceAllowBack && !App.getTutorialManager().expectedEvent(TutorialManager.Events.Back)){ return; }

            if (!string.IsNullOrEmpty(_fromScreen) &&_fromScreen.CompareTo("Characters") == 0) {
                if(!string.IsNullOrEmpty(heroesSelected[0])){
                    Core.App.PlayBackSoundAfterSceneLoad(true);
                    CharacterManager.Open(new string[]{"mainHero", heroesSelected[0]});
                }
                else{
                    Core.App.PlayBackSoundAfterSceneLoad(true);
                    LoadSceneAsync("Characters");
                }
                s_openParams = null;
            } else {
                Core.App.PlayBackSoundAfterSceneLoad(true);
                LoadSceneAsync("Menu");
            }

            _fromScreen = null;
		} 
	}

    /// <summary>
    /// Set by Open before the scene loads. iProcessOpenParams reads these and sets them to null, so
    /// they apply to one opening only.
    /// </summary>
    public static string[] s_openParams;
    public static string _fromScreen;


    /// <summary>
    /// "mainHero" followed by a uid preselects that hero exactly as a click on the first free slot
    /// would. It waits 0.125 s of unscaled time first. Other parameters are ignored.
    /// </summary>
    IEnumerator iProcessOpenParams()
    {   
        if (s_openParams == null){
            yield break;
        }
        
        string param1 = Util.TryGetValue<string>(s_openParams, 0);
        string param2 = Util.TryGetValue<string>(s_openParams, 1);

        s_openParams = null;

        switch (param1)
        {
            case "mainHero":
            {
                yield return new WaitForSecondsRealtime(0.125f);

                HeroSelectionItem item;
                mHeroSelectionDictionary.TryGetValue(param2, out item);

                if (item)
                {
                    item.selectedPosition = nextSelection;
                    heroesSelected[nextSelection] = item.uid;
                    item.Selected = true;
                    item.highlight.SetActive(true);
                    if (nextSelection == 0)
                    {
                        LockHeroes(item, true);
                        InitFuseInfo(item);
                        infoAnimator.SetTrigger("Entry");
                    }

                    yield return StartCoroutine(iLoadModel(item, nextSelection));
                    SetNextSelectionAvailable();
                }

                UpdateButtons();
                UpdateFuseInfo();
            }
            break;
        }
        yield break;
    }

    /// <summary>
    /// Skill levels of the main hero taken just before a fusion request, compared against the saved
    /// levels afterwards.
    /// </summary>
    private int[]       _currentSkills;

    /// <summary>
    /// Slot the next click fills, or -1 when all slots are full.
    /// </summary>
    private int         nextSelection;
                        

    /// <summary>
    /// True from sending a fusion request until its error response or iResetScene. It blocks model
    /// clicks in Update.
    /// </summary>
    private bool        _heroTouchDisabled;
    
    /// <summary>
    /// Held only from a successful response until iUpdateMainHero finishes, so iFuse and the skip
    /// path work on the same data.
    /// </summary>
    private ServerRewards   _serverRewards;
    private Dictionary<string, HeroDefinition>  _materialDefinitions;
    private HeroBasicInfo   _mainHeroInfo;
    private Dictionary<string, string>  _dummysDictionary;
    private int             _fuseXP;
    /// <summary>
    /// Set by Evolve on the confirmed pass and cleared once iUpdateMainHero shows the result.
    /// </summary>
    private bool            _evolving;
	/// <summary>
	/// Computed by UpdateFuseInfo: true when the predicted level is max and leftover XP would cover
	/// one material.
	/// </summary>
	private bool 			wastingXP;
    /// <summary>
    /// Set after the wrong-material error so that Close may bypass the tutorial's Back check.
    /// </summary>
    private bool            _forceAllowBack;
}
