using UnityEngine;

/**
 * 
 * Типы текстов обучения
 * 
 * */
public enum TutorTextType
{
    Step = 0,
    Info = 1,
    Source = 2,
    Target = 3
}
