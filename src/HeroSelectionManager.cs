/*
 * Runs the pre-battle hero selection screen. It builds a list of owned heroes and of friends'
 * heroes, lays out the mission's selection slots and its enemy lineup across top, middle and
 * bottom panels, and sends the chosen lineup over the network to start the battle. InitSetup must
 * run first because it creates the prefabs and the two uid-keyed dictionaries.
 * UpdateSelectionManager then configures one mission: it clears the panels, builds the slots with
 * DisplayHeroLayout, which may refill them from a saved roster, and builds the enemies with
 * FillEnemyLayout. Clicking list entries fills the slot at nextSelection, and
 * SetNextSelectionAvailable recomputes that index after every change. Fight checks energy or
 * tickets and the slots, saves the roster and queries "syncPlayer"; Close resets selection state
 * and reopens the screen the mission came from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Class.Chapters;
using Core.Class.Level;
using Core.Class.Quests;
using Core.Class.SaveGame;
using Core.Class.Heroes;
using Assets.Core.Class.Tower;

public class HeroSelectionManager : MonoBehaviour
{
	[Header("Properties")]
	public AudioClip fightClip;
	/// <summary>
	/// Panels that hold the selection slots; DisplayHeroLayout spreads slots over them by slot
	/// count and ResetLayout empties them.
	/// </summary>
	public Transform heroesTopPanel;
	public Transform heroesMiddlePanel;
	public Transform heroesBottomPanel;
	/// <summary>
	/// Enemy panels filled by FillEnemyLayout; the middle one is scaled to 1.5 for boss and
	/// Atlantis levels and set back to 1 in Close.
	/// </summary>
	public Transform enemiesTopPanel;
	public Transform enemiesMiddlePanel;
	public Transform enemiesBottomPanel;

	/// <summary>
	/// Parent of the HeroSelectionItem list entries; InitSetup clears and refills it, and
	/// FocusHeroes animates its children in sibling order.
	/// </summary>
	public Transform heroContent;

	/// <summary>
	/// Holds the friend entries plus AddFriendsGO and AddFriendsText, which InitSetup keeps when it
	/// clears the other children.
	/// </summary>
	public Transform friendContent;
	public Text friendsDisabled;
	public GameObject friendScroll;
	/// <summary>
	/// Shown only while some friend entry is Used; its friendsTimer label is refreshed once per
	/// second by iUpdateTimer.
	/// </summary>
	public GameObject friendsTimerInfo;
	public Text friendsTimer;
	
	public GameObject AddFriendsGO;
	public GameObject AddFriendsText;
	public Image difficulty;
	public Text chapter;
	public Text mission;
	public Text recommendedLvl;
	public Text energy;
	public Image energyImage;
	public Image scenario;
	public InfoModal infoModal;
	public CharacterInfoModal heroInfoModal;
	public DropInfoModal dropInfoModal;
	/// <summary>
	/// Hidden while an info, drop or help modal is open and shown again by the matching close
	/// method.
	/// </summary>
	public GameObject close;
	public GameObject rewardButton;

	/// <summary>
	/// Opened by Help and closed by CloseSubstanceModal, with an exit animation when it has an
	/// Animator.
	/// </summary>
	public GameObject substanceModal;

	public GameObject mapGroup;
	public GameObject arenaGroup;
	public GameObject specialMissionsManager;
	public GameObject flyingMissionsManager;
	public MapManager mapManager;
	/// <summary>
	/// Upper bound on how many list children FocusHeroes walks; selected entries count toward it
	/// even though they are not animated.
	/// </summary>
	public int heroesAnimationThreshold;
	public Transform progressBarPanel;

	public Transform friendsProgressBarPanel;

	/// <summary>
	/// Locked by InitSetup and unlocked by FillEnemyLayout once enemies are known, so for an online
	/// level it stays locked while the rival's defenders are being fetched.
	/// </summary>
	public ButtonExLocker fightButtonLocker;

	[Header("v1.5.3 EventSpecialList")]
	public GameObject special;
	public GameObject specialContent;
	public Text specialBody;
	public Image specialTemplatePowerup;
	public Image specialTemplateWeakened;

	[Header("Runtime (Debug)")]
	public HeroSelectedItem[] heroesSelected;

	[HideInInspector]
	public bool friendsContentDisabled = false;


	private GameObject _heroPrefab;
	private GameObject _heroSelectedPrefab;
	private GameObject _friendPrefab;

	/// <summary>
	/// Swapped into energyImage when the mission scenario is the online arena.
	/// </summary>
	private Sprite arenaTickets;

	/// <summary>
	/// Index of the first empty slot, or -1 when every slot is filled; clicks place heroes here,
	/// and Close sets it back to 0.
	/// </summary>
	private int nextSelection;
	private int heroSlots;
	/// <summary>
	/// True while a friend's hero occupies a slot; the code allows at most one friend per lineup.
	/// </summary>
	private bool friendSelected = false;
	private ChapterMission _missionInfo;
	/// <summary>
	/// Remembered so that Close can reactivate specialMissionsManager when leaving.
	/// </summary>
	private bool _comesFromXIsland;

	/// <summary>
	/// Hero entries keyed by save-game hero key; friend entries below are keyed by "F" plus the
	/// friend key, so a slot's uid tells which dictionary it came from.
	/// </summary>
	private Dictionary<string, HeroSelectionItem> mHeroSelectionDictionary = null;
	private Dictionary<string, FriendSelectionItem> mFriendSelectionDictionary = null;

	/// <summary>
	/// Set once online enemies have been copied into _missionInfo so a second call does not rebuild
	/// them; Close clears it.
	/// </summary>
	private bool enemiesFilled;

	#region event listeners

	/// <summary>
	/// Loads the item prefabs and rebuilds both lists from the save game, creating fresh
	/// dictionaries each time; every other method that touches the dictionaries or prefabs depends
	/// on this having run first.
	/// </summary>
	public void InitSetup ()
	{
		if (fightButtonLocker) {
			fightButtonLocker.DoLock ();
		}

		//hero instantiation
		_heroPrefab = VResources.Load<GameObject> ("UI/Windows/HeroSelection/HeroSelectionItem");
		_heroSelectedPrefab = VResources.Load<GameObject> ("UI/Windows/HeroSelection/HeroSelectedItem");
		_friendPrefab = VResources.Load<GameObject> ("UI/Windows/HeroSelection/FriendSelectionItem");

		arenaTickets = VResources.Load<Sprite> ("Items/currency/arenaTickets");

		mHeroSelectionDictionary = new Dictionary<string, HeroSelectionItem> ();
		mFriendSelectionDictionary = new Dictionary<string, FriendSelectionItem> ();

		//hero list
		Dictionary<string, SavedHeroInfo> heroes = Core.App.getSaveGame().getSavedHeroesInfo(true);

		//remove children
		foreach (Transform item in heroContent) {
			// Destroy is deferred to the end of the frame, so the old entries are still present
			// while the new ones are added below.
			Destroy (item.gameObject);
		}
		foreach (KeyValuePair<string, SavedHeroInfo> e in heroes) {
			GameObject h = Instantiate (_heroPrefab);
			
			HeroSelectionItem heroItem = h.GetComponent<HeroSelectionItem> ();
			ButtonEx heroBtn = h.GetComponent<ButtonEx> ();
			ButtonProgress heroBtnProgress = heroItem.GetComponent<ButtonProgress> ();

			// While the tutorial is active, every entry's ButtonProgress is disabled.
			if (Core.App.getTutorialManager().isActive()) {
				heroBtnProgress.disabled = true;
			}

			heroBtnProgress.progressPanel = progressBarPanel;
			heroBtnProgress.contentPanel = heroContent;

			heroItem.transform.SetParent (heroContent, false);
			//data init			
			heroItem.Init (e.Key, e.Value);

			// heroItem is a new local on each iteration, so each listener refers to its own entry.
			heroBtn.onClick.AddListener (() => {
				OnHeroClick (heroItem);
			});

			heroItem.name = e.Key;
			heroItem.uid = e.Key;
			// Dictionary.Add throws on a duplicate key; the keys come from one save-game
			// dictionary, so they are unique within this pass.
			mHeroSelectionDictionary.Add (e.Key, heroItem);
		}

		//friend list
		bool friendsEmpty = true;
		Dictionary<string, Friend> friends = Core.App.getSaveGame().getSortedFriends();

		//remove children
		foreach (Transform item in friendContent) {
			// Everything except the two add-friends objects is removed.
			if( item != AddFriendsGO.transform && item != AddFriendsText.transform)
				Destroy (item.gameObject);
		}

		if (friends != null) {
			foreach (KeyValuePair<string, Friend> e in friends) {
                // Friends without a hero get no entry and do not count toward friendsEmpty.
                if (e.Value.hero == null) {
                    continue;
                }

				GameObject h = Instantiate (_friendPrefab);

				FriendSelectionItem friendItem = h.GetComponent<FriendSelectionItem> ();
				ButtonEx friendBtn = h.GetComponent<ButtonEx> ();
				ButtonProgress friendBtnProgress = friendItem.GetComponent<ButtonProgress> ();

				if (Core.App.getTutorialManager().isActive()) {
					friendBtnProgress.disabled = true;
				}

				friendBtnProgress.progressPanel = friendsProgressBarPanel;
				friendBtnProgress.contentPanel = friendContent;

				friendItem.transform.SetParent (friendContent, false);
				//data init			
				friendItem.Init (e.Value);

				friendBtn.onClick.AddListener (() => {
					OnFriendClick (friendItem);
				});

				// The "F" prefix keeps friend uids apart from hero keys when a slot is later
				// clicked.
				friendItem.name = "F" + e.Key;
				friendItem.uid = "F" + e.Key;
				mFriendSelectionDictionary.Add (friendItem.uid, friendItem);
				friendsEmpty = false;
			}
		}
		// Once entries exist, the add-friends objects are moved after them in sibling order.
		if (!friendsEmpty) {
			AddFriendsGO.transform.SetAsLastSibling();
			AddFriendsText.transform.SetAsLastSibling();
		}
		// Both add-friends objects are shown only when no friend entry was created, which includes
		// a null friend list.
		this.AddFriendsGO.SetActive (friendsEmpty);
		this.AddFriendsText.SetActive (friendsEmpty);
	}

	/// <summary>
	/// Inserts one hero entry at the given sibling index, wired the same way as in InitSetup; it
	/// needs InitSetup to have run, and Add throws if the key is already in the dictionary.
	/// </summary>
	public void AddHero(int index, KeyValuePair<string, SavedHeroInfo> info)
	{
		GameObject h = Instantiate (_heroPrefab);
		HeroSelectionItem heroItem = h.GetComponent<HeroSelectionItem> ();
		
		ButtonEx heroBtn = h.GetComponent<ButtonEx> ();
		ButtonProgress heroBtnProgress = heroItem.GetComponent<ButtonProgress> ();

		if (Core.App.getTutorialManager().isActive()) {
			heroBtnProgress.disabled = true;
		}
		
		heroBtnProgress.progressPanel = progressBarPanel;
		heroBtnProgress.contentPanel = heroContent;
		
		heroItem.transform.SetParent (heroContent, false);
		heroItem.transform.SetSiblingIndex (index);
		//data init			
		heroItem.Init (info.Key, info.Value);
		
		heroBtn.onClick.AddListener (() => {
			OnHeroClick (heroItem);
		});
		
		heroItem.name = info.Key;
		heroItem.uid = info.Key;
		mHeroSelectionDictionary.Add (info.Key, heroItem);
	}

	/// <summary>
	/// Configures the screen for one mission. It chooses among event, tower, online arena, Atlantis
	/// and regular handling, then rebuilds the slots and enemies. The rebuild order matters:
	/// ResetLayout, then DisplayHeroLayout, then FillEnemyLayout.
	/// </summary>
	public void UpdateSelectionManager (string chapterTitle, ChapterMission missionInfo, bool xIsland = false, bool isEvent = false)
	{
		// Cleared when the forced help modal opens, which suppresses the pending offers shown at
		// the end.
		bool showMessages = true;
		this._comesFromXIsland = xIsland;
		this._missionInfo = missionInfo;
		UpdateDifficulty (missionInfo.GetKey ());

		chapter.text = chapterTitle + ":";
		mission.text = _missionInfo.GetName ();
		// The grandparent object of the recommended level label is hidden when the mission has no
		// recommended level (0).
		recommendedLvl.transform.parent.parent.gameObject.SetActive(_missionInfo.recommendedLvl != 0);
		recommendedLvl.text = _missionInfo.recommendedLvl.ToString ();
		energy.text = missionInfo.GetEnergy ().ToString ();
	    // Hidden up front; only UpdateSpecialFeatures in the event branch can show it again.
	    if (special)
	    {
	        special.SetActive(false);
	    }
        // if it isn't an event then check for help
		if (!isEvent) {
			SavedMissionInfo info = _missionInfo.GetSavedMissionInfo ();

			// The help modal opens automatically only when the mission key equals the configured
			// forceModalHelp key and the saved mission info exists with zero stars.
			if (Core.App.getGameConfigData ().gameData.forceModalHelp.CompareTo (_missionInfo.GetKey ()) == 0 && 
			    info != null && info.stars == 0) {
				showMessages = false;
				Help ();
			}
		}

        if (isEvent)
        {
            chapter.text = string.Empty;
            mission.text = chapterTitle;

            DisableFriendsContent(true, "friendDisabled");
		    UpdateSpecialFeatures(missionInfo);

			Analytics.send_FTUEMissionInfo(_missionInfo.GetKey(), true, false);
		}
        else if (Core.Util.isLevelTower (missionInfo.GetKey())) {
			DisableFriendsContent (true, "friendDisabled");
            chapter.text = Core.App.T("tower") + ":";
            mission.text = chapterTitle;
			Tower.Data towerInfo = Core.App.getTower ();

			foreach(KeyValuePair<string, HeroSelectionItem> e in mHeroSelectionDictionary) {
				Tower.TowerHeroInfo ht;

				if( towerInfo.heroes != null && towerInfo.heroes.TryGetValue(e.Key, out ht) ) {
					e.Value.HP = Mathf.FloorToInt(ht.hp);
				}
				else {
					e.Value.HP = 100;
				}
			}	
		}
		else if (string.Compare (missionInfo.scenario, Core.Constants.LEVELKEY_ONLINE, true) == 0) {
			DisableFriendsContent (true, "friendDisabled");

			energyImage.sprite = arenaTickets;
			rewardButton.SetActive(false);
			chapter.text = Core.App.T(_missionInfo.GetKey () + "Match") + ":";
			mission.text = chapterTitle;

			Analytics.send_FTUELandMark (Analytics.ftueLandMark.arenaTutorialOverview);
		}
        else if (Core.Util.isLevelAtlantis (missionInfo.GetKey ())) {
			DisableFriendsContent (true,"friendDisabled");
		}
		else {
			// Regular missions let the tutorial progress decide whether friends are available.
			ShowFriends();

			Analytics.send_FTUEMissionInfo(_missionInfo.GetKey(), true, false);
		}

		this.scenario.sprite = VResources.Load<Sprite> ("UI/Windows/Missions/Data/" + missionInfo.scenario);

		// ResetLayout must precede DisplayHeroLayout because both work on the same panels.
		heroSlots = _missionInfo.maxHeroSlots;
		this.ResetLayout ();
		DisplayHeroLayout (heroSlots);
		FillEnemyLayout (_missionInfo);
		
		// nextSelection was set inside DisplayHeroLayout, so the entry animation runs only when
		// some slot is still empty.
		if (nextSelection != -1) {
			StartCoroutine (FocusHeroes ());	
		}
		Core.App.getTutorialManager().showMsg ();

		if (showMessages) {
			Core.App.getSaveGame().showPendingOffers();
		}

		Analytics.Send_Navigation (Analytics.paramScreen.missionOverview, string.Empty);
	}

	/// <summary>
	/// Shows a difficulty icon for history levels. It takes the part of the key before the first
	/// '-', splits that on '_' and reads piece 1: "2" gives Hard, "1" gives Medium, anything else
	/// gives Easy. Trace: a key shaped like "h_2-3" gives "h_2", then "2", then Hard. Other levels,
	/// or an empty first piece, hide the icon.
	/// </summary>
	void UpdateDifficulty (string levelKey)
	{
		if(difficulty == null) {
			return;
		}

		if (!string.IsNullOrEmpty(levelKey) && Core.Util.isLevelHistory(levelKey)) {
			string[] tmpSplit = levelKey.Split('-');
			string tmp = Core.Util.TryGetValue(tmpSplit, 0);

			if ( !string.IsNullOrEmpty(tmp)) {
				string[] tmp2 = tmp.Split('_');
				string diff = Core.Util.TryGetValue(tmp2, 1);

				switch(diff) {
					case "2":
						difficulty.sprite = VResources.Load<Sprite> ("UI/Windows/Map/Data/Dificultad-Hard");
						break;
					case "1":
						difficulty.sprite = VResources.Load<Sprite> ("UI/Windows/Map/Data/Dificultad-Medium");
						break;
					default:
						difficulty.sprite = VResources.Load<Sprite> ("UI/Windows/Map/Data/Dificultad-Easy");
						break;
				}
				difficulty.gameObject.SetActive (true);
				return;
			}
		}
		difficulty.gameObject.SetActive (false);
	}

	/// <summary>
	/// Fills the special panel for event missions whose specialFeatures is set. It creates one icon
	/// per listed hero base, using the base's ".dark" hero definition, and tags matching list
	/// entries with a buff label. Any early return leaves the panel hidden, as
	/// UpdateSelectionManager left it.
	/// </summary>
	void UpdateSpecialFeatures (ChapterMission missionInfo)
	{
		if (special == null) {
			return;
		}

		if (missionInfo == null) {
			return;
		}

		if (missionInfo.specialFeatures == null)
		{
			return;
		}

		SpecialFeaturesType type = missionInfo.specialFeatures.type;


		switch (type) {
            case SpecialFeaturesType.heroesPowerUp:
            case SpecialFeaturesType.heroesWeakened:
	            Debug.LogFormat("SPECIAL FEATURES FOR MISSION FOUND:\n<b>{0}</b>",type.ToString());
	            // Both cases below overwrite these defaults.
	            Image template = specialTemplatePowerup;
	            Color statusColor = Color.white;
	            string statusText = "?";
                switch (type)
                {
                    case SpecialFeaturesType.heroesPowerUp:
                        specialBody.text = Core.App.T("sp_PowerUpInfo");
                        template = specialTemplatePowerup;
                        statusColor = new Color(0f, 1f, 0.21f);
                        statusText = Core.App.T("sp_PowerUp");
                        break;
                    case SpecialFeaturesType.heroesWeakened:
                        specialBody.text = Core.App.T("sp_WeakenedInfo");
                        template = specialTemplateWeakened;
                        statusColor = new Color(0.9f, 0.09f, 0.09f);
                        statusText = Core.App.T("sp_Weakened");
                        break;
                }

	            // Only children named with the "HERO_" prefix, which this method creates, are
	            // removed, so repeated calls do not stack icons.
	            foreach (Transform child in specialContent.transform)
	            {
	                if (child.name.StartsWith("HERO_"))
	                {
	                    Destroy(child.gameObject);
	                }
	            }
	            foreach (string heroBase in missionInfo.specialFeatures.list)
	            {
	                Image specialHero = Instantiate(template);
	                if (specialHero)
	                {
	                    specialHero.transform.SetParent(specialContent.transform, false);
	                    specialHero.name = "HERO_" + heroBase;
                        // Clones are activated explicitly because the templates themselves are
                        // hidden at the end of this method.
                        specialHero.gameObject.SetActive(true);

                        // check for dark version
                        HeroDefinition hero = Core.App.getHeroList()[heroBase + ".dark"];

	                    if (hero != null)
	                    {
	                        specialHero.sprite = hero.getIcon("ingame", 0);
	                    }
	                    else
	                    {
	                        Destroy(specialHero);
	                    }
	                }
	            }
                // update buff status
	            foreach (KeyValuePair<string, HeroSelectionItem> entry in mHeroSelectionDictionary)
	            {
	                HeroSelectionItem heroSelected = entry.Value;
	                if (heroSelected == null)
	                {
	                    continue;
	                }
	                string heroBase = Core.Util.getHeroBase(heroSelected.key);
	                if (missionInfo.specialFeatures.list.Contains(heroBase))
	                {
	                    heroSelected.buffStatus.SetActive(true);
	                    heroSelected.buffText.text = statusText;
	                    heroSelected.buffText.color = Color.black;
	                    heroSelected.buffGradient.vertex2 = Color.white;
	                    heroSelected.buffGradient.vertex1 = statusColor;
	                }
	            }

	            break;
	        // Any other feature type leaves the panel hidden and skips the template and panel
	        // updates below.
	        default:
	            Debug.LogWarning("INVALID SPECIAL FEATURE FOR MISSION:" + missionInfo.GetKey());
	            return; //return without changes
	    }
        specialTemplatePowerup.gameObject.SetActive(false);
	    specialTemplateWeakened.gameObject.SetActive(false);
        special.SetActive(true);
	}

	/// <summary>
	/// Friends stay inactive before the FriendsUnlocked step starts and are enabled after it
	/// completes. While the step is in progress, the runner's validation of that step decides. When
	/// none of these three states holds, nothing changes.
	/// </summary>
	public void ShowFriends() {
		if( Core.App.getTutorialManager().TutorialStepNotStarted(TutorialManager.MainSteps.FriendsUnlocked) ) {
			this.DisableFriendsContent(true, "friendsInactive");
		}
		else if( Core.App.getTutorialManager().TutorialStepCompleted(TutorialManager.MainSteps.FriendsUnlocked) ) {
			this.DisableFriendsContent(false, "friendDisabled");
		}
		else if( Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.FriendsUnlocked) ) {
			if( Core.App.getNetworkManager().GetRunner().isValid(TutorialManager.MainSteps.FriendsUnlocked) ) {
				this.DisableFriendsContent(false, "friendDisabled");
			}
			else {
				this.DisableFriendsContent(true, "friendsInactive");
			}
		}
	}

	/// <summary>
	/// Shows either the disabled message with the given text key or the friend scroll, never both,
	/// and hides the friend timer when disabling.
	/// </summary>
	void DisableFriendsContent(bool disable, string textKey = "friendDisabled")
	{
		if(friendsDisabled.gameObject) {
			friendsDisabled.gameObject.SetActive(disable);
			friendsDisabled.text = Core.App.T(textKey);
		}
		
		if(friendScroll) {
			friendScroll.SetActive(!disable);
		}

		this.CheckTimerFriends (disable);
		friendsContentDisabled = disable;
	}	

	/// <summary>
	/// The timer appears only when friends are enabled and some entry is Used. It counts toward the
	/// nextUseTS of the first Used entry met in dictionary order, and each qualifying call starts a
	/// new iUpdateTimer coroutine.
	/// </summary>
	public void CheckTimerFriends(bool disable) {
		if(friendsTimerInfo == null) {
			return;
		}
		if( disable ) {
			friendsTimerInfo.SetActive (false);
			return;
		}

		if (mFriendSelectionDictionary == null) {
			friendsTimerInfo.SetActive (false);
			return;
		}

		bool used = false;
		int nextUseTS = -1;

		foreach (FriendSelectionItem e in mFriendSelectionDictionary.Values) {
			if(e == null) {
				continue;
			}
			if (e.Used) {
				used = true;
				nextUseTS = e.Friend.nextUseTS;
				break;
			}
		}

		friendsTimerInfo.SetActive (used);
		if (used) {
			StartCoroutine (iUpdateTimer (nextUseTS));
		}
	}

	/// <summary>
	/// Despite its name, the argument is the nextUseTS value from CheckTimerFriends. SecondsTo
	/// returns the remaining time and fills labelTimer; once fewer than one second remains, friends
	/// are reset, the label is written one last time and the loop ends.
	/// </summary>
	public IEnumerator iUpdateTimer( int seconds ) {

		string labelTimer = string.Empty;
		bool active = true;		
		while( active ) {
			long rest = Core.App.getTime().SecondsTo(seconds, ref labelTimer, true);
			
			if( rest < 1 ) {
				active = false;
				this.ResetFriendsTimer();
			}
			// Only the last eight characters of the label are shown; Substring needs the label to
			// be at least eight characters long.
			friendsTimer.text = labelTimer.Substring(labelTimer.Length - 8);

			yield return new WaitForSeconds(1.0f);
		}
		yield return new WaitForSeconds(1.0f);

	}

	/// <summary>
	/// Clears Used on every friend entry so they can be picked again, then hides the timer.
	/// </summary>
	private void ResetFriendsTimer() {
		if (mFriendSelectionDictionary == null) {
			return;
		}
		
		foreach (FriendSelectionItem friend in mFriendSelectionDictionary.Values) {
			if(friend == null) {
				continue;
			}
			friend.Used = false;
		}
		friendsTimerInfo.SetActive (false);
	}

	/// <summary>
	/// Collects each panel's children into a list before destroying them, so no transform is
	/// changed while it is being enumerated; because Destroy is deferred, the old objects remain
	/// until the frame ends.
	/// </summary>
	void ResetLayout ()
	{
		var destroySequence = new List<GameObject>();

		foreach (Transform child in heroesTopPanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy(child));
		destroySequence.Clear();

		foreach (Transform child in heroesMiddlePanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy(child));
		destroySequence.Clear();

		foreach (Transform child in heroesBottomPanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy(child));
		destroySequence.Clear();

		foreach (Transform child in enemiesTopPanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy(child));
		destroySequence.Clear();

		foreach (Transform child in enemiesMiddlePanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy(child));
		destroySequence.Clear();

		foreach (Transform child in enemiesBottomPanel)
		{
			destroySequence.Add(child.gameObject);
		}
		destroySequence.ForEach(child => Destroy (child));
	}

	/// <summary>
	/// Creates heroSlots empty slot objects and places them by count. With 2, both go in the
	/// middle. With 3, one goes top and two bottom. With 4, the order is top, middle, middle,
	/// bottom. With 5, two go top and three bottom. Any other count creates no slot objects. Every
	/// slot starts non-interactable with progress disabled until a hero fills it.
	/// </summary>
	public void DisplayHeroLayout (int heroSlots)
	{

		heroesSelected = new HeroSelectedItem[heroSlots];

		switch (heroSlots) {
			case 2:
				for (int i = 0; i < heroSlots; i++) {
					GameObject h = Instantiate (_heroSelectedPrefab);
					HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();

					ButtonEx btn = h.GetComponent<ButtonEx> ();
					ButtonProgress progress = h.GetComponent<ButtonProgress>();

					item.transform.SetParent (heroesMiddlePanel, false);

					btn.onClick.AddListener (() => {
						OnSelectedHeroClick (item);
					});
					item.name = i.ToString ();
					heroesSelected [i] = item;
					btn.interactable = false;
					progress.disabled = true;
				}
				break;
			case 3:
				for (int i = 0; i < heroSlots; i++) {
					GameObject h = Instantiate (_heroSelectedPrefab);
					HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();
					ButtonEx btn = h.GetComponent<ButtonEx> ();
					ButtonProgress progress = h.GetComponent<ButtonProgress>();

					btn.onClick.AddListener (() => {
						OnSelectedHeroClick (item);
					});
					item.name = i.ToString ();
					heroesSelected [i] = item;

					if (i == 0) {
						item.transform.SetParent (heroesTopPanel, false);
					} else {
						item.transform.SetParent (heroesBottomPanel, false);
					}
					btn.interactable = false;
					progress.disabled = true;
				}

				break;
			case 4:
				for (int i = 0; i < heroSlots; i++) {
					GameObject h = Instantiate (_heroSelectedPrefab);
					HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();
					ButtonEx btn = h.GetComponent<ButtonEx> ();
					btn.onClick.AddListener (() => {
						OnSelectedHeroClick (item);
					});
					ButtonProgress progress = h.GetComponent<ButtonProgress>();

					item.name = i.ToString ();
					heroesSelected [i] = item;
					if (i == 0) {

						item.transform.SetParent (heroesTopPanel, false);

					} else if (i == 1) {

						item.transform.SetParent (heroesMiddlePanel, false);
						// This extra prefab is a non-clickable filler with its icon hidden; it is
						// not stored in heroesSelected and sits between slots 1 and 2 in the
						// middle panel.
						GameObject hero4 = Instantiate (_heroSelectedPrefab);
						HeroSelectedItem item4 = hero4.GetComponent<HeroSelectedItem> ();
						item4.selected.SetActive (true);
						item4.nonSelected.SetActive (false);
						item4.icon.gameObject.SetActive (false);
						item4.sustance.gameObject.SetActive (false);
						item4.transform.SetParent (heroesMiddlePanel, false);
						item4.touchArea.raycastTarget = false;
						
					} else if (i == 2) {
						
						item.transform.SetParent (heroesMiddlePanel, false);
					} else {

						item.transform.SetParent (heroesBottomPanel, false);
					}
					btn.interactable = false;
					progress.disabled = true;
				}
				break;
			case 5:
				for (int i = 0; i < heroSlots; i++) {
					GameObject h = Instantiate (_heroSelectedPrefab);
					HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();
					ButtonEx btn = h.GetComponent<ButtonEx> ();
					ButtonProgress progress = h.GetComponent<ButtonProgress>();
					btn.onClick.AddListener (() => {
						OnSelectedHeroClick (item);
					});
					item.name = i.ToString ();
					heroesSelected [i] = item;
					if (i < 2) {
						item.transform.SetParent (heroesTopPanel, false);
					} else {
						item.transform.SetParent (heroesBottomPanel, false);
					}
					btn.interactable = false;
					progress.disabled = true;
				}
				break;
			default:
				break;
		}

		// Tower levels never prefill from the saved roster.
		if (!Core.Util.isLevelTower (_missionInfo.GetKey())) {
			InitRoster ();
		}
		SetNextSelectionAvailable ();
	}

	/// <summary>
	/// Refills the slots from the roster saved by Fight for this mission key and slot count. This
	/// is skipped while any of three tutorial steps is in progress and validated by the runner.
	/// Roster index i fills slot i; null entries and uids not found in mHeroSelectionDictionary
	/// leave their slot empty.
	/// </summary>
	void InitRoster() {
		TutorialManager tutorial = Core.App.getTutorialManager();
		Core.Runner runnerAsset = Core.App.getNetworkManager().GetRunner();
		if( !tutorial || !runnerAsset ) {
			return;
		}

		if( tutorial.TutorialStepInProgress(TutorialManager.MainSteps.RewardsHeroSelection) 
			&& runnerAsset.isValid(TutorialManager.MainSteps.RewardsHeroSelection) ) {
			return;
		}

		if( tutorial.TutorialStepInProgress(TutorialManager.MainSteps.HeroSelectionThirdMission) 
			&& runnerAsset.isValid(TutorialManager.MainSteps.HeroSelectionThirdMission) ) {
			return;
		}

		if( tutorial.TutorialStepInProgress(TutorialManager.MainSteps.FriendsUnlocked) 
			&& runnerAsset.isValid(TutorialManager.MainSteps.FriendsUnlocked) ) {
			return;
		}

		List<HeroBasicInfo> roster = GetRoster ();
		if (roster == null) {
			return;
		}

		for (int i = 0; i < roster.Count; i++) {
			if(roster[i] == null) {
				continue;
			}

			HeroSelectionItem heroItem;
			mHeroSelectionDictionary.TryGetValue (roster[i].uid, out heroItem);
			if (heroItem == null) {
				continue;
			}

			heroesSelected [i].Init (heroItem);
			heroesSelected[i].GetComponent<ButtonEx>().interactable = true;
			// Long-press progress on a filled slot stays disabled during the tutorial, as it does
			// in OnHeroClick.
			if (!Core.App.getTutorialManager().isActive()) {
				heroesSelected [i].GetComponent<ButtonProgress> ().disabled = false;
			}
			heroItem.Selected = true;
			heroItem.highlight.SetActive (true);
			heroItem.selectedPosition = i;
		}
	}

	/// <summary>
	/// Returns a list parallel to the saved uids, with null wherever a uid is empty, unknown to the
	/// save game or fails Create, so later heroes keep their positions: saved [a, "", b] gives
	/// [infoA, null, infoB], placing b in slot 2. It returns null only when settings have no
	/// roster.
	/// </summary>
	List<HeroBasicInfo> GetRoster() {

		List<string> uids = Core.App.getSettings ().GetRoster (_missionInfo.GetKey (), heroSlots);
		List<HeroBasicInfo> roster = new List<HeroBasicInfo> ();

		if (uids == null) {
			return null;
		}
		foreach (string uid in uids) {
			if(string.IsNullOrEmpty(uid)) {
				roster.Add(null);
				continue;
			}

			SavedHeroInfo hero = Core.App.getSaveGame ().getSavedHeroInfo (uid);
			if(hero == null) {
				roster.Add(null);
				continue;
			}

			HeroBasicInfo basicInfo = new HeroBasicInfo ();
			if (!basicInfo.Create (hero, uid)) {
				roster.Add (null);
				continue;
			}
			roster.Add (basicInfo);
		}
		return roster;
	}

	/// <summary>
	/// Only while the FriendsUnlocked step is in progress and validated, empties every slot held by
	/// a list hero; a friend in a slot is left in place.
	/// </summary>
	public void ResetRoster()
	{

		TutorialManager tutorial = Core.App.getTutorialManager();
		Core.Runner runnerAsset = Core.App.getNetworkManager().GetRunner();
		if( !tutorial || !runnerAsset ) {
			return;
		}

		if( tutorial.TutorialStepInProgress(TutorialManager.MainSteps.FriendsUnlocked) 
			&& runnerAsset.isValid(TutorialManager.MainSteps.FriendsUnlocked) ) {

			foreach( KeyValuePair<string, HeroSelectionItem> hero in mHeroSelectionDictionary )
			{
				if(hero.Value.Selected) {
					heroesSelected[hero.Value.selectedPosition].Deselect();
					hero.Value.Selected = false;
					hero.Value.highlight.SetActive(false);
				}
			}
			SetNextSelectionAvailable ();
		}
	}

	/// <summary>
	/// Builds the enemy side for the mission. Online levels first need the rival's defenders: a
	/// missing rivalID, a rivalID different from _missionInfo's, or enemies already filled all
	/// return early. An empty enemy list sends a getRivalDefenders query and returns with the fight
	/// button still locked.
	/// </summary>
	public void FillEnemyLayout (ChapterMission mission)
	{
		if (Core.Util.isLevelOnline (mission.GetKey())) {
			
			if( mission.rivalID == null )
				return;

			// From UpdateSelectionManager the argument is _missionInfo itself, so the IDs match
			// and only enemiesFilled can stop a second fill.
			if ( mission.rivalID.CompareTo(_missionInfo.rivalID) != 0 ||
				(mission.rivalID.CompareTo(_missionInfo.rivalID) == 0 &&
				 enemiesFilled)) {
				return;
			}

			if (mission.CountEnemies () == 0) {
				Debug.Log ("Mision incompleta. Pidiendo info extra");
				Dictionary<string, object> data = new Dictionary<string, object> ();
				data.Add ("command", "getRivalDefenders");
				data.Add ("params", mission.rivalID);
				Core.App.getNetworkManager().queryEvent ("ArenaManager", data, "getRivalDefenders", 25.0f);
				return;
			}
			// Enemies are copied into _missionInfo because Fight generates the level from
			// _missionInfo.
			_missionInfo.enemies = mission.enemies;
			enemiesFilled = true;
		}
		if (fightButtonLocker) {
			fightButtonLocker.DoUnlock();
		}

		// Atlantis levels show a single fixed portrait with no click handler in place of the enemy
		// list.
		if (Core.Util.isLevelAtlantis (mission.GetKey())) {
			GameObject h = Instantiate (_heroSelectedPrefab);
			HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();
			ButtonProgress progress = h.GetComponent<ButtonProgress>();
			progress.disabled = true;
			
			item.icon.sprite = VResources.Load<Sprite> ("UI/Windows/HeroSelection/zetto");
			item.selected.SetActive (true);
			item.nonSelected.SetActive (false);
			item.sustance.gameObject.SetActive (false);

			enemiesMiddlePanel.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
			item.transform.SetParent (enemiesMiddlePanel, false);
		}
		else if (mission.hasBoss()) {
			GameObject h = Instantiate (_heroSelectedPrefab);
			HeroSelectedItem item = h.GetComponent<HeroSelectedItem> ();
			ButtonEx btn = h.GetComponent<ButtonEx> ();
			ButtonProgress progress = h.GetComponent<ButtonProgress>();
			progress.disabled = true;
			
			btn.onClick.AddListener (() => {
				OnClickEnemy (item);
			});

			item.Init (mission.enemies [0]);
			enemiesMiddlePanel.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
			item.transform.SetParent (enemiesMiddlePanel, false);

		} else {
			
			// The enemy layout mirrors the slot layout in DisplayHeroLayout; counts outside 1 to 5
			// place no enemies.
			int length = mission.enemies.Length;

			switch (length) {
				case 1:
				case 2:
					for (int i = 0; i < length; i++) {
						GameObject h = Instantiate (_heroSelectedPrefab);
						HeroSelectedItem itemScript = h.GetComponent<HeroSelectedItem> ();
						itemScript.Init (mission.enemies [i]);
						ButtonEx btn = h.GetComponent<ButtonEx> ();
						ButtonProgress progress = h.GetComponent<ButtonProgress>();
						progress.disabled = true;
						btn.onClick.AddListener (() => {
							OnClickEnemy (itemScript);
						});

						itemScript.transform.SetParent (enemiesMiddlePanel, false);
					}
					break;
				case 3:
					for (int i = 0; i < length; i++) {
						GameObject h = Instantiate (_heroSelectedPrefab);
						HeroSelectedItem itemScript = h.GetComponent<HeroSelectedItem> ();
						itemScript.Init (mission.enemies [i]);
						ButtonEx btn = h.GetComponent<ButtonEx> ();
						ButtonProgress progress = h.GetComponent<ButtonProgress>();
						progress.disabled = true;
						btn.onClick.AddListener (() => {
							OnClickEnemy (itemScript);
						});

						if (i == 0) {
							itemScript.transform.SetParent (enemiesTopPanel, false);
						} else {
							itemScript.transform.SetParent (enemiesBottomPanel, false);
						}
					}
					break;
				case 4:
					for (int i = 0; i < length; i++) {
						GameObject h = Instantiate (_heroSelectedPrefab);
						HeroSelectedItem itemScript = h.GetComponent<HeroSelectedItem> ();
						itemScript.Init (mission.enemies [i]);

						// Tower enemies take their HP from the tower state by position i, floored,
						// and default to 100 when it has no entry for that position.
						if (Core.Util.isLevelTower (mission.GetKey ())) {
							itemScript.HP = 100;
							Tower.Data towerInfo = Core.App.getTower ();
							if(towerInfo.enemies != null) {
								Tower.TowerHeroInfo ht = Core.Util.TryGetValue(towerInfo.enemies, i);
								if(ht != null) {
									itemScript.HP = Mathf.FloorToInt(ht.hp);
								}
							}
						}

						ButtonEx btn = h.GetComponent<ButtonEx> ();
						ButtonProgress progress = h.GetComponent<ButtonProgress>();
						progress.disabled = true;
						btn.onClick.AddListener (() => {
							OnClickEnemy (itemScript);
						});

						if (i == 0) {

							itemScript.transform.SetParent (enemiesTopPanel, false);

						} else if (i == 1) {

							itemScript.transform.SetParent (enemiesMiddlePanel, false);
							// The same non-clickable filler used for four hero slots, placed
							// between enemies 1 and 2.
							GameObject enemy = Instantiate (_heroSelectedPrefab);
							HeroSelectedItem item = enemy.GetComponent<HeroSelectedItem> ();
							item.selected.SetActive (true);
							item.sustance.gameObject.SetActive (false);
							item.touchArea.raycastTarget = false;
							item.nonSelected.SetActive (false);
							item.icon.gameObject.SetActive (false);
							item.transform.SetParent (enemiesMiddlePanel, false);

						} else if (i == 2) {

							itemScript.transform.SetParent (enemiesMiddlePanel, false);

						} else {

							itemScript.transform.SetParent (enemiesBottomPanel, false);
						}
					}
					break;
				case 5:
					for (int i = 0; i < length; i++) {
						GameObject h = Instantiate (_heroSelectedPrefab);
						HeroSelectedItem itemScript = h.GetComponent<HeroSelectedItem> ();
						itemScript.Init (mission.enemies [i]);
						ButtonEx btn = h.GetComponent<ButtonEx> ();
						ButtonProgress progress = h.GetComponent<ButtonProgress>();
						progress.disabled = true;
						btn.onClick.AddListener (() => {
							OnClickEnemy (itemScript);
						});

						if (i < 2) {
							itemScript.transform.SetParent (enemiesTopPanel, false);
						} else {
							itemScript.transform.SetParent (enemiesBottomPanel, false);
						}
					}
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// After 0.1 s, triggers "Entering" on unselected list entries among the first
	/// heroesAnimationThreshold children, 0.04 s apart. With a threshold of 6 and 2 selected among
	/// the first 6, four entries animate over about 0.16 s. Every child of heroContent is expected
	/// to carry a HeroSelectionItem.
	/// </summary>
	IEnumerator FocusHeroes ()
	{
		yield return new WaitForSeconds (0.1f);
		int elements = 0;
		
		foreach (Transform t in heroContent) {	
			if (elements < heroesAnimationThreshold) {
				elements++;
				HeroSelectionItem item = t.GetComponent<HeroSelectionItem> ();
				if (!item.Selected) {
					item.animator.SetTrigger ("Entering");	
					yield return new WaitForSeconds (0.04f);
				}
			}
		}
	}

	#endregion


	/// <summary>
	/// Clicking a filled slot empties it. The "F" uid prefix picks the friend or hero dictionary;
	/// for a friend, friendSelected is cleared and the other friends lose the hard disable that
	/// OnFriendClick set.
	/// </summary>
	void OnSelectedHeroClick (HeroSelectedItem item)
	{	
		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.HeroSelected)) {//tutorial filter
			// An active nonSelected object marks an empty slot, so clicks on empty slots do
			// nothing.
			if (!item.nonSelected.activeInHierarchy) {
				Core.App.PlayUI (Core.AudioCommon.sfx_shw_ui_close_click, 0);
				if (item.uid.StartsWith ("F")) {
					friendSelected = false;
					FriendSelectionItem friend;
					mFriendSelectionDictionary.TryGetValue (item.uid, out friend);
					if (friend != null) {
						friend.Selected = false;
						friend.highlight.SetActive (false);
						friend.animator.SetTrigger ("Entering");
					}
					DisableFriends (false, false);
				} else {
					HeroSelectionItem hero;
					mHeroSelectionDictionary.TryGetValue (item.uid, out hero);
					if (hero != null) {
						hero.Selected = false;
						hero.highlight.SetActive (false);
						hero.animator.SetTrigger ("Entering");
					}
				}
				item.Deselect ();
				SetNextSelectionAvailable ();
			}			
		}
	}

	/// <summary>
	/// Shows the info modal for a filled slot; the close button stays hidden until
	/// CloseCharacterInfoModal.
	/// </summary>
	public void OnSelectedHeroLongPress (HeroSelectedItem item)
	{
		if (!item.nonSelected.activeInHierarchy) {
			Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);
			close.SetActive (false);
			heroInfoModal.gameObject.SetActive (true);
			heroInfoModal.Init (item.heroInfo);			
		}		
	}

	void OnClickEnemy (HeroSelectedItem item)
	{
		// The sound plays even when the tutorial does not expect this event; the modal opens only
		// when it does.
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);

		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Enemy)) {
			close.SetActive (false);
			heroInfoModal.gameObject.SetActive (true);
			heroInfoModal.Init (item.heroInfo);
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "enemy-" + item.heroInfo.key);
		}
	}

	/// <summary>
	/// Toggles a list hero. A selected hero leaves its slot; an unselected one fills slot
	/// nextSelection when one is free. Dead heroes are ignored. A basic hero first asks for
	/// confirmation, and "yes" calls back with checkConditions false to skip that question.
	/// </summary>
	public void OnHeroClick (HeroSelectionItem item, bool checkConditions = true)
	{
		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Hero, item.gameObject)) {//tutorial filter
			if (item.Selected) {
				Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_close_click, 0);
				heroesSelected [item.selectedPosition].Deselect ();
				item.Selected = false;
				item.highlight.SetActive (false);
				SetNextSelectionAvailable ();
			} else if (nextSelection != -1) {
				if(item.dead && item.dead.activeInHierarchy) {
					return;
				}
				// Clicking an unselected hero while all slots are full reaches neither branch and
				// does nothing.
				if (checkConditions && item.heroInfo != null && item.heroInfo.basic) {
					string gaValue = "hero-" + item.heroInfo.key;
					
					Core.App.ShowModalPanel(Core.App.T ("badHeroesTitle"),Core.App.T ("badHeroes"), Core.App.T ("yes"), () => {
							OnHeroClick (item, false);
						} , Core.App.T ("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, gaValue, "cancel");
					return;
				}
				Core.App.PlayUI(Core.AudioCommon.sfx_zmen_ui_card_particle, 0);
				heroesSelected [nextSelection].particle.SetActive(true);
				heroesSelected [nextSelection].Init (item);
				heroesSelected [nextSelection].animator.SetTrigger ("Selected");
				heroesSelected [nextSelection].GetComponent<ButtonEx>().interactable = true;
				if (!Core.App.getTutorialManager().isActive()) {
					heroesSelected [nextSelection].GetComponent<ButtonProgress> ().disabled = false;
				}
				item.Selected = true;
				item.highlight.SetActive (true);
				item.selectedPosition = nextSelection;
				SetNextSelectionAvailable ();
			}
		}
	}

	/// <summary>
	/// Unlike enemy and slot clicks, this opens the modal without any tutorial event check.
	/// </summary>
	public void OnHeroLongPress (HeroSelectionItem item)
	{
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);
		item.GetComponent<ButtonEx> ().firedLongPress = false;
		close.SetActive (false);
		heroInfoModal.gameObject.SetActive (true);
		heroInfoModal.Init (item.heroInfo);
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "hero-" + item.key);
	}

	public void OnFriendLongPress (FriendSelectionItem item)
	{
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);
		item.GetComponent<ButtonEx> ().firedLongPress = false;
		close.SetActive (false);
		heroInfoModal.gameObject.SetActive (true);
		heroInfoModal.Init (item.heroInfo);
		
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "hero-" + item.key);
	}

	/// <summary>
	/// Picks the first empty slot as nextSelection and sets its "NextSelection" animator flag,
	/// clearing the flag on every other slot. With slot 0 filled and slots 1 and 2 empty,
	/// nextSelection is 1 and slot 2's flag is false. It reads activeInHierarchy, so it needs the
	/// screen to be active.
	/// </summary>
	void SetNextSelectionAvailable ()
	{
		bool found = false;
		for (int i = 0; i < heroesSelected.Length; i++) {
			if (heroesSelected [i].nonSelected.activeInHierarchy && !found) {
				nextSelection = i;
				// The bool is set only when that state is not already playing.
				if (!heroesSelected [i].animator.GetCurrentAnimatorStateInfo (0).IsName ("NextSelection")) {
					heroesSelected [i].animator.SetBool ("NextSelection", true);
				}				
				found = true;
			} else {
				heroesSelected [i].animator.SetBool ("NextSelection", false);
			}
		}
		
		if (!found) {
			nextSelection = -1;
		}

		// When full, unselected friends are soft-disabled, unless a friend is already placed, in
		// which case OnFriendClick's hard disable is kept.
		if( !friendSelected )
			this.DisableFriends (!found);

		this.DisableHeroes (!found);
	}

	/// <summary>
	/// Selected entries are skipped so they stay clickable for deselection.
	/// </summary>
	void DisableHeroes (bool disable)
	{
		foreach (KeyValuePair<string, HeroSelectionItem> hero in mHeroSelectionDictionary)
		{
			if (!hero.Value.Selected)
				hero.Value.Disabled = disable;
		}
	}

	/// <summary>
	/// Selected, Used and Locked friends are left alone; softDisabled chooses between the
	/// SoftDisabled and Disabled flags.
	/// </summary>
	void DisableFriends (bool disable, bool softDisabled = true)
	{
		foreach (KeyValuePair<string, FriendSelectionItem> friend in mFriendSelectionDictionary)
		{
			if (!friend.Value.Selected && !friend.Value.Used && !friend.Value.Locked) {
				if (softDisabled) {
					friend.Value.SoftDisabled = disable;
				} else {
					friend.Value.Disabled = disable;
				}
			}
		}
	}

	/// <summary>
	/// True when no slot holds a non-friend hero, so a lineup of only a friend counts as empty.
	/// </summary>
	bool NoHeroesSelected ()
	{
		bool res = true;
		for (int i = 0; i < heroesSelected.Length; i++) {
			if (heroesSelected [i].selected.activeInHierarchy && !heroesSelected[i].Friend) {
				res = false;
				break;
			}
		}
		
		return res;
	}
	
	bool EmptyHeroSlots ()
	{
		bool res = false;
		for (int i = 0; i < heroesSelected.Length; i++) {
			if (heroesSelected [i].nonSelected.activeInHierarchy) {
				res = true;
				break;
			}
		}
		
		return res;
	}
	
	/// <summary>
	/// Finds the first filled slot with a basic hero and writes "hero-" plus its key into item as
	/// the analytics label for the confirmation modal; otherwise it returns false and leaves item
	/// unchanged.
	/// </summary>
	bool BadHeroes (ref string item)
	{

		bool res = false;
		for (int i = 0; i < heroesSelected.Length; i++) {
			if (heroesSelected [i].selected.activeInHierarchy && heroesSelected[i].heroInfo != null && heroesSelected[i].heroInfo.basic) {
				item = "hero-" + heroesSelected [i].heroInfo.key;
				return true;
			}
		}
		
		return res;
	}

	/// <summary>
	/// Checks run in this order: locked friend, used friend, deselect, place in the free slot, then
	/// the full-lineup message. Placing a friend sets friendSelected and hard-disables the other
	/// friends so a second friend cannot be added.
	/// </summary>
	void OnFriendClick(FriendSelectionItem item) {

		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Friend, item.gameObject)) {//tutorial filter
			if(item.Locked) {
				Core.App.ShowModalPanel (Core.App.T ("error"),Core.App.T ("friendLocked").Replace("{level}", item.unlockLvl.ToString()).Replace("{friend}", item.friendName.text), Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty);
				return;
			}
			if(item.Used) {
				Core.App.ShowModalPanel (Core.App.T ("error"),Core.App.T ("friendUsed").Replace("{friend}", item.friendName.text), Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty);
				return;
			}

			if (item.Selected) {
				Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_close_click, 0);
				heroesSelected [item.selectedPosition].Deselect ();
				item.Selected = false;
				item.highlight.SetActive (false);

				friendSelected = false;
				DisableFriends (false, false);
				SetNextSelectionAvailable ();
			} else if (nextSelection != -1) {
				if(friendSelected) {
					Core.App.ShowModalPanel (Core.App.T ("error"),Core.App.T ("friendCap"), Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty);
					return;
				}
				Core.App.PlayUI(Core.AudioCommon.sfx_zmen_ui_card_particle, 0);
				
				friendSelected = true;
				heroesSelected [nextSelection].particle.SetActive(true);
				heroesSelected [nextSelection].Init (item);
				heroesSelected [nextSelection].animator.SetTrigger ("Selected");
				heroesSelected [nextSelection].GetComponent<ButtonEx>().interactable = true;
				if (!Core.App.getTutorialManager().isActive()) {
					heroesSelected [nextSelection].GetComponent<ButtonProgress> ().disabled = false;
				}
				item.Selected = true;
				item.highlight.SetActive (true);
				item.selectedPosition = nextSelection;
				
				DisableFriends(true, false);
				// Since friendSelected is now true, SetNextSelectionAvailable leaves the friend
				// disable states as set here.
				SetNextSelectionAvailable ();
			} else {
				// Chooses the message by whether the refusal came from the friend cap or from full
				// slots.
				if(friendSelected) {
					Core.App.ShowModalPanel (Core.App.T ("error"),Core.App.T ("friendCap"), Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty);
				}
				else {
					Core.App.ShowModalPanel (Core.App.T ("error"),Core.App.T ("friendWithMaxHeroes").Replace("{friend}", item.friendName.text), Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty);
				}
			}			
		}
	}

	/// <summary>
	/// True when at least one friend entry is neither Locked nor Used.
	/// </summary>
	public bool friendsActive() {
		if (mFriendSelectionDictionary == null) {
			return false;
		}
		if(mFriendSelectionDictionary.Count == 0) {
			return false;
		}
		foreach (FriendSelectionItem e in mFriendSelectionDictionary.Values) {
			if(!e.Locked && !e.Used) {
				return true;
			}
		}
		return false;
	}

	public void OpenFriendScreen() {
		if (Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Friends)) {
			Core.App.ShowModalPanel (Core.App.T ("friends"), Core.App.T ("comingSoon"), Core.ModalPanelManager.Avatar.WORKER, string.Empty);
		}
	}

	/// <summary>
	/// Starts the battle, or shows the first failing check. The checks run in this order: arena
	/// tickets (online scenario) or energy (all others), no non-friend hero, an empty slot, a basic
	/// hero. The empty-slot and basic-hero modals can answer "yes" by calling Fight(false), which
	/// skips every check, including energy.
	/// </summary>
	public void Fight (bool checkConditions)
	{
		// Does nothing while a scene is loading, but only when mapManager is assigned.
		if(mapManager && Core.App.loadingScene) {
			return;
		}

		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Battle)) {//tutorial filter
			// The level is generated and shared before the checks, so it is set even when a check
			// fails.
			LevelSetup level = _missionInfo.GenerateEnemies(_missionInfo.GetKey(), _missionInfo.maxHeroSlots);
			Core.App.SetSharedLevelData(level);

			bool check = true;
			
			if (checkConditions) {
				string gaValue = string.Empty;
				// Tickets are compared against the energy field, while the energy check below uses
				// GetEnergy().
				if (string.Compare (_missionInfo.scenario, Core.Constants.LEVELKEY_ONLINE, true) == 0 && Core.App.getSaveGame().getArenaTickets() < _missionInfo.energy) {
					Core.App.ShowModalPanel(Core.App.T ("error"),Core.App.T ("rechargeArenaTickets"),
						Core.App.T ("ok"), () => {ShopManager.Open("arenaTickets_recharge", true);},
						Core.App.T ("no"), null,
						Core.ModalPanelManager.Avatar.COLONELERROR, "arenaTickets", "ok");
					check = false;

				} else if (string.Compare (_missionInfo.scenario, Core.Constants.LEVELKEY_ONLINE, true) != 0 && Core.App.getSaveGame().getEnergy() < _missionInfo.GetEnergy()) {
					Core.App.ShowModalPanel(Core.App.T ("error"),Core.App.T ("rechargeEnergy"),
						Core.App.T ("ok"), () => {ShopManager.Open("energy_recharge", true);},
						Core.App.T ("no"), null,
						Core.ModalPanelManager.Avatar.COLONELERROR, "energy", "ok");
					check = false;
				
				} else if (NoHeroesSelected ()) {
					Core.App.ShowModalPanel(Core.App.T ("battle"), Core.App.T ("noHeroesSelected"),
						Core.App.T ("ok"), () => {
							StartCoroutine (FocusHeroes ());
						},
						Core.ModalPanelManager.Avatar.COLONEL);
					check = false;
				
				} else if (EmptyHeroSlots ()) {
					Core.App.ShowModalPanel(Core.App.T ("battle"), Core.App.T ("emptyHeroSlots"),
						Core.App.T ("yes"), () => {
							Fight (false);
						} ,
						Core.App.T ("no"), () => {
							StartCoroutine (FocusHeroes ());
						},
						Core.ModalPanelManager.Avatar.COLONELERROR, string.Empty, "cancel");
					check = false;
				
				} else if (BadHeroes (ref gaValue)) {
					Core.App.ShowModalPanel(Core.App.T ("badHeroesTitle"), Core.App.T ("badHeroes"),
						Core.App.T ("yes"), () => {
							Fight (false);
						},
						Core.App.T ("no"), null,
						Core.ModalPanelManager.Avatar.COLONELERROR, gaValue, "cancel");
					check = false;
				}
			}
			
			if (check) {
				Core.App.PlayUI (fightClip, 0, false);

				if( Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.HeroSelectionBackToBattle) ) {
					Core.App.getTutorialManager().SetStatus(TutorialManager.MainSteps.BackToBattleConfirm, true, false, true);

					Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondMissionBattle);
				}

				// heroesId keeps one entry per slot, with null for empty slots, so InitRoster can
				// restore positions; friend slots are also added to the level and the roster.
				List<string> heroesId = new List<string>();
				
				for (int i = 0; i < heroesSelected.Length; i++) {
					if (heroesSelected [i].selected.activeInHierarchy) {
						level.AddHero(heroesSelected [i].uid);
						heroesId.Add(heroesSelected [i].uid);						
					}
					else {
						heroesId.Add(null);
					}
				}

				// Saved under the same mission key and slot count that InitRoster reads through
				// GetRoster.
				Core.App.getSettings ().SetRoster (_missionInfo.GetKey (), heroSlots, heroesId);

				Dictionary<string, object> data = new Dictionary<string, object>();
				string levelKey = _missionInfo.GetKey();
				data ["levelEnter"] = levelKey;
				// Online and revenge keys match case-insensitively and send both rivalID and
				// arenaMatchID; the NPC key match is case-sensitive and sends only rivalID.
				if( string.Compare(levelKey, Core.Constants.LEVELKEY_ONLINE, true) == 0 || 	string.Compare(levelKey, Core.Constants.LEVELKEY_ONLINE_REVENGE, true) == 0 ) {
					data ["rivalID"] = _missionInfo.rivalID;
					data ["arenaMatchID"] = _missionInfo.arenaMatchID;

					Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialBattle);
				}
				else if( string.Compare(levelKey, Core.Constants.LEVELKEY_ONLINE_NPC) == 0 ) {
					data ["rivalID"] = _missionInfo.rivalID;
				}
				else {
					Analytics.send_FTUEMissionInfo(_missionInfo.GetKey(), false, true);
				}
				Core.App.ShowSplash (-1);
				Core.App.getNetworkManager().queryEvent ("syncPlayer", data, string.Empty, -1.0f);
			}
		}
	}

	/// <summary>
	/// Returns null before UpdateSelectionManager has set a mission.
	/// </summary>
	public string getLevelKey() {
		if (_missionInfo == null) {
			return null;
		}
		return _missionInfo.GetKey();
	}

	public void OnClickDrop ()
	{
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);
		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Rewards)) {//tutorial filter
			close.SetActive (false);
			dropInfoModal.gameObject.SetActive (true);
			dropInfoModal.Init (_missionInfo.rewards, _missionInfo.GetKey ());
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "rewards");
		}
	}

	/// <summary>
	/// Stops any pending iCloseSubstanceModal so a close animation still running cannot deactivate
	/// the modal just reopened; stopping by name works because CloseSubstanceModal starts it by
	/// name.
	/// </summary>
	public void Help ()
	{
		Core.App.PlayUI(Core.AudioCommon.ui_appear_panel, 0);
		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Help)) {//tutorial filter
			close.SetActive (false);
			substanceModal.gameObject.SetActive (true);
			StopCoroutine("iCloseSubstanceModal");
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "help");
		}
	}

	/// <summary>
	/// Hides the screen and resets the list entries. Heroes lose selection, HP overlays and dead
	/// marks; friends are reset only when neither locked nor used. It then reopens the screen that
	/// matches the level type. Slot and enemy objects are not cleared here; the next ResetLayout
	/// removes them.
	/// </summary>
	public void Close ()
	{
		Core.App.PlayUI(Core.AudioCommon.ui_back_click, 0);
		if(Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Back)) {//tutorial filter
			gameObject.SetActive (false);
			enemiesMiddlePanel.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			foreach (KeyValuePair<string, HeroSelectionItem> hero in mHeroSelectionDictionary) {
				hero.Value.Selected = false;
				hero.Value.HP = 100;
				hero.Value.hpSlider.gameObject.SetActive(false);
				hero.Value.highlight.SetActive (false);
				hero.Value.disabled.gameObject.SetActive (false);
				hero.Value.dead.SetActive(false);
			}	

			foreach (KeyValuePair<string, FriendSelectionItem> friend in mFriendSelectionDictionary) {
				if (friend.Value.Locked || friend.Value.Used) {
					continue;
				}
				friend.Value.Selected = false;
				friend.Value.highlight.SetActive (false);
				friend.Value.disabled.gameObject.SetActive (false);
			}

			nextSelection = 0;
			friendSelected = false;

			// Event levels open the event named by the second '-' piece of the key and return, so
			// enemiesFilled and the runner notification below are skipped for them.
			if (_missionInfo != null && Core.Util.isLevelEvent (_missionInfo.GetKey ())) {
				mapGroup.SetActive (true);
				specialMissionsManager.SetActive(false);
				string[] sep = _missionInfo.GetKey ().Split ('-');
					
				MenuManager.Open ("openEvent", sep [1]);
				return;
			}

			// The tower branch does not return, so it also falls through to the chain below.
			if (_missionInfo != null && Core.Util.isLevelTower (_missionInfo.GetKey ())) {
				mapManager.towerManager.gameObject.SetActive (true);
				Analytics.Send_Navigation (Analytics.paramScreen.tower, string.Empty);
			}

			if (_missionInfo != null && Core.Util.isLevelAtlantis (_missionInfo.GetKey ())) {
				mapGroup.SetActive (true);
				flyingMissionsManager.SetActive (true);
				Analytics.Send_Navigation (Analytics.paramScreen.battleMap, string.Empty);
			} else if (arenaGroup) {
				arenaGroup.SetActive (true);
				Analytics.Send_Navigation (Analytics.paramScreen.arena_battleOverview, string.Empty);
			} else {
				mapGroup.SetActive (true);
				if( _comesFromXIsland ) {
					SpecialMissionsManager.SetLevelKey(this.getLevelKey());
				}
				specialMissionsManager.SetActive (_comesFromXIsland);
				Analytics.Send_Navigation (Analytics.paramScreen.battleMap, string.Empty);
			}

			enemiesFilled = false;
			
			Core.Runner runnerAsset = Core.App.getNetworkManager().GetRunner();
			if( runnerAsset ) {
				runnerAsset.OnAction("closeHeroSelection");
			}
		}
	}

	/// <summary>
	/// With an Animator, the modal plays "Exit" and is deactivated 0.4 s later by
	/// iCloseSubstanceModal; without one it is hidden at once.
	/// </summary>
	public void CloseSubstanceModal ()
	{
		Core.App.PlayUI(Core.AudioCommon.ui_back_click, 0);
		close.SetActive (true);
		Animator anim = substanceModal.GetComponent<Animator>();
		
		if (anim) {
			anim.SetTrigger ("Exit");
			StartCoroutine ("iCloseSubstanceModal");
		} else {
			substanceModal.SetActive (false);
		}
	}
	/// <summary>
	/// Waits one frame after deactivating before asking the tutorial to show its message.
	/// </summary>
	public IEnumerator iCloseSubstanceModal()
	{
		yield return new WaitForSeconds(0.4f);
		substanceModal.SetActive(false);
		yield return null;
		Core.App.getTutorialManager().showMsg();
	}

	public void CloseDropInfoModal ()
	{
		close.SetActive (true);
		dropInfoModal.Close ();
		Core.App.getTutorialManager().showMsg ();
	}

	/// <summary>
	/// The close button stays hidden while the drop modal is still open underneath.
	/// </summary>
	public void CloseCharacterInfoModal ()
	{
		if (!dropInfoModal.gameObject.activeInHierarchy) {
			close.SetActive (true);
		}
		
		heroInfoModal.Close ();
	}

	public void CloseInfoModal ()
	{
		infoModal.Close ();
	}	



}
