/*
 * Fills one hero entry of a character list from a saved hero or a reward item: icon, substance
 * panel, level text, a row of star images, the max-level marker and the locked overlay. Awake
 * loads the star prefab and sprites that InitStars uses, so it must run before any Init or
 * UpdateInfo call. UpdateInfo refreshes an entry already built by Init and leaves the level text,
 * substance panel and notification mark as they were.
 */
using UnityEngine;
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using UnityEngine.UI;
using System.Collections.Generic;


public class CharacterMenuItem : MonoBehaviour
{
	public	string			uid;
	public	string			key;

	public GameObject 		panel;
	public Button 			button;
	public Animator 		animator;

    public Image icon;
    public Image sustance;
    public GameObject 		highlight;

    public GameObject		stars;

	public Text 			level;
    public GameObject maxImage;
    public GameObject lockedImage;

    public NotificationMark notificationMark;

    [HideInInspector]
	public HeroBasicInfo heroInfo;

    private GameObject _prefab;
    private Sprite _silverStar;
    private Sprite _evolvedStar;

    /// <summary>
    /// Backing field for Locked; setting Locked also shows or hides lockedImage, so the lock state
    /// and its overlay stay in step.
    /// </summary>
    private bool locked = false;
    public bool Locked
    {
        get
        {
            return locked;
        }

        set
        {
            locked = value;
            lockedImage.SetActive(locked);
        }
    }

    public void Awake()
    {
        string filepath = "UI/Windows/Characters/CharacterStar";
        _prefab = VResources.Load<GameObject>(filepath);

        _silverStar = VResources.Load<Sprite>("UI/SilverStar");
        _evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
    }

    /// <summary>
    /// Returns false only when HeroBasicInfo.Create rejects the saved data; a null info returns
    /// true and changes nothing but uid.
    /// </summary>
    public bool Init(string _uid, SavedHeroInfo info)
    {
        uid = _uid;

        if (info != null)
		{
			heroInfo = new HeroBasicInfo();

			if (heroInfo.Create(info, string.Empty))
			{
				key = info.key;
				
				icon.sprite = info.getIcon();
				Util.SetSubstancePanel(key, ref sustance);
                sustance.gameObject.SetActive(true);

                level.text = heroInfo.level.ToString();

                InitStars(info.tier);

                if(heroInfo != null)
                {
                    maxImage.SetActive(heroInfo.isMaxLevel());
                }
                
                // Only a stored value of exactly 1 counts as locked; 0 or any other number unlocks
                // the entry.
                Locked = info.locked == 1;


                if (notificationMark != null && App.getSaveGame() != null)
                {
                    List<string> newHeroes = App.getSaveGame().getNewHeroesUIDS().uids();

                    // The mark is only ever switched on here, never off, so a reused entry keeps
                    // whatever mark state it already had.
                    if (newHeroes != null && newHeroes.Contains(uid))
                    {
                        notificationMark.Show = true;
                    }
                }
            }
			else
			{
				return false;
			}
		}

		return true;
    }

    public bool Init(RewardItem info)
    {
        if (info != null)
        {
            heroInfo = new HeroBasicInfo(info);

            key = heroInfo.key;

			
			icon.sprite = Util.getHeroSprite(heroInfo, "icon", -1);
			Util.SetSubstancePanel(key, ref sustance);
            sustance.gameObject.SetActive(true);
			
			level.text = heroInfo.level.ToString();

			InitStars(heroInfo.tier);

			if(heroInfo != null)
			{
				maxImage.SetActive(heroInfo.isMaxLevel());
			}

            Locked = heroInfo.locked == 1;
        }
        return true;
    }
    public bool UpdateInfo(SavedHeroInfo info)
    {
        if(info != null)
        {
            heroInfo = new HeroBasicInfo();
            if(heroInfo.Create(info, string.Empty))
            {
                key = info.key;

                icon.sprite = info.getIcon();

                InitStars(info.tier);

                if (heroInfo != null)
                {
                    maxImage.SetActive(heroInfo.isMaxLevel());
                }

                Locked = info.locked == 1;
            }
            else { return false; }
        }
        return true;
    }
    public void setSprite(string name)
	{
		// When nothing is found under the characters data folder the error is logged and the
		// current icon is kept.
		Sprite asset = Resources.Load<Sprite>(string.Format("UI/Windows/Characters/Data/{0}", name));
		if(asset == null)
		{
			Debug.LogErrorFormat("<b>CharacterMenuItem {0}</b>\nNo se ha encontrado el recurso de imagen asociado (getSprite)",name);
		}
		else
		{
			icon.sprite = asset;
		}
	}

    public Sprite getHeroSprite(string name)
    {
        // The lowercased key is the hero folder, so key "Knight" with name "icon" loads
        // Heroes/knight/icon; returns null after logging when nothing is there.
        Sprite asset = Resources.Load<Sprite>(string.Format("Heroes/{0}/{1}", key.ToLower(), name));
        if (asset == null)
        {
            Debug.LogErrorFormat("No se ha encontrado el recurso de imagen asociado (getSprite) a la key {0}", key);
        }
        return asset;
    }

    /// <summary>
    /// Clears the old stars, then adds one star per tier point, so tier 3 gives three stars and
    /// tier 0 or less leaves the row empty. Basic heroes get the silver sprite, other heroes with
    /// evolve above 0 get the evolved sprite, and the rest keep the prefab's own sprite.
    /// </summary>
    void InitStars(int tier)
    {
        StarDestroyChildren();

        for (int i = 0; i < tier; i++)
        {
            GameObject go = Instantiate(_prefab);
            Image image = go.GetComponent<Image>();

            if (heroInfo.basic)
            {
                image.sprite = _silverStar;
            }
            else if (heroInfo.evolve > 0)
            {
                image.sprite = _evolvedStar;
            }

            go.transform.SetParent(stars.transform, false);
        }
    }
    private void StarDestroyChildren()
    {
        foreach (Transform child in stars.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
