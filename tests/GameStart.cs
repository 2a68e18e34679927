using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The game keeps static state, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game for a test: in this process with a fresh stand-in, or as the example run by a
/// player, with a new data folder either way.
/// </summary>
internal static class GameStart
{
	public static string new_data_folder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	private static readonly List<KeyValuePair<FieldInfo, object>> s_initial_statics = new List<KeyValuePair<FieldInfo, object>>();

	/// <summary>
	/// Before any test runs, the static fields of the game and of the stand-ins are read once, which
	/// runs their initializers, and copies of the initial values are kept.
	/// </summary>
	[ModuleInitializer]
	internal static void keep_initial_statics()
	{
		foreach (Assembly assembly in new[] { typeof(PuzzleMain).Assembly, typeof(PlayerLoop).Assembly })
		{
			foreach (Type type in assembly.GetTypes())
			{
				if (type.ContainsGenericParameters)
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsLiteral)
					{
						s_initial_statics.Add(new KeyValuePair<FieldInfo, object>(field, copy(field.GetValue(null))));
					}
				}
			}
		}
	}

	/// <summary>
	/// A fresh start in this process: no objects, every static of the game and the stand-ins back to
	/// its initial value (a readonly one keeps its object, with the initial contents), no PlayerPrefs,
	/// time from zero, a new data folder (a copy of the saved one when given), and the server
	/// stand-in running.
	/// </summary>
	public static string in_process(string saved = null)
	{
		string folder = new_data_folder();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
		ServerStandIn.start();
		PlayerLoop.reset();
		foreach (KeyValuePair<FieldInfo, object> initial in s_initial_statics)
		{
			FieldInfo field = initial.Key;
			object value = copy(initial.Value);
			if (!field.IsInitOnly)
			{
				field.SetValue(null, value);
			}
			else if (value != null && !field.FieldType.IsValueType && !(value is string))
			{
				object live = field.GetValue(null);
				if (live is Array)
				{
					Array.Copy((Array)value, (Array)live, ((Array)live).Length);
					continue;
				}
				foreach (FieldInfo member in instance_fields(live.GetType()))
				{
					member.SetValue(live, member.GetValue(value));
				}
			}
		}
		foreach (string file in saved == null ? new string[0] : Directory.GetFiles(saved))
		{
			File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
		}
		return folder;
	}

	/// <summary>
	/// Starts the game scene in this process after a fresh start, and runs its first frame.
	/// </summary>
	public static string in_process_game(string saved = null)
	{
		string folder = in_process(saved);
		PlayerLoop.register_scene(1, Path.Combine(AppContext.BaseDirectory, "Scene.json"));
		PlayerLoop.load_level(1);
		PlayerLoop.run_frame();
		return folder;
	}

	/// <summary>
	/// Taps the object at this path, which must be shown, and runs one frame.
	/// </summary>
	public static void tap(string path)
	{
		GameObject target = GameObject.Find(path);
		Assert.True(target != null, "nothing at " + path);
		UICamera.tap(target);
		PlayerLoop.run_frame();
	}

	public static bool shown(string path)
	{
		return GameObject.Find(path) != null;
	}

	/// <summary>
	/// A copy the game cannot change: collections are copied one level deep, other objects field by
	/// field, with their collections copied too; values, strings, delegates and engine objects are
	/// kept as they are.
	/// </summary>
	private static object copy(object value)
	{
		if (value == null || value is string || value is Delegate || value is UnityEngine.Object || value.GetType().IsValueType)
		{
			return value;
		}
		if (value is Array)
		{
			return ((Array)value).Clone();
		}
		Type type = value.GetType();
		if (value is IDictionary && type.GetConstructor(Type.EmptyTypes) != null)
		{
			IDictionary table = (IDictionary)Activator.CreateInstance(type);
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				table.Add(entry.Key, entry.Value);
			}
			return table;
		}
		if (value is IEnumerable && type.IsGenericType && type.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments()[0]) }) != null)
		{
			return Activator.CreateInstance(type, value);
		}
		object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
		foreach (FieldInfo member in instance_fields(type))
		{
			if (member.GetValue(clone) is ICollection)
			{
				member.SetValue(clone, copy(member.GetValue(clone)));
			}
		}
		return clone;
	}

	/// <summary>
	/// The instance fields of a type and of its base types.
	/// </summary>
	private static IEnumerable<FieldInfo> instance_fields(Type type)
	{
		for (; type != null; type = type.BaseType)
		{
			foreach (FieldInfo member in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				yield return member;
			}
		}
	}

	/// <summary>
	/// A player at the example, one command at a time: show answers with the screen, and the game's
	/// log is kept.
	/// </summary>
	public class Player
	{
		private readonly Process m_process;
		private readonly StringBuilder m_log = new StringBuilder();

		public Player(string data_folder, params string[] environment) : this(Path.Combine(AppContext.BaseDirectory, "Example.dll"), data_folder, environment)
		{
		}

		/// <summary>
		/// The example built elsewhere (this Example.dll), as a player runs it.
		/// </summary>
		public Player(string program, string data_folder, string[] environment)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", program);
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.Environment["GAME_DATA_DIR"] = data_folder;
			for (int i = 0; i + 1 < environment.Length; i += 2)
			{
				start.Environment[environment[i]] = environment[i + 1];
			}
			m_process = Process.Start(start);
			m_process.ErrorDataReceived += (sender, line) => { lock (m_log) { m_log.AppendLine(line.Data); } };
			m_process.BeginErrorReadLine();
		}

		public string Log { get { lock (m_log) { return m_log.ToString(); } } }

		public void send(params string[] commands)
		{
			foreach (string command in commands)
			{
				m_process.StandardInput.WriteLine(command);
			}
		}

		public string show()
		{
			send("show");
			StringBuilder screen = new StringBuilder();
			string line;
			while ((line = m_process.StandardOutput.ReadLine()) != null && line != "-- end of screen --")
			{
				screen.AppendLine(line);
			}
			return screen.ToString();
		}

		/// <summary>
		/// Quits and waits for the program to end; its exit code.
		/// </summary>
		public int quit()
		{
			send("quit");
			close();
			return m_process.ExitCode;
		}

		/// <summary>
		/// Ends the input and waits for the program to end; what it printed since the last show.
		/// </summary>
		public string close()
		{
			m_process.StandardInput.Close();
			string screen = m_process.StandardOutput.ReadToEnd();
			m_process.WaitForExit();
			return screen;
		}

		public int ExitCode { get { return m_process.ExitCode; } }
	}

	/// <summary>
	/// The path of each tray tile with the letter it shows, in tray order.
	/// </summary>
	public static List<KeyValuePair<string, char>> tray(string screen)
	{
		List<KeyValuePair<string, char>> tiles = new List<KeyValuePair<string, char>>();
		foreach (Match tile in Regex.Matches(screen, "^(.*/Grid/LetterButton\\(Clone\\)\\[\\d+\\])/Jumbled  \"(.)\"$", RegexOptions.Multiline))
		{
			tiles.Add(new KeyValuePair<string, char>(tile.Groups[1].Value, tile.Groups[2].Value[0]));
		}
		return tiles;
	}

	/// <summary>
	/// The taps that spell this text with tray tiles, in order.
	/// </summary>
	public static string[] taps_spelling(string screen, string text)
	{
		List<KeyValuePair<string, char>> tiles = tray(screen);
		List<string> taps = new List<string>();
		foreach (char letter in text.ToUpper().Replace(" ", ""))
		{
			if (!char.IsLetter(letter))
			{
				continue;
			}
			int index = tiles.FindIndex(tile => tile.Value == letter);
			Assert.True(index >= 0, "no tile " + letter + " in the tray");
			taps.Add("tap " + tiles[index].Key);
			tiles.RemoveAt(index);
		}
		return taps.ToArray();
	}

	public class Run
	{
		public int ExitCode;
		public string Screen;
		public string Log;
	}

	/// <summary>
	/// Runs the example as a player does, with these commands on its standard input.
	/// </summary>
	public static Run example(string data_folder, params string[] commands)
	{
		Player player = new Player(data_folder);
		player.send(commands);
		string screen = player.close();
		return new Run { ExitCode = player.ExitCode, Screen = screen, Log = player.Log };
	}
}
