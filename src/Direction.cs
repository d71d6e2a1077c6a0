/*
 * Four directions numbered 0 to 3, plus None as 4.
 */
using UnityEngine;

/**
 * Направления
 **/
public enum Direction
{
    Top = 0,
    Right = 1,
    Bottom = 2,
    Left = 3,
    None = 4
}
