/*
 * Shows one of the player's own heroes in a selection list. Init builds it from saved hero data
 * after Awake has loaded the star prefab and sprites. Disabled, the HP setter and both locks
 * toggle the same grey overlay. DefenderLock and FavLock both go through SetLock, so whichever of
 * them was assigned last decides what the lock shows. HeroSelectedItem copies heroInfo, uid, key,
 * icon, level, stars and HP from this entry when the hero is placed in a slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Core.Class;
using Core.Class.SaveGame;
using Core.Class.Heroes;

public class HeroSelectionItem : MonoBehaviour {

    [Header("Properties")]
    public Animator animator;
    public Image icon;

    public GameObject max;

    public Image sustance;
    public Image disabled;
    public Image locked;

	public GameObject panel;

    public GameObject highlight;

    public GameObject stars;
    public GameObject selectedGO;

    public GameObject dead;
    public Slider hpSlider;

    public Text level;

    [Header("New v1.5.3: Buff Status")]
    public GameObject buffStatus;
    public Text buffText;
    public GradientText buffGradient;

    [HideInInspector]
    public HeroBasicInfo heroInfo;

	[Header("Runtime (Debug)")]
	public string uid;
	public string key;

	public int selectedPosition;

	/// <summary>
	/// An hp of 0 forces this to true. Init sets hp to -1 so that a freshly built entry can still
	/// be enabled.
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
    
	public bool DefenderLock{ 
		get { 
			return _defenderLock; 
		}
		set {
			_defenderLock = value;

            SetLock(_defenderLock);
		}
	}
	public bool FavLock{ 
		get { 
			return _favLock; 
		}
		set {
			_favLock = value;
			SetLock(_favLock);
		}
	}

	/// <summary>
	/// Shows or hides the overlay and the lock icon together and tints the max badge. Unlike
	/// Disabled, this requires an Image on max.
	/// </summary>
	private void SetLock(bool lockHero)
    {
		disabled.gameObject.SetActive (lockHero);
		locked.gameObject.SetActive (lockHero);
		UnityEngine.UI.Image max = this.max.GetComponent<Image> ();
		if (lockHero) {
			max.color = Color.gray;
		} else {
			max.color = Color.white;
		}
	}

	private GameObject _prefab;
	private Sprite _silverStar;
	private Sprite _evolvedStar;
	
	private bool _disabled = false;
	private bool _defenderLock = false;
	private bool _favLock = false;
	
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

    public void Awake()
    {
        string prefab = "UI/Windows/Characters/CharacterStar";
        _prefab = VResources.Load<GameObject>(prefab);

        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
    }
	
	private int hp = 0;
    public int HP
    {
        get { return this.hp; }
        set
        {
            hp = value;
            hpSlider.gameObject.SetActive(true);
            hpSlider.value = hp;
            disabled.gameObject.SetActive(hp <= 0);

            dead.SetActive(hp <= 0);
        }
    }

    /// <summary>
    /// Returns false only when the hero data cannot be built. A null info changes nothing and still
    /// returns true.
    /// </summary>
    public bool Init(string uid, SavedHeroInfo info)
    {
        if (info != null) 
        { 
			heroInfo = new HeroBasicInfo ();
			if (!heroInfo.Create (info, uid))
				return false;
			
			key = info.key;
			this.icon.sprite = info.getIcon();
            this.disabled.sprite = this.icon.sprite;
            Core.Util.SetSubstancePanel(info.key, ref sustance);
			level.text = heroInfo.level.ToString();

			InitStars (info.tier);
			if (heroInfo != null && max != null)
            {
                max.SetActive (heroInfo.isMaxLevel());
            }

			// Writing the field instead of the property keeps the HP slider hidden. Using -1
			// rather than 0 stops Disabled from being forced on before a real HP is assigned.
			hp = -1;
		}
		return true;
	}

	/// <summary>
	/// Replaces only the lock icon's sprite. Whether the lock is visible is still set through
	/// DefenderLock or FavLock.
	/// </summary>
	public void SetDefenderLockSprite() {
		this.locked.sprite = VResources.Load <Sprite>("UI/Scudito");
	}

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
    /// Silver stars for basic heroes, the evolved sprite for evolved ones, and the prefab's sprite
    /// otherwise. heroInfo must already be set.
    /// </summary>
    private void InitStars(int tier)
    {
		StarDestroyChildren ();
		for (int i = 0; i < tier; i++)
        {
            GameObject star = GameObject.Instantiate<GameObject>(_prefab);
            Image img = star.GetComponent<Image>();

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
            
            star.transform.SetParent(this.stars.transform, false);
        }
    }

	private void StarDestroyChildren () {
		// Destroy takes effect at the end of the frame, so the children can be removed while the
		// loop walks the transform.
		foreach (Transform child in stars.transform)
		{
			GameObject.Destroy (child.gameObject);
		}
	}
}
