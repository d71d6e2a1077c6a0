/*
 * Seven storage kinds, numbered implicitly from zero with Money first.
 */
using UnityEngine;

public enum StorageType {
    Money,
    Life,
    Hammer,
    Bomb,
    Lightning,
    SuperBrush,
    Comics
}
