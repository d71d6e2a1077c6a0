using System.IO;
using Xunit;

// The map editor of the full version: the editable map's playlist in the data folder
// (ColorLines/map/playlist.txt), the checkpoint menu (Set, Insert, Replace, Delete, Play) and the
// editable map's play mode.
public class MapEditorTests
{
	// A full-version run past the map's intro, with these level files in the data folder's
	// ColorLines/bd/LT and this playlist (null: none).
	static HostRun Editor(string playlist, params string[] levels)
	{
		HostRun run = HostRun.AtLevel(4, 1);
		string bd = Path.Combine(run.dataDir, "ColorLines", "bd", "LT");
		Directory.CreateDirectory(bd);
		foreach (string level in levels) {
			File.Copy(Path.Combine(UnityEngine.Engine.resourcesDir, "bd", "LT", "level_07.txt"), Path.Combine(bd, level + ".txt"));
		}
		if (playlist != null) {
			Directory.CreateDirectory(Path.GetDirectoryName(PlaylistFile(run)));
			File.WriteAllText(PlaylistFile(run), playlist);
		}
		return run;
	}

	static string PlaylistFile(HostRun run)
	{
		return Path.Combine(run.dataDir, "ColorLines", "map", "playlist.txt");
	}

	// The map's checkpoints do not move when the editable map is shown (only the wizard goes to
	// its first level, where it may cover point_1 in `show`), so their screen points are read once.
	static string s_map;

	static string Tap(int point)
	{
		if (s_map == null) {
			s_map = HostRun.After(Editor(null).Run("wait 3", "show"), "show");
		}
		return "tap " + HostRun.Checkpoint(s_map, point);
	}

	[Fact]
	public void LevelSetOnACheckpointIsSavedAndPlays()
	{
		HostRun run = Editor(null, "mine");
		string output = run.Run("wait 3", "click MapMenu/PanelEdit/ButtonMap", "wait 3",
			Tap(4), "wait 2", "show", "gui Set", "wait 1", "gui Lines Terminator", "wait 1", "show",
			"gui LT/mine", "wait 1", Tap(1), "wait 2", "show",
			"gui Play", "wait 3", "show", "click Game/LevelIntro/ButtonPlay", "wait 4", "show");
		string[] shows = HostRun.Parts(output, "show");
		// an empty checkpoint offers Set, not Play
		Assert.Contains("\"point_4:\"\n  \"Delete\"\n  \"Set\"\n  \"Cancel\"", shows[0]);
		Assert.Contains("\"SET: point_4: \"\n  \"Lines Survival\"\n  \"Lines Terminator\"\n  \"LT/mine\"\n  \"Lines Plates\"", shows[1]);
		// set on an empty playlist, the level is appended: it becomes level 1, at point_1
		Assert.Equal("LT/mine\n", File.ReadAllText(PlaylistFile(run)));
		Assert.Contains("\"point_1:\"\n  \"LT/mine\"\n  \"Play\"\n  \"Delete\"\n  \"Replace\"\n  \"Insert\"", shows[2]);
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 1\"", shows[3]);
		Assert.Contains("Game/LevelIntro/PanelTargets/PanelMovesTarget/LabelAttemptsTarget [dfLabel] \"40\"", shows[3]);
		Assert.DoesNotContain("Game/LevelIntro", shows[4]);
		Assert.Contains("ball:", shows[4]);
	}

	[Fact]
	public void InsertReplaceAndDeleteRewriteThePlaylist()
	{
		// the older "checkpoint/level" line keeps only its level
		HostRun run = Editor("point_1/LT/a\nLT/b\n", "a", "b", "c");
		Directory.CreateDirectory(Path.Combine(run.dataDir, "ColorLines", "tut", "LT"));
		File.WriteAllText(Path.Combine(run.dataDir, "ColorLines", "tut", "LT", "c.txt"), "");
		string output = run.Run("wait 3", "click MapMenu/PanelEdit/ButtonMap", "wait 3",
			// insert c before b (level 2): b moves on to level 3
			Tap(2), "wait 2", "gui Insert", "wait 1", "gui Lines Terminator", "wait 1", "show",
			"gui <T> LT/c", "wait 1", Tap(3), "wait 2", "show", "key Escape", "wait 1", "show",
			// replace a (level 1) by b, which leaves its own place: a, c, b -> b, c (the Lines
			// Terminator section stays open from the last time)
			Tap(1), "wait 2", "gui Replace", "wait 1", "gui ~ LT/b", "wait 1",
			Tap(2), "wait 2", "show", "gui Delete", "wait 1", "show", "gui OK", "wait 1",
			Tap(2), "wait 2", "show");
		string[] shows = HostRun.Parts(output, "show");
		// levels on the map are marked "~ ", levels with a tutorial "<T> "
		Assert.Contains("\"INSERT: point_2: LT/b\"", shows[0]);
		Assert.Contains("\"~ LT/a\"", shows[0]);
		Assert.Contains("\"~ LT/b\"", shows[0]);
		Assert.Contains("\"<T> LT/c\"", shows[0]);
		Assert.Contains("\"point_3:\"\n  \"LT/b\"", shows[1]);
		// Escape closes the menu, and only the menu
		Assert.DoesNotContain("\"point_3:\"", shows[2]);
		Assert.DoesNotContain("WindowExit", shows[2]);
		Assert.Contains("\"point_2:\"\n  \"LT/c\"", shows[3]);
		Assert.Contains("\"Delete LT/c?\"", shows[4]);
		Assert.Contains("\"point_2:\"\n  \"Delete\"\n  \"Set\"", shows[5]);
		Assert.Equal("LT/b\n", File.ReadAllText(PlaylistFile(run)));
	}

	[Fact]
	public void PlayModeSkipsAMissingLevelAndCountsItPassedOnTheEditableMapOnly()
	{
		HostRun run = Editor("LT/gone\nLT/b\n", "b");
		string output = run.Run("wait 3", "click MapMenu/PanelEdit/ButtonMap", "wait 3",
			"click MapMenu/PanelEdit/ButtonBuildMap", "wait 1", "show", Tap(1), "wait 3", "show",
			"prefs PASSED_EDIT_LEVEL", "prefs PASSED_LEVEL");
		string[] shows = HostRun.Parts(output, "show");
		Assert.Contains("MapMenu/PanelEdit/ButtonPlayMap [dfButton]", shows[0]);
		Assert.DoesNotContain("MapMenu/PanelEdit/ButtonBuildMap", shows[0]);
		// level 1's file is missing: it counts as passed and level 2 opens
		Assert.Contains("Game/LevelIntro/LabelName [dfLabel] \"LEVEL 2\"", shows[1]);
		Assert.Contains("PASSED_EDIT_LEVEL: 1", output);
		Assert.Contains("PASSED_LEVEL: 3", output);
	}
}
