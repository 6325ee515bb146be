/*
 * Builds one chest card for the rewards screen from a mode name, a chest level and that chest's
 * reward data. Alliance chests show a level label with a points figure or a guaranteed marker, and
 * arena chests show a division title and badge. Guaranteed rewards are cloned from the template
 * first, then random rewards are sorted and duplicates dropped. Every cloned item is parented
 * under randomContent and forwards clicks to chestManager, which opens the matching detail dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Core.Class.GameConfig;
using Core.Class.Heroes;
using UnityEngine.Events;

public class ChestRewardItem : MonoBehaviour {
	public ChestRewardManager chestManager;
	public Text chestLvlText;
	public Text points;
	public GameObject pointsGO;
	public GameObject chestGuaranteedText;
	public GameObject allianceTitlePanel;
	public Image arenaDivision;
	public Text arenaTitle;
	public GameObject arenaTitlePanel;
	public Image chestIcon;
	public GameObject randomGO;
	public Transform randomContent;
	public Text randomText;
	public GameObject template;

	/// <summary>
	/// Modes other than "alliance" and "arena" skip the title panels but still get a chest icon and
	/// reward items.
	/// </summary>
	public void Init(string gameMode, int chestLvl, ChestRewards rewards){
		if(gameMode.CompareTo("alliance") == 0){
			chestLvlText.text = App.T("level")+" "+chestLvl;
			// Level 1 has no points figure; a level such as 3 shows the value getMaxPoints returns
			// for level 2, formatted with group separators for the app's culture.
			if(chestLvl == 1){
				pointsGO.SetActive(false);
				chestGuaranteedText.SetActive(true);
			} else {
				points.text = App.getGameConfigData().clan.getMaxPoints(chestLvl - 1).ToString("N0", App.getCultureInfo());
			}
			allianceTitlePanel.SetActive(true);
		} else if(gameMode.CompareTo("arena") == 0){
			arenaTitle.text = App.T("seasonDivision"+chestLvl);
			arenaDivision.sprite = Util.getDivisionBadge(chestLvl,true);
			arenaTitlePanel.SetActive(true);
		}

		chestIcon.sprite = Util.getChestSprite(gameMode,chestLvl,"img");
		// Guaranteed rewards are neither sorted nor de-duplicated, and they show the guaranteed
		// marker instead of a quantity.
		if(rewards.guaranted != null) {
			for(int i=0;i<rewards.guaranted.Count;i++){
				GameObject _item = Instantiate(template);
				if(_item != null){
					RewardItem b = rewards.guaranted[i];
					RewardItemScript itemScript = _item.GetComponent<RewardItemScript>();
					if(itemScript != null){
						itemScript.Init(b);
						itemScript.transform.SetParent(randomContent,false);
						// itemScript is declared inside the loop body, so each lambda captures its
						// own item rather than the last one.
						itemScript.button.onClick.AddListener(()=> { chestManager.onClick(itemScript);});
						itemScript.quantity.gameObject.SetActive(false);
						itemScript.guaranteed.SetActive(true);
					}
				}
			}
		}

		if(rewards.random != null) {
			List<string> ids = new List<string>();
			// The "{quantity}" placeholder takes rewards.items, not the number of random entries
			// listed below.
			randomText.text = App.T ("rewardsChestRandom").Replace ("{quantity}", rewards.items.ToString ());
			List<RewardItem> arrangedRewards = new List<RewardItem> (rewards.random);
			// Sorting works on a copy so rewards.random keeps its order. Non-currency items come
			// before currency, non-"XBasic" items before "XBasic" cubes, and non-tokens before
			// tokens. After that, higher hero tier comes first, and last "XPremium" cubes come
			// before others. Bool CompareTo puts false before true, so each flag pushes its true
			// side later.
			arrangedRewards.Sort (delegate(RewardItem r1, RewardItem r2) {
				var val1 = r1.key == "currency";
				var val2 = r2.key == "currency";
				var val3 = r1.key == "cube" && r1.sub == "XBasic";
				var val4 = r2.key == "cube" && r2.sub == "XBasic";
				var val5 = r1.key == "cube" && r1.sub == "XPremium";
				var val6 = r2.key == "cube" && r2.sub == "XPremium";
				var val7 = r1.key == "token";
				var val8 = r2.key == "token";

				HeroDefinition h1 = App.getHeroList()[r1.sub];
				HeroDefinition h2 = App.getHeroList()[r2.sub];
				// A null lookup counts as tier 0, so rewards that are not heroes rank below any
				// hero of tier 1 or higher.
				int t1 = h1 != null ? h1.tier : 0;
				int t2 = h2 != null ? h2.tier : 0;

				var compareValue = val1.CompareTo(val2);
				if (compareValue == 0) {
					compareValue = val3.CompareTo(val4);
				}
				if(compareValue == 0) {
					compareValue = val7.CompareTo(val8);
				}
				if (compareValue == 0) {
					compareValue = t2.CompareTo(t1);
				}
				if (compareValue == 0) {
					compareValue = val6.CompareTo(val5);
				}
				return compareValue;
			});
			for(int i=0;i<arrangedRewards.Count;i++){
				RewardItem b = arrangedRewards[i];
				// Two rewards with equal key, sub, quantity, tier, evolve and, when present, rune
				// s and p produce the same id, so only the first one is shown.
				string id = b.key+"_"+b.sub+"_"+b.quantity+"_"+b.tier+"_"+b.evolve;
				if(b.runeInfo != null)
					id += "_" + b.runeInfo.s +"_"+ b.runeInfo.p;
				if(ids.Contains(id))
					continue;
				GameObject _item = Instantiate(template);
				if(_item != null){
					RewardItemScript itemScript = _item.GetComponent<RewardItemScript>();
					if(itemScript != null){
						itemScript.Init(b);
						itemScript.transform.SetParent(randomContent,false);
						itemScript.button.onClick.AddListener(()=> { chestManager.onClick(itemScript);});
						itemScript.quantity.gameObject.SetActive(false);
					}
				}
				ids.Add(id);
			}
		}
		// The template is hidden only after all clones are made, so the clones start active.
		template.SetActive(false);
	}
}
