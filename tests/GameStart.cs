using System;
using System.Diagnostics;
using System.IO;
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

	/// <summary>
	/// A fresh start in this process: no objects, no PlayerPrefs, time from zero, a new data folder,
	/// and the server stand-in running.
	/// </summary>
	public static string in_process()
	{
		string folder = new_data_folder();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", folder);
		ServerStandIn.start();
		PlayerLoop.reset();
		return folder;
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
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		start.Environment["GAME_DATA_DIR"] = data_folder;
		using (Process process = Process.Start(start))
		{
			var error = process.StandardError.ReadToEndAsync();
			process.StandardInput.Write(string.Join("\n", commands) + "\n");
			process.StandardInput.Close();
			string screen = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return new Run { ExitCode = process.ExitCode, Screen = screen, Log = error.Result };
		}
	}
}
