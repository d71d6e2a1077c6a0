/*
 * Three combo kinds, with None first so default values read as None.
 */
using UnityEngine;

public enum ComboType {
    None,
    Big,
    Sequence
}
