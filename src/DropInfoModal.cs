/*
 * Lists the possible drops of a level as clickable reward items. Init adds the chapter's rune
 * reward when there is one, sorts the list, skips tower and energy entries, and clones a scene
 * template or a loaded prefab for each remaining item. Clicking an item opens the character panel
 * for a hero or the generic info panel for anything else. Close destroys the clones so the next
 * Init starts from an empty list.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine.Video;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Core;
using Core.Class.Chapters;
using Core.Class.Heroes;

public class DropInfoModal : MonoBehaviour
{
	public Transform instances;

	public CharacterInfoModal characterInfoModal;
	public InfoModal infoModal;
	public GameObject template;

	GameObject _prefab;

	/// <summary>
	/// A scene template is hidden so that only its clones appear. Without a template, the prefab is
	/// loaded and kept inactive, and each clone is activated after it is instantiated.
	/// </summary>
	public void Awake()
	{
		// Avoids loading the information from the resources
		if (template)
		{
			template.SetActive(false);
		}
		else
		{
			string path = "UI/Windows/HeroSelection/RewardItem";
			_prefab = Resources.Load (path) as GameObject;
			_prefab.SetActive(false);
		}
		
    }

	public void Init(MissionReward[] rewards, string levelKey)
	{
		List<MissionReward> items = new List<MissionReward>(rewards);
		//Add Rune item

		RewardItem r = Core.App.getChapterList().getChapterRuneReward(levelKey);
		if (r != null)
		{
			// The third dash-separated part of levelKey picks the rune stage: "a-b-4" gives sub
			// r.key + "-4". A part that is not an integer is set to -1, and any value outside 0 to
			// 5 leaves the plain rune key.
			int stageSelected = 0;
			string[] parts = levelKey.Split(new char[] { '-' });
			string levelIndex = Core.Util.TryGetValue(parts, 2);
			if (!string.IsNullOrEmpty(levelIndex) && !int.TryParse(levelIndex, out stageSelected))
			{
				stageSelected = -1;
			}

			MissionReward rune = new MissionReward();
			rune.key = "rune";
			rune.sub = (stageSelected > -1 && stageSelected < 6) ? r.key + "-" + stageSelected : r.key;
			items.Add(rune);
		}
		
		// Sort order is rune first, then XPremium cubes, then non-basic before basic, then higher
		// tier first, then XBasic cubes. An entry whose sub has no hero definition counts as basic
		// with tier 0.
		items.Sort((r1, r2) => {
			// Rune should be first
			bool r1r = (r1.key == "rune");
			bool r2r = (r2.key == "rune");
			bool r1ct = (r1.key == "cube" && r1.sub == "XBasic");
			bool r2ct = (r2.key == "cube" && r2.sub == "XBasic");
			bool r1c = (r1.key == "cube" && r1.sub == "XPremium");
			bool r2c = (r2.key == "cube" && r2.sub == "XPremium");

			HeroDefinition r1hd = Core.App.getHeroList()[r1.sub];
			HeroDefinition r2hd = Core.App.getHeroList()[r2.sub];

			int r1t = r1hd != null ? r1hd.tier : 0;
			int r2t = r2hd != null ? r2hd.tier : 0;
			bool r1b = r1hd != null ? r1hd.isBasic() : true;
			bool r2b = r2hd != null ? r2hd.isBasic() : true;

			int compared = r2r.CompareTo(r1r);
			if (compared == 0)
				compared = r2c.CompareTo(r1c);
			if (compared == 0)
				compared = r1b.CompareTo(r2b);
			if (compared == 0)
				compared = r2t.CompareTo(r1t);
			if (compared == 0)
				compared = r2ct.CompareTo(r1ct);

			return compared;
		});

        foreach (MissionReward c in items)
        {
            if (c.key.CompareTo("tower") == 0)
            {
                continue;
            }

            if (c.sub.CompareTo("energy") == 0)
            {
                continue;
            }

            // A crystal reward on a cosmus level becomes three items, initialised with 3, 2 and 1;
            // every other reward becomes one item initialised with -1.
            if (c.key.CompareTo("crystal") == 0 && Core.Util.isLevelCosmus(levelKey))
            {
				for (int i = 3; i > 0;i-- )
				{
					GameObject instance;
					if (template)
						instance = Instantiate(template);
					else
						instance = Instantiate(_prefab);

					instance.SetActive(true);
					RewardItemScript rewardItem = instance.GetComponent<RewardItemScript>();
					rewardItem.Init(c, i);
					rewardItem.transform.SetParent(instances, false);
					// Each lambda captures the rewardItem variable declared inside this loop body,
					// so a click reports the item it belongs to.
					rewardItem.button.onClick.AddListener(() => onClick(rewardItem));
				}
            }
			else
			{
				GameObject instance;
				if (template)
					instance = Instantiate(template);
				else
					instance = Instantiate(_prefab);
				
				instance.SetActive(true);
				RewardItemScript rewardItem = instance.GetComponent<RewardItemScript>();
				rewardItem.Init(c, -1);
				rewardItem.transform.SetParent(instances, false);
				rewardItem.button.onClick.AddListener(() => onClick(rewardItem));
			}
        }
		
	}

	public void onClick(RewardItemScript rewardItem)
	{
		// Only rewards that carry hero info open the character panel, which is activated before
		// Init fills it; all other rewards are shown by key in the info modal.
		if (rewardItem.heroInfo != null) {
            App.PlayUI(AudioCommon.ui_appear_panel);
            characterInfoModal.gameObject.SetActive(true);
			characterInfoModal.Init(rewardItem.heroInfo);
		} else {
            App.PlayUI(AudioCommon.ui_appear_panel);
            infoModal.Show(rewardItem.key);
		}
	}

	public void Close()
	{
        App.PlayUI(AudioCommon.ui_back_click);
        List<GameObject> list = new List<GameObject>();
		foreach (Transform child in instances)
			list.Add(child.gameObject);
		list.ForEach(child => Destroy(child));
		list.Clear();
		this.gameObject.SetActive(false);
	}
}
