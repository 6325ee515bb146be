using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// `dotnet run --project host`: boots the game in the engine stand-in, runs it until the menu has
	// started, then reads commands, one a line (README, "Start"):
	//   <Component>.<method> [arg ...]   call a public method on the live component (a button press)
	//   <Component>[<text>].<method> ... the same on the row of that type that shows <text> (or is named so)
	//   wait <seconds>                   run the game for that much game time
	//   pause <seconds>                  the app goes to the background for that long and comes back
	//   tap <object name>                a tap on the screen where that object is (Input and Physics.Raycast)
	//   screen                           print the texts that the active objects show
	public static class Program
	{
		public static int Main()
		{
			EngineHost.SceneTable = Scenes.Table;
			EngineHost.Start("boot");
			Type menu = Scenes.FindType("MenuManager");
			if (!EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType(menu) != null, 120f))
			{
				Console.WriteLine("[Host] the menu did not start");
				return 1;
			}
			EngineHost.RunFrames(2);
			Console.WriteLine("[Host] menu started; commands: <Component>[<row text>].<method> [args], wait <seconds>, pause <seconds>, screen");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				try { Console.WriteLine(Execute(line)); }
				catch (Exception e) { Console.WriteLine("[Host] " + (e.InnerException ?? e).Message); }
			}
			return EngineHost.ErrorCount == 0 ? 0 : 1;
		}

		public static string Execute(string line)
		{
			string row = null;
			int open = line.IndexOf('['), close = line.IndexOf("].", StringComparison.Ordinal);
			if (open > 0 && close > open && (line.IndexOf(' ') < 0 || line.IndexOf(' ') > open))
			{
				row = line.Substring(open + 1, close - open - 1);
				line = line.Remove(open, close - open + 1);
			}
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words[0] == "screen") return Screen();
			if (words[0] == "tap")
			{
				GameObject target = EngineHost.AllObjects().FirstOrDefault(o => o.activeInHierarchy && o.name == words[1]);
				if (target == null) throw new ArgumentException("no active object " + words[1]);
				EngineHost.Tap(target);
				return "[Host] tapped " + words[1];
			}
			if (words[0] == "wait" || words[0] == "pause")
			{
				float seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
				if (words[0] == "wait") EngineHost.RunSeconds(seconds);
				else EngineHost.Pause(seconds);
				return "[Host] " + words[0] + (words[0] == "wait" ? "ed " : "d ") + words[1] + " s";
			}
			return Call(words[0], words.Skip(1).ToArray(), row);
		}

		// What a button press does: the public method of the live component (of the row that shows that text, when
		// one is named), then one frame.
		public static string Call(string target, string[] args, string row = null)
		{
			int dot = target.LastIndexOf('.');
			if (dot < 0) throw new ArgumentException("unknown command: " + target);
			Type type = Scenes.FindType(target.Substring(0, dot));
			if (type == null) throw new ArgumentException("no component type " + target.Substring(0, dot));
			UnityEngine.Object live = row == null ? UnityEngine.Object.FindObjectOfType(type)
				: UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().FirstOrDefault(c => c.name == row
					|| c.GetComponentsInChildren<Text>().Any(t => t.enabled && t.text != null && t.text.Contains(row)));
			if (live == null) throw new ArgumentException("no live " + type.Name + (row == null ? "" : " showing " + row));
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length);
			if (method == null) throw new ArgumentException("no public method " + target + " with " + args.Length + " arguments");
			object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
			object result = method.Invoke(method.IsStatic ? null : live, values);
			EngineHost.RunFrame();
			return "[Host] " + target + (method.ReturnType == typeof(void) ? "" : " = " + result);
		}

		static object Convert(string value, Type type)
		{
			if (type == typeof(string)) return value;
			if (type.IsEnum) return Enum.Parse(type, value, true);
			if (type.IsArray)
			{
				string[] parts = value.Split(',');
				Array array = Array.CreateInstance(type.GetElementType(), parts.Length);
				for (int i = 0; i < parts.Length; i++) array.SetValue(Convert(parts[i], type.GetElementType()), i);
				return array;
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		// The texts of the active objects, one line each with the object's path.
		public static string Screen()
		{
			var lines = EngineHost.AllObjects()
				.Where(o => o.activeInHierarchy)
				.SelectMany(o => o.GetComponents<Text>())
				.Where(t => t.enabled && !string.IsNullOrEmpty(t.text))
				.Select(t => Path(t.transform) + ": " + t.text.Replace("\n", " "));
			return string.Join(Environment.NewLine, lines);
		}

		static string Path(Transform t)
		{
			return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
		}
	}
}
