/*
 * Fills a hero detail panel. Init looks up the hero's definition and computes stats from level,
 * tier, skills and evolve stage, adding artefact and rune bonuses when the hero has a uid. It then
 * builds the tier stars, the skill icons and the title, description and level for each skill
 * tooltip. Pressing a skill copies its data into the shared tooltip panel, and Update shows that
 * panel only when the tutorial expects a skill press and some tooltip reports it is showing. Close
 * undoes the per-open state so the panel can be reused for another hero.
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

public class CharacterInfoModal : MonoBehaviour
{
	[Header("Properties")]
	public Image sustance;
	public Text heroName;
	public Image icon;
	public GameObject stars;
	public Text level;

	public Text type;
	public Text hp;
	public Text atk;
	public Text def;
	public Text spd;
	
	public Image[] skills;
	public Text skillLvlText;

	public Button okButton;

	public SkillTooltip[] skillTooltipScripts;

	public GameObject skillTooltip;
	public Text TitleTooltip;
	public Text DescriptionTooltip;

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

	/// <summary>
	/// Called from Awake and again from Init, so the star prefab and star sprites are loaded even
	/// when Init runs on an object whose Awake has not run yet.
	/// </summary>
	public void Preload()
	{

		string path = "UI/Windows/Characters/CharacterStar";
		_prefab = VResources.Load<GameObject>(path);
		_silverStar = VResources.Load<Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
	}

	public void Init(HeroBasicInfo heroInfo)
	{
		Preload();
		hb = heroInfo;
		heroKey = heroInfo.key;
		icon.sprite = Core.Util.getHeroSprite(heroInfo, "icon", -1);
		level.text = heroInfo.level.ToString();
		HeroDefinition hd = Core.App.getHeroList()[heroInfo.key];
		heroName.text = Core.App.T(heroInfo.name);

		Core.Util.SetSubstancePanel(heroKey, ref sustance);

		// Level is read back from the text just written, so it equals heroInfo.level.
		hs = hd.calculateStats(Convert.ToInt32(level.text), heroInfo.tier, hb.skills, heroInfo.evolve);
		// Only a hero with a uid gets the save game's artefact bonuses and that uid's rune
		// bonuses; without a uid the base stats are shown.
		if (!string.IsNullOrEmpty(heroInfo.uid))
			hs = hs.applyBonus(App.getSaveGame().getArtefacts(), App.getSaveGame().getHeroRunes(heroInfo.uid), false);

		type.text = Core.App.T(hd.type + "Type");
		hp.text = hs.HP.ToString();
		atk.text = hs.attack.ToString();
		def.text = hs.defense.ToString();
		spd.text = hs.speed.ToString();

		InitStars(heroInfo.tier);

		FillSkillSprites(hd.getSkillSprites(heroInfo.evolve));

		SetupTooltips();
	}

	public void Update()
	{
		if (showTooltip())
		{
			Canvas c = skillTooltip.GetComponent<Canvas>();

			if (c)
				c.overrideSorting = true;

			skillTooltip.SetActive(true);
		}
		else
		{
			skillTooltip.SetActive(false);
		}
	}

	private void SetupTooltips()
	{
		for (int i = 0; i < skillTooltipScripts.Length; ++i)
		{
			var item = skillTooltipScripts[i];
			item.index = i;

			HeroSkill s = null;

			// Runtime listeners are cleared before adding, so reopening the window still calls
			// onPressSkill once per press.
			item.onPressSkill.RemoveAllListeners();
			item.onPressSkill.AddListener(() => onPressSkill(item));
			// When TryGetSkill gives null for a slot, that tooltip keeps whatever title,
			// description and level it already had.
			s = hs.TryGetSkill(i);

			if (s != null)
			{
				s.GetDescription(out item.skillTitle, out item.skillDescription, false);
				// A skill tier of 0 or below is shown as level 1.
				item.lvl = s.tier > 0 ? s.tier : 1;
			}
		}
	}


	private void onPressSkill(SkillTooltip item)
	{
		// showingTooltip is read as the SkillTooltip holds it at press time. The highlight and
		// animator follow that value, and the text panel is refilled only when it is true.
		item.highlight.SetActive(item.showingTooltip);
		item.animator.SetBool("Highlighted", item.showingTooltip);
		if (item.showingTooltip)
		{
			App.PlayUI(AudioCommon.sfx_zmen_ui_power_click);
			TitleTooltip.text = item.skillTitle;
			DescriptionTooltip.text = item.skillDescription;
			skillLvlText.text = App.T("lvlShort") + " " + item.lvl.ToString();

			//Analytics
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "skill-" + item.index);
		}
	}

	/// <summary>
	/// Returns true only while the tutorial expects a PressSkill event and at least one skill
	/// tooltip has showingTooltip set. The loop stops at the first such item.
	/// </summary>
	private bool showTooltip()
	{
		bool expected = App.getTutorialManager().expectedEvent(TutorialManager.Events.PressSkill);
		if (!expected)
			return false;

		bool show = false;

		for (int i = 0; i < skillTooltipScripts.Length; ++i)
		{
			var item = skillTooltipScripts[i];

			if (item.showingTooltip)
			{
				show = true;
				break;
			}
		}

		return show;
	}


    /// <summary>
    /// Adds one star per tier, so tier 4 gives four stars. Basic heroes get silver stars and
    /// non-basic heroes with evolve above 0 get evolved stars; any other hero keeps the prefab's
    /// own sprite.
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

	/// <summary>
	/// Shows each non-null sprite in the skill slot with the same index and whitens that slot's
	/// parent frame, while null entries leave the slot as Close left it. Any exception ends the
	/// loop quietly and leaves the earlier slots filled.
	/// </summary>
	void FillSkillSprites(Sprite[] sprites)
	{
		try
		{
			for (int i = 0; i < sprites.Length; i++)
			{
				if (sprites[i] != null)
				{
					skills[i].sprite = sprites[i];
					skills[i].gameObject.SetActive(true);
                    skills[i].transform.parent.GetComponent<Image>().color = Color.white;
				}
			}
		}
		catch (Exception)
		{
		}
	}

    /// <summary>
    /// Collects the star children into a list first and then destroys them; Unity applies Destroy
    /// at the end of the frame.
    /// </summary>
    void ResetStars()
	{
		var list = new List<GameObject>();
		foreach (Transform child in stars.transform)
			list.Add(child.gameObject);
		list.ForEach(child => Destroy(child));
		list.Clear();
	}


	public void Close()
	{
        App.PlayUI(AudioCommon.ui_back_click);
        // Hides every skill image and greys its frame, reversing FillSkillSprites, then resets
        // each tooltip before hiding the window.
        foreach (Image skill in skills)
        {
            skill.gameObject.SetActive(false);
            skill.transform.parent.GetComponent<Image>().color = Color.gray;
        }
		foreach (var item in skillTooltipScripts) {
			item.Reset();
		}
		skillTooltip.SetActive(false);
		this.gameObject.SetActive(false);
	}
}
