using UnityEngine;
using System.Collections.Generic;


/**
 * Обработчик запроса данных о пользователях
 **/
public delegate void VKCallbackUserData(string type, bool success, Dictionary<string, VKUserData> users, object customData);

/**
 * Обработчик запроса списка id пользователей
 **/
public delegate void VKCallbackUserList(string type, bool success, List<string> ids, object customData);

/**
 * Обработчик ответа клиентского метода
 **/
public delegate void VKClientMethodResponse(int status, string resultText, string errorText, object customData);
