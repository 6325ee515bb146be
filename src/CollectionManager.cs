/*
 * Builds the collection screen. At Start it groups heroes from the hero list by substance, shows
 * the owned count and the total, and fills a grid with cards for the selected substance. Substance
 * buttons rebuild the grid through a coroutine that spreads card creation over frames. Clicking a
 * card hides the substance bar and opens CollectionDetailManager with that hero and its substance
 * list. Tutorial checks can block substance switches, card clicks and closing the detail, and
 * SyncUI marks a newly obtained hero as collected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;

public class CollectionManager : MonoBehaviour {

	public CollectionDetailManager collectionDetailManager;
	public GameObject substancesGameObject;
	public Transform content;
	public Text current;
	public Text total;	
	public CollectionSustance[] substances;
	private GameObject _prefabCard;

	/// <summary>
	/// Public because CollectionDetailManager searches it when toggling the evolved state.
	/// </summary>
	public List<HeroBasicInfo> heroCollection;

	private List<CardCollection> cardList;
	/// <summary>
	/// Cards currently in the grid; they are destroyed and rebuilt on each substance switch.
	/// </summary>
	private List<CardCollection> tempCollection;

	private HeroSustance lastSelected;

	Dictionary<HeroSustance, List<HeroBasicInfo>> mSustanceCardDictionary;
	int currentCollection;
	/// <summary>
	/// The setter also writes the owned count to its label.
	/// </summary>
	public int CurrentCollection {
		get {
			return this.currentCollection;
		}
		set {
			this.currentCollection = value;
			this.current.text = this.currentCollection.ToString();
		}
	}

	public void Awake() {
		string _pathCard = "UI/Windows/Collection/Card";
		_prefabCard = VResources.Load<GameObject> (_pathCard);
		cardList = new List<CardCollection>();
		mSustanceCardDictionary = new Dictionary<HeroSustance, List<HeroBasicInfo>> ();
		tempCollection = new List<CardCollection> ();

		foreach (CollectionSustance substance in substances) {
			substance.GetComponent<ButtonEx>().onClick.AddListener(() => {
				SwitchSustance(substance.key);	
			});
		}
		// Hidden only after the button listeners are registered.
		gameObject.SetActive (false);
	}

	public void Start() {

		//Cargamos la coleccion
		heroCollection = App.getHeroList ().getHeroCollection ();
		
		FillCollection ();

		// firstTime skips the click sound and the tutorial check.
		SwitchSustance (HeroSustance.red, true);

	}

	private void FillCollection() {

		int current = 0;

		var tempCollectionRed = new List<HeroBasicInfo>();
		var tempCollectionGreen = new List<HeroBasicInfo>();
		var tempCollectionBlue = new List<HeroBasicInfo>();
		var tempCollectionDark = new List<HeroBasicInfo>();
		var tempCollectionLight = new List<HeroBasicInfo>();

		foreach(HeroBasicInfo heroBasicInfo in heroCollection){

			switch (heroBasicInfo.substance) {
			case HeroSustance.red:
				tempCollectionRed.Add (heroBasicInfo);
				break;
			case HeroSustance.green:
				tempCollectionGreen.Add (heroBasicInfo);
				break;
			case HeroSustance.blue:
				tempCollectionBlue.Add (heroBasicInfo);
				break;
			case HeroSustance.dark:
				tempCollectionDark.Add (heroBasicInfo);
				break;
			case HeroSustance.light:
				tempCollectionLight.Add (heroBasicInfo);
				break;
			default:
				break;
			}

			// Counts owned heroes across all substances, one per matching hero entry.
			if (App.getSaveGame().HaveHero(heroBasicInfo)) {
				current++;
			}	
		}

		// Dictionary.Add throws on a repeated key, so FillCollection must run only once.
		mSustanceCardDictionary.Add (HeroSustance.red, tempCollectionRed);
		mSustanceCardDictionary.Add (HeroSustance.green, tempCollectionGreen);
		mSustanceCardDictionary.Add (HeroSustance.blue, tempCollectionBlue);
		mSustanceCardDictionary.Add (HeroSustance.dark, tempCollectionDark);
		mSustanceCardDictionary.Add (HeroSustance.light, tempCollectionLight);

		CurrentCollection = current;
		int totalCount = tempCollectionRed.Count + tempCollectionGreen.Count + tempCollectionBlue.Count + tempCollectionDark.Count + tempCollectionLight.Count;
		total.text = totalCount.ToString();
	}

	private void OnCardClick(CardCollection card) {
		App.PlayUI(AudioCommon.ui_appear_panel);
		// The click sound plays even when the tutorial rejects the click.
		if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.CollectionCard, card.gameObject)){
			return;
		}

		List<HeroBasicInfo> heroList;
		// The detail view gets this substance's full list to step through; heroList stays null if
		// the substance is missing.
		mSustanceCardDictionary.TryGetValue(card.hb.substance, out heroList);

		substancesGameObject.SetActive (false);
		collectionDetailManager.gameObject.SetActive(true);
		collectionDetailManager.Init(card.hb, heroList);
	}

	public void SyncUI(Core.Class.SaveGame.SavedHeroInfo heroInfo) {
		if (this.tempCollection == null) {
			return;
		}


		foreach (CardCollection item in tempCollection) {
			// Each card matching key and evolve state is marked and adds one to the owned count.
			if(item.hb.key.CompareTo(heroInfo.key) == 0 && item.hb.evolve == heroInfo.evolve) {
				item.Collected = true;
				CurrentCollection += 1;
			}
		}
	}

	public void CloseCollectionDetail() {
		App.PlayUI (AudioCommon.ui_back_click);
		if(!App.getTutorialManager().expectedEvent(TutorialManager.Events.Back,null)){
			return;
		}

		substancesGameObject.SetActive (true);
		collectionDetailManager.gameObject.SetActive (false);
	}

	//Cambio de sustancia y reorganizacion de los heroes
	public void SwitchSustance(HeroSustance substanceKey, bool firstTime = false) {

		if (!firstTime) {
			App.PlayUI (AudioCommon.sfx_shw_ui_general_click);

			//Check for tutorial event
			if(!ExpectedTutorialEvent(substanceKey)){
				return;
			}
		}

		// Selecting the substance already shown does nothing.
		if(substanceKey == lastSelected) {
			return;
		}

		lastSelected = substanceKey;
		for (int i = 0; i < substances.Length; i++) {
			if (substances [i].key == substanceKey) {
				substances [i].icon.color = Color.white;
				substances [i].highlight.SetActive (true);
			} else {
				substances [i].icon.color = Color.gray;
				substances [i].highlight.SetActive (false);
			}
		}

		VResources.TryDeepGC (false);

		// Stops a rebuild still in progress, so two rebuilds never add cards to the grid at once.
		StopAllCoroutines ();
		StartCoroutine (iSwitchSustance (firstTime));
	}

	/// <summary>
	/// Rebuilds the grid for lastSelected in a single frame, after freeing memory; iSwitchSustance
	/// does the same work spread over frames.
	/// </summary>
	private void SwitchSustanceMain() {
		//Liberamos memoria de la antigua sustancia
		VResources.TryDeepGC (false);
		//Borramos las antiguas cartas
		foreach (CardCollection card in tempCollection){
			Destroy(card.gameObject);
		}
		tempCollection.Clear();
		
		List<HeroBasicInfo> heroList;
		if (mSustanceCardDictionary.TryGetValue (lastSelected, out heroList)) {
			foreach (HeroBasicInfo hb in heroList) {
				GameObject card = Instantiate (_prefabCard);

				var cardItem = card.GetComponent<CardCollection> ();
				card.GetComponent<ButtonEx> ().onClick.AddListener (() => {
					OnCardClick (cardItem);
				});

				cardItem.Init (hb);// Inicializamos con el heroBasicInfo
				cardItem.Collected = App.getSaveGame ().HaveHero (hb);// Comprobamos que tenemos el heroe

				// Insertamos en el contenedor, anclándolo y añadimos a la lista de "cartas disponibles"
				card.transform.SetParent(content, false);
				tempCollection.Add (cardItem);
			}
		}
	}


	/// <summary>
	/// Clears the grid, waits a frame, then adds cards; once more than 8 exist it waits 0.01 s
	/// before each further card. With 20 heroes, 9 are created at once and the other 11 one per
	/// wait.
	/// </summary>
	IEnumerator iSwitchSustance(bool firstTime) {
		//Borramos la lista y los cards en escena

		foreach (CardCollection card in tempCollection){
			Destroy(card.gameObject);
		}
		tempCollection.Clear();
		yield return null;

		List<HeroBasicInfo> heroList;
		if (mSustanceCardDictionary.TryGetValue (lastSelected, out heroList)) {
			foreach (HeroBasicInfo hb in heroList ) {
				if (tempCollection.Count > 8) {
					//Peta, asi que con 8 esperamos
					yield return new WaitForSeconds(.01f);
				}
				InitCard(hb);
			}
		}

	}

	/// <summary>
	/// Makes one card, wires its click to open the detail view, marks whether the hero is owned and
	/// adds it to the grid and to tempCollection.
	/// </summary>
	private void InitCard(HeroBasicInfo hb) {
		GameObject card = Instantiate (_prefabCard);
		
		var cardItem = card.GetComponent<CardCollection> ();
		card.GetComponent<ButtonEx> ().onClick.AddListener (() => {
			OnCardClick (cardItem);
		});
		
		cardItem.Init (hb);// Inicializamos con el heroBasicInfo
		cardItem.Collected = App.getSaveGame ().HaveHero (hb);// Comprobamos que tenemos el heroe
		
		// Insertamos en el contenedor, anclándolo y añadimos a la lista de "cartas disponibles"
		card.transform.SetParent(content, false);
		tempCollection.Add (cardItem);
	}

	/// <summary>
	/// Maps the substance to its tutorial event; any other substance returns false and blocks the
	/// switch.
	/// </summary>
	private bool ExpectedTutorialEvent(HeroSustance substance){
		bool result;

		switch (substance) {
		case HeroSustance.red:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.RedSubstance);
			break;
		case HeroSustance.green:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.GreenSubstance);
			break;
		case HeroSustance.blue:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.BlueSubstance);
			break;
		case HeroSustance.dark:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.DarkSubstance);
			break;
		case HeroSustance.light:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.LightSubstance);
			break;
		default:
			result = false;
			break;
		}

		return result;
	}
}
