/*
 * Fills a hero detail card from saved hero data. It builds basic info, looks up the hero
 * definition to compute stats for the saved level, tier and evolve values, and shows the icon,
 * substance sprite, name and stats. Stars are cloned from a template under tierContent, one per
 * tier, after the older stars are removed.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.SaveGame;
using UnityEngine;
using UnityEngine.UI;

public class HeroInfoCreation : MonoBehaviour
{
	public Image icon;
	public Image sustance;
	public Transform tierContent;
	public GameObject starTemplate;

	public Text heroName;
	public Text maxLvl;
	public Text lvl;
	public Text hp;
	public Text atk;
	public Text def;

	private Sprite _silverStar;
	private Sprite _evolvedStar;

	public void Awake()
	{
		_silverStar = VResources.Load<Sprite>("UI/SilverStar");
		_evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");
	}

	public void UpdateInfo(SavedHeroInfo heroInfo)
	{
		HeroBasicInfo basicInfo = new HeroBasicInfo();
		// Nothing is updated when Create fails, so the card keeps its previous contents.
		if(basicInfo.Create(heroInfo, string.Empty))
		{
			HeroDefinition hero = App.getHeroList() [heroInfo.key];
			HeroStats stats = hero.calculateStats(heroInfo.level, heroInfo.tier, null, heroInfo.evolve);
			icon.sprite = Core.Util.getHeroSprite(basicInfo, "ingame");
			sustance.sprite = Core.Util.getSustanceSprite(basicInfo.substance);
			heroName.text = App.T(basicInfo.name);
			maxLvl.text = stats.maxLevel.ToString();
			lvl.text = stats.level.ToString();
			hp.text = stats.HP.ToString();
			atk.text = stats.attack.ToString();
			def.text = stats.defense.ToString();
			FillStars(basicInfo);
		}
	}

	private void FillStars(HeroBasicInfo heroInfo)
	{
		TierDestroyChildren();

		for(int i = 0; i < heroInfo.tier; i++)
		{
			GameObject newImage = Object.Instantiate(starTemplate);
			Image imgComponent = newImage.GetComponent<Image>();
			// Stars of heroes that are neither basic nor evolved keep the template's own sprite.
			if(heroInfo.basic)
			{
				imgComponent.sprite = _silverStar;
			}
			else if(heroInfo.evolve > 0)
			{
				imgComponent.sprite = _evolvedStar;
			}
			newImage.SetActive(true);
			newImage.transform.SetParent(tierContent, false);
		}
	}

	private void TierDestroyChildren()
	{
		// Starts at index 1, so the first child under tierContent is kept.
		for(int i = 1; i < tierContent.childCount; i++)
		{
			Destroy(tierContent.GetChild(i).gameObject);
		}
	}
}
