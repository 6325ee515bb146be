/*
 * Keeps a fixed table from scene name to the lines that describe that scene's objects, components
 * and field values, and hands it out through Table, which gives null for a name it does not hold.
 * The table is built once, when the class is first used: most entries are literal, the battle
 * scenes are generated by Battle from their wave count, level class and battle group names, and
 * the tutorial also appends SceneHeroes, which reads hero prefab files from disk at that moment.
 * FindType turns the type names written in these lines into Type objects, looking in the game's
 * assembly before the one that holds UnityEngine.Object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Host
{
	// The scenes' contents: Unity's scene files are not in the repo, so this table says, in the prefab manifests'
	// line form (README), which game component each scene holds (one root object per component), the named child
	// objects that its code finds and the prefabs in its fields. Tests use the same table.
	public static class Scenes
	{
		/// <summary>
		/// Keys are matched with the default case-sensitive comparer, so "Menu" and "menu" are
		/// different scenes. A name listed twice makes the collection initializer's Add throw while
		/// the class initializes, and then every later use of Scenes fails.
		/// </summary>
		static readonly Dictionary<string, string[]> scenes = new Dictionary<string, string[]>
		{
			{ "boot", new[] { "boot" } },
			{ "StartScreen", new[] { "StartScreenManager" } },
			{ "Menu", new[] {
				"MenuManager",
				"MenuManager/Creation: UnityEngine.Canvas",
				"MenuManager/Inbox: UnityEngine.Canvas",
				"MenuManager/BattleHub: UnityEngine.Canvas",
				"MenuManager/Fusion: UnityEngine.Canvas",
				"MenuManager/Heroes: UnityEngine.Canvas",
				"MenuManager/goldCounter: UI.HUDCoinCounter UnityEngine.UI.Text",
				"MenuManager/gemCounter: UI.HUDCoinCounter UnityEngine.UI.Text",
				"MenuManager/gemCounter/UI.HUDCoinCounter.counterType = Gem",
				"MenuManager/energyPanel: EnergyPanel",
				"MenuManager/ticketPanel: ArenaTicketPanel",
				"MenuManager/creationMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/creationMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/heroesMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/heroesMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/fuseMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/fuseMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/battleMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/battleMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/rewardsMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/rewardsMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/inboxMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/inboxMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/gymMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/gymMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/questMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/questMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/taskMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/taskMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/shopMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/shopMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/allianceMark: NotificationMark UnityEngine.UI.Text",
				"MenuManager/allianceMark/UnityEngine.UI.Text.m_Text = !",
				"MenuManager/tooltip_SafeBox: UnityEngine.UI.Text",
				"MenuManager/tooltip_SafeBox/UnityEngine.UI.Text.m_Text = Safe",
				"MenuManager/tooltip_ArenaAttacked: UnityEngine.UI.Text",
				"MenuManager/tooltip_ArenaAttacked/UnityEngine.UI.Text.m_Text = Attacked",
				"MenuManager/tooltip_Duels: UnityEngine.UI.Text",
				"MenuManager/tooltip_Duels/UnityEngine.UI.Text.m_Text = Duels",
				"MenuManager/battleHub: BattleHubManager",
				"MenuManager/battleHub/map: battleHUB_Item",
				"MenuManager/battleHub/map/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/map/headerLabel/UnityEngine.UI.Text.m_Text = Map",
				"MenuManager/battleHub/arena: battleHUB_Item",
				"MenuManager/battleHub/arena/battleHUB_Item.mode = MULTIVERSO",
				"MenuManager/battleHub/arena/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/arena/headerLabel/UnityEngine.UI.Text.m_Text = Multiverse",
				"MenuManager/battleHub/arena/lockInfo: UnityEngine.UI.Text",
				"MenuManager/battleHub/arena/lockInfo/UnityEngine.UI.Text.m_Text = Locked",
				"MenuManager/battleHub/tower: battleHUB_Item",
				"MenuManager/battleHub/tower/battleHUB_Item.mode = TOWER",
				"MenuManager/battleHub/tower/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/tower/headerLabel/UnityEngine.UI.Text.m_Text = Mysterious island",
				"MenuManager/battleHub/tower/lockInfo: UnityEngine.UI.Text",
				"MenuManager/battleHub/tower/lockInfo/UnityEngine.UI.Text.m_Text = Locked",
				"MenuManager/battleHub/cosmus: battleHUB_Item",
				"MenuManager/battleHub/cosmus/battleHUB_Item.mode = COSMUS",
				"MenuManager/battleHub/cosmus/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/cosmus/headerLabel/UnityEngine.UI.Text.m_Text = Cosmus",
				"MenuManager/battleHub/cosmus/lockInfo: UnityEngine.UI.Text",
				"MenuManager/battleHub/cosmus/lockInfo/UnityEngine.UI.Text.m_Text = Locked",
				"MenuManager/battleHub/cthulhu: battleHUB_Item",
				"MenuManager/battleHub/cthulhu/battleHUB_Item.mode = CTHULHU",
				"MenuManager/battleHub/cthulhu/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/cthulhu/headerLabel/UnityEngine.UI.Text.m_Text = Cthulhu",
				"MenuManager/battleHub/cthulhu/lockInfo: UnityEngine.UI.Text",
				"MenuManager/battleHub/cthulhu/lockInfo/UnityEngine.UI.Text.m_Text = Locked",
				"MenuManager/battleHub/atlantis: battleHUB_Item",
				"MenuManager/battleHub/atlantis/battleHUB_Item.mode = ATLANTIS",
				"MenuManager/battleHub/atlantis/headerLabel: UnityEngine.UI.Text",
				"MenuManager/battleHub/atlantis/headerLabel/UnityEngine.UI.Text.m_Text = Atlantis",
				"MenuManager/QuestManager/ScrollQuest/QuestContent/Template: QuestItemScript",
				"MenuManager/QuestManager/ScrollQuest/QuestContent/Template/rewardTemplate: QuestRewardScript",
				"MenuManager/QuestManager/ScrollQuest: UnityEngine.UI.ScrollRect",
				"QuestScreenManager.scrollEx = MenuManager/QuestManager/ScrollQuest",
				"QuestScreenManager.Content = MenuManager/QuestManager/ScrollQuest/QuestContent",
				"MenuManager/QuestManager/locked: UnityEngine.UI.Text (inactive)",
				"MenuManager/QuestManager/reset/timer: UnityEngine.UI.Text",
				"MenuManager/QuestInfo: QuestTask UnityEngine.Canvas",
				"MenuManager/beginnerRewards: BeginnerRewards",
				"MenuManager/chatIcon: ChatIcon",
				"MenuManager/PlayerConfigManager/avatarDialog: (inactive)",
				"MenuManager/PlayerConfigManager/avatarTemplate: AvatarScript ButtonEx",
				"MenuManager/PlayerConfigManager/facebook/status: UnityEngine.UI.Text",
				"MenuManager/PlayerConfigManager/google/status: UnityEngine.UI.Text",
				"MenuManager/InboxManager/Content/Template: InboxItemScript",
				"MenuManager/InboxManager/Content/Template/starTemplate: UnityEngine.UI.Image",
				"MenuManager/InboxManager/Content/Template/Collect:",
				"MenuManager/InboxManager/InboxScroll: UnityEngine.UI.ScrollRect",
				"InboxManager.scrollEx = MenuManager/InboxManager/InboxScroll",
				"LoadingSplash",
				"LoadingSplash/loadingCanvas: UnityEngine.Canvas UnityEngine.UI.Text",
				"LoadingSplash/loadingCanvas/UnityEngine.UI.Text.m_Text = Loading",
			} },
			{ "OpenCards", new[] { "CardsManager",
				"CardsManager/template: RewardItemScript",
			} },
			{ "S1_City", Battle(1, "", "BG_100", "BG_200") },
			{ "S2_City", Battle(2, "", "BG_220", "BG_230") },
			{ "Online", Battle(1, "BattleManager.OnlineLevel") },
			{ "Atlantis", Battle(6, "BattleManager.AtlantisLevel") },
			{ "Cosmus", Battle(3, "BattleManager.CosmusLevel") },
			{ "Calamaron", Battle(3, "BattleManager.CalamaronLevel") },
			// The tower's scenes (NetworkManager.LoadSceneAsync lower-cases them) and its rooftop.
			{ "tower_1", Battle(1, "TowerLevel") },
			{ "tower_2", Battle(1, "TowerLevel") },
			{ "tower_3", Battle(1, "TowerLevel") },
			{ "azotea", Battle(1, "TowerLevel") },
			{ "TutorialAlpha", Battle(6, "BattleManager.CalamaronLevel").Concat(SceneHeroes("thor.blue", "bowman.dark", "hotgirl.green", "thor.red")).ToArray() },
			// Debug scenes (README "Debug scenes"), started with `dotnet run --project host -- <scene>`.
			{ "testArena", new[] { "testArena" } },
			{ "testChat", new[] { "testChat", "testChat/chatIcon: ChatIcon" } },
			{ "testClan", new[] { "testClan" } },
			{ "testEvent", new[] { "testEvent" } },
			{ "testIAP", new[] { "testIAP" } },
			{ "testNotification", new[] { "testNotification" } },
			{ "testTime", new[] { "testTime" } },
			{ "testWiseUp", new[] { "testWiseUp", "testWiseUp.heroKey = thor.blue", "Main Camera#MainCamera: UnityEngine.Camera" } },
			{ "testVictory", new[] { "testVictory",
				"testVictory/victoryCanvas: Core.UI.Windows.victory.VictoryWindow",
				"testVictory/victoryCanvas/heroInstances: UnityEngine.Animator",
				"testVictory/victoryCanvasOnline: Core.UI.Windows.victory.VictoryWindow",
				"testVictory/victoryCanvas/Core.UI.Windows.victory.VictoryWindow.onlineTemplateWIN = null",
				"testVictory/victoryCanvas/Core.UI.Windows.victory.VictoryWindow.onlineTemplateLOSE = null",
				"testVictory/victoryCanvas/Core.UI.Windows.victory.VictoryWindow.onlineTemplateWIN_NPC = null",
				"testVictory/victoryCanvas/Core.UI.Windows.victory.VictoryWindow.onlineTemplateLOSE_NPC = null",
				"testVictory/victoryCanvasOnline/heroInstances: UnityEngine.Animator",
				"testVictory/victoryCanvasOnline/onlineInstances: UnityEngine.Animator",
				"testVictory/victoryCanvasOnline/onlineTemplateWIN: OnlineWinTemplate",
				"testVictory/victoryCanvasOnline/onlineTemplateWIN/NameText: UnityEngine.UI.Text UnityEngine.UI.Extensions.GradientText",
				"testVictory/victoryCanvasOnline/onlineTemplateLOSE: OnlineWinTemplate",
				"testVictory/victoryCanvasOnline/onlineTemplateLOSE/NameText: UnityEngine.UI.Text UnityEngine.UI.Extensions.GradientText",
			} },
		};

		// A battle scene (BattleManager.Start, ActorInstance.Setup): the root "Battles" with the battle manager and the
		// mode's level class, one area "Battle-<n>" a wave with its enemy and hero spawn nodes, the hero instances
		// "hero-<n>" (their actor, HUD and target unassigned: the battle gives them the team's heroes), the battle camera
		// and the level canvas with its windows, skill buttons, auto-play and speed buttons. A campaign scene also holds the
		// battle groups that its missions name (BattleManager.nodeBattleGroups, the level's battleGroup "BG_<n1><n2><n3>"
		// picked by name, else the first): each wave's area with as many enemy slots as the name's digit for that wave.
		static string[] Battle(int waves, string levelClass = "", params string[] groups)
		{
			// Example: Battle(1, "TowerLevel") starts with "Battles: BattleManager.BattleManager
			// TowerLevel"; with the default empty class the line ends in a space after
			// BattleManager.BattleManager.
			var lines = new List<string> { "Battles: BattleManager.BattleManager " + levelClass };
			// Each wave's default area always gets five enemy and four hero spawn nodes; for
			// example, Atlantis (six waves) gets Battle-0 to Battle-5, 54 nodes in all.
			for (int w = 0; w < waves; w++)
			{
				for (int i = 0; i < 5; i++)
					lines.Add("Battles/Battle-" + w + "/enemy-" + i + ":");
				for (int i = 0; i < 4; i++)
					lines.Add("Battles/Battle-" + w + "/hero-" + i + ":");
				foreach (string g in groups)
				{
					// The group name's character at index 3 + w is that wave's enemy count, so a
					// name needs the three-character prefix and one digit per wave, or the index
					// reads past its end and throws while the table is built. Example: S1_City has
					// one wave, so only g[3] is read; BG_100 gives '1', one enemy slot, and BG_200
					// gives two.
					for (int i = 0; i < g[3 + w] - '0'; i++)
						lines.Add("Battles/" + g + "/Battle-" + w + "/enemy-" + i + ":");
					// Group areas always get four hero nodes, like the default area; only the
					// enemy count follows the name.
					for (int i = 0; i < 4; i++)
						lines.Add("Battles/" + g + "/Battle-" + w + "/hero-" + i + ":");
				}
			}
			// Example: S1_City adds "BattleManager.BattleManager.nodeBattleGroups = Battles/BG_100
			// Battles/BG_200", with the group roots in the order given and joined by single
			// spaces; scenes without groups get no such line.
			if (groups.Length > 0)
				lines.Add("BattleManager.BattleManager.nodeBattleGroups = " + string.Join(" ", groups.Select(g => "Battles/" + g)));
			// There are exactly four instances, hero-0 to hero-3, whatever the wave count;
			// SceneHeroes addresses these same paths by index.
			for (int i = 0; i < 4; i++)
				lines.AddRange(new[] { "Battles/nodeHeroesInstances/hero-" + i + ": BattleManager.ActorInstance UnityEngine.AI.NavMeshAgent",
					"Battles/nodeHeroesInstances/hero-" + i + "/BattleManager.ActorInstance.actor = null",
					"Battles/nodeHeroesInstances/hero-" + i + "/BattleManager.ActorInstance.HUD = null",
					"Battles/nodeHeroesInstances/hero-" + i + "/BattleManager.ActorInstance.target = null" });
			// The if/else is the loop's whole body. Every level except the online one gets four
			// lines that set the VictoryWindow's onlineTemplateWIN, LOSE, WIN_NPC and LOSE_NPC
			// fields to null. The online level instead gets four template objects with those names
			// under the victory window, each with a NameText child. The test compares the exact
			// class name, so only "BattleManager.OnlineLevel" takes the second branch.
			foreach (string t in new[] { "WIN", "LOSE", "WIN_NPC", "LOSE_NPC" })
				if (levelClass != "BattleManager.OnlineLevel")
					lines.Add("Core.UI.Windows.victory.VictoryWindow.onlineTemplate" + t + " = null");
				else
					lines.AddRange(new[] { "LevelCanvas/nodeVictory/onlineTemplate" + t + ": OnlineWinTemplate",
						"LevelCanvas/nodeVictory/onlineTemplate" + t + "/NameText: UnityEngine.UI.Text UnityEngine.UI.Extensions.GradientText" });
			// This part is shared by every battle scene. Only Skill1 has its AttackID set here,
			// and buttonList names Skill0 before Skill1.
			lines.AddRange(new[] {
				"Battles/nodeEnemiesInstances:",
				"Battles/Cache: Core.CacheManager",
				"Battles/Chest: BattleManager.ChestScript",
				"Main Camera#MainCamera: BattleManager.LevelCamera UnityEngine.Camera",
				"Main Camera/target: UnityEngine.AI.NavMeshAgent",
				"LevelCanvas: BattleManager.UI.LevelCanvas",
				"LevelCanvas/2D Canvas: UnityEngine.Canvas",
				"LevelCanvas/FX Canvas: UnityEngine.Canvas",
				"LevelCanvas/panoramic: UnityEngine.Animator",
				"LevelCanvas/optionButtons/AutoPlay: AutoPlayButton UnityEngine.UI.Image",
				"LevelCanvas/optionButtons/Speed: SpeedButton",
				"LevelCanvas/optionButtons/Speed/Label: UnityEngine.UI.Text",
				"LevelCanvas/battleButtons: BattleManager.UI.BattleButtonGroup",
				"LevelCanvas/battleButtons/Skill0: BattleManager.UI.BattleButton",
				"LevelCanvas/battleButtons/Skill1: BattleManager.UI.BattleButton",
				"LevelCanvas/battleButtons/Skill1/BattleManager.UI.BattleButton.AttackID = Skill_1",
				"BattleManager.UI.BattleButtonGroup.buttonList = LevelCanvas/battleButtons/Skill0 LevelCanvas/battleButtons/Skill1",
				"LevelCanvas/goldCounter: UI.HUDCoinCounter",
				"LevelCanvas/gemCounter: UI.HUDCoinCounter",
				"LevelCanvas/energyCounter: UI.HUDCoinCounter",
				"LevelCanvas/nodeVictory: Core.UI.Windows.victory.VictoryWindow",
				"LevelCanvas/nodeVictory/heroInstances: UnityEngine.Animator",
				"LevelCanvas/nodeVictory/onlineInstances: UnityEngine.Animator",
				"LevelCanvas/nodeVictory/buttons/Home:",
				"LevelCanvas/nodeVictory/buttons/Map:",
				"LevelCanvas/nodeVictory/buttons/Replay:",
				"LevelCanvas/nodeVictory/buttons/Forward:",
				"LevelCanvas/nodeConfig: ConfigWindow",
				"LevelCanvas/story: StoryScript",
				"LevelCanvas/story/LeftPanel/leftTxt: UnityEngine.UI.Text",
				"LevelCanvas/story/RightPanel/rightTxt: UnityEngine.UI.Text",
			});
			return lines.ToArray();
		}

		// The heroes that a battle scene holds for a level without heroes (BattleManager.CreateHeroInstance's debug branch,
		// which the level class's GetHeroDebugMode turns on): hero instance n holds the n-th hero's model (its prefab's
		// lines under it) and the substance of its key "<hero>.<substance>".
		static IEnumerable<string> SceneHeroes(params string[] keys)
		{
			// Key i goes to instance hero-i, so TutorialAlpha's four keys fill, in the order
			// listed, the four instances that Battle creates. The method is an iterator, but the
			// table's ToArray runs it while the class initializes, so the prefab files are read
			// then, and only once.
			for (int i = 0; i < keys.Length; i++)
			{
				// "thor.blue" splits into key[0] = "thor", the hero and its folder, and key[1] =
				// "blue", the substance; a key without a dot has no key[1] and throws when the
				// stats line is built.
				string[] key = keys[i].Split('.');
				// For i = 0 and "thor.blue", instance is "Battles/nodeHeroesInstances/hero-0" and
				// actor is "Battles/nodeHeroesInstances/hero-0/thor".
				string instance = "Battles/nodeHeroesInstances/hero-" + i, actor = instance + "/" + key[0];
				// For "thor.blue" this yields the field line with the value {"sustance":"blue"}.
				yield return instance + "/BattleManager.ActorInstance.stats = {\"sustance\":\"" + key[1] + "\"}";
				// Reads Resources/heroes/<hero>/<hero>.prefab under the program's base directory.
				// A missing file throws, and because this runs in the static initializer, every
				// later use of Scenes fails too. A prefab line holding " =" or ":" is put below
				// the actor's path, so "Body: X" becomes ".../hero-0/thor/Body: X". Any other line
				// is taken as a bare component list and becomes the actor's own line,
				// ".../hero-0/thor: " followed by that line.
				foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "heroes", key[0], key[0] + ".prefab")))
					yield return line.Contains(" =") || line.Contains(":") ? actor + "/" + line : actor + ": " + line;
			}
		}

		/// <summary>
		/// Hands back the stored array itself, not a copy, so writing into it changes the scene for
		/// every later caller. An unknown name gives null, and a null name makes the dictionary
		/// lookup throw ArgumentNullException.
		/// </summary>
		public static string[] Table(string scene)
		{
			string[] lines;
			return scenes.TryGetValue(scene, out lines) ? lines : null;
		}

		// A game type by its full name, from the game's assembly, else the engine stand-in's (a UI control such as
		// UnityEngine.UI.Button).
		public static Type FindType(string name)
		{
			// Assembly.GetType gives null rather than throwing when the name is missing, so the
			// second assembly is tried only then, and a name found in both resolves to the game's
			// type; the result is null if neither has it. The name must be the full name, such as
			// "Core.UI.Windows.victory.VictoryWindow", as the table writes it.
			return typeof(Core.App).Assembly.GetType(name) ?? typeof(UnityEngine.Object).Assembly.GetType(name);
		}
	}
}
