using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Runs the program from its start, as a user would: the host in its own process, with its own data folder,
// typed commands on standard input; returns what it printed. Also the set-ups, commands and readings the tests share.
public class HostRun
{
	public readonly string dataDir;
	// More environment for the program, e.g. PARSE_STORE for two players sharing one store.
	public readonly Dictionary<string, string> environment = new Dictionary<string, string>();
	// The first scene (the program's --scene), unless null: the preload scene.
	public string scene;

	public HostRun()
	{
		dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		// A fixed seed, so the opponent's balls, and so the taps of a test, repeat.
		environment["GAME_RANDOM_SEED"] = "1";
	}

	public string prefsFile
	{
		get { return Path.Combine(dataDir, "playerprefs.json"); }
	}

	// Each command is a string or a list of commands.
	public string Run(params object[] commands)
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"" + (scene != null ? " --scene " + scene : ""));
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		info.WorkingDirectory = dataDir;
		info.Environment["GAME_DATA_DIR"] = dataDir;
		// found from here, not from the program's working folder (the data folder)
		info.Environment["GAME_RESOURCES_DIR"] = UnityEngine.Engine.resourcesDir;
		foreach (KeyValuePair<string, string> pair in environment) {
			info.Environment[pair.Key] = pair.Value;
		}
		using (Process process = Process.Start(info)) {
			var output = process.StandardOutput.ReadToEndAsync();
			Type(process.StandardInput, commands);
			process.StandardInput.Close();
			if (!process.WaitForExit(120000)) {
				process.Kill();
			}
			return output.Result;
		}
	}

	static void Type(TextWriter input, object command)
	{
		if (command is string) {
			input.WriteLine((string)command);
		} else {
			foreach (object part in (IEnumerable)command) {
				Type(input, part);
			}
		}
	}

	// ---- set-ups

	// A data folder holding these PlayerPrefs: the insides of the "ints" and "strings" objects.
	public static HostRun WithPrefs(string ints, string strings)
	{
		HostRun run = new HostRun();
		File.WriteAllText(run.prefsFile, "{\"ints\":{" + ints + "},\"strings\":{" + strings + "}}");
		return run;
	}

	// A data folder at map level `level` (the levels before it passed), with FULL_V = `full`, and an INVENTORY and
	// a saved map game (DATA_MAP, which the map's Play resumes) unless null.
	public static HostRun AtLevel(int level, int full = 0, string inventory = null, string savedGame = null)
	{
		List<string> strings = new List<string>();
		if (inventory != null) {
			strings.Add("\"INVENTORY\":" + Json(inventory));
		}
		if (savedGame != null) {
			strings.Add("\"DATA_MAP\":" + Json(savedGame));
		}
		return WithPrefs("\"PASSED_LEVEL\":" + (level - 1) + ",\"FULL_V\":" + full, string.Join(",", strings));
	}

	// A string as a JSON value.
	public static string Json(string s)
	{
		return JsonSerializer.Serialize(s);
	}

	// A saved game: `balls` and `ballsMore` (e.g. "\"em\":4", the monsters emitted) go in its balls, `more` after them.
	public static string Game(string name, string type, string kind, string balls, string ballsMore, string more)
	{
		return "{\"group\":1,\"name\":\"" + name + "\",\"type\":\"" + type + "\",\"kind\":\"" + kind
			+ "\",\"balls\":{\"b\":[" + balls + "]," + ballsMore + "}," + more + "}";
	}

	// A ball of a saved game.
	public static string Ball(int r, int c, int ct)
	{
		return "{\"r\":" + r + ",\"c\":" + c + ",\"ct\":" + ct + "}";
	}

	// An artefact of a saved game; `extra` adds keys such as ",\"dir\":\"Left\"".
	public static string Art(int r, int c, string type, int ct, string extra)
	{
		return "{\"r\":" + r + ",\"c\":" + c + ",\"ct\":" + ct + ",\"at\":\"" + type + "\"" + extra + "}";
	}

	// The balls of a saved game from the board's rows, top row first: '.' empty, a digit a ball of that colour,
	// 'M' a Monster1.
	public static string Balls(params string[] rows)
	{
		List<string> balls = new List<string>();
		for (int i = 0; i < rows.Length; i++) {
			int r = rows.Length - 1 - i;
			for (int c = 0; c < rows[i].Length; c++) {
				char ch = rows[i][c];
				if (ch != '.') {
					balls.Add(ch == 'M' ? Art(r, c, "Monster1", -1, "") : Ball(r, c, ch - '0'));
				}
			}
		}
		return string.Join(",", balls);
	}

	// Level 3 with 1 move left in its saved game (its first run starts it); LastMove then loses it.
	public static HostRun OneMoveLeft(int full)
	{
		HostRun run = AtLevel(3, full);
		run.Run(StartLevel);
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(run.prefsFile));
		prefs["strings"]["DATA_MAP"] = Regex.Replace((string)prefs["strings"]["DATA_MAP"], "\"p\":\\d+,\"pa\":\\d+", "\"p\":1,\"pa\":1");
		File.WriteAllText(run.prefsFile, prefs.ToJsonString());
		return run;
	}

	// ---- commands

	// Opens the current level from the map and starts it from its intro.
	public static readonly string[] StartLevel = { "wait 3", "click MapMenu/ButtonPlay", "wait 3", "click Game/LevelIntro/ButtonPlay", "wait 5" };

	// Opens the saved map game: it resumes without an intro.
	public static readonly string[] Resume = { "wait 3", "click MapMenu/ButtonPlay", "wait 3" };

	// Taps a ball, then a cell; the turn plays out.
	public static string[] Move(string from, string to)
	{
		return new string[] { "tap " + from, "wait 0.6", "tap " + to, "wait 4" };
	}

	// Level 3's seeded board, resumed: r7 c4 to r4 c2, a move that makes no line.
	public static readonly object[] LastMove = { Resume, Move("264 572", "167 425") };

	// The screen point of cell (r, c) of a board of 7, 8 or 9 rows and columns: the boards are centred
	// at 240, 400.8, with cells 48.8 pixels apart.
	public static string Cell(int size, int r, int c)
	{
		double half = (size - 1) / 2.0;
		return (int)Math.Round(240 + (c - half) * 48.8) + " " + (int)Math.Round(400.8 + (r - half) * 48.8);
	}

	// Clicks the n-th item of the booster bar.
	public static string BarItem(int n)
	{
		return "click Game/PanelInventory/ScrollPanelInventory/inventory_item(Clone)#" + n;
	}

	// ---- readings

	// The part of the output that a command printed: from its (last) echo to the next command's.
	public static string After(string output, string command)
	{
		string[] parts = Parts(output, command);
		return parts.Length > 0 ? parts[parts.Length - 1] : string.Empty;
	}

	// What each echo of `command` printed, in order.
	public static string[] Parts(string output, string command)
	{
		List<string> parts = new List<string>();
		string echo = "> " + command + "\n";
		for (int i = output.IndexOf(echo); i >= 0; i = output.IndexOf(echo, i + 1)) {
			int j = output.IndexOf("\n> ", i + 1);
			parts.Add(j < 0 ? output.Substring(i) : output.Substring(i, j - i));
		}
		return parts.ToArray();
	}

	// The value a `prefs KEY` printed (the first in `output`), or null.
	public static string Pref(string output, string key)
	{
		Match m = Regex.Match(output, "(?m)^" + key + ": (.*)$");
		return m.Success ? m.Groups[1].Value.Trim() : null;
	}

	// The text that `show` lists for the control at `path`, or null when it is not shown.
	public static string Text(string show, string path)
	{
		Match m = Regex.Match(show, "(?m)^  " + Regex.Escape(path) + " \\[\\w+\\] \"([^\"]*)\"");
		return m.Success ? m.Groups[1].Value : null;
	}

	// The count of a booster in a printed INVENTORY.
	public static int Stock(string inventory, string type)
	{
		return int.Parse(Regex.Match(inventory, "\"" + type + "\":(\\d+)").Groups[1].Value);
	}

	// The screen point of map checkpoint point_N (level N on the map's first cycle) in a `show`.
	public static string Checkpoint(string show, int point)
	{
		Match m = Regex.Match(show, @"point_" + point + @"/checkpoint_collider\(Clone\)[^\n]*? (\d+ \d+) z=");
		Assert.True(m.Success, "point_" + point + " not on the screen:\n" + show);
		return m.Groups[1].Value;
	}
}
