/*
 * Displays one emblem: Init stores its ID and sets the icon sprite, and Selected shows or hides
 * the selection marker together with the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class EmblemScript : MonoBehaviour
{
  public Image icon;
  public Animator animator;
  public GameObject selectedObject;
  public ButtonEx button;

  [Header("Runtime-Debug")]
  public int emblemID;

  bool selected = false;

  public bool Selected
  {
    get
    {
      return selected;
    }
    set
    {
      selected = value;
      selectedObject.SetActive(selected);
    }
  }

  public void Init(int emblemID)
  {
    this.emblemID = emblemID;
    icon.sprite = Util.getEmblemSprite(emblemID, false);
  }
}
