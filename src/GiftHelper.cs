/*
 * Static helpers that read and write typed values in loosely typed dictionaries used for
 * persistence. Times are stored as Unix seconds in an int, and missing keys are treated as null, 0
 * or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

public class GiftHelper
{
    private static DateTime m_baseUnixTimeUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static object GetItemFromDict(System.Collections.IDictionary dict, string key)
    {
        return dict != null && dict.Contains(key) ? dict[key] : null;
    }

    public static int ToInteger(object intObj)
    {
        // A missing value counts as 0; anything else goes through Helper.ToInt.
        return intObj == null ? 0 : Helper.ToInt(intObj);
    }

    public static DateTime FromTimestampToDateTimeUTC(object intTimeObj)
    {
        int unixTimestamp = ToInteger(intTimeObj);
        // Zero or negative timestamps map to DateTime.MinValue, so a missing key reads back as no
        // time. For example, 86400 gives one day after the epoch.
        return unixTimestamp > 0 ? m_baseUnixTimeUTC.AddSeconds(unixTimestamp) : DateTime.MinValue;
    }

    public static int FromDateTimeToUnixTimestamp(DateTime time)
    {
        // Any time at or before the epoch, DateTime.MinValue included, is written as 0.
        if (time <= m_baseUnixTimeUTC) { return 0; }
        TimeSpan span = time.ToUniversalTime() - m_baseUnixTimeUTC;
        return (int)span.TotalSeconds;
    }

    public static string GetStringFromDict(System.Collections.IDictionary dict, string key)
    {
        return GetItemFromDict(dict, key) as string;
    }

    public static void AddStringToDict(Dictionary<string, object> dict, string key, string strValue)
    {
        if (dict != null) { dict[key] = strValue; }
    }

    public static void AddNotEmptyStringToDict(Dictionary<string, object> dict, string key, string strValue)
    {
        if (!string.IsNullOrEmpty(strValue)) { AddStringToDict(dict, key, strValue); }
    }

    public static int GetIntegerFromDict(System.Collections.IDictionary dict, string key)
    {
        return ToInteger(GetItemFromDict(dict, key));
    }

    public static void AddIntegerToDict(Dictionary<string, object> dict, string key, int nValue)
    {
        if (dict != null) { dict[key] = nValue; }
    }

    public static void AddNotZeroIntegerToDict(Dictionary<string, object> dict, string key, int nValue)
    {
        // Zero is not written, so the key stays absent and reads back as 0. AddDateTimeUTCToDict
        // relies on this to drop empty times.
        if (nValue != 0) { AddIntegerToDict(dict, key, nValue); }
    }

    public static DateTime GetDateTimeUTCFromDict(System.Collections.IDictionary dict, string key)
    {
        return FromTimestampToDateTimeUTC(GetIntegerFromDict(dict, key));
    }

    public static void AddDateTimeUTCToDict(Dictionary<string, object> dict, string key, DateTime time)
    {
        AddNotZeroIntegerToDict(dict, key, FromDateTimeToUnixTimestamp(time));
    }
}
