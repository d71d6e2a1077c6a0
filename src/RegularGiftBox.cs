/*
 * One scheduled gift: its schedule position, UTC due time, contents and whether it was already
 * given.
 */
using UnityEngine;
using System;

public class RegularGiftBox
{
    public RegularGiftUnit giftUnit;
    public int scheduleIndex;
    public bool assigned;
    public DateTime scheduleTime = DateTime.MinValue;

    public bool IsActual()
    {
        return !assigned && scheduleTime <= DateTime.UtcNow;
    }
}
