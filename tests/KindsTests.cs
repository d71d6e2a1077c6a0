using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Each kind of level played from the map to its end, from a saved game (DATA_MAP) that the map
// resumes: Plates, Figures, Terminator and a Lines Survival game won, a full board lost, the
// moves rule, Next, leaving for the map and resuming.
public class KindsTests
{
	// A data folder with `passed` levels passed and a saved map game. `rows` is the board, top row
	// first: '.' empty, a digit a ball of that colour, 'M' a Monster1.
	static HostRun Saved(int passed, int full, string level, string type, string kind, string[] rows, int emitted, string more)
	{
		StringBuilder balls = new StringBuilder();
		for (int i = 0; i < rows.Length; i++) {
			int r = rows.Length - 1 - i;
			for (int c = 0; c < rows[i].Length; c++) {
				char ch = rows[i][c];
				if (ch == '.') {
					continue;
				}
				balls.Append(balls.Length > 0 ? "," : "").Append("{\"r\":" + r + ",\"c\":" + c + ",\"ct\":");
				balls.Append(ch == 'M' ? "-1,\"at\":\"Monster1\"}" : ch + "}");
			}
		}
		string game = "{\"group\":1,\"name\":\"" + level + "\",\"type\":\"" + type + "\",\"kind\":\"" + kind
			+ "\",\"balls\":{\"b\":[" + balls + "],\"em\":" + emitted + "}," + more + "}";
		HostRun run = new HostRun();
		JsonObject prefs = new JsonObject {
			["ints"] = new JsonObject { ["PASSED_LEVEL"] = passed, ["FULL_V"] = full },
			["strings"] = new JsonObject { ["DATA_MAP"] = game },
		};
		File.WriteAllText(Path.Combine(run.dataDir, "playerprefs.json"), prefs.ToJsonString());
		return run;
	}

	// Screen points of the cells: an 8x8 board, and a 7x7 one.
	static string Cell8(int r, int c)
	{
		return (84 + (int)Math.Round(44.6 * c)) + " " + (229 + (int)Math.Round(44.6 * r));
	}

	static string Cell7(int r, int c)
	{
		return (106 + (int)Math.Round(44.7 * c)) + " " + (251 + (int)Math.Round(44.7 * r));
	}

	static string[] Move(string from, string to)
	{
		return new string[] { "tap " + from, "wait 0.6", "tap " + to, "wait 4" };
	}

	static string[] Cmds(params object[] parts)
	{
		List<string> all = new List<string>();
		foreach (object part in parts) {
			if (part is string[]) {
				all.AddRange((string[])part);
			} else {
				all.Add((string)part);
			}
		}
		return all.ToArray();
	}

	static string[] Shows(string output)
	{
		return output.Split("> show");
	}

	// Level 4 (Lines, Plates: 3 plates), 2 picked: a line over the last plate wins; the best score
	// is stored and Next opens level 5 (Figures) at its intro.
	[Fact]
	public void PlatesWonByALineOverTheLastPlateThenNextOpensTheNextLevel()
	{
		string[] rows = {
			"........", "......1.", "........", "..00....", "........", "........", "........", "0.......",
		};
		HostRun run = Saved(3, 0, "level_04", "Lines", "Plates", rows, 0,
			"\"cells\":{\"c\":[{\"r\":1,\"c\":1,\"t\":1,\"dir\":\"Right\"},{\"r\":1,\"c\":2,\"t\":1,\"dir\":\"Right\"},"
			+ "{\"r\":1,\"c\":3,\"t\":1,\"dir\":\"Right\"},{\"r\":4,\"c\":4,\"p\":1}]},\"p\":10,\"pa\":10,\"pp\":2");
		string output = run.Run(Cmds("wait 3", "click MapMenu/ButtonPlay", "wait 3", "show", Move(Cell8(0, 0), Cell8(4, 4)),
			"show", "prefs PASSED_LEVEL", "prefs LEVELS_SCORES", "click Game/PanelWin/ButtonNext", "wait 4", "show"));
		string[] shows = Shows(output);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"2/3\"", shows[1]);
		Assert.DoesNotContain("Game/LevelIntro", shows[1]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"3/3\"", shows[2]);
		// a 3-ball line costs no move
		Assert.Contains("Game/LabelAttempts [dfLabel] \"10\"", shows[2]);
		string score = Regex.Match(shows[2], "PanelWin/PanelScore/LabelScore \\[dfLabel\\] \"(\\d+)\"").Groups[1].Value;
		Assert.True(int.Parse(score) > 0);
		Assert.Contains("PASSED_LEVEL: 4", output);
		Assert.Contains("{\"n\":4,\"sc\":" + score + ",", HostRun.After(output, "prefs LEVELS_SCORES"));
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 5\"", shows[3]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"0/2\"", shows[3]);
	}

	// Level 5 (Shapes, Figures: 2 figures), 1 formed, the figure I4 shown: a fourth ball in the row
	// forms it and wins; 4 balls with chain 3 refund a move above the attempts (the shield +1).
	[Fact]
	public void FiguresWonWhenTheShownFigureIsFormed()
	{
		string[] rows = {
			"........", "........", "........", ".111....", "........", "......0.", "........", "1.......",
		};
		HostRun run = Saved(4, 0, "level_05", "Shapes", "Figures", rows, 0,
			"\"cells\":{\"c\":[{\"r\":6,\"c\":4,\"t\":1,\"dir\":\"Left\"},{\"r\":6,\"c\":5,\"t\":1,\"dir\":\"Left\"}]},"
			+ "\"p\":10,\"pa\":10,\"pf\":1,\"fm\":\"I4_0_0\"");
		string output = run.Run(Cmds("wait 3", "click MapMenu/ButtonPlay", "wait 3", "show", Move(Cell8(0, 0), Cell8(4, 4)),
			"show", "prefs PASSED_LEVEL"));
		string[] shows = Shows(output);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"1/2\"", shows[1]);
		Assert.Equal(4, Regex.Matches(shows[1], "Game/figure_view\\(Clone\\)/dfSprite").Count);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"2/2\"", shows[2]);
		Assert.Contains("Game/PanelShield/LabelShield [dfLabel] \"+1\"", shows[2]);
		Assert.Contains("Game/PanelWin/ButtonNext", shows[2]);
		Assert.Contains("PASSED_LEVEL: 5", output);
	}

	// Level 3 (Lines, Terminator: 4 monsters), all emitted, one left on the board: a line next to
	// it catches it and wins.
	[Fact]
	public void TerminatorWonWhenTheLastMonsterIsCaught()
	{
		string[] rows = {
			"........", "...M....", ".00.....", "........", "........", "......1.", "........", "......0.",
		};
		HostRun run = Saved(2, 0, "level_03", "Lines", "Terminator", rows, 4, "\"p\":10,\"pa\":10");
		string output = run.Run(Cmds("wait 3", "click MapMenu/ButtonPlay", "wait 3", "show", Move(Cell8(0, 6), Cell8(5, 3)),
			"show", "prefs PASSED_LEVEL"));
		string[] shows = Shows(output);
		Assert.Contains("Board/cell(Clone) r6 c3 Monster1:", shows[1]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"3/4\"", shows[1]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"4/4\"", shows[2]);
		Assert.DoesNotContain("Monster1", shows[2]);
		Assert.Contains("Game/PanelWin/ButtonNext", shows[2]);
		Assert.Contains("PASSED_LEVEL: 3", output);
	}

	// Level 1 (Lines, Survival, 6 balls to collect) replayed from the map from a saved game, which is
	// played without its tutorial. Run 1: a move making no line costs a move and the opponent adds
	// 2 balls; quitting keeps the game and the life taken by the first move. Run 2 resumes it; its
	// first move takes a life again (the game holds one per run), a 4-ball line wins (moves +1,
	// the shield) and the win gives that life back.
	[Fact]
	public void LinesSurvivalResumedAfterQuitAndWonWithALine()
	{
		string[] rows = { "......1", ".......", ".......", "00.0...", ".......", ".......", "......0" };
		HostRun run = Saved(1, 0, "level_01", "Lines", "Survival", rows, 0, "\"p\":5,\"pa\":5,\"s\":[0,0,0,0,0,0,0],\"cs\":2");
		string first = run.Run(Cmds("wait 6", "tap 290 309", "wait 3", "show", Move(Cell7(6, 6), Cell7(6, 5)),
			"show", "prefs LIVES"));
		string[] shows = Shows(first);
		Assert.DoesNotContain("Game/LevelIntro", shows[1]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"2/6\"", shows[1]);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"5\"", shows[1]);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"4\"", shows[2]);
		Assert.Contains("Board/cell(Clone) r6 c5 ball:1", shows[2]);
		Assert.Equal(Regex.Matches(shows[1], " ball:").Count + 2, Regex.Matches(shows[2], " ball:").Count);
		Assert.Contains("\"l\":2,", HostRun.After(first, "prefs LIVES"));

		string second = run.Run(Cmds("wait 6", "tap 290 309", "wait 3", "show", Move(Cell7(0, 6), Cell7(3, 2)),
			"prefs LIVES", "show", "prefs LIVES", "prefs DATA_MAP"));
		shows = Shows(second);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"4\"", shows[1]);
		Assert.Contains("Board/cell(Clone) r6 c5 ball:1", shows[1]);
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"6/6\"", shows[2]);
		Assert.Contains("Game/PanelShield/LabelShield [dfLabel] \"+1\"", shows[2]);
		Assert.Contains("Game/PanelWin/LabelName [dfLabel] \"LEVEL 1\"", shows[2]);
		Assert.Contains("\"l\":2,", HostRun.After(second, "prefs LIVES"));
		Assert.Contains("DATA_MAP: (none)", second);
	}

	// Full version, level 1 with 2 free cells and no line anywhere: Back leaves for the map, the map
	// resumes the same board, and a move there lets the opponent fill the board: out of space.
	[Fact]
	public void FullBoardLostOutOfSpaceAfterLeavingForTheMapAndResuming()
	{
		string[] rows = {
			"20012.1", "2211201", "0010120", "1021220", "1220012", "0102121", ".120012",
		};
		HostRun run = Saved(1, 1, "level_01", "Lines", "Survival", rows, 0, "\"p\":5,\"pa\":5,\"s\":[0,0,0,0,0,0,0],\"cs\":2");
		string output = run.Run(Cmds("wait 6", "tap 290 309", "wait 3", "click Game/PanelBottomBar/PanelButtons/ButtonBack", "wait 3",
			"show", "prefs DATA_MAP", "tap 290 309", "wait 3", "show", Move(Cell7(6, 6), Cell7(6, 5)), "show"));
		string[] shows = Shows(output);
		Assert.Contains("MapMenu/ButtonPlay", shows[1]);
		Assert.DoesNotContain("Game [dfPanel]", shows[1]);
		Assert.Contains("level_01", HostRun.After(output, "prefs DATA_MAP"));
		Assert.Equal(47, Regex.Matches(shows[2], " ball:").Count);
		Assert.Contains("Game/PanelLoose/WindowLoose/LabelReason [dfLabel] \"OUT OF SPACE\"", shows[3]);
		Assert.Contains("Game/PanelLoose/WindowLoose/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"4\"", shows[3]);
		Assert.Equal(49, Regex.Matches(shows[3], " ball:").Count);
	}
}
