using UnityEngine;

/// <summary>
/// NoInfo is 0, the default; TutorialStep falls back to it when no "inf" key is present.
/// </summary>
public enum GameInfoElement 
{
    /// <summary>
    /// Нет информации
    /// </summary>
    NoInfo,

    /// <summary>
    /// Щит
    /// </summary>
    GUIShield,

    /// <summary>
    /// Ходов
    /// </summary>
    GUIMoves,

    /// <summary>
    /// Цели игры
    /// </summary>
    GUITarget,

    /// <summary>
    /// Шарик
    /// </summary>
    Ball,

    /// <summary>
    /// Стена
    /// </summary>
    LWall,

    /// <summary>
    /// Ковер
    /// </summary>
    BWall,

    /// <summary>
    /// Ячейка
    /// </summary>
    Cell,

    /// <summary>
    /// Лава
    /// </summary>
    Lava,

    /// <summary>
    /// Камушек
    /// </summary>
    Stone,

    /// <summary>
    /// Источник
    /// </summary>
    Spawn,


    /// <summary>
    /// Все инвентарные предметы
    /// </summary>
    AllInventory
}
