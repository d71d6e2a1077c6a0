/*
 * Three loss reasons, with Unknown first so a default value reads as Unknown.
 */
using UnityEngine;

public enum LooseReason 
{
    Unknown,
    NoMoves,
    NoSpace
}
