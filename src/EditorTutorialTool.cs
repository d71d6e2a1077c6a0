using UnityEngine;

/**
 * 
 * Инструмент редактора обучения
 * 
 * */
public enum EditorTutorialTool 
{
    /// <summary>
    /// Шарики
    /// </summary>
    Balls,

    /// <summary>
    /// Монстры
    /// </summary>
    Monsters,

    /// <summary>
    /// Артефакты
    /// </summary>
    Artefacts,

    /// <summary>
    /// Цвета
    /// </summary>
    Colors,

    /// <summary>
    /// Действия
    /// </summary>
    Actions,

    /// <summary>
    /// Выбор шага
    /// </summary>
    Steps,

    /// <summary>
    /// Выбор подсказки об инвентаре
    /// </summary>
    Inventory,

    /// <summary>
    /// Выбор фигуры
    /// </summary>
    Figures,

    /// <summary>
    /// Варианты получения информации об игре
    /// </summary>
    GameInfoElements,

    /// <summary>
    /// Варианты текстов обучения
    /// </summary>
    TextTypes
}
