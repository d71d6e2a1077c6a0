using System.Text.RegularExpressions;
using Xunit;

// Each kind of level played from the map to its end, from a saved game (DATA_MAP) that the map
// resumes: Plates, Figures, Terminator and a Lines Survival game won, a full board lost, the
// moves rule, Next, leaving for the map and resuming.
public class KindsTests
{
	// Level 4 (Lines, Plates: 3 plates), 2 picked: a line over the last plate wins; Next opens
	// level 5 (Figures) at its intro.
	[Fact]
	public void PlatesWonByALineOverTheLastPlateThenNextOpensTheNextLevel()
	{
		string balls = HostRun.Balls("........", "......1.", "........", "..00....", "........", "........", "........", "0.......");
		HostRun run = HostRun.AtLevel(4, 0, null, HostRun.Game("level_04", "Lines", "Plates", balls, "\"em\":0",
			"\"cells\":{\"c\":[{\"r\":1,\"c\":1,\"t\":1,\"dir\":\"Right\"},{\"r\":1,\"c\":2,\"t\":1,\"dir\":\"Right\"},"
			+ "{\"r\":1,\"c\":3,\"t\":1,\"dir\":\"Right\"},{\"r\":4,\"c\":4,\"p\":1}]},\"p\":10,\"pa\":10,\"pp\":2"));
		string output = run.Run(HostRun.Resume, "show", HostRun.Move(HostRun.Cell(8, 0, 0), HostRun.Cell(8, 4, 4)),
			"show", "prefs PASSED_LEVEL", "click Game/PanelWin/ButtonNext", "wait 4", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Equal("2/3", HostRun.Text(shows[0], "Game/PanelScore/LabelScore0"));
		Assert.DoesNotContain("Game/LevelIntro", shows[0]);
		Assert.Equal("3/3", HostRun.Text(shows[1], "Game/PanelScore/LabelScore0"));
		// a 3-ball line costs no move
		Assert.Equal("10", HostRun.Text(shows[1], "Game/LabelAttempts"));
		Assert.Contains("PASSED_LEVEL: 4", output);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 5\"", shows[2]);
		Assert.Equal("0/2", HostRun.Text(shows[2], "Game/PanelScore/LabelScore0"));
	}

	// Level 5 (Shapes, Figures: 2 figures), 1 formed, the figure I4 shown: a fourth ball in the row
	// forms it and wins; 4 balls with chain 3 refund a move above the attempts (the shield +1).
	[Fact]
	public void FiguresWonWhenTheShownFigureIsFormed()
	{
		string balls = HostRun.Balls("........", "........", "........", ".111....", "........", "......0.", "........", "1.......");
		HostRun run = HostRun.AtLevel(5, 0, null, HostRun.Game("level_05", "Shapes", "Figures", balls, "\"em\":0",
			"\"cells\":{\"c\":[{\"r\":6,\"c\":4,\"t\":1,\"dir\":\"Left\"},{\"r\":6,\"c\":5,\"t\":1,\"dir\":\"Left\"}]},"
			+ "\"p\":10,\"pa\":10,\"pf\":1,\"fm\":\"I4_0_0\""));
		string output = run.Run(HostRun.Resume, "show", HostRun.Move(HostRun.Cell(8, 0, 0), HostRun.Cell(8, 4, 4)), "show", "prefs PASSED_LEVEL");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Equal("1/2", HostRun.Text(shows[0], "Game/PanelScore/LabelScore0"));
		Assert.Equal(4, Regex.Matches(shows[0], "Game/figure_view\\(Clone\\)/dfSprite").Count);
		Assert.Equal("2/2", HostRun.Text(shows[1], "Game/PanelScore/LabelScore0"));
		Assert.Equal("+1", HostRun.Text(shows[1], "Game/PanelShield/LabelShield"));
		Assert.Contains("Game/PanelWin/ButtonNext", shows[1]);
		Assert.Contains("PASSED_LEVEL: 5", output);
	}

	// Level 3 (Lines, Terminator: 4 monsters), all emitted, one left on the board: a line next to
	// it catches it and wins. The win opens the Bomb (InventoriesByLevel 3=Hammer,Bomb) with 3;
	// the Hammer, open since level 1, gets none.
	[Fact]
	public void TerminatorWonWhenTheLastMonsterIsCaughtAndItsNewBoosterGiven()
	{
		string balls = HostRun.Balls("........", "...M....", ".00.....", "........", "........", "......1.", "........", "......0.");
		HostRun run = HostRun.AtLevel(3, 0, null, HostRun.Game("level_03", "Lines", "Terminator", balls, "\"em\":4", "\"p\":10,\"pa\":10"));
		string output = run.Run(HostRun.Resume, "show", HostRun.Move(HostRun.Cell(8, 0, 6), HostRun.Cell(8, 5, 3)),
			"show", "prefs PASSED_LEVEL", "prefs INVENTORY");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Board/cell(Clone) r6 c3 Monster1:", shows[0]);
		Assert.Equal("3/4", HostRun.Text(shows[0], "Game/PanelScore/LabelScore0"));
		Assert.Equal("4/4", HostRun.Text(shows[1], "Game/PanelScore/LabelScore0"));
		Assert.DoesNotContain("Monster1", shows[1]);
		Assert.Contains("Game/PanelWin/ButtonNext", shows[1]);
		Assert.Contains("PASSED_LEVEL: 3", output);
		string inventory = HostRun.After(output, "prefs INVENTORY");
		Assert.Equal(3, HostRun.Stock(inventory, "Bomb"));
		Assert.Equal(0, HostRun.Stock(inventory, "Hammer"));
	}

	// Level 1 (Lines, Survival) resumed from a saved game, without its tutorial. A move making no line
	// costs a move and lets the opponent add 2 balls; quitting keeps the game and the life the first
	// move took. On the next start a 4-ball line wins (the shield +1) and gives that run's life back.
	[Fact]
	public void LinesSurvivalResumedAfterQuitAndWonWithALine()
	{
		string balls = HostRun.Balls("......1", ".......", ".......", "00.0...", ".......", ".......", "......0");
		HostRun run = HostRun.AtLevel(2, 0, null, HostRun.Game("level_01", "Lines", "Survival", balls, "\"em\":0",
			"\"p\":5,\"pa\":5,\"s\":[0,0,0,0,0,0,0],\"cs\":2"));
		string first = run.Run("wait 6", "tap 290 309", "wait 3", "show", HostRun.Move(HostRun.Cell(7, 6, 6), HostRun.Cell(7, 6, 5)),
			"show", "prefs LIVES");
		string[] shows = HostRun.Parts(first, "show");
		Assert.DoesNotContain("Game/LevelIntro", shows[0]);
		Assert.Equal("2/6", HostRun.Text(shows[0], "Game/PanelScore/LabelScore0"));
		Assert.Equal("5", HostRun.Text(shows[0], "Game/LabelAttempts"));
		Assert.Equal("4", HostRun.Text(shows[1], "Game/LabelAttempts"));
		Assert.Contains("Board/cell(Clone) r6 c5 ball:1", shows[1]);
		Assert.Equal(Regex.Matches(shows[0], " ball:").Count + 2, Regex.Matches(shows[1], " ball:").Count);
		Assert.Contains("\"l\":2,", HostRun.After(first, "prefs LIVES"));

		string second = run.Run("wait 6", "tap 290 309", "wait 3", "show", HostRun.Move(HostRun.Cell(7, 0, 6), HostRun.Cell(7, 3, 2)),
			"prefs LIVES", "show", "prefs LIVES", "prefs DATA_MAP");
		shows = HostRun.Parts(second, "show");
		Assert.Equal("4", HostRun.Text(shows[0], "Game/LabelAttempts"));
		Assert.Contains("Board/cell(Clone) r6 c5 ball:1", shows[0]);
		Assert.Equal("6/6", HostRun.Text(shows[1], "Game/PanelScore/LabelScore0"));
		Assert.Equal("+1", HostRun.Text(shows[1], "Game/PanelShield/LabelShield"));
		Assert.Contains("Game/PanelWin/LabelName [dfLabel] \"LEVEL 1\"", shows[1]);
		Assert.Contains("\"l\":2,", HostRun.After(second, "prefs LIVES"));
		Assert.Contains("DATA_MAP: (none)", second);
	}

	// Full version, level 1 with 2 free cells and no line anywhere: Back leaves for the map, the map
	// resumes the same board, and a move there lets the opponent fill the board: out of space.
	[Fact]
	public void FullBoardLostOutOfSpaceAfterLeavingForTheMapAndResuming()
	{
		string balls = HostRun.Balls("20012.1", "2211201", "0010120", "1021220", "1220012", "0102121", ".120012");
		HostRun run = HostRun.AtLevel(2, 1, null, HostRun.Game("level_01", "Lines", "Survival", balls, "\"em\":0",
			"\"p\":5,\"pa\":5,\"s\":[0,0,0,0,0,0,0],\"cs\":2"));
		string output = run.Run("wait 6", "tap 290 309", "wait 3", "click Game/PanelBottomBar/PanelButtons/ButtonBack", "wait 3",
			"show", "prefs DATA_MAP", "tap 290 309", "wait 3", "show", HostRun.Move(HostRun.Cell(7, 6, 6), HostRun.Cell(7, 6, 5)), "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/ButtonPlay", shows[0]);
		Assert.DoesNotContain("Game [dfPanel]", shows[0]);
		Assert.Contains("level_01", HostRun.After(output, "prefs DATA_MAP"));
		Assert.Equal(47, Regex.Matches(shows[1], " ball:").Count);
		Assert.Contains("Game/PanelLoose/WindowLoose/LabelReason [dfLabel] \"OUT OF SPACE\"", shows[2]);
		Assert.Contains("Game/PanelLoose/WindowLoose/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"4\"", shows[2]);
		Assert.Equal(49, Regex.Matches(shows[2], " ball:").Count);
	}
}
