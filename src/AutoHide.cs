/*
 * Each time it is enabled, waits out timer, fades the CanvasGroup to zero, then restores timer and
 * alpha and deactivates the object. The counter is shared with ResetTimer, which refills it to
 * extend the wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(CanvasGroup))]
public class AutoHide : MonoBehaviour {
    public string disableOverride;
    [Range(0f, 1f)]public float deltaSpeed = 0.06f;
    [Range(0f, 10f)]public float timer;
    private float backUpTimer;

    public void Start()
    {
        backUpTimer = timer;
    }

    public void OnEnable()
    {
        StartCoroutine(iCheckAndDisable());
    }

    public IEnumerator iCheckAndDisable()
    {
        float delta = 0.01f;
        while (timer > 0f){
            timer -= Time.deltaTime;
            yield return null;
        }
        CanvasGroup cg = GetComponent<CanvasGroup>();
        while (cg.alpha > 0f)
        {
            // Alpha is Lerp(1, 0, delta), with delta rising by deltaSpeed each frame: at the
            // default 0.06 it goes 0.99, 0.93 and so on, and reaches 0 once delta passes 1, after
            // about 18 frames.
            cg.alpha = Mathf.Lerp (1f, 0f, delta);
            delta += deltaSpeed;
            yield return null;
        }
        timer = backUpTimer;
        cg.alpha = 1f;
        gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(disableOverride))
        {
            GameObject go = GameObject.Find(disableOverride);
            if (go)
            {
                Canvas c =  go.GetComponent<Canvas>();
                if (c) {
                    c.overrideSorting = false;
                }
            }
        }
    }
    public void ResetTimer()
    {
        this.timer = this.backUpTimer;
    }
}
