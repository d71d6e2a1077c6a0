using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


[Flags]
public enum VKAppPermissions {
    /// <summary>
    /// All is 0, so it holds no bits and cannot be tested with HasFlag or a mask.
    /// </summary>
    All = 0,
    notify = 1 << 0,
    friends = 1 << 1,
    photos = 1 << 2,
    audio = 1 << 3,
    video = 1 << 4,
    offers = 1 << 5,
    questions = 1 << 6,
    pages = 1 << 7,
    leftMenu = 1 << 8,
    status = 1 << 10,
    notes = 1 << 11,
    messages = 1 << 12,
    wall = 1 << 13,
    ads = 1 << 15,
    docs = 1 << 17,
    groups = 1 << 18,
    notifications = 1 << 19,
    stats = 1 << 20,
    email = 1 << 22
};


/**
 * Данные пользователя
 **/
public class VKUserData
{
/**
 * Идентификатор пользователя как строка
 **/
public readonly string id;

/**
 * Идентификатор пользователя как число
 **/
public readonly int idValue;

/**
 * Имя пользователя
 **/
public string first_name;

/**
 * Фамилия пользователя
 **/
public string last_name;

/**
 * Ссылка на фото 50x50 никнейма
 **/
public string photo_50;

/**
 * "deactivated", если пользователь Вконтакте деактивирован
 **/
public string deactivated;

/**
 * Пол (0 - не известно, 1 - женский, 2 - мужской)
 **/
public int sex;

/**
 * Находится ли пользователь на сайте в настоящее время
 **/
public bool online;

/**
 * Используется ли текущее приложение
 **/
public bool isAppUser;


/// <summary>
/// Keeps the string and numeric forms of the id in step.
/// </summary>
public VKUserData(int id)
{
    this.id = id.ToString();
    this.idValue = id;
}


public VKUserData(string id)
{
    this.id = id;
    // A non-numeric id leaves idValue at 0.
    int.TryParse(id, out idValue);
}


public static int GetIntValue(object valueObj)
{
    // JSON numbers arrive as long; the cast keeps only the low 32 bits for out-of-range values.
    if (valueObj is long) {
        return (int)(long)valueObj;
    } else if (valueObj is Int32) {
        return (int)valueObj;
    } else {
        // Any other type, or an unparsable string, gives 0.
        int value = 0;
        if (valueObj is string) {
            int.TryParse(valueObj as string, out value);
        }
        return value;
    }
}


public static int GetIntValue(IDictionary jsonData, string key)
{
    return jsonData.Contains(key) ? GetIntValue(jsonData[key]) : 0;
}


public static string GetStringValue(IDictionary jsonData, string key)
{
    // Returns null when the key is missing or the value is not a string.
    return jsonData.Contains(key) ? jsonData[key] as string : null;
}


/**
 * Обновить данные на основании json, полученного из API
 **/
public void Update(IDictionary jsonData)
{
    sex = GetIntValue(jsonData, "sex");
    // Any positive number means online.
    online = GetIntValue(jsonData, "online") > 0;
    first_name = GetStringValue(jsonData, "first_name");
    last_name = GetStringValue(jsonData, "last_name");
    photo_50 = GetStringValue(jsonData, "photo_50");
    deactivated = GetStringValue(jsonData, "deactivated");
}
}
