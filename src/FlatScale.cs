using System.Collections;
using UnityEngine;
using Core;

/// <summary>
/// Cartoon squash and stretch of an actor's model: splash (flattened), bounces along X or Y, and a
/// base scale.
/// </summary>
public class FlatScale : MonoBehaviour
{
    const float DURATION = 0.3f;

    Vector3 baseScale;
    float scale = 1f;
    bool started;

    void Awake()
    {
        baseScale = transform.localScale;
        started = true;
    }

    Vector3 Current()
    {
        if (!started)
        {
            baseScale = transform.localScale;
            started = true;
        }
        return new Vector3(baseScale.x * scale, baseScale.y * scale, baseScale.z * scale);
    }

    public void DoScale(float scale)
    {
        this.scale = scale;
        StopAllCoroutines();
        transform.localScale = Current();
    }

    /// <summary>
    /// After waitTime, flattens against the ground and recovers.
    /// </summary>
    public void DoSplash(float waitTime)
    {
        StopAllCoroutines();
        StartCoroutine(iDeform(waitTime, 1.4f, 0.3f, false));
    }

    public void DoBounceX(float t, bool doSound)
    {
        StopAllCoroutines();
        StartCoroutine(iDeform(t, 0.7f, 1.2f, doSound));
    }

    public void DoBounceY(float t, bool doSound)
    {
        StopAllCoroutines();
        StartCoroutine(iDeform(t, 1.2f, 0.7f, doSound));
    }

    IEnumerator iDeform(float wait, float factorX, float factorY, bool doSound)
    {
        if (wait > 0)
        {
            yield return new WaitForSeconds(wait);
        }
        if (doSound)
        {
            App.PlaySound(AudioCommon.sfx_shw_gp_enemy_boing);
        }
        Vector3 normal = Current();
        Vector3 deformed = new Vector3(normal.x * factorX, normal.y * factorY, normal.z * factorX);
        float t = 0;
        while (t < DURATION)
        {
            t += Time.deltaTime;
            // Goes to the deformed shape in the first half and back in the second.
            float k = t < DURATION * 0.5f ? t / (DURATION * 0.5f) : (DURATION - t) / (DURATION * 0.5f);
            transform.localScale = Vector3.Lerp(normal, deformed, Mathf.Clamp01(k));
            yield return null;
        }
        transform.localScale = normal;
    }
}
