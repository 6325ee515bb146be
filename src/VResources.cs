using System;
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;

/// <summary>
/// Asset loading for the game: an asset held by a downloaded bundle comes from AssetBundleManager,
/// any other from Resources. Loaded assets are cached by path until TryDeepGC.
/// </summary>
public static class VResources
{
    static Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();
    static Dictionary<string, ResourceRequest> pending = new Dictionary<string, ResourceRequest>();
    static float lastDeepGC = -1000f;
    const float DEEP_GC_INTERVAL = 10f;

    static string CacheKey(string path, Type type)
    {
        return type.Name + ":" + path;
    }

    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path)) { return null; }
        string key = CacheKey(path, typeof(T));
        UnityEngine.Object cached;
        if (cache.TryGetValue(key, out cached) && cached != null)
        {
            return cached as T;
        }
        T asset = LoadFromBundle<T>(path);
        if (asset != null)
        {
            cache[key] = asset;
        }
        return asset;
    }

    /// <summary>
    /// Loads without the cache: from the bundle that holds the asset, else from Resources.
    /// </summary>
    public static T LoadFromBundle<T>(string path) where T : UnityEngine.Object
    {
        AssetBundleManager.FileMap info = AssetBundleManager.GetAssetInfo(path);
        if (info != null)
        {
            T fromBundle = AssetBundleManager.LoadAsset<T>(path);
            if (fromBundle != null)
            {
                return fromBundle;
            }
        }
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// True when the asset is already loaded (cached).
    /// </summary>
    public static bool Contains(string path)
    {
        if (string.IsNullOrEmpty(path)) { return false; }
        foreach (KeyValuePair<string, UnityEngine.Object> pair in cache)
        {
            if (pair.Key.EndsWith(":" + path) && pair.Value != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The asynchronous load of a prefab, started here on first call; null once it is loaded.
    /// </summary>
    public static ResourceRequest getPendingAsync(string path)
    {
        if (string.IsNullOrEmpty(path) || Contains(path)) { return null; }
        ResourceRequest request;
        if (!pending.TryGetValue(path, out request) || request == null)
        {
            request = Resources.LoadAsync<GameObject>(path);
            pending[path] = request;
        }
        if (request.isDone)
        {
            pending.Remove(path);
            if (request.asset != null)
            {
                cache[CacheKey(path, typeof(GameObject))] = request.asset;
            }
            return null;
        }
        return request;
    }

    /// <summary>
    /// Sprite from a PNG file kept as raw bytes ("path.png"), which keeps cards sharp; else the
    /// imported sprite at path.
    /// </summary>
    public static Sprite LoadPNG(string path)
    {
        return LoadImageFile(path, ".png");
    }

    /// <summary>
    /// Sprite from a JPG file kept as raw bytes ("path.jpg"); else the imported sprite at path.
    /// </summary>
    public static Sprite LoadJPG(string path)
    {
        return LoadImageFile(path, ".jpg");
    }

    /// <summary>
    /// Sprite from an image file without extension: PNG first, then JPG.
    /// </summary>
    public static Sprite LoadImage(string fileNoExt)
    {
        Sprite s = LoadImageFile(fileNoExt, ".png");
        if (s == null)
        {
            s = LoadImageFile(fileNoExt, ".jpg");
        }
        return s;
    }

    static Sprite LoadImageFile(string path, string ext)
    {
        if (string.IsNullOrEmpty(path)) { return null; }
        string key = CacheKey(path + ext, typeof(Sprite));
        UnityEngine.Object cached;
        if (cache.TryGetValue(key, out cached) && cached != null)
        {
            return cached as Sprite;
        }
        Sprite sprite = null;
        TextAsset file = LoadFromBundle<TextAsset>(path + ext);
        if (file != null)
        {
            Texture2D texture = new Texture2D(4, 4, TextureFormat.BGRA32, false, true);
            texture.LoadImage(file.bytes, true);
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        else
        {
            sprite = LoadFromBundle<Sprite>(path);
        }
        if (sprite != null)
        {
            cache[key] = sprite;
        }
        return sprite;
    }

    /// <summary>
    /// Drops the cache and unloads unused assets. Without force, it is skipped when the last one
    /// ran under DEEP_GC_INTERVAL seconds ago.
    /// </summary>
    public static void TryDeepGC(bool force = false)
    {
        if (!force && Time.realtimeSinceStartup - lastDeepGC < DEEP_GC_INTERVAL)
        {
            return;
        }
        lastDeepGC = Time.realtimeSinceStartup;
        cache.Clear();
        pending.Clear();
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
