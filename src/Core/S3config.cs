/*
 * Fetches a per-app-version JSON config over WWW, picks the entry for the running platform, and
 * derives the server mode and download location from it. The caller calls QueryS3Data, which
 * clears the stored entry and resets App.dataVersion, waits for the returned WWW, then passes it
 * to Parse. Parse sets the data version, the server mode, the preview-build flag, dev mode and
 * logging, and GetDownloadURL reads the entry Parse stored.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Core {
	[Serializable]
	public class S3data {
		public string info;
		public string dataVersion;
		public string mode;
		public string data;
		public string files;
	}

	[Serializable]
	public class S3config {

		/// <summary>
		/// Entry chosen by Parse; it is null after each QueryS3Data until a Parse finds a matching
		/// key.
		/// </summary>
		private S3data data = null;

		/***** Public *****/

		public WWW QueryS3Data () {
			data = null;
			App.dataVersion = "0";

			string url = Constants.S3_URL + Constants.APP_NAME + "_v" + Constants.APP_VERSION + ".json";

			WWW www = new WWW (url);
			return www;
		}

		public bool Parse (WWW www) {
			if (www.error != null) {
				return false;
			}

			// The JSON maps platform keys to entries. Android and iPhone players try their own key
			// first and fall back to "Generic", so any other platform, such as the editor, only
			// uses "Generic".
			Dictionary<string, S3data> s3config = Util.JSON_Deserialize<Dictionary<string, S3data>> (www.text);
			if (s3config != null) {
				switch (Application.platform) {
				case RuntimePlatform.Android:
					s3config.TryGetValue ("Android", out data);
					break;
				case RuntimePlatform.IPhonePlayer:
					s3config.TryGetValue ("iOS", out data);
					break;
				default:
					break;
				}
				if (data == null) {
					s3config.TryGetValue ("Generic", out data);
				}

				if (data == null) {
					return false;
				}

				App.dataVersion = data.dataVersion;

				// Normalizes aliases: the dev spellings become "DEV" and the preview or qa
				// spellings become "QA". Anything else, including a missing mode, becomes "prod"
				// with logging turned off.
				switch (data.mode) {
				case "DEV":
				case "dev":

					data.mode = "DEV";
					GameSparksSettings.PreviewBuild = true;
					Debug.Log ("<b><color=#00AA00>S3Config DEV Mode</color></b>: " + data.info + "\n" + GetDownloadURL ());
					App.isDevMode = true;
					Debug.unityLogger.logEnabled = true;

					break;

				case "preview":
				case "pre":
				case "PREVIEW":
				case "qa":
				case "QA":

					data.mode = "QA";
					GameSparksSettings.PreviewBuild = true;
					Debug.Log ("<b>S3Config PREVIEW Mode</b>: " + data.info + "\n" + GetDownloadURL ());
					App.isDevMode = true;
					Debug.unityLogger.logEnabled = true;

					break;

				default:

					data.mode = "prod";
					GameSparksSettings.PreviewBuild = false;
					Debug.Log ("<b>S3Config LIVE Mode</b>: " + data.info + "\n" + GetDownloadURL ());
					App.isDevMode = false;
					Debug.unityLogger.logEnabled = false;

					break;
				}
			}
			// Reached with data null when deserialization gives null, so that case returns false
			// here.
			if (data == null) {
				return false;
			}
			App.serverMode = data.mode;

			return true;
		}

		public string GetDownloadURL () {
			if (Application.platform == RuntimePlatform.WindowsPlayer) {
				return "file:///C:/bradalia/Windows/";
			}
			// With no files base, the data path is appended to the default files URL. Otherwise
			// the two are joined with a slash, so files "cdn" and data "v3" give "cdn/v3".
			if (data == null || data.files == null || data.files == string.Empty) {
				return Constants.S3_URL_FILES + (data != null ? data.data : string.Empty);
			}
			return data.files + "/" + data.data;
		}
	}
}
