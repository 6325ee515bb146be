/*
 * Fades this object's child materials from black up to grey and back for a timed flash. Start
 * collects the materials and hides the object. Show resets the colour, shows the object and runs
 * iShow, which fades in, holds for the rest of the time, fades out and hides the object again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// low cost effect for character
/// </summary>
public class GlowEyes : MonoBehaviour
{

    List<Material> materialList;

    void Start()
    {
        materialList = new List<Material>();
        Renderer[] renderers = this.transform.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer it in renderers)
        {
            // Renderer.material gives a per-renderer instance, so the colour changes below affect
            // only this object. Inactive renderers are included.
            materialList.Add(it.material);
        }
        this.gameObject.SetActive(false);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void Show(float t)
    {
        foreach (Material it in materialList)
        {
            it.color = Color.black;
        }
        // The object is shown before StartCoroutine, because Unity does not start coroutines on an
        // inactive object.
        this.gameObject.SetActive(true);

        StartCoroutine(iShow(t));
    }

    IEnumerator iShow(float t)
    {

        float maxAlpha = .75f;

        float alpha = 0;
        Color c = new Color(alpha, alpha, alpha, 1);
        while (alpha < maxAlpha)
        {
            float deltaTime = Time.deltaTime * 2;
            c.r = c.g = c.b = Mathf.Min(alpha, maxAlpha);
            alpha += deltaTime;
            // Fade-in runs at twice frame time up to 0.75 and takes about 0.375 s, but takes 0.75
            // off t. With t 2, the hold lasts about 1.25 s, then fade-out takes about 0.75 s.
            t -= deltaTime;

            foreach (Material it in materialList)
            {
                it.color = c;
            }

            yield return null;
        }

        if (t > 0)
            yield return new WaitForSeconds(t);

        while (alpha > 0)
        {
            float deltaTime = Time.deltaTime;
            c.r = c.g = c.b = alpha;
            alpha -= deltaTime;
            t -= deltaTime;

            foreach (Material it in materialList)
            {
                it.color = c;
            }

            yield return null;
        }

        this.gameObject.SetActive(false);
    }

}
