/*
 * A Button whose next click is swallowed once when firedLongPress is set: the flag is cleared
 * instead of invoking onClick, and the following click goes through.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonEx : Button
{
    public bool firedLongPress;

    public new void Start()
    {
        base.Start();
        firedLongPress = false;
    }

    public void ClearState()
    {
        InstantClearState();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (IsInteractable())
        {
            if (firedLongPress)
            {
                firedLongPress = false;
            }
            else
            {
                onClick.Invoke();
            }
        }
    }
}
