using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The map, opening a level, lives, regular gifts, options, the back key and the hidden codes:
// run from the program's start through the host, with stored data set before a run.
public class MapTests
{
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

	// The other preload scene, Splash, also loads the game to the map.
	[Fact]
	public void SplashAsTheFirstSceneLoadsTheGameToTheMap()
	{
		HostRun run = new HostRun();
		run.scene = "Splash";
		Assert.Contains("MapMenu/ButtonPlay [dfButton] \"Play\"", run.Run("wait 3", "show"));
	}

	[Fact]
	public void MapOpensTheCurrentLevelThroughTheFaderAndRefusesOneBeyond()
	{
		string map = HostRun.After(HostRun.AtLevel(3).Run("wait 6", "show"), "show");
		Assert.Contains("map_wizard(Clone)/wizard", map);

		// level 4 is beyond the current level 3: the map stays
		string output = HostRun.AtLevel(3).Run("wait 6", "tap " + HostRun.Checkpoint(map, 4), "wait 3", "show",
			"tap " + HostRun.Checkpoint(map, 3), "wait 3", "show", "click Game/LevelIntro/ButtonPlay", "wait 5", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/ButtonPlay", shows[0]);
		Assert.DoesNotContain("Game [dfPanel]", shows[0]);
		// level 3 opens at its intro, then its Play shows the board's balls
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 3\"", shows[1]);
		Assert.Contains("Game/LevelIntro/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"30\"", shows[1]);
		Assert.DoesNotContain("Game/LevelIntro", shows[2]);
		Assert.Contains("ball:", shows[2]);
	}

	[Fact]
	public void PlayButtonClickBubblesToTheMapPanelAndTheFaderCoversAndUncovers()
	{
		// MapMenu/ButtonPlay has no handler of its own: DFMapEvents.OnClick on MapMenu gets it
		string output = HostRun.AtLevel(5).Run("wait 6", "click MapMenu/ButtonPlay", "show", "wait 3", "show");
		string[] shows = HostRun.Parts(output, "show");
		// the fader covers the screen; its callback changes the screen, and once uncovered it is gone
		Assert.Contains("PanelFader [dfPanel]", shows[0]);
		Assert.Contains("MapMenu [dfPanel]", shows[0]);
		Assert.DoesNotContain("PanelFader [dfPanel]", shows[1]);
		Assert.DoesNotContain("MapMenu [dfPanel]", shows[1]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 5\"", shows[1]);
	}

	[Fact]
	public void DragTurnsTheMap()
	{
		string[] shows = HostRun.Parts(HostRun.AtLevel(3).Run("wait 6", "show", "drag 240 300 240 500", "wait 2", "show"), "show");
		int before = int.Parse(HostRun.Checkpoint(shows[0], 2).Split(' ')[1]);
		int after = int.Parse(HostRun.Checkpoint(shows[1], 2).Split(' ')[1]);
		Assert.True(after > before + 100, before + " -> " + after);
	}

	[Fact]
	public void WithNoLivesOpeningALevelOffersLives()
	{
		string due = DateTime.UtcNow.AddHours(1).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string lives = HostRun.Json("{\"l\":0,\"i\":300,\"d\":\"" + due + "\",\"lvl\":3}");
		string output = HostRun.WithPrefs("\"PASSED_LEVEL\":2", "\"LIVES\":" + lives).Run("wait 6", "click MapMenu/ButtonPlay", "wait 2", "show");
		// at no lives, a notification is set for the next life
		Assert.Contains("call ScheduleLife livesExist = 0", output);
		Assert.Contains("\"You got one life!\"", output);
		string buy = HostRun.After(output, "show");
		Assert.Contains("Buy/WindowBuy/LabelTitle [dfLabel] \"3 Lives\"", buy);
		Assert.DoesNotContain("Game [dfPanel]", buy);
	}

	[Fact]
	public void EscapeOnTheMapOpensTheExitWindowNoClosesItYesQuitsWithTheDataCommitted()
	{
		HostRun run = HostRun.AtLevel(3);
		string output = run.Run("wait 6", "key Escape", "wait 1", "show", "click MapMenu/WindowExit/ButtonNo", "wait 1", "show",
			"key Escape", "wait 1", "click MapMenu/WindowExit/ButtonYes", "wait 1", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/WindowExit/LabelTitle [dfLabel] \"Quit the game?\"", shows[0]);
		Assert.DoesNotContain("MapMenu/WindowExit/LabelTitle", shows[1]);
		Assert.Contains("host: the program quit", output);
		Assert.Equal(2, shows.Length);
		// committed: the first-map mark of this run is in the stored file
		Assert.Contains("\"GA_FIRST_MAP\": 1", File.ReadAllText(run.prefsFile));
	}

	[Fact]
	public void FirstMoveTakesALifeThatGrowsBackByTheStoredTime()
	{
		HostRun run = HostRun.AtLevel(3);
		string moved = run.Run(HostRun.StartLevel, HostRun.Move(HostRun.Cell(8, 7, 4), HostRun.Cell(8, 4, 2)), "prefs LIVES");
		Assert.StartsWith("{\"l\":2,", HostRun.Pref(moved, "LIVES"));

		// left unfinished: on the next start the life grows back, with its time on the lives panel
		string later = run.Run("wait 3", "show", "prefs LIVES");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"2\"", later);
		Assert.Matches("MapMenu/PanelLives/LabelProgressLife \\[dfLabel\\] \"0[45]:[0-9][0-9]\"", later);
		Assert.Contains("\"i\":300", HostRun.Pref(later, "LIVES"));

		// once the stored time has passed, the next start credits it
		File.WriteAllText(run.prefsFile, Regex.Replace(File.ReadAllText(run.prefsFile), @"\d\d/\d\d/\d{4} \d\d:\d\d:\d\d", "01/01/2020 00:00:00"));
		string grown = run.Run("wait 3", "show", "prefs LIVES");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"3\"", grown);
		Assert.StartsWith("{\"l\":3,", HostRun.Pref(grown, "LIVES"));

		// a held life of a profile that grew one before (its interval kept, no life growing) waits its time too
		string held = HostRun.WithPrefs("\"PASSED_LEVEL\":2", "\"LIVES\":" + HostRun.Json("{\"l\":2,\"i\":300,\"d\":\"01/01/0001 00:00:00\",\"lvl\":3}"))
			.Run("wait 3", "show");
		Assert.Contains("MapMenu/PanelLives/LabelLives [dfLabel] \"2\"", held);
		Assert.Matches("MapMenu/PanelLives/LabelProgressLife \\[dfLabel\\] \"0[45]:[0-9][0-9]\"", held);
	}

	// In the background: the stored time passes while paused, and resuming credits the life.
	[Fact]
	public void LivesGrowBackWhileInTheBackground()
	{
		string due = DateTime.UtcNow.AddSeconds(15).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		string output = HostRun.WithPrefs("\"PASSED_LEVEL\":2", "\"LIVES\":" + HostRun.Json("{\"l\":2,\"i\":300,\"d\":\"" + due + "\",\"lvl\":3}"))
			.Run("wait 3", "prefs LIVES", "pause", "sleep 16", "resume", "prefs LIVES");
		string[] lives = HostRun.Parts(output, "prefs LIVES");
		Assert.StartsWith("{\"l\":2,", HostRun.Pref(lives[0], "LIVES").Replace(" ", ""));
		Assert.StartsWith("{\"l\":3,", HostRun.Pref(lives[1], "LIVES"));
	}

	// The gift's boosters, kept by Inventory and Backup, are still there after a restart.
	[Fact]
	public void DueRegularGiftGivesThreeBoostersKeptAcrossARestartAndTheNextIsScheduled()
	{
		HostRun run = HostRun.WithPrefs("\"PASSED_LEVEL\":2", "\"REGULAR_GIFTS\":" + HostRun.Json("{\"i\":1,\"t\":1600000000}"));
		string output = run.Run("wait 6", "show", "prefs INVENTORY", "prefs REGULAR_GIFTS", "key Escape", "wait 1", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("RegularGiftArrived/WindowRegularGiftArrived/LabelTitle [dfLabel] \"Hammer\"", shows[0]);
		Assert.Contains("\"Hammer\":3", HostRun.Pref(output, "INVENTORY"));
		Assert.StartsWith("{\"i\":2,", HostRun.Pref(output, "REGULAR_GIFTS"));
		Assert.Contains("\"You got a gift!\"", output);
		Assert.DoesNotContain("RegularGiftArrived", shows[1]);
		string next = run.Run("wait 3", "click MapMenu/ButtonPlay", "wait 3", "show");
		Assert.Contains("inventory_item(Clone)/LabelCount [dfLabel] \"3\"", HostRun.After(next, "show"));
	}

	[Fact]
	public void OptionsTogglesAreStoredAndAppliedAndEscapeClosesThem()
	{
		HostRun run = HostRun.AtLevel(3);
		string output = run.Run("wait 6", "click MapMenu/ButtonMenu", "wait 1", "click Options/WindowOptions/ButtonSound",
			"click Options/WindowOptions/ButtonMusic", "wait 1", "show", "prefs SOUND", "prefs MUSIC", "key Escape", "wait 1", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Options/WindowOptions/ButtonSound [dfButton] \"Sound: Off\"", shows[0]);
		Assert.Contains("Options/WindowOptions/ButtonMusic [dfButton] \"Music: Off\"", shows[0]);
		Assert.Equal("0", HostRun.Pref(output, "SOUND"));
		Assert.Equal("0", HostRun.Pref(output, "MUSIC"));
		Assert.DoesNotContain("Options", shows[1]);
		// the stored settings hold on the next start (in a game, Escape opens the options)
		string next = HostRun.After(run.Run(HostRun.StartLevel, "key Escape", "wait 1", "show"), "show");
		Assert.Contains("Options/WindowOptions/ButtonSound [dfButton] \"Sound: Off\"", next);
		Assert.Contains("Options/WindowOptions/ButtonMusic [dfButton] \"Music: Off\"", next);
	}

	[Fact]
	public void ThreeTapsTopLeftAndThePasswordFullSwitchOnTheFullVersion()
	{
		string output = HostRun.AtLevel(3).Run("wait 6", "tap 20 780", "tap 20 780", "tap 20 780", "wait 1", "show",
			"type TextboxPwd full", "wait 1", "show", "prefs FULL_V");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/PanelPwd/TextboxPwd [dfTextbox]", shows[0]);
		Assert.Equal("1", HostRun.Pref(output, "FULL_V"));
		Assert.Contains("MapMenu/PanelEdit/ButtonEdit", shows[1]);
		Assert.DoesNotContain("MapMenu/PanelPwd", shows[1]);
	}

	[Fact]
	public void KeypadCodeResetsTheMapProgressRubiesLivesAndGifts()
	{
		string output = HostRun.WithPrefs("\"PASSED_LEVEL\":2",
			"\"STARS\":" + HostRun.Json("{\"used_st\":0,\"free_st\":5}") + ",\"LIVES\":" + HostRun.Json("{\"l\":1,\"i\":300,\"d\":\"12/31/2099 00:00:00\",\"lvl\":3}")
			+ ",\"REGULAR_GIFTS\":" + HostRun.Json("{\"i\":3}"))
			.Run("wait 6", "tap 460 780", "tap 460 780", "tap 460 780", "wait 1", "show",
			"click MapMenu/PanelCode/dfButton#2", "click MapMenu/PanelCode/dfButton#5", "click MapMenu/PanelCode/dfButton#2",
			"click MapMenu/PanelCode/dfButton#5", "wait 2", "prefs PASSED_LEVEL", "prefs STARS", "prefs LIVES", "prefs REGULAR_GIFTS");
		Assert.Contains("MapMenu/PanelCode/dfButton [dfButton] \"4\"", HostRun.After(output, "show"));
		Assert.Equal("0", HostRun.Pref(output, "PASSED_LEVEL"));
		Assert.Equal("{\"used_st\":0,\"free_st\":0}", HostRun.Pref(output, "STARS"));
		Assert.StartsWith("{\"l\":3,", HostRun.Pref(output, "LIVES"));
		Assert.StartsWith("{\"i\":1,", HostRun.Pref(output, "REGULAR_GIFTS"));
	}
}
