/*
 * Reveals up to three star images one after another with a sound for each, then plays an exit
 * sound and moves the object up while shrinking it. Start hides the stars, and ShowStars runs the
 * reveal coroutine; both do nothing unless all three stars are assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StarsManager : MonoBehaviour
{
    [Header("Stars")] public Image star1;
    public Image star2;
    public Image star3;
    public List<AudioClip> soundStars;
    public AudioClip soundExit;
    [Range(1f, 3f)] public int openStars = 1;
    [Range(.01f, 1f)] public float delay = .25f;
    [Range(.1f, 5f)] public float exitDelay = 2.0f;

    private void Start()
    {
        if (star1 == null || star2 == null || star3 == null) return;
        star1.gameObject.SetActive(false);
        star2.gameObject.SetActive(false);
        star3.gameObject.SetActive(false);
    }

    public void ShowStars()
    {
        if (star1 == null || star2 == null || star3 == null) return;
        StartCoroutine(iShowStars());
    }

    /// <summary>
    /// If openStars is below 1, no star appears, but both delays still pass before the exit.
    /// </summary>
    IEnumerator iShowStars()
    {
        if (openStars >= 1)
        {
            star1.gameObject.SetActive(true);
            Core.App.PlaySound(Core.Util.TryGetValue(soundStars, 0), 0f, false);
        }

        yield return new WaitForSeconds(delay);

        if (openStars >= 2)
        {
            star2.gameObject.SetActive(true);
            Core.App.PlaySound(Core.Util.TryGetValue(soundStars, 1), 0f, false);
        }

        yield return new WaitForSeconds(delay);

        if (openStars >= 3)
        {
            star3.gameObject.SetActive(true);
            Core.App.PlaySound(Core.Util.TryGetValue(soundStars, 2), 0f, false);
        }

        yield return new WaitForSeconds(exitDelay);

        // Disabling the Animator stops it from writing the transform that the loop below animates.
        GetComponent<Animator>().enabled = false;

        float timer = 0f;
        Vector3 pos = transform.localPosition;
        Vector3 scale = transform.localScale;

        Core.App.PlaySound(soundExit, 0f, false);
        while (timer <= .5f)
        {
            timer += Time.fixedDeltaTime;

            // Because pos.y is fed back into the lerp, each frame closes a fraction timer of the
            // remaining gap: from 0 with timer 0.02 it moves to 6, then with 0.04 to about 17.8.
            pos.y = Mathf.LerpUnclamped(pos.y, 300f, timer);
            scale.x = scale.y = Mathf.LerpUnclamped(scale.x, 0.65f, timer);

            transform.localPosition = pos;
            transform.localScale = scale;

            yield return null;
        }

        // The feedback lerp has not quite reached its targets when the loop ends, so they are set
        // exactly here.
        pos.y = 300f;
        scale.x = scale.y = 0.65f;

        transform.localPosition = pos;
        transform.localScale = scale;
    }
}
