/*
 * Sets up rendering quality on start. It collects every object on the Ground layer under
 * sceneRoot, inactive ones included, and every loaded PostEffectsBase. It then sets the default
 * quality to FastShadow and applies it. Apply and Toggle share App.visualQuality.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Collections.Generic;
using Core;

public class QualityManager : MonoBehaviour
{
    public Light shadowMapLight;
    public GameObject sceneRoot;

    [Header("Runtime - Debug")]
    public List<GameObject> listGroundObjects;
    public PostEffectsBase[] camerasFX;

    // Use this for initialization
    void Start()
    {
        // FIND GROUND AND RECIBERS
        int ground = LayerMask.NameToLayer("Ground");

        // FIND CAMERAS AND EFFECTS
        camerasFX = Resources.FindObjectsOfTypeAll(typeof(PostEffectsBase)) as PostEffectsBase[];

        this.listGroundObjects = new List<GameObject>();

        foreach (Transform t in sceneRoot.transform.GetComponentsInChildren<Transform>(true))
        {
            if (t.gameObject.layer == ground)
            {
                listGroundObjects.Add(t.gameObject);
            }
        }

        if (App.verbose)
            Debug.LogFormat("<b>QualityManager</b>\nFound {0} Ground objects {1} PostEffectBase"
            , listGroundObjects.Count
            , camerasFX.Length
            );

        // DEFAULT
        App.visualQuality = VisualQuality.FastShadow;

        Apply();
    }

    /// <summary>
    /// Always turns the shadow map light off, whatever the quality. Image effects are enabled for
    /// any quality except Off.
    /// </summary>
    void Apply()
    {
        if (shadowMapLight)
        {
            shadowMapLight.gameObject.SetActive(false);
        }

        if (this.camerasFX == null)
            return;

        foreach (PostEffectsBase post in this.camerasFX)
        {
            if (App.visualQuality == VisualQuality.Off)
            {
                post.enabled = false;
            }
            else
            {
                post.enabled = true;
            }
        }
    }

    /// <summary>
    /// Switches between Off and FastShadowFX. Any other setting, including the FastShadow default,
    /// goes to Off.
    /// </summary>
    public void Toggle()
    {
        if (App.visualQuality == VisualQuality.Off)
            App.visualQuality = VisualQuality.FastShadowFX;
        else
            App.visualQuality = VisualQuality.Off;

        Apply();
    }

}
