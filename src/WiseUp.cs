/*
 * Plays a hero evolution cutscene. Show spawns the base model and clones an evolved copy, then
 * starts iLoop. iLoop waits until FixedUpdate has used up startDelay, takes over from the main
 * camera and fades in. It shows the base model for timeToEvolve seconds, then swaps in the evolved
 * model with a flash. After timeToClose it fades out, restores the camera, tells the network
 * runner and destroys itself. FixedUpdate moves the camera, and OnGUI draws the black fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UnityEngine;
using UnityEngine.UI;

public class WiseUp : MonoBehaviour
{
    private Core.ActorScript baseInstance;
    private Core.ActorScript evolvedInstance;

    public Camera cam;
    public Transform camTarget;
    [Header("Camera Speed")]
    [Range(0f, 200f)]
    public float camStartSpeed;
    [Range(0f, 200f)]
    public float camEndSpeed;
    [Range(0f, 0.1f)]
    public float camDeltaSpeed;

    [Header("Camera FOV")]
    [Range(5f, 50f)]
    public float camStartFOV;
    [Range(5f, 50f)]
    public float camEndFOV;
    [Range(0f, 0.1f)]
    public float camDeltaFOV;

    [Header("Misc")]
    [Range(1f, 20f)]
    public float timeToEvolve;
    [Range(1f, 20f)]
    public float timeToClose;
    [Range(0f, 180f)]
    public float characterRotation;

    public GameObject circleFX;
    public GameObject flashFX;

    float camSpeed;
    float tSpeed;
    float tFOV;

    float startDelay = 1f;
    Camera previousCam;

    public void Show(string heroName)
    {
        previousCam = Camera.main;
        tSpeed = 0f;
        tFOV = 0f;

        HeroDefinition definition = App.getHeroList()[heroName];

        // On a null definition only this component is destroyed, and the cutscene never starts.
        if (definition == null)
        {
            Debug.Log("<b>WiseUp Script - Hero not found!</b>\nHeroName: " + heroName);
            Destroy(this);
            return;
        }

        flashFX.SetActive(false);
        circleFX.SetActive(false);

        baseInstance = definition.SpawnFromVResources("baseInstance");
        baseInstance.transform.SetParent(transform, false);
        baseInstance.transform.localEulerAngles = new Vector3(0f, characterRotation, 0f);
        baseInstance.ApplySustanceGFX(heroName, 0);
        Rigidbody baseRigi = baseInstance.GetComponent<Rigidbody>();
        if (baseRigi) baseRigi.isKinematic = true;

        // The clone copies the base while it is still active and kinematic. It is hidden until the
        // evolve moment.
        GameObject evolvedGo = Instantiate(baseInstance.gameObject);
        evolvedGo.name = "evolvedInstance";
        evolvedInstance = evolvedGo.GetComponent<ActorScript>();
        evolvedInstance.ApplySustanceGFX(heroName, 1);
        evolvedGo.transform.SetParent(transform, false);
        evolvedGo.transform.localEulerAngles = new Vector3(0f, characterRotation, 0f);
        evolvedGo.SetActive(false);

        baseInstance.gameObject.SetActive(false);

        StartCoroutine(iLoop());
    }

    IEnumerator iLoop()
    {
        // Waits on startDelay, which only FixedUpdate decreases, so the sequence starts about one
        // second in.
        while (startDelay > 0f)
        {
            yield return null;
        }        

        gameObject.SetActive(true);

        circleFX.SetActive(true);

        // Fades from black over about one second at speed 1.
        StartFadeIn(1f);
        previousCam.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.15f);        

        baseInstance.gameObject.SetActive(true);
        baseInstance.PlayAnimation("Idle");        
        baseInstance.SetCurrentTint(Color.white * 5f);
        yield return new WaitForSeconds(timeToEvolve);

        flashFX.SetActive(true);
        evolvedInstance.SetCurrentTint(Color.white * 100f);

        baseInstance.gameObject.SetActive(false);
        evolvedInstance.gameObject.SetActive(true);
        evolvedInstance.PlayAnimation("Idle");        
        evolvedInstance.PlayAnimationTrigger("win");

        yield return null;

        yield return new WaitForSeconds(timeToClose);

        // At speed 1 the fade out reaches full black in one second, matching the wait below.
        StartFadeOut(1f);
        yield return new WaitForSeconds(1f);

        gameObject.SetActive(false);
        previousCam.gameObject.SetActive(true);
        App.getNetworkManager().GetRunner().OnAction("WiseUpFinished", null);

        Destroy(gameObject, 1f);
    }

    // UpdateCamera, everytick
    public void FixedUpdate()
    {
        // Each fixed step adds the delta to t, and Lerp clamps t at 1. For example, a delta of
        // 0.01 reaches the end speed and FOV after 100 steps, and they then hold.
        if (cam == null) return;
        if (startDelay > 0f)
        {
            startDelay -= Time.fixedDeltaTime;
            return;
        }

        tSpeed += camDeltaSpeed;
        camSpeed = Mathf.Lerp(camStartSpeed, camEndSpeed, tSpeed);

        tFOV += camDeltaFOV;
        cam.fieldOfView = Mathf.Lerp(camStartFOV, camEndFOV, tFOV);

        cam.transform.LookAt(camTarget);
        // Inside FixedUpdate, Time.deltaTime returns the fixed step. The camera circles the target
        // by moving sideways while it keeps looking at the target.
        cam.transform.Translate(Vector3.left * Time.deltaTime * camSpeed);
    }

    // OnGui
    float fadeAlpha;
    float fadeDir;
    float fadeSpeed;
    void StartFadeOut(float speed)
    {
        fadeAlpha = 0; //this is in case of screen fade out
        fadeDir = 1;
        fadeSpeed = speed;
    }

    void StartFadeIn(float speed)
    {
        fadeAlpha = 1;//this is in case of absent screen fade out
        fadeDir = -1;
        fadeSpeed = speed;
    }

    /// <summary>
    /// Moves alpha toward its target every GUI event and clamps it to 0 to 1. Below 0.01 nothing is
    /// drawn.
    /// </summary>
    void OnGUI()
    {
        fadeAlpha += fadeDir * fadeSpeed * Time.deltaTime;
        fadeAlpha = Mathf.Clamp01(fadeAlpha);
        if (fadeAlpha < 0.01f) return;

        GUI.color = new UnityEngine.Color(0, 0, 0, fadeAlpha);
        GUI.depth = 1;

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Core.Util.blackTexture);
    }
}
