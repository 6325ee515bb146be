/*
 * Flashes this object's child materials from black to white and back over a given time. Start
 * collects the materials, and Show resets them to black, shows the object and runs iShow. iShow
 * fades in, holds for the rest of the time, fades out and hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// low cost effect for character
/// </summary>
public class Glow_LowCost : MonoBehaviour
{

    List<Material> materialList;
    
    void Start()
    {
        materialList = new List<Material>();
        Renderer[] renderers = this.transform.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer it in renderers)
        {
            // Renderer.material gives a per-renderer instance, so only this object's materials
            // change. Inactive renderers are included, and the object stays visible after Start.
            materialList.Add(it.material);
        }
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
        // The object is shown first so that StartCoroutine can run on it.
        this.gameObject.SetActive(true);

        StartCoroutine(iShow(t));
    }

    IEnumerator iShow(float t)
    {

        float alpha = 0;
        Color c = new Color(alpha, alpha, alpha, 1);
        while (alpha < 1)
        {
            float deltaTime = Time.deltaTime * 2;
            c.r = c.g = c.b =  alpha;
            alpha += deltaTime;
            // Fade-in takes about 0.5 s and takes about 1 off t. With t 2, the hold lasts about 1
            // s, then fade-out from 1 at frame-time rate takes about 1 s.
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
