using UnityEngine;


/// <summary>
/// Values of RoomModel.leftWall and bottomWall: no wall, or the wall the editor puts.
/// </summary>
public static class Wall
{
	public const int None = 0;
	public const int Normal = 1;
}
