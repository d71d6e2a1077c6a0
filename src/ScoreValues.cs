using UnityEngine;


/// <summary>
/// The player's progress towards the level goals, as GameController.GetScoreValues fills it and
/// DFPanelTargets shows it. playerScore is null for the preview of a level that has not started.
/// </summary>
public class ScoreValues
{
	public int playerTotalMoves;
	public int playerAttempts;
	public int playerCommonScore;
	public int[] playerScore;
	public int playerCommonTarget;
	public int[] playerTargets;
	public int totalMonsters;
	public int totalMonstersToCatch;
	public int totalPlates;
	public int pickedPlates;
	public int totalFigures;
	public int pickedFigures;
}
