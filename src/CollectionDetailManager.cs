/*
 * Shows one collection hero in detail: name, substance, type, stats at the tier's maximum level,
 * skill icons with tooltips, tier stars and a 3D model placed in the showcase. Init is the single
 * entry point, and the substance buttons, the evolve toggle and the arrows all call it again with
 * another HeroBasicInfo. The list the arrows walk through is kept across calls and replaced only
 * when a list is passed in, so ToggleSprite keeps the previous one. The model loads in a
 * coroutine, and lastSelected lets a finished load be discarded if another hero was chosen
 * meanwhile. Update shows the shared tooltip panel while any skill tooltip is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;

public class CollectionDetailManager : MonoBehaviour {

	public CollectionManager collectionManager;
	public Image substance;
	public Text heroName;
	public Image evolveToggle;
	public Transform showcase;
	public CharacterMenuShowcase showcaseScript;
	public Transform stars;
	public Image[] skills;
	public CollectionSustance[] substances;
	public GameObject leftArrow;
	public GameObject rightArrow;

	public GameObject skillTooltip;
	public Text TitleTooltip;
	public Text DescriptionTooltip;
	public Text type;			// Tipo (Tercera linea del menu)
	public Text maxLvl; 		// Nivel máximo (Tercera línea del menu)
	public Text hp; 			// Vida máxima (Tercera línea del menu)
	public Text attack; 		// Ataque máximo (Tercera línea del menu)
	public Text def; 			// Defensa máxima (Tercera línea del menu)
	public Text spd; 			// Velocidad máxima (Tercera línea del menu)
	private HeroBasicInfo hb;
	private bool evolved;
	// Viriables for Star generation
	private GameObject _starPrefab;
	private Sprite _silverStar;
	private Sprite _evolvedStar;

	// Model control
	private HeroBasicInfo lastSelected;
	private GameObject charSelected;

	private int indexSelected;

	// Manejar variantes
	HeroSustance lastSustanceSelected;
	Vector3 showcasePosition;
	/// <summary>
	/// Heroes the left and right arrows step through; Init replaces it only when given a non-null
	/// list.
	/// </summary>
	List<HeroBasicInfo> tempCollection = null;

	/// <summary>
	/// Maps each substance to the matching variant of the current hero; SetupSustances enables only
	/// the buttons whose key is present, and SwitchSustance looks its target up here.
	/// </summary>
	Dictionary<HeroSustance,HeroBasicInfo> heroVariantDictionary = null;

	public void Awake() {
		// Starts hidden; CollectionManager activates it when a card is clicked.
		gameObject.SetActive(false);
		// Remembered so ModifyModelTransform can restore it after a per-hero vertical offset.
		showcasePosition = showcase.localPosition;

		// Star initialization
		string _starPath = "UI/Windows/Collection/StarCollectionDetail";
		this._starPrefab = VResources.Load<GameObject>(_starPath);
		this._silverStar = VResources.Load<Sprite>("UI/SilverStar");
		this._evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
		
		heroVariantDictionary = new Dictionary<HeroSustance, HeroBasicInfo>();

		foreach (CollectionSustance substance in substances) {
			// Each lambda captures its own loop variable, so every button switches to its own
			// substance key.
			substance.GetComponent<ButtonEx>().onClick.AddListener(() => {
				SwitchSustance(substance.key);	
			});
		}

	}

	public void Update(){

		// Polled every frame, so the panel follows the showingTooltip flags however they change.
		if(showTooltip()){
			skillTooltip.SetActive(true);
		}else{
			skillTooltip.SetActive(false);
		}
	}

	public void Init(HeroBasicInfo heroInfo, List<HeroBasicInfo> tempCollection = null) {
		hb = heroInfo;
		if(tempCollection != null){
			this.tempCollection = tempCollection;
		}
		// Index is -1 when the hero isn't in tempCollection; then the left arrow stays hidden.
		indexSelected = GetItemIndex(hb);
		ArrowsHandler();

		heroName.text = App.T(hb.name);
		substance.sprite = Util.getSustanceSprite(heroInfo.substance);
		type.text = App.T(hb.type + "Type");
		// An evolve value of exactly 1 counts as evolved here.
		evolved = heroInfo.evolve == 1;

		// Non-basic heroes get a yellow name and the evolve toggle; basic heroes have the toggle
		// hidden.
		if(!hb.basic){
			heroName.color = Color.yellow;
			evolveToggle.transform.parent.gameObject.SetActive(true);

			SetToggleSprite();	
		}else{
			evolveToggle.transform.parent.gameObject.SetActive(false);
		}

		// Get botMask in string without type
		string botMask = hb.key.Split('-')[0];

		HeroDefinition hd = App.getHeroList()[botMask];

		// Max level grows by 5 per tier: tier 3 gives 10 + 15 = 25, and the stats are computed at
		// that level.
		int maxlv = 10 + heroInfo.tier * 5;
		HeroStats stats = hd.calculateStats(maxlv, hb.tier, null, heroInfo.evolve);

		SetupSkills(hd, stats);

		maxLvl.text = maxlv.ToString();
		hp.text = stats.HP.ToString();
		attack.text = stats.attack.ToString();
		def.text = stats.defense.ToString();
		spd.text = stats.speed.ToString();

		// Fill and instantiate in the inspector the stars for the respective hero tier.
		FillStars();

		//Seteamos las varaintes que tiene un heroe
		SetHeroVariants();

		// Select current substance
		SetupSustances(heroInfo.substance);
		
		// Load correct model
		LoadModel(hb);

		// Closes any tooltip still open from the previous hero, so Update hides the panel.
		disableSkillTooltips();

		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "collection-" + hb.name );
	}

	public void LoadModel(HeroBasicInfo heroInfo) {
		// Compared by reference: passing the same object again keeps the current model, and the
		// old model is destroyed before a new load starts.
		if (heroInfo != lastSelected) {
			lastSelected = heroInfo;		

			if (charSelected != null) {
				GameObject.Destroy (charSelected);
			}

			StartCoroutine (iLoadModel (heroInfo));
		}
	}

	private IEnumerator iLoadModel(HeroBasicInfo heroInfo) {
		// Waits one frame before starting the load.
		yield return null;
		string key = heroInfo.key;
		int evolve = heroInfo.evolve;

		HeroLoader hl = new HeroLoader (key);
		yield return StartCoroutine (HeroLoader.iLoadHero (hl,false));

		if (hl.loadedAsset == null) {
			Debug.LogErrorFormat ("<b>iLoadModel - CollectionDetailManager: {0}</b>\nNo se ha encontrado el modelo asociado", key);
		} else {
			// Drops the result if another hero was selected while this one loaded, so only the
			// latest choice appears.
			if (heroInfo == lastSelected) {

				charSelected = Instantiate (hl.loadedAsset) as GameObject;

				if(charSelected.GetComponentInChildren<ActorScript>()){
					charSelected.GetComponentInChildren<ActorScript>().ApplySustanceGFX(key, evolve);
				}

				// Default scale 0.6, overridden by key prefix; an evolved "roboto" model gets 0.7
				// + 0.05 = 0.75. Prefix checks later in the list override earlier ones.
				float scale = 0.6f;
				Vector3 rotation = new Vector3(0, 113, 0);
				if(hl.heroKey != null) {
					if(hl.heroKey.StartsWith("root")) {
						scale = 0.65f + (evolve != 1 ? 0.0f : 0.05f);
					}
					if(hl.heroKey.StartsWith("roboto")) {
						scale = 0.7f + (evolve != 1 ? 0.0f : 0.05f);
					}
					if(hl.heroKey.StartsWith("doubleshoot")) {
						scale = 0.55f;
					}
					if(hl.heroKey.StartsWith("valkiria")) {
						scale = 0.65f;
					}
				}
				charSelected.transform.localScale = new Vector3 (scale, scale, scale);
				charSelected.transform.Rotate(rotation);
				// With worldPositionStays false, the scale and rotation set above stay relative to
				// the showcase.
				charSelected.transform.SetParent( showcase, false);
				showcaseScript.model = charSelected;
	
				// Runs after the generic scale, so its per-hero values (scale and showcase height)
				// win.
				ModifyModelTransform (key, charSelected.transform);

				DecalShadow ds = DecalShadow.CreateGameObjectShadow(charSelected.GetComponentInChildren<ActorScript>().gameObject);
				ds.size = 1.9f;
				ds.alpha = 0.4f;
				ds.fadeInTimeStep = 5;
				ds.deltaOffset = -0.1f;
			}
		}
	}

	private void ModifyModelTransform(string heroKey, Transform hero) {
		// Only the part before the first '.' is matched; any other key restores the stored
		// position, so a previous hero's offset does not persist.
		heroKey = heroKey.Split('.')[0];
		switch (heroKey)
		{
		case "cabrito":
				showcase.localPosition = new Vector3(showcasePosition.x, -94, showcasePosition.z);
				break;
			case "angrydude":
				showcase.localPosition = new Vector3(showcasePosition.x, -94, showcasePosition.z);
				hero.localScale = new Vector3 (0.65f, 0.65f, 0.65f);
				break;
			default:
				showcase.localPosition = showcasePosition;
				break;
		}
	}


	/// <summary>
	/// The selected substance is highlighted; the others are clickable and white only when the
	/// current hero has a variant for them, otherwise grayed and disabled.
	/// </summary>
	private void SetupSustances(HeroSustance substanceKey) {
		for (int i = 0; i < substances.Length; i++) {
			if (substances [i].key == substanceKey) {
				substances [i].icon.color = Color.white;
				substances [i].highlight.SetActive (true);
				lastSustanceSelected = substanceKey;
			} else {
				if(!heroVariantDictionary.ContainsKey(substances[i].key)){
					substances[i].GetComponent<ButtonEx>().interactable = false;
					substances [i].icon.color = Color.gray;
				} else {
					substances[i].GetComponent<ButtonEx>().interactable = true;
					substances [i].icon.color = Color.white;
				}
				substances [i].highlight.SetActive (false);
			}
		}
	}

	//Pasa de una sustancia a otra
	public void SwitchSustance(HeroSustance substanceKey) {

		App.PlayUI (AudioCommon.sfx_shw_ui_general_click);

		HeroBasicInfo heroBasc = null;
		// A substance with no variant leaves heroBasc null and nothing changes; otherwise the
		// arrows get a new list made from that substance.
		heroVariantDictionary.TryGetValue (substanceKey, out heroBasc);
		if (heroBasc != null) {
			Init (heroBasc, GetTempCollection (substanceKey));
		}
	}

	private void SetHeroVariants() {

		// The current hero's evolved state is passed along, so the variants found match it.
		heroVariantDictionary = App.getHeroList ().GetHeroVariants (hb.key, (hb.evolve > 0));
	}


	private void SetupSkills(HeroDefinition hd, HeroStats hs) {
		Sprite[] skillSprites = hd.getSkillSprites(hb.evolve);

		// Every slot is first reset to gray and hidden, so slots past the sprite count or with a
		// null sprite stay off.
		for (int i = 0; i < skills.Length; i++) {
			skills[i].transform.parent.GetComponent<Image>().color = Color.gray;
			skills[i].gameObject.SetActive(false);
			if (i < skillSprites.Length) {
				Sprite sprite = skillSprites[i];
				if(sprite != null) {
					skills[i].transform.parent.GetComponent<Image>().color = Color.white;
					skills[i].gameObject.SetActive(true);
					skills[i].sprite = sprite;

					SkillTooltip tooltip = skills[i].GetComponent<SkillTooltip>();
					tooltip.index = i;
					// Clears earlier handlers, since Init runs again on every hero change and
					// would otherwise stack them.
					tooltip.onPressSkill.RemoveAllListeners();
					tooltip.onPressSkill.AddListener(()=>{
						onPressSkill(tooltip);
					});

					// Title and description are filled only when the stats have a skill at this
					// index; otherwise the tooltip keeps its previous text.
					HeroSkill skill = hs.TryGetSkill(i);
					if (skill != null) {
						skill.GetDescription(out tooltip.skillTitle, out tooltip.skillDescription, false);
					}
				}
			}
		}
	}
	/// <summary>
	/// True as soon as any skill tooltip reports it is showing.
	/// </summary>
	private bool showTooltip(){
	
		foreach (Image skillColl in skills) {
		
			if(skillColl.gameObject.GetComponent<SkillTooltip>().showingTooltip){
				return true;
			}

		}

		return false;


	}

	private void onPressSkill(SkillTooltip tooltip){

		// Highlight and animator follow the flag; the sound, text and analytics event only happen
		// when the tooltip opens.
		tooltip.highlight.SetActive(tooltip.showingTooltip);
		tooltip.animator.SetBool("Highlighted", tooltip.showingTooltip);

		if(tooltip.showingTooltip){
			App.PlayUI(AudioCommon.sfx_zmen_ui_power_click);
			TitleTooltip.text = tooltip.skillTitle;
			DescriptionTooltip.text = tooltip.skillDescription;



			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "skill-"+tooltip.index);
		}
	}

	private int GetItemIndex(HeroBasicInfo hb){
		int result = -1;


		for(int i = 0; i < tempCollection.Count; i++){
			
			// Matches on both key and evolve state and returns the first match.
			if(hb.key == tempCollection[i].key && hb.evolve == tempCollection[i].evolve){
				result = i;
				break;
			}

		}

		return result;
	}

	private List<HeroBasicInfo> GetTempCollection(HeroSustance substance) {
		// Filters the full hero collection by substance and keeps the collection's order.
		var tempCollection = new List<HeroBasicInfo> ();
		var tempCollection2 = App.getHeroList ().getHeroCollection ();

		foreach(HeroBasicInfo heroBasicInfo in tempCollection2){

			if(heroBasicInfo.substance == substance){
				tempCollection.Add(heroBasicInfo);
			}

		}



		return tempCollection;
	}

	private void ArrowsHandler() {
		// The left arrow shows only for an index above 0.
		leftArrow.SetActive(indexSelected > 0);
		// Hidden at the last index; with index -1 and a non-empty list it still shows, and
		// stepping right goes to index 0.
		rightArrow.SetActive(indexSelected < (tempCollection.Count - 1));
	}

	// Sets the sprite on the evolve toggle button
	private void SetToggleSprite() {
		// Passes 1 as the last argument when not evolved and 0 when evolved.
		if(!evolved){
			evolveToggle.sprite = Util.getHeroSprite (hb, "ingame",1);
		} else{
			evolveToggle.sprite = Util.getHeroSprite (hb, "ingame",0);
		}
	}


	public void ToggleSprite() {

		App.PlayUI (AudioCommon.ui_select_card);

		// The flag flips before the lookup; Init is called without a list, so the arrows keep
		// walking the previous one.
		evolved = !evolved;
		SetToggleSprite();

		//Cambiamos sprites
		HeroBasicInfo heroBasc = TryGetHeroBasicInfo(hb.key.Split ('-')[0], evolved);
		if (heroBasc != null) {
			Init (heroBasc);
		}

	}

	private HeroBasicInfo TryGetHeroBasicInfo(string key, bool evolved) {
		HeroBasicInfo saveHero = null;
		foreach (HeroBasicInfo heroInfo in collectionManager.heroCollection) {
			// Matches the base key and evolved state; when several heroes match, the last one in
			// the collection wins.
			if (heroInfo.key.Split ('-') [0].CompareTo (key) == 0 && ((heroInfo.evolve > 0) == evolved)) {
				saveHero = heroInfo;
			}
		}

		return saveHero;
	}

	// Function that instantiates and assigns to his parent the stars
	private void FillStars() {
		StarDestroyChildren ();
		// One star per tier. Basic heroes get the silver sprite and evolved ones the evolved
		// sprite; the rest keep the prefab's sprite.
		for (int i=0; i < hb.tier; i++) {
			GameObject star = Instantiate (this._starPrefab);
			Image img = star.GetComponent<Image>();

			// Only replace stars if not basic
			if (hb.basic) {
				img.sprite = this._silverStar;
			} else if (hb.evolve > 0){
				img.sprite = this._evolvedStar;
			}

			star.transform.SetParent(stars.transform, false);

		}
	}
	// Destroy all childrens on the parent star object
	private void StarDestroyChildren() {
		// Clears stars from the previous hero before FillStars adds new ones.
		foreach (Transform child in stars.transform) {
			Destroy (child.gameObject);
		}
	}

	public void MoveTo(int direction){

		// Arrow presses are ignored while a skill tooltip is open.
		if (showTooltip()) {
			return;
		}

		App.PlayUI (AudioCommon.ui_select_card);

		// Direction is an index offset, e.g. index 2 with -1 opens the hero at index 1.
		Init (tempCollection [indexSelected + direction]);
		
	}

	private void disableSkillTooltips(){
		SkillTooltip tooltip;
		foreach (Image skillImage in skills) {
			tooltip = skillImage.gameObject.GetComponent<SkillTooltip>();

			tooltip.highlight.SetActive(false);
			tooltip.animator.SetBool("Highlighted", false);
			// Resetting the flag is what lets Update hide the shared panel.
			tooltip.showingTooltip = false;
		}
	}
}
