using System.Text.RegularExpressions;
using Xunit;

// Boosters on the board, the booster bar's rules and Buy on the lose panel.
public class BoosterTests
{
	// Level 7 (all boosters open) at its seeded start: colour 1 at r1c0, r1c4, r4c4; colour 0 at r4c5,
	// r6c2, r7c2; nothing around r7c8. The bar holds Bomb, Lightning, Reducer in that order.
	[Fact]
	public void BombLightningAndReducerClearBallsAndCountDown()
	{
		string output = HostRun.AtLevel(7, 0, "{\"Bomb\":3,\"Lightning\":1,\"Reducer\":3}").Run(HostRun.StartLevel,
			HostRun.BarItem(1), "wait 1", "tap " + HostRun.Cell(9, 7, 8), "wait 2", "prefs INVENTORY",
			"tap " + HostRun.Cell(9, 1, 5), "wait 2", "prefs INVENTORY", "show",
			HostRun.BarItem(2), "wait 1", "tap " + HostRun.Cell(9, 4, 4), "wait 2", "show",
			"tap 289 401", "wait 0.6", "tap 142 596", "wait 5",
			HostRun.BarItem(2), "wait 1", "tap " + HostRun.Cell(9, 2, 4), "wait 4", "prefs INVENTORY", "show");
		string[] counts = HostRun.Parts(output, "prefs INVENTORY");
		string[] shows = HostRun.Parts(output, "show");
		// no breakable piece around the cell: the bomb stays selected and unspent
		Assert.Equal(3, HostRun.Stock(counts[0], "Bomb"));
		// the bomb on r1c5 takes the ball at r1c4
		Assert.Equal(2, HostRun.Stock(counts[1], "Bomb"));
		Assert.Contains("Board/cell(Clone) r1 c4 240 254", shows[0]);
		Assert.Contains("Board/cell(Clone) r4 c4 ball:1 240 401", shows[0]);
		// lightning on r4c4 takes every ball of colour 1
		Assert.DoesNotContain("ball:1 ", shows[1]);
		Assert.Contains("Board/cell(Clone) r4 c5 ball:0 289 401", shows[1]);
		// the used-up Lightning went behind Reducer: the bar's item after Bomb's (2) is Reducer's (3)
		Assert.Matches("LabelCount \\[dfLabel\\] \"2\"\n.*\n.*\n.*LabelCount \\[dfLabel\\] \"3\"", shows[1]);
		// three of colour 0 in a column (chain 4): the reducer makes it a hit
		Assert.Equal(0, HostRun.Stock(counts[2], "Lightning"));
		Assert.Equal(2, HostRun.Stock(counts[2], "Reducer"));
		Assert.Contains("Board/cell(Clone) r6 c2 142 498", shows[2]);
		Assert.Contains("Board/cell(Clone) r7 c2 142 547", shows[2]);
		Assert.Contains("Board/cell(Clone) r8 c2 142 596", shows[2]);
		Assert.Contains("Game/PanelShield/LabelShield [dfLabel] \"+2\"", shows[2]);
	}

	// The brush through SuperBrush's colour sub-menu, then Swap and Teleport, each a move.
	[Fact]
	public void BrushSwapAndTeleportMoveOrPaintBalls()
	{
		string output = HostRun.AtLevel(7, 0, "{\"SuperBrush\":3,\"Swap\":3,\"Teleport\":3}").Run(HostRun.StartLevel,
			HostRun.BarItem(1), "wait 1", "show",
			"click Game/PanelInventory/PanelSubInventory/sub_inventory_item(Clone)#2", "wait 1", "tap " + HostRun.Cell(9, 0, 7), "wait 2", "show",
			HostRun.BarItem(2), "wait 1", HostRun.Move(HostRun.Cell(9, 0, 7), HostRun.Cell(9, 4, 5)), "show",
			HostRun.BarItem(3), "wait 1", HostRun.Move(HostRun.Cell(9, 4, 4), HostRun.Cell(9, 8, 8)), "prefs INVENTORY", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("Game/PanelInventory/PanelSubInventory/sub_inventory_item(Clone)", shows[0]);
		// the second colour paints r0c7 from 0 to 1
		Assert.Contains("Board/cell(Clone) r0 c7 ball:1 386 206", shows[1]);
		// swapped with r4c5
		Assert.Contains("Board/cell(Clone) r0 c7 ball:0 386 206", shows[2]);
		Assert.Contains("Board/cell(Clone) r4 c5 ball:1 289 401", shows[2]);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"39\"", shows[2]);
		// teleported from r4c4 to r8c8
		Assert.Contains("Board/cell(Clone) r4 c4 240 401", shows[3]);
		Assert.Contains("Board/cell(Clone) r8 c8 ball:1 435 596", shows[3]);
		string counts = HostRun.After(output, "prefs INVENTORY");
		Assert.Equal(2, HostRun.Stock(counts, "SuperBrush"));
		Assert.Equal(2, HostRun.Stock(counts, "Swap"));
		Assert.Equal(2, HostRun.Stock(counts, "Teleport"));
	}

	// Level 2 opens only the Hammer: the Bomb (0, locked) does nothing, not even Buy; the selected
	// Hammer is put back by tapping its view, and a tap on a ball then spends nothing.
	[Fact]
	public void LockedBoosterIgnoredAndSelectedOneDeselected()
	{
		string output = HostRun.AtLevel(2, 0, "{\"Hammer\":2}").Run(HostRun.StartLevel,
			HostRun.BarItem(2), "wait 1", "show",
			HostRun.BarItem(1), "wait 1", "show",
			"click Game/PanelInventory/PanelSelectedInventory/Button", "wait 1", "tap " + HostRun.Cell(7, 0, 3), "wait 2", "prefs INVENTORY", "show");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("inventory_item(Clone)/Lock", shows[0]);
		Assert.DoesNotContain("Buy/WindowBuy", shows[0]);
		Assert.DoesNotContain("PanelSelectedInventory", shows[0]);
		Assert.Contains("Game/PanelInventory/PanelSelectedInventory/LabelCount [dfLabel] \"2\"", shows[1]);
		Assert.DoesNotContain("PanelSelectedInventory", shows[2]);
		Assert.Contains("Board/cell(Clone) r0 c3 ball:", shows[2]);
		Assert.Equal(2, HostRun.Stock(HostRun.After(output, "prefs INVENTORY"), "Hammer"));
	}

	// All seven boosters fill more than the bar's one row: the last, the Reducer, is off the bar until the
	// bar is dragged. Set on the board (a tap on an empty cell), it makes the three colour-2 pythons in column 1 a hit.
	[Fact]
	public void BarDraggedToReachTheReducerThatShortensAChain()
	{
		string output = HostRun.AtLevel(7, 0, "{\"Hammer\":1,\"Bomb\":1,\"Lightning\":2,\"SuperBrush\":2,\"Swap\":2,\"Teleport\":2,\"Reducer\":2}")
			.Run(HostRun.StartLevel, HostRun.BarItem(7), "drag 400 115 60 115", "wait 1", HostRun.BarItem(7), "wait 1",
				"tap " + HostRun.Cell(9, 8, 8), "wait 4", "prefs INVENTORY", "show");
		Assert.Contains("host: nothing to touch at Game/PanelInventory/ScrollPanelInventory/inventory_item(Clone)#7", output);
		Assert.Equal(1, HostRun.Stock(HostRun.After(output, "prefs INVENTORY"), "Reducer"));
		string shown = HostRun.After(output, "show");
		Assert.Contains("Board/cell(Clone) r2 c1 94 303", shown);
	}

	// Out of moves on level 3, then Buy on the lose panel.
	static string LoseThenBuy(int full)
	{
		return HostRun.OneMoveLeft(full).Run(HostRun.LastMove, "click Game/PanelLoose/WindowLoose/PanelBuy/ButtonBuy", "wait 2",
			"show", "prefs INVENTORY");
	}

	[Fact]
	public void BuyOnLosePanelIsRefusedUnpaidAndGivesMovesAndBoosterInFullVersion()
	{
		string player = LoseThenBuy(0);
		Assert.Contains("OpenIAB.purchaseProduct booster_0", player);
		Assert.Contains("OnPurchaseFailedEvent", player);
		string shown = HostRun.After(player, "show");
		Assert.Contains("Game/PanelLoose/WindowLoose/ButtonGiveUp", shown);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"0\"", shown);
		Assert.Contains("INVENTORY: (none)", player);

		string full = LoseThenBuy(1);
		Assert.DoesNotContain("OpenIAB.purchaseProduct", full);
		shown = HostRun.After(full, "show");
		Assert.DoesNotContain("PanelLoose", shown);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"10\"", shown);
		// 3 of the one booster offered, nothing else
		MatchCollection granted = Regex.Matches(HostRun.After(full, "prefs INVENTORY"), "\"(Bomb|Lightning|Hammer|SuperBrush|Reducer|Teleport|Swap)\":3");
		Assert.Single(granted);
	}
}
