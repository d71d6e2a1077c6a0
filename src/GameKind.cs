using UnityEngine;

/**
 * Что требуется сделать для решения подзадачи
 * */
public enum GameKind 
{
    /// <summary>
    /// Values are implicit from 0 and in order.
    /// </summary>
    Survival,       // Выживание
    Terminator,
    Plates,          // Разгони тарелки
    Figures          // Нарисуй фигурку
}
