using UnityEngine;

/// <summary>
/// Состояния нажатия (прокрутки) карты
/// </summary>
public enum MapState
{
    /**
     * Запуск rolla
     */
    StartRoll,
    /**
     * Прокрутка колесика
     */
    Roll,
    /**
     * Тап
     */
    Tap,
    /**
     * Nажатие - пауза для открытия выбора уровня 
     */
    OpenLevel,
    /**
     * Ожидание клика на галочку
     */
    EditCheckPointMenu,
    /**
     * Отключаем нажатия и прокрутку карты
     */
    Disabled,
    /**
     * Автопрокрутка при выборе уровня
     */
    AnimateToCurrent,
    /**
     * Автоматическая прокрутка
     */
    AutoRotation
}
