/*
 * Nineteen members with explicit codes 0 to 18, listed in groups by the digit that ends each name.
 */
using UnityEngine;

public enum FType
{
    I4 = 0,
    L4 = 1,
    T4 = 2,
    S4 = 3,
    O4 = 4,

    L5 = 5,
    T5 = 6,
    F5 = 7,
    S5 = 8,
    C5 = 9,
    P5 = 10,
    W5 = 11,

    Y6 = 12,
    T6 = 13,
    J6 = 14,
    P6 = 15,

    H7 = 16,
    U7 = 17,

    O7 = 18
}
