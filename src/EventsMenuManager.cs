/*
 * Each enable turns the animator and particle on only while an event is active; with no events
 * object, nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class EventsMenuManager : MonoBehaviour
{
  public Animator animator;
  public GameObject particle;

  public bool Active
  {
    set
    {
      animator.enabled = value;
      particle.SetActive(value);
    }
  }

  public void OnEnable()
  {
    if(App.getEvents() == null) return;
    Active = App.getEvents().IsEventActive();
  }
}
