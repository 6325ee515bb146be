/*
 * Shows a loading splash overlay. Awake hides every splash and makes the group transparent. Open
 * picks one splash, remembers it statically to avoid repeating it, and fades the group in. Close
 * stops any fade in progress, fades out, then destroys the object.
 */
using System.Collections;
using UnityEngine;
using Core;

public class CanvasLoading : MonoBehaviour
{
    public GameObject[] splashList;
    public static int lastCanvasID = -1;
    private CanvasGroup canvasGroup;

    void Awake()
    {
        foreach (GameObject canvas in splashList)
        {
            canvas.SetActive(false);
        }

        canvasGroup = GetComponent<CanvasGroup>();

        if (canvasGroup)
        {
            canvasGroup.alpha = 0f;
        }
    }

    public void Open(int id = 999)
    {
        // The runner's own fading is disabled even when there are no splashes to show.
        Core.Runner nm = Core.App.getNetworkManager().GetRunner();
        if (nm != null)
            nm.disableFading = true;

        // With an empty list the object is never activated and no fade runs.
        if (splashList.Length < 1)
            return;

        // An out-of-range id, including the default 999, picks a random splash from index 1
        // upward, making index 0 reachable only by explicit id or as the only splash; up to ten
        // tries avoid the last one shown.
        if (id < 0 || id >= splashList.Length)
        {
            for (int i = 0; i < 10; i++)
            {
                id = splashList.Length > 1 ? Random.Range(1, splashList.Length) : 0;
                if (id != lastCanvasID)
                    break;
            }
        }
        // This is static, so it survives this object's destruction and steers the next instance's
        // pick.
        lastCanvasID = id;

        gameObject.SetActive(true);
        splashList[id].SetActive(true);

        StartCoroutine(iOpen());
    }

    public void Close()
    {
        // Stopping a fade-in still running keeps it from raising alpha while iClose lowers it.
        StopAllCoroutines();
        StartCoroutine(iClose());
    }

    IEnumerator iOpen()
    {
        if (canvasGroup == null)
            yield break;

        App.getMusicManager().FadeOut(0.025f);

        while (canvasGroup.alpha < 1)
        {
            yield return 0;
            // Alpha rises 0.25 per frame after the first yield, so it goes from 0 to 1 in four
            // frames.
            canvasGroup.alpha += 0.25f;
        }

        Debug.Log("End CanvasLoading at frame:" + Time.frameCount);

        yield break;
    }

    IEnumerator iClose()
    {
        if (canvasGroup == null)
            yield break;

        while (canvasGroup.alpha >= 0.01f)
        {
            // Alpha drops 0.2 per frame, so from 1 it takes about five frames to fall below 0.01.
            canvasGroup.alpha -= 0.2f;
            yield return 0;
        }

        // The object is destroyed 0.125 seconds after the fade ends.
        Destroy(gameObject, 0.125f);
    }
}
