using System;
using System.Collections.Generic;
using System.Linq;

namespace Host
{
	// The scenes' contents: Unity's scene files are not in the repo, so this table says, in the prefab manifests'
	// line form (README), which game component each scene holds (one root object per component), the named child
	// objects that its code finds and the prefabs in its fields. Tests use the same table.
	public static class Scenes
	{
		static readonly Dictionary<string, string[]> scenes = new Dictionary<string, string[]>
		{
			{ "boot", new[] { "boot" } },
			{ "StartScreen", new[] { "StartScreenManager" } },
			{ "Menu", new[] { "MenuManager",
				"MenuManager/QuestManager/Template: QuestItemScript",
				"MenuManager/QuestManager/Template/rewardTemplate: QuestRewardScript",
				"MenuManager/questInfo: QuestTask",
				"MenuManager/beginnerRewards: BeginnerRewards",
				"MenuManager/chatIcon: ChatIcon",
				"MenuManager/PlayerConfigManager/avatarDialog: inactive",
				"MenuManager/PlayerConfigManager/avatarTemplate: AvatarScript ButtonEx",
				"MenuManager/PlayerConfigManager/facebook/status: UnityEngine.UI.Text",
				"MenuManager/PlayerConfigManager/google/status: UnityEngine.UI.Text",
				"MenuManager/InboxManager/Template: InboxItemScript",
				"MenuManager/InboxManager/Template/starTemplate: UnityEngine.UI.Image",
			} },
			{ "OpenCards", new[] { "CardsManager",
				"CardsManager/template: RewardItemScript",
			} },
		};

		public static string[] Table(string scene)
		{
			string[] lines;
			return scenes.TryGetValue(scene, out lines) ? lines : null;
		}

		// A game type by its full name, from the game's assembly, else an engine type (UnityEngine.UI.Toggle).
		public static Type FindType(string name)
		{
			return typeof(Core.App).Assembly.GetType(name) ?? typeof(UnityEngine.Object).Assembly.GetType(name);
		}
	}
}
