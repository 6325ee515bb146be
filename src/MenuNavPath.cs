using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A walk of a hero across the main menu scene: it appears at the first point, walks from point
/// to point, stopping (and maybe talking) at each, and leaves after the last one.
/// </summary>
public class MenuNavPath : MonoBehaviour
{
    [Serializable]
    public class navPoint
    {
        public Transform transform;
        public float stopDelay;     // seconds to wait here before walking on
        public bool canTalk;        // the hero may say something while stopped here
    }

    public List<navPoint> points;
    public GameObject fxTemplate_spawn;
    public GameObject fxTemplate_exit;
    public float spawnDelay;
    public float exitDelay;

    // UID of the hero walking this path; empty while the path is free.
    [NonSerialized]
    public string linkedHeroUID = string.Empty;
}
