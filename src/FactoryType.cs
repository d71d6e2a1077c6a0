using UnityEngine;

/**
 * Тип фабрики объектов
 * */
public enum FactoryType
{
    /// <summary>
    /// Values are implicit, so reordering changes their numbers.
    /// </summary>
    BALL,					// фабрика шариков
    BALL_DWELLER_STATIC,	// фабрика плашек-захватчиков с неподвижной картинкой
    BALL_DWELLER_ANIM,		// фабрика плашек-захватчиков с анимацией
    BALL_WARRIOR_STATIC,	// фабрика плашек-воинов с неподвижной картинкой
    BALL_WARRIOR_ANIM		// фабрика плашек-воинов с анимацией
}
