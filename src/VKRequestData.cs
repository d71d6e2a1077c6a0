using UnityEngine;
using System.Collections.Generic;


/**
 * Данные запроса к VK API
 **/
public class VKRequestData
{
/**
 * Название метода API 
 **/
public string methodName;

/**
 * Не использовать для запроса токен доступа
 **/
public bool skipAccessToken;

/**
 * Словарь параметров запроса к API
 **/
public Dictionary<string, string> parameters;

/**
 * Обработчик данных о пользователях
 **/
public VKCallbackUserData onDataCallback;

/**
 * Обработчик списка id пользователей
 **/
public VKCallbackUserList onListCallback;

/**
 * специальные данные, которые будут переданы в обработчик на выходе
 **/
public object customData;


/**
 * Запрос выполнен успешно
 **/
public bool success;

/**
 * JSON ответ API
 **/
public string response;
}
