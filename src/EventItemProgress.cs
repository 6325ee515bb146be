/*
 * Starts a progress entry with its locked, active and done markers hidden, leaving the text and
 * bar as authored.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventItemProgress : MonoBehaviour
{
  public Text myText;
  public GameObject locked;
  public GameObject active;
  public GameObject done;
  public GameObject barProgress;

  void Awake()
  {
    if (locked) locked.SetActive(false);
    if (active) active.SetActive(false);
    if (done) done.SetActive(false);
  }
}
