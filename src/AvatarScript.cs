/*
 * Holds one hero avatar cell: Init stores the hero, sets its icon and builds key from the hero key
 * and evolve, so "x" and 2 give "x_2". Locked and Selected store the flag and toggle their overlay
 * object in one assignment.
 */
using Core;
using Core.Class.Heroes;
using UnityEngine;
using UnityEngine.UI;

public class AvatarScript : MonoBehaviour
{
    [HideInInspector] public HeroBasicInfo hb;

    public Image icon;
    public Animator animator;
    public GameObject lockedObject;
    public GameObject selectedObject;
    public ButtonEx button;

    [Header("Runtime-Debug")] public string key;
    private bool locked;
    private bool selected;

    public bool Locked
    {
        get => locked;
        set => lockedObject.SetActive(locked = value);
    }

    public bool Selected
    {
        get => selected;
        set => selectedObject.SetActive(selected = value);
    }

    public void Init(HeroBasicInfo hb)
    {
        key = hb.key + "_" + hb.evolve;
        this.hb = hb;
        icon.sprite = Util.getAvatarSprite(hb);
    }
}
