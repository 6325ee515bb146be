// Stand-in for Google Play Games plugin for Unity (GooglePlayGames, GooglePlayGames.BasicApi): not on Android,
// so no player is ever signed in and there is no server auth code.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance;

		public static PlayGamesPlatform Instance
		{
			get { return instance ?? (instance = new PlayGamesPlatform()); }
		}

		public bool IsAuthenticated()
		{
			return false;
		}

		public void SignOut()
		{
		}

		/// <summary>Null: there is no signed-in player to ask a code for.</summary>
		public string GetServerAuthCode()
		{
			return null;
		}

		public void ShowAchievementsUI()
		{
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		Success = 0,
		Error = 13,
		ApiNotConnected = 17,
		AuthApiInvalidCredentials = 3000,
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>The plugin's saved-game namespace, imported by the game; nothing in it is used.</summary>
	internal interface ISavedGameClient
	{
	}
}
