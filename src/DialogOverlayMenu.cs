/*
 * Shows a speech bubble with a localized joke above an actor's HUD node for a limited time. Open
 * refuses while a tutorial, reward tooltip, shop or event canvas is up, or while another actor is
 * linked. After that, FixedUpdate keeps the bubble at the node's screen position. It closes the
 * bubble when time runs out, when the node or actor disappears, or when a shop or event canvas
 * appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;

public class DialogOverlayMenu : MonoBehaviour
{

  public Canvas myCanvas;
  public ActorScript actorLink;
  public GameObject visibleObject;
  public Text myText;
  public List<string> jokeList;
  public int jokeID;

  // Use this for initialization
  void Awake()
  {
    jokeID = 0;
    jokeList = new List<string> {
      "jokeHero0",
      "jokeHero1",
      "jokeHero2",
      "jokeHero3",
      "jokeHero4",
      "jokeHero5",
      "jokeHero6",
      "jokeHero7",
      "jokeHero8",
      "jokeHero9",
      "jokeHero11",
      "jokeHero12",
      "jokeHero13",
      "jokeHero14",
      "jokeHero15",
      "jokeHero16"
    };

    // Shuffled once per instance, so the jokes come in a random order that then repeats.
    Util.shuffle<string>(ref jokeList);
  }

  // Use this for initialization
  void Start()
  {
    if (visibleObject) visibleObject.SetActive(false);
  }

  public float timeOut;

  public void Open(ActorScript actor, float t)
  {
    if (App.getTutorialManager().isActive()) return;
    if (TooltipReward.isOpen()) return;

    if (ShopManager.Find()) return;
    if(EventCanvas.Find()) return;

    if (actorLink != null) return;

    if (myText) myText.text = App.T(jokeList[jokeID]);
    // Steps through the shuffled list and wraps: with 16 keys, index 15 is followed by 0.
    if (++jokeID >= jokeList.Count) jokeID = 0;

    actorLink = actor;

    timeOut = t;
    if (visibleObject) visibleObject.SetActive(true);
    // Positions the bubble at once instead of waiting for the next physics step.
    FixedUpdate();
  }

  public void Close()
  {
    timeOut = 0;
    if (visibleObject) visibleObject.SetActive(false);

    actorLink = null;
  }

  public int counter = 0;

  void FixedUpdate()
  {
    // The counter cycles 1, 2, 3, 4, 0, so each of the two checks below runs on every fifth fixed
    // step, and only while time remains.
    if (++counter > 4) counter = 0;

    if (timeOut >= 0.0f)
    {
      if (counter == 2 && ShopManager.Find())
      {
        timeOut = -1.0f;
        Close();
        return;
      }
      else if (counter == 4 && EventCanvas.Find())
      {
        timeOut = -1.0f;
        Close();
        return;
      }
    }

    timeOut -= Time.fixedDeltaTime;

    if (actorLink)
    {
      Transform t = actorLink.getNodeIfExist("HUD");

      if (t == null)
      {
        Close();
        return;
      }

      Vector3 pos = Camera.main.WorldToScreenPoint(t.position);
      transform.position = pos;

      if (timeOut < 0.0f)
      {
        Close();
        return;
      }
    }
    else if ((object)actorLink != null)
    {
      // The linked actor was destroyed while the bubble was open.
      Close();
    }
  }
}
