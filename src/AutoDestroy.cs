using System.Collections;
using UnityEngine;

/// <summary>
/// Destroys its object delay seconds after it is enabled (time for the exit animation).
/// </summary>
public class AutoDestroy : MonoBehaviour
{
    public float delay = 1f;

    void OnEnable()
    {
        StartCoroutine(iDestroy());
    }

    IEnumerator iDestroy()
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);
    }
}
