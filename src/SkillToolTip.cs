/*
 * Turns pointer events into a press-and-hold tooltip: it shows while the pointer is both down and
 * over the element, and hides on release or exit. Both changes raise the same onPressSkill event,
 * so listeners read showingTooltip to tell them apart.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SkillTooltip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector]
    public bool showingTooltip;
    [HideInInspector]
    public UnityEvent onPressSkill;
    [HideInInspector]
    public int index;

    [Header("Properties")]
    public GameObject highlight;
    public Animator animator;

    public string skillTitle;
    public int lvl;
    public string skillDescription;

    bool pressed;
    bool inside;

    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
        if (pressed && inside)
        {
            showingTooltip = true;
            onPressSkill.Invoke();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
        // Hides only if the tooltip was showing, so a release away from the element raises
        // nothing.
        if (showingTooltip)
        {
            showingTooltip = false;
            onPressSkill.Invoke();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        inside = true;
        if (pressed && inside)
        {
            showingTooltip = true;
            onPressSkill.Invoke();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        inside = false;
        if (showingTooltip)
        {
            showingTooltip = false;
            onPressSkill.Invoke();
        }
    }

    /// <summary>
    /// Clears the press state and removes the listeners added in code, so callers re-add
    /// onPressSkill listeners when the object is reused.
    /// </summary>
    public void Reset()
    {
        showingTooltip = false;
        pressed = false;
        inside = false;
        highlight.SetActive(false);
        onPressSkill.RemoveAllListeners();
    }
}
