/*
 * Holds no state and does nothing beyond its empty constructor.
 */
using UnityEngine;

public class MapLevelsModel
{
    public MapLevelsModel()
    {
    }
}
