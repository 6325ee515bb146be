/*
 * Switches a button between locked and unlocked. DoLock hides every listed object, makes the
 * linked button non-interactable and shows the overlay; DoUnlock reverses each of those steps.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class ButtonExLocker : MonoBehaviour
{

    public ButtonEx buttonLinked;
    public GameObject lockOverlay;

    public List<GameObject> activeObjects;

	// Use this for initialization
	public void Start ()
    {
    }

    public void DoLock()
    {
        foreach(GameObject active in activeObjects)
        {
            active.SetActive(false);
        }

        if (buttonLinked)
            buttonLinked.interactable = false;

        if (lockOverlay)
            lockOverlay.SetActive(true);
    }

    public void DoUnlock()
    {
        foreach (GameObject active in activeObjects)
        {
            active.SetActive(true);
        }

        if (buttonLinked)
            buttonLinked.interactable = true;

        if (lockOverlay)
            lockOverlay.SetActive(false);
    }
}
