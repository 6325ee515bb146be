using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Heroes;

/// <summary>
/// One hero card of the collection screen; heroes the player never had are shown greyed out.
/// </summary>
public class CardCollection : MonoBehaviour
{
    public Image card;
    public Text heroName;
    public GameObject notCollected;

    public HeroBasicInfo hb;

    private bool _collected;
    public bool Collected
    {
        get { return _collected; }
        set
        {
            _collected = value;
            notCollected.SetActive(!_collected);
            card.color = _collected ? Color.white : Color.gray;
        }
    }

    public void Init(HeroBasicInfo info)
    {
        hb = info;
        card.sprite = Util.getHeroSprite(info, "icon", info.evolve);
        heroName.text = App.T(info.name);
    }
}
