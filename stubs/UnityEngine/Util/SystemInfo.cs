// Stand-in for the Unity engine's SystemInfo and DeviceType (UnityEngine): a desktop machine; the model is the
// machine's product name where the system tells it, the operating system is the running one, and the unique
// identifier is made once and kept in the file "device-id" in Application.persistentDataPath.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class SystemInfo
	{
		public static string deviceModel {
			get {
				try {
					const string productFile = "/sys/devices/virtual/dmi/id/product_name";
					if (File.Exists (productFile)) {
						string name = File.ReadAllText (productFile).Trim ();
						if (name.Length > 0)
							return name;
					}
				} catch (IOException) {
				} catch (UnauthorizedAccessException) {
				}
				return "PC";
			}
		}

		public static string operatingSystem {
			get { return RuntimeInformation.OSDescription; }
		}

		public static DeviceType deviceType {
			get { return DeviceType.Desktop; }
		}

		public static string deviceUniqueIdentifier {
			get {
				string file = Path.Combine (Application.persistentDataPath, "device-id");
				if (File.Exists (file)) {
					string id = File.ReadAllText (file).Trim ();
					if (id.Length > 0)
						return id;
				}
				string made = Guid.NewGuid ().ToString ("N");
				File.WriteAllText (file, made);
				return made;
			}
		}
	}
}
