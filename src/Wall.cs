using UnityEngine;


/// <summary>
/// Values of RoomModel.leftWall and bottomWall: None is no wall; the editor writes Normal for a wall.
/// </summary>
public static class Wall
{
	public const int None = 0;
	public const int Normal = 1;
}
