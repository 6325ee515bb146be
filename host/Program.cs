using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// `dotnet run --project host [-- <scene>]`: boots the game in the engine stand-in, runs it until the menu
	// (or the debug scene named) has started, then reads commands, one a line (README, "Start"):
	//   <Component>.<method> [arg ...]   call a public method on the live component (a button press)
	//   <Component>[<text>].<method> ... the same on the row of that type that shows <text> (or is named so); an
	//                                    argument of a component type names such a row
	//   <Component>[<text>].<button>     press the button (or invoke the UnityEvent) that field holds
	//   wait <seconds>                   run the game for that much game time
	//   press <caption>                  press the IMGUI button (OnGUI) whose caption holds that text
	//   pause <seconds>                  the app goes to the background for that long and comes back
	//   tap <object name>                a tap on the screen where that object is (Input and Physics.Raycast)
	//   screen                           print the texts that the active objects show
	public static class Program
	{
		public static int Main(string[] args)
		{
			EngineHost.SceneTable = Scenes.Table;
			// A start that stops on the way (a failing login: the network dialog) still takes commands (its Retry).
			bool started = Start(args.Length > 0 ? args[0] : null);
			Console.WriteLine("[Host] " + (args.Length > 0 ? args[0] : started ? "menu" : "the menu") + (started ? " started" : " did not start")
				+ "; commands: <Component>[<row text>].<method> [args], press <caption>, tap <object>, wait <seconds>, pause <seconds>, screen");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0) continue;
				try { Console.WriteLine(Execute(line)); }
				catch (Exception e) { Console.WriteLine("[Host] " + (e.InnerException ?? e).Message); }
			}
			return started && EngineHost.ErrorCount == 0 ? 0 : 1;
		}

		// Boots to the menu; with a scene's name (a debug scene), starts at that scene instead: a Runner's scene goes
		// through the start screen and comes back (App.nextScene); any other is loaded once the menu is up, as its
		// script needs the game started.
		public static bool Start(string scene)
		{
			Type first = scene == null ? null : Scenes.FindType(Scenes.Table(scene)?.FirstOrDefault() ?? "");
			if (first != null && typeof(Core.Runner).IsAssignableFrom(first))
				EngineHost.Start(scene);
			else
			{
				EngineHost.Start("boot");
				Type menu = Scenes.FindType("MenuManager");
				if (!EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType(menu) != null, 120f)) return false;
				if (scene != null) UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
			}
			string active = scene ?? "Menu";
			bool up = EngineHost.RunUntil(() => Core.App.getSaveGame() != null && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == active
				&& UnityEngine.Object.FindObjectOfType(first ?? Scenes.FindType("MenuManager")) != null, 120f);
			EngineHost.RunFrames(2);
			return up;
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
			// An argument in double quotes holds its spaces ("Hello there").
			string[] words = System.Text.RegularExpressions.Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<System.Text.RegularExpressions.Match>()
				.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
			if (words[0] == "screen") return Screen();
			if (words[0] == "press")
			{
				string caption = line.Substring(line.IndexOf("press", StringComparison.Ordinal) + 5).Trim();
				return "[Host] " + (EngineHost.Press(caption) ? "pressed " : "no button ") + caption;
			}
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
		// one is named; optional last arguments may be left out), or the press of the button that a field of it holds,
		// then one frame.
		public static string Call(string target, string[] args, string row = null)
		{
			int dot = target.LastIndexOf('.');
			if (dot < 0) throw new ArgumentException("unknown command: " + target);
			Type type = Scenes.FindType(target.Substring(0, dot));
			if (type == null) throw new ArgumentException("no component type " + target.Substring(0, dot));
			MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length >= args.Length
					&& m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
			// A static method (a game class's own query, e.g. Core.App.GetSharedLevelData) needs no live component.
			UnityEngine.Object live = method != null && method.IsStatic && row == null ? null : row == null ? UnityEngine.Object.FindObjectOfType(type) : Row(type, row);
			if (live == null && (method == null || !method.IsStatic)) throw new ArgumentException("no live " + type.Name + (row == null ? "" : " showing " + row));
			if (method == null && args.Length == 0 && Press(live, target.Substring(dot + 1))) return "[Host] " + target;
			if (method == null) throw new ArgumentException("no public method " + target + " with " + args.Length + " arguments");
			object[] values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			object result = method.Invoke(method.IsStatic ? null : live, values);
			EngineHost.RunFrame();
			// A returned data object is printed as its JSON.
			bool plain = result == null || result is string || result.GetType().IsPrimitive || result is UnityEngine.Object;
			return "[Host] " + target + (method.ReturnType == typeof(void) ? "" : " = " + (plain ? result : Newtonsoft.Json.JsonConvert.SerializeObject(result)));
		}

		// The live component of that type whose object is named so or shows that text, else one showing a text that
		// holds it (one row among several); #<n> is the n-th live one of that type (rows that show no text).
		static Component Row(Type type, string row)
		{
			Component[] rows = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().ToArray();
			int n;
			if (row.StartsWith("#") && int.TryParse(row.Substring(1), out n)) return rows.ElementAtOrDefault(n - 1);
			return rows.FirstOrDefault(c => c.name == row || Shows(c, row, true)) ?? rows.FirstOrDefault(c => Shows(c, row, false));
		}

		// Whether a text of the component's object or its children is that text (whole) or holds it.
		static bool Shows(Component c, string text, bool whole)
		{
			return c.GetComponentsInChildren<Text>().Any(t => t.enabled && t.text != null && (whole ? t.text == text : t.text.Contains(text)));
		}

		// A public field or property of the component that holds a button (pressed as a tap does) or a UnityEvent
		// (invoked), then one frame: a row whose handler its button calls.
		static bool Press(UnityEngine.Object live, string member)
		{
			Type type = live.GetType();
			object value = type.GetField(member)?.GetValue(live) ?? type.GetProperty(member)?.GetValue(live);
			if (value is Button button) button.OnPointerClick(null);
			else if (value is UnityEngine.Events.UnityEvent e) e.Invoke();
			else return false;
			EngineHost.RunFrame();
			return true;
		}

		// An argument of a data type: the public field of that type of a row that shows that text (the data it was made from).
		static object DataOf(Type type, string row)
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)).Cast<Component>()
				.Where(c => c.name == row || Shows(c, row, false))
				.SelectMany(c => c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == type).Select(f => f.GetValue(c)))
				.FirstOrDefault(v => v != null);
		}

		// An argument of a component type names a row, as above, and one of a data type that row's data; "null" is no
		// object and "" an empty text.
		static object Convert(string value, Type type)
		{
			if (type == typeof(string)) return value == "\"\"" ? "" : value;
			if (value == "null" && !type.IsValueType) return null;
			if (typeof(Component).IsAssignableFrom(type)) return Row(type, value) ?? throw new ArgumentException("no live " + type.Name + " showing " + value);
			if (type.IsClass && !type.IsArray) return DataOf(type, value);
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
				.Select(t => Path(t.transform) + ": " + t.text.Replace("\n", " "))
				.Concat(EngineHost.GuiTexts().Select(t => "OnGUI: " + t));
			return string.Join(Environment.NewLine, lines);
		}

		static string Path(Transform t)
		{
			return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
		}
	}
}
