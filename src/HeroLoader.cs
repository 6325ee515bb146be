using System.Collections;
using UnityEngine;
using Core;

/// <summary>
/// Loads a hero's model prefab by hero key: from a downloaded bundle when one holds it, else the
/// bundled "_mini" prefab from Resources (Util.getHeroFullPath + "_mini").
/// </summary>
public class HeroLoader
{
    public string heroKey;
    public GameObject loadedAsset;
    public string error;

    public HeroLoader(string heroKey)
    {
        this.heroKey = heroKey;
    }

    /// <summary>
    /// Coroutine. When it ends, loader.loadedAsset holds the prefab, or it is null and
    /// loader.error says why. async loads from Resources without blocking the frame.
    /// </summary>
    public static IEnumerator iLoadHero(HeroLoader loader, bool async = true)
    {
        loader.loadedAsset = null;
        loader.error = null;

        if (string.IsNullOrEmpty(loader.heroKey) || App.getHeroList()[loader.heroKey] == null)
        {
            loader.error = "Invalid hero key: " + loader.heroKey;
            yield break;
        }

        loader.loadedAsset = Util.loadHeroSync(loader.heroKey);
        if (loader.loadedAsset == null)
        {
            if (async)
            {
                ResourceRequest request = Util.loadBundledHeroAsync(loader.heroKey);
                yield return request;
                loader.loadedAsset = request.asset as GameObject;
            }
            else
            {
                loader.loadedAsset = Util.loadBundledHeroSync(loader.heroKey);
            }
        }

        if (loader.loadedAsset == null)
        {
            loader.error = "Hero model not found: " + Util.getHeroFullPath(loader.heroKey);
        }
    }
}
