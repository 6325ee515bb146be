// Stand-in for the Android runtime-permissions plugin (AndroidPermissionsManager, AndroidPermissionCallback):
// every permission is granted.
using System;

public class AndroidPermissionCallback
{
	private readonly Action<string> onGranted;

	/// <summary>
	/// The denied callback is dropped and never called, unlike the plugin, which calls it for a
	/// refused permission.
	/// </summary>
	public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
	{
		onGranted = onGrantedCallback;
	}

	internal void Granted(string permission)
	{
		onGranted?.Invoke(permission);
	}
}

public class AndroidPermissionsManager
{
	public static bool IsPermissionGranted(string permissionName)
	{
		return true;
	}

	public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
	{
		if (permissionNames == null || callback == null) return;
		foreach (string permission in permissionNames) callback.Granted(permission);
	}
}
