/*
 * Shows a hero's skill slots and the details of the selected skill. UpdatePanel resets every slot,
 * then fills the slots that have icons and marks a slot locked when the hero's calculated stats
 * have no skill at that index. It then selects slot 0 through SelectSkill with firstTime set, so
 * this automatic selection skips the click sound, the tutorial check and analytics. SelectSkill
 * keeps track of the highlighted slot in lastSelected and fills in the title, description, level
 * and next-level bonus. EnableAnimation applies the highlight again later.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CharacterManagerSkills : MonoBehaviour
{
	public CharacterSkillItem[] skills;

	public GameObject SkillPanel;

	public GameObject SkillLocked;

	public Text Title;

	public Text SkillLevelText;

	public Text Description;

	public GameObject SkillNextInfo;

	public Text SkillNextLvlLabel;

	public Transform BonusContent;

	public GameObject BonusTemplate;

	public Image WaterMark;

	private int skillLevel;

	private string uid;

	private string heroKey;

	/// <summary>
	/// Set by UpdatePanel so that the next SelectSkill call is treated as an automatic selection,
	/// not a click.
	/// </summary>
	private bool firstTime;

	/// <summary>
	/// Index of the highlighted slot, or -1 when none is; ResetSkillsStatus sets it back to -1.
	/// </summary>
	private int lastSelected = -1;

	public int SkillLevel
	{
		get
		{
			return this.skillLevel;
		}
		set
		{
			this.skillLevel = value;
			this.SkillLevelText.text = this.skillLevel.ToString();
		}
	}

	public void Awake()
	{
		// The bonus template stays inactive; SelectSkill activates each copy it makes.
		this.BonusTemplate.gameObject.SetActive(false);
	}

	public void UpdatePanel(string key, Sprite[] icons)
	{
		this.firstTime = true;
		this.uid = key;
		SavedHeroInfo savedHeroInfo = App.getSaveGame().getSavedHeroInfo(key);
		this.heroKey = savedHeroInfo.key;
		this.ResetSkillsStatus();
		// Slots beyond the icons array keep the reset state: icon hidden and gray background. The
		// stats are calculated again for each slot that has an icon.
		for (int i = 0; i < this.skills.Length; i++)
		{
			if (i < icons.Length)
			{
				Sprite sprite = icons[i];
				if (sprite != null)
				{
					this.skills[i].background.color = Color.white;
					this.skills[i].icon.color = Color.white;
					this.skills[i].icon.gameObject.SetActive(true);
					this.skills[i].icon.sprite = sprite;
					HeroDefinition heroDefinition = App.getHeroList()[this.heroKey];
					HeroStats heroStats = heroDefinition.calculateStats(savedHeroInfo.level, savedHeroInfo.tier, savedHeroInfo.skills, savedHeroInfo.evolve);
					HeroSkill heroSkill = heroStats.TryGetSkill(i);
					// A slot is locked when the calculated stats hold no skill at that index; the
					// lock overlay and gray tint show this.
					this.skills[i].Locked.gameObject.SetActive(heroSkill == null);
					if (heroSkill == null)
					{
						this.skills[i].background.color = Color.gray;
						this.skills[i].icon.color = Color.gray;
					}
				}
				// Slot 0 is only selected automatically when it has an icon; if it has none, the
				// detail area keeps whatever it showed before.
				if (i == 0 && icons[i] != null)
				{
					this.SelectSkill(i);
				}
			}
		}
	}

	private void ResetSkillsStatus()
	{
		this.lastSelected = -1;
		for (int i = 0; i < this.skills.Length; i++)
		{
			this.skills[i].highlight.SetActive(false);
			// The animator parameter is only set while the animator is active and enabled; the
			// Locked check uses Unity's null test.
			if (this.skills[i].animator.isActiveAndEnabled)
			{
				this.skills[i].animator.SetBool("Highlighted", false);
			}
			this.skills[i].background.color = Color.gray;
			this.skills[i].icon.gameObject.SetActive(false);
			if (this.skills[i].Locked)
			{
				this.skills[i].Locked.gameObject.SetActive(false);
			}
		}
	}

	public void SelectSkill(int skillNumber)
	{
		// Clicks are tutorial-checked; because ExpectedTutorialEvent returns false for any index
		// other than 0 to 2, clicks on such slots return here.
		if (!this.firstTime)
		{
			App.PlayUI(AudioCommon.sfx_zmen_ui_power_click, 0f);
			if (!this.ExpectedTutorialEvent(skillNumber))
			{
				return;
			}
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "skill-" + skillNumber);
		}
		this.firstTime = false;
		if (skillNumber != this.lastSelected)
		{
			// When the panel is inactive only lastSelected is updated; EnableAnimation later
			// applies the highlight for it.
			if (base.gameObject.activeInHierarchy)
			{
				if (this.lastSelected != -1)
				{
					this.skills[this.lastSelected].highlight.SetActive(false);
					this.skills[this.lastSelected].animator.SetBool("Highlighted", false);
				}
				this.skills[skillNumber].highlight.SetActive(true);
				this.skills[skillNumber].animator.SetBool("Highlighted", true);
			}
			this.lastSelected = skillNumber;
		}
		SavedHeroInfo savedHeroInfo = App.getSaveGame().getSavedHeroInfo(this.uid);
		HeroBasicInfo heroBasicInfo = new HeroBasicInfo();
		heroBasicInfo.Create(savedHeroInfo, string.Empty);
		HeroDefinition heroDefinition = App.getHeroList()[this.heroKey];
		HeroStats heroStats = heroDefinition.calculateStats(savedHeroInfo.level, savedHeroInfo.tier, savedHeroInfo.skills, savedHeroInfo.evolve);
		HeroSkill heroSkill = heroStats.TryGetSkill(skillNumber);
		if (heroSkill != null)
		{
			this.SkillPanel.SetActive(true);
			this.SkillLocked.SetActive(false);
			string text;
			string text2;
			heroSkill.GetDescription(out text, out text2, false);
			this.Title.text = text;
			this.Description.text = text2;
			// A skill tier of 0 or below is shown as level 1, and that level is also the one
			// passed to getNextLevelInfo.
			this.SkillLevel = ((heroSkill.tier <= 0) ? 1 : heroSkill.tier);
			this.ResetBonuses();
			// The next-level section is hidden for food heroes.
			this.SkillNextInfo.SetActive(!heroBasicInfo.food);
			string anyway = heroSkill.getNextLevelInfo(this.SkillLevel);
			// "MAX" shows the max-level label; any other result is shown in one new bonus row made
			// from the template.
			if (anyway.CompareTo("MAX") == 0)
			{
				this.SkillNextLvlLabel.text = Core.App.T("skillMaxLvl");
            }
		    else
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.BonusTemplate);
				gameObject.SetActive(true);
				Text component = gameObject.GetComponent<Text>();
				component.text = heroSkill.getNextLevelInfo(this.SkillLevel);
				component.transform.SetParent(this.BonusContent, false);
				this.SkillNextLvlLabel.text = Core.App.T("skillNextLvl");
			}
		}
	    else
		{
			this.SkillPanel.SetActive(false);
			this.SkillLocked.SetActive(true);
		}
		// The watermark takes the slot's icon sprite even when the skill is locked.
		this.WaterMark.sprite = this.skills[skillNumber].icon.sprite;
	}

	private void ResetBonuses()
	{
		// Starts at index 1, so the first child of BonusContent is kept.
		for (int i = 1; i < this.BonusContent.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.BonusContent.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Maps slots 0 to 2 to their tutorial events; every other index returns false.
	/// </summary>
	private bool ExpectedTutorialEvent(int skill)
	{
		bool result = false;
		switch (skill)
		{
		case 0:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersSkill1, null);
			break;
		case 1:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersSkill2, null);
			break;
		case 2:
			result = App.getTutorialManager().expectedEvent(TutorialManager.Events.CharactersSkill3, null);
			break;
		}
		return result;
	}

	public void EnableAnimation()
	{
		if (this.lastSelected != -1)
		{
			this.skills[this.lastSelected].highlight.SetActive(true);
			this.skills[this.lastSelected].animator.SetBool("Highlighted", true);
		}
	}
}
