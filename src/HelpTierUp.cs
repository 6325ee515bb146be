/*
 * Shows a help panel for raising a hero's tier: the current hero, the hero it becomes one tier up
 * at level 1, and one placeholder material slot per tier. Each Show call first removes the earlier
 * slots and then rebuilds them from the hidden template.
 */
using Core.Class.Heroes;
using UnityEngine;
using UnityEngine.UI;

public class HelpTierUp : MonoBehaviour
{
	public HeroSelectedItem currentHero;
	public HeroSelectedItem resultHero;
	public HeroSelectedItem materialTemplate;
	public Transform materials;
	public GameObject reminder;
	public GameObject star4Help;
	public GameObject star3Help;
	public Text hint;
	public Text remiderText;
	public void Awake()
	{
		// The template stays hidden and only serves as the clone source, so each copy is activated
		// explicitly.
		materialTemplate.gameObject.SetActive(false);
	}

	public void Show(HeroBasicInfo heroInfo)
	{
		CleanMaterials();
		gameObject.SetActive(true);
		reminder.SetActive(heroInfo.tier > 2);
		star4Help.SetActive(heroInfo.tier == 4);
		star3Help.SetActive(heroInfo.tier == 3);
		hint.text  = Core.App.T("evolveTip").Replace ("{quantity}", heroInfo.tier.ToString()).Replace("{tier}", heroInfo.tier.ToString()).Replace ("{hero}", Core.App.T(heroInfo.name));
		remiderText.text = Core.App.T ("fuseHelpTier").Replace("{tier}", heroInfo.tier.ToString()).Replace("{tierLow}", (heroInfo.tier-1).ToString());
		currentHero.Init (heroInfo, false);
		//Result
		HeroBasicInfo aux = heroInfo.Clone ();
		aux.tier++;
		aux.level = 1;
		resultHero.Init (aux, false);

		// Example: tier 3 gives three tier-3 slots, a tier-4 result, the reminder and star3Help.
		for(int i = 0; i < heroInfo.tier; i++)
		{
			HeroSelectedItem newHero = Instantiate(materialTemplate);
			newHero.gameObject.SetActive(true);
			HeroBasicInfo heroData = new HeroBasicInfo ();
			heroData.tier = heroInfo.tier;
			heroData.basic = heroInfo.tier <= 2;
			newHero.Init (heroData, true);
			newHero.transform.SetParent(materials, false);
		}
	}

	private void CleanMaterials()
	{
		foreach(Transform child in materials)
		{
			if(materialTemplate != child.GetComponent<HeroSelectedItem>())
			{
				Destroy(child.gameObject);
			}
		}
	}
}
