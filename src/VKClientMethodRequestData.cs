using UnityEngine;

/**
 * Данные запроса клиентского метода
 **/
public class VKClientMethodRequestData
{
/**
 * Обработчик ответа на запрос
 **/
public VKClientMethodResponse callback;

/**
 * Произвольные данные, которые будут переданы
 * в обработчик ответа на запрос
 **/
public object customData;
}
