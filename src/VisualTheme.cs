using UnityEngine;


/// <summary>
/// Visual themes of a board: which cell bases and decorations (CellObjectSystem) it is drawn with.
/// Levels store the name (theme=Grass); Grass is 0, the default.
/// </summary>
public enum VisualTheme
{
	Grass = 0,
	Sand,
	Snow,
	Stone,
	Swamp,
	Forest,
	Lava
}
