/*
 * Inventory kinds with explicit codes 1 to 17, split by comments into two groups. No member has
 * code 0, so default(InventoryType) matches none of the named kinds.
 */
using UnityEngine;


/**
 * Типы инвентаря
 * 
 * */
public enum InventoryType
{
    // ---------------------------
    // инвентарь с рейтингом
    // ---------------------------

    Hammer = 1,

    Bomb = 2,

    Lightning = 3,

    SuperBrush = 4,

    // ---------------------------
    // причиндалы
    // ---------------------------

    Swap = 5,

    Teleport = 6,

    Reducer = 7,

    Brush1 = 8,

    Brush2 = 9,

    Brush3 = 10,

    Brush4 = 11,

    Brush5 = 12,

    Brush6 = 13,

    Brush7 = 14,

    Repeater = 15,

    Invisibility = 16,

    Flag = 17
}
