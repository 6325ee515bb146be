/*
 * Displays one reward. Every reward first gets an item sprite. A hero reward then replaces it with
 * the hero portrait, shows the substance and name, and scales the icon to 80 percent.
 */
using Core;
using Core.Class.Heroes;
using UnityEngine;
using UnityEngine.UI;

public class OfferRewardItem : MonoBehaviour
{
	public Image icon;
	public Text label;
	public Text quantity;

	public RewardItem reward;
	public Image background;
	#region Unity methods
	void Start () {
		
	}
	#endregion

	#region Public methods
	public void SetReward(RewardItem k)
	{
		reward = k;

		icon.sprite = Util.getItemSprite(reward.key, reward.sub);

		if (k.key == "hero")
		{
			// For heroes, reward.sub is the key into the hero list, and evolve above zero is
			// passed as a flag.
			HeroDefinition hero = App.getHeroList()[reward.sub];
			HeroBasicInfo heroInfo = new HeroBasicInfo(hero, reward.evolve > 0, 0);

			icon.sprite = Util.getHeroSprite(heroInfo, "ingame");
			quantity.text = string.Format("{0} {1}", App.T("hero"), App.T("sustance-" + heroInfo.substance));
			label.text = App.T(heroInfo.name);

			if (reward.quantity > 1)
			{
				// The count is only appended for more than one, e.g. 3 adds "  (x3)".
				label.text += string.Format("  (x{0})", reward.quantity);
			}

			icon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
		}
		else
		{
			// Other rewards show the translated sub key in upper case and the quantity with group
			// separators.
			label.text = App.T(reward.sub).ToUpper();
			quantity.text = reward.quantity.ToString("N0", App.getCultureInfo());
		}
	}
	#endregion
}
