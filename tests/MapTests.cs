using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// The map, opening a level, lives, regular gifts, options, the back key and the hidden codes:
// run from the program's start through the host, with stored data set before a run.
public class MapTests
{
	// a data folder holding these PlayerPrefs
	static HostRun Stored(string ints, string strings)
	{
		HostRun run = new HostRun();
		File.WriteAllText(Path.Combine(run.dataDir, "playerprefs.json"),
			"{\"ints\":{" + ints + "},\"strings\":{" + strings + "}}");
		return run;
	}

	static string Json(string s)
	{
		return JsonSerializer.Serialize(s);
	}

	// the screen point of a map point of this level, from `show`
	static string Point(string show, int level)
	{
		Match m = Regex.Match(show, @"point_\d+/checkpoint_collider\(Clone\) level " + level + @"( stars \d)? (\d+ \d+) z=");
		Assert.True(m.Success, "level " + level + " not on the screen:\n" + show);
		return m.Groups[2].Value;
	}

	static string Prefs(string output, string key)
	{
		Match m = Regex.Match(output, "(?m)^" + key + ": (.*)$");
		return m.Success ? m.Groups[1].Value.Trim() : null;
	}

	[Fact]
	public void StartShowsTheMapWithLivesRubiesPlayAndTheIntro()
	{
		string output = new HostRun().Run("wait 3", "show");
		string show = HostRun.After(output, "show");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"3\"", show);
		Assert.Contains("MapMenu/PanelRubies [dfPanel]", show);
		Assert.Contains("MapMenu/LabelProgress [dfLabel] \"0/6\"", show);
		Assert.Contains("MapMenu/ButtonPlay [dfButton] \"Play\"", show);
		Assert.Contains("MapMenu/PanelTutorText/LabelTutorText [dfLabel] \"Welcome, hero!", show);
		// the one exception is the log upload's missing file, which the code catches and logs
		Assert.DoesNotContain("Exception", Regex.Replace(output, @"(?m)^(.*FAIL TO SEND LOG.*|File name:.*|   at .*)$", ""));
		Assert.DoesNotContain("host: ", output);
	}

	[Fact]
	public void MapOpensTheCurrentLevelThroughTheFaderAndRefusesOneBeyond()
	{
		string start = "\"PASSED_LEVEL\":2";
		string map = HostRun.After(Stored(start, "").Run("wait 6", "show"), "show");
		Assert.Contains("map_wizard(Clone)/wizard", map);

		// level 4 is beyond the current level 3: the map stays
		string output = Stored(start, "").Run("wait 6", "tap " + Point(map, 4), "wait 3", "show",
			"tap " + Point(map, 3), "wait 3", "show", "click Game/LevelIntro/ButtonPlay", "wait 5", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("MapMenu/ButtonPlay", shows[1]);
		Assert.DoesNotContain("Game [dfPanel]", shows[1]);
		// level 3 opens: the game's intro shows level 3 and its goals
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 3\"", shows[2]);
		Assert.Contains("Game/LevelIntro/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"30\"", shows[2]);
		// its Play starts the level: the board shows its balls
		Assert.DoesNotContain("Game/LevelIntro", shows[3]);
		Assert.Contains("ball:", shows[3]);
	}

	[Fact]
	public void PlayButtonClickBubblesToTheMapPanelAndTheFaderCoversAndUncovers()
	{
		// MapMenu/ButtonPlay has no handler of its own: DFMapEvents.OnClick on MapMenu gets it
		string output = Stored("\"PASSED_LEVEL\":4", "").Run("wait 6", "click MapMenu/ButtonPlay", "show", "wait 3", "show");
		string[] shows = output.Split("> show");
		// the fader covers the screen; its callback changes the screen, and once uncovered it is gone
		Assert.Contains("PanelFader [dfPanel]", shows[1]);
		Assert.Contains("MapMenu [dfPanel]", shows[1]);
		Assert.DoesNotContain("PanelFader [dfPanel]", shows[2]);
		Assert.DoesNotContain("MapMenu [dfPanel]", shows[2]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 5\"", shows[2]);
	}

	[Fact]
	public void DragTurnsTheMap()
	{
		string output = Stored("\"PASSED_LEVEL\":2", "").Run("wait 6", "show", "drag 240 300 240 500", "wait 2", "show");
		string[] shows = output.Split("> show");
		int before = int.Parse(Point(shows[1], 2).Split(' ')[1]);
		int after = int.Parse(Point(shows[2], 2).Split(' ')[1]);
		Assert.True(after > before + 100, before + " -> " + after);
	}

	[Fact]
	public void WithNoLivesOpeningALevelOffersLivesAndThePurchaseIsRefused()
	{
		string due = DateTime.UtcNow.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string lives = Json("{\"l\":0,\"i\":300,\"d\":\"" + due + "\",\"lvl\":3}");
		string output = Stored("\"PASSED_LEVEL\":2", "\"LIVES\":" + lives).Run("wait 6", "show", "click MapMenu/ButtonPlay", "wait 2", "show",
			"click Buy/WindowBuy/ButtonBuy", "wait 2", "prefs LIVES");
		// at no lives, a notification is set for the next life
		Assert.Contains("call ScheduleLife livesExist = 0", output);
		Assert.Contains("\"You got one life!\"", output);
		string buy = output.Split("> show")[2];
		Assert.Contains("Buy/WindowBuy/LabelTitle [dfLabel] \"3 Lives\"", buy);
		Assert.DoesNotContain("Game [dfPanel]", buy);
		// the player version's billing answers unpaid
		Assert.StartsWith("{\"l\":0", Prefs(output, "LIVES").Replace(" ", ""));
	}

	[Fact]
	public void EscapeOnTheMapOpensTheExitWindowNoClosesItYesQuitsWithTheDataCommitted()
	{
		HostRun run = Stored("\"PASSED_LEVEL\":2", "");
		string output = run.Run("wait 6", "key Escape", "wait 1", "show", "click MapMenu/WindowExit/ButtonNo", "wait 1", "show",
			"key Escape", "wait 1", "click MapMenu/WindowExit/ButtonYes", "wait 1", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("MapMenu/WindowExit/LabelTitle [dfLabel] \"Quit the game?\"", shows[1]);
		Assert.DoesNotContain("MapMenu/WindowExit/LabelTitle", shows[2]);
		Assert.Contains("host: the program quit", output);
		Assert.Equal(2, shows.Length - 1);
		// committed: the first-map mark of this run is in the stored file
		Assert.Contains("\"GA_FIRST_MAP\": 1", File.ReadAllText(Path.Combine(run.dataDir, "playerprefs.json")));
	}

	[Fact]
	public void FirstMoveTakesALifeThatGrowsBackByTheStoredTime()
	{
		string[] open = { "wait 6", "click MapMenu/ButtonPlay", "wait 3", "click Game/LevelIntro/ButtonPlay", "wait 5" };
		string board = HostRun.After(Stored("\"PASSED_LEVEL\":2", "").Run(new List<string>(open) { "show" }.ToArray()), "show");
		// a ball with a free cell beside it
		Dictionary<string, string> cells = new Dictionary<string, string>();
		foreach (Match m in Regex.Matches(board, @"cell\(Clone\) r(\d+) c(\d+)( \S+)? (\d+ \d+) z=")) {
			cells[m.Groups[1].Value + "," + m.Groups[2].Value] = m.Groups[3].Value + "|" + m.Groups[4].Value;
		}
		string from = null, to = null;
		foreach (KeyValuePair<string, string> c in cells) {
			string[] rc = c.Key.Split(',');
			string next;
			if (c.Value.Contains("ball:") && cells.TryGetValue(rc[0] + "," + (int.Parse(rc[1]) + 1), out next) && next.StartsWith("|")) {
				from = c.Value.Split('|')[1];
				to = next.Substring(1);
				break;
			}
		}
		Assert.NotNull(from);

		HostRun run = Stored("\"PASSED_LEVEL\":2", "");
		string moved = run.Run(new List<string>(open) { "tap " + from, "tap " + to, "wait 4", "prefs LIVES" }.ToArray());
		Assert.StartsWith("{\"l\":2,", Prefs(moved, "LIVES"));

		// left unfinished: on the next start the life grows back, with its time on the lives panel
		string later = run.Run("wait 3", "show", "prefs LIVES");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"2\"", later);
		Assert.Matches("MapMenu/PanelLives/LabelProgressLife \\[dfLabel\\] \"0[45]:[0-9][0-9]\"", later);
		Assert.Contains("\"i\":300", Prefs(later, "LIVES"));

		// once the stored time has passed, the next start credits it
		string file = Path.Combine(run.dataDir, "playerprefs.json");
		File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), @"\d\d/\d\d/\d{4} \d\d:\d\d:\d\d", "01/01/2020 00:00:00"));
		string grown = run.Run("wait 3", "show", "prefs LIVES");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"3\"", grown);
		Assert.StartsWith("{\"l\":3,", Prefs(grown, "LIVES"));
	}

	// Giving up: the life held since the first move is lost and only then starts to grow back.
	// As in PlayTests, the saved game of level 3 is left with 1 move between two runs.
	[Fact]
	public void GiveUpLosesTheLifeOfTheFirstMoveAndStartsTheRegrowTimer()
	{
		HostRun run = Stored("\"PASSED_LEVEL\":2", "");
		run.Run("wait 3", "click MapMenu/ButtonPlay", "wait 3", "click Game/LevelIntro/ButtonPlay", "wait 5");
		string file = Path.Combine(run.dataDir, "playerprefs.json");
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		prefs["strings"]["DATA_MAP"] = Regex.Replace((string)prefs["strings"]["DATA_MAP"], "\"p\":\\d+,\"pa\":\\d+", "\"p\":1,\"pa\":1");
		File.WriteAllText(file, prefs.ToJsonString());
		string output = run.Run("wait 3", "click MapMenu/ButtonPlay", "wait 3", "tap 262 541", "wait 0.6", "tap 173 407", "wait 4",
			"prefs LIVES", "click Game/PanelLoose/WindowLoose/ButtonGiveUp", "wait 1", "show", "prefs LIVES");
		string[] lives = output.Split("> prefs LIVES");
		// held, not growing: the cap went down with it
		Assert.StartsWith("{\"l\":2,\"i\":0,\"d\":\"01/01/0001", Prefs(lives[1], "LIVES"));
		Assert.Contains("Game/PanelLoose/WindowRetry/ButtonRetry", HostRun.After(output, "show"));
		Assert.StartsWith("{\"l\":2,\"i\":300,", Prefs(lives[2], "LIVES"));
		Assert.DoesNotContain("0001", Prefs(lives[2], "LIVES"));
	}

	// In the background: the stored time passes while paused, and resuming credits the life.
	[Fact]
	public void LivesGrowBackWhileInTheBackground()
	{
		string due = DateTime.UtcNow.AddSeconds(5).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string output = Stored("\"PASSED_LEVEL\":2", "\"LIVES\":" + Json("{\"l\":2,\"i\":300,\"d\":\"" + due + "\",\"lvl\":3}"))
			.Run("wait 3", "prefs LIVES", "pause", "sleep 6", "resume", "prefs LIVES");
		string[] lives = output.Split("> prefs LIVES");
		Assert.StartsWith("{\"l\":2,", Prefs(lives[1], "LIVES").Replace(" ", ""));
		Assert.StartsWith("{\"l\":3,", Prefs(lives[2], "LIVES"));
	}

	[Fact]
	public void DueRegularGiftShowsOnTheMapAndGivesThreeBoostersAndTheNextIsScheduled()
	{
		string output = Stored("\"PASSED_LEVEL\":2", "\"REGULAR_GIFTS\":" + Json("{\"i\":1,\"t\":1600000000}"))
			.Run("wait 6", "show", "prefs INVENTORY", "prefs REGULAR_GIFTS", "key Escape", "wait 1", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("RegularGiftArrived/WindowRegularGiftArrived/LabelTitle [dfLabel] \"Hammer\"", shows[1]);
		Assert.Contains("\"Hammer\":3", Prefs(output, "INVENTORY"));
		Assert.StartsWith("{\"i\":2,", Prefs(output, "REGULAR_GIFTS"));
		Assert.Contains("\"You got a gift!\"", output);
		Assert.DoesNotContain("RegularGiftArrived", shows[2]);
	}

	[Fact]
	public void OptionsTogglesAreStoredAndAppliedAndEscapeClosesThem()
	{
		HostRun run = Stored("\"PASSED_LEVEL\":2", "");
		string output = run.Run("wait 6", "click MapMenu/ButtonMenu", "wait 1", "click Options/WindowOptions/ButtonSound",
			"click Options/WindowOptions/ButtonMusic", "wait 1", "show", "prefs SOUND", "prefs MUSIC", "key Escape", "wait 1", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("Options/WindowOptions/ButtonSound [dfButton] \"Sound: Off\"", shows[1]);
		Assert.Contains("Options/WindowOptions/ButtonMusic [dfButton] \"Music: Off\"", shows[1]);
		Assert.Equal("0", Prefs(output, "SOUND"));
		Assert.Equal("0", Prefs(output, "MUSIC"));
		Assert.DoesNotContain("Options", shows[2]);
		// the stored settings hold on the next start (in a game, Escape opens the options)
		string next = HostRun.After(run.Run("wait 6", "click MapMenu/ButtonPlay", "wait 3", "click Game/LevelIntro/ButtonPlay",
			"wait 3", "key Escape", "wait 1", "show"), "show");
		Assert.Contains("Options/WindowOptions/ButtonSound [dfButton] \"Sound: Off\"", next);
		Assert.Contains("Options/WindowOptions/ButtonMusic [dfButton] \"Music: Off\"", next);
	}

	[Fact]
	public void ThreeTapsTopLeftAndThePasswordFullSwitchOnTheFullVersion()
	{
		string output = Stored("\"PASSED_LEVEL\":2", "").Run("wait 6", "tap 20 780", "tap 20 780", "tap 20 780", "wait 1", "show",
			"type TextboxPwd full", "wait 1", "show", "prefs FULL_V");
		string[] shows = output.Split("> show");
		Assert.Contains("MapMenu/PanelPwd/TextboxPwd [dfTextbox]", shows[1]);
		Assert.Equal("1", Prefs(output, "FULL_V"));
		Assert.Contains("MapMenu/PanelEdit/ButtonEdit", shows[2]);
		Assert.DoesNotContain("MapMenu/PanelPwd", shows[2]);
	}

	[Fact]
	public void KeypadCodeResetsTheMapProgressRubiesLivesAndGifts()
	{
		string output = Stored("\"PASSED_LEVEL\":2",
			"\"STARS\":" + Json("{\"used_st\":0,\"free_st\":5}") + ",\"LIVES\":" + Json("{\"l\":1,\"i\":300,\"d\":\"12/31/2099 00:00:00\",\"lvl\":3}")
			+ ",\"REGULAR_GIFTS\":" + Json("{\"i\":3}"))
			.Run("wait 6", "tap 460 780", "tap 460 780", "tap 460 780", "wait 1", "show",
			"click MapMenu/PanelCode/dfButton#2", "click MapMenu/PanelCode/dfButton#5", "click MapMenu/PanelCode/dfButton#2",
			"click MapMenu/PanelCode/dfButton#5", "wait 2", "prefs PASSED_LEVEL", "prefs STARS", "prefs LIVES", "prefs REGULAR_GIFTS");
		Assert.Contains("MapMenu/PanelCode/dfButton [dfButton] \"4\"", HostRun.After(output, "show"));
		Assert.Equal("0", Prefs(output, "PASSED_LEVEL"));
		Assert.Equal("{\"used_st\":0,\"free_st\":0}", Prefs(output, "STARS"));
		Assert.StartsWith("{\"l\":3,", Prefs(output, "LIVES"));
		Assert.StartsWith("{\"i\":1,", Prefs(output, "REGULAR_GIFTS"));
	}
}
