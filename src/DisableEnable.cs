/*
 * Mirrors the component's enabled state: enabling tints the image with onColor and hides
 * activeRef, and disabling tints it with offColor and shows activeRef.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableEnable : MonoBehaviour
{
  public Image imageRef;
  public GameObject activeRef;
  public Color onColor;
  public Color offColor;

  // Use this for initialization
  void Start()
  {
  }

  void OnEnable()
  {
    if (imageRef != null) imageRef.color = onColor;
    if (activeRef) activeRef.SetActive(false);
  }

  void OnDisable()
  {
    if (imageRef != null) imageRef.color = offColor;
    if (activeRef) activeRef.SetActive(true);
  }
}
