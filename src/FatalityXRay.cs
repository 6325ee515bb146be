/*
 * Plays a death effect that flickers a renderer between two materials, spawns a final FX partway
 * through, then fades the actor's renderers from black to clear. Start caches the renderer's
 * original material so the flicker can switch back to it. StartFatalityXRay only starts the
 * coroutine.
 */
using UnityEngine;
using System.Collections;
public class FatalityXRay : MonoBehaviour
{
    public Renderer rendererToChange;
    public Material newMaterial;
    public BattleManager.FXNode finalFX;

    [Range(1, 20)]
    public int repeats = 6;
    public int spawnAt = 3;
    Material defaultMaterial;
    [Range(0, 0.2f)]
    public float delay = 0.04f;

    void Start()
    {
        if (rendererToChange)
        {
            defaultMaterial = rendererToChange.material;
        }
    }

    void StartFatalityXRay()
    {
        StartCoroutine(iStartFatalityXRay());
    }

    IEnumerator iStartFatalityXRay()
    {
        Core.ActorScript actor = GetComponent<Core.ActorScript>();
        if (actor)
        {
            actor.SetShaderGroup(1);
            actor.ShowShadow(0);
        }
        // The loop count is set to 8 here, whatever repeats held before.
        repeats = 8;
        for (int i = 0; i < repeats; i++)
        {
            // Each cycle takes twice the delay: 0.04 gives 0.08 s per cycle, about 0.64 s for all
            // 8.
            yield return new WaitForSeconds(delay);
            rendererToChange.material = newMaterial;
            yield return new WaitForSeconds(delay);
            rendererToChange.material = defaultMaterial;

            actor = GetComponent<Core.ActorScript>();
            // With spawnAt 3, finalFX spawns in the fourth cycle, with no target. Values outside 0
            // to 7 never spawn it.
            if(actor && i == spawnAt && finalFX)
            {
                finalFX.Spawn(BattleManager.SpawnMode.ParentPosition, actor.meInstance, null);
            }
        }
        rendererToChange.material = newMaterial;
        actor = GetComponent<Core.ActorScript>();
        if (actor)
        {
            actor.SetShaderGroup(1);
            actor.Tint = Color.black;
            actor.cTint = Color.black;
            // t starts at 0.025 and grows by 0.025 per frame, so the fade lasts about 40 frames.
            // Tint stays black meanwhile, so the colour moves straight from black to clear.
            float t = 0.025f;
            while (t <= 1)
            {
                Color useTint = Color.LerpUnclamped(actor.Tint, Color.clear, t);
                for(int i=0; i<actor.rendererList.Count; i++)
                {
                    actor.rendererList[i].material.color = useTint;
                }
                t += 0.025f;
                yield return null;
            }
            // The final colour is set explicitly so no renderer is left slightly visible when the
            // loop stops below 1.
            for (int i = 0; i < actor.rendererList.Count; i++)
            {
                actor.rendererList[i].material.color = Color.clear;
            }
            actor.cTint = Color.clear;
            actor.Tint = Color.clear;
        }

    }

}
