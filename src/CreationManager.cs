/*
 * Runs the hero-creation scene. It turns cube, super cube and token purchases into a "claimHero"
 * server query, then shows each hero the server returns through a staged cutscene. Button presses
 * become a CreationInfo, and CreateHero checks tutorial gating, currency and free hero slots
 * before sending the query. OnNetworkResponse queues the returned heroes in _heroesToCreate and
 * starts iLoadAsyncDummy for the first one. The public cutscene callbacks (consumeLiquid,
 * ShowParticle, changeHero, showOk) reveal that hero, and ResetScene either pops the next queued
 * hero or returns to the creation menu. Token state lives in two dictionaries: per-substance
 * key/amount lists built once by FillTokens, and item objects rebuilt by iSwitchSustance whenever
 * the shown substance changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Core;
using Core.Network;
using Core.Class.SaveGame;
using Core.Class.Heroes;

public class CreationManager : Runner
{
    #region DEBUG
    /// <summary>
    /// When overrideDummy is set and dummy is not empty, iLoadAsyncDummy loads
    /// "Objects/{dummy}/{dummy}" instead of the showcase dummy chosen for the created hero.
    /// </summary>
    [HeaderAttribute("DEBUG")]
    public bool overrideDummy;
    public string dummy;
    #endregion

#region Variables

    [HeaderAttribute("Properties")]
    // --------------------------------------------------------- Animators
    public Animator heroInfoAnimator;
	public Animator sceneAnimator;
	public Animator barAnimator;
	public Animator lightAnimator;
	public Animator lightParticleAnimator;
    public Animator liquidAnimator;
    public Animator liquid2Animator;
    /// <summary>
    /// Every entry receives the "Start" trigger in consumeLiquid, together with the liquid, bar and
    /// light animators.
    /// </summary>
    public Animator[] scenarioAnimator;

    // --------------------------------------------------------- Game Objects
    public Transform showcase;
	public GameObject fxCanvas;
	public GameObject creationGroup;
	public GameObject substancesDialog;
	public GameObject tokensDialog;
	/// <summary>
	/// Back only restores the substances dialog when this manager's Close returns true, so the
	/// dialog can refuse to close.
	/// </summary>
	public SpecialTokensManager specialTokensDialog;
	public GameObject noTokens;
    public GameObject backButton;
	
    /// <summary>
    /// Parent transform for every instantiated token item, both from InitTokenItemCreation and from
    /// AddToken.
    /// </summary>
    public Transform tokenInstances;
    public Button tokenButton;
    /// <summary>
    /// These two overlays are active while nothing usable is selected; OnClickCreationToken turns
    /// them off, and UpdateTokens, Back and a non-first-time SwitchColors turn them back on.
    /// </summary>
    public GameObject tokenButtonDisabled;
    public GameObject tokenButtonSellDisabled;
    public GameObject reflex;
    public GameObject tokenReflex;
    
    /// <summary>
    /// Replaced at load time by a fresh instance of the dummy template, which consumeLiquid or
    /// iSkipAnim destroys once the cutscene passes that point.
    /// </summary>
    public GameObject dummyCharater;
	public GameObject dustParticle;
    public GameObject dustParticle2;
    public GameObject dustParticle3;
    /// <summary>
    /// Activated in ShowParticle only when CheckGreatCreation marked the current hero as a great
    /// creation; iChangeHero hides it again.
    /// </summary>
    public GameObject greatParticle;
	
    public GameObject okButton;
    public GameObject skipButton;

    // --------------------------------------------------------- Audio
    public AudioClip creation;
    public AudioClip bulb;
    public AudioClip charGreeting;
    public AudioClip creationHalo;

    // --------------------------------------------------------- UI
    public UI.HUDCoinCounter goldCounter;
	public UI.HUDCoinCounter gemCounter;
    public EnergyPanel energyPanel;
    public CharacterMenuShowcase touchFeature;
    public HeroInfoCreation heroInfo;
    /// <summary>
    /// In Awake each entry gets a click listener calling SwitchColors with its own key;
    /// SwitchColors also tints these entries to show the selected substance.
    /// </summary>
    public CollectionSustance[] colors;

    private GameObject _tokenPrefab;
    /// <summary>
    /// Token items keyed by token key; iSwitchSustance clears and refills it for the shown
    /// substance, while AddToken can also register hidden items belonging to other substances.
    /// </summary>
    private Dictionary <string, TokenItemCreation> mCreationTokenDictionary;
	/// <summary>
	/// Empty means no token dialog is open, "none" means the dialog is open with nothing picked,
	/// and any other value is the picked token key; CreateHero, SellToken and UpdateTokens branch
	/// on these three states.
	/// </summary>
	private string tokenKeySelected;
	private HeroSustance lastColorSelected;
    private SavedHeroInfo _heroCreated;
	/// <summary>
	/// Becomes true after the first substance list is built; after that, InitTokenDialog stops
	/// calling FillTokens and "marketManager" responses start updating token items.
	/// </summary>
	private bool tokenDialogInitialized;

	private Animator dummyAnimator;
	private GameObject heroInstance;



	/// <summary>
	/// Loaded in Awake and swapped onto the cube buttons by the CubeAmount and SuperCubeAmount
	/// setters, depending on whether the player owns enough cubes.
	/// </summary>
	private Sprite _gemsCurrency, _xPremium, _xBasic;
    /// <summary>
    /// One list per substance of (token key, amount) pairs; FillTokens builds it with only positive
    /// amounts, and SyncSubstanceToken keeps entries current after sales, creations and market
    /// rewards.
    /// </summary>
    private Dictionary<HeroSustance, List<KeyValuePair<string, int> > > mSustanceTokenDictionary;
    /// <summary>
    /// Queue of heroes still to reveal: getHero replaces it with every hero in a server reward, and
    /// consumeHero removes from the front.
    /// </summary>
    private List<SavedHeroInfo> _heroesToCreate;

	/// <summary>
	/// Written by CheckGreatCreation before each reveal and read by ShowParticle to choose the
	/// great particle and the shake strength.
	/// </summary>
	private bool greatCreation;
	/// <summary>
	/// The last CreationInfo that reached CreateHero's main branch; CheckGreatCreation picks its
	/// tier threshold from this key, and a null value selects the tier-4 rule.
	/// </summary>
	private CreationInfo creationInfo;

    #region Cube

    public GameObject cubeTimerGO;
    // Cube Normal
    public ButtonEx cubeButtonCreation;
    public ButtonEx freeCubeBtn;
    public GameObject freeCubePlayGO;
    public GameObject cubeDisable;
    public Text cubeTiers;
    public Text cubeTimer;

    private bool freeCube;
    /// <summary>
    /// The setter keeps the UI in step with the flag: the countdown shows while the cube is not
    /// free, and the free button shows while it is. The setter only ever hides the ad-play icon,
    /// either during the tutorial or when ads for "freeCube" are off.
    /// </summary>
    public bool FreeCube{
        get {
            return freeCube;
        }
        set{
            freeCube = value;
            cubeTimerGO.SetActive(!freeCube);
            freeCubeBtn.gameObject.SetActive(freeCube);
            if(Core.App.getTutorialManager().isActive() && freeCube){
                freeCubePlayGO.SetActive(false);
            }
            if(!Core.App.areAdsActive("freeCube")){
                freeCubePlayGO.SetActive(false);
            }
        }
    }

    // Cube Múltiplo
    public Text cubeAmountText;

    private int cubeAmount;
    /// <summary>
    /// Below 10 cubes the multiple button shows the gem price multipleBasicGemsCreation, and its
    /// disabled overlay turns on when the saved gems fall short. From 10 upward it shows the XBasic
    /// sprite and "10". For example, 7 cubes gives the gem price, and 12 cubes gives "10". With 0
    /// cubes cubeDisable is shown.
    /// </summary>
    public int CubeAmount {
        get{
            return cubeAmount;
        }
        set{
            cubeAmount = value;
            cubeAmountText.text = cubeAmount.ToString();

            if(cubeAmount < 10){
                multipleBasicCreationImg.sprite = _gemsCurrency;
                multipleBasicCreationText.text = Core.App.getGameConfigData().gameData.multipleBasicGemsCreation.ToString();
                basicCubeMultipleDisabled.SetActive(Core.App.getSaveGame().getGems() < Core.App.getGameConfigData().gameData.multipleBasicGemsCreation);
            }else{
                multipleBasicCreationImg.sprite = _xBasic;
                multipleBasicCreationText.text = "10";
            }

            cubeDisable.SetActive(cubeAmount == 0);
        }
    }

    public Image multipleBasicCreationImg;
    public Text multipleBasicCreationText;
    
    public ButtonEx basicCubeButtonCreationMultiple;
    public GameObject basicCubeMultipleDisabled;

    #endregion

    #region Super Cube

    public GameObject superCubeButtonTextGO;
    public GameObject superCubeTimerGO;
    
    // Super Cube Normal
    public ButtonEx superCubeButtonCreation;
    public ButtonEx freeSuperCubeBtn;
    public GameObject freeSuperCubePlayGO;
    public GameObject superCubeSingleDisabled;
    public Image singleSuperCreation;
    public Text singleSuperCreationText;
    // Super Cube Múltiplo
    public ButtonEx superCubeButtonCreationMultiple;
    public GameObject superCubeMultipleDisabled;
    public Image multipleSuperCreation;
    public Text multipleSuperCreationText;
    public Text superCubeTiers;
    public Text superCubeTimer;

    private bool freeSuperCube;
    public bool FreeSuperCube {
        get{
            return freeSuperCube;
        }
        set{
            freeSuperCube = value;
            superCubeTimerGO.SetActive(!freeSuperCube);
            freeSuperCubeBtn.gameObject.SetActive(freeSuperCube);
            if(Core.App.getTutorialManager().isActive() && freeSuperCube){
                freeSuperCubePlayGO.SetActive(false);
            }
            if(!Core.App.areAdsActive("freeSuperCube")){
                freeSuperCubePlayGO.SetActive(false);
            }
        }
    }
    
    public Text superCubeAmountText;

    private int superCubeAmount;
    /// <summary>
    /// Same idea as CubeAmount, for the premium cube. With 0 cubes both the single and the multiple
    /// buttons show gem prices (singleGemsCreation and multipleGemsCreation), each greyed out when
    /// gems are short. With 10 or more both show the XPremium sprite, as "1" and "10".
    /// </summary>
    public int SuperCubeAmount {
        get{
            return superCubeAmount;
        }
        set {
            superCubeAmount = value;
            superCubeAmountText.text = superCubeAmount.ToString();

            if(superCubeAmount < 10){
                multipleSuperCreation.sprite = _gemsCurrency;
                multipleSuperCreationText.text = Core.App.getGameConfigData().gameData.multipleGemsCreation.ToString();
                superCubeMultipleDisabled.SetActive(Core.App.getSaveGame().getGems() < Core.App.getGameConfigData().gameData.multipleGemsCreation);

                if(superCubeAmount < 1){
                    singleSuperCreation.sprite = _gemsCurrency;
                    singleSuperCreationText.text = Core.App.getGameConfigData().gameData.singleGemsCreation.ToString();
                    superCubeSingleDisabled.SetActive(Core.App.getSaveGame().getGems() < Core.App.getGameConfigData().gameData.singleGemsCreation);
                }
            }else{
                singleSuperCreation.sprite = _xPremium;
                singleSuperCreationText.text = "1";
                multipleSuperCreation.sprite = _xPremium;
                multipleSuperCreationText.text = "10";
            }
        }
    }

    #endregion

    #region Tokens

    public Text tokensAmountText;

    private int tokensAmount;
    public int TokensAmount
    {
        get
        {
            return tokensAmount;
        }
        set
        {
            tokensAmount = value;
            tokensAmountText.text = tokensAmount.ToString();
        }
    }

    #endregion

    #region Special Tokens

    public Text specialTokensAmountText;
    int specialTokensAmount;
    /// <summary>
    /// Formatted with the app culture's thousands separators and a fixed " / 50" suffix; for
    /// example 1234 becomes "1,234 / 50" under an English culture.
    /// </summary>
    public int SpecialTokensAmount
    {
        get
        {
            return specialTokensAmount;
        }
        set
        {
            specialTokensAmount = value;
            specialTokensAmountText.text = specialTokensAmount.ToString("N0", Core.App.getCultureInfo()) + " / 50";
        }
    }

    #endregion

#endregion


#region Unity

    /// <summary>
    /// Prepares shared state before Start: caches the token prefab and currency sprites, creates
    /// the token dictionaries and hero queue, hides every particle group and keeps the touch
    /// showcase disabled until a hero is shown.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        // cache prefabs
        string prefabPath = "UI/Windows/Creation/TokenItem";
        _tokenPrefab = Resources.Load(prefabPath) as GameObject;
        mSustanceTokenDictionary = new Dictionary<HeroSustance, List<KeyValuePair<string, int>>>();
        _heroesToCreate = new List<SavedHeroInfo>();

        // Reset Particles
        dustParticle.SetActive(false);
        dustParticle2.SetActive(false);
        dustParticle3.SetActive(false);
        greatParticle.SetActive(false);

        // token pools
        mCreationTokenDictionary = new Dictionary<string, TokenItemCreation>();        
        touchFeature.disabled = true;

        _gemsCurrency = VResources.Load<Sprite>("Items/currency/gems");
        _xPremium = VResources.Load<Sprite>("Items/cube/XPremiumDrop");
        _xBasic = VResources.Load<Sprite>("Items/cube/XBasicDrop");

        // The local copy matters: a C# for-loop variable is shared across iterations, so a lambda
        // reading colors[i] would see the final i. Copying to substance gives each button its own
        // key.
        for(int i = 0; i < colors.Length; i++)
        {
            CollectionSustance substance = colors[i];
            colors[i].GetComponent <ButtonEx>().onClick.AddListener (() => {
                SwitchColors(substance.key);
			});
		}

		// Without a save game the method stops here, so the seen-creation counter in PlayerPrefs
		// is only written when substances can be counted.
		if (Core.App.getSaveGame() == null)
			return;
		PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION, Core.App.getSaveGame().CountCreationSubstances());
		PlayerPrefs.Save();
	}

    /// <summary>
    /// Runs only when StartCheck passes. It sets the mood music, shows each cube's tier range,
    /// wires the free-cube buttons and the token create button, and fills the UI through
    /// UpdateInfo.
    /// </summary>
    public override void Start()
    {
		if (!StartCheck())
			return;
        Core.App.getMusicManager().PlayMood(moodMusic);

        // Tier labels read as "min-max"; for example a config with minTier 1 and maxTier 3 shows
        // "1-3".
        Core.Class.GameConfig.CreationCube xbasic = Core.App.getGameConfigData().creationCubes["XBasic"];
        Core.Class.GameConfig.CreationCube xpremium = Core.App.getGameConfigData().creationCubes["XPremium"];
        cubeTiers.text = xbasic.minTier+"-"+xbasic.maxTier;
        superCubeTiers.text = xpremium.minTier+"-"+xpremium.maxTier;

		freeCubeBtn.onClick.AddListener(()=>{
            PlayFyberAd("freeCube");
        });
        
        freeSuperCubeBtn.onClick.AddListener(()=>{
            PlayFyberAd("freeSuperCube");
        });
        
        // Passing null makes CreateHero build the CreationInfo from tokenKeySelected; with an
        // empty selection and null info, nothing happens.
        tokenButton.onClick.AddListener (() => {
            CreateHero(null);
        });

        UpdateInfo();

		Core.App.getTutorialManager().showMsg();
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// During the tutorial no ad plays: once the matching tutorial event is accepted, the free hero
    /// is created directly, with checkTutorial false because the event was already checked here.
    /// Outside the tutorial a Unity ad is played with the same param, which OnEventAD later
    /// switches on.
    /// </summary>
    void PlayFyberAd(string param) {
        if(Core.App.getTutorialManager().isActive()){
            CreationInfo c = null;
            
            switch(param){
                case "freeCube":
                    if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.FreeCube))
                        return;
                    
                    c = new CreationInfo("XBasic", false, true);
                    break;
                case "freeSuperCube":
                    if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.FreeSuperCube))
                        return;
                    
                    c = new CreationInfo("XPremium", false, true);
                    break;
            }

            // An unknown param leaves c null, so nothing is created.
            if(c != null)
                CreateHero(c, false);
        }else{
            Core.App.getAnalytics().PlayUnityAd(param);
        }
    }

    /// <summary>
    /// Restarts the free-cube countdowns, pushes saved cube and token counts through the property
    /// setters, and rebuilds the four creation button listeners. CreationInfo takes a snapshot of
    /// cube count, currency and cost when it is built, so the listeners have to be rebuilt after
    /// every count change. SyncUI does this by calling here.
    /// </summary>
    void UpdateInfo()
    {
        if(cubeTimerGO)
            StartCoroutine("iUpdateCubeTimer");
        
        if(superCubeTimerGO)
            StartCoroutine("iUpdateSuperCubeTimer");

        CubeAmount = Core.App.getSaveGame().getCubes("XBasic");
        SuperCubeAmount = Core.App.getSaveGame().getCubes("XPremium");
        TokensAmount = Core.App.getSaveGame().CountTokensAvailable(true);
		SpecialTokensAmount = Core.App.getSaveGame().getSpecialTokens();

		// atualiza dados do botão Cubo
		CreationInfo cBasic = new CreationInfo("XBasic");
        // Removing the old listeners before adding the new one stops repeated UpdateInfo calls
        // from stacking several CreateHero calls on one click.
        cubeButtonCreation.onClick.RemoveAllListeners();
        cubeButtonCreation.onClick.AddListener(() => {
            CreateHero(cBasic);
        });

        // atualiza dados do botão Cubo Múltiplo
        CreationInfo cBasicMultiple = new CreationInfo("XBasic", true);
        basicCubeButtonCreationMultiple.onClick.RemoveAllListeners();
        basicCubeButtonCreationMultiple.onClick.AddListener (() => {
            CreateHero(cBasicMultiple);
        });

        // atualiza dados do botão SuperCubo
        CreationInfo cPremium = new CreationInfo("XPremium");
		superCubeButtonCreation.onClick.RemoveAllListeners();
		superCubeButtonCreation.onClick.AddListener (() => {
			CreateHero(cPremium);
		});
		
		// atualiza dados do botão SuperCubo Múltiplo
        CreationInfo cPremiumMultiple = new CreationInfo("XPremium", true);
        superCubeButtonCreationMultiple.onClick.RemoveAllListeners();
		superCubeButtonCreationMultiple.onClick.AddListener (() => {
            CreateHero(cPremiumMultiple);
		});
	}

	/// <summary>
	/// Android back (Escape) only acts when no modal, network request or shop is active; an open
	/// expand panel is closed instead of leaving the screen.
	/// </summary>
	public override void Update()
	{
		base.Update();

        // listen to android 'back'
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// check network shop
			if (!Core.App.isActiveModal() && !Core.App.getNetworkManager().isRequestActive() && !Core.App.getNetworkManager().isShopActive())
			{
				// check expand
				if (Core.App.isActiveExpand())
					Core.App.closeExpand();
				// perform back press
				else
					Back();
			}
		}
	}

    /// <summary>
    /// Once per second it asks the save game for the "freeCube" timer, and SecondsTo fills tmp with
    /// the formatted time and returns the time left. When that reaches below 1, FreeCube becomes
    /// true and the loop ends on its next check.
    /// </summary>
    public IEnumerator iUpdateCubeTimer() {
        string tmp = string.Empty;
        while(!FreeCube){
            int seconds = Core.App.getSaveGame().getTimer("freeCube", false);
            long n = Core.App.getTime().SecondsTo(seconds, ref tmp, false);
            if (n < 1) {
                FreeCube = true;
            }
            // Shows the last eight characters of the formatted time, so tmp must be at least eight
            // characters long here.
            cubeTimer.text = tmp.Substring(tmp.Length - 8);
            yield return new WaitForSeconds(1);
        }
    }
    
    /// <summary>
    /// Same loop as iUpdateCubeTimer for the "freeSuperCube" timer; it reads the backing field,
    /// which the FreeSuperCube setter writes.
    /// </summary>
    public IEnumerator iUpdateSuperCubeTimer() {
        string tmp = string.Empty;
        while(!freeSuperCube){
            int seconds = Core.App.getSaveGame().getTimer("freeSuperCube", false);
            long n = Core.App.getTime().SecondsTo(seconds, ref tmp, false);
            if (n < 1) {
                FreeSuperCube = true;
            }
            superCubeTimer.text = tmp.Substring(tmp.Length - 8);
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Normal clicks play a sound, must pass the tutorial check for that substance, and clear the
    /// token selection back to "none". InitTokenDialog passes firstTime to skip all three, since it
    /// has already set "none" itself.
    /// </summary>
    public void SwitchColors(HeroSustance color, bool firstTime = false)
    {
        if (!firstTime) {
            Core.App.PlayUI(AudioCommon.sfx_shw_ui_general_click);

            if(!ExpectedTutorialEvent(color))
                return;

            tokenButtonDisabled.SetActive(true);
            tokenButtonSellDisabled.SetActive(true);
            tokenKeySelected = "none";
        }

        // Clicking the substance already shown still clears the selection above, but the token
        // list is not rebuilt.
        if (lastColorSelected == color)
            return;

        lastColorSelected = color;

        // Muda todos para cinza
        for (int c = 0; c < colors.Length; c++) {
            // The chosen substance is drawn white and highlighted; other buttons turn grey only if
            // they are interactable, so non-interactable ones keep their current look.
            if (colors[c].key == color) {
                colors[c].icon.color = Color.white;
                colors[c].highlight.SetActive(true);
            } else if (colors[c].GetComponent<ButtonEx>().interactable) {
                colors[c].icon.color = Color.gray;
                colors[c].highlight.SetActive(false);
            }
        }

        VResources.TryDeepGC(false);
        // Inicia Corrotina
        StopCoroutine("iSwitchSustance");
        // Stopping by name first abandons a rebuild already in progress, so two coroutines never
        // fill the item dictionary at the same time.
        StartCoroutine("iSwitchSustance");
	}

	/// <summary>
	/// Destroys every current token item, waits one frame, then instantiates items from
	/// lastColorSelected's list. After the dictionary holds more than five items, each further item
	/// waits 0.01 s first. With 8 tokens, 6 appear at once and the last 2 follow with short gaps.
	/// </summary>
	IEnumerator iSwitchSustance()
	{
		// Limpa Dicionario de itens
		foreach (TokenItemCreation o in mCreationTokenDictionary.Values)
		{
			if (o != null && o.gameObject != null)
			{
				Destroy(o.gameObject);
			}
		}
		mCreationTokenDictionary.Clear();

        yield return null;
        
        // Pega possiveis tokens selecionados
        List <KeyValuePair<string, int> > tempTokenList;
        if(mSustanceTokenDictionary.TryGetValue(lastColorSelected, out tempTokenList))
        {
            // The empty-state panel shows when the substance has no entries, or when the substance
            // has no list at all.
            noTokens.SetActive(tempTokenList.Count <= 0);

            // Agrupa tokens em instancias
            foreach(var pair in tempTokenList) {
                if(mCreationTokenDictionary.Count > 5)
                    yield return new WaitForSeconds(0.01f);

                // Instancia na tela
                InitTokenItemCreation(pair);
            }
        } else {
            noTokens.SetActive(true);
        }

        // Marks the token data as built even if the list was empty, which is what later calls to
        // InitTokenDialog and "marketManager" responses check.
        tokenDialogInitialized = true;
    }

    /// <summary>
    /// Maps each substance to its tutorial event. Any other value returns false, and SwitchColors
    /// then ignores the click.
    /// </summary>
    bool ExpectedTutorialEvent(HeroSustance substance){
        switch(substance){
            case HeroSustance.red:      return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.RedSubstance);
            case HeroSustance.green:    return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.GreenSubstance);
            case HeroSustance.blue:     return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.BlueSubstance);
            case HeroSustance.dark:     return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.DarkSubstance);
            case HeroSustance.light:    return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.LightSubstance);
            default: return false;
        }
    }

	/// <summary>
	/// Called when the current reveal is dismissed. hardReset plays the reset and exit animations
	/// after a full cutscene; the inbox and error modals pass false because no hero was shown. The
	/// next queued hero is then revealed, or, when the queue is empty, the creation menu comes
	/// back.
	/// </summary>
	public void ResetScene(bool hardReset = true)
	{
		// Time scale goes back to normal first, because iSkipAnim runs the cutscene at 5x.
		Time.timeScale = 1f;
		Core.App.PlayUI(AudioCommon.ui_generic_click);


        // TUTORIAL EVENT - create success
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.ResetCreation))
            return;

		if (heroInstance)
		{
			Destroy(heroInstance);
		}

		if(hardReset)
		{
            sceneAnimator.SetTrigger("Reset");
			lightAnimator.SetTrigger("Reset");
			barAnimator.SetTrigger("Reset");

            liquidAnimator.SetTrigger("Reset");
            liquid2Animator.SetTrigger("Reset");

            heroInfoAnimator.SetTrigger("Exit");
        }

		dustParticle3.SetActive(false);
        okButton.SetActive(false);
        tokensDialog.SetActive(false);

        // For a multiple creation of ten heroes, the first was taken by getHero, and each later
        // reset pops one of the remaining nine.
        _heroCreated = consumeHero();

        // another hero? go creation success
        if(_heroCreated != null)
        {
        	//only quests if not tutorial
        	if(!Core.App.getTutorialManager().isActive())
			{
				// Heroes after the first are counted for quests here; the first was already
				// counted in OnNetworkResponse.
				Core.App.getQuests().OnEvent("create", _heroCreated.key, 1, null, true);
				Core.App.getQuests().SaveProgress(false);
			}

            // Alimenta com dados do novo heroi
            StartCoroutine(iLoadAsyncDummy(_heroCreated.key));
        } else {
            // Queue empty: turn off touch rotation and bring back the creation menu.
            touchFeature.disabled = true;

            // return to creation menu
            backButton.SetActive(true);
			creationGroup.SetActive(true);
            substancesDialog.SetActive(true);
            fxCanvas.SetActive(true);

            // Empty, not "none", because the token dialog is closed at this point.
            tokenKeySelected = string.Empty;
        }
	}

    /// <summary>
    /// Validates one creation request and sends it to the server. A selected token takes priority
    /// over c. Then it runs per-cube tutorial checks, makes sure the currency covers the cost, and
    /// makes sure the new heroes fit in the slots. Only after all of this does it send "claimHero"
    /// and hide the menu until the response arrives.
    /// </summary>
    void CreateHero(CreationInfo c, bool checkTutorial = true)
    {
        // check tokens first
		if(!string.IsNullOrEmpty(tokenKeySelected)){
			TutorialManager.Events ev = TutorialManager.Events.CreationXToken;

			if(checkTutorial && !Core.App.getTutorialManager().expectedEvent(ev)){
				return;
			}
			
            // The dialog is open but no token is picked, so a message is shown instead of a
            // request.
            if(tokenKeySelected.CompareTo("none") == 0)
            {
    			Core.App.ShowModalPanel(Core.App.T("tokens"), Core.App.T("tokenNoSelected"), Core.ModalPanelManager.Avatar.COLONELERROR);
                return;
            }
            
            // As it's a token, create and return.
            TokenItemCreation item;
            mCreationTokenDictionary.TryGetValue(tokenKeySelected, out item);
            // The token path replaces any CreationInfo the caller passed in.
            c = new CreationInfo(item);
        }

        if(c != null)
		{
            // Stored before the checks below, so CheckGreatCreation later uses the latest request
            // even if this one returns early.
            creationInfo = c;

            // set un-expected tutorial events
            if(checkTutorial) {
                // Each cube and mode has its own tutorial event; keys other than XBasic and
                // XPremium skip this switch.
                switch(c.key){
                    case "XPremium":
                    if(c.multiple){
                        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationXPremiumMultiple))
                            return;
                    }else{
                        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationXPremium))
                            return;
                    }
                    break;
                    case "XBasic":
                    if(c.multiple){
                        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationXBasicMultiple))
                            return;
                    }else{
                        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationXBasic))
                            return;
                    }

                    break;
                }
            }

            // check currency
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "create");
            // "XGems" only comes from the CreationInfo constructor when the player has too few
            // cubes. For example, a single XPremium with 0 cubes costs singleGemsCreation gems,
            // and if that is more than the saved gems, the gem recharge prompt opens.
            if(c.currency.CompareTo("XGems") == 0)
            {
                // gems
                if(c.cost > Core.App.getSaveGame().getGems())
                {
                    // open shop
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGems"), Core.App.T("ok"), () => {
                        ShopManager.Open("gems_recharge");
                    }, Core.App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "gems");
                    return;
                }
            }
            else
            {
                // cubo
                if(!c.free && (c.currency.CompareTo("XBasic") == 0) && (c.amount == 0))
                {
                    // open shop
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeXBasic"), Core.App.T("ok"), () => {
                        ShopManager.Open("xbasic_recharge");
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "XBasic");
                    return;
                }
                
                // For cube currencies, a paid creation with zero cubes offers the matching cube
                // shop. A multiple XBasic or XPremium with fewer than 10 cubes never reaches these
                // checks, because its currency was already switched to "XGems".
                if (!c.free && (c.currency.CompareTo("XPremium") == 0) && (c.amount == 0))
                {
                    // open shop
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeXPremium"), Core.App.T("ok"), () => {
                        ShopManager.Open("xpremium_recharge");
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "XPremium");
                    return;
                }
                
                // tokensNeeded is -1 for cube and gem creations, so this check only applies to
                // token creations. For example, 8 owned against 10 needed opens the token recharge
                // prompt.
                if(c.tokensNeeded != -1){
                    // open shop instead
                    if(c.tokensNeeded > c.amount){
                        Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeTokens"), Core.App.T("ok"), () => {
                            ShopManager.Open("token_recharge");
                        }, Core.App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "token_" + c.key);
						return;
                    }
                }
            }

            // check if has enough slots. if not, exit now, no go to server
            int totalHeroes = Core.App.getSaveGame().getHeroesCount() + 1;
            if(c.multiple)
                totalHeroes += 9;

            int slots = Core.App.getSaveGame().getHeroSlots();
            if(totalHeroes <= slots)
            {
                // set tutorial if it matters
                int isTutorial =
                    (Core.App.getTutorialManager().isActive() ? 1 : 0);

                // bool if it was free
                int isFree = (c.free ? 1 : 0);

                // ask creation to servers
                Dictionary<string, object> data = new Dictionary<string, object>();
                // The server gets the source key, the currency, and the tutorial, free and
                // multiple flags as 0/1 integers.
                data.Add("source", c.key);
                data.Add("currency", c.currency);
                data.Add("tutorial", isTutorial);
                data.Add("free", isFree);
                int multiple = (c.multiple ? 1 : 0);
                data.Add("multiple", multiple);
                Core.App.PlayUI(AudioCommon.ui_spend_click);
                GC.Collect();
                // The empty uid sends the response into OnNetworkResponse's hero-creation branch
                // rather than the "sellToken" branch.
                Core.App.getNetworkManager().queryEvent("claimHero", data, string.Empty, 2f);
                // The menu stays hidden until the response arrives; the error branch of
                // OnNetworkResponse shows it again.
                creationGroup.SetActive(false);
                backButton.SetActive(false);

                // stop free cube timer
                StopCoroutine("iUpdateCubeTimer");
                // The free-cube countdowns stop and both free flags are cleared; the next
                // UpdateInfo (through SyncUI) starts the timers again.
                FreeCube = false;

                StopCoroutine("iUpdateSuperCubeTimer");
                FreeSuperCube = false;
            }
            else
            {
                // no slots available. expand first
                Core.App.ShowExpandSlots();
            }
		}
	}

	/// <summary>
	/// Works in two passes. With checkConditions it only shows a confirmation with the price, and
	/// the "yes" button calls back with false. That second pass sends the "sell" command. The
	/// tutorial check runs on both passes.
	/// </summary>
	public void SellToken(bool checkConditions = true)
	{
        // TUTORIAL EVENT - sell token
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.TokenSell))
            return;

		// Pre Validação da venda / Exibe Modal de confirmação
		if(checkConditions)
		{
			if(!string.IsNullOrEmpty(tokenKeySelected) && tokenKeySelected.CompareTo("none") == 0)
			{
				Core.App.ShowModalPanel(Core.App.T("tokens"), Core.App.T("tokenNoSelected"), Core.ModalPanelManager.Avatar.COLONELERROR);
				return;
			}

			TokenItemCreation item;
			mCreationTokenDictionary.TryGetValue(tokenKeySelected, out item);

			// The hero definition is looked up by the item's name. A missing entry shows the "no
			// token selected" message instead of a price.
			HeroDefinition heroData = Core.App.getHeroList()[item.name];
			if(heroData == null)
			{
				Core.App.ShowModalPanel(Core.App.T("tokens"), Core.App.T("tokenNoSelected"), Core.ModalPanelManager.Avatar.COLONELERROR);
				return;				
			}			

			int tier = heroData.tier;
			// Price is the tier's sell coins times the owned amount; for example 50 coins per
			// token with 12 tokens shows 600.
			int coin = Core.App.getGameConfigData().tokens.getSellCoins(tier) * item.Amount;
			Core.App.ShowModalPanel(Core.App.T("tokens"),
									Core.App.T("tokenSell").Replace("{price}", coin.ToString("N0", Core.App.getCultureInfo())).Replace("{amount}", item.Amount.ToString("N0", Core.App.getCultureInfo())),
								    Core.App.T("yes"),  () => {
											SellToken(false);
										},
									Core.App.T("no"),  null, Core.ModalPanelManager.Avatar.COLONEL, "token_"+heroData.key, "cancel");
			return;
		}

        // Envia a venda ao servidor
        Dictionary<string, object> data = new Dictionary<string, object> ();
        data.Add("command", "sell");
		// Underscores become dots, the same conversion HasTokensAvailable uses to turn a token key
		// into a hero key.
		data.Add ("source", tokenKeySelected.Replace('_', '.'));

		// The "sellToken" uid is what OnNetworkResponse uses to tell a sale apart from a creation
		// on the same "claimHero" query.
		Core.App.getNetworkManager().queryEvent ("claimHero", data, "sellToken", 0.0f);

		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "sellToken");
    }

    void ExpandSlots()
    {
        Dictionary<string, object> data = new Dictionary<string, object> ();

        Core.App.getNetworkManager().queryEvent ("expandSlots", data, "", 0.2f);
    }

    /// <summary>
    /// Handles responses by query name, then always passes the response on to the base handler,
    /// which supplies the return value.
    /// </summary>
    public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
    {
        if(query == "claimHero")
        {
            // Error ?
            string error = response.Error;
            // On any creation or sale error the menu and back button come back, since CreateHero
            // hid them before sending.
            if (!string.IsNullOrEmpty(error))
            {
                if (error == "noEnoughGold")
                {
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGold"), Core.App.T("ok"), () => {
                        ShopManager.Open("gold_recharge");
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gold");
                }
                else
                {
					Core.App.ShowModalPanel(Core.App.T("createHero"), string.Format(Core.App.T(error)), Core.ModalPanelManager.Avatar.COLONELERROR);
				}

				creationGroup.SetActive(true);
				backButton.SetActive(true);
            }
			else if (!string.IsNullOrEmpty(uid) && uid.CompareTo("sellToken") == 0)
			{
				// update data and show rewards
				SyncUI(sReward);
				UpdateTokens();
			}
			else
			{
                // Inicia processo de criação de personagem
				_heroCreated = getHero(sReward);

                // A hero was returned: move the tutorial forward if needed, refresh the UI and
                // tokens, count the quest outside the tutorial, and start the reveal.
                if(_heroCreated != null)
                {
                    // apenas durante o tutorial - anda para o tutorial de confirmação
                    if(Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.SecondCreationConfirm)){
                        // go to menu and open gameplay modal
                        if(Core.Constants.HAS_SECOND_DOWNLOAD){
                            // With a second download pending, the tutorial goes to the download
                            // step; otherwise it goes to the map step.
                            Core.App.getTutorialManager().SetStatus(TutorialManager.MainSteps.MenuDownload);
                        }else{
                            // SecondCreationConfirm stays the current step until its OK and Back are pressed.
                            Core.App.getTutorialManager().SetStatus(TutorialManager.MainSteps.MenuMap, false, false, false);
                        }
                    }
                    // Moves the tutorial from the ad-creation intro to its confirm step.
                    if (Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ThirdCreationIntro)) {
                        // go to ad creation
                        Core.App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ThirdCreationConfirm, true, true, true);
                    }

                    // SyncUI also runs UpdateInfo, which rebuilds the creation buttons with the
                    // new cube counts.
                    SyncUI(sReward);
				    UpdateTokens();

                    //only quests if not tutorial
                    if(!Core.App.getTutorialManager().isActive())
                    {
                        Core.App.getQuests().OnEvent("create", _heroCreated.key, 1, null, true);
                        Core.App.getQuests().SaveProgress(false);
                    }

                    // Alimenta com dados do novo heroi
                    StartCoroutine(iLoadAsyncDummy(_heroCreated.key));
                }
                else if(sReward.gotNewHeroInbox())
                {
                    // hero was sent to the inbox
                    SyncUI(sReward);
                    // No hero came back but one went to the inbox; after OK, ResetScene(false)
                    // finds the queue empty and returns to the creation menu.
                    Core.App.ShowModalPanel(Core.App.T("createHero"), Core.App.T("heroSendInbox"), Core.App.T("ok"), () => {
                        ResetScene(false);
                    }, Core.ModalPanelManager.Avatar.COLONEL);
                }
                else
                {
                    // The response had no hero and nothing went to the inbox; after OK the scene
                    // goes back to the menu the same way.
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("createHeroError"), Core.App.T("ok"), () => {
                        ResetScene(false);
                    }, Core.ModalPanelManager.Avatar.COLONEL);
                }
            }
        }
        else if(query == "expandHeroSlots")
        {
            // Error ?
            string error = response.Error;
            // Gold and gem shortages each open their own shop prompt; any other error shows its
            // translated text.
            if (!string.IsNullOrEmpty(error))
            {
                if (error == "noEnoughGold")
                {
                   Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGold"), Core.App.T("ok"), () => {
                        ShopManager.Open("gold_recharge");
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gold");
                }
                else if (error == "noEnoughGems")
                {
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGems"), Core.App.T("ok"), () => {
                        ShopManager.Open("gems_recharge");
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gems");
                }
                else
                {
					Core.App.ShowModalPanel(Core.App.T("expandSlots"), string.Format(Core.App.T(error)), Core.ModalPanelManager.Avatar.COLONELERROR);
				}
            }
            else
            {
                // When the shop is open, the HUD updates without effects and the shop also syncs
                // itself with the same rewards.
                bool wasShopActive = Core.App.getNetworkManager().isShopActive();

                // update ui - hud only if shop is not active
                SyncUI(sReward, !wasShopActive);

                if(wasShopActive)
                    Core.App.getNetworkManager().GetShop().SyncUI(sReward);

                Core.App.ShowModalPanel(Core.App.T("expandSlots"), Core.App.T("expandSlotsConfirm"), Core.ModalPanelManager.Avatar.COLONEL);
            }
        }
		else if (query == "marketManager")
		{
			// Error ?
			string error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				Core.App.ShowModalPanel(Core.App.T("market"), string.Format(Core.App.T(error)), Core.ModalPanelManager.Avatar.COLONELERROR);
			}
			else
			{
                // Token rewards are only applied once the token UI has been built. Each token
                // reward updates its existing item or adds a new one, and SyncSubstanceToken then
                // updates the per-substance list.
                if (tokenDialogInitialized)
                {
    				ServerRewards s = Core.Util.JSON_Deserialize<ServerRewards>(response.Data);

                    if(s != null && s.rewards != null)
                    {
                        foreach(RewardItem reward in s.rewards)
                        {
                            if(reward.key.CompareTo("token") == 0) {
                                TokenItemCreation item;
                                if(mCreationTokenDictionary.TryGetValue(reward.sub, out item))
                                {
                                    // Update Token Amount
                                    UpdateToken(item);
                                }
                                else
                                {
                                    // Add new Token
                                    AddToken(reward.sub);
                                }
                                SyncSubstanceToken(reward.sub);
                            }
                        }
                    }
                }
            }
		}
        else if(query == "getSpecialCreations")
        {
            string error = response.Error;
            // On success the special-token data is saved and the dialog refreshes from the save
            // game; on error the dialog gets null.
            if (string.IsNullOrEmpty(error))
            {
                ServerRewards s = Core.Util.JSON_Deserialize<ServerRewards>(response.Data);
                if(s != null && s.specialTokens != null)
                {
                    Core.App.getSaveGame().setSpecialTokens(s.specialTokens);
                    specialTokensDialog.UpdateInfo (Core.App.getSaveGame().getCurrentSpecialTokens());
                }
            } else {
                specialTokensDialog.UpdateInfo (null);
            }
        }

        return base.OnNetworkResponse(query, response, uid, sReward);
    }

	/// <summary>
	/// Reacts only to the "Finished" ad event: it hides the loading indicator, then creates the
	/// free cube hero named by param, and returns true only when CreateHero runs without throwing.
	/// </summary>
	public override bool OnEventAD(string key, string status, string param) 
    {
        Debug.Log("OnEventAD (Creation) = " + key + ", status= " + status + ",param = " + param);
        base.OnEventAD(key, status, param);
        
        if (!string.IsNullOrEmpty(key) && key.CompareTo("Finished") == 0)
        {
            Core.App.getNetworkManager().ShowLoading(false);

            // Goes ahead for any status that is rewarded, skipped or not aborted, so the else
            // branch only runs for an aborted status that is reported as neither rewarded nor
            // skipped.
            if (Core.App.getAnalytics().isVideoRewarded(status) || Core.App.getAnalytics().isVideoSkipped(status) || !Core.App.getAnalytics().isVideoAborted(status))
            {
                if (string.IsNullOrEmpty(param))
                {
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("unknown"), Core.ModalPanelManager.Avatar.COLONELERROR);
                    return false;
                }

                // Force apply
                CreationInfo c = null;

                // The param names match the ones PlayFyberAd sends; any other param leaves c null
                // and the method returns false.
                switch(param){
                    case "freeCube":
                        c = new CreationInfo("XBasic", false, true);
                    break;
                    case "freeSuperCube":
                        c = new CreationInfo("XPremium", false, true);
                    break;
                }

                if(c != null){
                    // Exceptions from CreateHero are logged and shown as an unknown error instead
                    // of escaping the ad callback.
                    try {
                        CreateHero(c);
                        return true;
                    }
                    catch(Exception ex)
                    {
                        Debug.LogWarning("Exception Creating Ad Hero:" + ex.ToString());
                        Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("unknown"), Core.ModalPanelManager.Avatar.COLONELERROR);
                        return false;
                    }
                }
            }
            else
            {
                // Pulado ou Aborted(Erro encontrado)
                if(Core.App.getAnalytics().isVideoAborted(status))
                {
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("videoNotAvailable"), Core.ModalPanelManager.Avatar.COLONELERROR);
                    return false;
                }
                else
                    return false;
            }
        }

		return false;
	}

	/// <summary>
	/// The event name's first underscore-separated part is its key. A "close" event refreshes the
	/// UI without effects and, for the shop overlay, logs navigation for the screen still showing.
	/// Only that key, not the full name, is passed on to the base handler.
	/// </summary>
	public override void OnOverlayEvent(string eventName, string overlayType = "")
	{
		if (string.IsNullOrEmpty(eventName))
		{
			return;
		}

		string[] data = eventName.Split('_');
		string key = Util.TryGetValue <string>(data, 0);

		if (key.CompareTo("close") == 0)
        {
			SyncUI(null, false);

			if (!string.IsNullOrEmpty(overlayType))
			{
				switch (overlayType)
				{
					case "shop":
						{
							if (tokensDialog.activeInHierarchy)
							{
								Analytics.Send_Navigation(Analytics.paramScreen.token);
							}
							else
							{
								Analytics.Send_Navigation(Analytics.paramScreen.creation);
							}
						}
						break;
				}
			}
		}

        base.OnOverlayEvent(key);
	}
    #endregion

    /// <summary>
    /// Prepares the reveal over several frames. It loads and instantiates the hero (kept inactive),
    /// applies its substance graphics, then loads the showcase dummy and starts the dummy and scene
    /// animations. One second later it fills the hero info panel. The hero asset comes from
    /// _heroCreated.key, while heroKey only chooses the dummy; callers pass the same key.
    /// </summary>
    public IEnumerator iLoadAsyncDummy(string heroKey)
	{
		// Must run before the cutscene starts, because ShowParticle reads greatCreation during it.
		CheckGreatCreation();

		// load hero
		GameObject loadedAsset = VResources.Load<GameObject>(Core.Util.getHeroFullPath(_heroCreated.key));
		yield return null;

		// A garbage collection between loading and instantiating, with a frame yielded on each
		// side.
		GC.Collect();
		yield return null;

		// instantiate hero
		heroInstance = (GameObject)Instantiate(loadedAsset);

		// apply substance in form
		ActorScript actor = heroInstance.GetComponentInChildren<ActorScript>();
		if (actor != null)
		{
			actor.ApplySustanceGFX(_heroCreated.key, _heroCreated.evolve);
		}

		// make it invisible
		heroInstance.SetActive(false);
        // The hero stays inactive until iChangeHero turns it on and moves it into the showcase.
        yield return null;

		// load showcase cube
        string dummyPath;
        // The debug override is used only when a dummy name is given; otherwise the dummy path
        // comes from the hero key.
        if (overrideDummy && !string.IsNullOrEmpty(dummy)) {
            dummyPath = "Objects/" + dummy + "/" + dummy;
        } else {
            dummyPath = Core.Util.getDummyByHero(heroKey);
        }
		GameObject template = VResources.Load<GameObject>(dummyPath);
        // If the dummy cannot be loaded or instantiated, the coroutine stops: the hidden hero
        // stays inactive and the scene animation never starts.
        if(template == null) {
            Debug.LogWarning("Unable to load Dummy:" + dummyPath);
            yield break;
        }

		dummyCharater = (GameObject)Instantiate(template);
        if(dummyCharater == null) {
            Debug.LogWarning("Unable to instance Dummy:" + dummyPath);
            yield break;
        }
		
        dummyAnimator = dummyCharater.GetComponent<Animator>();
		// The dummy is turned -30 degrees around Y and parented without keeping its world
		// position, so it takes the showcase's placement.
		dummyCharater.transform.Rotate(new Vector3(0.0f, -30.0f, 0.0f));
		dummyCharater.transform.SetParent(showcase, false);

        PlaySound dummySound = dummyCharater.GetComponent<PlaySound>();
        if(dummySound){
            dummySound.enabled = true;
        }

        // start creation
        dummyAnimator.SetTrigger("Start");
        // These triggers start the cutscene whose callbacks (consumeLiquid, ShowParticle,
        // changeHero) carry the reveal on.
        sceneAnimator.SetTrigger("Start");
        skipButton.SetActive(true);

		Core.App.PlaySound(creation, 0f, false);

        // The hero info panel is filled one second after the cutscene starts.
        yield return new WaitForSeconds(1f);

        heroInfo.UpdateInfo(_heroCreated);
	}

	/// <summary>
	/// Decides whether the reveal counts as great, based on the source's tier threshold. For
	/// example, a tier-3 hero from XBasic is great, while the same tier from XPremium is not.
	/// </summary>
	void CheckGreatCreation()
	{
		greatCreation = false;

		// if came from server create, verify tier
		if(creationInfo == null)
		{
			// No CreationInfo has reached CreateHero's main branch, so the premium-level threshold
			// of tier 4 is used.
			greatCreation = (_heroCreated.tier >= 4);
			return;
		}
		
		// if was using a cube, uses different tier base
		switch (creationInfo.key)
		{
			// Gem and premium sources need tier 4 or higher.
			case "XGems":
			case "XPremium":
				if (_heroCreated.tier >= 4)
				{
					greatCreation = true;
				}
				break;

			// Basic cubes, and any other key such as a token or "special", need tier 3 or higher.
			case "XBasic":
				if (_heroCreated.tier >= 3)
				{
					greatCreation = true;
				}
				break;

			default:
				if (_heroCreated.tier >= 3)
				{
					greatCreation = true;
				}
				break;
		}
	}

    /// <summary>
    /// Brings the HUD and creation buttons in line with the saved state.
    /// </summary>
    public override void SyncUI(ServerRewards serverRewards, bool showFX = true)
	{
		// Each counter gets the difference between the saved value and the value it shows; for
		// example 1,500 saved gold with 1,200 shown passes +300.
		SaveGame s = Core.App.getSaveGame();
		
		//CORES
		goldCounter.onCoinReceived(Core.App.getNID(), s.getGold() - goldCounter.value, showFX);
		gemCounter.onCoinReceived(Core.App.getNID(), s.getGems() - gemCounter.value, showFX);
		energyPanel.SyncData();

        UpdateInfo();
        
		PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_CREATION, Core.App.getSaveGame().CountCreationSubstances());
        PlayerPrefs.Save();
	}

    /// <summary>
    /// Tells the tutorial whether a step can run here. Each creation step needs a free hero slot,
    /// plus a free XBasic cube (first), an XBasic cube and enough gold for its cost (second), or a
    /// free XPremium cube (third). Confirm steps are always valid, and any other step is not.
    /// </summary>
    public override bool isValid(TutorialManager.MainSteps step){

        int heroes, slots;

        switch(step){
            // primeira criação gratuita
            case TutorialManager.MainSteps.FirstCreation:
                heroes = Core.App.getSaveGame().getHeroesCount();
                slots = Core.App.getSaveGame().getHeroSlots();
                if(heroes >= slots)
                    return false;

                // In the first and third creation steps, a full roster returns false before the
                // free-cube check.
                return Core.App.getSaveGame().freeCube("XBasic");

            // primeira criação gratuita - vitória
            case TutorialManager.MainSteps.FirstCreationConfirm:
                return true;

            // segunda criação paga
            case TutorialManager.MainSteps.SecondCreation:
                heroes = Core.App.getSaveGame().getHeroesCount();
                slots = Core.App.getSaveGame().getHeroSlots();
                
                if(heroes >= slots)
                    return false;

                // The second creation needs at least one basic cube and enough gold for the
                // configured XBasic cube cost.
                return Core.App.getSaveGame().getCubes("XBasic") > 0 && 
                    Core.App.getSaveGame().getGold() >= Core.App.getGameConfigData().getCubeCost("XBasic");

            // segunda criação paga - vitória
            case TutorialManager.MainSteps.SecondCreationConfirm:
            return true;

            // terceira criação gratuita
            case TutorialManager.MainSteps.ThirdCreationIntro:
                heroes = Core.App.getSaveGame().getHeroesCount();
                slots = Core.App.getSaveGame().getHeroSlots();
                if(heroes >= slots)
                    return false;

                return Core.App.getSaveGame().freeCube("XPremium");

            // terceira criação gratuita - vitória
            case TutorialManager.MainSteps.ThirdCreationConfirm:
                return true;
        }

        // assume nao valido se chegar aqui
        return false;
    }

    /// <summary>
    /// Runs after a token creation or sale. If a token is picked, its item is reloaded from the
    /// save game: at zero the item is destroyed and the empty state recomputed, otherwise it is
    /// unhighlighted and its count updated. The selection then goes back to "none" and both buttons
    /// are disabled. With "none" selected the lookup finds nothing, and only the reset at the end
    /// happens.
    /// </summary>
    void UpdateTokens()
    {
		if (!string.IsNullOrEmpty(tokenKeySelected))
        {
            TokenItemCreation item;
            mCreationTokenDictionary.TryGetValue(tokenKeySelected, out item);

			// Atualiza quantidade de token ou remove o mesmo
			int tokenAmount = Core.App.getSaveGame().getTokens(tokenKeySelected);
			// The empty-state panel shows only when no token left in the current substance's list
			// has a positive saved amount.
			if(item != null){
				if(tokenAmount == 0)
				{
					// Remove da lista
					mCreationTokenDictionary.Remove(tokenKeySelected);
					Destroy(item.gameObject);

					// Pega a quantidade de tokens na sustancia
					List<KeyValuePair<string, int> > tempTokenList;
					if(mSustanceTokenDictionary.TryGetValue(lastColorSelected, out tempTokenList))			{
						bool temTokens = true;
						foreach(KeyValuePair<string, int> item2 in tempTokenList)
						{
							if(Core.App.getSaveGame().getTokens(item2.Key) > 0)
							{
								temTokens = false;
								break;
							}
						}
						noTokens.SetActive(temTokens);
					}
					else
					{
						noTokens.SetActive(true);		
					}
				}
				else
				{
					item.highlighted.SetActive(false);
					item.Amount = tokenAmount;
				}

				SyncSubstanceToken(tokenKeySelected);
			}

            // Done even when no item was found, so the selection always ends up cleared after a
            // response.
            tokenKeySelected = "none";
            tokenButtonDisabled.SetActive(true);
            tokenButtonSellDisabled.SetActive(true);
            tokenReflex.SetActive(false);
		}
    }

	/// <summary>
	/// Brings one token's entry in its substance list up to date. The substance is the second
	/// underscore-separated part of the key. An existing entry gets the current saved amount, or is
	/// removed when that amount is 0; a missing entry is appended. Keys with fewer than two parts,
	/// or whose substance has no list yet, are ignored.
	/// </summary>
	void SyncSubstanceToken(string token)
	{
		// Divide o Token / Pega o nome da substancia
		string[] keySplit = token.Split ('_');

		// For example a key whose second part is "green" updates the green list.
		if(keySplit.Length < 2)
			return;

		string substance = keySplit[1];
		List<KeyValuePair<string, int> > sustanceList = null;
		switch(substance)
		{
			case "red":
				if(!mSustanceTokenDictionary.TryGetValue(HeroSustance.red, out sustanceList))
					return;
				break;
			case "green":
				if(!mSustanceTokenDictionary.TryGetValue(HeroSustance.green, out sustanceList))
					return;
				break;
			case "blue":
				if(!mSustanceTokenDictionary.TryGetValue(HeroSustance.blue, out sustanceList))
					return;
				break;
			case "light":
				if(!mSustanceTokenDictionary.TryGetValue(HeroSustance.light, out sustanceList))
					return;
				break;
			case "dark":
				if(!mSustanceTokenDictionary.TryGetValue(HeroSustance.dark, out sustanceList))
					return;
				break;
		}

		// Procura pelo token na lista
		bool found = false;
		int tokens = Core.App.getSaveGame().getTokens(token);
		// The loop stops at the first match, so removing inside it is safe.
		for (int i = sustanceList.Count - 1; i >= 0; i--)
		{
			KeyValuePair<string, int> pair = sustanceList[i];
			if(pair.Key.CompareTo(token) == 0)
			{
				found = true;
				sustanceList[i] = new KeyValuePair<string, int>(sustanceList[i].Key, tokens); 
				if(tokens == 0)
					sustanceList.RemoveAt(i);
				break;
			}
		}

		// A token not in the list yet, for example one just gained through the market, is appended
		// with its saved amount.
		if(!found)
		{
			tokens = Core.App.getSaveGame().getTokens(token);
			sustanceList.Add(new KeyValuePair<string, int>(token, tokens));
		}
	}

    /// <summary>
    /// Item-level version of SyncSubstanceToken: the item is destroyed and unregistered when the
    /// saved amount drops to zero, otherwise its displayed count is updated.
    /// </summary>
    void UpdateToken(TokenItemCreation item)
    {
		int tokenAmount = Core.App.getSaveGame().getTokens(item.key);
		if(tokenAmount == 0)
		{
			// Remove da lista
			mCreationTokenDictionary.Remove(item.key);
			Destroy(item.gameObject);
		}
		else
		{
			item.Amount = tokenAmount;
		}
    }

    /// <summary>
    /// Creates an item for a token that has no item yet, using the saved amount. It is registered
    /// in the item dictionary but only shown if its substance is the one on screen. Keys with fewer
    /// than two parts, or with no saved amount, are skipped.
    /// </summary>
    void AddToken(string key)
    {
		// Divide o Token / Pega o nome da substancia
		string[] keySplit = key.Split ('_');
		
		if(keySplit.Length < 2)
			return;
		
		string substance = keySplit[1];
        Dictionary <string, int> tokenList = Core.App.getSaveGame().getTokenList();
        int tokenAmount;
        // A token missing from the save game is skipped, so the item is never created.
        if (tokenList.TryGetValue(key, out tokenAmount))
        {
            KeyValuePair<string, int> pair = new KeyValuePair<string, int>(key, tokenAmount);
            GameObject g = Instantiate(_tokenPrefab);
            TokenItemCreation token = g.GetComponent<TokenItemCreation>();
            token.transform.SetParent(tokenInstances, false);
            
            token.button.onClick.AddListener(() => {
                OnClickCreationToken(pair.Key);
            });
            
            // When Init fails, the object is destroyed before it is registered, so the dictionary
            // never refers to it.
            if (!token.Init(pair)) {
                Destroy(g);
                return;
            }

            mCreationTokenDictionary.Add(pair.Key, token);

            // Compares the enum name with the key's substance part, for example HeroSustance.red
            // with "red"; a match also hides the empty-state panel.
            if(lastColorSelected.ToString().CompareTo(substance) == 0)
            {
                g.SetActive(true);
                noTokens.SetActive(false);
            }
            else
            {
                g.SetActive(false);	
            }
        }
    }
    
    /// <summary>
    /// Returns null when the reward has no heroes. Otherwise every returned hero is queued and the
    /// first one is removed and returned, so a ten-hero reward leaves nine for ResetScene.
    /// </summary>
    SavedHeroInfo getHero(ServerRewards serverRewards)
    {
        if(serverRewards.heroes == null)
            return null;

     	_heroesToCreate = new List<SavedHeroInfo>(serverRewards.heroes.Values);
		return consumeHero();
    }

	/// <summary>
	/// Removes and returns the first queued hero, or returns null when the queue is empty.
	/// </summary>
	SavedHeroInfo consumeHero()
	{
		SavedHeroInfo h = null;
		// TryGetValue with index 0 gives null instead of throwing on an empty list, so the
		// RemoveAt below only runs when an element exists.
		h = Util.TryGetValue <SavedHeroInfo>(_heroesToCreate, 0);
		if(h != null)
			_heroesToCreate.RemoveAt(0);

		return h;
	}

	#region Anim Event
	/// <summary>
	/// Skip button handler: fades the screen and jumps the cutscene ahead to the reveal.
	/// </summary>
	public void skipAnim()
	{
		Core.App.PlayUI(AudioCommon.ui_generic_click);
		// FTUE ANALYTICS
		Analytics.ftueVariant = 1;

        FadeInOut();
		StartCoroutine(iSkipAnim());
	}

	/// <summary>
	/// After 0.2 s it moves the animators to late points (the injection at 70%, liquid, bar and
	/// light at their ends), fades the running sounds and starts the final particles. Then it
	/// removes the dummy and hides the skip button. Time runs at 5x until showOk or ResetScene sets
	/// it back to 1.
	/// </summary>
	public IEnumerator iSkipAnim()
	{
        yield return new WaitForSeconds(0.2f);
		sceneAnimator.Play("Inyecta", -1, 0.7f);
		liquidAnimator.Play("X-Substance", -1, 1f);
		liquid2Animator.Play("X-Substance", -1, 1f);
		barAnimator.Play("X_Substance_UP", -1, 1f);
		lightAnimator.Play("Luz_OK", -1, 1f);

		Core.App.FadeOutSound(creation, 0.2f);

		// This 5x speed-up stays in effect through the rest of the reveal, including the
		// one-second waits in iChangeHero.
		Time.timeScale = 5f;

		if (dummyCharater)
		{
			PlaySound ps = dummyCharater.GetComponent<PlaySound>();
			if(ps){
				Core.App.FadeOutSound(ps.sound, 0.2f);
			}
		}

		//Att particulas
		foreach(ParticleSystem p in dustParticle3.GetComponentsInChildren<ParticleSystem>())
		{
			// Clearing each start delay makes the particle burst appear at once instead of after
			// its designed delay.
			p.startDelay = 0f;
		}

		dustParticle3.SetActive(true);
		lightParticleAnimator.Play("Luz_Particles", -1, 0.4f);

		Destroy(dummyCharater);
		skipButton.SetActive(false);
	}
	#endregion

	#region Open Dialogs
	/// <summary>
	/// Swaps the substances dialog for the token dialog; InitTokenDialog then builds the data if
	/// needed and picks which substance to show.
	/// </summary>
	public void OpenTokens()
    {
        // Nao libera a abertura de tokens enquanto movimenta
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Token))
            return;

        Core.App.PlayUI(AudioCommon.ui_appear_panel);
		tokensDialog.SetActive(true);
        substancesDialog.SetActive(false);
        // This also resets the selection to "none" before the first substance is shown.
        InitTokenDialog();

		Analytics.Send_Navigation(Analytics.paramScreen.token);
    }

	/// <summary>
	/// Shows the special-token dialog instead of the substances dialog, if the tutorial allows.
	/// </summary>
	public void OpenSpecialTokens()
	{
        // Nao libera a abertura de tokens enquanto movimenta
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.SpecialTokens))
            return;
        
        Core.App.PlayUI(AudioCommon.ui_appear_panel);
		specialTokensDialog.gameObject.SetActive(true);
        substancesDialog.SetActive(false);
		
		Analytics.Send_Navigation(Analytics.paramScreen.specialTokens);
    }

	/// <summary>
	/// Carrega o hero de Token Especial
	/// </summary>
	public CreationInfo GetSpecialCreationInfo()
	{
		// The key is "special", the amount is the owned special tokens, and the required count
		// comes from the creation-token config.
		CreationInfo c = new CreationInfo();
        c.CreateSpecial();
        return c;
	}
    #endregion

	/// <summary>
	/// The reflex shows when the item can be used: an X item with any amount, or a gem item whose
	/// amount covers its cost.
	/// </summary>
	void UpdateCreationButton(SustanceItemCreation item)
	{
        switch(item.type)
        {
            // single
            case SustanceItemCreation.CreationType.X:
            reflex.SetActive(item.Amount != 0);
            break;

            case SustanceItemCreation.CreationType.Gems:
            reflex.SetActive(item.Amount >= item.cost);
            break;
        }
	}

    #region Tokens

	/// <summary>
	/// Builds the per-substance lists once, then picks the substance to show. During the
	/// SecondCreationToken tutorial step it is dark. Otherwise it is the first substance, in the
	/// order red, blue, green, light, dark, that has a token the player can already create. Failing
	/// that, the first in the same order that has any tokens, and finally red.
	/// </summary>
	void InitTokenDialog()
	{
        Dictionary <string, int> savedTokenDictionary = Core.App.getSaveGame().getTokenList();
		// "none" marks the dialog as open with nothing picked.
		tokenKeySelected = "none";

		// Popula com os dados de tokens
		if (!tokenDialogInitialized)
		{
			// Runs only before the first build finishes; FillTokens uses Dictionary.Add, which
			// throws if a substance key is added twice.
			FillTokens(savedTokenDictionary);
		}

        // Exibe na tela
		if(Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.SecondCreationToken))
		{
			// try to find dark on tutorial mode
			SwitchColors(HeroSustance.dark, true);
		}
		else if(HasTokensAvailable(HeroSustance.red))
		{
			SwitchColors(HeroSustance.red, true);
		}
        else if(HasTokensAvailable(HeroSustance.blue))
        {
            SwitchColors(HeroSustance.blue, true);
        }
        else if(HasTokensAvailable(HeroSustance.green))
        {
            SwitchColors(HeroSustance.green, true);
        }
        else if(HasTokensAvailable(HeroSustance.light))
        {
            SwitchColors(HeroSustance.light, true);
        }
        else if(HasTokensAvailable(HeroSustance.dark))
        {
            SwitchColors(HeroSustance.dark, true);
        }
		else if(mSustanceTokenDictionary[HeroSustance.red].Count > 0)
        {
            // The Count checks index the dictionary directly, relying on FillTokens having added
            // all five substances, empty or not.
            SwitchColors(HeroSustance.red, true);
        }
        else if(mSustanceTokenDictionary[HeroSustance.blue].Count > 0)
        {
            SwitchColors(HeroSustance.blue, true);
        }
        else if(mSustanceTokenDictionary[HeroSustance.green].Count > 0)
        {
            SwitchColors(HeroSustance.green, true);
        }
		else if(mSustanceTokenDictionary[HeroSustance.light].Count > 0)
		{
			SwitchColors(HeroSustance.light, true);
		}
        else if(mSustanceTokenDictionary[HeroSustance.dark].Count > 0)
        {
            SwitchColors(HeroSustance.dark, true);
        }
        else
        {
            SwitchColors(HeroSustance.red, true);
        }
	}

    /// <summary>
    /// True when some token of the substance is owned in at least the amount its hero tier
    /// requires; for example, if getCost gives 30 for that tier, 30 owned counts and 29 does not.
    /// </summary>
    bool HasTokensAvailable(HeroSustance substance)
    {
        // Each token key becomes a hero key by turning underscores into dots, and the hero's tier
        // gives the token cost.
        if(mSustanceTokenDictionary[substance].Count > 0)
        {
            string heroKey;
            HeroDefinition heroData;
            foreach(KeyValuePair<string, int> item in mSustanceTokenDictionary[substance]) {
                heroKey = item.Key.Replace('_', '.');
                heroData = Core.App.getHeroList()[heroKey];
                if(heroData == null){
                    Debug.LogWarningFormat("<color=purple><b>HasTokensAvailable - Error</b></color>\nNot found HeroKey:{0}", heroKey);
                    // A token whose hero is missing makes the whole substance count as
                    // unavailable, even if a later token would qualify.
                    return false;
                }
                int coins = 0, amount = 0;
                Core.App.getGameConfigData().creationTokens.getCost(heroData.tier, out amount, out coins);
                if(item.Value >= amount){
                    return true;
                }
            }
        }
        return false;
    }

	/// <summary>
	/// Creates one token item under tokenInstances, routes its click to OnClickCreationToken and
	/// registers it by token key.
	/// </summary>
	void InitTokenItemCreation(KeyValuePair<string, int> pair)
	{
        GameObject g = Instantiate(_tokenPrefab);
        TokenItemCreation token = g.GetComponent<TokenItemCreation>();
        token.transform.SetParent(tokenInstances, false);
        // A failed Init schedules the object for destruction half a second later.
        if(!token.Init(pair))
            Destroy(g, 0.5f);

        token.GetComponent<ButtonEx>().onClick.AddListener (() => {
            OnClickCreationToken (pair.Key);
        });

        mCreationTokenDictionary.Add(pair.Key, token);
	}

	/// <summary>
	/// Sorts the saved tokens into one list per substance, using the second underscore-separated
	/// part of each key. Empty keys, keys with fewer than two parts, unknown substances and zero
	/// amounts are all skipped. Every substance still gets a list, even an empty one.
	/// </summary>
	void FillTokens(Dictionary<string, int> savedTokenDictionary)
	{
		// Popula lista com os tokens salvos - Cria listas de tokens separadas por substancias
		List<KeyValuePair<string, int>> listRed = new List<KeyValuePair<string, int>>();
		List<KeyValuePair<string, int>> listGreen = new List<KeyValuePair<string, int>>();
		List<KeyValuePair<string, int>> listBlue = new List<KeyValuePair<string, int>>();
		List<KeyValuePair<string, int>> listDark = new List<KeyValuePair<string, int>>();
		List<KeyValuePair<string, int>> listLight = new List<KeyValuePair<string, int>>();

		// For example a key whose second part is "dark" with amount 4 goes into listDark, and the
		// same key with amount 0 is dropped.
		foreach(KeyValuePair<string, int> pair in savedTokenDictionary)
		{
            if(string.IsNullOrEmpty(pair.Key))
                continue;
            
			string[] keySplit = pair.Key.Split ('_');
            
            if(keySplit.Length < 2)
                continue;
            
            string substance = keySplit[1];
			switch(substance)
			{
				case "red":
                    if(pair.Value > 0)
					    listRed.Add(pair);
					break;
				case "green":
                    if(pair.Value > 0)
					    listGreen.Add(pair);
					break;
				case "blue":
                    if(pair.Value > 0)
					    listBlue.Add(pair);
					break;
				case "dark":
                    if(pair.Value > 0)
					    listDark.Add(pair);
					break;
				case "light":
                    if(pair.Value > 0)
					    listLight.Add(pair);
					break;
			}
		}

		// Adiciona as listas no dicionario
		mSustanceTokenDictionary.Add(HeroSustance.red, listRed);
		// All five substances are added every time, which InitTokenDialog's direct indexing relies
		// on.
		mSustanceTokenDictionary.Add(HeroSustance.green, listGreen);
		mSustanceTokenDictionary.Add(HeroSustance.blue, listBlue);
		mSustanceTokenDictionary.Add(HeroSustance.dark, listDark);
		mSustanceTokenDictionary.Add(HeroSustance.light, listLight);
	}

    // tab interface signal
    public void OnClickCreationToken(string tokenKey)
    {
        // Click handler for a token item: checks the tutorial against the clicked object, moves
        // the highlight from the old item to the new one, and updates the create and sell buttons.
        Core.App.PlayUI(AudioCommon.ui_select_card);

        TokenItemCreation newSelected;
		mCreationTokenDictionary.TryGetValue(tokenKey, out newSelected);

        // TUTORIAL EVENT - select token
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationToken, newSelected.gameObject))
            return;

        // clean old selected if has
        TokenItemCreation oldSelected;
		// Looking up "none" or an unknown key finds nothing, so there is then no old highlight to
		// clear.
		mCreationTokenDictionary.TryGetValue(tokenKeySelected, out oldSelected);
		if(oldSelected != null)
			oldSelected.highlighted.SetActive(false);

        // set new selected
		newSelected.highlighted.SetActive(true);

        // update buttons state
		tokenButtonDisabled.SetActive(newSelected.Amount < newSelected.tokensNeeded);
        // Selling is allowed for any picked token, but creating needs enough of it; for example 8
        // owned against 10 needed leaves create disabled and sell enabled.
        tokenButtonSellDisabled.SetActive(false);
        tokenReflex.SetActive(newSelected.Amount >= newSelected.tokensNeeded);

        // The item's own key is stored, which CreateHero, SellToken and UpdateTokens read.
        tokenKeySelected = newSelected.key;
    }
    #endregion

    #region Cutscene Anim Event
    
    // Entrada do novo personagem na cena
    public void changeHero()
	{
		// Cutscene callback that starts the hero's entrance.
		StartCoroutine(iChangeHero());
	}

	/// <summary>
	/// Swaps the early particles for the final burst and turns on the hero prepared by
	/// iLoadAsyncDummy. The hero is turned -60 degrees, placed in the showcase and given its
	/// "creation" trigger. After one second the effects canvas closes, the info panel enters and
	/// showOk runs.
	/// </summary>
	IEnumerator iChangeHero()
	{
        Core.App.PlaySound(creationHalo, 0.2f, false);

        dustParticle.SetActive(false);
		dustParticle2.SetActive(false);
        greatParticle.SetActive(false);
		//att particulas
		foreach(ParticleSystem p in dustParticle3.GetComponentsInChildren<ParticleSystem>())
		{
			p.startDelay = 0f;
		}

		dustParticle3.SetActive(true);
		lightParticleAnimator.Play("Luz_Particles", -1, 0.4f);

		// heroInstance must already exist here; iLoadAsyncDummy creates it before starting the
		// scene animation that leads to this callback.
		heroInstance.SetActive(true);
		Animator heroAnimator = heroInstance.GetComponent<Animator>();
		heroInstance.transform.Rotate(new Vector3(0.0f, -60.0f, 0.0f));
		heroInstance.transform.SetParent(showcase, false);
		heroAnimator.SetTrigger("creation");

        yield return new WaitForSeconds(1f);

        fxCanvas.SetActive(false);
        heroInfoAnimator.SetTrigger("Entry");

        showOk();
    }

    public void greeting()
    {
    }

    /// <summary>
    /// Touch rotation of the new hero is turned on before the tutorial check, so the model can be
    /// rotated even when the OK button is held back.
    /// </summary>
    public void showOk()
    {
        // activate clicky for the new hero
        touchFeature.model = heroInstance;
        touchFeature.disabled = false;

        // TUTORIAL EVENT - show ok
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CreationShowOk))
            return;

        // Ends any 5x skip speed-up, then shows OK, whose ResetScene call moves on to the next
        // hero.
        Time.timeScale = 1f;
        okButton.SetActive(true);
    }

    /// <summary>
    /// Cutscene callback: hides skip, starts the liquid, bar, light and scenario animations, and
    /// removes the dummy now that the hero reveal takes over.
    /// </summary>
    public void consumeLiquid()
    {
        skipButton.SetActive(false);
        liquidAnimator.SetTrigger("Start");
        liquid2Animator.SetTrigger("Start");
        barAnimator.SetTrigger("Start");
        lightAnimator.SetTrigger("Start");

        foreach (Animator scenario in scenarioAnimator)
        {
            scenario.SetTrigger("Start");
        }

		Destroy(dummyCharater);
    }

    public void playBulb()
    {
        Core.App.PlaySound(bulb, 0f, false);
    }

	/// <summary>
	/// Great creations get the extra particle and a 1.5 s shake of magnitude 1.5; others get a 0.3
	/// s shake of magnitude 3.
	/// </summary>
	public void ShowParticle()
	{
		dustParticle.SetActive(true);
		dustParticle2.SetActive(true);
        greatParticle.SetActive(greatCreation);

        if(greatCreation) {
            Shake(1.5f, 1.5f);
        } else {
            Shake(0.3f, 3);
        }
	}
    #endregion

    #region Shake
    public void Shake(float duration, float magnitude) {
		StartCoroutine(iShake(duration, magnitude));
	}

	/// <summary>
	/// Shakes this manager's own transform vertically and puts it back at its starting position
	/// when done.
	/// </summary>
	IEnumerator iShake(float duration, float magnitude) {
        Transform tc = transform;
		float elapsed = 0f;
		Vector3 posZero = tc.position;
		
		while (elapsed < duration) {
			elapsed += Time.deltaTime;
			float percentComplete = elapsed / duration;
			// Full strength until 75% of the duration, then fading linearly to zero; for example
			// at 87.5%, 4*0.875-3 = 0.5, so the damper is 0.5.
			float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
			float x = 0.0f;
			// A random value in [-1, 1], scaled by magnitude and damper, gives the vertical offset
			// for this frame.
			float y = UnityEngine.Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper;
            tc.position = new Vector3(posZero.x + x, posZero.y + y, posZero.z);

			yield return null;
		}
		tc.position = posZero;
	}
    #endregion

    #region BackButton
    /// <summary>
    /// Handles back for whichever view is on top: the token dialog, then the special-token dialog,
    /// then the creation screen itself, which loads the Menu scene. Nothing happens while the shop
    /// is active.
    /// </summary>
    public void Back()
    {
        if(!Core.App.getNetworkManager().isShopActive())
        {
            // tokens
            if(tokensDialog.activeInHierarchy)
            {
                // The sound plays and the list rebuild stops before the tutorial check, so both
                // happen even when the tutorial blocks leaving.
                Core.App.PlayUI(AudioCommon.ui_back_click);
                StopCoroutine("iSwitchSustance");

                if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
                    return;

				TokenItemCreation item;
				mCreationTokenDictionary.TryGetValue(tokenKeySelected, out item);
				if (item != null)
				{
					item.highlighted.SetActive(false);
				}

                tokensDialog.SetActive(false);
                substancesDialog.SetActive(true);
                tokenButtonDisabled.SetActive(true);
                tokenButtonSellDisabled.SetActive(true);
                // Empty marks the token dialog as closed, unlike the "none" used while it is open.
                tokenKeySelected = string.Empty;

				Analytics.Send_Navigation(Analytics.paramScreen.creation);
            }

            // especiais
            else if(specialTokensDialog.gameObject.activeInHierarchy)
            {
                Core.App.PlayUI(AudioCommon.ui_back_click);

                if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
                    return;

				// The substances dialog returns only if the special-token dialog agrees to close.
				if ( specialTokensDialog.Close())
				{
					substancesDialog.SetActive(true);

					Analytics.Send_Navigation(Analytics.paramScreen.creation);
				}
            }

            // default page, back to menu
            else if(!Core.App.loadingScene)
            {
                // Leaving is skipped while a scene is already loading, so a repeated back press
                // does not start a second load.
                Core.App.getMusicManager().PlayMainAgain(music, false);

                if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
                    return;

                Core.App.PlayBackSoundAfterSceneLoad();
                LoadSceneAsync ("Menu");
            }
        }
    }

    /// <summary>
    /// A tap outside closes an open token or special-token dialog the same way back does, and does
    /// nothing on the main screen.
    /// </summary>
    public void ClickBackground()
    {
        if(tokensDialog.activeInHierarchy || specialTokensDialog.gameObject.activeInHierarchy)
            Back();
    }

	/// <summary>
	/// Shows the back button again before the special-token dialog closes its modal.
	/// </summary>
	public void CloseHeroInfoModal()
	{
		backButton.SetActive(true);
		specialTokensDialog.CloseHeroInfoModal();
	}

	public void CloseInfoModal()
	{
		backButton.SetActive(true);
		specialTokensDialog.CloseInfoModal();
	}
    #endregion

    #region Shop
	/// <summary>
	/// Opens the given shop tab only if the tutorial accepts the shop event.
	/// </summary>
	public override void OpenShop(string tab)
	{
		Core.App.PlayUI(AudioCommon.ui_generic_click);

        // TUTORIAL EVENT - open shop
        if(!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop))
            return;

		ShopManager.Open(tab);
	} 
    #endregion
    
    #region Internal Types
    /// <summary>
    /// Describes one creation request: source key, currency used, translated name, owned amount,
    /// cost, needed tokens, and the free and multiple flags.
    /// </summary>
    public class CreationInfo
    {
        public string key;
        public string currency;
        public string name;
        public int amount;
        public int cost;
        public int tokensNeeded;
        public bool free;
        public bool multiple;

        /// <summary>
        /// A free request counts only for a single creation; a free multiple is priced like a paid
        /// one. A key other than XBasic or XPremium leaves key and currency unset. tokensNeeded -1
        /// marks a request that is not a token creation.
        /// </summary>
        public CreationInfo(string key, bool multiple = false, bool free = false){
            
            switch(key){
                case "XBasic":
                    this.key = key;
                    currency = key;
                    
                    // A free single keeps amount and cost at zero; CreateHero's shop checks skip
                    // free requests.
                    if(free == true && multiple == false)
                        this.free = free;
                    else{
                        amount = Core.App.getSaveGame().getCubes(key);
                        // A multiple costs 10 cubes, or gems when fewer than 10 are owned. For
                        // example 6 basic cubes switches currency to "XGems" with cost
                        // multipleBasicGemsCreation.
                        if(multiple == true){
                            cost = 10;
                            if(amount < 10){
                                currency = "XGems";
                                cost = Core.App.getGameConfigData().gameData.multipleBasicGemsCreation;
                            }
                                
                        }
                    }
                    
                    break;
                case "XPremium":
                    this.key = key;
                    currency = key;

                    if(free == true && multiple == false)
                        this.free = free;
                    else{
                        amount = Core.App.getSaveGame().getCubes(key);
                        if(multiple == true){
                            cost = 10;
                            if(amount < 10){
                                currency = "XGems";
                                cost = Core.App.getGameConfigData().gameData.multipleGemsCreation;
                            }
                        } else {
                            // A single premium with no cubes is paid in gems; a single basic with
                            // no cubes keeps its cube currency, and CreateHero then offers the
                            // cube shop.
                            if(amount == 0){
                                currency = "XGems";
                                cost = Core.App.getGameConfigData().gameData.singleGemsCreation;
                            }
                        }
                    }
                    break;
            }

            name = Core.App.T(key);
            this.multiple = multiple;
            tokensNeeded = -1;
        }

        /// <summary>
        /// Token requests keep free and multiple false, and CreateHero checks the owned amount
        /// against tokensNeeded.
        /// </summary>
        public CreationInfo(TokenItemCreation t){
            // The key uses dots like a hero key, so "claimHero" sends the hero key as the source.
            key = t.key.Replace('_', '.');
            currency = key;
            name = Core.App.T(t.sustanceName);
            amount = t.Amount;
            cost = t.cost;
            tokensNeeded = t.tokensNeeded;
        }

        public CreationInfo(){}

        /// <summary>
        /// Turns an empty instance into a special-token request.
        /// </summary>
        public void CreateSpecial(){
            key = "special";
            currency = key;
            amount = Core.App.getSaveGame().getSpecialTokens();
            tokensNeeded = Core.App.getGameConfigData().creationTokens.getSpecialCost();
        }
    }
    #endregion
}
