// Stand-in for the Google Play OBB Downloader plugin (GooglePlayObbDownloadManager, IGooglePlayObbDownloader):
// the expansion file is never there, and fetching it brings nothing.
using System.IO;
using UnityEngine;

public interface IGooglePlayObbDownloader
{
	string PublicKey { get; set; }

	string GetExpansionFilePath();
	string GetMainOBBPath();
	void FetchOBB();
}

public class GooglePlayObbDownloadManager
{
	private static IGooglePlayObbDownloader downloader;

	public static IGooglePlayObbDownloader GetGooglePlayObbDownloader()
	{
		return downloader ?? (downloader = new NoExpansionFiles());
	}

	private sealed class NoExpansionFiles : IGooglePlayObbDownloader
	{
		public string PublicKey { get; set; }

		/// <summary>The folder where the expansion files would be.</summary>
		public string GetExpansionFilePath()
		{
			return Path.Combine(Application.persistentDataPath, "obb");
		}

		public string GetMainOBBPath()
		{
			return null;
		}

		public void FetchOBB()
		{
		}
	}
}
