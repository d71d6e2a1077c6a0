using System.Collections.Generic;
using Xunit;

// Playing a level from the map (win, loss, boosters, buying) and the rules under it (figures, stars).
public class PlayTests
{
	// Level 2 (Shapes, Survival: 6 balls, 2 of colour 0 and 2 of colour 1) won with 17 moves.
	[Fact]
	public void WinStoresScoreAndMovesTheMapOn()
	{
		string moves = "240 254,94 450;142 352,240 450;142 401,289 498;386 303,289 450;386 303,142 254;386 303,289 352;"
			+ "142 254,289 450;142 254,338 352;142 254,338 401;142 254,240 352;142 254,240 401;289 303,142 254;"
			+ "142 254,338 401;191 450,338 401;142 254,289 401;94 352,142 401;94 450,191 450";
		List<string> cmds = new List<string>(HostRun.StartLevel);
		foreach (string move in moves.Split(';')) {
			string[] ab = move.Split(',');
			cmds.AddRange(new string[] { "tap " + ab[0], "wait 0.6", "tap " + ab[1], "wait 3" });
		}
		// 3 s after the last move the new stars' chest still holds the win panel back
		string output = HostRun.AtLevel(2).Run(cmds, "show", "wait 1.5", "show", "prefs PASSED_LEVEL", "prefs LEVELS_SCORES",
			"click Game/PanelWin/ButtonMap", "wait 3", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Equal("6/6", HostRun.Text(shows[0], "Game/PanelScore/LabelScore0"));
		Assert.DoesNotContain("Game/PanelWin/ButtonNext", shows[0]);
		Assert.Contains("Game/PanelWin/ButtonNext", shows[1]);
		string score = HostRun.Text(shows[1], "Game/PanelWin/PanelScore/LabelScore");
		Assert.True(int.Parse(score) > 0);
		Assert.Contains("PASSED_LEVEL: 2", output);
		Assert.Contains("{\"n\":2,\"sc\":" + score + ",", HostRun.After(output, "prefs LEVELS_SCORES"));
		Assert.Contains("MapMenu/LabelProgress [dfLabel] \"2/6\"", shows[2]);
	}

	// Out of moves: the lose panel shows (once, not hidden by its own first show), Give up, then Retry
	// starts the level again. The life the first move holds is lost by giving up, and only then starts to grow back.
	[Fact]
	public void LossShowsLosePanelThenGiveUpLosesTheLifeAndRetry()
	{
		string output = HostRun.OneMoveLeft(0).Run(HostRun.LastMove, "show", "prefs LIVES",
			"click Game/PanelLoose/WindowLoose/ButtonGiveUp", "wait 1", "show", "prefs LIVES",
			"click Game/PanelLoose/WindowRetry/ButtonRetry", "wait 3", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Game/PanelLoose/WindowLoose/LabelReason [dfLabel] \"OUT OF MOVES\"", shows[0]);
		Assert.Contains("Game/PanelLoose/WindowLoose/ButtonGiveUp", shows[0]);
		Assert.Contains("Game/PanelLoose/WindowRetry/ButtonRetry", shows[1]);
		Assert.DoesNotContain("PanelLoose", shows[2]);
		Assert.Contains("Game/LevelIntro/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"30\"", shows[2]);
		// held, not growing (the cap went down with it); then lost, with its timer
		string[] lives = HostRun.Parts(output, "prefs LIVES");
		Assert.StartsWith("{\"l\":2,\"i\":0,\"d\":\"01/01/0001", HostRun.Pref(lives[0], "LIVES"));
		Assert.StartsWith("{\"l\":2,\"i\":300,", HostRun.Pref(lives[1], "LIVES"));
		Assert.DoesNotContain("0001", HostRun.Pref(lives[1], "LIVES"));
	}

	// The hammer: selected in the bar, used on a ball; its flight (a 0.54 s LeanTween move whose
	// completion sets INVENTORY_MOVED) must end before the ball goes and the count drops.
	[Fact]
	public void HammerFliesThenSmashesTheBallAndCountsDown()
	{
		string output = HostRun.AtLevel(2, 0, "{\"Hammer\":3}").Run(HostRun.StartLevel, "show", HostRun.BarItem(1), "wait 1",
			"show", "tap " + HostRun.Cell(7, 0, 3), "wait 0.3", "prefs INVENTORY", "wait 1.5", "prefs INVENTORY", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Board/cell(Clone) r0 c3 ball:", shows[0]);
		Assert.Contains("Game/PanelInventory/PanelSelectedInventory/LabelCount [dfLabel] \"3\"", shows[1]);
		string[] counts = HostRun.Parts(output, "prefs INVENTORY");
		Assert.Contains("\"Hammer\":3", counts[0]);
		Assert.Contains("\"Hammer\":2", counts[1]);
		Assert.Contains("Board/cell(Clone) r0 c3 240 254", shows[2]);
	}

	// A booster at 0 opens Buy: the player version goes to billing, which refuses, and nothing is
	// added; the full version adds 3 without billing.
	[Fact]
	public void BuyingABoosterIsRefusedUnpaidAndFreeInFullVersion()
	{
		object[] cmds = { HostRun.StartLevel, HostRun.BarItem(1), "wait 1", "click Buy/WindowBuy/ButtonBuy", "wait 2", "show", "prefs INVENTORY" };
		string player = HostRun.AtLevel(2).Run(cmds);
		Assert.Contains("OnPurchaseFailedEvent", player);
		Assert.Contains("INVENTORY: (none)", player);
		Assert.Contains("Buy/WindowBuy/ButtonBuy", HostRun.After(player, "show"));

		string full = HostRun.AtLevel(2, 1).Run(cmds);
		Assert.DoesNotContain("OpenIAB.purchaseProduct", full);
		Assert.Contains("\"Hammer\":3", HostRun.After(full, "prefs INVENTORY"));
	}

	// Balls at the cells of a figure as the figure view shows it (view rows grow downward, board rows upward).
	static List<BallModel> Balls(FMatrix m, int baseRow, int baseCol)
	{
		List<BallModel> balls = new List<BallModel>();
		for (int i = 0; i < m.count; i++) {
			int r, c;
			m.GetPos(i, out r, out c);
			balls.Add(new BallModel(baseRow - r, baseCol + c, 0));
		}
		return balls;
	}

	static bool Found(FMatrix figure, List<BallModel> balls, bool strict)
	{
		FigureResolver resolver = new FigureResolver();
		resolver.Init(figure, balls, strict);
		return resolver.Process();
	}

	[Fact]
	public void FigureMatchesAsShownAndTurnedOnlyWhenNotStrict()
	{
		FMatrix figure = new FMatrix(FType.L4, 0, 0);
		Assert.True(Found(figure, Balls(figure, 6, 2), true));
		FMatrix turned = new FMatrix(FType.L4, 1, 0);
		Assert.False(Found(figure, Balls(turned, 6, 2), true));
		Assert.True(Found(figure, Balls(turned, 6, 2), false));
		// three of four balls form nothing
		List<BallModel> three = Balls(figure, 6, 2);
		three.RemoveAt(3);
		Assert.False(Found(figure, three, false));
	}

	[Fact]
	public void StarsComeAtTheirThresholds()
	{
		RubyScoreSystem stars = new RubyScoreSystem();
		stars.Init(1000, 10, 20, 0.3f, 0.6f, 0.9f, 1.2f, 1f, 0);
		stars.enable = true;
		Assert.Equal(200, stars.Add(2, 1));
		Assert.False(stars.isRubyAdded);
		Assert.Equal(0, stars.rubies);
		stars.Add(1, 2);
		Assert.True(stars.isRubyAdded);
		Assert.Equal(1, stars.rubies);
		stars.Add(6, 3);
		Assert.Equal(3, stars.rubies);
		Assert.Equal(900, stars.score);
	}
}
