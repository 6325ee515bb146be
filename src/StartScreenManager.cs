using UnityEngine;

using Core;
using Core.Network;

/// <summary>
/// StartScreen scene runner. Loads the texts and analytics, asks the NetworkManager to log in,
/// and once the login reply (save game, inbox, tutorial) is in goes on to the scene that sent the
/// player here (App.nextScene) or to the Menu.
/// </summary>
[DisallowMultipleComponent]
public class StartScreenManager : Runner
{
	public override void Start()
	{
		// Texts first, so the dialogs of App.Init and the login can already be translated.
		App.InitLanguage();

		base.Start();

		App.getAnalytics().Init();
		App.getNetworkManager().queryAuthentication();
	}

	public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
	{
		// Login errors are handled by the NetworkManager (retry dialog), which does not forward them.
		if (query != "login" || response.HasErrors)
		{
			return false;
		}

		string scene = "Menu";
		if (!string.IsNullOrEmpty(App.nextScene))
		{
			scene = App.nextScene;
			App.nextScene = null;
		}

		LoadSceneAsync(scene);
		return true;
	}
}
