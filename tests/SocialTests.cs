using System;
using System.IO;
using Xunit;

// Friends through the sign-in and Parse stand-ins, tutorials, the map's intro and ending: all from the
// program's start.
public class SocialTests
{
	const string ANN = "{\"id\":\"100\",\"name\":\"Ann Smith\",\"friends\":[{\"id\":\"200\",\"name\":\"Bob Lee\"}]}";
	const string BOB = "{\"id\":\"200\",\"name\":\"Bob Lee\",\"friends\":[{\"id\":\"100\",\"name\":\"Ann Smith\"}]}";

	// The tutorial level 1 (Resources/tut/LS/level_01.txt) played the right way from its level intro:
	// step 1 moves r2 c2 to r0 c2, step 2 shows the moves ("Continue", under the mask), then r5 c1 to r3 c6.
	static readonly string[] TUTORIAL = {
		"click Game/LevelIntro/ButtonPlay", "wait 5",
		"tap 191 352", "wait 0.5", "tap 191 254", "wait 9",
		"click ButtonTutorContinue", "wait 1",
		"tap 142 498", "wait 0.5", "tap 386 401", "wait 6",
	};

	// the map's three intro pages, each turned by "Continue" (a finger on it lands on the shield above)
	static readonly string[] INTRO = {
		"click ButtonTutorContinue", "wait 1", "click ButtonTutorContinue", "wait 1", "click ButtonTutorContinue", "wait 3",
	};

	static string Run(HostRun run, string store, params object[] commands)
	{
		run.environment["PARSE_STORE"] = store;
		return run.Run(commands);
	}

	// A data folder at map level `level` (0: a first start) where `user` (unless null) is the local user.
	static HostRun Player(string user, int level)
	{
		HostRun run = level > 0 ? HostRun.AtLevel(level) : new HostRun();
		if (user != null) {
			File.WriteAllText(Path.Combine(run.dataDir, "fb_user.json"), user);
		}
		return run;
	}

	static string Store()
	{
		return Path.Combine(Path.GetTempPath(), "game-test-store-" + Guid.NewGuid().ToString("N") + ".json");
	}

	[Fact]
	public void FirstStartIntroThenTutorialRefusesWrongTapsAndWins()
	{
		string output = new HostRun().Run("wait 3", "show", "click ButtonTutorContinue", "wait 1", "show",
			"click ButtonTutorContinue", "wait 1", "click ButtonTutorContinue", "wait 3",
			"click Game/LevelIntro/ButtonPlay", "wait 5",
			// wrong source: the ball at r0 c0 to the empty r3 c3
			"tap 94 254", "wait 0.5", "tap 240 401", "wait 2", "show",
			// right source, then a wrong target
			"tap 191 352", "wait 0.5", "tap 240 401", "wait 2", "show",
			"tap 191 254", "wait 9", "show",
			"click ButtonTutorContinue", "wait 1",
			"tap 142 498", "wait 0.5", "tap 386 401", "wait 6", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Equal(6, shows.Length);
		Assert.Contains("LabelTutorText [dfLabel] \"Welcome, hero!", shows[0]);
		// "Continue" turns the intro's page
		Assert.Contains("LabelTutorText [dfLabel] \"Line up balls of one colour", shows[1]);
		Assert.Contains("\"Move the ball to make a line of three\"", shows[2]);
		foreach (int i in new int[] { 2, 3 }) {
			Assert.Contains("r0 c0 ball:0", shows[i]);
			Assert.Contains("r2 c2 ball:0", shows[i]);
			Assert.DoesNotContain("r3 c3 ball", shows[i]);
			Assert.Contains("LabelScore0 [dfLabel] \"0/6\"", shows[i]);
		}
		// the line is made; the info step waits for a tap on the mask, which "Continue" (under it) gets
		Assert.Contains("LabelScore0 [dfLabel] \"3/6\"", shows[4]);
		Assert.Contains("\"This shows the moves you have left. Tap to go on\"", shows[4]);
		Assert.Contains("Game/PanelMask [dfPanel]", shows[4]);
		Assert.Contains("Game/PanelTutorText/ButtonTutorContinue [dfButton]", shows[4]);
		Assert.Contains("Game/PanelWin/LabelName [dfLabel] \"LEVEL 1\"", shows[5]);
	}

	[Fact]
	public void EndingShowsAfterThePlaylistsLastLevel()
	{
		string output = HostRun.AtLevel(9).Run("wait 3", "show", "click MapMenu/ButtonPlay", "wait 1", "show",
			"click PanelIntroShield", "wait 1", "show", "click PanelIntroShield", "wait 2", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.DoesNotContain("PanelIntroShield", shows[0]);
		Assert.Contains("\"You have freed the whole forest!\"", shows[1]);
		Assert.Contains("\"Thank you for playing. More levels are coming soon.\"", shows[2]);
		Assert.DoesNotContain("PanelIntroShield", shows[3]);
	}

	[Fact]
	public void TwoPlayersSeeEachOthersProgressAndScoreOnTheWinPanel()
	{
		string store = Store();
		// the intro's shield covers the map's Friends: the login is after the intro (the level intro's Map, then Play)
		object[] login = { "wait 3", INTRO, "click Game/LevelIntro/ButtonMap", "wait 3", "click MapMenu/ButtonFB", "wait 2", "show",
			"click Friends/WindowFriends/ButtonCancel", "wait 1", "click MapMenu/ButtonPlay", "wait 3" };
		string annOut = Run(Player(ANN, 0), store, login, TUTORIAL, "show");
		Assert.Contains("Game/PanelWin/LevelScoresView", HostRun.After(annOut, "show"));
		string bobOut = Run(Player(BOB, 0), store, login, TUTORIAL, "show");
		string[] shows = HostRun.Parts(bobOut, "show");
		// Bob's friends: Ann at level 2 with 2 stars
		int ann = shows[0].IndexOf("\"Ann\"");
		Assert.True(ann > 0, shows[0]);
		Assert.Contains("LabelLevel [dfLabel] \"2\"", shows[0].Substring(ann));
		Assert.Contains("LabelStars [dfLabel] \"2\"", shows[0].Substring(ann));
		// Ann's score for level 1 on Bob's win panel
		string win = shows[1];
		int scores = win.IndexOf("Game/PanelWin/LevelScoresView");
		Assert.True(scores > 0, win);
		Assert.Contains("LabelFirstName [dfLabel] \"Ann\"", win.Substring(scores));
		Assert.Contains("LabelFirstName [dfLabel] \"Bob\"", win.Substring(scores));
		File.Delete(store);
	}

	// SocialUpdater's 11th pass (300 s) sends a score left pending while logged out, once a save of this
	// session went through (DBParse's "score updated" flag): win logged in, log out, reset the map
	// (code 1414, score 0 pending), log in again.
	[Fact]
	public void ScorePendingWhileLoggedOutIsSentAgainAfterLogin()
	{
		string store = Store();
		string[] login = { "click MapMenu/ButtonFB", "wait 2", "click Friends/WindowFriends/ButtonCancel", "wait 1" };
		string output = Run(Player(ANN, 0), store, "wait 3", INTRO, "click Game/LevelIntro/ButtonMap", "wait 3", login, "click MapMenu/ButtonPlay", "wait 3", TUTORIAL,
			"click Game/PanelWin/ButtonMap", "wait 3", "click MapMenu/ButtonMenu", "wait 1", "click Options/WindowOptions/ButtonFB", "key Escape", "wait 1",
			"tap 460 780", "tap 460 780", "tap 460 780", "wait 1", "click MapMenu/PanelCode/dfButton#2", "click MapMenu/PanelCode/dfButton#5",
			"click MapMenu/PanelCode/dfButton#2", "click MapMenu/PanelCode/dfButton#5", "wait 2",
			login, "prefs FB_LEVEL_FOR_UPDATE", "wait 270", "prefs FB_LEVEL_FOR_UPDATE");
		string[] parts = output.Split("> prefs FB_LEVEL_FOR_UPDATE");
		Assert.Contains("DBParse.SaveLevel OK: 100, 1, ", parts[0]);
		Assert.Contains("FB_LEVEL_FOR_UPDATE: 0", parts[1]);
		Assert.Contains("DBParse.SaveLevel OK: 100, 0, 0", HostRun.After(output, "wait 270"));
		Assert.Contains("FB_LEVEL_FOR_UPDATE: -1", parts[2]);
		Assert.Contains("\"lvl\":0,", File.ReadAllText(store));
		File.Delete(store);
	}

	[Fact]
	public void OptionsShowTheLoginErrorWithoutALocalUserAndLogOut()
	{
		string[] connect = { "wait 3", "click MapMenu/ButtonMenu", "wait 1", "click Options/WindowOptions/ButtonFB", "wait 1", "show" };
		string none = Run(Player(null, 2), Store(), connect);
		Assert.Contains("Options/WindowOptions/LabelFBError [dfLabel]", HostRun.After(none, "show"));
		Assert.Contains("ButtonFB [dfButton] \"Connect\"", HostRun.After(none, "show"));

		string store = Store();
		string output = Run(Player(ANN, 2), store, connect, "click Options/WindowOptions/ButtonFB", "wait 1", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("ButtonFB [dfButton] \"Disconnect\"", shows[0]);
		Assert.DoesNotContain("LabelFBError", shows[0]);
		Assert.Contains("ButtonFB [dfButton] \"Connect\"", shows[1]);
		File.Delete(store);
	}
}
