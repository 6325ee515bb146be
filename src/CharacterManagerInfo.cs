/*
 * Fills a hero's info panel with the portrait, tier stars, XP progress and combat stats, and
 * handles the lock, power-up and training buttons. Awake loads the star prefab and sprites that
 * FillStars needs before any UpdatePanel call. UpdatePanel stores the hero uid that the button
 * handlers later send or pass on. Base stats come from the hero definition. Artefact and rune
 * bonuses are then added as green suffixes or as replacement values. The LockedHero and
 * TrainingDisabled setters change the matching widgets every time they are assigned.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterManagerInfo : MonoBehaviour
{
	private string uid;

	public Image icon;

	public Slider xpSlider;

	public Text xpPercentage;

	public Transform stars;

	public Text type;

	public Text currentLvl;

	public Text maxLvl;

	public Text hp;

	public Text dmg;

	public Text def;

	public Text spd;

	public Text critRate;

	public Text critDmg;

	public Text res;

	public Text acc;

	public Image lockButton;

	public Image lockIcon;

	public Text lockText;

	public Sprite lockSprite;

	public Sprite unlockSprite;

	public GameObject infoButtons;

	public Image trainIcon;

	public GameObject disableTrain;

	private GameObject _prefab;

	private Sprite _silverStar;

	private Sprite _evolvedStar;

	/// <summary>
	/// Only the LockedHero setter changes this field, so the label and icon always match the value.
	/// </summary>
	private bool lockedHero;

	private bool trainingDisabled;

	public bool LockedHero
	{
		get
		{
			return this.lockedHero;
		}
		set
		{
			this.lockedHero = value;
			// The label shows the action that is available: a locked hero offers "unlockHero" and
			// an unlocked one offers "lockHero".
			if (this.lockedHero)
			{
				this.lockText.text = Core.App.T("unlockHero");
				this.lockIcon.sprite = this.lockSprite;
			}
			else
			{
				this.lockText.text = Core.App.T("lockHero");
				this.lockIcon.sprite = this.unlockSprite;
			}
		}
	}

	public bool TrainingDisabled
	{
		get
		{
			return this.trainingDisabled;
		}
		set
		{
			this.trainingDisabled = value;
			this.disableTrain.SetActive(this.trainingDisabled);
			// When disabled, the alpha is 0, so the train icon becomes fully transparent rather
			// than just dimmed.
			this.trainIcon.color = ((!this.trainingDisabled) ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0f));
		}
	}

	public void Awake()
	{
		this.Preload();
	}

	public void Preload()
	{
		this._prefab = VResources.Load<GameObject>("UI/Windows/Characters/InfoPanelStar");
		this._silverStar = VResources.Load<Sprite>("UI/SilverStar");
		this._evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
	}

	/// <summary>
	/// Does nothing if HeroBasicInfo.Create fails or the definition lookup gives null; the previous
	/// contents then stay on screen.
	/// </summary>
	public void UpdatePanel(string uid)
	{
		this.uid = uid;
		SavedHeroInfo savedHeroInfo = App.getSaveGame().getSavedHeroInfo(uid);
		HeroBasicInfo heroBasicInfo = new HeroBasicInfo();
		if (!heroBasicInfo.Create(savedHeroInfo, string.Empty))
		{
			return;
		}
		HeroDefinition heroDefinition = App.getHeroList()[heroBasicInfo.key];
		if (heroDefinition == null)
		{
			return;
		}
		this.icon.sprite = Util.getHeroSprite(heroBasicInfo, "ingame", -1);
		this.FillStars(heroBasicInfo);
		HeroStats heroStats = heroDefinition.calculateStats(heroBasicInfo.level, heroBasicInfo.tier, heroBasicInfo.skills, heroBasicInfo.evolve);
		// Training XP is added to the stored XP before the leveling table is read, so the bar
		// already includes it. At max level the bar is set to 100.
		int num = App.getGameConfigData().getXPTraining(heroBasicInfo.training, heroBasicInfo.tier, heroBasicInfo.level, heroBasicInfo.xp);
		this.xpSlider.value = (float)((heroStats.level != heroStats.maxLevel) ? App.getGameConfigData().leveling.getInfo(heroBasicInfo.tier, heroBasicInfo.level, heroBasicInfo.xp + num).nextProgress : 100);
		Text xpText = this.xpPercentage;
		float value = this.xpSlider.value;
		// The percentage label repeats the slider value rather than working it out again.
		xpText.text = value.ToString() + " %";
		this.type.text = App.T(heroDefinition.type + "Type");
		this.currentLvl.text = heroBasicInfo.level.ToString();
		this.maxLvl.text = heroStats.maxLevel.ToString();
		this.hp.text = heroStats.HP.ToString();
		this.dmg.text = heroStats.attack.ToString();
		this.def.text = heroStats.defense.ToString();
		this.spd.text = heroStats.speed.ToString();
		this.critRate.text = heroStats.critical.ToString() + " %";
		this.critDmg.text = heroStats.criticalBonus.ToString() + " %";
		// This label shows the evade stat.
		this.acc.text = heroStats.evade.ToString() + " %";
		// Food heroes show 0 % and all others a fixed 15 %; this value does not come from the
		// stats.
		this.res.text = ((!heroBasicInfo.food) ? "15 %" : "0 %");
		// The stats after applying the save's artefacts and the hero's runes; each bonus below is
		// the floored difference from the base value.
		HeroStats heroStats2 = heroStats.applyBonus(App.getSaveGame().getArtefacts(), savedHeroInfo.runes, false);
		// Flat stats keep the base number and get the gain appended in green. Base HP 1200 with a
		// bonused 1350.6 gives floor(150.6) = 150 and shows "1200 +150".
		if (Mathf.FloorToInt(heroStats2.HP - heroStats.HP) > 0)
		{
			Text hpText = this.hp;
			hpText.text = hpText.text + " <color=#17f90ffF>+" + Mathf.FloorToInt(heroStats2.HP - heroStats.HP) + "</color>";
		}
		if (Mathf.FloorToInt(heroStats2.attack - heroStats.attack) > 0)
		{
			Text dmgText = this.dmg;
			dmgText.text = dmgText.text + " <color=#17f90ffF>+" + Mathf.FloorToInt(heroStats2.attack - heroStats.attack) + "</color>";
		}
		if (Mathf.FloorToInt(heroStats2.defense - heroStats.defense) > 0)
		{
			Text defText = this.def;
			defText.text = defText.text + " <color=#17f90ffF>+" + Mathf.FloorToInt(heroStats2.defense - heroStats.defense) + "</color>";
		}
		if (Mathf.FloorToInt(heroStats2.speed - heroStats.speed) > 0)
		{
			Text spdText = this.spd;
			spdText.text = spdText.text + " <color=#17f90ffF>+" + Mathf.FloorToInt(heroStats2.speed - heroStats.speed) + "</color>";
		}
		// Critical rate and critical damage are replaced by the bonused total, floored, instead of
		// getting a suffix.
		if (Mathf.FloorToInt(heroStats2.critical - heroStats.critical) > 0)
		{
			this.critRate.text = " <color=#17f90ffF>" + Mathf.FloorToInt(heroStats2.critical) + " %</color>";
		}
		if (Mathf.FloorToInt(heroStats2.criticalBonus - heroStats.criticalBonus) > 0)
		{
			this.critDmg.text = " <color=#17f90ffF>" + Mathf.FloorToInt(heroStats2.criticalBonus) + " %</color>";
		}
		this.LockedHero = (heroBasicInfo.locked == 1);
		// The buttons are hidden for basic and food heroes; the Unity null check lets the panel
		// work without this object.
		if (this.infoButtons)
		{
			this.infoButtons.SetActive(!heroBasicInfo.basic && !heroBasicInfo.food);
		}
		// Training counts as disabled while the gym unlock is still locked in the save game.
		this.TrainingDisabled = App.getSaveGame().isLocked(App.getGameConfigData().unlocks.gym);
	}

	/// <summary>
	/// Sends the "lockHero" request for the current uid and does not change LockedHero here; the
	/// label only updates when LockedHero is assigned again, for example by UpdatePanel.
	/// </summary>
	public void lockHero()
	{
		App.PlayUI(AudioCommon.ui_generic_click, 0f);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.HeroLock, null))
		{
			return;
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("uid", this.uid);
		App.getNetworkManager().queryEvent("lockHero", dictionary, this.uid, 0.2f);
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.change, "lockHero");
	}

	public void powerUpHero()
	{
		App.PlayUI(AudioCommon.ui_generic_click, 0f);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Fuse, null))
		{
			return;
		}
		// s_openParams is cleared before the fuse window opens with this hero as the main hero.
		CharacterManager.s_openParams = null;
		FuseManager.Open(new string[]
		{
			"mainHero",
			this.uid
		}, "Characters");
	}

	public void trainHero()
	{
		App.PlayUI(AudioCommon.ui_generic_click, 0f);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.Gym, null))
		{
			return;
		}
		// With the gym locked, a modal shows the unlock text in place of "{level}" and the gym
		// window is not opened.
		if (this.TrainingDisabled)
		{
			Core.App.ShowModalPanel(Core.App.T("gym"), Core.App.T("gymLocked").Replace("{level}", Core.App.getGameConfigData().getUnlockText("gym")), ModalPanelManager.Avatar.COLONEL, string.Empty);
        }
	    else
		{
			CharacterManager.s_openParams = null;
			GymManager.Open(new string[]
			{
				"trainHero",
				this.uid
			}, "Characters");
		}
	}

	/// <summary>
	/// Creates one star per tier level. Basic heroes get the silver sprite, evolved heroes the
	/// evolved sprite, and all others keep the prefab's own sprite.
	/// </summary>
	private void FillStars(HeroBasicInfo heroInfo)
	{
		this.ResetStars();
		for (int i = 0; i < heroInfo.tier; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this._prefab);
			Image component = gameObject.GetComponent<Image>();
			if (heroInfo.basic)
			{
				component.sprite = this._silverStar;
			}
			else if (heroInfo.evolve > 0)
			{
				component.sprite = this._evolvedStar;
			}
			gameObject.transform.SetParent(this.stars.transform, false);
		}
	}

	/// <summary>
	/// Children are destroyed at the end of the frame, so childCount stays fixed while the loop
	/// runs.
	/// </summary>
	private void ResetStars()
	{
		for (int i = 0; i < this.stars.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.stars.GetChild(i).gameObject);
		}
	}
}
