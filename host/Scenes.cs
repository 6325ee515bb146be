using System;
using System.Collections.Generic;
using System.Linq;

namespace Host
{
	// The scenes' root components: Unity's scene files are not in the repo, so this table says which
	// game component each scene holds (one root object per component). Tests use the same table.
	public static class Scenes
	{
		static readonly Dictionary<string, string[]> roots = new Dictionary<string, string[]>
		{
			{ "boot", new[] { "boot" } },
			{ "StartScreen", new[] { "StartScreenManager" } },
			{ "Menu", new[] { "MenuManager" } },
		};

		public static Type[] Table(string scene)
		{
			string[] names;
			if (!roots.TryGetValue(scene, out names)) return null;
			return names.Select(FindType).Where(t => t != null).ToArray();
		}

		// A game type by its full name, from the game's assembly.
		public static Type FindType(string name)
		{
			return typeof(Core.App).Assembly.GetType(name);
		}
	}
}
