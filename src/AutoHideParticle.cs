/*
 * Deactivates its object once timer seconds have passed after each enable; timer counts down in
 * place, and OnDisable restores the value saved in Start so the next enable waits the full time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AutoHideParticle : MonoBehaviour {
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

    public void OnDisable()
    {
        timer = backUpTimer;
    }

    public IEnumerator iCheckAndDisable()
    {
        while (timer > 0f){
            timer -= Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
