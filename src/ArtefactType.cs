/*
 * Named artefact kinds, numbered implicitly from zero in the order listed.
 */
using UnityEngine;

/**
 * Типы артефактов
 **/
public enum ArtefactType {
    /// <summary>
    /// Only the first member is given a value, so adding a member anywhere above the end shifts the
    /// number of every member after it.
    /// </summary>
    Monster1 = 0,
    Monster2,
    ColorMonster1,
    ColorMonster2,
    ColorFrog,
    Penguin,
    Turtle,
    Digger,
    ColorDigger,
    Lizard,
    ColorLizard,
    Horse,
    ColorHorse,
    Python,
    ColorPython,
    Dragon,
    ColorDragon,
    Health,
    Brush,
    Chameleon,
    Stone,
    MovingStone,
    Lock,
    Ball2,
    Mutable,
    Skull,
    Pearl,
    Ice,
    Lightning,
    Chest,
    Hammer,
    Bomb,
    ColorBomb,
    TweenBall,
    DoubleBall,
    SwapBall,
    Piranha,
    ColorPiranha,
    WhiteDigger,
    WhiteDragon
}
