using System.Text.RegularExpressions;
using Xunit;

// The board's special objects: monsters, pythons, artefacts and special cells, each set up at
// chosen cells through a saved map game (DATA_MAP) that the map's Play resumes.
public class SpecialObjectsTests
{
	static readonly string[] Names = { null, null, null, "level_03", "level_04", "level_05", "level_06", "level_07", "level_08" };
	static readonly string[] Types = { null, null, null, "Lines", "Lines", "Shapes", "Shapes", "Lines", "Shapes" };
	static readonly string[] Kinds = { null, null, null, "Terminator", "Plates", "Figures", "Terminator", "Terminator", "Plates" };

	// A data folder at map level `level` with a saved game of it holding `balls`, `cells` (the
	// saved cell list: moving cells, plates, flags) and `more` (other saved keys), 20 moves.
	static HostRun Saved(int level, string balls, string cells, string more)
	{
		return HostRun.AtLevel(level, 0, null, HostRun.Game(Names[level], Types[level], Kinds[level], balls, more,
			"\"p\":20,\"pa\":20,\"cells\":{\"c\":[" + cells + "]}"));
	}

	// Taps (r1,c1) then (r2,c2) on a board of `size` rows, lets the turn play out, shows the board.
	static object[] Move(int size, int r1, int c1, int r2, int c2)
	{
		return new object[] { HostRun.Move(HostRun.Cell(size, r1, c1), HostRun.Cell(size, r2, c2)), "show" };
	}

	// Resumes the saved game, shows it, then takes these steps.
	static string Play(HostRun run, params object[] steps)
	{
		return run.Run(HostRun.Resume, "show", steps);
	}

	// What `show` lists in the cell: "ball:N", "Type:N", "" when empty, null when not a cell (a hole).
	static string CellOf(string show, int r, int c)
	{
		Match m = Regex.Match(show, "Board/cell\\(Clone\\) r" + r + " c" + c + " (?:(\\S+:-?\\d+) )?[\\d.]+ [\\d.]+");
		return m.Success ? m.Groups[1].Value : null;
	}

	static string Label(string show, string name)
	{
		return HostRun.Text(show, "Game/" + name);
	}

	static int Count(string show, string content)
	{
		return Regex.Matches(show, "Board/cell\\(Clone\\) r\\d+ c\\d+ " + content + " ").Count;
	}

	// Level 7 from its start: a WhiteDigger on each digger spawn cell (column 0), a WhiteDragon on
	// each dragon spawn cell (column 8), and the queue's first two monsters, the pythons of 3 cells.
	[Fact]
	public void TerminatorLevelStartsWithPythonsAndWhiteMonstersOnTheirSpawnCells()
	{
		string show = HostRun.After(HostRun.AtLevel(7).Run(HostRun.StartLevel, "show"), "show");
		foreach (int r in new int[] { 2, 4, 6 }) {
			Assert.Equal("WhiteDigger:-1", CellOf(show, r, 0));
		}
		Assert.Equal("WhiteDragon:-1", CellOf(show, 3, 8));
		Assert.Equal("WhiteDragon:-1", CellOf(show, 5, 8));
		Assert.Equal(3, Count(show, "Python:-1"));
		Assert.Equal(3, Count(show, "ColorPython:\\d"));
		Assert.Equal("0/6", Label(show, "PanelScore/LabelScore0"));
	}

	// Level 6: walls close the pocket r3-r4 c3-c4 on three sides (balls close the fourth), and the
	// holes r3-r5 c0 cut r2c0 off from the moving cells above; a move into either is refused at no
	// cost. A flag cell takes no ball (the ball stays selected). A legal move lets the opponent
	// play: the moving cells of column 0 (r7, r6, going down) carry their ball one cell down.
	[Fact]
	public void WallsHolesAndFlagsBlockMovesAndMovingCellsCarryTheirBall()
	{
		string balls = string.Join(",", HostRun.Ball(2, 3, 1), HostRun.Ball(2, 4, 3), HostRun.Ball(6, 4, 0), HostRun.Ball(2, 0, 2), HostRun.Ball(2, 1, 3), HostRun.Ball(1, 0, 1),
			HostRun.Ball(6, 0, 3), HostRun.Art(8, 8, "Penguin", -1, ""));
		string cells = "{\"r\":7,\"c\":0,\"t\":1,\"dir\":\"Bottom\"},{\"r\":6,\"c\":0,\"t\":1,\"dir\":\"Bottom\"},{\"r\":6,\"c\":6,\"f\":1}";
		string output = Play(Saved(6, balls, cells, "\"em\":7"), Move(9, 6, 4, 4, 4),
			new object[] { "tap " + HostRun.Cell(9, 2, 0), "wait 0.6", "tap " + HostRun.Cell(9, 7, 0), "wait 0.5", "show" }, Move(9, 6, 4, 6, 6),
			"tap " + HostRun.Cell(9, 6, 5), "wait 4", "show");
		string[] shows = HostRun.Parts(output, "show");
		for (int i = 1; i <= 3; i++) {
			Assert.Equal("ball:0", CellOf(shows[i], 6, 4));
			Assert.Equal("ball:2", CellOf(shows[i], 2, 0));
			Assert.Equal("20", Label(shows[i], "LabelAttempts"));
		}
		Assert.Null(CellOf(shows[0], 4, 0));
		Assert.Contains("Game/no_path_effect(Clone)/SpriteNoPath [dfSprite]", shows[2]);
		string after = shows[4];
		Assert.Equal("ball:0", CellOf(after, 6, 5));
		Assert.Equal("19", Label(after, "LabelAttempts"));
		Assert.Null(CellOf(after, 7, 0));
		Assert.Equal("ball:3", CellOf(after, 5, 0));
	}

	// Level 8 (Shapes, Plates): a ball on a locking cell cannot be moved. A group of 4 with one
	// ball on a burning cell (r3c7): that ball goes but counts for nothing (3 returned: no move
	// gained), keeps its plate and leaves the stone beside it, while the plate and the stone at the
	// other balls go.
	[Fact]
	public void LockingCellHoldsItsBallAndBurningCellBallCountsForNothing()
	{
		string balls = string.Join(",", HostRun.Ball(5, 7, 0), HostRun.Ball(3, 7, 1), HostRun.Ball(3, 6, 1), HostRun.Ball(3, 5, 1), HostRun.Ball(0, 5, 1),
			HostRun.Art(2, 7, "Stone", -1, ""), HostRun.Art(4, 6, "Stone", -1, ""), HostRun.Ball(8, 0, 2));
		string cells = "{\"r\":3,\"c\":7,\"p\":1},{\"r\":3,\"c\":6,\"p\":1}";
		for (int r = 2; r <= 5; r++) {
			cells += ",{\"r\":" + r + ",\"c\":4,\"t\":1,\"dir\":\"Top\"}";
		}
		string output = Play(Saved(8, balls, cells, "\"em\":0"), Move(9, 5, 7, 5, 6), Move(9, 0, 5, 2, 5), "prefs DATA_MAP");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Equal("ball:0", CellOf(shows[1], 5, 7));
		Assert.Equal("20", Label(shows[1], "LabelAttempts"));
		string after = shows[2];
		Assert.Equal("", CellOf(after, 3, 7));
		Assert.Equal("", CellOf(after, 3, 6));
		Assert.Equal("Stone:-1", CellOf(after, 2, 7));
		Assert.Equal("", CellOf(after, 4, 6));
		Assert.Equal("1/4", Label(after, "PanelScore/LabelScore0"));
		Assert.Equal("20", Label(after, "LabelAttempts"));
		Assert.Null(Label(after, "PanelShield/LabelShield"));
		string saved = HostRun.After(output, "prefs DATA_MAP");
		Assert.Contains("{\"r\":3,\"c\":7,\"p\":1}", saved);
		Assert.DoesNotContain("{\"r\":3,\"c\":6,\"p\":1}", saved);
	}

	// Level 3 (Lines, Terminator, all 4 monsters emitted). A line of 4 (with a Lock, which is
	// collected) turns the Monster2 beside it into a Monster1, catches the Monster1 beside it, and
	// takes the Stone and the Health there: 2 returned moves -1 +1 health = shield +2. Then a line
	// through a ColorMonster2 and a ColorMonster1 collects the latter, turns the former into a
	// ColorMonster1, and takes the Skull beside it: -1 +2 +1 (series) -1 = shield +3.
	[Fact]
	public void ChainBesideMonstersCatchesThemAndHealthAndSkullChangeMoves()
	{
		string balls = string.Join(",", HostRun.Ball(0, 0, 0), HostRun.Ball(0, 1, 0), HostRun.Ball(2, 2, 0), HostRun.Art(0, 3, "Lock", 0, ""),
			HostRun.Art(1, 0, "Health", -1, ""), HostRun.Art(1, 3, "Monster2", -1, ""), HostRun.Art(1, 4, "Monster1", -1, ""), HostRun.Art(0, 4, "Stone", -1, ""),
			HostRun.Ball(5, 0, 1), HostRun.Art(5, 1, "ColorMonster2", 1, ""), HostRun.Art(5, 3, "ColorMonster1", 1, ""), HostRun.Ball(7, 2, 1),
			HostRun.Art(6, 0, "Skull", -1, ""), HostRun.Ball(3, 7, 3));
		string output = Play(Saved(3, balls, "", "\"em\":4"), Move(8, 2, 2, 0, 2), Move(8, 7, 2, 5, 2));
		string[] shows = HostRun.Parts(output, "show");
		string first = shows[1];
		Assert.Equal("Monster1:-1", CellOf(first, 1, 3));
		foreach (int c in new int[] { 0, 1, 2, 3, 4 }) {
			Assert.Equal("", CellOf(first, 0, c));
		}
		Assert.Equal("", CellOf(first, 1, 4));
		Assert.Equal("", CellOf(first, 1, 0));
		Assert.Equal("1/4", Label(first, "PanelScore/LabelScore0"));
		Assert.Equal("+2", Label(first, "PanelShield/LabelShield"));
		string second = shows[2];
		Assert.Equal("ColorMonster1:1", CellOf(second, 5, 1));
		Assert.Equal("", CellOf(second, 5, 3));
		Assert.Equal("", CellOf(second, 6, 0));
		Assert.Equal("Monster1:-1", CellOf(second, 1, 3));
		Assert.Equal("2/4", Label(second, "PanelScore/LabelScore0"));
		Assert.Equal("+3", Label(second, "PanelShield/LabelShield"));
	}

	// Level 7 (chain 4), all monsters emitted: on the opponent's turn the python (head r6c1, going
	// left) eats the ball at r6c0 and grows into the cell it left, and the digger going right eats
	// the ball beside it. Then a line beside the python's last two cells cuts them off; the python
	// lives on with 3 cells, so no monster is caught.
	[Fact]
	public void PythonAndDiggerEatBallsAndALineCutsThePythonsTail()
	{
		string balls = string.Join(",", HostRun.Art(6, 1, "Python", -1, ",\"dir\":\"Left\""), HostRun.Art(6, 2, "Python", -1, ""),
			HostRun.Art(6, 3, "Python", -1, ""), HostRun.Art(6, 4, "Python", -1, ""), HostRun.Ball(6, 0, 2), HostRun.Ball(0, 8, 1),
			HostRun.Ball(5, 4, 0), HostRun.Ball(5, 5, 0), HostRun.Ball(5, 6, 0), HostRun.Ball(1, 7, 0), HostRun.Art(2, 2, "Digger", -1, ",\"dir\":\"Right\""), HostRun.Ball(2, 3, 3));
		string python = "\"p\":[{\"t\":\"Python\",\"m\":[{\"r\":6,\"c\":1},{\"r\":6,\"c\":2},{\"r\":6,\"c\":3},{\"r\":6,\"c\":4}]}],\"em\":6";
		string output = Play(Saved(7, balls, "", python), Move(9, 0, 8, 0, 7), Move(9, 1, 7, 5, 7));
		string[] shows = HostRun.Parts(output, "show");
		string eaten = shows[1];
		for (int c = 0; c <= 4; c++) {
			Assert.Equal("Python:-1", CellOf(eaten, 6, c));
		}
		Assert.Equal("Digger:-1", CellOf(eaten, 2, 3));
		string cut = shows[2];
		for (int c = 0; c <= 2; c++) {
			Assert.Equal("Python:-1", CellOf(cut, 6, c));
		}
		Assert.Equal("", CellOf(cut, 6, 3));
		Assert.Equal("", CellOf(cut, 6, 4));
		Assert.Equal("4/6", Label(cut, "PanelScore/LabelScore0"));
	}

	// Level 4 (chest weights set): a line beside a Chest and a Bomb picks the plate under it; the
	// chest gives one booster to the level's stock, the bomb takes the balls around it.
	[Fact]
	public void ChestGivesABoosterAndBombClearsAroundIt()
	{
		string balls = string.Join(",", HostRun.Ball(0, 0, 1), HostRun.Ball(0, 1, 1), HostRun.Ball(2, 2, 1), HostRun.Art(1, 0, "Chest", -1, ""),
			HostRun.Art(0, 3, "Bomb", -1, ""), HostRun.Ball(1, 3, 3), HostRun.Ball(0, 4, 2), HostRun.Ball(3, 6, 0));
		string cells = "{\"r\":0,\"c\":0,\"p\":1},{\"r\":1,\"c\":1,\"t\":1,\"dir\":\"Right\"},{\"r\":1,\"c\":2,\"t\":1,\"dir\":\"Right\"},"
			+ "{\"r\":1,\"c\":3,\"t\":1,\"dir\":\"Right\"}";
		string output = Play(Saved(4, balls, cells, "\"em\":0"), "prefs INVENTORY", Move(8, 2, 2, 0, 2), "prefs INVENTORY");
		string after = HostRun.Parts(output, "show")[1];
		Assert.Equal("", CellOf(after, 1, 0));
		Assert.Equal("", CellOf(after, 1, 3));
		Assert.Equal("", CellOf(after, 0, 4));
		Assert.Equal("ball:0", CellOf(after, 3, 6));
		Assert.Equal("1/3", Label(after, "PanelScore/LabelScore0"));
		string[] inventory = HostRun.Parts(output, "prefs INVENTORY");
		Assert.Contains("INVENTORY: (none)", inventory[0]);
		Assert.Single(Regex.Matches(inventory[1], "\"0\\|1\""));
	}

	// Level 6: a SwapBall swaps with a ball (a move, so the opponent plays: the Mutable takes its
	// next colour, the Chameleon its neighbour's, the Lizard runs left until blocked, the Horse
	// makes a knight's jump). A TweenBall collected in a group becomes a ball of its colour, a
	// DoubleBall the ball of its colour the group did not use.
	[Fact]
	public void SwapMutableChameleonCreaturesAndBallsLeftByTweenAndDoubleBalls()
	{
		string balls = string.Join(",", HostRun.Art(0, 8, "Lizard", -1, ",\"dir\":\"Left\""), HostRun.Ball(0, 3, 1), HostRun.Art(8, 4, "Horse", -1, ""),
			HostRun.Art(8, 8, "Mutable", 0, ",\"nct\":2"), HostRun.Art(0, 1, "Chameleon", 0, ""), HostRun.Ball(1, 1, 3), HostRun.Art(2, 2, "SwapBall", 1, ""), HostRun.Ball(2, 6, 0),
			HostRun.Art(7, 1, "TweenBall", 2, ""), HostRun.Ball(7, 2, 2), HostRun.Ball(6, 3, 2), HostRun.Art(3, 7, "DoubleBall", 3, ",\"ct2\":1"),
			HostRun.Ball(3, 8, 3), HostRun.Ball(1, 8, 3));
		string cells = "{\"r\":7,\"c\":0,\"t\":1,\"dir\":\"Bottom\"},{\"r\":6,\"c\":0,\"t\":1,\"dir\":\"Bottom\"}";
		string output = Play(Saved(6, balls, cells, "\"em\":7"), Move(9, 2, 2, 2, 6), Move(9, 6, 3, 7, 3), Move(9, 1, 8, 2, 8));
		string[] shows = HostRun.Parts(output, "show");
		string swapped = shows[1];
		Assert.Equal("SwapBall:1", CellOf(swapped, 2, 6));
		Assert.Equal("ball:0", CellOf(swapped, 2, 2));
		Assert.Equal("Mutable:2", CellOf(swapped, 8, 8));
		Assert.Equal("Chameleon:3", CellOf(swapped, 0, 1));
		Assert.Equal("Lizard:-1", CellOf(swapped, 0, 4));
		Assert.NotEqual("Horse:-1", CellOf(swapped, 8, 4));
		Assert.Equal(1, Count(swapped, "Horse:-1"));
		Assert.Equal("ball:2", CellOf(shows[2], 7, 1));
		Assert.Equal("ball:1", CellOf(shows[3], 3, 7));
	}
}
