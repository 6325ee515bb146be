// Stand-in for the AssetBundleManager of Unity's asset-bundle sample (AssetBundles): no bundle is ever there, so
// no asset or scene is found in one, and loading a bundle ends with an error.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
	/// <summary>A bundle in memory: never one here.</summary>
	public class LoadedAssetBundle
	{
	}

	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public abstract bool IsDone();
	}

	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}

	/// <summary>A load that has ended without an asset (there is no bundle to load it from).</summary>
	internal sealed class AssetBundleLoadNothing : AssetBundleLoadAssetOperation
	{
		public override bool IsDone()
		{
			return true;
		}

		public override T GetAsset<T>()
		{
			return null;
		}
	}

	public class AssetBundleManager : MonoBehaviour
	{
		public class FileMap
		{
			public string assetBundle;
			public string fullPath;
		}

		private static readonly Dictionary<string, string> downloadingErrors = new Dictionary<string, string>();

		/// <summary>Maps each asset to its bundle: there are no bundles, so the map is empty.</summary>
		public static void GenerateAssetFileMap()
		{
		}

		public static FileMap GetAssetInfo(string assetPath)
		{
			return null;
		}

		public static FileMap GetSceneInfo(string sceneName)
		{
			return null;
		}

		public static T LoadAsset<T>(string assetPath) where T : UnityEngine.Object
		{
			return null;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			return new AssetBundleLoadNothing();
		}

		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			return new AssetBundleLoadNothing();
		}

		public static void LoadAssetBundle(string assetBundleName)
		{
			downloadingErrors[assetBundleName] = "There is no asset bundle \"" + assetBundleName + "\"";
		}

		/// <summary>Null, with the error of its load when it was asked for.</summary>
		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			downloadingErrors.TryGetValue(assetBundleName, out error);
			return null;
		}
	}
}
