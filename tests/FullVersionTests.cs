/*
 * End-to-end tests of the full version. Most of them start the program in its own process through
 * HostRun, with PlayerPrefs that set FULL_V to 1, then type clicks, taps and waits and read what
 * the echoed show and prefs commands printed. One test first writes edited level files into the
 * run's data folder. The last test runs in-process: it saves a BoardData through a BoardDataFile
 * that points at a temporary folder, loads it back with a fresh one, and compares the two field by
 * field.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The full ("developer") version: main menu, level lists, shop, help mode, the level editor,
// and the level text round trip.
public class FullVersionTests
{
	// The full version past level 1, whose first start shows the map's intro over the map.
	const string FULL = "\"FULL_V\":1,\"PASSED_LEVEL\":1";

	/// <summary>
	/// Only the ints are set, so there is no inventory and no saved game.
	/// </summary>
	static HostRun FullRun()
	{
		return HostRun.WithPrefs(FULL, "");
	}

	/// <summary>
	/// From the map, the full version's ButtonEdit leads to the main menu, and ButtonLinesMonsters
	/// opens the Lines Terminator level list. The leading wait gives the first scenes time to load.
	/// </summary>
	static readonly string[] s_toLevelList = {
		"wait 3", "click MapMenu/PanelEdit/ButtonEdit", "wait 1", "click ButtonLinesMonsters", "wait 1"
	};

	// The list's level_07 is played, left for the list and, some seconds later, another level is chosen: an
	// editable copy of level 1 whose tutorial (the first step of level 1's) ends on a line, so the tutorial's
	// hit series hands on to free play, where the next line wins.
	[Fact]
	public void MainMenuLevelListPlaysTheChosenLevel()
	{
		HostRun run = FullRun();
		// Editable levels live under the data folder's ColorLines, in bd and tut subfolders for
		// LS.
		string editable = Path.Combine(run.dataDir, "ColorLines");
		Directory.CreateDirectory(Path.Combine(editable, "bd", "LS"));
		Directory.CreateDirectory(Path.Combine(editable, "tut", "LS"));
		File.Copy(Path.Combine(Engine.resourcesDir, "bd", "LS", "level_01.txt"), Path.Combine(editable, "bd", "LS", "level_01.txt"));
		string[] tutorial = File.ReadAllLines(Path.Combine(Engine.resourcesDir, "tut", "LS", "level_01.txt"));
		File.WriteAllText(Path.Combine(editable, "tut", "LS", "level_01.txt"), string.Join("\n", tutorial, 0, 4).TrimEnd(',') + "]}");
		// The show commands split the run: shows[0] is the level list, shows[1] is level_07's
		// intro, and shows[2] comes after the editable list's item 0 has been played through its
		// taps.
		string output = run.Run(s_toLevelList, "show", "select ListboxMainLevels level_07", "wait 3", "show",
			"click Game/LevelIntro/ButtonPlay", "wait 3", "click Game/PanelBottomBar/PanelButtons/ButtonBack", "wait 10",
			"click LevelsMenu/ButtonMainMenu", "wait 1", "click ButtonLinesCollect", "wait 1", "click CheckboxEditableLevels",
			"select ListboxEditableLevels 0", "wait 3", "click Game/LevelIntro/ButtonPlay", "wait 5",
			"tap 191 352", "wait 0.5", "tap 191 254", "wait 9", "tap 142 498", "wait 0.5", "tap 386 401", "wait 6", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("LevelsMenu/LabelGameType [dfLabel] \"Lines Terminator\"", shows[0]);
		Assert.Contains("\"level_03 | level_07\"", shows[0]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 7\"", shows[1]);
		// A cell at r8 c8 means level_07's board has at least nine rows and columns.
		Assert.Contains("Board/cell(Clone) r8 c8", shows[1]);
		Assert.Contains("Game/PanelWin/LabelName [dfLabel] \"LEVEL 1\"", shows[2]);
		// Checked over the whole output, including the ten seconds spent back on the list after
		// leaving level_07.
		Assert.DoesNotContain("NullReferenceException", output);
	}

	// The main menu's buttons and checkboxes, their stored effects, then Demo: back to the player
	// version's map, where the opened map levels let level 5 start although none is passed.
	[Fact]
	public void MainMenuButtonsStoreTheirEffectsAndDemoOpensThePlayerMap()
	{
		// PASSED_LEVEL and PASSED_EDIT_LEVEL start above zero, so their reset buttons show up as
		// changes to 0.
		HostRun run = HostRun.WithPrefs("\"FULL_V\":1,\"PASSED_LEVEL\":2,\"PASSED_EDIT_LEVEL\":3", "");
		string output = run.Run("wait 3", "click MapMenu/PanelEdit/ButtonEdit", "wait 1",
			"click MainMenu/ButtonAll10Shop", "prefs INVENTORY", "click MainMenu/ButtonEmptyShop", "click MainMenu/ButtonNoLives", "prefs LIVES",
			"click MainMenu/CheckboxStrictFigures", "click MainMenu/CheckboxEarlyTutorialPath", "click MainMenu/ButtonResetEditorMap",
			"click MainMenu/ButtonResetNormalMap", "click MainMenu/CheckboxOpenedMapLevels", "click MainMenu/ButtonDemo", "wait 3",
			"prefs INVENTORY", "prefs STRICT_FIGURES", "prefs EARLY_TUT_PATH", "prefs PASSED_EDIT_LEVEL", "prefs PASSED_LEVEL", "prefs FULL_V",
			"show", "tap 290 560", "wait 3", "show");
		// The first INVENTORY is read right after ButtonAll10Shop. The second is read after
		// ButtonEmptyShop and Demo, so it must show the zeros that were kept.
		string[] inventory = HostRun.Parts(output, "prefs INVENTORY");
		Assert.Contains("\"Hammer\":10,\"Bomb\":10,", inventory[0]);
		Assert.Contains("\"Hammer\":0,\"Bomb\":0,", inventory[1]);
		Assert.Contains("LIVES: {\"l\":0,", output);
		// The checkboxes give STRICT_FIGURES 1 and EARLY_TUT_PATH 0, the two resets zero the
		// passed levels, and Demo leaves FULL_V at 0.
		foreach (string stored in new string[] { "STRICT_FIGURES: 1", "EARLY_TUT_PATH: 0", "PASSED_EDIT_LEVEL: 0", "PASSED_LEVEL: 0", "FULL_V: 0" }) {
			Assert.Contains(stored, output);
		}
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/ButtonPlay", shows[0]);
		Assert.DoesNotContain("PanelEdit", shows[0]);
		// The later "tap 290 560" is this checkpoint's screen point, which is why level 5's intro
		// follows.
		Assert.Contains("point_5/checkpoint_collider(Clone) level 5 290 560", shows[0]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 5\"", shows[1]);
	}

	// A saved list game (Lines Terminator, level_03, one monster left) resumes from its type button,
	// is won, and Next goes down the list to level_07.
	[Fact]
	public void SavedListGameResumesAndWinNextGoesDownTheList()
	{
		// Rows are given top first on an 8-row board, so ".00....." (i = 2) puts colour 0 at r5 c1
		// and r5 c2, and the last row puts colour 0 at r0 c6. The move below takes that ball from
		// r0 c6 to r5 c3, which makes three in a row next to the monster at r6 c3.
		string balls = HostRun.Balls("........", "...M....", ".00.....", "........", "........", "......1.", "........", "......0.");
		string game = HostRun.Game("level_03", "Lines", "Terminator", balls, "\"em\":4", "\"p\":10,\"pa\":10");
		// The game is stored as a JSON string under DATA_LT, which resumes when the level list's
		// button is clicked.
		string output = HostRun.WithPrefs(FULL, "\"DATA_LT\":" + HostRun.Json(game)).Run(s_toLevelList, "wait 2", "show",
			HostRun.Move(HostRun.Cell(8, 0, 6), HostRun.Cell(8, 5, 3)), "click Game/PanelWin/ButtonNext", "wait 3", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Game/PanelScore/LabelScore0 [dfLabel] \"3/4\"", shows[0]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 7\"", shows[1]);
		// No line from the host itself, such as its "nothing to touch" for a control it can't
		// find.
		Assert.DoesNotContain("host: ", output);
	}

	[Fact]
	public void ShopChangesBoostersAndHelpModeDescribesThem()
	{
		// The shop is reached from a running level, and the two clicks on the same third button
		// add Bomb twice.
		string output = FullRun().Run(s_toLevelList, "select ListboxMainLevels level_03", "wait 3",
			"click Game/LevelIntro/ButtonPlay", "wait 5",
			"click Game/PanelBottomBar/PanelButtons/ButtonShop", "wait 2",
			"click Shop/ScrollPanel/dfPanel/dfButton#3", "click Shop/ScrollPanel/dfPanel/dfButton#3",
			"prefs INVENTORY", "click Shop/ButtonPlay", "wait 2",
			"click Game/PanelBottomBar/PanelButtons/ButtonPlay", "wait 1",
			HostRun.BarItem(2), "wait 1", "show");
		// the third button is Bomb's +1 (Hammer +1, Hammer 0, Bomb +1); the bar puts Bomb (2) before Hammer (1)
		Assert.Contains("\"Bomb\":2", HostRun.After(output, "prefs INVENTORY"));
		string show = HostRun.After(output, "show");
		// After Shop's Play and the bottom bar's Play, the bar's second item gives the help text
		// of the booster it holds.
		Assert.Contains("Game/PanelBottomBar/LabelInfo [dfLabel] \"Click on some item to get help\"", show);
		Assert.Contains("Game/LabelHelp [dfLabel] \"Smash one ball\"", show);
	}

	[Fact]
	public void EditorMakesPaintsAndSavesALevelThatPlays()
	{
		HostRun run = FullRun();
		// Each tool is clicked again before the next one is chosen, so the earlier tool is put
		// down first.
		string output = run.Run(s_toLevelList, "click ButtonEditor", "wait 1",
			// rows 6, cols 5 (the first "9" is the rows box), then Create
			"gui 9", "gui 6", "gui 9", "gui 5", "gui Create", "wait 1", "type new level_a",
			// top row (row 5): hole, monster spawn point, direction, locking
			"tap 136 631",
			"gui tool_hole", "gui tool_spawn_monsters", "tap 188 631",
			"gui tool_spawn_monsters", "gui tool_direction", "tap 240 631",
			"gui tool_direction", "gui tool_locking", "tap 292 631",
			// walls left and below row 1, col 1
			"gui tool_locking", "gui tool_wall", "tap 162 422", "tap 188 396",
			"gui Save", "wait 0.2",
			// a second save asks before replacing
			"gui Save", "wait 0.2", "show", "gui Ok", "wait 0.2",
			"gui Load", "wait 0.2", "show", "gui level_a", "wait 0.2",
			"gui Save and Play", "wait 3", "show");
		// Lines Terminator levels are saved under bd/LT.
		string file = Path.Combine(run.dataDir, "ColorLines", "bd", "LT", "level_a.txt");
		Assert.True(File.Exists(file));
		// Row 5 is the top row of the 6-row board. The taps at x 136, 188, 240 and 292 are columns
		// 0 to 3, 52 pixels apart.
		BoardData bd = new BoardData("level_a");
		bd.FromString(File.ReadAllText(file));
		Assert.Equal(GameKind.Terminator, bd.kind);
		Assert.Equal(6, bd.rows);
		Assert.Equal(5, bd.cols);
		Assert.Equal(0, bd.GetCell(5, 0).type);
		Assert.Equal(2, bd.GetCell(5, 1).spawnPoint);
		Assert.Equal(Direction.Top, bd.GetCell(5, 2).direction);
		Assert.Equal(3, bd.GetCell(5, 3).modifier);
		Assert.Equal(1, bd.GetRoom(1, 1).leftWall);
		Assert.Equal(1, bd.GetRoom(1, 1).bottomWall);
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("\"File exists. Replace?\"", shows[0]);
		// The Load dialog lists the folder path, then level_a on the next line.
		Assert.Contains("/ColorLines/bd/LT\"\n  \"level_a\"", shows[1]);
		Assert.Contains("Board/cell(Clone) r4 c4", shows[2]);
		// The hole at r5 c0 has no cell on the played board, while r4 c4 does.
		Assert.DoesNotContain("Board/cell(Clone) r5 c0 ", shows[2]);
	}

	// ------------------------------------------------------------------ the level text round trip, in-process

	class DirFile : BoardDataFile
	{
		/// <summary>
		/// Overrides the folder that BoardDataFile reports, so the round trip writes to and reads
		/// from a temporary folder instead of the program's data folder.
		/// </summary>
		readonly string m_dir;
		public DirFile(GameType type, GameKind kind, string dir) : base(type, kind) { m_dir = dir; }
		public override string GetBoardDataDir() { return m_dir; }
	}

	[Fact]
	public void SavedLevelLoadsBackEqualFromFile()
	{
		BoardData bd = new BoardData(GameType.Lines, GameKind.Terminator);
		// A GUID in the name keeps parallel or repeated runs from sharing a file.
		bd.name = "rt_" + Guid.NewGuid().ToString("N");
		bd.rows = 6;
		bd.cols = 5;
		// Cells are changed by cloning the model from GetCell, editing the clone and setting it
		// back. The edits reach the corners (0,0) and (5,4) of the 6 by 5 board.
		EditorCellModel c = bd.GetCell(0, 0).Clone(); c.type = 0; bd.SetCellModel(c);
		c = bd.GetCell(1, 1).Clone(); c.modifier = 3; c.direction = Direction.Right; bd.SetCellModel(c);
		c = bd.GetCell(2, 2).Clone(); c.modifier = 4; c.spawnPoint = 2; bd.SetCellModel(c);
		c = bd.GetCell(5, 4).Clone(); c.flag = 1; c.plate = 1; c.infoElement = 2; bd.SetCellModel(c);
		EditorRoomModel r = bd.GetRoom(3, 2).Clone(); r.leftWall = 1; r.bottomWall = 1; bd.SetRoomModel(r);
		r = bd.GetRoom(4, 1).Clone(); r.bottomWall = 1; bd.SetRoomModel(r);
		bd.isGeneralView = true;
		bd.parameters.monsterQueue.Add(new MonsterParam(ArtefactType.Python, 1, 3));
		bd.parameters.monsterQueue.Add(new MonsterParam(ArtefactType.Digger, 2, 1));

		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		DirFile file = new DirFile(GameType.Lines, GameKind.Terminator, dir);
		file.boardData = bd;
		// The saved flag checked next is the one Save sets on the board data.
		file.Save();
		Assert.True(bd.saved);

		// A new file object, so the data can only come from what was written to the folder.
		DirFile reader = new DirFile(GameType.Lines, GameKind.Terminator, dir);
		Assert.True(reader.LoadBoardData(bd.name));
		AssertSame(bd, reader.boardData);

		// Reached only when every assertion has passed, so a failing run leaves its folder behind.
		Directory.Delete(dir, true);
	}

	/// <summary>
	/// Compares the cells and rooms over the expected board's rows and columns. The monster queue
	/// and the parameters are compared through their GetString text.
	/// </summary>
	static void AssertSame(BoardData expected, BoardData actual)
	{
		Assert.Equal(expected.type, actual.type);
		Assert.Equal(expected.kind, actual.kind);
		Assert.Equal(expected.rows, actual.rows);
		Assert.Equal(expected.cols, actual.cols);
		Assert.Equal(expected.isGeneralView, actual.isGeneralView);
		for (int i = 0; i < expected.rows; i++) {
			for (int j = 0; j < expected.cols; j++) {
				EditorCellModel e = expected.GetCell(i, j), a = actual.GetCell(i, j);
				// Comparing all seven fields as one array makes a failure show the whole cell at
				// once.
				Assert.Equal(new object[] { e.type, e.modifier, e.direction, e.spawnPoint, e.flag, e.plate, e.infoElement },
					new object[] { a.type, a.modifier, a.direction, a.spawnPoint, a.flag, a.plate, a.infoElement });
				Assert.Equal(expected.GetRoom(i, j).leftWall, actual.GetRoom(i, j).leftWall);
				Assert.Equal(expected.GetRoom(i, j).bottomWall, actual.GetRoom(i, j).bottomWall);
			}
		}
		Assert.Equal(expected.parameters.monsterQueue.GetString(), actual.parameters.monsterQueue.GetString());
		Assert.Equal(expected.parameters.GetString(), actual.parameters.GetString());
	}
}
