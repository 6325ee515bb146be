/*
 * Shows a filled team slot for a chosen hero. The hero can come from a HeroSelectionItem, a
 * FriendSelectionItem, a MissionEnemy or a bare HeroBasicInfo. Each Init overload copies or
 * rebuilds the icon, level, substance and stars, then switches the slot to its selected look.
 * Awake must run first because InitStars instantiates the star prefab it loads. HP and Disabled
 * share the grey overlay, and Deselect returns the slot to its empty look and turns off its
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Core.Class;
using Core.Class.SaveGame;
using Core.Class.Heroes;

public class HeroSelectedItem : MonoBehaviour {

    [Header("Properties")]
    public GameObject selected;
    public GameObject nonSelected;

    public Image icon;
    public GameObject stars;
    public Text level;

    public Image sustance;

    public Animator animator;

    public GameObject particle;
    public GameObject bossParticle;

    public Text touchArea;
    public GameObject max;

    public Image disabled;

    public GameObject dead;
    public Slider hpSlider;

    [Header("Runtime (Debug)")]
	public string uid;
	public string key;
	public int evolve;

    [HideInInspector]
    public HeroBasicInfo heroInfo;
    [HideInInspector]
    public UnityEvent onClick;
	[HideInInspector]
    public UnityEvent onLongPress;

	/// <summary>
	/// An hp of 0 forces the disabled state whatever value is given. Because hp starts at 0,
	/// assigning Disabled before HP has been set to another value always yields true.
	/// </summary>
	public bool Disabled {
		get { return _disabled; }
		set {
			_disabled = value;

			// Si no le queda HP no puede ser seleccionado.
			if (HP == 0)
				_disabled = true;
			
			disabled.gameObject.SetActive (_disabled);
			UnityEngine.UI.Image max = this.max.GetComponent<Image> ();
			if (max) {
				max.color = !_disabled ? Color.white : Color.gray;
			}
		}
	}
		

	private GameObject _prefab;
	private Sprite _silverStar;
	private Sprite _evolvedStar;

	private bool _disabled = false;
    private bool _friend = false;

    public void Awake() {
		string prefab = "UI/Windows/Characters/CharacterStar";
		_prefab = VResources.Load<GameObject>(prefab);

		_silverStar = VResources.Load <Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load <Sprite>("UI/EvolvedStar");
	}

    /// <summary>
    /// Marks the slot as holding a friend's hero. The FriendSelectionItem overload sets it and
    /// Deselect clears it.
    /// </summary>
    public bool Friend
    {
        get { return _friend; }
        set
        {
            _friend = value;
        }
    }

    private int hp = 0;
	/// <summary>
	/// Every assignment reveals the HP slider. A value of zero or less also shows the overlay and
	/// the dead marker but leaves the Disabled flag unchanged.
	/// </summary>
	public int HP { 
		get { return this.hp; }
		set {
			hp = value;
			hpSlider.gameObject.SetActive (true);
			hpSlider.value = hp;
			disabled.gameObject.SetActive (hp <= 0);

			dead.SetActive (hp <= 0);
		}
	}

	public void Init (HeroSelectionItem item) {
		heroInfo = item.heroInfo;
		selected.SetActive (true);
		nonSelected.SetActive (false);
		
		uid = item.uid;
		key = item.key;

		this.name = uid;
		icon.sprite = item.icon.sprite;
		
		level.text = item.level.text;
		sustance.color = item.sustance.color;
		
		// The star count comes from the number of children in the source row, not from the hero's
		// tier.
		InitStars (item.stars.transform.childCount);
		
		if (heroInfo != null)
		{
			max.SetActive (heroInfo.isMaxLevel());
		}
		// HP is copied only when the source's slider is active, which happens once that source's
		// HP has been assigned. Otherwise this slot's hp is left as it was.
		if (item.hpSlider.IsActive()) {
			this.HP = item.HP;
		}
	}

	/// <summary>
	/// Unlike the other overloads, this one copies no key and leaves HP alone.
	/// </summary>
	public void Init (FriendSelectionItem item) {
		this.Friend = true;
		
		heroInfo = item.heroInfo;
		selected.SetActive (true);
		nonSelected.SetActive (false);
		
		uid = item.uid;

		this.name = uid;
		icon.sprite = item.icon.sprite;
		
		level.text = item.level.text;
		sustance.color = item.sustance.color;
		
		InitStars (item.stars.transform.childCount);
		
		if (heroInfo != null)
		{
			this.max.SetActive (heroInfo.isMaxLevel());
		}
	}

	public void Init (MissionEnemy infoEnemy) {
        heroInfo = new HeroBasicInfo(infoEnemy);

		// The null checks let this overload run on slot prefabs that lack some of these elements.
		if (selected != null)
		    selected.SetActive (true);
		if (nonSelected != null)
            nonSelected.SetActive (false);
		
		key = infoEnemy.key;
		evolve = infoEnemy.evolve;

		icon.sprite = Core.Util.getHeroSprite (heroInfo, "icon");
        if (level != null) { 
			level.text = infoEnemy.level.ToString();
        }
		Core.Util.SetSubstancePanel (infoEnemy.key, ref sustance);

		// Hides the substance panel when SetSubstancePanel left it without a sprite.
		if (sustance.sprite == null) {
            sustance.gameObject.SetActive(false);
		}

		InitStars (heroInfo.tier);
		
		if (heroInfo != null)
		{
			max.SetActive (heroInfo.isMaxLevel());
		}

		if (disabled != null) {
			disabled.sprite = icon.sprite;
		}
	}

	public void Init (HeroBasicInfo info, bool onlyTier = false) {
		this.heroInfo = info;
        
		// With onlyTier true, only the star row is rebuilt. The other visuals and the selected
		// state stay as they were.
		if (onlyTier){
			InitStars (info.tier);
        }
		else 
		{
			if (selected != null)
				selected.SetActive (true);
			if (nonSelected != null)
				nonSelected.SetActive (false);

			key = heroInfo.key;
			evolve = heroInfo.evolve;

			icon.sprite = Core.Util.getHeroSprite (heroInfo, "icon");
			level.text = heroInfo.level.ToString ();
			Core.Util.SetSubstancePanel (heroInfo.key, ref sustance);

			if (sustance.sprite == null) {
				sustance.gameObject.SetActive (false);
			}

			InitStars (heroInfo.tier);
			
			if (heroInfo != null) {
				max.SetActive (heroInfo.isMaxLevel ());
			}
			
			if (disabled != null) {
				disabled.sprite = icon.sprite;
			}
		}
	}

	/// <summary>
	/// Needs ButtonEx and ButtonProgress on the same object, since both are fetched and changed
	/// without checks.
	/// </summary>
	public void Deselect () {
		this.Friend = false;
		selected.SetActive(false);
        nonSelected.SetActive (true);
		hpSlider.gameObject.SetActive(false);
		GetComponent<ButtonEx>().interactable = false;
		GetComponent<ButtonProgress>().disabled = true;
	}

	private void InitStars (int tier) {
		// Children are collected first and destroyed afterwards.
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in stars.transform)
		{
			children.Add (child.gameObject);
		}

		children.ForEach(child => GameObject.Destroy (child));
		
		for (int i = 0; i < tier; i++)
		{
			GameObject star = GameObject.Instantiate<GameObject> (_prefab);
			Image img = star.GetComponent<Image> ();

			// Basic heroes always get silver stars. Other heroes get the evolved sprite if they
			// have any evolution, and otherwise keep the prefab's sprite. For example, a basic
			// hero of tier 3 gets three silver stars.
			if (heroInfo.basic)
			{
				img.sprite = _silverStar;    
			}
			else
			{
				if (heroInfo.evolve > 0)
				{
					img.sprite = _evolvedStar;
				}
			}
			
			star.transform.SetParent (this.stars.transform, false);
		}
	}
}
