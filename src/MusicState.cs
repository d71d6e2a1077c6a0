using UnityEngine;

/**
 * Состояния включения звука
 * */
public enum MusicState
{
    /// <summary>
    /// Values are implicit, so reordering changes their numbers.
    /// </summary>
    Silence,        // все заткнулись
    Intro,          // музон информации, вывешивания аватара
    Game,           // музон поддержки игры
    Win,            // музон победы
    Loose           // музон поражения
}
