/*
 * Runs the gym scene, where the player puts up to four saved heroes into training slots, each with
 * a treadmill, a loaded 3D model and a training dialog. A click arrives either from a list item's
 * button or from a raycast on a hero model, and goes to OnHeroClick. OnHeroClick only plays
 * feedback and sends a "heroTraining" query with a tag; the matching work (trainHero, restHero,
 * maxLvlHero, treadmill unlock) runs in OnNetworkResponse once the server answers. The methods
 * share the slot array heroesSelected and two dictionaries keyed by hero uid. After every slot or
 * lock change, SetNextSelectionAvailable recomputes nextSelection. Start must run first, because
 * it builds these collections and the per-slot treadmill groups.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using Core.Network;
using ShopUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class GymManager : Runner
{
	
	[Header("Click Particles")]
	public List<GameObject>									spawnParticles;					// A list of game objects instantiated for click particles
	
	[Header("Training Dialog")]
	public List<TrainOverlayXP>								trainingDialogs;

	/// <summary>
	/// The four treadmill lists are grouped by slot index in Start. Each object in a list gets a
	/// Start or Stop trigger if it has an Animator, and is otherwise shown or hidden.
	/// </summary>
	public List<GameObject> 								treadmill1;
	public List<GameObject> 								treadmill2;
	public List<GameObject> 								treadmill3;
	public List<GameObject> 								treadmill4;
	[Header("Treadmills")]
	public List<Renderer>									treadmills;
	/// <summary>
	/// There is one lock object per slot index, shown while the save game reports that slot as
	/// train-locked.
	/// </summary>
	public List<GameObject>									locks;

	private Dictionary<string, HeroSelectionItem>			mHeroSelectionDictionary;		// (string) heroUID -> (HeroSelectionItem)
	/// <summary>
	/// Entries are added in iLoadModel and removed in restHero before the model fades out, so a
	/// resting hero is no longer found here.
	/// </summary>
	private Dictionary<string, GameObject>					mHeroModelDictionary;			// (string) heroUID -> (GameObject) model

	[Header("Properties")]
	public GameObject										unlockInfoModal;
	public Text												unlockCost;
	public GameObject 										HeroBubbleCanvas;				// The whole character relative panel
	public HUDCoinCounter									goldCounter;					// Pairs the gold sign and the user's corresponding quantity
	public HUDCoinCounter									gemsCounter;					// Pairs the gem sign and the user's corresponding quantity
	public GameObject										close;							// Straight away closes the current panel
	public GameObject										uiGroup;						// Contains the models for displaying hero details to the user
	public GameObject										okButton;
	public CharacterInfoModal								infoModal;						// Displays useful information about the selected hero	
	public Animator											hintAnimator;					// Used to play a tutorial animation
	public ScrollRect 										scrollEx;
	public Transform										heroesContent;
	public Transform										progressBarPanel;
	public GameObject 										template;
	/// <summary>
	/// Start replaces this with four entries; null marks a free slot, otherwise the entry holds the
	/// uid of the hero training there.
	/// </summary>
	public string[]											heroesSelected;					//Heroes that are currently selected 				
	public Transform[]										heroPositions;
	public AudioClip 										lvlUpAudio;

	/// <summary>
	/// Holds the first slot that is free and unlocked, or -1 when there is none. It starts at 0, so
	/// during Start the first restored hero lands in slot 0, and each trainHero call then
	/// recomputes it.
	/// </summary>
	private int 											nextSelection;
	private Sprite 											_silverStar;
	private Sprite											_evolvedStar;
	
	/// <summary>
	/// Set while iDissapear fades a model, so raycast clicks in Update are ignored until the fade
	/// ends.
	/// </summary>
	private bool											_heroTouchDisabled;
	private bool											_forceAllowBack;
	
	private List<List<GameObject>> 							treadmillAnimators;
	private Shader 											_treadmillON;
	private Shader 											_treadmillOFF;

	public Text 											hint;

	/// <summary>
	/// The slot index picked in UnlockTreadmill, kept until the player answers the cost modal.
	/// </summary>
	private int 											_treadmillUnlocking = 0;
	
	/// <summary>
	/// These are static so that values set by Open, before the scene loads, reach the new instance;
	/// Close reads them and then clears them.
	/// </summary>
	public static string[]									s_openParams = null;
	public static string									_fromScreen = null;
	
	/// <summary>
	/// Stores the parameters and the calling screen name, then asks the current runner to load the
	/// Gym scene asynchronously.
	/// </summary>
	public static void Open(string[] paramList, string fromScreen = null)
	{
		s_openParams = paramList;
		_fromScreen = fromScreen;

		App.getNetworkManager().GetRunner().LoadSceneAsync("Gym");
	}
	
	public override void Awake()
	{
		_forceAllowBack = false;
		
		_silverStar = VResources.Load<Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
		
		_heroTouchDisabled = false;

		_treadmillON  = Shader.Find("Custom/UVMoving");
		_treadmillOFF = Shader.Find("Core/SceneSimple");
	}


	/// <summary>
	/// If StartCheck fails, the method returns before any collection is built.
	/// </summary>
	public override void Start()
	{
		if (!StartCheck())
		{
			return;
		}
		
		treadmillAnimators = new List<List<GameObject>>();
		treadmillAnimators.Add(treadmill1);
		treadmillAnimators.Add(treadmill2);
		treadmillAnimators.Add(treadmill3);
		treadmillAnimators.Add(treadmill4);
			
		mHeroSelectionDictionary = new Dictionary<string, HeroSelectionItem>();
		mHeroModelDictionary = new Dictionary<string, GameObject>();
		heroesSelected = new string[4];
		
		Dictionary<string, SavedHeroInfo> heroesList = App.getSaveGame().getSavedHeroesInfo(true);
		
		// Each saved hero gets one list item cloned from template.
		foreach(KeyValuePair<string, SavedHeroInfo> kv in heroesList)
		{
			// Add a new corresponding item					
			GameObject item = Instantiate(template) as GameObject;
			HeroSelectionItem heroItem = item.GetComponent<HeroSelectionItem>();
			
			ButtonEx btnEx = item.GetComponent<ButtonEx>();
			
			// Init. hero progress ui
			ButtonProgress bp = heroItem.GetComponent<ButtonProgress>();
			
			// While the tutorial is active, the long-press progress button of every item is turned
			// off.
			if(App.getTutorialManager().isActive())
			{
				bp.disabled = true;
			}
			
			bp.progressPanel = progressBarPanel;
			bp.contentPanel = heroesContent;
			
			heroItem.transform.SetParent(heroesContent,false);
			heroItem.Init(kv.Key, kv.Value);
			
			// heroItem is declared inside the loop, so each listener captures its own item.
			btnEx.onClick.AddListener(() => { OnHeroClick(heroItem); });
			
			// The item's name is the hero key, but models are named by uid in iLoadModel, and
			// Update's raycast looks up the dictionary by that model name.
			heroItem.name = kv.Value.key;
			heroItem.uid = kv.Key;
			
			mHeroSelectionDictionary.Add(kv.Key, heroItem);

			// Heroes already training are put back into slots in the order the saved list is
			// iterated, each taking the current nextSelection.
			if(kv.Value.training > 0)
			{
				trainHero(kv.Key, false);
			}
		}

		// Clones made above came from the active template and stay active. Items added later in
		// OnNetworkResponse have to be activated explicitly.
		template.SetActive(false);
		
		// Shows the lock objects and recomputes nextSelection, since locks can exclude slots that
		// trainHero considered free.
		SyncTrainLocks();
		
		App.getTutorialManager().showMsg();
	}

	/// <summary>
	/// Rebuilds the hero's stats from level, tier and evolve, and returns true when the level has
	/// reached or passed maxLevel.
	/// </summary>
	private bool isLevelMax(HeroSelectionItem item)
	{
		HeroBasicInfo heroInfo =  item.heroInfo;
		HeroDefinition heroDef = App.getHeroList()[ heroInfo.key ];
		HeroStats heroStats = heroDef.calculateStats( heroInfo.level, heroInfo.tier, null, heroInfo.evolve );

		if(heroStats.level < heroStats.maxLevel){
			return false;
		}
		return true;
	}


	public override void Update()
	{
		base.Update();
		
		// Escape is ignored while a modal, a network request or the shop is active. Otherwise it
		// closes the first of these that is open: the event canvas, then the info modal, then the
		// screen itself.
		if (Input.GetKeyDown(KeyCode.Escape) && !App.isActiveModal() && !App.getNetworkManager().isRequestActive() && !App.getNetworkManager().isShopActive())
		{
			if (GameObject.Find("Runtime - EventCanvas"))
			{
				EventCanvas.FindAndClose();
			}
			else if (infoModal.gameObject.activeInHierarchy)
			{
				CloseInfoModal();
			}
			else if (close.activeInHierarchy)
			{
				Close();
			}
		}


		if (!_heroTouchDisabled && !App.isActiveModal() && !infoModal.gameObject.activeInHierarchy && Input.GetMouseButtonDown(0))
		{
			RaycastHit hit = new RaycastHit();
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			// Casts up to 1000 units against layer 9 only, which is the layer iLoadModel gives
			// each hero model's root object.
			if (Physics.Raycast(ray, out hit, 1000f, 1 << 9))
			{
				GameObject hitObj = hit.collider.gameObject;
				if (hitObj)
				{
					HeroSelectionItem hero;
					mHeroSelectionDictionary.TryGetValue(hitObj.name, out hero);
					
					if (hero)
					{
						OnHeroClick(hero);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs only when the tutorial manager accepts a Hero event for this item. When checkConditions
	/// is true, the call goes through once more with false, so the tutorial and level checks run
	/// again before any request is sent.
	/// </summary>
	public void OnHeroClick(HeroSelectionItem item, bool checkConditions = true)
	{
		if (App.getTutorialManager().expectedEvent(TutorialManager.Events.Hero, item.gameObject))
		{
			// For a hero in a slot, the state of that slot's dialog decides what happens. MaxLvl
			// rests the hero locally with no query. LevelUP asks the server for a level-up. Any
			// other state asks to send the hero back to the inventory.
			if (item.Selected)
			{
				if (trainingDialogs[item.selectedPosition].MaxLvl)
				{
					restHero(item.uid);
				}
				else if (trainingDialogs[item.selectedPosition].LevelUP)
				{
					App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
					SpawnParticle(heroPositions[item.selectedPosition]);
					
					var sended = new Dictionary<string,object>();
					sended.Add("heroUID", item.uid);
					sended.Add("train", (int)HeroTrainingType.LevelUp);
					
					// The third argument is a tag that comes back as uid in OnNetworkResponse and
					// picks the switch case there.
					App.getNetworkManager().queryEvent("heroTraining", sended, "levelUP");

				}
				else
				{
					if (checkConditions && !isLevelMax(item))
					{
						OnHeroClick(item, false);
						return;
					}
					
					App.PlayUI(AudioCommon.sfx_shw_ui_close_click);
					
					var sended = new Dictionary<string,object>();
					sended.Add("heroUID", item.uid);
					sended.Add("train", (int)HeroTrainingType.BackToInventory);
					
					App.getNetworkManager().queryEvent("heroTraining", sended, "rest");
				}
			}
			else
			{
				// A hero already at max level cannot start training; the player only sees an
				// information modal.
				if(isLevelMax(item))
				{
					App.ShowModalPanel(App.T("gym"), App.T("gymMaxLvl"), ModalPanelManager.Avatar.COLONEL, string.Empty);
					return;
				}
				
				// A nextSelection of -1 means every unlocked slot is taken, so the click does
				// nothing.
				if (nextSelection != -1)
				{
					if (checkConditions)
					{
						OnHeroClick(item, false);
						return;
					}
					App.PlayUI(AudioCommon.sfx_shw_ui_light_click);
					
					var sended = new Dictionary<string,object>();
					sended.Add("heroUID", item.uid);
					sended.Add("train", (int)HeroTrainingType.Start);
					
					App.getNetworkManager().queryEvent("heroTraining", sended, "train");
				}
			}
		}
	}


	/// <summary>
	/// Frees the hero's slot and undoes what trainHero set up. selectedPosition is left unchanged
	/// and is used for every per-slot lookup below.
	/// </summary>
	private void restHero(string heroUID)
	{
		HeroSelectionItem item = null;
		mHeroSelectionDictionary.TryGetValue(heroUID, out item);
		if(item == null) return;

		// The slot is cleared before SetNextSelectionAvailable runs at the end, so the freed slot
		// can be chosen again.
		heroesSelected[item.selectedPosition] = null;
		
		item.Selected = false;
		item.highlight.SetActive(false);
		
		foreach(GameObject go in treadmillAnimators[item.selectedPosition])
		{
			Animator anim = go.GetComponent<Animator>();
			if(anim) 
				anim.SetTrigger("Stop");
			else 
				go.SetActive(false);
		}

		trainingDialogs[item.selectedPosition].Close();
		treadmills[item.selectedPosition].material.shader = _treadmillOFF;

		GameObject obj;
		// The model leaves the dictionary before it starts fading, so clicks and level-up lookups
		// by uid no longer find it.
		mHeroModelDictionary.TryGetValue(item.uid, out obj);
		if (obj != null)
		{
			mHeroModelDictionary.Remove(item.uid);
			StartCoroutine(iDissapear(obj));
		}

		SetNextSelectionAvailable ();
		Analytics.Send_TrainingEnd(heroUID);
	}

	/// <summary>
	/// With levelUp false, the hero is placed in the nextSelection slot, and its model and
	/// treadmill start. With levelUp true, the hero keeps its slot and resumes running after the
	/// pause levelUPHero put in place.
	/// </summary>
	private void trainHero(string heroUID, bool levelUp = false)
	{
		HeroSelectionItem item = null;
		mHeroSelectionDictionary.TryGetValue(heroUID, out item);
		if(item == null) return;

		if(!levelUp)
		{
			// With no free slot, the method returns early and skips the recompute at the end.
			if ( nextSelection == -1 ) return;

			// The slot is recorded in heroesSelected before iLoadModel starts, because the
			// coroutine checks that entry after loading to confirm the hero is still there.
			item.selectedPosition = nextSelection;
			heroesSelected[nextSelection] = item.uid;
			item.Selected = true;
			item.highlight.SetActive (true);

			StartCoroutine(iLoadModel(item, nextSelection));
			foreach(GameObject go in treadmillAnimators[nextSelection])
			{
				Animator anim = go.GetComponent<Animator>();
				if(anim) 
					anim.SetTrigger("Start");
				else 
					go.SetActive(true);
			}
		}
		else
		{

			foreach(GameObject go in treadmillAnimators[item.selectedPosition])
			{
				Animator anim = go.GetComponent<Animator>();
				if(anim) 
					anim.SetTrigger("Start");
				else 
					go.SetActive(true);
			}
			GameObject obj;
			mHeroModelDictionary.TryGetValue(item.uid, out obj);
			if (obj)
			{
				// Turns the root by the opposite of the yaw that levelUPHero applies to the
				// ActorScript's transform. That yaw is 200 degrees for slots 0 and 1, and 100 for
				// slots 2 and 3.
				if ( item.selectedPosition < 2 )
				{
					obj.transform.Rotate(new Vector3( 0, -200, 0));
				}
				else
				{
					obj.transform.Rotate(new Vector3( 0, -100, 0));
				}
				
				
				ActorScript aScript = obj.GetComponentInChildren<ActorScript>();
				
				if(aScript != null) 
				{
					aScript.PlayAnimationBool("running", true);
					aScript.PlayAnimationSafe("Run");
					// Clearing LevelUP means the next click on this hero takes the rest branch of
					// OnHeroClick instead of requesting another level-up.
					trainingDialogs[item.selectedPosition].LevelUP = false;
					trainingDialogs[item.selectedPosition].UpdateInfo(item.heroInfo);
				}
				
			}
			treadmills[item.selectedPosition].material.shader = _treadmillON;
			Analytics.Send_TrainingReset(heroUID);

		}
		
		
		
		SetNextSelectionAvailable ();
	}


	/// <summary>
	/// Pauses a training hero for a level-up. It turns the actor, stops its running animation, and
	/// stops that slot's treadmill. It acts only when both the model and the list item exist for
	/// the uid.
	/// </summary>
	public void levelUPHero(string uid)
	{
		GameObject obj;
		
		mHeroModelDictionary.TryGetValue(uid, out obj);
		HeroSelectionItem item;
		mHeroSelectionDictionary.TryGetValue(uid, out item);
		
		if (obj && item)
		{
			ActorScript aScript = obj.GetComponentInChildren<ActorScript>();
			if ( item.selectedPosition < 2 )
			{
				aScript.transform.Rotate(new Vector3(0, 200, 0));
			}
			else
			{
				aScript.transform.Rotate(new Vector3(0, 100, 0));
			}
			
			if(aScript != null) 
			{
				aScript.PlayAnimationBool("running", false);
			}

			foreach(GameObject go in treadmillAnimators[item.selectedPosition])
			{
				Animator anim = go.GetComponent<Animator>();
				if(anim) 
					anim.SetTrigger("Stop");
				else 
					go.SetActive(false);
			}
			treadmills[item.selectedPosition].material.shader = _treadmillOFF;
		}
		
	}

	/// <summary>
	/// Marks the slot's dialog as MaxLvl, so the next click on this hero calls restHero directly
	/// without a server query.
	/// </summary>
	public void maxLvlHero(string uid)
	{
		HeroSelectionItem item;
		
		mHeroSelectionDictionary.TryGetValue(uid, out item);
		
		if (item)
		{
			trainingDialogs[item.selectedPosition].MaxLvl = true;
		}
		
	}

	
	// Instatiates an element of particles
	private void SpawnParticle(Transform src)
	{
		// Only the first prefab in spawnParticles is used. With a src, the particle is parented to
		// it 4 units up in local space with no local rotation; without one, it keeps the prefab's
		// own placement.
		GameObject particle = Instantiate(spawnParticles[0]) as GameObject;
		
		if(particle != null)
		{
			if (src != null)
			{
				particle.transform.SetParent(src, false);	
				particle.transform.localPosition = new Vector3(0f, 4f, 0f);
				particle.transform.localEulerAngles = Vector3.zero;	
			}
			particle.SetActive(true);
		}
	}


	/// <summary>
	/// Fades a removed hero model to transparent and then destroys it. Touch on models stays
	/// disabled for the whole fade.
	/// </summary>
	private IEnumerator iDissapear(GameObject model)
	{
		_heroTouchDisabled = true;
		
		// This looks only at the model's root object, while iLoadModel searches children with
		// GetComponentInChildren.
		ActorScript aScript = model.GetComponent<ActorScript>();
		
		// Without an ActorScript there is nothing to fade, so touch is enabled again at once in
		// this branch.
		if (aScript == null)
		{
			Destroy(model, 0.2f);
			_heroTouchDisabled = false;
			yield break;
		}
		
		App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);
		SpawnParticle(aScript.transform);

		// Effect nodes flagged destroyOnDead are hidden first, so they are not left visible on a
		// model that is fading out.
		BattleManager.FXNode[] fxList = aScript.gameObject.GetComponentsInChildren<BattleManager.FXNode>();
		foreach(BattleManager.FXNode fx in fxList)
		{
			if (fx.config.destroyOnDead)
			{
				fx.gameObject.SetActive(false);
			}
		}
		aScript.SetShaderGroup(1);
		aScript.SetMaterialsColor(aScript.Tint);


		float t = 0;
		// t grows by 3 times the frame time, so the fade lasts about a third of a second. At 60
		// fps each step is 0.05, and about 20 frames pass before t exceeds 1.
		while (t <= 1f) 
		{
			t += 3 * Time.deltaTime;
			Color useTint = Color.LerpUnclamped(aScript.Tint, Color.clear, t);
			
			aScript.SetMaterialsColor(useTint);
			yield return null;
		}
		
		// The last loop pass can run with t above 1, and LerpUnclamped overshoots past clear, so
		// the exact final color is set here.
		aScript.SetMaterialsColor(Color.clear);
		Destroy(aScript.gameObject);

		_heroTouchDisabled = false;
	}
	
	/// <summary>
	/// Picks the lowest slot index that is empty and not train-locked. For example, with slot 0
	/// taken, slot 1 locked and slot 2 empty, the result is 2. When no slot qualifies, it sets -1
	/// and greys out the items.
	/// </summary>
	private void SetNextSelectionAvailable()
	{
		for (int i = 0; i < heroesSelected.Length; ++i)
		{
			if (heroesSelected[i] == null && !App.getSaveGame().isTrainLocked(i))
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
	/// Only items that are neither selected nor showing their locked marker get their disabled
	/// overlay toggled.
	/// </summary>
	private void DisableHeroes(bool disable)
	{
		foreach (var kv in mHeroSelectionDictionary)
		{
			if (!kv.Value.Selected && !kv.Value.locked.gameObject.activeInHierarchy)
			{
				kv.Value.disabled.gameObject.SetActive(disable);
			}
		}
	}
	
	/// <summary>
	/// Plays the spawn effect, waits one frame, then loads the hero's asset through HeroLoader.
	/// </summary>
	private IEnumerator iLoadModel(HeroSelectionItem item, int pos)
	{
		App.PlayUI(AudioCommon.sfx_zmen_ui_card_particle);
		SpawnParticle(heroPositions[pos]);
		yield return null;
		
		HeroLoader hl = new HeroLoader(item.key);
		yield return StartCoroutine(HeroLoader.iLoadHero(hl, false));
		
		// The model is built only if the slot still holds this uid once loading ends.
		if (heroesSelected[pos].CompareTo(item.uid) == 0)
		{
			// If no asset was found, the error is logged and the slot stays marked for this hero,
			// with no model and no open dialog.
			if (hl.loadedAsset == null)
			{
				Debug.LogErrorFormat("<b>iLoadModel - CharacterManager: {0}</b>\nNo se ha encontrado el modelo asociado", item.key);
				yield break;
			}

			GameObject charSelected = Instantiate(hl.loadedAsset) as GameObject;
			// Layer 9 and a name equal to the uid are what Update's raycast and dictionary lookup
			// rely on.
			charSelected.layer = 9;
			
			charSelected.name = item.uid;
			ActorScript actor = charSelected.GetComponentInChildren<ActorScript>();
			
			if(actor != null) 
			{
				actor.ApplySustanceGFX(item.key, item.heroInfo.evolve);
				actor.PlayAnimationBool("running", true);
				actor.PlayAnimationSafe("Run");
			}

			// Rotating before SetParent with worldPositionStays false keeps the -50 degree yaw
			// relative to the slot transform.
			charSelected.transform.Rotate(new Vector3( 0, -50, 0));
			charSelected.transform.SetParent(heroPositions[pos], false);

			// The indexer replaces any earlier entry for this uid instead of throwing.
			mHeroModelDictionary[item.uid] = charSelected;
			yield return null;

			trainingDialogs[pos].Open( actor, item.heroInfo );

			treadmills[pos].material.shader = _treadmillON;
		}

		hl = null;
	}

	public void OnHeroLongPress(HeroSelectionItem item)
	{
		App.PlayUI(AudioCommon.ui_appear_panel);
		// Resets the button's long-press flag, then hides the close button and the hero bubbles
		// while the info modal is open; CloseInfoModal restores both.
		item.GetComponent<ButtonEx>().firedLongPress = false;

		close.SetActive(false);
		HeroBubbleCanvas.SetActive(false);
		infoModal.gameObject.SetActive(true);
		
		infoModal.Init(item.heroInfo);
		
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "hero-" + item.heroInfo.key);
	}
	
	public void CloseInfoModal()
	{
		HeroBubbleCanvas.SetActive(true);
		close.SetActive(true);
		
		infoModal.Close();
	}

	/// <summary>
	/// Scrolls the hero list so the target item sits near its left edge. For example, with a
	/// 1000-wide canvas and 2500-wide content, the limit is -1500. An item at x 800 with width 200
	/// gives -600, which is inside the range from -1500 to 0.
	/// </summary>
	public IEnumerator iMoveTo(GameObject target)
	{
		Canvas fuseCanvas = GetComponent<Canvas>();
		RectTransform fuseHeroesRect = heroesContent.GetComponent<RectTransform>();
		
		// Get the item's rect
		RectTransform mainHeroRect = target.GetComponent<RectTransform>();
		Rect selectedRect = mainHeroRect.rect;
		
		// Turn the item's position into the center-left
		// it is the width that gets subtracted, the item's gameObject being a child of the scrollview's "content", the subtraction is valid
		Vector2 newPosition = new Vector2(selectedRect.width - mainHeroRect.anchoredPosition.x, 0);
		
		// Verify if the new position will overflow the list
		Rect contentRect = fuseCanvas.GetComponent<RectTransform>().rect;
		float maxPositionX = contentRect.width - fuseHeroesRect.rect.width;
		
		// Verify the boundaries
		if (newPosition.x < maxPositionX)
		{
			newPosition = new Vector2(maxPositionX, 0);
		}
		
		if (newPosition.x > 0)
		{
			newPosition = new Vector2(0, 0);
		}
		
		// Smoothly move the contents
		Vector2 origin = fuseHeroesRect.anchoredPosition;
		// delta starts at 0.05 and rises by 0.1 each frame. Vector2.Lerp clamps it, so after 11
		// frames the position equals the target and the rounded comparison ends the loop.
		float delta = 0.05f;
		while (Math.Round(fuseHeroesRect.anchoredPosition.x) != Math.Round(newPosition.x))
		{
			fuseHeroesRect.anchoredPosition = Vector2.Lerp(origin, newPosition, delta);
			delta += 0.1f;
			yield return null;
		}
	}
	
	/// <summary>
	/// A "moveTo" key scrolls to the sender. Any other key whose sender has a HeroSelectionItem
	/// opens that hero's info modal. The base handler always runs afterwards.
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
		
		return base.OnAction(key, sender);
	}
	
	public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
	{
		if (query == "heroTraining")
		{
			var error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("gym"), string.Format(App.T(error), new string[0]), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			}
			else
			{
				var uidParam = string.Empty;
				
				HeroSelectionItem item = null;
				// Only the first hero in the reward is read. It refreshes its list item and
				// supplies the uid used by the tag switch below.
				if (sReward != null && sReward.heroes != null)
				{
					foreach (var kv in sReward.heroes)
					{
						uidParam = kv.Key;
						mHeroSelectionDictionary.TryGetValue(uidParam, out item);
						if (item)
						{
							item.Init(kv.Key, kv.Value);
						}
						break;
					}
				}
				
				if (!string.IsNullOrEmpty(uidParam))
				{
					if(uid != null)
					switch (uid)
					{
						case "train":
							trainHero(uidParam);
							Analytics.Send_TrainingStart(uidParam);
							break;
						case "rest":
							restHero(uidParam);
							break;
						case "levelUP":
							if(item)
							{
								App.PlaySound(lvlUpAudio);
								
								HeroDefinition heroDefinition = App.getHeroList()[ item.heroInfo.key ];
								HeroStats heroStats = heroDefinition.calculateStats( item.heroInfo.level, item.heroInfo.tier, null, item.heroInfo.evolve );
								
								// Below max level, the hero resumes running in its slot; at max
								// level, its dialog is marked so the next click rests it.
								if(heroStats.level < heroStats.maxLevel){
									trainHero(uidParam, true);
								}else{
									maxLvlHero(uidParam);
								}
								
							}
							
							break;
					}
				}

				// Unlock tags carry the slot after an underscore. For example, "unlockTreadmill_2"
				// unlocks slot 2. A part that fails to parse leaves idNum at 0.
				if(uid.StartsWith("unlockTreadmill"))
				{
					string[] parts = uid.Split('_');
					string idStr = Util.TryGetValue<string>(parts, 1);
					if(!string.IsNullOrEmpty(idStr))
					{
						int idNum;
						int.TryParse(idStr, out idNum);
						App.getSaveGame().unlockTreadmill(idNum);
						SyncTrainLocks();
					}
				}

				SyncUI(sReward, true);
			}
		}
		else if (query == "expandHeroSlots")
		{
			var error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("expandSlots"), string.Format(App.T(error), new string[0]), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			}
			else
			{
				if (App.getNetworkManager().isShopActive())
				{
					App.getNetworkManager().GetShop().SyncUI(sReward, true);
				}
				
				App.ShowModalPanel(App.T("expandSlots"), App.T("expandSlotsConfirm"), ModalPanelManager.Avatar.COLONEL, string.Empty);
			}
		}
		else if (query == "marketManager")
		{
			var error = response.Error;
			if (!string.IsNullOrEmpty(error))
			{
				App.ShowModalPanel(App.T("market"), string.Format(App.T(error), new string[0]), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			}
			else
			{
				// This reads the response body directly instead of the sReward argument.
				ServerRewards sReward2 = Util.JSON_Deserialize<ServerRewards>(response.Data);
				if (sReward2 != null && sReward2.heroes != null)
				{
					foreach (var kv in sReward2.heroes)
					{
						// The template stays the first child of heroesContent, so a hero with sort
						// index 0 goes to sibling position 1.
						int newPos = 1 + App.getSaveGame().getSortHeroIndex(kv.Key); // 1 for template
						
						// Add a new corresponding item					
						GameObject item = Instantiate(template) as GameObject;
						
						// The template has been inactive since Start, so each new clone is
						// activated here.
						item.SetActive(true);
						HeroSelectionItem heroItem = item.GetComponent<HeroSelectionItem>();
						
						ButtonEx btnEx = item.GetComponent<ButtonEx>();
						
						// Init. hero progress ui
						ButtonProgress bp = heroItem.GetComponent<ButtonProgress>();
						
						if(App.getTutorialManager().isActive())
						{
							bp.disabled = true;
						}
						
						bp.progressPanel = progressBarPanel;
						bp.contentPanel = heroesContent;
						
						heroItem.transform.SetParent(heroesContent, false);
						heroItem.transform.SetSiblingIndex(newPos);
						
						heroItem.Init(kv.Key, kv.Value);
						
						btnEx.onClick.AddListener(() => { OnHeroClick(heroItem); });
						
						heroItem.name = kv.Value.key;
						heroItem.uid = kv.Key;
						
						// Dictionary.Add throws if a list item for this uid already exists.
						mHeroSelectionDictionary.Add(kv.Key, heroItem);
					}
				}
			}
		}
		else if (query == "buyItemIAP")
		{
			OnCommonBuyItemIAP(response, uid, sReward);
		}
		
		return base.OnNetworkResponse(query, response, uid, sReward);
	}
	
	/// <summary>
	/// Splits events shaped like "action_value". On "close", the coin counters are resynced without
	/// effects. If the shop was the closed overlay, the hero bubbles hidden by OpenShop come back.
	/// </summary>
	public override void OnOverlayEvent(string eventName, string overlayType = "")
	{
		if (string.IsNullOrEmpty(eventName))
		{
			return;
		}
		
		string[] parts = eventName.Split('_');
		
		string act = Util.TryGetValue<string>(parts, 0);
		string val = Util.TryGetValue<string>(parts, 1);
		
		if (act.CompareTo("close") == 0)
		{
			SyncUI(null, false);
			
			if(!string.IsNullOrEmpty(overlayType) && overlayType.CompareTo("shop") == 0)
			{
				HeroBubbleCanvas.SetActive(true);
				Analytics.Send_Navigation(Analytics.paramScreen.fuse);
			}
		}
	}
	
	/// <summary>
	/// Each counter receives the difference between the saved amount and what it already shows. For
	/// example, 500 saved gold against 450 shown passes +50.
	/// </summary>
	public override void SyncUI(ServerRewards serverRewards, bool showFX)
	{
		var saveGame = App.getSaveGame();
		
		// Sync resource coins
		goldCounter.onCoinReceived(App.getNID(), saveGame.getGold() - goldCounter.value, showFX);
		
		// Sync gems
		gemsCounter.onCoinReceived(App.getNID(), saveGame.getGems() - gemsCounter.value, showFX);
	}

	/// <summary>
	/// Remembers the slot, hides the hero bubbles, and shows the unlock modal with the gem cost
	/// from the game config.
	/// </summary>
	public void UnlockTreadmill(int pos)
	{
		App.PlayUI(AudioCommon.ui_appear_panel);
		_treadmillUnlocking = pos;
		HeroBubbleCanvas.SetActive(false);
		unlockInfoModal.SetActive(true);
		unlockCost.text = App.getGameConfigData().gameData.trainUnlockCost.ToString();
	}
	public void UnlockTreadmillAnswer(bool proceed)
	{
		App.PlayUI(AudioCommon.ui_back_click);
		unlockInfoModal.SetActive(false);
		if(proceed)
		{
			// The gem balance is checked locally before any query. With too few gems, the recharge
			// modal opens: its yes button opens the shop, and its no button restores the bubbles
			// through CloseRechargeQ.
			if(App.getSaveGame().getGems() < App.getGameConfigData().gameData.trainUnlockCost)
			{
				App.ShowModalPanel(App.T("error"), App.T("rechargeGems"), App.T("ok"), delegate {
					OpenShop("gems_recharge");
				}, App.T("no"), CloseRechargeQ, ModalPanelManager.Avatar.COLONELERROR, "gems");
				return;
			}

			var sended = new Dictionary<string,object>();
			// The slot index goes under the "heroUID" key, and it is also appended to the tag so
			// the response handler can unlock the same slot.
			sended.Add("heroUID", _treadmillUnlocking);
			sended.Add("train", (int)HeroTrainingType.Unlock);
			
			App.getNetworkManager().queryEvent("heroTraining", sended, "unlockTreadmill_"+_treadmillUnlocking);
		}
		HeroBubbleCanvas.SetActive(true);
	}

	/// <summary>
	/// Lock objects are matched to slots by index. nextSelection is recomputed afterwards because
	/// lock state decides which slots can be chosen.
	/// </summary>
	public void SyncTrainLocks()
	{
		for(int i = 0 ; i<locks.Count; i++){
			locks[i].SetActive( App.getSaveGame().isTrainLocked(i) );
		}
		
		SetNextSelectionAvailable();
	}

	/// <summary>
	/// For the GymInfo step, the method returns true only when slot 0 is the next free slot.
	/// Otherwise it completes the step locally, reports it to the server, and returns false. Every
	/// other step returns false.
	/// </summary>
	public override bool isValid (TutorialManager.MainSteps step)
	{
		if(step == TutorialManager.MainSteps.GymInfo)
		{
			if(nextSelection != 0)
			{
				App.getTutorialManager().TryCompleteStep(TutorialManager.MainSteps.GymInfo, true, false);
				var sended = new Dictionary<string, object>();
				sended.Add("tutorialStep", TutorialManager.MainSteps.GymInfo.ToString());
				App.getNetworkManager().queryEvent("tutorialEvent", sended, string.Empty, -1f);
				return false;
			}
			else
			{
				return true;
			}
		}
		return false;
	}
	#region Buttons methods
	/// <summary>
	/// Nothing happens while a scene is loading, or when the tutorial does not accept a Back event,
	/// unless _forceAllowBack is set.
	/// </summary>
	public void Close()
	{
		if(!App.loadingScene)
		{
			if (!_forceAllowBack && !App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
			{
				return;
			}

			// Returning to Characters reopens the hero given as the second open parameter when
			// parameters exist; otherwise Menu is loaded.
			if(!string.IsNullOrEmpty(_fromScreen) && _fromScreen.CompareTo("Characters") == 0)
			{
				App.PlayBackSoundAfterSceneLoad(true);
				if (s_openParams != null)
				{
					string mode = Util.TryGetValue<string>(s_openParams, 0);
					string uid = Util.TryGetValue<string>(s_openParams, 1);
					CharacterManager.Open(new string[] { "mainHero", uid } );
				}
				else
				{
					LoadSceneAsync("Characters");
				}
			}
			else 
			{
				App.PlayBackSoundAfterSceneLoad(true);
				LoadSceneAsync("Menu");
			}
			
			// The statics are cleared so that the next Open call starts without stale parameters.
			s_openParams = null;
			_fromScreen = null;
		}
	}
	
	/// <summary>
	/// The click sound plays before the tutorial gate, so a refused tap still sounds. The bubbles
	/// are hidden until OnOverlayEvent sees the shop close.
	/// </summary>
	public override void OpenShop(string tab)
	{
		App.PlayUI(AudioCommon.ui_generic_click);

		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Shop))
		{
			return;
		}

		HeroBubbleCanvas.SetActive(false);
		ShopManager.Open(tab, true);
	}
	
	#endregion


	#region OkButton

	private void CloseRechargeQ(){
		HeroBubbleCanvas.SetActive(true);
	}

	#endregion
	
	/// <summary>
	/// Returns the active runner when it is a GymManager, and null when there is no network
	/// manager, no runner, or a runner of another type.
	/// </summary>
	public static GymManager getSceneInstance()
	{
		NetworkManager networkManager = App.getNetworkManager();
		if (networkManager == null)
		{
			return null;
		}
		
		Runner runner = networkManager.GetRunner();
		if (runner == null)
		{
			return null;
		}
		
		if (runner is GymManager)
		{
			return runner as GymManager;
		}
		
		return null;
	}
}
