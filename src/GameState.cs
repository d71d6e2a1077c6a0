using UnityEngine;

/// <summary>
/// Состояния игры
/// </summary>
public enum GameState {
    /// <summary>
    /// Начало
    /// </summary>
    START,
    /// <summary>
    /// Запуск интро
    /// </summary>
    INTRO,
    /// <summary>
    /// Простой в интро
    /// </summary>
    INTRO_IDLE,
    /// <summary>
    /// Запуск окна с аватарами
    /// </summary>
    AVATARS,
    /// <summary>
    /// Простой в окне с аватарами
    /// </summary>
    AVATARS_IDLE,
    /// <summary>
    /// Простой в окне с информацией об игроках
    /// </summary>
    GAME_INFO_PLAYER_IDLE,
    /// <summary>
    /// Простой в окне с информацией о игре
    /// </summary>
    GAME_INFO_GAME_IDLE,
    /// <summary>
    /// Ожидание первого хода противника
    /// </summary>
    OPPONENT_FIRST_STEP,
    /// <summary>
    /// Ожидание хода противника
    /// </summary>
    OPPONENT_STEP,
    /// <summary>
    /// Ход противника в движении
    /// </summary>
    OPPONENT_MOVING,
    /// <summary>
    /// Противник завершил ход
    /// </summary>
    OPPONENT_MOVED,
    /// <summary>
    /// Проверить ход противника
    /// </summary>
    VALIDATE_OPPONENT_STEP,
    /// <summary>
    /// Обновить состояние без завершения хода
    /// </summary>
    UPDATE_PLAYER_STATE_WITHOUT_STEP,
    /// <summary>
    /// Ожидание хода игрока
    /// </summary>
    PLAYER_IDLE,
    /// <summary>
    /// Выбор источника
    /// </summary>
    PLAYER_SELECT_SOURCE,
    /// <summary>
    /// Выбор назначения
    /// </summary>
    PLAYER_STEP,
    /// <summary>
    /// Ход игрока в движении
    /// </summary>
    MOVING,
    /// <summary>
    /// Игрок завершил ход
    /// </summary>
    MOVED,
    /// <summary>
    /// Проверить ход игрока
    /// </summary>
    VALIDATE_PLAYER_STEP,
    /// <summary>
    /// Обновить состояние
    /// </summary>
    UPDATE_PLAYER_STATE,
    /// <summary>
    /// Ход инвентарем
    /// </summary>
    INVENTORY_START_MOVE,
    /// <summary>
    /// Ход инвентарем, ожидание результата
    /// </summary>
    INVENTORY_MOVING,
    /// <summary>
    /// Ход инвентарем, получение результата
    /// </summary>
    INVENTORY_MOVED,
    /// <summary>
    /// Запрос на победу игрока
    /// </summary>
    REQUEST_PLAYER_WON,
    /// <summary>
    /// Ожидание запроса на победу игрока
    /// </summary>
    WAIT_PLAYER_WON,
    /// <summary>
    /// Игрок победил
    /// </summary>
    PLAYER_WON,
    /// <summary>
    /// Простой в окне выдачи нового инвентаря (после победы)
    /// </summary>
    PRESENT_NEW_INVENTORY_IDLE,
    /// <summary>
    /// Анимация показа инвентаря после победы
    /// </summary>
    SHOW_WIN,
    /// <summary>
    /// Запрос на проигрыш игрока
    /// </summary>
    REQUEST_PLAYER_LOOSE,
    /// <summary>
    /// Ожидание запроса на проигрыш игрока
    /// </summary>
    WAIT_PLAYER_LOOSE,
    /// <summary>
    /// Игрок проиграл
    /// </summary>
    PLAYER_LOOSE,
    /// <summary>
    /// Ожидание запроса на GameOver игрока
    /// </summary>
    WAIT_PLAYER_GAVE_UP,
    /// <summary>
    /// Игрок запросил GameOver
    /// </summary>
    PLAYER_GAVE_UP,
    /// <summary>
    /// Запрос помощи
    /// </summary>
    HELP,
    /// <summary>
    /// Очистка состояния
    /// </summary>
    CLEAR,
    /// <summary>
    /// These two members have no descriptions; they keep their positions in the numbering.
    /// </summary>
    GAME_IDLE,
    PLAYER_BUYING_INVENTORY,
    
    /// <summary>
    /// Запуск интро в окне обучения
    /// </summary>
    TUTOR_INTRO,
    /// <summary>
    /// Простой в окне обучения в интро
    /// </summary>
    TUTOR_INTRO_IDLE,
    /// <summary>
    /// Запуск окна с аватарами в окне обучения
    /// </summary>
    TUTOR_AVATARS,
    /// <summary>
    /// Простой в окне обучения в окне с аватарами
    /// </summary>
    TUTOR_AVATARS_IDLE,
    /// <summary>
    /// Простой в окне с информацией об игре в окне обучения
    /// </summary>
    TUTOR_GAME_INFO_GAME_IDLE,
    /// <summary>
    /// Ожидание первого хода противника
    /// </summary>
    TUTOR_OPPONENT_FIRST_STEP,
    /// <summary>
    /// Ожидание хода противника
    /// </summary>
    TUTOR_WAIT_OPPONENT_STEP,
    /// <summary>
    /// Ход противника
    /// </summary>
    TUTOR_OPPONENT_STEP,
    /// <summary>
    /// Ход противника в движении
    /// </summary>
    TUTOR_OPPONENT_MOVING,
    /// <summary>
    /// Противник завершил ход
    /// </summary>
    TUTOR_OPPONENT_MOVED,
    /// <summary>
    /// Проверить ход противника
    /// </summary>
    TUTOR_VALIDATE_OPPONENT_STEP,
    /// <summary>
    /// Ожидание обновления состояния без завершения хода
    /// </summary>
    TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP,
    /// <summary>
    /// Обновить состояние без завершения хода
    /// </summary>
    TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP,
    /// <summary>
    /// Ожидание информации к шагу обучения
    /// </summary>
    TUTOR_WAIT_PLAYER_STEP_INFO,
    /// <summary>
    /// Информация к шагу обучения
    /// </summary>
    TUTOR_PLAYER_STEP_INFO,
    /// <summary>
    /// Бездействие в информации к шагу обучения
    /// </summary>
    TUTOR_PLAYER_STEP_INFO_IDLE,
    /// <summary>
    /// Ход игрока в обучении
    /// </summary>
    TUTOR_PLAYER_STEP,
    /// <summary>
    /// Запрос продолжения хода игрока в обучении
    /// </summary>
    TUTOR_CONTINUE_PLAYER_STEP,
    /// <summary>
    /// Выбор инвентаря в обучении
    /// </summary>
    TUTOR_PLAYER_SELECT_INVENTORY,
    /// <summary>
    /// Выбран инвентарь в обучении
    /// </summary>
    TUTOR_PLAYER_INVENTORY_SELECTED,
    /// <summary>
    /// Выбор назначения для инвентаря в обучении
    /// </summary>
    TUTOR_PLAYER_SELECT_INVENTORY_TARGET,
    /// <summary>
    /// Выбрано назначение инвентаря в обучении
    /// </summary>
    TUTOR_PLAYER_INVENTORY_TARGET_SELECTED,
    /// <summary>
    /// Ход инвентарем в обучении
    /// </summary>
    TUTOR_INVENTORY_START_MOVE,
    /// <summary>
    /// Ход инвентарем в обучении в движении
    /// </summary>
    TUTOR_INVENTORY_MOVING,
    /// <summary>
    /// Ход инвентарем в обучении завершен
    /// </summary>
    TUTOR_INVENTORY_MOVED,
    /// <summary>
    /// Выбор источника в обучении
    /// </summary>
    TUTOR_PLAYER_SELECT_SOURCE,
    /// <summary>
    /// Выбран источник в обучении
    /// </summary>
    TUTOR_PLAYER_SOURCE_SELECTED,
    /// <summary>
    /// Выбор назначения в обучении
    /// </summary>
    TUTOR_PLAYER_SELECT_TARGET,
    /// <summary>
    /// Выбрано назначение в обучении
    /// </summary>
    TUTOR_PLAYER_TARGET_SELECTED,
    /// <summary>
    /// Выбрано недостижимое назначение в обучении
    /// </summary>
    TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED,
    /// <summary>
    /// Ход игрока в обучении в движении
    /// </summary>
    TUTOR_MOVING,
    /// <summary>
    /// Ход игрока в обучении завершен
    /// </summary>
    TUTOR_MOVED,
    /// <summary>
    /// Проверить ход игрока в обучении
    /// </summary>
    TUTOR_VALIDATE_PLAYER_STEP,
    /// <summary>
    /// Ожидание анимации смещения ячеек в обучении
    /// </summary>
    TUTOR_WAIT_MOVING_CELLS,
    /// <summary>
    /// Смещение ячеек завершено в обучении
    /// </summary>
    TUTOR_CELLS_MOVED,
    /// <summary>
    /// Ожидание обновления состояния
    /// </summary>
    TUTOR_WAIT_UPDATE_PLAYER_STATE,
    /// <summary>
    /// Обновить состояние в обучении
    /// </summary>
    TUTOR_UPDATE_PLAYER_STATE,
    /// <summary>
    /// Запрос окончания обучения
    /// </summary>
    TUTOR_REQUEST_END,
    /// <summary>
    /// Ожидание окончания обучения
    /// </summary>
    TUTOR_WAIT_END,
    /// <summary>
    /// Закончить обучение
    /// </summary>
    TUTOR_END,
    /// <summary>
    /// Простой в окне выдачи нового инвентаря в обучении (после победы)
    /// </summary>
    TUTOR_PRESENT_NEW_INVENTORY_IDLE,
    /// <summary>
    /// Анимация показа инвентаря после победы в обучении
    /// </summary>
    TUTOR_SHOW_WIN,
    /// <summary>
    /// Состояние игры завершено в обучении
    /// </summary>
    TUTOR_GAME_IDLE,
    /// <summary>
    /// Меню обучения закрывается
    /// </summary>
    TUTOR_EXIT,
    
    /// <summary>
    /// Покупка жизни
    /// </summary>
    BUY_LIFE,
    /// <summary>
    /// Покупка инвентаря
    /// </summary>
    BUY_INVENTORY,
    /// <summary>
    /// Покупка бонусных ходов
    /// </summary>
    BUY_MOVES,
    /// <summary>
    /// Использовать инвентарь
    /// </summary>
    USE_INVENTORY
}
