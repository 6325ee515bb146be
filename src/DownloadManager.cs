/*
 * Loads a queue of named asset bundles one after another through AssetBundleManager. Names are
 * registered with AddBundle before StartDownload. The coroutine then polls each bundle every frame
 * and records it as finished or error. When all are done, or when queryExit is set, it clears
 * App.downloadManager and destroys its own object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class DownloadManager : MonoBehaviour
{


  public enum DownloadStatus
  {
    idle,
    finished,
    error
  };

  public Dictionary<string, DownloadStatus> assetsBundles;

  public bool isDownloading = false;
  public bool queryExit = false;

  public void AddBundle(string newBundle)
  {
    // Registration is closed once a download has started, and a duplicate name keeps its existing
    // status.
    if (isDownloading) return;

    if (assetsBundles == null)
      assetsBundles = new Dictionary<string, DownloadStatus>();

    if (assetsBundles.ContainsKey(newBundle)) return;

    assetsBundles[newBundle] = DownloadStatus.idle;
  }

  public void StartDownload()
  {
    if (isDownloading) return;

    isDownloading = true;
    Debug.Log("Start Download Manager");
    StartCoroutine(iDownload());
  }

  IEnumerator iDownload()
  {
    if (assetsBundles == null)
      assetsBundles = new Dictionary<string, DownloadStatus>();

    // Keys are copied first because statuses are written back into the dictionary during the loop,
    // which would break enumeration of Keys.
    List<string> pendingFiles = new List<string>();

    foreach (string key in assetsBundles.Keys)
    {
      pendingFiles.Add(key);
    }

    for (int i = 0; i < pendingFiles.Count; ++i)
    {
      string assetName = pendingFiles[i];

      Debug.Log("<b>DownloadManager: " + 
        assetName + "</b>\nTotal: " + 
        assetsBundles.Count);

      AssetBundles.AssetBundleManager.LoadAssetBundle(assetName);
      while (true)
      {
        // Waits one frame before each check, so every bundle takes at least one frame even if it
        // is already loaded.
        yield return null;

        if (queryExit == true)
          break;
        else
        {
          DownloadStatus status;
          assetsBundles.TryGetValue(assetName, out status);

          // A status set to anything other than idle elsewhere ends the wait for this bundle.
          if (status != DownloadStatus.idle)
            break;

          string error;
          AssetBundles.LoadedAssetBundle loadedBundle;
          loadedBundle = AssetBundles.AssetBundleManager.GetLoadedAssetBundle(assetName, out error);

          if (loadedBundle != null || error != null)
          {
            if (error != null)
            {
              Debug.LogWarning("AssetDownloader Error: " + assetName + "\n" + error);
              assetsBundles[assetName] = DownloadStatus.error;
            }
            else
            {
              assetsBundles[assetName] = DownloadStatus.finished;
            }
            break;
          }
        }
      }

      if (queryExit == true)
      {
        Debug.Log("<b>DownloadManager: EXIT");
        App.downloadManager = null;
        GameObject.Destroy(gameObject, 0.25f);
        isDownloading = false;
        yield break;
      }
    }

    Debug.Log("<b>DownloadManager Finished</b>\n");
    App.downloadManager = null;
    GameObject.Destroy(gameObject, 0.25f);
    isDownloading = false;
  }

}
