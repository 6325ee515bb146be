/*
 * Shows a shorter hero summary for an offer or reward: name, type, tier stars, a silver or gold
 * class label and the substance icon. It can be built from a RewardItem or from a HeroBasicInfo.
 * Stats are computed into hs at level 1, but no stat text is filled here.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine.Video;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Core;
using Core.Class.Chapters;
using Core.Class.Heroes;

public class CharacterOfferInfo : MonoBehaviour
{
	[Header("Properties")]
	public Text heroName;
	public GameObject stars;
	public Text heroClass;

	public Text type;
	public Image substance;

	[Header("SKILLS")]
	public Text TitleTooltip;
	public Text DescriptionTooltip;
	
	public Image[] skills;
	public Text skillLvlText;

	public SkillTooltip[] skillTooltipScripts;

	public GameObject skillTooltip;

    GameObject _prefab;
    Sprite _silverStar;
    Sprite _evolvedStar;

	string heroKey;
	HeroStats hs;
	HeroBasicInfo hb;

	public void Awake()
	{
		Preload();
	}

	public void Preload()
	{

		string path = "UI/Windows/Characters/CharacterStar";
		_prefab = VResources.Load<GameObject>(path);
		_silverStar = VResources.Load<Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
	}

	/// <summary>
	/// Wraps the reward in a HeroBasicInfo and then follows the same path as a direct Init.
	/// </summary>
	public void Init(RewardItem heroReward) {
		HeroBasicInfo hbi = new HeroBasicInfo(heroReward);
		Init(hbi);
	}

	public void Init(HeroBasicInfo heroInfo)
	{
		Preload();
		hb = heroInfo;
		heroKey = heroInfo.key;

		HeroDefinition hd = Core.App.getHeroList()[heroInfo.key];

		// A tier of 0 falls back to the definition's tier. hb is the same object as heroInfo, so
		// the later heroInfo.tier reads for stats and stars see the new value.
		if (hb.tier == 0)
		    hb.tier = hd.tier;

		heroName.text = Core.App.T(heroInfo.name);

		hs = hd.calculateStats(1, heroInfo.tier, hb.skills, heroInfo.evolve);
		if (!string.IsNullOrEmpty(heroInfo.uid))
			hs = hs.applyBonus(App.getSaveGame().getArtefacts(), App.getSaveGame().getHeroRunes(heroInfo.uid), false);

		type.text = Core.App.T(hd.type + "Type");

		InitStars(heroInfo.tier);

		// Basic heroes get a grey silver-class label and all others a yellow gold-class label.
		if (hb.basic)
		{
			heroClass.text = App.T("silverHero");
			heroClass.color = new Color(0.65f, 0.65f, 0.65f);
		}
		else
		{
			heroClass.text = App.T("goldHero");
			heroClass.color = new Color(1.0f, 0.97f, 0.0f);
		}

        substance.sprite = Util.getSustanceSprite(hb.substance);
	}

	/// <summary>
	/// Uses the same star rules as the detail panel: silver when basic, evolved when evolve is
	/// above 0, and the prefab's own sprite otherwise.
	/// </summary>
	void InitStars(int tier)
	{
		ResetStars();
		for (int i = 0; i < tier; i++)
		{
			GameObject instance = Instantiate(_prefab) as GameObject;
			Image img = instance.GetComponent<Image>();
			if (hb.basic)
			{
				img.sprite = _silverStar;
			}
			else if (hb.evolve > 0)
			{
				img.sprite = _evolvedStar;
			}
			instance.transform.SetParent(stars.transform, false);
		}
	}

	void ResetStars()
	{
		var list = new List<GameObject>();
		foreach (Transform child in stars.transform)
			list.Add(child.gameObject);
		list.ForEach(child => Destroy(child));
		list.Clear();
	}
}
