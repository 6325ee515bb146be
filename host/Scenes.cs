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
			{ "Menu", new[] { "MenuManager" } },
			{ "S1_City", Battle(1) },
			{ "S2_City", Battle(2) },
			{ "Online", Battle(1, "BattleManager.OnlineLevel") },
			{ "Atlantis", Battle(6, "BattleManager.AtlantisLevel") },
			{ "Cosmus", Battle(3, "BattleManager.CosmusLevel") },
			{ "Calamaron", Battle(3, "BattleManager.CalamaronLevel") },
			{ "Tower", Battle(1, "TowerLevel") },
		};

		// A battle scene (BattleManager.Start, ActorInstance.Setup): the root "Battles" with the battle manager and the
		// mode's level class, one area "Battle-<n>" a wave with its enemy and hero spawn nodes, the hero instances
		// "hero-<n>" (their actor, HUD and target unassigned: the battle gives them the team's heroes), the battle camera
		// and the level canvas with its windows, skill buttons, auto-play and speed buttons.
		static string[] Battle(int waves, string levelClass = "")
		{
			var lines = new List<string> { "Battles: BattleManager.BattleManager " + levelClass };
			for (int w = 0; w < waves; w++)
			{
				for (int i = 0; i < 5; i++)
					lines.Add("Battles/Battle-" + w + "/enemy-" + i + ":");
				for (int i = 0; i < 4; i++)
					lines.Add("Battles/Battle-" + w + "/hero-" + i + ":");
			}
			for (int i = 0; i < 4; i++)
				lines.AddRange(new[] { "Battles/nodeHeroesInstances/hero-" + i + ": BattleManager.ActorInstance UnityEngine.AI.NavMeshAgent",
					"BattleManager.ActorInstance[hero-" + i + "].actor = null", "BattleManager.ActorInstance[hero-" + i + "].HUD = null",
					"BattleManager.ActorInstance[hero-" + i + "].target = null" });
			if (levelClass != "BattleManager.OnlineLevel")
				foreach (string t in new[] { "WIN", "LOSE", "WIN_NPC", "LOSE_NPC" })
					lines.Add("Core.UI.Windows.victory.VictoryWindow.onlineTemplate" + t + " = null");
			lines.AddRange(new[] {
				"Battles/nodeEnemiesInstances:",
				"Battles/Cache: Core.CacheManager",
				"Battles/Chest: BattleManager.ChestScript",
				"Main Camera: BattleManager.LevelCamera UnityEngine.Camera",
				"Main Camera/target: UnityEngine.AI.NavMeshAgent",
				"UnityEngine.Camera.tag = MainCamera",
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
				"BattleManager.UI.BattleButton[Skill1].AttackID = Skill_1",
				"BattleManager.UI.BattleButtonGroup.buttonList = LevelCanvas/battleButtons/Skill0 LevelCanvas/battleButtons/Skill1",
				"LevelCanvas/goldCounter: UI.HUDCoinCounter",
				"LevelCanvas/gemCounter: UI.HUDCoinCounter",
				"LevelCanvas/energyCounter: UI.HUDCoinCounter",
				"LevelCanvas/nodeVictory: Core.UI.Windows.victory.VictoryWindow",
				"LevelCanvas/nodeVictory/heroInstances: UnityEngine.Animator",
				"LevelCanvas/nodeVictory/buttons/Home:",
				"LevelCanvas/nodeVictory/buttons/Map:",
				"LevelCanvas/nodeVictory/buttons/Replay:",
				"LevelCanvas/nodeVictory/buttons/Forward:",
				"LevelCanvas/nodeConfig: ConfigWindow",
				"LevelCanvas/story: StoryScript",
			});
			return lines.ToArray();
		}

		public static string[] Table(string scene)
		{
			string[] lines;
			return scenes.TryGetValue(scene, out lines) ? lines : null;
		}

		// A game type by its full name, from the game's assembly.
		public static Type FindType(string name)
		{
			return typeof(Core.App).Assembly.GetType(name);
		}
	}
}
