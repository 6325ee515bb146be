/*
 * Animates a wave progress panel in and out and sets its label to "<wave text> n / total".
 * ShowProgress does not show the panel when nextSlot is at or past totalSlots.
 * ShowProgressIncludeLastOne always shows it. Both methods do nothing if no Animator was found on
 * this object.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class LevelProgressBar : MonoBehaviour
{
    public Text text; //count reference

    Animator anm; //animatioon reference 
    //-------------------------------------
    //-- CORE

    void Start()
    {
        // The Animator is cached once. Both show methods return early when it is missing.
        anm = GetComponent<Animator>();
        if (anm == null)
        {
            Debug.LogWarningFormat("<b>ShowProgressCanvas</b>\nNo se ha encontrado animador");
            return;
        }
    }

    //-------------------------------------
    //-- METHODS

    /// <summary>
    /// mode  = true    show
    /// mode =  false   hide
    /// </summary>
    /// nextSlot is end of has slot.. no progress animation
    public void ShowProgress(bool mode, int nextSlot, int totalSlots)
    {
        if (anm == null)
        {
            return;
        }

        if (mode)
        {
            // A final wave such as 5 of 5 returns here without showing, while 2 of 5 shows "2 /
            // 5".
            if (nextSlot >= totalSlots)
            {
                return;
            }
            gameObject.SetActive(true);
            anm.Play("ProgressIn");

            if (text)
            {
                text.text = string.Format("{0} {1} / {2}", App.T("wave"), nextSlot, totalSlots);
            }

            if (nextSlot < 1) nextSlot = 1;
            if (nextSlot > totalSlots) nextSlot = totalSlots;
        }
        else
        {
            anm.Play("ProgressOut");
        }
    }

    /// <summary>
    /// Same as ShowProgress, except that the last wave (for example 5 of 5) is also shown.
    /// </summary>
    public void ShowProgressIncludeLastOne(bool mode, int nextSlot, int totalSlots)
    {
        if (anm == null)
        {
            return;
        }

        if (mode)
        {
            gameObject.SetActive(true);
            anm.Play("ProgressIn");

            if (text)
            {
                text.text = string.Format("{0} {1} / {2}", App.T("wave"), nextSlot, totalSlots);
            }

            if (nextSlot < 1) nextSlot = 1;
            if (nextSlot > totalSlots) nextSlot = totalSlots;
        }
        else
        {
            anm.Play("ProgressOut");
        }
    }
}
