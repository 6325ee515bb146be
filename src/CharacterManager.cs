/*
 * Drives the Characters scene. It builds a scrolling list of hero items from the save game, pads
 * it with empty slots up to the save's hero slot count, and keeps the AddSlots item last.
 * Selecting an item highlights it, refreshes the header and the four tab panels, and loads a 3D
 * model into the showcase. A load is dropped if the selection changed while it ran. The static
 * s_openParams carries arguments from Open across the scene load to Start, which chooses a
 * synchronous or a frame-spread fill. Escape, the Close methods, server responses and tutorial
 * hooks then show, hide or resync the UI around that list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

using Core;
using Core.Class;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using Core.Network;

// ----------------------------------------------
// Clase encargada de controlar la UI de los personajes (Escena/Heroes)
// ----------------------------------------------
public class CharacterManager : Runner
{
	/// <summary>
	/// Keyed by the hero key from the save game; only real heroes are added, never empty slots, so
	/// Count equals the number of filled hero items and is used to work out how many empty slots
	/// remain.
	/// </summary>
	public Dictionary<string, CharacterMenuItem> mCharacterDictionary;
	public Dictionary<string, ResourceRequest> mLoadCharacterAsyncDictionary;

	// ----------------------------------------------
	// DECLARACION DE VARIABLES
	// ----------------------------------------------
	// OBJETOS DE ESCENA
	// --------------------
	public Transform showcase;
	/// <summary>
	/// Its disabled flag is driven by disableShowcase while overlays or requests are pending, and
	/// iLoadModel hands it each newly instantiated model.
	/// </summary>
	public CharacterMenuShowcase showcaseScript;

	public CollectionManager collectionManager;
	public RuneManager runeManager;

	/// <summary>
	/// Both are hidden while the collection or rune canvas is open and shown again when those are
	/// closed.
	/// </summary>
	public GameObject CharacterUI;
	public GameObject ScenarioUI;

	// Cabecera
	public Text levelTxt;
	public Text nameTxt;
	/// <summary>
	/// Container that holds one instantiated star per hero tier; FillStars empties and rebuilds it
	/// on every selection.
	/// </summary>
	public GameObject stars;
	public Image sustance;

	// Lista
	public Transform content;

	// PANELES
	// --------------------
	public CharacterManagerInfo InfoPanel;
	/// <summary>
	/// SwitchPanel keeps exactly one of these active once it has run, and SelectCharacter refreshes
	/// all four with the selected hero's uid.
	/// </summary>
	public CharacterManagerSkills SkillsPanel;
	public CharacterManagerEvolve EvolvePanel;
	public CharacterManagerRunes RunePanel;

	// Footer
	public Image infoButton;
	/// <summary>
	/// SwitchPanel shows the Selected object of the chosen tab, paints that tab's icon white and
	/// paints the other icons with COLOR_DISABLE_TAB.
	/// </summary>
	public GameObject infoSelected;

	public Image skillsButton;
	public GameObject skillsSelected;

	public Image evolveButton;
	public GameObject evolveSelected;

	public Image runeButton;
	public GameObject runeSelected;

	public Image infoIcon;
	public Image skillIcon;
	public Image evolveIcon;
	public Image runeIcon;

	// OBJETOS PRIVADOS
	// --------------------
	GameObject _prefab;
	GameObject _starPrefab;
	Sprite _silverStar;
	Sprite _evolvedStar;
	/// <summary>
	/// Item currently selected. SelectCharacter compares against it to ignore repeat clicks, and
	/// iLoadModel compares against it to drop stale loads. SyncUI sets it to null to force a full
	/// refresh.
	/// </summary>
	CharacterMenuItem lastSelected;
	/// <summary>
	/// Model instance currently shown in the showcase; it is destroyed whenever another hero is
	/// selected.
	/// </summary>
	GameObject charSelected;
	/// <summary>
	/// Starts null, so the first SwitchPanel call always rebuilds the tabs.
	/// </summary>
	string currentPanel;

	/// <summary>
	/// Cached in Awake from the footer buttons; each receives a "click" trigger when its tab
	/// becomes active.
	/// </summary>
	Animator infoAnimator;
	Animator skillAnimator;
	Animator evolveAnimator;
	Animator runeAnimator;
	
	// VARIABLES PRIVADAS
	// --------------------
	bool _evolveInProgress;

	// VARIABLES ESTATICAS
	// --------------------
	public static string[] s_openParams;	// Almacena los parametros de entrada
											// 0: {mainHero/rune}	
											// 1: {HeroUniqueKey (rune/mainHero)}

	static UnityAction amlEvent;
	/// <summary>
	/// Created lazily on the first gold or gems error and reused afterwards; being static, they
	/// outlive this scene instance.
	/// </summary>
	static UnityAction ammEvent;

	/// <summary>
	/// True until the first SwitchPanel call, so the automatic initial selection plays no sounds,
	/// skips tutorial gating and sends no analytics.
	/// </summary>
	bool firstTime = true;

	// ----------------------------------------------
	// FUNCIONES DE ESCENA
	// ----------------------------------------------
	public static void Open(string[] paramList)
	{
		// Stored before the load starts so the new scene's Start can read it.
		s_openParams = paramList;

		App.getNetworkManager().GetRunner().LoadSceneAsync("Characters");
	}

	// ----------------------------------------------
	// FUNCIONES DE CONTROL
	// ----------------------------------------------
	public override void Awake ()
	{
		App.Trace("CharacterManager Awake START");

		base.Awake();

		string prefab_path = "UI/Windows/Characters/Character";
		_prefab = VResources.Load<GameObject>(prefab_path);

		string star_path = "UI/Windows/Characters/MainCharacterStar";
		_starPrefab = VResources.Load<GameObject>(star_path);

		_silverStar = VResources.Load<Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");

		// Created in Awake so it exists before Start or the fill coroutine adds items.
		mCharacterDictionary = new Dictionary<string, CharacterMenuItem>();

		// Cacheamos los animators
		infoAnimator = infoButton.GetComponent<Animator>();
		skillAnimator = skillsButton.GetComponent<Animator>();
		evolveAnimator = evolveButton.GetComponent<Animator>();
		runeAnimator = runeButton.GetComponent<Animator>();

		SaveGame sg = App.getSaveGame();
		// Without a save game Awake stops here, and Start also returns early, so the list stays
		// empty.
		if (sg == null)
			return;
		
		sg.getNewHeroesUIDS().Save();

		App.Trace("CharacterManager Awake END");
	}

	public override void Start ()
	{
		App.Trace("CharacterManager Start START");

		base.Start();
		
		// Cache SaveGame Object
		SaveGame _saveGame = App.getSaveGame();
		if (_saveGame == null)
			return;

		// With open parameters the list is built in one frame so that the requested hero and the
		// rune panel can be selected at once; clearing afterwards lets tutorial steps validate
		// again.
		if(s_openParams != null)
		{
			FillCharacters();
			s_openParams = null;
			return;
		}

		// Without parameters the list is built over several frames.
		StartCoroutine(iFillCharactersAsync());
	}

	public void OnEnable()
	{
		BeginFade(-1);
	}

	// ----------------------------------------------
	// FUNCIONES PUBLICAS
	// ----------------------------------------------
	public void FillCharacterSlot(string key, SavedHeroInfo heroValue, bool selectHero)
	{
		// SetParent with worldPositionStays false makes the item take the content layout's local
		// values instead of keeping its world position.
		GameObject item = Instantiate (_prefab) as GameObject;
		CharacterMenuItem characterItem = item.GetComponent<CharacterMenuItem> ();
		characterItem.transform.SetParent (content, false);

		if (heroValue != null)
		{
			characterItem.Init (key, heroValue);
			// The lambda captures this item, so each button selects its own hero.
			characterItem.button.onClick.AddListener(() => {
				SelectCharacter(characterItem);
			});

			item.name = key;
			// Dictionary.Add throws if the same key is filled twice.
			mCharacterDictionary.Add(key, characterItem);
		}
		else
		{
			// Empty slots are not registered in the dictionary; clicking one passes null, which
			// SelectCharacter treats as a request to expand slots.
			characterItem.setSprite("EmptySlot");
			item.name = "Empty";


			characterItem.button.onClick.AddListener(() => {
				SelectCharacter(null);
			});
		}

		// SelectCharacter runs before SwitchPanel, so firstTime is still true for both calls and
		// neither plays a sound or checks the tutorial.
		if(selectHero)
		{
			SelectCharacter(characterItem);
			SwitchPanel("info");

			StartCoroutine(iFocusItem(characterItem));
		}
	}

	/// <summary>
	/// Waits 0.2 s so the layout has positioned the new item. It then targets an x of minus the
	/// item's local x plus half its width; for example, an item at x 700 and 200 wide gives -600.
	/// It lerps from the fixed origin with t rising 0.1 per frame, so the target is reached in
	/// about ten frames, because Lerp clamps t at 1.
	/// </summary>
	IEnumerator iFocusItem(CharacterMenuItem item)
	{
		yield return new WaitForSeconds(0.2f);

		RectTransform rectContent = content.GetComponent<RectTransform>();

		Vector2 origin = Vector2.zero;
		Vector2 newPosition = Vector2.zero;

		float itemWidth = item.GetComponent<RectTransform>().rect.width;

		if(rectContent)
		{
			origin = rectContent.anchoredPosition;
			newPosition = new Vector2(-(item.transform.localPosition.x) + itemWidth/2, 0);
		}

		float delta = 0.1f;
		while(Math.Round(rectContent.anchoredPosition.x) != Math.Round(newPosition.x))
		{
			rectContent.anchoredPosition = Vector2.Lerp( origin, newPosition, delta);
			delta += 0.1f;

			yield return null;
		}
	}

	// Recoge los personajes guardados y los pinta en la lista
	// Este proceso esta realizado sin corrutinas
	// y por tanto es muy poco costoso
	void FillCharacters()
	{
		// Tenemos que desactivar el addSlots antes de inicializar los hijos
		GameObject __addslotsinstance = GameObject.Find("AddSlots");
		__addslotsinstance.SetActive(false);

		// Guards the selection so only one hero ends up selected on the mainHero path.
		bool first = false;
		Dictionary<string, SavedHeroInfo> heroesInfo = App.getSaveGame().getSavedHeroesInfo();

		// Tutorial
		App.getTutorialManager().showMsg();

		// Tenemos que comprobar los params de entrada
		string _inputParam = Util.TryGetValue(s_openParams, 0);
		string _inputValue = Util.TryGetValue(s_openParams, 1);

		foreach (KeyValuePair<string, SavedHeroInfo> info in heroesInfo)
		{
			// Heroes are only added when the first parameter is "mainHero" or "rune"; any other
			// value leaves charactersCount at zero and the list holds only empty slots.
			if( _inputParam.CompareTo("mainHero") == 0)
			{
				// Only the hero whose key equals the second parameter is selected.
				if(_inputValue.CompareTo(info.Key) == 0 && !first)
				{
					FillCharacterSlot(info.Key, info.Value, true);
					first = true;
				}
				else
					FillCharacterSlot(info.Key, info.Value, false);
			}
			else if(_inputParam.CompareTo("rune") == 0)
			{
				// Every hero is filled as selected until one whose basic info is not food appears;
				// that hero ends up selected and its rune panel picks nanobot 0. For example, with
				// heroes A (food), B and C, A is selected, then B replaces it and gets the
				// nanobot, and C is added unselected.
				if(!first)
				{
					FillCharacterSlot(info.Key, info.Value, true);

					HeroBasicInfo basicInfo = new HeroBasicInfo();
					basicInfo.Create(info.Value);

					if(!basicInfo.food)
					{
						RunePanel.SelectNanobot(0);
						first = true;
					}
				}
				else
					FillCharacterSlot(info.Key, info.Value, false);
			}
		}

		// Rellenamos con empty ham que restaria
		int charactersCount = mCharacterDictionary.Count;
		// For example, 5 heroes and 8 hero slots produce 3 empty slots; if there are more heroes
		// than slots, none are added.
		int heroSlots = App.getSaveGame().getHeroSlots();

		for(int i = charactersCount; i < heroSlots; i++)
		{
			FillCharacterSlot("Empty", null, false);
		}

		// Activamos el editslots y lo situamos en la ultima posicion
		__addslotsinstance.SetActive(true);
		CharacterMenuItem __addItem = __addslotsinstance.GetComponent<CharacterMenuItem>();

		// Keeps the add button after every hero and empty slot.
		__addItem.transform.SetAsLastSibling();

		__addItem.button.onClick.AddListener(() => {
			SelectCharacter(null);
		});

		App.Trace ("CharacterManager Start END");
	}

	IEnumerator iFillCharactersAsync()
	{
		// Tenemos que desactivar el addSlots antes de inicializar los hijos
		GameObject __addslotsinstance = GameObject.Find("AddSlots");
		__addslotsinstance.SetActive(false);

		// creamos el primer row de forma sincrona
		int firstRow = 6;
		// Only the first hero in dictionary enumeration order is selected.
		bool first = true;

		Dictionary<string, SavedHeroInfo> heroesInfo = App.getSaveGame().getSavedHeroesInfo();

		// Tutorial
		App.getTutorialManager().showMsg();

		foreach (KeyValuePair<string, SavedHeroInfo> info in heroesInfo)
		{
			FillCharacterSlot(info.Key, info.Value, first);
			first = false;

			if(firstRow > 0)
				firstRow -= 1;
			else
				yield return null;
		}

		// Rellenamos con empty ham que restaria
		int charactersCount = mCharacterDictionary.Count;
		int heroSlots = App.getSaveGame().getHeroSlots();

		for(int i = charactersCount; i < heroSlots; i++)
		{
			FillCharacterSlot("Empty", null, false);
			yield return null;
		}

		// Activamos el editslots y lo situamos en la ultima posicion
		__addslotsinstance.SetActive(true);
		CharacterMenuItem __addItem = __addslotsinstance.GetComponent<CharacterMenuItem>();

		__addItem.transform.SetAsLastSibling();

		__addItem.button.onClick.AddListener(() => {
			SelectCharacter(null);
		});

		App.Trace ("CharacterManager Start END");
	}

	public override void Update()
	{
		base.Update();

		// Ignored while a modal, a network request or the shop is active. Otherwise only the
		// topmost overlay closes, in the order rune canvas, collection detail, collection, expand
		// panel. The scene is left only when none of these are open and no evolve is in progress.
		if (Input.GetKeyDown(KeyCode.Escape))
        {
        	if( !App.isActiveModal() &&
        	    !App.getNetworkManager().isRequestActive() &&
                !App.getNetworkManager().isShopActive())
		    {
		        if(runeManager.gameObject.activeInHierarchy)
		            CloseRuneCanvas();
		        else if(collectionManager.collectionDetailManager.gameObject.activeInHierarchy)
		            collectionManager.CloseCollectionDetail();
		        else if(collectionManager.gameObject.activeInHierarchy)
		            CloseCollection();
		        else if(App.isActiveExpand())
		            App.closeExpand();
		        else if( !_evolveInProgress )
		        	Close();
            }
        }
    }

    // Cierra las opciones de herching y regresa al mainmenu
    public void Close()
    {
		// Prevents a second scene load while one is already running.
		if(App.loadingScene)
			return;
		
		// Si el usuario  esta atorado limpiamos la lista de heroes nuevos
		if(App.getSaveGame() != null)
			App.getSaveGame().getNewHeroesUIDS().Clear();

		if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
			return;

		s_openParams = null;

		// Reproducimos el sonido de regreso despues de que la escena se haya cargado
		App.PlayBackSoundAfterSceneLoad(true);
		LoadSceneAsync ("Menu");
    }

    public void Collection()
    {
    	App.PlayUI(AudioCommon.ui_generic_click);
    	// The click sound plays even when the tutorial rejects the action.
    	if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.Collection))
			return;

        StartCoroutine(OpenCollection());
    }

    public IEnumerator OpenCollection()
    {
    	// Fades until alpha reaches 1, polling every 0.1 s, so the UI swap and the resource
    	// cleanup happen while the screen is covered; a frame later the fade is reversed.
    	BeginFade(1);
        SetFadeSpeed(2f);

    	while(alpha < 1)
    		yield return new WaitForSeconds(0.1f);

        VResources.TryDeepGC();

        disableShowcase(true);

        CharacterUI.SetActive(false);
        ScenarioUI.SetActive(false);

        collectionManager.gameObject.SetActive(true);

        Analytics.Send_Navigation(Analytics.paramScreen.collection);

        yield return null;

        SetFadeSpeed(0);
        BeginFade(-1);
    }

    public void CloseCollection()
    {
    	App.PlayUI(AudioCommon.ui_back_click);
    	// Unlike opening, closing the collection swaps the UI immediately, without a fade.
    	if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
			return;
        
        VResources.TryDeepGC();
        
        disableShowcase(false);

        collectionManager.gameObject.SetActive(false);

        CharacterUI.SetActive(true);
        ScenarioUI.SetActive(true);

		Analytics.Send_Navigation(Analytics.paramScreen.heroes);
    }

    public void CloseRuneCanvas()
    {
    	App.PlayUI(AudioCommon.ui_back_click);
    	if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
			return;

		// Two levels: a Back press first closes the upgrade view, and only the next one returns to
		// the heroes screen. The info and rune panels are refreshed for the selected hero because
		// its runes may have changed, which requires lastSelected to be set.
		if(runeManager.runeUpgrade.gameObject.activeInHierarchy)
		{
			runeManager.CloseRuneUpgrade();
		}
		else
		{
	        disableShowcase(false);

	        runeManager.CloseRunePanel();

	        CharacterUI.SetActive(true);
	        ScenarioUI.SetActive(true);

			InfoPanel.UpdatePanel(lastSelected.uid);
			RunePanel.UpdatePanel(lastSelected.uid);

			Analytics.Send_Navigation(Analytics.paramScreen.heroes);
		}
    }

    // ----------------------------------------------
    // FUNCIONES DE ANIMACION
    // ----------------------------------------------
    public void disableShowcase(bool disabled)
    {
    	// Blocks the showcase while overlays or the expand panel are open; successful server
    	// responses unblock it again.
    	showcaseScript.disabled = disabled;
    }

    public void SwitchPanel(string panel)
    {
    	if(!firstTime)
    	{
    		App.PlayUI(AudioCommon.sfx_shw_ui_general_click);
    		// If the tutorial does not expect this tab, nothing changes. ExpectedTutorialEvent
    		// returns false for any unknown name, so after the first call only the four known
    		// names can switch tabs.
    		if(!ExpectedTutorialEvent(panel))
				return;

    		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.swapMenu, panel);
    	}

    	firstTime = false;
    	
    	// Re-clicking the current tab still plays the sound and sends analytics, but leaves the
    	// panels untouched.
    	if(currentPanel != panel)
		{
	    	InfoPanel.gameObject.SetActive(false);
	    	SkillsPanel.gameObject.SetActive(false);
	    	EvolvePanel.gameObject.SetActive(false);
	    	RunePanel.gameObject.SetActive(false);

	    	switch(panel)
			{
				case "info":
					infoIcon.color = Color.white;
					infoSelected.SetActive(true);

					skillIcon.color = Constants.COLOR_DISABLE_TAB;
					skillsSelected.SetActive(false);

					evolveIcon.color = Constants.COLOR_DISABLE_TAB;
					evolveSelected.SetActive(false);

					runeIcon.color = Constants.COLOR_DISABLE_TAB;
					runeSelected.SetActive(false);

			    	InfoPanel.gameObject.SetActive(true);

			    	infoAnimator.SetTrigger ("click");

			    	break;
			    case "skills":
					infoIcon.color = Constants.COLOR_DISABLE_TAB;
					infoSelected.SetActive(false);

					skillIcon.color = Color.white;
					skillsSelected.SetActive(true);

					evolveIcon.color = Constants.COLOR_DISABLE_TAB;
					evolveSelected.SetActive(false);

					runeIcon.color = Constants.COLOR_DISABLE_TAB;
					runeSelected.SetActive(false);

			    	SkillsPanel.gameObject.SetActive(true);

			    	// Only the skills panel needs its animation re-enabled after being activated.
			    	SkillsPanel.EnableAnimation();

			    	skillAnimator.SetTrigger ("click");

			    	break;
			    case "evolve":
					infoIcon.color = Constants.COLOR_DISABLE_TAB;
					infoSelected.SetActive(false);

					skillIcon.color = Constants.COLOR_DISABLE_TAB;
					skillsSelected.SetActive(false);

					evolveIcon.color = Color.white;
					evolveSelected.SetActive(true);

					runeIcon.color = Constants.COLOR_DISABLE_TAB;
					runeSelected.SetActive(false);

			    	EvolvePanel.gameObject.SetActive(true);

			    	evolveAnimator.SetTrigger ("click");

			    	break;

			    case "rune":
					infoIcon.color = Constants.COLOR_DISABLE_TAB;
					infoSelected.SetActive(false);

					skillIcon.color = Constants.COLOR_DISABLE_TAB;
					skillsSelected.SetActive(false);

					evolveIcon.color = Constants.COLOR_DISABLE_TAB;
					evolveSelected.SetActive(false);

					runeIcon.color = Color.white;
					runeSelected.SetActive(true);

			    	RunePanel.gameObject.SetActive(true);

			    	runeAnimator.SetTrigger ("click");

			    	break;
			}

			currentPanel = panel;
		}
    }

    /// <summary>
    /// Maps each tab name to its tutorial event and returns false for any other name.
    /// </summary>
    bool ExpectedTutorialEvent(string panel)
    {
    	switch(panel)
		{
			case "info":
				return App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersInfo);
	    	case "skills":
				return App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersSkills);
		    case "evolve":
				return App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersEvolve);
		    case "rune":
                return App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersRune);
		}

    	return false;
    }

	IEnumerator iSelectCharacterDelay(CharacterMenuItem item)
    {
    	yield return new WaitForSeconds(0.5f);

    	SelectCharacter(item);
    }
    
    // ----------------------------------------------
    // FUNCIONES DE CONTENIDO
    // ----------------------------------------------
    public void SelectCharacter(CharacterMenuItem item)
    {
        if(!firstTime)
        	App.PlayUI(AudioCommon.ui_select_card);

        if( item != null)
        {
			// Clicking the already selected hero does nothing.
			if(item != lastSelected)
			{
				if(!firstTime && !App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersHero, item.gameObject))
				{
					return;
				}

				// Si no ha cambiado nada no hacemos nada
				item.highlight.SetActive( true );
				item.animator.SetBool("Focused", true);

				if(lastSelected != null)
				{
					lastSelected.highlight.SetActive(false);
					lastSelected.animator.SetBool("Focused", false);
				}

				// lastSelected moves before the definition lookup, so if the definition is null
				// the highlight has changed while the header, panels and model still show the
				// previous hero.
				lastSelected = item;

				SavedHeroInfo heroInfo = App.getSaveGame().getSavedHeroInfo(item.uid);
				HeroDefinition heroDefinition = App.getHeroList()[heroInfo.key];
				if(heroDefinition == null)
		        {
		            return;
		        }

				// MOSTRAMOS INFO
				levelTxt.text = App.T("lvlShort") + item.heroInfo.level.ToString();
				FillStars(item.heroInfo);

				nameTxt.text = App.T(item.heroInfo.name);

				sustance.sprite = Util.getSustanceSprite(item.heroInfo.substance);

				// Borramos al personaje pintable
				if(charSelected != null)
				{
					// The old model is removed at once, so the showcase stays empty until
					// iLoadModel finishes.
					Destroy(charSelected);
				}

				// Rellenamos los paneles
				StartCoroutine(iLoadModel(item));

				InfoPanel.UpdatePanel(item.uid);
				// The skill sprites depend on the hero's current evolve level.
				SkillsPanel.UpdatePanel(item.uid, heroDefinition.getSkillSprites(heroInfo.evolve));
				EvolvePanel.UpdatePanel(item.uid);
				RunePanel.UpdatePanel (item.uid);
			}
        }
        else
        {
        	// Buscamos el primer hueco libre
        	if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.ExpandSlots))
        		return;

        	// A null item comes from empty slots and the AddSlots button; the showcase is blocked
        	// until the expand panel sends expandNotNow or a server response arrives.
        	disableShowcase(true);
			App.ShowExpandSlots();
        }
    }

    IEnumerator iLoadModel(CharacterMenuItem item)
    {
        // Each selection starts its own load, so several loads can run at once after quick clicks.
        yield return new WaitForSeconds(0.1f);

		SavedHeroInfo heroInfo = App.getSaveGame().getSavedHeroInfo(item.uid);

		HeroLoader hl = new HeroLoader(heroInfo.key);
		yield return StartCoroutine( HeroLoader.iLoadHero(hl) );

		if(hl.loadedAsset == null)
		{
	        Debug.LogErrorFormat("<b>iLoadModel - CharacterManager: {0}</b>\nNo se ha encontrado el modelo asociado", heroInfo.key);
			yield break;
		}

		// Si lo cargado es todavia lo que esta seleccionado
		if(item == lastSelected)
		{
			// Destroying again covers two loads for the same item finishing in turn. For example,
			// after A, B, A, both loads for A pass the check, and the second replaces the first
			// one's instance.
			if(charSelected != null)
				Destroy(charSelected);

	        charSelected = Instantiate( hl.loadedAsset ) as GameObject;

			ActorScript ac = charSelected.GetComponentInChildren<ActorScript>();

	        if(ac != null)
	        {
	            ac.ApplySustanceGFX(heroInfo.key, heroInfo.evolve);
	        }

			Vector3 relativeScale = new Vector3(2.5f, 2.5f, 2.5f);

			// The model is scaled by 2.5 and turned -65 degrees about Y, then parented with its
			// local values kept so it sits at the showcase origin.
			charSelected.transform.localScale = charSelected.transform.localScale*2.5f;
			charSelected.transform.Rotate( new Vector3(0f, -65f, 0f) );

			charSelected.transform.SetParent (showcase, false);
	        showcaseScript.model = charSelected;
        }
    }

	/// <summary>
	/// Adds one star per tier. Basic heroes get the silver sprite; otherwise an evolve above 0
	/// gives the evolved sprite, and any other hero keeps the prefab's own sprite. For example,
	/// tier 3, not basic and evolve 0 gives three stars with the default sprite.
	/// </summary>
	void FillStars (HeroBasicInfo heroInfo)
	{
		StarDestroyChildren ();

		//Fills super star skins
		for (int i=0; i < heroInfo.tier; i++) {
			GameObject star = Instantiate (_starPrefab) as GameObject;
			Image starSource = star.GetComponent<Image> ();
			if (heroInfo.basic) {
				starSource.sprite = _silverStar;			
			} 
			else if (heroInfo.evolve > 0) {
				starSource.sprite = _evolvedStar;
			}
			star.transform.SetParent (stars.transform, false);		
		}
	}

	void StarDestroyChildren () 
	{
		foreach(Transform child in stars.transform) { 
			// Destroy takes effect at the end of the frame, so iterating the children while
			// destroying them works, and the old stars disappear then.
			Destroy(child.gameObject);
		}			
	}

	// RECIBIMOS RESPUESTAS DEL SERVIDOR PARA ACTUALIZAR LA UI
	// ------------------------------------------------------
	public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
    {
        // On any error it shows a modal and returns true before the success switch. That path
        // skips base.OnNetworkResponse and leaves the showcase flag as it was.
        string error = response.Error;

    	if(!string.IsNullOrEmpty(error))
    	{
    		if(error == "noEnoughGold")
			{
				string title = App.T("error");
				string desc = App.T("rechargeGold");
				string accept = App.T("ok");

				if(amlEvent == null)
		    		amlEvent = ()=> { ShopManager.Open("gold_recharge", true);  };

				// The accept callback opens the gold recharge shop; "no" closes with no action.
				App.ShowModalPanel(title, desc, accept, amlEvent,
							       App.T("no"), null, 
							       ModalPanelManager.Avatar.COLONELERROR, "gold");
			}
			else if(error == "noEnoughGems")
			{
				string title = App.T("error");
				string desc = App.T("rechargeGems");
				string accept = App.T("ok");

				if(ammEvent == null)
		    		ammEvent = ()=> { ShopManager.Open("gems_recharge", true);  };

				App.ShowModalPanel(title, desc, accept, ammEvent,
							       App.T("no"), null,
							       ModalPanelManager.Avatar.COLONELERROR, "gems");
			}
			else
			{
				// Other errors use the query as the title key and the error string as the text
				// key.
				App.ShowModalPanel(
					App.T(query),
					string.Format(App.T(error)), ModalPanelManager.Avatar.COLONELERROR);
			}

			// A failed evolve restores the evolve panel's scene.
			if(query == "heroWiseUp")
			{
				EvolvePanel.ShowScene(true);
			}

            // rune manager reject runes

            if (query == "RuneManager")
            {
                string serverResponse = response.Data;

                // Only rune responses whose data mentions upgradeRune, in any letter case, count
                // as an upgrade failure.
                if (!string.IsNullOrEmpty(serverResponse) && serverResponse.ContainsIgnoreCase("upgradeRune"))
                {
                    runeManager.RuneManagerFailed();
                }
            }

			return true;
    	}

       	// Data Savegame Request
       	switch(query)
		{
			case "expandHeroSlots":
				// SyncUI adds the new empty slots before the confirmation is shown.
				SyncUI(sReward, true);
        		App.ShowModalPanel(App.T("expandSlots"), App.T("expandSlotsConfirm"), ModalPanelManager.Avatar.COLONEL);
				break;
			case "combineCrystal":
				SyncUI(sReward, true);
				break;
			case "heroWiseUp":
				// Update Tutorial
				if(App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.EvolveHeroAction) )
				{
					App.getTutorialManager().SetStatus(TutorialManager.MainSteps.EvolveHeroConfirm, true, true);
					App.getTutorialManager().hideTutorial();
				}

                // Keeps Escape from leaving the scene until the tutorial sends WiseUpFinished.
                _evolveInProgress = true;

				EvolvePanel.ConfirmEvolveConfirmed();
				SyncUI(sReward, true);

				break;

			case "lockHero":
				SyncUI(sReward, false);

				if(!string.IsNullOrEmpty(uid))
				{
					SavedHeroInfo heroInfo = App.getSaveGame().getSavedHeroInfo(uid);
					// Read after SyncUI, so the toast reflects the lock state just returned by the
					// server.
					if(heroInfo.locked == 1)
						ToastManager.Show(App.T("toastLockedMsg"));
					else
						ToastManager.Show(App.T("toastUnlockedMsg"));
				}
				break;

			case "RuneManager":

				// RUNE UPGRADE
				// ------------
				runeManager.SyncUI(sReward);
				break;
		}

		// Desbloqueamos el showcase
		disableShowcase(false);

		return base.OnNetworkResponse(query, response, uid, sReward);
    }
    
    override public void SyncUI(ServerRewards serverRewards, bool showFX)
    {
    	SaveGame _saveGame = App.getSaveGame();

    	// Ponemos libre todos los slots libres
    	// El hecho que solo estemos cacheando los hijos deja aptos los objetos
    	// a ser reutilizados y evitar instantiates innecesarios
    	for(int i = (content.childCount - 1); i < _saveGame.getHeroSlots(); i++)
    	{
			GameObject item = Instantiate (_prefab) as GameObject;
			CharacterMenuItem characterItem = item.GetComponent<CharacterMenuItem> ();
			characterItem.transform.SetParent (content, false);

			characterItem.setSprite("EmptySlot");
			item.name = "Empty";

			characterItem.button.onClick.AddListener(() => {
				SelectCharacter(null);
			});
    	}

    	// Movemos el addSlots al final de la lista
    	GameObject addSlots = GameObject.Find("AddSlots");
    	// Keeps the add button last after any new slots.
    	if(addSlots)
    		addSlots.transform.SetAsLastSibling();

		if(serverRewards != null)
		{
	    	// Sincronizamos los crystales
	    	if(serverRewards.syncDB != null && serverRewards.syncDB.crystals.Count > 0)
				EvolvePanel.UpdateCrystals(serverRewards.syncDB.crystals);

			// Sincronizamos los heroes expandidos
			if(serverRewards.heroes != null)
			{
				// Only the first returned hero is handled because of the break. Clearing
				// lastSelected forces SelectCharacter to refresh even when that hero was already
				// selected, and the collection is synced whether or not the hero is in the list.
				foreach(KeyValuePair<string, SavedHeroInfo> kvp in serverRewards.heroes)
				{
					CharacterMenuItem item;
					if(mCharacterDictionary.TryGetValue(kvp.Key, out item))
					{
						item.UpdateInfo(kvp.Value);
						lastSelected = null;
						SelectCharacter(item);
					}
					
					collectionManager.SyncUI(kvp.Value);
					break;
				}	
			}
		}
    }

	// ----------------------------------------------
	// FUNCIONES DE TUTORIAL
	// ----------------------------------------------

	// Chequea los pasos del programa
	public override bool isValid(TutorialManager.MainSteps step)
	{
		// No tutorial step can start while the scene was opened with parameters.
		if(s_openParams != null)
			return false;

		switch (step)
		{
            case TutorialManager.MainSteps.EvolveCharacters:
            case TutorialManager.MainSteps.EvolveHeroAction:
                return App.getSaveGame().hasEvolveTutorialRequirementes();

            case TutorialManager.MainSteps.EvolveHeroConfirm:
                return true;

            case TutorialManager.MainSteps.NanoChipReward:

                return App.getSaveGame().hasTutorialNanochips();

			case TutorialManager.MainSteps.MenuNanoChip:
				return App.getSaveGame().hasTutorialNanochips();

            case TutorialManager.MainSteps.NanoChipIntro:
            case TutorialManager.MainSteps.NanoChipEquipIntro:
                    return App.getSaveGame().hasTutorialNanochips();

            case TutorialManager.MainSteps.NanoChipEquip:
                    return App.getSaveGame().hasTutorialNanochips() && runeManager.gameObject.activeInHierarchy;

            case TutorialManager.MainSteps.NanoChipImprove:
                    return runeManager.gameObject.activeInHierarchy;

            case TutorialManager.MainSteps.NanoChipImproveAction:
            case TutorialManager.MainSteps.NanoChipConfirm:
                    return runeManager.runeUpgrade.gameObject.activeInHierarchy;

            case TutorialManager.MainSteps.CharactersIntro:
            case TutorialManager.MainSteps.CharactersSkills1:
            case TutorialManager.MainSteps.CharactersEvolve1:
            case TutorialManager.MainSteps.CharactersEvolve2:
            case TutorialManager.MainSteps.Characters:

            	// The general character steps are refused while any nanochip step or evolve step
            	// is in progress, or while the rune canvas is open.
            	if( App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipIntro) ||
            		App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipEquipIntro) ||
            		App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipEquip) ||
            		App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipImprove) ||
            		App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipImproveAction) ||
            		App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipConfirm))
            		return false;
                
        		if(runeManager != null && runeManager.gameObject.activeInHierarchy)
        			return false;

                return !(App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.EvolveCharacters) ||
                         App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.EvolveHeroAction) ||
                         App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.EvolveHeroConfirm));
		}

		// Any step not listed is invalid here.
		return false;
	}

	// Ejecuta acciones del tutorial
	public override bool OnAction(string key, GameObject sender)
	{
		// Nos situamos al personaje seleccionado
		if(key.CompareTo("moveTo") == 0 && sender != null)
		{
			// moveTo matches neither branch below, so after starting the scroll it also reaches
			// base.OnAction.
			StartCoroutine(iMoveTo(sender));
		}

		if(key.CompareTo("WiseUpFinished") == 0)
		{	
			_evolveInProgress = false;
			
			EvolvePanel.ShowScene(true);
			App.getTutorialManager().showMsg();
			return true;
		}
		else if(key.CompareTo("expandNotNow") == 0)
		{
			// Re-enables the showcase that SelectCharacter blocked when it opened the expand
			// panel.
			disableShowcase(false);
			return true;
		}
		else
			return base.OnAction(key, sender);
	}

	public IEnumerator iMoveTo(GameObject target)
	{
		// Waits a frame before reading the layout and canvas sizes.
		yield return null;

		Canvas heroesCanvas = GameObject.Find("UICanvas").GetComponent<Canvas>();
		RectTransform heroesRect = content.GetComponent<RectTransform>();
            
		// Component 		
		RectTransform mainHeroRect = target.GetComponent<RectTransform>();

		//Mainhero
		Rect mainHeroSize = mainHeroRect.rect;

		// The target x is the item's width minus its anchored x, clamped to the range from canvas
		// width minus content width up to 0. For example, a 1280-wide canvas with 2000-wide
		// content allows -720 to 0, and an item at 900 that is 200 wide gives -700.
		Vector2 newPosition = new Vector2((mainHeroSize.width - mainHeroRect.anchoredPosition.x), 0);

		//PANEL
		Rect panel = heroesCanvas.GetComponent<RectTransform>().rect;

		float maxPositionX = (panel.width - heroesRect.rect.width);
		if(newPosition.x < maxPositionX)
			newPosition = new Vector2(maxPositionX, 0);

		if(newPosition.x > 0)
		{
			newPosition = new Vector2(0, 0);
		}

		Vector2 origin = heroesRect.anchoredPosition;
		// t runs 0.05, 0.15 and so on, and reaches the clamped value of 1 after eleven frames.
		float delta = 0.05f;

		while(Math.Round(heroesRect.anchoredPosition.x) != Math.Round(newPosition.x))
		{
			heroesRect.anchoredPosition = Vector2.Lerp( origin, newPosition, delta);
			delta += 0.1f;

			yield return null;
		}
	}
	public static string nextMissionNanoChipReward = string.Empty;
}
