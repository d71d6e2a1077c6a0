using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Boosters on the board, the booster bar's rules, Buy on the lose panel, boosters unlocked by a win.
public class BoosterTests
{
	const string Bar = "click Game/PanelInventory/ScrollPanelInventory/inventory_item(Clone)#";

	static HostRun AtLevel(int level, int full, string inventory, string savedGame)
	{
		HostRun run = new HostRun();
		JsonObject strings = new JsonObject();
		if (inventory != null) {
			strings["INVENTORY"] = inventory;
		}
		if (savedGame != null) {
			strings["DATA_MAP"] = savedGame;
		}
		JsonObject prefs = new JsonObject {
			["ints"] = new JsonObject { ["PASSED_LEVEL"] = level - 1, ["FULL_V"] = full },
			["strings"] = strings,
		};
		File.WriteAllText(Path.Combine(run.dataDir, "playerprefs.json"), prefs.ToJsonString());
		return run;
	}

	static string[] Play(params string[] more)
	{
		List<string> all = new List<string> { "wait 3", "click MapMenu/ButtonPlay", "wait 3", "click Game/LevelIntro/ButtonPlay", "wait 5" };
		all.AddRange(more);
		return all.ToArray();
	}

	static int Count(string output, string type)
	{
		return int.Parse(Regex.Match(output, "\"" + type + "\":(\\d+)").Groups[1].Value);
	}

	// Level 7 (all boosters open) at its seeded start: colour 1 at r1c0, r1c4, r4c4; colour 0 at r4c5,
	// r6c2, r7c2; nothing around r7c8. The bar holds Bomb, Lightning, Reducer in that order.
	[Fact]
	public void BombLightningAndReducerClearBallsAndCountDown()
	{
		HostRun run = AtLevel(7, 0, "{\"Bomb\":3,\"Lightning\":3,\"Reducer\":3}", null);
		string output = run.Run(Play(
			Bar + "1", "wait 1", "tap 419 519", "wait 2", "prefs INVENTORY",
			"tap 285 251", "wait 2", "prefs INVENTORY", "show",
			Bar + "2", "wait 1", "tap 240 385", "wait 2", "show",
			"tap 285 385", "wait 0.6", "tap 151 564", "wait 5",
			Bar + "3", "wait 1", "tap 240 296", "wait 4", "prefs INVENTORY", "show"));
		string[] counts = output.Split("> prefs INVENTORY");
		string[] shows = output.Split("> show");
		// no breakable piece around the cell: the bomb stays selected and unspent
		Assert.Equal(3, Count(counts[1], "Bomb"));
		// the bomb on r1c5 takes the ball at r1c4
		Assert.Equal(2, Count(counts[2], "Bomb"));
		Assert.Contains("Board/cell(Clone) r1 c4 240 251", shows[1]);
		Assert.Contains("Board/cell(Clone) r4 c4 ball:1 240 385", shows[1]);
		// lightning on r4c4 takes every ball of colour 1
		Assert.DoesNotContain("ball:1 ", shows[2]);
		Assert.Contains("Board/cell(Clone) r4 c5 ball:0 285 385", shows[2]);
		// three of colour 0 in a column (chain 4): the reducer makes it a hit
		Assert.Equal(2, Count(counts[3], "Lightning"));
		Assert.Equal(2, Count(counts[3], "Reducer"));
		Assert.Contains("Board/cell(Clone) r6 c2 151 474", shows[3]);
		Assert.Contains("Board/cell(Clone) r7 c2 151 519", shows[3]);
		Assert.Contains("Board/cell(Clone) r8 c2 151 564", shows[3]);
		Assert.Contains("Game/PanelShield/LabelShield [dfLabel] \"+2\"", shows[3]);
	}

	// The brush through SuperBrush's colour sub-menu, then Swap and Teleport, each a move.
	[Fact]
	public void BrushSwapAndTeleportMoveOrPaintBalls()
	{
		HostRun run = AtLevel(7, 0, "{\"SuperBrush\":3,\"Swap\":3,\"Teleport\":3}", null);
		string output = run.Run(Play(
			Bar + "1", "wait 1", "show",
			"click Game/PanelInventory/PanelSubInventory/sub_inventory_item(Clone)#2", "wait 1", "tap 374 206", "wait 2", "show",
			Bar + "2", "wait 1", "tap 374 206", "wait 0.6", "tap 285 385", "wait 4", "show",
			Bar + "3", "wait 1", "tap 240 385", "wait 0.6", "tap 419 564", "wait 4", "prefs INVENTORY", "show"));
		string[] shows = output.Split("> show");
		Assert.Contains("Game/PanelInventory/PanelSubInventory/sub_inventory_item(Clone)", shows[1]);
		// the second colour paints r0c7 from 0 to 1
		Assert.Contains("Board/cell(Clone) r0 c7 ball:1 374 206", shows[2]);
		// swapped with r4c5
		Assert.Contains("Board/cell(Clone) r0 c7 ball:0 374 206", shows[3]);
		Assert.Contains("Board/cell(Clone) r4 c5 ball:1 285 385", shows[3]);
		Assert.Contains("Game/LabelAttempts [dfLabel] \"39\"", shows[3]);
		// teleported from r4c4 to r8c8
		Assert.Contains("Board/cell(Clone) r4 c4 240 385", shows[4]);
		Assert.Contains("Board/cell(Clone) r8 c8 ball:1 419 564", shows[4]);
		string counts = HostRun.After(output, "prefs INVENTORY");
		Assert.Equal(2, Count(counts, "SuperBrush"));
		Assert.Equal(2, Count(counts, "Swap"));
		Assert.Equal(2, Count(counts, "Teleport"));
	}

	// Level 2 opens only the Hammer: the Bomb (0, locked) does nothing, not even Buy; the selected
	// Hammer is put back by tapping its view, and a tap on a ball then spends nothing.
	[Fact]
	public void LockedBoosterIgnoredAndSelectedOneDeselected()
	{
		HostRun run = AtLevel(2, 0, "{\"Hammer\":2}", null);
		string output = run.Run(Play(
			Bar + "2", "wait 1", "show",
			Bar + "1", "wait 1", "show",
			"click Game/PanelInventory/PanelSelectedInventory/Button", "wait 1", "tap 240 251", "wait 2", "prefs INVENTORY", "show"));
		string[] shows = output.Split("> show");
		Assert.Contains("inventory_item(Clone)/Lock", shows[1]);
		Assert.DoesNotContain("Buy/WindowBuy", shows[1]);
		Assert.DoesNotContain("PanelSelectedInventory", shows[1]);
		Assert.Contains("Game/PanelInventory/PanelSelectedInventory/LabelCount [dfLabel] \"2\"", shows[2]);
		Assert.DoesNotContain("PanelSelectedInventory", shows[3]);
		Assert.Contains("Board/cell(Clone) r0 c3 ball:", shows[3]);
		Assert.Equal(2, Count(HostRun.After(output, "prefs INVENTORY"), "Hammer"));
	}

	// Out of moves on level 3 (the saved game left with 1 move), then Buy on the lose panel.
	static string LoseThenBuy(int full)
	{
		HostRun run = AtLevel(3, full, null, null);
		run.Run(Play("tap 240 251", "wait 0.6", "tap 106 430", "wait 3"));
		string file = Path.Combine(run.dataDir, "playerprefs.json");
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		string saved = (string)prefs["strings"]["DATA_MAP"];
		prefs["strings"]["DATA_MAP"] = Regex.Replace(saved, "\"p\":\\d+,\"pa\":\\d+", "\"p\":1,\"pa\":1");
		File.WriteAllText(file, prefs.ToJsonString());
		return run.Run("wait 3", "click MapMenu/ButtonPlay", "wait 3", "tap 262 541", "wait 0.6", "tap 173 407", "wait 4",
			"click Game/PanelLoose/WindowLoose/PanelBuy/ButtonBuy", "wait 2", "show", "prefs INVENTORY");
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

	// Level 3 (InventoriesByLevel: 3=Hammer,Bomb) from a saved game one move from its win: the last
	// monster by a line of three. The win opens the Bomb with 3; the Hammer, open since level 1, gets none.
	[Fact]
	public void WinningALevelThatOpensBoostersGivesThreeOfEach()
	{
		string saved = "{\"group\":1,\"cells\":{\"c\":[]},\"balls\":{\"b\":[{\"r\":7,\"c\":3,\"ct\":-1,\"at\":\"Monster1\"},"
			+ "{\"r\":6,\"c\":1,\"ct\":0},{\"r\":6,\"c\":2,\"ct\":0},{\"r\":5,\"c\":3,\"ct\":0},{\"r\":0,\"c\":0,\"ct\":1}],"
			+ "\"p\":[],\"em\":4,\"st\":0,\"ac\":{}},\"name\":\"level_03\",\"type\":\"Lines\",\"kind\":\"Terminator\","
			+ "\"p\":30,\"pa\":30,\"hits\":0,\"stars\":{\"sc\":0,\"st\":0}}";
		HostRun run = AtLevel(3, 0, null, saved);
		string output = run.Run("wait 3", "click MapMenu/ButtonPlay", "wait 3", "tap 218 452", "wait 0.6", "tap 218 497", "wait 8",
			"show", "prefs INVENTORY");
		Assert.Contains("Game/PanelWin/ButtonNext", HostRun.After(output, "show"));
		string counts = HostRun.After(output, "prefs INVENTORY");
		Assert.Equal(3, Count(counts, "Bomb"));
		Assert.Equal(0, Count(counts, "Hammer"));
	}
}
