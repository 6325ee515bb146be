/*
 * Shows one evolve material slot as "current/required", with white text when the requirement is
 * met and red text otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterEvolveMaterial : MonoBehaviour {

	public string key;
	public Image icon;
	public Text amountText;
	private int currentAmount = 0;
	private int requiredAmount =0;
	public Button button;
	public int power = 0;	// Power of each Evolve Materoal for heros

	public int CurrentAmount
	{
		get
		{
			return currentAmount;
		}
		set
		{
			// Only this setter refreshes the label and colour, so set RequiredAmount first. For
			// example, current 3 with required 5 gives "3/5" in red, while changing only the
			// requirement leaves the label stale.
			currentAmount = value;
			amountText.text = currentAmount.ToString() + "/" + requiredAmount.ToString();
			UpdateEvolveMaterialTextColor(currentAmount >= requiredAmount);
		}
	}

	public int RequiredAmount
	{
		get
		{
			return requiredAmount;
		}
		set
		{
			requiredAmount = value;
		}
	}

	void UpdateEvolveMaterialTextColor(bool enoughMaterial)
	{
		if(enoughMaterial)
		{
			amountText.color = Color.white; 
		}
		else
		{
			amountText.color = Color.red; 
		}
	}
}
