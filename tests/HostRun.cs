using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

// Runs the program from its start, as a user would: the host in its own process, with its own data folder,
// typed commands on standard input; returns what it printed.
public class HostRun
{
	public readonly string dataDir;
	// More environment for the program, e.g. PARSE_STORE for two players sharing one store.
	public readonly Dictionary<string, string> environment = new Dictionary<string, string>();

	public HostRun()
	{
		dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		// A fixed seed, so the opponent's balls, and so the taps of a test, repeat.
		environment["GAME_RANDOM_SEED"] = "1";
	}

	// The Resources/ folder: GAME_RESOURCES_DIR, else found above the build output or the current folder.
	public static string resources
	{
		get
		{
			string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
			return dir ?? Path.Combine(Up(AppContext.BaseDirectory) ?? Up(Directory.GetCurrentDirectory()), "Resources");
		}
	}

	static string Up(string dir)
	{
		while (dir != null && !Directory.Exists(Path.Combine(dir, "Resources"))) {
			dir = Path.GetDirectoryName(dir);
		}
		return dir;
	}

	public string Run(params string[] commands)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"");
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		info.WorkingDirectory = dataDir;
		info.Environment["GAME_DATA_DIR"] = dataDir;
		info.Environment["GAME_RESOURCES_DIR"] = resources;
		foreach (KeyValuePair<string, string> pair in environment) {
			info.Environment[pair.Key] = pair.Value;
		}
		using (Process process = Process.Start(info)) {
			var output = process.StandardOutput.ReadToEndAsync();
			foreach (string command in commands) {
				process.StandardInput.WriteLine(command);
			}
			process.StandardInput.Close();
			if (!process.WaitForExit(120000)) {
				process.Kill();
			}
			return output.Result;
		}
	}

	// The part of the output that a command printed: from its echo to the next command's.
	public static string After(string output, string command)
	{
		int i = output.LastIndexOf("> " + command);
		if (i < 0) {
			return string.Empty;
		}
		int j = output.IndexOf("\n> ", i + 1);
		return j < 0 ? output.Substring(i) : output.Substring(i, j - i);
	}
}
