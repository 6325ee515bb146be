/*
 * Renders one rune slot. It switches between the empty and filled views and rebuilds tier stars
 * from a cached prefab. It picks a highlight sprite and flip from the rune's p value, and sets the
 * icon and a level label coloured by option count. The private helpers read runeInfo and the
 * prefab, so Init must set both first.
 */
using Assets.Core.Class.SaveGame;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class NanobotItem : MonoBehaviour
{
	public Image icon;
	public ButtonEx button;
	public Text level;
	public Image type;
	public GameObject highlight;
	public Animator animator;

	[HideInInspector]
	public SavedRuneInfo runeInfo;
	[HideInInspector]
	public int pos = -1;

	public Transform starContent;

	public GameObject empty;
	public GameObject filled;

	/// <summary>
	/// The star prefab is loaded on the first Init and reused afterwards.
	/// </summary>
	private GameObject _prefab = null;

	public void Init(SavedRuneInfo rune, bool setHighlight = false)
	{
		if (!_prefab)
		{
			string path = "UI/Windows/Characters/CharacterStar";
			_prefab = VResources.Load<GameObject>(path);
		}

		if (empty)
			empty.SetActive(rune == null);

		if (filled)
			filled.SetActive(rune != null);
		
		if (rune != null)
		{
			runeInfo = rune;

			// Stars are rebuilt only when a container is assigned.
			if (starContent)
				SetTier(rune.t);

			SetHighlight(setHighlight);

			SetNanoImage(runeInfo);
			SetNanoLevel(runeInfo);
		}
		else
		{
			runeInfo = null;
		}
	}

	/// <summary>
	/// Destroys the existing stars, then adds one per tier. For example, tier 3 gives three stars,
	/// and zero or less leaves the row empty.
	/// </summary>
	void SetTier(int tier)
	{
		foreach (Transform child in starContent)
		{
			GameObject.Destroy(child.gameObject);
		}

		for (int i = 0; i < tier; i++)
		{
			GameObject go = GameObject.Instantiate(_prefab);

			Image img = go.GetComponent<Image>();

			go.transform.SetParent(starContent, false);
		}
	}

	/// <summary>
	/// Changes nothing unless asked. Cases 0, 2, 3 and 5 share one sprite, mirrored by the scale: 0
	/// flips X, 2 flips both axes, 3 flips Y and 5 flips neither. Values outside 0 to 5 keep the
	/// old sprite with the scale reset.
	/// </summary>
	void SetHighlight(bool setHighlight)
	{
		if (setHighlight && highlight != null)
		{
			Image img = highlight.GetComponent<Image>();

			if (img == null)
				return;
			
			highlight.transform.localScale = Vector3.one;

			switch (runeInfo.p)
			{
				case 0:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune");
					highlight.transform.localScale = new Vector3(-1, 1, 1);
					break;
				case 1:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune2");
					break;
				case 2:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune");
					highlight.transform.localScale = new Vector3(-1, -1, 1);
					break;
				case 3:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune");
					highlight.transform.localScale = new Vector3(1, -1, 1);
					break;
				case 4:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune3");
					break;
				case 5:
					img.sprite = Resources.Load<Sprite>("UI/Resplandor_Rune");
					break;
			}
		}
	}

	public void SetNanoImage(SavedRuneInfo runeInfo)
	{
		Util.setNanobot(ref icon, ref type, runeInfo);
	}

	void SetNanoLevel(SavedRuneInfo runeInfo)
	{
		if (level)
		{
			level.text = App.T("level") + " " + runeInfo.l.ToString();

			// The colour follows the option count: one is white and two to five map to the rune
			// colour constants. Zero, or more than five, leaves the colour unchanged.
			switch (runeInfo.o != null ? runeInfo.o.Length : 0)
			{
				case 1:
					level.color = Color.white;
					break;

				case 2:
					level.color = Constants.MAGIC_RUNE;
					break;

				case 3:
					level.color = Constants.RARE_RUNE;
					break;

				case 4:
					level.color = Constants.EPIC_RUNE;
					break;

				case 5:
					level.color = Constants.LEGEND_RUNE;
					break;
			}
		}
	}
}
