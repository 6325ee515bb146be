/*
 * Shows a hero's evolution panel, lists the crystals the evolution needs, and starts the evolution
 * request. UpdatePanel picks one of three layouts: no evolution defined, already evolved, or not
 * yet evolved. For the last one it builds one material row per required crystal and stores each
 * row under its crystal key. UpdateCrystals later refreshes those stored rows from new crystal
 * counts and works out the progress bar and the disabled-button overlay again. Evolve reads that
 * overlay to decide between a warning, skipping the confirmation during a tutorial, or a
 * confirmation dialog. ConfirmEvolveQuery sends the network event.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterManagerEvolve : MonoBehaviour
{
	public Image basic;

	public GameObject evolveArrows;

	public GameObject basicStars;

	public Image evolved;

	public GameObject evolvedStars;

	public GameObject evolveEnabled;

	public GameObject evolveDisabled;

	public Text improvement1;

	public Text improvement2;

	public Slider bar;

	public GameObject improvements;

	public GameObject evolveArea;

	public GameObject evolvedArea;

	public Transform evolveMaterials;

	public GameObject evolveButtonDisabled;

	public CharacterManager characterManager;

	public CombineCrystals combine;

	public List<GameObject> evolveHideObjects;

	[Space(10f)]
	public GameObject wiseUp_prefab;

	/// <summary>
	/// Row prefab for one required crystal, loaded from Resources in Awake; UpdatePanel
	/// instantiates it once per material.
	/// </summary>
	private GameObject _prefab;

	private string uid;

	private string heroKey;

	/// <summary>
	/// Material rows keyed by crystal key. UpdatePanel replaces the dictionary on each call and
	/// fills it only in the not-yet-evolved layout; UpdateCrystals reads it.
	/// </summary>
	private Dictionary<string, CharacterEvolveMaterial> mEvolveMaterialDictionary;

	public void Awake()
	{
		string path = "UI/Windows/Characters/EvolveMaterial";
		this._prefab = (Resources.Load(path) as GameObject);
		// The template is kept inactive in the scene; ConfirmEvolveConfirmed activates each copy
		// it makes.
		this.wiseUp_prefab.SetActive(false);
	}

	/// <summary>
	/// Rebuilds the panel for the saved hero whose uid is key, and stores that uid and the hero
	/// definition key for the later evolve calls. If HeroBasicInfo.Create fails it returns before
	/// any rows are destroyed, but the row dictionary has already been emptied.
	/// </summary>
	public void UpdatePanel(string key)
	{
		int num = 0;
		int num2 = 0;
		this.mEvolveMaterialDictionary = new Dictionary<string, CharacterEvolveMaterial>();
		this.uid = key;
		SavedHeroInfo savedHeroInfo = App.getSaveGame().getSavedHeroInfo(key);
		this.heroKey = savedHeroInfo.key;
		HeroBasicInfo heroBasicInfo = new HeroBasicInfo();
		if (!heroBasicInfo.Create(savedHeroInfo, string.Empty))
		{
			return;
		}
		HeroDefinition heroDefinition = App.getHeroList()[savedHeroInfo.key];
		this.basic.sprite = Util.getHeroSprite(heroBasicInfo, "ingame", 0);
		// Old rows are cleared in every layout, so an evolved hero or one that cannot evolve shows
		// no leftover materials.
		this.resetEvolveMaterials();
		if (heroDefinition.evolve != null)
		{
			this.evolved.sprite = Util.getHeroSprite(heroBasicInfo, "ingame", 1);
			// Sprite variant 0 is the basic look and 1 is the evolved look; a hero with evolve
			// above 0 only shows the evolved portrait and area.
			if (savedHeroInfo.evolve > 0)
			{
				this.basic.transform.parent.gameObject.SetActive(false);
				this.evolved.transform.parent.gameObject.SetActive(true);
				this.evolveArrows.SetActive(false);
				this.evolvedArea.SetActive(true);
				this.evolveArea.SetActive(false);
				this.evolveEnabled.SetActive(true);
				this.evolveDisabled.SetActive(false);
				this.improvements.SetActive(false);
			}
			else
			{
				this.basic.transform.parent.gameObject.SetActive(true);
				this.evolved.transform.parent.gameObject.SetActive(true);
				this.evolveArrows.SetActive(true);
				this.evolvedArea.SetActive(false);
				this.evolveArea.SetActive(true);
				this.evolveEnabled.SetActive(true);
				this.evolveDisabled.SetActive(false);
				this.improvements.SetActive(true);
				List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
				foreach (KeyValuePair<string, int> item in heroDefinition.evolve)
				{
					list.Add(item);
				}
				// Orders the materials so that keys whose text without the last character differs
				// from the hero's substance come first, because false sorts before true. Keys
				// within each group are then ordered by string comparison.
				list.Sort((KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2) =>
				{
					bool sameSubstance1 = pair1.Key.Remove(pair1.Key.Length - 1).CompareTo(heroBasicInfo.substance.ToString()) == 0;
					bool sameSubstance2 = pair2.Key.Remove(pair2.Key.Length - 1).CompareTo(heroBasicInfo.substance.ToString()) == 0;
					int result = sameSubstance1.CompareTo(sameSubstance2);
					if (result == 0)
					{
						result = pair1.Key.CompareTo(pair2.Key);
					}
					return result;
				});
				for (int i = 0; i < list.Count; i++)
				{
					int currentAmount = App.getSaveGame().getCrystal(list[i].Key);
					int num3 = list[i].Value;
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this._prefab);
					CharacterEvolveMaterial component = gameObject.GetComponent<CharacterEvolveMaterial>();
					component.key = list[i].Key;
					// The last character of a crystal key is read as its power digit; a key ending
					// in "3" gives power 3. Convert.ToInt32 throws if that character is not a
					// number.
					component.power = Convert.ToInt32(component.key.Substring(component.key.Length - 1));
					component.transform.SetParent(this.evolveMaterials, false);
					component.icon.sprite = Util.getItemSprite("crystal", list[i].Key);
					component.RequiredAmount = num3;
					component.CurrentAmount = currentAmount;
					num += num3;
					// Owned crystals count only up to the required amount, so surplus of one
					// crystal cannot make up for another. With requirements 3 and 2 and holdings 5
					// and 0, progress is 3 of 5, which is 60.
					num2 += ((currentAmount <= num3) ? currentAmount : num3);
					// component is declared inside the loop, so each listener captures its own
					// row.
					component.button.onClick.AddListener(delegate
					{
						this.OnClickCrystal(component);
					});

					// Dictionary.Add throws if the same crystal key occurs twice.
					this.mEvolveMaterialDictionary.Add(component.key, component);
				}
				// Integer percentage, truncated before the float cast. Example: 6 of 8 gives 75.
				// An empty evolve list makes the total 0 and leaves the bar as it is.
				if (num > 0)
				{
					this.bar.value = (float)(100 * num2 / num);
				}
				// The disabled overlay is also the flag Evolve checks, so it has to match the
				// crystal totals.
				if (num2 < num)
				{
					this.evolveButtonDisabled.SetActive(true);
				}
				else
				{
					this.evolveButtonDisabled.SetActive(false);
				}
			}
		}
		else
		{
			this.basic.transform.parent.gameObject.SetActive(true);
			this.evolved.transform.parent.gameObject.SetActive(false);
			this.evolveArrows.SetActive(false);
			this.evolveEnabled.SetActive(false);
			this.evolveDisabled.SetActive(true);
		}
	}

	/// <summary>
	/// Updates the current counts of existing material rows from the given crystal totals and
	/// ignores keys that have no row. It then recomputes the capped progress and overlay the same
	/// way UpdatePanel does, with the two counters in swapped roles.
	/// </summary>
	public void UpdateCrystals(Dictionary<string, int> crystals)
	{
		foreach (KeyValuePair<string, int> current in crystals)
		{
			CharacterEvolveMaterial characterEvolveMaterial;
			if (this.mEvolveMaterialDictionary.TryGetValue(current.Key, out characterEvolveMaterial))
			{
				characterEvolveMaterial.CurrentAmount = current.Value;
			}
		}
		int num = 0;
		int num2 = 0;
		foreach (CharacterEvolveMaterial current2 in this.mEvolveMaterialDictionary.Values)
		{
			num2 += current2.RequiredAmount;
			num += ((current2.CurrentAmount <= current2.RequiredAmount) ? current2.CurrentAmount : current2.RequiredAmount);
		}
		// With no material rows built, for example when the hero is already evolved, the bar is
		// left as it is.
		if (num2 > 0)
		{
			this.bar.value = (float)(100 * num / num2);
		}
		if (num < num2)
		{
			this.evolveButtonDisabled.SetActive(true);
		}
		else
		{
			this.evolveButtonDisabled.SetActive(false);
		}
		// The combine window gets the same counts only while it is active and enabled.
		if (this.combine.isActiveAndEnabled)
		{
			this.combine.UpdateCrystals(crystals);
		}
	}

	/// <summary>
	/// Crystals of power 1 only show a message that they cannot be combined; higher powers open the
	/// combine window for that row.
	/// </summary>
	private void OnClickCrystal(CharacterEvolveMaterial crystal)
	{
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CombineCrystal, null))
		{
			return;
		}
		if (crystal.power == 1)
		{
            Core.App.ShowModalPanel(Core.App.T("combine"), Core.App.T("noCombinable"), ModalPanelManager.Avatar.COLONEL, string.Empty);
        }
	    else
		{
			this.combine.Open(crystal);
		}
	}

	private void resetEvolveMaterials()
	{
		// Destroy takes effect at the end of the frame, so childCount stays the same while this
		// loop runs.
		for (int i = 0; i < this.evolveMaterials.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.evolveMaterials.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Button handler: plays a click, then does nothing unless the tutorial manager accepts the
	/// HeroEvolve event.
	/// </summary>
	public void Evolve()
	{
		App.PlayUI(AudioCommon.ui_generic_click, 0.0f);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.HeroEvolve, null))
		{
			return;
		}
		if (this.evolveButtonDisabled.activeInHierarchy)
		{
            Core.App.ShowModalPanel(Core.App.T("wise"), Core.App.T("noEnoughCrystals"), ModalPanelManager.Avatar.COLONEL, string.Empty);
        }
	    else if (App.getTutorialManager().isActive())
		{
			// While a tutorial is active the confirmation dialog is skipped and the request is
			// sent at once.
			this.ConfirmEvolveQuery();
		}
		else
		{
            Core.App.ShowModalPanel(Core.App.T("wise"), App.T("confirmEvolve"), App.T("yes"), ConfirmEvolveQuery, App.T("no"), CancelEvolveQuery, ModalPanelManager.Avatar.COLONEL, string.Empty, string.Empty);
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, "evolve-" + uid);
        }
	}

	/// <summary>
	/// Hides the objects in evolveHideObjects and sends the "heroWiseUp" event for the stored uid.
	/// The tutorial field is 1 while a tutorial is active and 0 otherwise.
	/// </summary>
	public void ConfirmEvolveQuery()
	{
		App.PlayUI(AudioCommon.ui_generic_click, 0f);
		this.ShowScene(false);
		int value = (!App.getTutorialManager().isActive()) ? 0 : 1;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("uid", this.uid);
		dictionary.Add("tutorial", value);
		App.getNetworkManager().queryEvent("heroWiseUp", dictionary, string.Empty, 0.2f);
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "evolve-" + uid);
	}

	/// <summary>
	/// The "no" callback of the confirmation dialog; it calls disableShowcase(false) on the
	/// character manager and sends no request.
	/// </summary>
	private void CancelEvolveQuery()
	{
		this.characterManager.disableShowcase(false);
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "evolve-" + uid);
	}

	/// <summary>
	/// Creates an active copy of the inactive wise-up template and shows it for the hero key stored
	/// by the last UpdatePanel call.
	/// </summary>
	public void ConfirmEvolveConfirmed()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.wiseUp_prefab);
		gameObject.name = "Temp - WiseUp";
		WiseUp component = gameObject.GetComponent<WiseUp>();
		gameObject.SetActive(true);
		component.Show(this.heroKey);
	}

	/// <summary>
	/// Sets every object in evolveHideObjects to the given state; ConfirmEvolveQuery calls it with
	/// false.
	/// </summary>
	public void ShowScene(bool mode)
	{
		foreach (GameObject current in this.evolveHideObjects)
		{
			current.SetActive(mode);
		}
	}

	public void OpenShopCrystals()
	{
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CharacterCrystalShop, null))
		{
			return;
		}
		// The first entry is "gamePacks", followed by the crystal pack ids, and the whole array is
		// passed to EventCanvas.Open.
		List<string> list = new List<string>
		{
			"gamePacks"
		};
		list.AddRange(new List<string>
		{
			"crystalpack_red",
			"crystalpack_green",
			"crystalpack_blue",
			"crystalpack_dark",
			"crystalpack_light"
		});
		EventCanvas.Open(list.ToArray());
	}
}
