/*
 * Shows one friend's hero as an entry you can pick. Awake loads the star prefab and the
 * evolved-star sprite. Init then fills in the name, icon, level, substance panel and stars from a
 * Friend, and decides whether the entry is locked by player level or waiting on a cooldown.
 * Disabled, Used and Locked all drive the same grey overlay, max badge tint and name tint, so the
 * last one assigned decides the look. SoftDisabled changes only the flag. HeroSelectedItem later
 * copies heroInfo, uid, icon, level, substance colour and star count from this entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Core.Class.SaveGame;
using Core.Class.Heroes;

public class FriendSelectionItem : MonoBehaviour {

    [Header("Properties")]
    public Animator animator;

    public Image icon;
    public Image sustance;

    public Image disabled;
    public GameObject locked;

    public GameObject clock;

    public GameObject highlight;

    public GameObject stars;
    public GameObject selectedGO;
    public GameObject max;
    public Text friendName;
    public Text level;

    [HideInInspector]
    public HeroBasicInfo heroInfo;
    [HideInInspector]
    public int unlockLvl;

	[Header("Runtime (Debug)")]
	public string uid;
	public string key;

	public int selectedPosition;

	/// <summary>
	/// When true, shows the grey overlay and greys the max badge and the name. The badge is tinted
	/// only when the max object carries an Image.
	/// </summary>
	public bool Disabled { 
		get { return _disabled; }
		set {
			_disabled = value;
			disabled.gameObject.SetActive (_disabled);
			UnityEngine.UI.Image max = this.max.GetComponent<Image> ();
			if (max) {
				max.color = !_disabled ? Color.white : Color.gray;
			}
			this.friendName.color = !_disabled ? Color.white : Color.gray;
		}
	}

	/// <summary>
	/// Writes the same flag that Disabled uses but changes no visuals, so the entry can count as
	/// unavailable while still looking normal.
	/// </summary>
	public bool SoftDisabled { 
		get { return _disabled; }
		set {
			_disabled = value;
		}
	}

	/// <summary>
	/// Greys the entry the same way Disabled does and also shows the clock. Init sets this for
	/// friends still on cooldown.
	/// </summary>
	public bool Used { 
		get { return _used; }
		set {
			_used = value;
			disabled.gameObject.SetActive (_used);
			UnityEngine.UI.Image max = this.max.GetComponent<Image> ();
			if (max) {
				max.color = !_used ? Color.white : Color.gray;
			}
			this.friendName.color = !_used ? Color.white : Color.gray;
            this.clock.gameObject.SetActive(_used);
        }
	}

	public bool Locked { 
		get { return _locked; }
		set {
			_locked = value;
			disabled.gameObject.SetActive (_locked);
			UnityEngine.UI.Image max = this.max.GetComponent<Image> ();
			if (max) {
				max.color = !_locked ? Color.white : Color.gray;
			}
			this.friendName.color = !_locked ? Color.white : Color.gray;

            this.locked.SetActive (_locked);
		}
	}

	private GameObject _prefab;
	private Sprite _evolvedStar;

	private bool _disabled = false;
	private bool _used = false;
	private bool _locked = false;

	private bool selected = false;
    public bool Selected
    {
        get { return selected; }
        set
        {
            selected = value;
            this.selectedGO.SetActive(selected);
            
        }
    }

    public Friend Friend {
		get {
			return this._friend;
		}
	}
	private Friend _friend;

	public void Awake() {
		string prefab = "UI/Windows/Characters/CharacterStar";
		_prefab = VResources.Load<GameObject>(prefab);

		_evolvedStar = VResources.Load <Sprite>("UI/EvolvedStar");
	}

	public void Init(Friend f) {
        _friend = f;

        this.friendName.text = f.name;
        this.unlockLvl = f.unlockLvl;

		// Without a hero, only the name and unlock level are set, and the entry keeps its prefab
		// visuals.
		if (f.hero != null) {
			this.heroInfo = new HeroBasicInfo ();
			// If the hero data cannot be built, Init stops here and leaves key, icon, level, lock
			// state and stars unset.
			if (!this.heroInfo.Create (f.hero, string.Empty))
				return;

			key = f.hero.key;
			this.icon.sprite = f.hero.getIcon ();
			this.disabled.sprite = this.icon.sprite;
			Core.Util.SetSubstancePanel (f.hero.key, ref sustance);
			level.text = f.hero.level.ToString ();


			// For example, player level 10 with unlockLvl 12 gives Locked true, which skips the
			// cooldown check below.
			this.Locked = Core.App.getSaveGame().getPlayerLevel() < unlockLvl;

			if(!Locked)
            {
                // Seconds left until the friend can be used again. Used turns on only when more
                // than one second remains, so 1 or less counts as ready.
                long remaining = Core.App.getTime().SecondsTo((long)f.nextUseTS);
                Used = remaining > 1;
            }

			InitStars (f.hero.tier);

            if (heroInfo != null && max != null)
            {
                max.SetActive(heroInfo.isMaxLevel());
            }
		}
	}

	/// <summary>
	/// On a miss it logs and keeps the current icon.
	/// </summary>
	public void setSprite ( string name) {
		Sprite sprite = Resources.Load <Sprite>(string.Format ("UI/Windows/Characters/Data/{0}", name));
		if (sprite == null)
		{
			Debug.LogErrorFormat("<b>CharacterMenuItem {0}</b>" + "\nNo se ha encontrado el recurso de imagen asociado (getSprite)",name);
			return;
		}
		this.icon.sprite = sprite;
	}

	/// <summary>
	/// The path is built from the lowercased key, so Init must have set key first. Returns null
	/// after logging when the sprite is missing.
	/// </summary>
	public Sprite getHeroSprite(string name) {
		Sprite sprite = Resources.Load <Sprite>(string.Format ("Heroes/{0}/{1}", key.ToLower (), name));
		if (sprite == null)
		{
			Debug.LogErrorFormat("No se ha encontrado el recurso de imagen asociado (getSprite) a la key {0}",key);
		}
		return sprite;
	}

	/// <summary>
	/// Rebuilds the star row with one prefab per tier. If the hero has any evolution, every star
	/// gets the evolved sprite; otherwise the stars keep the prefab's own sprite.
	/// </summary>
	private void InitStars (int tier) {
		StarDestroyChildren ();
		for (int i = 0; i < tier; i++)
		{
			GameObject star = Instantiate<GameObject> (_prefab);
			Image img = star.GetComponent<Image> ();

			if (heroInfo.evolve > 0)
			{
				img.sprite = _evolvedStar;
			}
			star.transform.SetParent (this.stars.transform, false);
		}
	}

	private void StarDestroyChildren () {
		// Destroy is deferred to the end of the frame, so removing children while iterating the
		// transform does not disturb the loop.
		foreach (Transform child in stars.transform)
		{
			GameObject.Destroy (child.gameObject);
		}
	}
}
