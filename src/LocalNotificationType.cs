using UnityEngine;

/// <summary>
/// Values are implicit from 0, so order defines the numbers.
/// </summary>
public enum LocalNotificationType 
{
    /// <summary>
    /// Увеличение запаса жизней
    /// </summary>
    Life,

    /// <summary>
    /// Регулярный подарок
    /// </summary>
    RegularGift,

    /// <summary>
    /// Подарок
    /// </summary>
    Gift
}
