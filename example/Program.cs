// The start: does Unity's part and no more. It starts the server stand-in, loads the game scene (Scene.json; with --automation the
// QA automation scene), runs frames and passes on the commands it reads, one a line, from standard
// input: show, tap PATH, drag PATH PATH, touch X Y, key NAME, type TEXT, wait SECONDS, pause, resume, quit.
// The screen goes to standard output, the game's own log to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public static int Main(string[] args)
	{
		ServerStandIn.start();
		string folder = AppContext.BaseDirectory;
		register_scene(0, Path.Combine(folder, "AutomationScene.json"));
		register_scene(1, Path.Combine(folder, "Scene.json"));
		PlayerLoop.load_level(Array.IndexOf(args, "--automation") >= 0 ? 0 : 1);
		PlayerLoop.run_frame();

		string line;
		while (PlayerLoop.IsRunning && (line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length > 0)
			{
				run_command(line);
			}
		}
		PlayerLoop.quit();
		return 0;
	}

	private static void register_scene(int index, string path)
	{
		if (File.Exists(path))
		{
			PlayerLoop.register_scene(index, path);
		}
	}

	private static void run_command(string line)
	{
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (command)
		{
			case "show":
				show();
				return;
			case "tap":
				tap(argument);
				break;
			case "drag":
				drag(argument);
				break;
			case "touch":
				string[] point = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Input.feed_touch(new Vector2(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture)));
				PlayerLoop.run_frame();
				break;
			case "key":
				Input.feed_key((KeyCode)Enum.Parse(typeof(KeyCode), argument));
				break;
			case "type":
				TouchScreenKeyboard.type_text(argument);
				break;
			case "wait":
				PlayerLoop.run_seconds(float.Parse(argument, CultureInfo.InvariantCulture));
				return;
			case "pause":
				PlayerLoop.pause();
				return;
			case "resume":
				PlayerLoop.resume();
				break;
			case "quit":
				PlayerLoop.quit();
				return;
			default:
				Console.Error.WriteLine("unknown command: " + line);
				return;
		}
		PlayerLoop.run_frame();
	}

	private static GameObject find(string path)
	{
		GameObject found = resolve(path);
		if (found == null)
		{
			Console.Error.WriteLine("nothing on screen at " + path);
		}
		return found;
	}

	/// <summary>
	/// An active object by its path as show prints it: names from a root joined by '/', where a name
	/// that several active siblings share carries its place among them, as in "LetterButton(Clone)[3]".
	/// </summary>
	private static GameObject resolve(string path)
	{
		string[] names = path.Split('/');
		foreach (Object found in Object.FindObjectsOfType(typeof(Transform)))
		{
			Transform current = (Transform)found;
			if (current.parent != null || shown_name(current) != names[0])
			{
				continue;
			}
			for (int i = 1; i < names.Length && current != null; i++)
			{
				Transform next = null;
				foreach (Transform child in current)
				{
					if (child.gameObject.activeInHierarchy && shown_name(child) == names[i])
					{
						next = child;
						break;
					}
				}
				current = next;
			}
			if (current != null)
			{
				return current.gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The object's name, with its place among the active siblings of that name when it shares it.
	/// </summary>
	private static string shown_name(Transform transform)
	{
		if (transform.parent == null)
		{
			return transform.name;
		}
		int place = 0;
		int count = 0;
		foreach (Transform sibling in transform.parent)
		{
			if (sibling.name != transform.name || !sibling.gameObject.activeInHierarchy)
			{
				continue;
			}
			if (sibling == transform)
			{
				place = count;
			}
			count++;
		}
		return count > 1 ? transform.name + "[" + place + "]" : transform.name;
	}

	/// <summary>
	/// A tap through the UI camera: press, release, click.
	/// </summary>
	private static void tap(string path)
	{
		GameObject target = find(path);
		if (target != null)
		{
			UICamera.tap(target);
		}
	}

	/// <summary>
	/// Press on the first object, drag, drop on the second, release. The two paths are split where
	/// both name an object on screen.
	/// </summary>
	private static void drag(string argument)
	{
		int split = argument.IndexOf(' ');
		while (split > 0 && (resolve(argument.Substring(0, split)) == null || resolve(argument.Substring(split + 1)) == null))
		{
			split = argument.IndexOf(' ', split + 1);
		}
		if (split < 0)
		{
			Console.Error.WriteLine("drag needs two objects on screen: " + argument);
			return;
		}
		UICamera.drag(resolve(argument.Substring(0, split)), resolve(argument.Substring(split + 1)));
	}

	/// <summary>
	/// Prints the screen: every active object that shows a widget (alpha above 0) or takes taps, with
	/// its path, the text and sprite its widgets show, the texture a picture shows, and [tap] where an
	/// enabled collider takes taps.
	/// </summary>
	private static void show()
	{
		Console.Out.WriteLine("-- screen at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s --");
		foreach (Object found in Object.FindObjectsOfType(typeof(Transform)))
		{
			Transform transform = (Transform)found;
			if (transform.parent == null)
			{
				show(transform, transform.name);
			}
		}
		Console.Out.WriteLine("-- end of screen --");
		Console.Out.Flush();
	}

	private static void show(Transform transform, string path)
	{
		if (!transform.gameObject.activeInHierarchy)
		{
			return;
		}
		List<string> details = new List<string>();
		bool tappable = false;
		bool visible = false;
		foreach (Component component in transform.GetComponents<Component>())
		{
			tappable |= component is Collider && ((Collider)component).enabled;
			if (component is UIWidget && ((UIWidget)component).enabled && ((UIWidget)component).alpha > 0.0f)
			{
				visible = true;
				add_detail(details, component, "text", "\"{0}\"");
				add_detail(details, component, "spriteName", "sprite={0}");
				if (component is UITexture && ((UITexture)component).mainTexture != null)
				{
					details.Add("texture=" + ((UITexture)component).mainTexture.name);
				}
			}
		}
		if (visible || tappable)
		{
			Console.Out.WriteLine(path + (details.Count > 0 ? "  " + string.Join("  ", details) : "") + (tappable ? "  [tap]" : ""));
		}
		foreach (Transform child in transform)
		{
			show(child, path + "/" + shown_name(child));
		}
	}

	private static void add_detail(List<string> details, Component component, string property_name, string format)
	{
		PropertyInfo property = component.GetType().GetProperty(property_name, BindingFlags.Instance | BindingFlags.Public);
		if (property != null && property.PropertyType == typeof(string) && !(component is Behaviour && !((Behaviour)component).enabled))
		{
			string value = (string)property.GetValue(component);
			if (!string.IsNullOrEmpty(value))
			{
				details.Add(string.Format(format, value.Replace("\n", "\\n")));
			}
		}
	}
}
