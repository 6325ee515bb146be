/*
 * Runs the arena screen. On Start it reads badge flags and the artefact level gate from the save
 * and config, queues a getArena query, and builds one selectable card per saved hero. After a
 * short delay it restores the saved defender lineup as 3D models on the hero spots. Defender
 * editing runs through OnHeroClick and SetNextSelectionAvailable, which share the defenders slot
 * array, nextSelection, isDirty and the uid-keyed model dictionary. SaveDefenders stores the
 * lineup and sends it to the server. OnNetworkResponse routes replies by query and uid to the
 * panels and to SyncUI, which updates counters and can start a battle scene; Back closes the open
 * panels one per call in a fixed order before it leaves the scene.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class;
using Core.Class.Chapters;
using Core.Class.SaveGame;
using Core.Network;
using static Core.Class.ArenaPlayer;

/// <summary>
/// Arena scene controller built on Runner. Update, OnAction, OnNetworkResponse, OnOverlayEvent and
/// OnEventAD each call the matching base method as well as their own handling.
/// </summary>
public class ArenaManager : Runner
{
		#region Click Particles
		/// <summary>
		/// Only the first entry is ever used: SpawnParticle clones spawnParticles[0] both when a
		/// defender model appears and when one dissolves.
		/// </summary>
		[Header("Click Particles")]
		public	List<GameObject>				spawnParticles;
		#endregion
		
		#region properties
		/// <summary>
		/// Each counter is moved by the difference between the saved amount and its current value,
		/// so a counter showing 100 with 130 saved receives +30.
		/// </summary>
		[Header("HUD Counters")]
		public  UI.HUDCoinCounter				goldCounter;
		public  UI.HUDCoinCounter				gemCounter;
		public  UI.HUDCoinCounter				honorCounter;	//version 1.02+
		/// <summary>
		/// Resynced from its own data whenever an overlay reports close.
		/// </summary>
		public  ArenaTicketPanel				arenaTicketPanel;

		[Header("Properties")]
		public	GameObject						darkPanel;
		public	NotificationMark				npcMark;
		public	NotificationMark				safeBoxMark;
		/// <summary>
		/// Optional; when it is unassigned, ShowSafeBoxMark only toggles the badge.
		/// </summary>
		public	Animator						safeBoxAnimator;
		public	NotificationMark				artefactsMark;
		public	NotificationMark				logsMark;
		public	ArenaRewardsManager				arenaRewardsManager;
		public	ArenaNpcsManager				arenaNpcsManager;
		public	RankingManagerV2				rankingManager;
		public	SafeManager						safeManager;
		public	LogManager						logManager;
		public	ChestRewardManager				chestsManager;
		/// <summary>
		/// Hidden by every OpenHeroSelection overload while the battle hero selection is up.
		/// </summary>
		public	GameObject						mainLevel;
		public	HeroSelectionManager			heroSelectionManager;
		/// <summary>
		/// Card cloned once per saved hero in Start and then deactivated; the clones are made while
		/// it is still active, so they start visible.
		/// </summary>
		public	GameObject						template;
		/// <summary>
		/// Escape only reaches Back while this is active; the info modal hides it and
		/// CloseInfoModal shows it again.
		/// </summary>
		public	GameObject						close;
		public	Transform						heroesContent;
		public	Transform						progressBarPanel;
		/// <summary>
		/// Toggled together with uiHeroes: defender editing shows uiHeroes and hides this canvas,
		/// and every exit from editing swaps them back.
		/// </summary>
		public	GameObject						buttonsCanvas;
		public	GameObject						uiHeroes;
		/// <summary>
		/// Indexed by defender slot, so a model for slot i is parented to heroSpots[i]; it needs at
		/// least Constants.MAX_HERO_DEFENDERS entries.
		/// </summary>
		public	Transform[]						heroSpots;
		public	CharacterInfoModal				infoModal;
		/// <summary>
		/// Visible only while checkShowSeasonRewards allows it; markSeasonRewardsAsSeen hides it
		/// the first time the rewards panel opens.
		/// </summary>
		public	GameObject						tooltipSeasonRewards;

		[Header("Artefacts")]
		public GameObject						artefactLock;
		public Image							artefactBack;
		public Image							artefactIcon;
		/// <summary>
		/// The setter shows the lock overlay and sets the alpha of the artefact back and icon to 0
		/// when locked and 1 when unlocked. artefactLock, artefactBack and artefactIcon must be
		/// assigned before Start sets this.
		/// </summary>
		public bool								ArtefactsLock
		{
				get
				{
						return _artefactsLock;
				}

				set
				{
						_artefactsLock = value;
						artefactLock.SetActive( _artefactsLock );
						
						float colorAlpha = _artefactsLock ? 0f : 1f;
						artefactBack.color = new Color( 1.0f, 1.0f, 1.0f, colorAlpha );
						artefactIcon.color = new Color( 1.0f, 1.0f, 1.0f, colorAlpha );
				}
		}

		[Header("Version 1.03+")]
		public 	SeasonPanel						seasonPanel;	//1.03+
		/// <summary>
		/// While this panel is active, Update ignores taps on hero models, and a shop overlay that
		/// closes sends the battle overview analytics screen.
		/// </summary>
		public  MatchupManagerV2				matchupManager;	//replaces arenaMatchupManager
		#endregion
		
		#region attributes
		/// <summary>
		/// Hero cards keyed by hero uid. Update finds a tapped card by the hit object's name, which
		/// works because iLoadModel names each model after its uid.
		/// </summary>
		private	Dictionary<string, HeroSelectionItem>		mHeroSelectionDictionary;
		/// <summary>
		/// Models on screen, keyed by hero uid. iLoadModel checks this before spawning so the same
		/// hero never gets two models, and removal here is what starts the dissolve.
		/// </summary>
		private	Dictionary<string, GameObject>				mHeroModelDictionary;
		/// <summary>
		/// Slot array of length Constants.MAX_HERO_DEFENDERS holding a hero uid or null for an
		/// empty slot. InitDefenders creates it after a 0.75 s wait, so code that indexes it must
		/// run after that.
		/// </summary>
		private string[]									defenders;
		/// <summary>
		/// Index of the first empty slot, or -1 when every slot is taken; OnHeroClick places new
		/// picks here.
		/// </summary>
		private int											nextSelection;
		/// <summary>
		/// True outside defender editing; while true, Update skips the raycast selection of hero
		/// models.
		/// </summary>
		private bool										_heroTouchDisabled;
		/// <summary>
		/// Set whenever the lineup changes or an arena request fails. SaveDefenders sends only
		/// while it is set, and ResetDefenders only reloads while it is set.
		/// </summary>
		private bool										isDirty;
		/// <summary>
		/// Static, so it survives the scene load. Start sets it to Menu for a fromMenu parameter,
		/// and Back uses it to choose where to return.
		/// </summary>
		public 	static string     							fromScreen;
		/// <summary>
		/// Static hand-off from Open to the next Start, which reads the keys once and then clears
		/// the list.
		/// </summary>
		public 	static List<string> 						openParams;
		private bool										_artefactsLock;
		#endregion
		

		/// <summary>
		/// Stores the parameters for Start and asks the current Runner to load the Arena scene.
		/// When no runner is returned nothing loads, but the parameters stay stored for a later
		/// Start.
		/// </summary>
		public static void Open(List<string> p)
		{
			openParams = p;
			Runner buffer = App.getNetworkManager().GetRunner();
			
			if (buffer)
			{
					buffer.LoadSceneAsync("Arena", false, 0f);
					buffer.disableFading = false;
			}
		}

		/// <summary>
		/// Heroes start untappable and the lineup starts unchanged; SetDefenders(false) later
		/// enables taps.
		/// </summary>
		public override void Awake()
		{
				_heroTouchDisabled			=	true;
				isDirty						=	false;
				
		}
		
		/// <summary>
		/// Shows or hides the safe badge and, when an animator is assigned, sets its jumping flag
		/// to the same value.
		/// </summary>
		public void ShowSafeBoxMark(bool status)
		{
			this.safeBoxMark.Show = status;
			
			if (this.safeBoxAnimator == null)
				return;
			
			this.safeBoxAnimator.SetBool("jumping", status);
		}
		
		public override void Start()
		{
				// When StartCheck fails, none of the setup below runs.
				if (!StartCheck())
						return;

				if (seasonPanel != null)						//1.03+
						seasonPanel.gameObject.SetActive(false);

				App.getTutorialManager().showMsg();
				npcMark.Show					=	App.getSaveGame().getBadgeStatus("onlineNPC");
				logsMark.Show					=	App.getSaveGame().getBadgeStatus("onlineAttacked");
				ShowSafeBoxMark(App.getSaveGame().getBadgeStatus("onlineSAFE"));
				tooltipSeasonRewards.SetActive(checkShowSeasonRewards());

				//Locked artefacts
				Core.Class.GameConfig.ArtefactInfo a = App.getGameConfigData().getArtefact("sello");
				int levelRequired				= a.require.TryGetValue(0);
				ArtefactsLock					= App.getSaveGame().getPlayerLevel() < levelRequired;

				if (!ArtefactsLock)
				{
						artefactsMark.Show			=   App.getSaveGame().getBadgeStatus("artefacts");
				}

				//Safe Init
				safeManager.Init();

				//Send Server update for rivals and defenders
				App.getArenaPlayer().clearRivalDefenders();
				Dictionary<string, System.Object> s = new Dictionary<string, System.Object>();
						s.Add("command", "getArena");
						// A null matches list means the full arena state has not been loaded yet,
						// so all data is requested; otherwise the compact form is enough. The
						// reply arrives in OnNetworkResponse with an empty uid, so it takes the
						// default branch.
						if (App.getArenaPlayer().data.matches == null)
						{
								s.Add("params", "all");				//retrieves all info: arena, matches, defenders, enemy
						}
						else
						{
								s.Add("params", "compact");				//retrieves only: comnpact	
						}
				App.getNetworkManager().queryEventOptimized(15, "ArenaManager", s, string.Empty, 0.2f);

				// Both dictionaries are rebuilt on every Start, so they only hold cards and models
				// from this scene.
				mHeroSelectionDictionary		=	new	Dictionary<string, HeroSelectionItem>();
				mHeroModelDictionary			=	new	Dictionary<string, GameObject>();
				Dictionary<string, SavedHeroInfo> heroesInfo =	App.getSaveGame().getSavedHeroesInfo(true);
				
				foreach (KeyValuePair<string, SavedHeroInfo> h in heroesInfo)
				{
					 GameObject instance			=	Object.Instantiate(template) as GameObject;
					 HeroSelectionItem heroItem		=	instance.GetComponent<HeroSelectionItem>();
					 ButtonEx button				=	instance.GetComponent<ButtonEx>();
					 
					 ButtonProgress progressButton	=	heroItem.GetComponent<ButtonProgress>();
					 // During the tutorial the card's progress button is disabled.
					 if (App.getTutorialManager().isActive())
							progressButton.disabled	=	true;
					 progressButton.progressPanel	=	progressBarPanel;
					 progressButton.contentPanel	=	heroesContent;
							
					 heroItem.transform.SetParent(heroesContent, false);
					 heroItem.Init(h.Key, h.Value);
					 // heroItem is declared inside the loop, so each lambda captures its own card
					 // and every button reports the right hero.
					 button.onClick.AddListener(()=>{OnHeroClick(heroItem);});

					 heroItem.name				=	h.Value.key;
					 heroItem.uid				=	h.Key;
					 // Keys come from heroesInfo's keys, which are unique, so Add cannot hit a
					 // duplicate here.
					 mHeroSelectionDictionary.Add(h.Key, heroItem);
				}

				//Close initial template
				template.SetActive(false);

				//Season League 1.03+
				seasonPanel.UpdateLeague();

				// The lineup is restored in a coroutine so that the cards above already exist when
				// it looks them up.
				StartCoroutine(InitDefenders());

				//Version 1.04 -------------------------
				//if comes from menu, show league
				if (openParams != null)
				{
						// Each key is compared exactly; fromMenu records the return screen, and
						// npcs opens the NPC panel through its tutorial gate.
						foreach (string key in openParams)
						{
								if (key.CompareTo("fromMenu") == 0)
								{
										fromScreen = "Menu";
								}
						
								if (key.CompareTo("npcs") == 0)
								{
										//if came from notification, open Leagues
										OpenNpcs();
								}
						}

						// The list is cleared in place, which also empties the caller's list, so a
						// later Start does not repeat these actions.
						openParams.Clear();
				}

		}
		
		public override void Update()
		{
				base.Update();
				
				//Add Back on Android
				if (Input.GetKeyDown(KeyCode.Escape) &&
						!App.isActiveModal()         && 
						!App.getNetworkManager().isRequestActive() &&
						!App.getNetworkManager().isShopActive() &&
						!CanvasRewardedVideo.FindAndClose())
				{
					// An open chat is closed first and ends the handling; otherwise the checks
					// below close one layer per press, topmost first.
					if (ChatCanvas.FindAndClose())
						return;

					if (heroSelectionManager.substanceModal.activeInHierarchy)
						heroSelectionManager.CloseSubstanceModal();
					else if (infoModal.gameObject.activeInHierarchy)		//Version 1.02+
						CloseInfoModal();
					else if (heroSelectionManager.gameObject.activeInHierarchy)		//Version 1.02+
						heroSelectionManager.Close();				//version 1.02+
					else if (close.activeInHierarchy)
						Back();
				}
				
				// Direct taps on models only count while editing is on and no modal, enemies panel
				// or info modal covers the scene.
				if (!_heroTouchDisabled && 
						!App.isActiveModal() &&
						!matchupManager.gameObject.activeInHierarchy &&
						!infoModal.gameObject.activeInHierarchy)
				{
						if (Input.GetMouseButtonDown(0))
						{
								RaycastHit hit		=	new RaycastHit();
								var ray				=	Camera.main.ScreenPointToRay(Input.mousePosition);
								
								// The mask 512 is 1 << 9, so the ray only hits layer 9, the layer
								// iLoadModel gives each model root; the ray reaches at most 1000
								// units.
								if (Physics.Raycast(ray, out hit, 1000f, 512))
								{
										GameObject item =   hit.collider.gameObject;
										
										if (item)
										{
												HeroSelectionItem heroSelected;
												// When no card matches the hit name, heroSelected
												// stays null and the tap does nothing.
												mHeroSelectionDictionary.TryGetValue(item.name, out heroSelected);
												
												if (heroSelected)
													OnHeroClick(heroSelected);
										}
								}
						}
				}
		}
		
		/// <summary>
		/// A closeChat key only hides the chat message and returns true without reaching the base.
		/// Any other action routes long presses by the sender's component and then returns whatever
		/// the base returns.
		/// </summary>
		public override bool OnAction(string key, GameObject sender)
		{
				//Close Chat
				//version 1.03:
				if (!string.IsNullOrEmpty(key) && key.CompareTo("closeChat") == 0)
				{
						chatIcon.HideMessage();
						return true;
				}

				if (sender != null)
				{
						// A card from the arena list goes to OnHeroLongPress; a card from the
						// battle selection goes to the selection manager.
						HeroSelectionItem item	=	sender.GetComponent<HeroSelectionItem>();
						if (item != null)
								OnHeroLongPress(item);
						else
						{
								HeroSelectedItem item1	= sender.GetComponent<HeroSelectedItem>();
								if (item1 != null)
										heroSelectionManager.OnSelectedHeroLongPress(item1);
						}
				}
				
				//always (last)
				return base.OnAction(key, sender);
		}
		
		/// <summary>
		/// Toggles a card in the lineup. For example, with slots [A, null, null, null] and
		/// nextSelection 1, tapping B fills slot 1 and nextSelection becomes 2; tapping A then
		/// frees slot 0 and nextSelection becomes 0. Analytics is sent for every tap, even when
		/// nothing changes.
		/// </summary>
		public void OnHeroClick(HeroSelectionItem item)
		{
				if (item.Selected)
				{
						//REMOVE HERO
						App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
						App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);			//version 1.02+

						// The card's stored selectedPosition tells which slot to clear.
						defenders[item.selectedPosition] = null;
						item.Selected = false;
						item.highlight.SetActive(false);

						GameObject model;
						// When the model has not finished loading there is nothing to remove; the
						// cleared slot then stops iLoadModel from spawning it later.
						mHeroModelDictionary.TryGetValue(item.uid, out model);
						if (model != null)
						{
								mHeroModelDictionary.Remove(item.uid);
								
								//Animate
								StartCoroutine(iDissapear(model));
						}
						isDirty = true;
						SetNextSelectionAvailable();
				}
				else
				{
						// With every slot taken nextSelection is -1 and unselected cards are
						// disabled, so the tap changes nothing.
						if (nextSelection != -1)
						{
								App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);			//version 1.02+
								item.selectedPosition				 =  nextSelection;
								defenders[nextSelection]			 =  item.uid;
								item.Selected						 =  true;
								item.highlight.SetActive(true);
								
								// The model loads asynchronously; the slot and highlight update at
								// once.
								StartCoroutine(iLoadModel(item, nextSelection));
								
								isDirty = true;
								SetNextSelectionAvailable();
						}
				}

				//Analytics
				Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "defender");
		}

		/// <summary>
		/// While the battle selection is open the long press goes to it; otherwise the hero info
		/// modal opens over the arena.
		/// </summary>
		public void OnHeroLongPress(HeroSelectionItem item)
		{
				if (heroSelectionManager.gameObject.activeInHierarchy)
						heroSelectionManager.OnHeroLongPress(item);
				else
				{
					App.PlayUI(AudioCommon.ui_appear_panel);
					
					ButtonEx button		=	item.GetComponent<ButtonEx>();
					// Clears the card's long-press flag before opening the modal.
					button.firedLongPress	=	false;

					//Open Info Modal
					close.SetActive(false);
					infoModal.gameObject.SetActive(true);
					infoModal.Init(item.heroInfo);
					
					//Analytics
					Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "hero-" + item.heroInfo.key);
				}
		}
		
		/// <summary>
		/// Mirrors OnHeroLongPress: it closes the modal of whichever screen opened it and shows the
		/// close button again only for the arena one.
		/// </summary>
		public void CloseInfoModal()
		{
				if (heroSelectionManager.gameObject.activeInHierarchy)
						heroSelectionManager.CloseCharacterInfoModal();
				else
				{
					close.SetActive(true);
					infoModal.Close();
				}
		}
		
		/// <summary>
		/// Loads the hero asset, then spawns and sets up its model at heroSpots[pos] only if the
		/// slot still wants it.
		/// </summary>
		IEnumerator iLoadModel(HeroSelectionItem item, int pos)
		{
				//1. Load Model With Resources
				HeroLoader hl		=	new HeroLoader(item.key);
				yield	return	StartCoroutine(HeroLoader.iLoadHero(hl, true));
				
				//Two fast clicks Heroes will be incorret in some circumstances
				if (defenders[pos] != null && defenders[pos].CompareTo(item.uid) == 0 && !mHeroModelDictionary.ContainsKey(item.uid))
				{
					if (hl.loadedAsset == null)
					{
						Debug.LogErrorFormat("<b>iLoadModel - CharacterManager: {0}</b>\nNo se ha encontrado el modelo asociado", item.key);
						yield break;
					}
					
					//2. Instantiate
					GameObject model			=	Instantiate(hl.loadedAsset);
					// Layer 9 is the only layer Update's raycast mask 512 hits, which makes the
					// model tappable.
					model.layer					=	9;
					// Named by uid so the raycast hit maps straight to its card in
					// mHeroSelectionDictionary.
					model.name					=	item.uid;
					
					// The Model child, when present, gets layer 12 on its whole hierarchy, while
					// the root keeps layer 9.
					Transform modelSub			=	model.transform.Find("Model");		//Subobject for more realistic effects
					if (modelSub != null)
					{
						Util.setLayerRecursive(modelSub, 12);						//LayerMask.NameToLayer("HeroDialog)
					}
						
					// The actor gets a white tint, a static decal shadow, the substance look for
					// the hero's evolve level and the SpawnMenu animation.
					ActorScript aScript			=	model.GetComponentInChildren<ActorScript>();
					if (aScript != null)
					{
							aScript.DefaultTintColor		=	Color.white;
							aScript.shadow					=	DecalShadow.CreateGameObjectShadow(aScript.gameObject);
							aScript.shadow.isStatic			=	true;
							aScript.ApplySustanceGFX(item.key, item.heroInfo.evolve);
							aScript.PlayAnimationSafe("SpawnMenu");
					}
					
					// With worldPositionStays false the model keeps its prefab local transform,
					// relative to the spot.
					model.transform.SetParent(heroSpots[pos], false);
					mHeroModelDictionary.Add(item.uid, model);
					
					SpawnParticle(heroSpots[pos]);
				}

				hl											=	null;
		}
		
		/// <summary>
		/// Dissolves a removed model and then destroys it; models without an ActorScript on the
		/// root are destroyed after 0.2 s with no effect.
		/// </summary>
		IEnumerator iDissapear(GameObject model)
		{
				//1.Search if the model has the component ActorScript
				ActorScript aScript			=	model.GetComponent<ActorScript>();
				if (aScript == null)
				{
						GameObject.Destroy(model, 0.2f);
						yield break;
				}
				
				//2.Particulas Destroy
				SpawnParticle(aScript.transform);
				
				//3.FX destroyOnDead
				BattleManager.FXNode[] fxList = aScript.gameObject.GetComponentsInChildren<BattleManager.FXNode>();
				// Effects flagged destroyOnDead are hidden at once rather than fading with the
				// body.
				foreach (BattleManager.FXNode fx in fxList)
				{
						if (fx.config.destroyOnDead)
								fx.gameObject.SetActive(false);
				}
				
				// dissolve effect.
				aScript.SetShaderGroup(1); //materiales de personajes
				// Switching shader group and applying the current tint before the loop makes the
				// first faded frame start from the normal colour.
				aScript.SetMaterialsColor(aScript.Tint);
				
				// t grows by 3 per second, so the fade takes about a third of a second; at 60 fps
				// each frame adds about 0.05, for about 20 frames.
				float t	=	0f;
				while (t <= 1f)
				{
						t				+=	3f * Time.deltaTime;
						Color useTint	=	Color.LerpUnclamped(aScript.Tint, Color.clear, t);
						
						aScript.SetMaterialsColor(useTint);
						yield return null;
				}
				
				// LerpUnclamped can overshoot slightly on the last step, so the colour is set to
				// exactly clear before the object is destroyed.
				aScript.SetMaterialsColor(Color.clear);
				
				GameObject.Destroy(aScript.gameObject);
		}
		
		/// <summary>
		/// Clones the first particle prefab 4 units above src's local origin with zero rotation.
		/// When src is null the clone stays unparented at the prefab's transform.
		/// </summary>
		private void SpawnParticle(Transform src)
		{
				GameObject instance		=	Object.Instantiate(spawnParticles[0]) as GameObject;
				if (instance != null)
				{
						if (src != null)
						{
								instance.transform.SetParent(src, false);
							instance.transform.localPosition			=	new Vector3(0,4,0);
								instance.transform.localEulerAngles			=	Vector3.zero;
						}
				
						// Activated explicitly, so the prefab may be stored inactive.
						instance.SetActive(true);
				}
		}
		
		/// <summary>
		/// Waits 0.75 s, creates the slot array, then restores each saved uid that still has a card
		/// into the slot of the same index. The 0.25 s wait before each model load spaces out the
		/// spawns. Saved uids without a card leave their slot null, and the saved list must not be
		/// longer than the slot array.
		/// </summary>
		IEnumerator InitDefenders()
		{
				yield return	new WaitForSeconds(0.75f);
				List<string> savedDefenders	=	App.getSaveGame().GetDefenders();
				
				defenders					=	new string[Constants.MAX_HERO_DEFENDERS];
					
				if (savedDefenders != null && savedDefenders.Count > 0)
				{
						for (int i = 0; i < savedDefenders.Count; ++i)
						{
								if (savedDefenders[i] != null)
								{
										string uid					=	savedDefenders[i];
										
										HeroSelectionItem item;
										
										if (mHeroSelectionDictionary.TryGetValue(uid, out item))
										{
												item.selectedPosition = i;
											defenders[i]		  = item.uid;
												item.Selected		 = true;
												item.highlight.SetActive(true);
												
												yield return new WaitForSeconds(0.25f);
												// Yielding the nested iterator runs each model load
												// to completion before the next hero starts.
												yield return iLoadModel(item, i);
										}
								}
						}
				}
		}
		
		/// <summary>
		/// Discards unsaved edits. When isDirty is set it empties every slot and destroys the
		/// models at once, without a dissolve, then restores the saved lineup and clears isDirty;
		/// otherwise it does nothing.
		/// </summary>
		public IEnumerator ResetDefenders()
		{
				if (isDirty)
				{
					// hide models/ cancel pick up
					for (int i = 0; i < defenders.Length; i++)
					{
						if (defenders[i] != null)	//check = null 15-06-18
						{
							string uid			=	defenders[i];

							HeroSelectionItem item;
							mHeroSelectionDictionary.TryGetValue(uid, out item);

							defenders[i] = null;
							item.Selected = false;
							item.highlight.SetActive(false);

							GameObject model;
							mHeroModelDictionary.TryGetValue(uid, out model);

							if (model != null)
							{
								mHeroModelDictionary.Remove(uid);
								Destroy(model);
							}
						}
					}
					
					// show loaded defenders
					List<string> savedDefenders	=	App.getSaveGame().GetDefenders();
					
					if (savedDefenders != null && savedDefenders.Count > 0)
					{
						for (int i = 0; i < savedDefenders.Count; ++i)
						{
								if (savedDefenders[i] != null)
								{
										string uid		=	savedDefenders[i];
										
										HeroSelectionItem item;
										
										if (mHeroSelectionDictionary.TryGetValue(uid, out item))
										{
												item.selectedPosition = i;
												defenders[i] = item.uid;
												item.Selected = true;
												// Restored cards are re-enabled, since a full lineup
												// may have disabled them during editing.
												item.Disabled	=	false;
												item.highlight.SetActive(true);
												
												yield return iLoadModel(item, i);
										}
								}
						}
				}

					isDirty = false;
				}
		}
		
		/// <summary>
		/// With save false it enters editing mode after the tutorial gate. With save true it checks
		/// the slots: an empty lineup is refused with a message, a partial one asks first, and a
		/// full one saves at once.
		/// </summary>
		public void SetDefenders(bool save = false)
		{
				App.PlayUI(AudioCommon.ui_generic_click);
				if (save)
				{
						//check for defender void values
						bool noDefenders, emptySlots;
						checkDefenders(out noDefenders, out emptySlots);
						
						if (noDefenders)
						{
								App.ShowModalPanel(App.T("defenders"), App.T("noDefenders"), ModalPanelManager.Avatar.COLONEL, string.Empty);
						}
						else if (emptySlots)
						{
								if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaDefenders))
								{
										// During the defenders tutorial step the only choice is
										// OK, which saves the partial lineup.
										App.ShowModalPanel(App.T("defenders"), App.T("tutorialTipDefenders"), App.T("ok"), SaveDefenders, ModalPanelManager.Avatar.COLONEL);
								}
								else
								{
										// Yes saves the partial lineup; No keeps editing open.
										App.ShowModalPanel(App.T("defenders"), App.T("emptyDefenders"), 
										                   App.T("yes"), SaveDefenders,
										                   App.T("no"), null,
										                   ModalPanelManager.Avatar.COLONEL, string.Empty);
								}
						}
						else
						{
								SaveDefenders();
						}
				}
				else			//check if actions follows tutorial
				{
						// When the tutorial does not expect this event the press does nothing, and
						// editing stays off.
						if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Defenders))
							return;
						
						_heroTouchDisabled		=	false;
						buttonsCanvas.SetActive(false);
						uiHeroes.SetActive(true);
						SetNextSelectionAvailable();
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_defenders, string.Empty);
				}
		}
		
		/// <summary>
		/// When the lineup changed it saves it locally and sends setDefenders, and editing stays
		/// open until the setDefenders reply in OnNetworkResponse closes it. When nothing changed
		/// it closes editing here and, in the tutorial, moves on to the confirm step and reports it
		/// to the server.
		/// </summary>
		private void SaveDefenders()
		{
				if (isDirty)
				{
				Debug.Log("Saving defenders");
						//check if actions follows tutorial --> save defenders
						if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.SaveDefenders))
								return;

						// Null slots are kept, so [uidA, null, uidC, null] is stored and
						// serialized with its nulls in place.
						List<string>   savedDefenders	=	new List<string>(defenders);
						
						if (savedDefenders != null && savedDefenders.Count > 0)
						{
								App.getSaveGame().SetDefenders(savedDefenders);
						}
						
						Dictionary<string, System.Object> form = new Dictionary<string, System.Object>();
						string JSONString						=	"[]";
						int tutorial;
						
						// The server is told 1 while the tutorial is active and 0 otherwise.
						tutorial = App.getTutorialManager().isActive() ? 1 : 0;
						JSONString					=	Util.JSON_Serialize<List<string>>(savedDefenders);
						form.Add("command", 		"setDefenders");
						form.Add("defenders", 		JSONString);
						form.Add("tutorial", 		tutorial);
						App.getNetworkManager().queryEvent("ArenaManager", form, "setDefenders", 0.2f);
						
						// Cleared before the reply arrives; an error reply sets it back through
						// the ArenaManager error path.
						isDirty							=	false;
				}
				else
				{
						_heroTouchDisabled				=	true;
						buttonsCanvas.SetActive(true);
						uiHeroes.SetActive(false);
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
						
						//check if the player is in tutorial, activate next step
						if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaDefenders))
						{
								App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaDefendersConfirm, true, true, true);
								App.getTutorialManager().showMsg();
								
								Dictionary<string, System.Object> form = new Dictionary<string, System.Object>();
								form.Add("tutorialStep", TutorialManager.MainSteps.ArenaDefendersConfirm.ToString());
								App.getNetworkManager().queryEvent("tutorialEvent", form);
						}
			   }
		}
		
		/// <summary>
		/// Counts null slots. With four slots, one null gives emptySlots true and noDefenders
		/// false, and four nulls set both true. A zero-length array also sets both, since 0 &gt;=
		/// 0.
		/// </summary>
		private void checkDefenders(out bool noDefenders, out bool emptySlots)
		{
				noDefenders	=	false;
				emptySlots	=	false;
				
				int emptySlotsCount		=	0;
				for (int i = 0; i < defenders.Length; i++)
				{
						if (defenders[i] == null)
								emptySlotsCount++;
				}
				
				if (emptySlotsCount > 0)
				{
						emptySlots	=	true;
				}
				
				if (emptySlotsCount >= defenders.Length)
				{
						noDefenders	=	true;
						emptySlots	=	true;
				}
		}
		
		//----------------------------------------
		//@ Final Integration Methods; 1.02+
		//----------------------------------------
		public void OpenHeroSelection(MatchData opponent)
		{
				ChapterMission misssionInfo		=	new ChapterMission();
				misssionInfo.energy						=	1;
				misssionInfo.maxHeroSlots			=	4;
				misssionInfo.scenario					=	Constants.LEVELKEY_ONLINE;
				misssionInfo.scene						=	Constants.LEVELKEY_ONLINE;
				misssionInfo.rivalID					=	opponent.info.userID;
				misssionInfo.SetKey(Constants.LEVELKEY_ONLINE);
				TryFillOpponentDefenders(App.getArenaPlayer().getRivalDefenders(opponent.info), misssionInfo);

				//Open Hero Selection
				heroSelectionManager.InitSetup();
				heroSelectionManager.gameObject.SetActive(true);
				heroSelectionManager.UpdateSelectionManager(opponent.info.name, misssionInfo, false, false);
				
				mainLevel.SetActive(false);
		}
		
		/// <summary>
		/// Revenge match: enemies are never filled here because null is passed, and the mission
		/// carries the rival and match IDs.
		/// </summary>
		public void OpenHeroSelection(ArenaPlayerHistoryDetail opponent)
		{
				ChapterMission misssionInfo		=	new ChapterMission();
				misssionInfo.energy						=	1;
				misssionInfo.maxHeroSlots			=	4;
				misssionInfo.scenario					=	Constants.LEVELKEY_ONLINE;
				misssionInfo.scene						=	Constants.LEVELKEY_ONLINE;
				misssionInfo.rivalID					=	opponent.rivalID;
				misssionInfo.arenaMatchID			=		opponent.arenaMatchID;
				misssionInfo.SetKey(Constants.LEVELKEY_ONLINE_REVENGE);
				TryFillOpponentDefenders(null, misssionInfo);

				//Open Hero Selection
				heroSelectionManager.InitSetup();
				heroSelectionManager.gameObject.SetActive(true);
				heroSelectionManager.UpdateSelectionManager(opponent.rivalName, misssionInfo, false, false);
				
				mainLevel.SetActive(false);
		}

		/// <summary>
		/// The rival ID is npc_ plus the NPC key, the same form SyncUI's RIVALNPC branch builds.
		/// </summary>
		public void OpenHeroSelection(ArenaNPCRival rivalNPC)
		{
				ChapterMission misssionInfo		=	new ChapterMission();
				misssionInfo.energy			 =	1;
				misssionInfo.maxHeroSlots	 =	4;
				misssionInfo.scenario		 =	Constants.LEVELKEY_ONLINE;
				misssionInfo.scene			 =	Constants.LEVELKEY_ONLINE;
				misssionInfo.rivalID		 =	"npc_" + rivalNPC.key;
				misssionInfo.SetKey(Constants.LEVELKEY_ONLINE_NPC);
				TryFillOpponentDefenders(App.getArenaPlayer().getRivalNPCDefenders(rivalNPC.key), misssionInfo);

				//Open Hero Selection
				heroSelectionManager.InitSetup();
				heroSelectionManager.gameObject.SetActive(true);
				heroSelectionManager.UpdateSelectionManager(App.T(rivalNPC.key), misssionInfo, false, false);
				
				mainLevel.SetActive(false);
		}

		/// <summary>
		/// Turns each defender into a MissionEnemy from its info. Entries that are null or have no
		/// info are skipped and also set to null in the caller's list, so [d1, null, d3] gives two
		/// enemies. It returns true for any non-null list, even an empty one, and false for null
		/// without touching the mission.
		/// </summary>
		public bool TryFillOpponentDefenders(List<ArenaPlayerDefender> defenders, ChapterMission missionInfo)
		{
				if (defenders != null)
				{
						List<MissionEnemy> tempList	=	new List<MissionEnemy>();

						for (int i = 0; i < defenders.Count; i++)
						{
								ArenaPlayerDefender def			= defenders[i];
								if (def == null || def.info == null)
								{
										defenders[i]				=	null;			//Version 1.03
										continue;
								}

								MissionEnemy m			=	new MissionEnemy(def.info.key,
																			 def.info.level,
																			 def.info.tier, 
																			 def.info.evolve, 
																			 def.info.skills, 
																			 def.info.artefacts, 
																			 def.info.runes);
								tempList.Add(m);
						}

						missionInfo.enemies = tempList.ToArray();
						return true;
				}
				
				return false;
		}
		
		/// <summary>
		/// The sound plays even when the tutorial gate rejects the tap; opening also records the
		/// season rewards as seen.
		/// </summary>
		public void OpenArenaRewards()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.ArenaRewards))
					return;
				
				darkPanel.SetActive(true);
				arenaRewardsManager.gameObject.SetActive(true);
				markSeasonRewardsAsSeen();
				
				Analytics.Send_Navigation(Analytics.paramScreen.arena_rewards, string.Empty);
		}

		public void OpenSafe()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Safe))
					return;

				darkPanel.SetActive(true);
				safeManager.gameObject.SetActive(true);
				
				Analytics.Send_Navigation(Analytics.paramScreen.arena_safe, string.Empty);
		}

		/// <summary>
		/// When locked it shows the required level read from the same config entry as in Start,
		/// substituted for {level}; otherwise it loads the Artefacts scene.
		/// </summary>
		public void OpenArtefacts()
		{
				App.PlayUI(AudioCommon.ui_generic_click);
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Artefacts))
					return;

				if (ArtefactsLock)
				{
						Core.Class.GameConfig.ArtefactInfo a = App.getGameConfigData().getArtefact("sello");
						int levelRequired				= a.require.TryGetValue(0);
						
						App.ShowModalPanel (	App.T("artefacts"), 
												App.T("artefactsLocked").Replace("{level}", levelRequired.ToString()),
												ModalPanelManager.Avatar.COLONEL, string.Empty);
				}
				else
				{
					LoadSceneAsync("Artefacts");
				}
		}
		
		public void ChatClick()
		{
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Chat))
						return;
				
				ChatCanvas.Open();
		}

		public void OpenNpcs()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);

				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.NpcsOpponent))
					return;

				darkPanel.SetActive(true);
				arenaNpcsManager.gameObject.SetActive(true);
		}

		public void OpenEnemies()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.BattleOpponent))
						return;
				
				darkPanel.SetActive(true);
				
				matchupManager.gameObject.SetActive(true);
				Analytics.Send_Navigation(Analytics.paramScreen.arena_battleOverview, string.Empty);
		}

		public void OpenRanking()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Ranking))
						return;
				
				darkPanel.SetActive(true);
			// Opens the ranking on the player's own rank tab; Back later hides the manager's
			// object.
			rankingManager.OpenTab(RankType.MyRank);
				
				Analytics.Send_Navigation(Analytics.paramScreen.arena_ranking, string.Empty);
		}

		public void OpenLog()
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.ArenaLog))
						return;
				
				darkPanel.SetActive(true);
				logManager.gameObject.SetActive(true);
				
				Analytics.Send_Navigation(Analytics.paramScreen.arena_results, string.Empty);
		}
		
		/// <summary>
		/// Swaps the rewards panel for the chest view; Back reopens the rewards panel once the
		/// chest panel closes.
		/// </summary>
		public void OpenChests(int division)
		{
				App.PlayUI(AudioCommon.ui_appear_panel);
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.ChestsRewards))
					return;
				
				arenaRewardsManager.gameObject.SetActive(false);
				chestsManager.OpenChest("arena", division);
				arenaRewardsManager.markSeasonRewardsAsSeen();
		}

		public override void OpenShop(string tab)
		{
				App.PlayUI(AudioCommon.ui_generic_click);
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop))
					return;
				
				ShopManager.Open(tab, true);
		}

		/// <summary>
		/// Finds the first empty slot and re-enables unselected cards. When every slot is full,
		/// nextSelection becomes -1 and unselected cards are disabled. For example, slots [A, B,
		/// null, D] give nextSelection 2.
		/// </summary>
		private void SetNextSelectionAvailable()
		{
				for (int i = 0; i < defenders.Length; i++)
				{
						if (defenders[i] == null)
						{
								nextSelection = i;
								
								DisableHeroes(false);
								return;
						}
				}
						nextSelection = -1;
						DisableHeroes(true);
		}
		
		/// <summary>
		/// Selected cards are never changed, so they stay tappable for removal even when the lineup
		/// is full.
		/// </summary>
		private void DisableHeroes(bool disable)
		{
				foreach (KeyValuePair<string, HeroSelectionItem> t in mHeroSelectionDictionary)
				{
						if (!t.Value.Selected )
						{
								t.Value.Disabled	=	disable;
						}
				}
		}

		//--------------------------------------
		//@ Server Communications
		//--------------------------------------
		public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
		{
				// A failed player sync closes the splash and shows the error, bypassing the base
				// handler.
				if (query == "syncPlayer" && !string.IsNullOrEmpty(response.Error))
				{
						App.CloseSplash();
						App.ShowModalPanel("Error", App.T(response.Error), App.T("ok"), () => { }, ModalPanelManager.Avatar.COLONELERROR);
						return true;
				}

				// A ranking request is matched by uid prefix; on error the ranking panel shows its
				// message and the base is skipped.
				if (uid != null && uid.StartsWith("getRanking"))
				{
						if (response.HasErrors)
						{
								rankingManager.ShowErrorMessage();
								return true;
						}
				}

				// An invalid name during the name tutorial step is handed to the tutorial instead
				// of a modal; other errors show a modal, and success clears the tutorial's invalid
				// state.
				if (query == "checkDisplayName")
				{
						if (response.HasErrors)
						{
								Debug.LogWarning("Error Checking Name\n" + response.JSONString);

								string error			=	response.Error;
								if (!string.IsNullOrEmpty(error))
								{
										if (error.CompareTo("invalidDisplayName") == 0)
										{
												if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaName))
												{
														App.getTutorialManager().invalidDisplayName(true);
												}
										}
										else
										{
												App.ShowModalPanel(App.T("displayName"), 
												                   string.Format(App.T(error)),
												                   ModalPanelManager.Avatar.COLONELERROR, string.Empty);
										}
								}
						}
						else
						{
								//Version 1.01: Add Tutorial Control for Invalid Display Names
								if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaName))
								{
										App.getTutorialManager().invalidDisplayName(false);
								}
						}
				}
				
				
				if (query == "changeDisplayName")
				{
						if (response.HasErrors)
						{
								Debug.LogWarning("Error Changing Name\n" + response.JSONString);
								
								string error			=	response.Error;
								if (!string.IsNullOrEmpty(error))
								{
										if (error.CompareTo("invalidDisplayName") == 0)
										{
												if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaName))
												{
														App.getTutorialManager().invalidDisplayName(true);
												}
										}
										else
										{
												App.ShowModalPanel(App.T("displayName"), 
												                   string.Format(App.T(error)),
												                   ModalPanelManager.Avatar.COLONELERROR, string.Empty);
										}
								}
						}
						else
						{
								// A successful rename moves the tutorial to the name confirm step.
								App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaNameConfirm, true, true, true);
								App.getTutorialManager().showMsg();
								
								Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialName);
						}
				}

				if (query == "ArenaManager")
				{
						string error		= response.Error;
						if (!string.IsNullOrEmpty(error))
						{
#region always
								// Any arena error closes the splash; a failed rival lookup also
								// closes the battle selection.
								App.CloseSplash();
						
								if (uid == "getRivalDefenders")
								{
										heroSelectionManager.Close();
								}

								// During the name tutorial step no modal appears and no panel is
								// closed.
								if (!App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaName))
								{
										//Open Modal Message
										if (error.CompareTo("noDefenders") == 0)
										{
												// OK on a noDefenders error goes straight into
												// defender editing.
												App.ShowModalPanel(App.T("arena"), string.Format(App.T(error)),
												                   App.T("ok"), ()=>{SetDefenders(false);},
												                   ModalPanelManager.Avatar.COLONELERROR);
										}
										else if (error.CompareTo("noEnoughGems") == 0)
										{
												App.ShowModalPanel(App.T("arena"), string.Format(App.T("rechargeGems")),
												                   App.T("ok"), ()=>{ShopManager.Open("gems_recharge");},
												                  App.T("no"), null,
									               ModalPanelManager.Avatar.COLONELERROR, "gems", string.Empty);
										}
										else
										{
												App.ShowModalPanel(App.T("arena"), string.Format(App.T(error)),
												                   ModalPanelManager.Avatar.COLONELERROR);
										}

										// Calls Back once, which closes only the highest-priority
										// open panel.
										ClosePopups();
								}
								
								//Already synced in server: Reset PopUps and Defenders
								isDirty = true;
#endregion
						}
						else
						{
								//Shared: Badges
								if (App.getArenaPlayer() != null)
								{
										// A non-zero fill status is copied into the save's badge
										// cache and then zeroed, so each new status refreshes the
										// safe badge only once.
										ArenaPlayerSafe safe				=	App.getArenaPlayer().getSafe();
										if (safe != null	&&	safe.fillStatus != 0)
										{
												App.getSaveGame().cacheBadgeFillSafeStatus	=	safe.fillStatus;
												safe.fillStatus								=	0;
												ShowSafeBoxMark(App.getSaveGame().getBadgeStatus("onlineSAFE"));
										}
								}

										// The uid names the request that produced this reply; uids
										// not listed, including the empty one from Start, take the
										// default branch.
										switch (uid)
										{
										case "setDefenders":
												// A confirmed save closes editing mode.
												_heroTouchDisabled	=	true;
												buttonsCanvas.SetActive(true);
												uiHeroes.SetActive(false);
												Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
												
												//Version 1.0.1 workaround
												if (App.getArenaPlayer().data.info == null)
												{
														Dictionary<string, System.Object> s = new Dictionary<string, System.Object>();
														s.Add("command", "getArena");
														if (App.getArenaPlayer().data.matches == null)
														{
																s.Add("params", "all");
														}
														else
														{
																s.Add("params", "compact");
														}

														App.getNetworkManager().queryEventOptimized(15, "ArenaManager", s, "getArena", 0f);
												}
												
												//Check if the player is in tutorial, activate next step
												if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaDefenders))
												{
														App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaDefendersConfirm, true, true, true);
														App.getTutorialManager().showMsg();
												}
												
												
										break;

										case "collectSafe":
												// Rewards from the safe are applied first, then the
												// safe panel rebuilds from the updated data.
												SyncUI(sReward, true);

												safeManager.Init();

														//check if the player is in tutorial, activate next step
														if (App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.ArenaSafe))
												{
														App.getTutorialManager().SetStatus(TutorialManager.MainSteps.ArenaSafeConfirm, true, true, true);
														App.getTutorialManager().showMsg();
												}
										break;

										case "upgradeSafe":
												SyncUI(sReward, true);
												safeManager.Init();
										break;

										case "getRivalDefenders":
												// Only SyncUI runs here; its RIVAL branch fills the
												// enemy layout from the reply.
												SyncUI(sReward, true);
										break;

										case "getLog":
												// The log panel rebuilds only when the reply carries
												// logs.
												if (sReward.arena != null && sReward.arena.logs != null)
												{
														App.getArenaPlayer().SetLog(sReward.arena.logs);
														logManager.Init();
												}
										break;

										case "getNPCRivals":
												if (sReward.npcRivals != null)
												{
														App.getArenaPlayer().SetNPCRivals(sReward.npcRivals);
														arenaNpcsManager.Init(sReward.npcRivals);
												}
										break;

										// Handles getArena and other replies: arena data refreshes
										// the matchups, safe and season panel, ranking data goes
										// to the ranking panel, and the rewards go through SyncUI.
										default:					//Get Arena, if already synced with network (no errors)
												if (sReward != null)
												{
														if (sReward.arena != null)
														{
																//switch panel - fill enemy panel matchups (former inGUI Globals)
																matchupManager.Init();
																
																//Safe
																safeManager.Init();

																//Season
																if (seasonPanel != null && sReward.arena.leagueStatus != null)
																{
																		SeasonPanel.status		=	null;
																		seasonPanel.UpdateLeague(); //1.03+
																}
														}
																
														rankingManager.OnNetworkRewards(sReward);

														//None shared:
														if (sReward.arena == null &&
														    sReward.ranking == null &&
														    sReward.ranking_MyRank == null &&
														    sReward.ranking_TopAlliances == null)
														{
																_heroTouchDisabled	=	true;
																buttonsCanvas.SetActive(true);
																uiHeroes.SetActive(false);
														}

														//events, rewards & dialogs
														SyncUI(sReward, true);
												}
										break;
										}
								
						}
				}
				else if (query == "ClanManager")
				{
						string error			=	response.Error;
						if (!string.IsNullOrEmpty(error))
						{
								// Alliance errors only show a modal.
								App.ShowModalPanel(App.T("alliance"), App.T(error), ModalPanelManager.Avatar.COLONEL, string.Empty);
						}
				}
				
				//ver 1.02+ : Shop iAP Purchases
				if (query == "buyItemIAP")
				{
						OnCommonBuyItemIAP(response, uid, sReward);
				}
				
				//Always (final)
				return base.OnNetworkResponse(query, response, uid, sReward);
		}
		
		/// <summary>
		/// Uses only the part of the event name before the first underscore, so close_shop becomes
		/// close. A mysteryCard overlay returns before the base sees the event. On close, gold and
		/// gems move without FX and the ticket panel resyncs; shop closes also send an analytics
		/// screen chosen by which panel is open.
		/// </summary>
		public override void OnOverlayEvent(string eventName, string overlayType = "")	//overlayType: overlayType: "", shop, mysteryCard
		{
				if (string.IsNullOrEmpty(eventName))
						return;
				
				string[] splitEvent	=	eventName.Split('_');
				string eventType	=	splitEvent.TryGetValue(0);
				
				if (overlayType.CompareTo("mysteryCard") == 0)
				{
						return;			//closed by the card
				}

				base.OnOverlayEvent(eventType);
				if (eventType.CompareTo("close") == 0)
				{
						//Update UI: gold, gems
						SaveGame savegame			=	App.getSaveGame();
						goldCounter.onCoinReceived(App.getNID(), (savegame.getGold() - goldCounter.value), false);
						gemCounter.onCoinReceived(App.getNID(), (savegame.getGems() - gemCounter.value), false);
						
						arenaTicketPanel.SyncData();
						
						//Analytics
						if (overlayType != null && overlayType.CompareTo("shop") == 0)		//shop
						{
								if (heroSelectionManager.gameObject.activeInHierarchy)
								{
										Analytics.Send_Navigation(Analytics.paramScreen.missionOverview, string.Empty);
								}
								else if (matchupManager.gameObject.activeInHierarchy)
								{
										Analytics.Send_Navigation(Analytics.paramScreen.arena_battleOverview, string.Empty);
								}
								else																		//fromMenu
								{
										Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
								}
						}
				}
		}
		
		//--------------------------------------
		//@ Sync Methods
		//--------------------------------------
		public override void SyncUI(ServerRewards serverRewards, bool showFX)
		{
				SaveGame savegame		=	App.getSaveGame();
				goldCounter.onCoinReceived(App.getNID(), (savegame.getGold() - goldCounter.value), true);
				honorCounter.onCoinReceived(App.getNID(), (savegame.getHonor() - honorCounter.value), true); 	//Version 1.02+
				gemCounter.onCoinReceived(App.getNID(), (savegame.getGems() - gemCounter.value), true);
				// Without rewards only the counters update.
				if (serverRewards == null)
						return;

				//Sync Season Info
				Data arena	 =	serverRewards.arena;
				if (arena != null)
				{
						// The new league status is stored on the arena player before the season
						// panel redraws.
						if (arena.leagueStatus != null)
						{
							App.getArenaPlayer().data.leagueStatus = arena.leagueStatus;
							seasonPanel.UpdateLeague();
						}

						switch (arena.serverTag)
						{
						// Rebuilds the enemy layout for the rival in the reply, using cached
						// defenders; when none are cached nothing changes.
						case "RIVAL":
								ArenaPlayerInfo player						=	arena.info;
								List<ArenaPlayerDefender> defs				=	App.getArenaPlayer().getRivalDefenders(player);
								if (defs != null)
								{
										Debug.Log("SyncUI RIVAL - " + player.userID);

										ChapterMission missionInfo			=	new ChapterMission();
										missionInfo.SetKey(Constants.LEVELKEY_ONLINE);
										missionInfo.rivalID					=	player.userID;
										TryFillOpponentDefenders(defs, missionInfo);

										heroSelectionManager.FillEnemyLayout(missionInfo);	//pending to check if it is neccessary
								}
						break;

						case "RIVALNPC":
								// Each NPC with defenders gets its own enemy layout, keyed npc_
								// plus its key.
								foreach (ArenaNPCRival rival in arena.npcs)
								{
										if (rival.defenders != null)
										{
												Debug.Log("SyncUI RIVALNPC - " + rival.key);

												ChapterMission npcMissionInfo		=	new ChapterMission();
												npcMissionInfo.SetKey(Constants.LEVELKEY_ONLINE_NPC);
												npcMissionInfo.rivalID				=	"npc_" + rival.key;
												TryFillOpponentDefenders(rival.defenders, npcMissionInfo);
												
												heroSelectionManager.FillEnemyLayout(npcMissionInfo);	//pending to check if it is neccessary
										}
								}
						break;
						
						default:
						break;
						}
				}

				if (serverRewards.rewards == null)
						return;

				foreach (RewardItem item in serverRewards.rewards)
				{
					// Only the first enterLevel reward counts. A quantity of -1 shows the ticket
					// recharge prompt and stops the scan, so no scene loads.
					if (item.key == "enterLevel")
					{
						if (item.quantity == -1)
						{
							//If user has not enough arena tickets, redirect to buy more
							App.CloseSplash();
							
							App.ShowModalPanel(App.T("error"), App.T("rechargeArenaTickets"),
							                   App.T("ok"), () => {ShopManager.Open("arenaTickets_recharge");},
							                   App.T("no"), null,
							                   ModalPanelManager.Avatar.COLONELERROR, "arenaTickets", string.Empty);
							break;
						}

						// The match IDs are copied for the battle scene; without match data the
						// level cannot start and an error is shown.
						if (serverRewards.matchData != null)
						{
								App.GetSharedLevelData().rivalID			=	serverRewards.matchData.rivalID;
								App.GetSharedLevelData().arenaMatchID		=	serverRewards.matchData.arenaMatchID;
						}
						else
						{
							App.CloseSplash();
							App.ShowModalPanel(App.T("error"), App.T("unableToStartLevel"), App.T("ok"), ModalPanelManager.Avatar.COLONELERROR);
							break;
						}

						// The league-started event is only sent for the plain online key, not for
						// the revenge or NPC keys.
						if (App.GetSharedLevelData().levelKey.CompareTo(Constants.LEVELKEY_ONLINE) == 0)
						{
								Analytics.Send_LeagueStarted();
						}
						
						Analytics.Send_Navigation(Analytics.paramScreen.battle, string.Empty);
						 // Loading the battle scene ends the method, so any rewards after
						 // enterLevel are not examined.
						 LoadSceneAsync(item.sub, true, 0.5f);
						 return;
					}
				}
		}
		
		//--------------------------------------
		//@ Callbacks
		//--------------------------------------
		public override bool OnAvatarUpdated(string playerID, Sprite newSprite)
		{
				// Any exception is swallowed, which also skips the panels after the one that
				// threw; the method returns true either way.
				try
				{
						matchupManager.OnAvatarUpdated(playerID, newSprite);
						rankingManager.OnAvatarUpdated(playerID, newSprite);
						logManager.OnAvatarUpdated(playerID, newSprite);
				}
				catch (System.Exception)		{}

				return true;
		}
		
		//--------------------------------------
		//@ Tutorial
		//--------------------------------------
		public override bool isValid(TutorialManager.MainSteps step)
		{
				// Only these arena tutorial steps are accepted on this screen; every other step
				// returns false.
				switch(step)
				{
				case TutorialManager.MainSteps.ArenaName:
				case TutorialManager.MainSteps.ArenaNameConfirm:
				case TutorialManager.MainSteps.ArenaDefenders:
				case TutorialManager.MainSteps.ArenaDefendersConfirm:
				case TutorialManager.MainSteps.ArenaSafe:
				case TutorialManager.MainSteps.ArenaSafeConfirm:
				case TutorialManager.MainSteps.ArenaBattle:
				case TutorialManager.MainSteps.ArenaSeasonInfo:
								return true;
				}
				
				return false;
		}
		
		//--------------------------------------
		//@ Helpers
		//--------------------------------------
		private bool checkShowSeasonRewards()
		{
			if (App.getTutorialManager().isActive())
				return false;
			
			if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEASON_REWARDS))
			{
				string seen			= PlayerPrefs.GetString(Constants.PLAYER_PREFS_SEASON_REWARDS);
				if (seen.CompareTo("true") == 0)
					return false;
			}
			
			return true;
		}

		private void markSeasonRewardsAsSeen()
		{
			// Writes the preference only when the key is absent, and saves at once so it survives
			// restarts.
			if (!PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEASON_REWARDS))
			{
				tooltipSeasonRewards.SetActive(false);
				PlayerPrefs.SetString(Constants.PLAYER_PREFS_SEASON_REWARDS, "true");
				PlayerPrefs.Save();
			}
		}
		
		private void ClosePopups()
		{
				// When several of these panels are open, one Back call closes only the first match
				// in Back's own order.
				if (uiHeroes.activeInHierarchy ||
						matchupManager.gameObject.activeInHierarchy ||
						rankingManager.gameObject.activeInHierarchy ||
						safeManager.gameObject.activeInHierarchy ||
						logManager.gameObject.activeInHierarchy)
						Back();
		}

		//--------------------------------------
		//@ Callbacks
		//--------------------------------------
		public override bool OnEventAD(string key, string status, string param)
		{
				Debug.Log("OnEventAD (Creation) = " + key + ", status= " + status + ",param = " + param);
				base.OnEventAD(key, status, param);
				
				//region FinishedAd
				if (!string.IsNullOrEmpty(key) && key.CompareTo("Finished") == 0)
				{
						App.getNetworkManager().ShowLoading(false);
						
						if (App.getAnalytics().isVideoRewarded(status) ||
								App.getAnalytics().isVideoSkipped(status) ||
								!App.getAnalytics().isVideoAborted(status))
						{
								if (string.IsNullOrEmpty(param))
								{
										App.ShowModalPanel(App.T("error"), App.T("unknown"), ModalPanelManager.Avatar.COLONELERROR);
										return false;
								}
								
								try
								{
										safeManager.CollectGoldConfirm(true);
										return true;
								}
								catch (System.Exception e)
								{
										Debug.LogWarning("Exception Creating Ad Safe:" + e);
										App.ShowModalPanel(App.T("error"), App.T("unknown"), ModalPanelManager.Avatar.COLONELERROR);
										return false;
								}
						}
						else if (App.getAnalytics().isVideoAborted(status))
						{
								App.ShowModalPanel(App.T("error"), App.T("videoNotAvailable"), ModalPanelManager.Avatar.COLONELERROR);
								return false;
						}
				}
				
				return false;
		}

		/// <summary>
		/// Each call closes one layer in priority order: defender editing, rewards, enemies, NPCs,
		/// ranking, safe, log, then chests. With nothing open it leaves the scene: BattleHUB
		/// returns to the battle hub, Menu loads the Menu scene, and anything else loads the Map.
		/// The tutorial gate can block all of this.
		/// </summary>
		public void Back()
		{
				if( !App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
						return;
				
				if (uiHeroes.activeInHierarchy)											//	DEFENDERS
				{
						App.PlayUI(AudioCommon.ui_back_click);
						// Leaving editing through Back throws away unsaved lineup changes.
						StartCoroutine(ResetDefenders());

						_heroTouchDisabled		=	true;
						buttonsCanvas.SetActive(true);
						uiHeroes.SetActive(false);
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (arenaRewardsManager.gameObject.activeInHierarchy)				//	ARENA_REWARDS
				{
						App.PlayUI(AudioCommon.ui_back_click);
						arenaRewardsManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (matchupManager.gameObject.activeInHierarchy)					//	ENEMIES
				{
						App.PlayUI(AudioCommon.ui_back_click);
						matchupManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (arenaNpcsManager.gameObject.activeInHierarchy)					//	NPCS OPPONENT
				{
						App.PlayUI(AudioCommon.ui_back_click);
						arenaNpcsManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
				}
				else if (rankingManager.gameObject.activeInHierarchy)					//	RANKING
				{
						App.PlayUI(AudioCommon.ui_back_click);
						rankingManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (safeManager.gameObject.activeInHierarchy)						//	SAFE
				{
						App.PlayUI(AudioCommon.ui_back_click);
						safeManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
						
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (logManager.gameObject.activeInHierarchy)						//	LOG
				{
						App.PlayUI(AudioCommon.ui_back_click);
						logManager.gameObject.SetActive(false);
						darkPanel.SetActive(false);
					
						// The attacked-log badge is reread after the log closes.
						logsMark.Show	=	App.getSaveGame().getBadgeStatus("onlineAttacked");
						Analytics.Send_Navigation(Analytics.paramScreen.arena_menu, string.Empty);
				}
				else if (chestsManager.gameObject.activeInHierarchy)					//	CHESTS
				{
						App.PlayUI(AudioCommon.ui_back_click);
						chestsManager.Close();
						
						// The rewards panel comes back only once Close has really deactivated the
						// chest panel.
						if (!chestsManager.gameObject.activeInHierarchy)
						{
								arenaRewardsManager.gameObject.SetActive(true);
						}
				}
				else			//MENU
				{
						// No second scene load starts while one is already in progress.
						if (App.loadingScene)
								return;

						App.PlayBackSoundAfterSceneLoad(true);
						
						if (! string.IsNullOrEmpty(fromScreen) && fromScreen.CompareTo("BattleHUB") == 0)
						{
								MenuManager.Open("openBattleHUB");
						}
						else if (! string.IsNullOrEmpty(fromScreen) && fromScreen.CompareTo("Menu") == 0)
						{
								LoadSceneAsync("Menu", false);
						}
						else
						{
								Analytics.Send_Navigation(Analytics.paramScreen.battleMap, string.Empty);
								LoadSceneAsync("Map", false);
						}
				}
		}
}
