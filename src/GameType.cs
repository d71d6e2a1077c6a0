using UnityEngine;

/**
 * Тип игры
 **/
public enum GameType
{
   /**
    * Выстрелы в ряд
    **/   
   Lines = 0,
   
   /**
    * Фигуры из шариков
    **/
   Shapes = 1
}
