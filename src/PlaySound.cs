using UnityEngine;
using Core;

/// <summary>
/// Plays its sound each time it is enabled.
/// </summary>
public class PlaySound : MonoBehaviour
{
    public AudioClip sound;

    void OnEnable()
    {
        App.PlaySound(sound);
    }
}
