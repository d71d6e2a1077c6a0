using UnityEngine;

/**
 * Типы всплывающей подсказки
 **/
public enum ToolTipType {
	/// <summary>
	/// Values are implicit from 0.
	/// </summary>
	Bonus,
	Score,
	Monster,
    Moves
}
