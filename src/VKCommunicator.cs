using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/**
 * Пример общения с платформой Вконтакте
 **/
public class VKCommunicator : MonoBehaviour
{
/// <summary>
/// Callback status values passed to VKClientMethodResponse are compared against the constants
/// below.
/// </summary>
public const string VERSION = "1.0.5";

public delegate void VKEventInitialized(bool success, string appId, string viewerId);

/**
 * Идентификатор приложения
 **/
public static string APP_ID {get; private set;}

/**
 * Идентификатор пользователя
 **/
public static string VIEWER_ID {get; private set;}

public VKEventInitialized eventInitialized;


public static VKCommunicator Instance {get; private set;}

private VKClientMethodRequestData m_lastPaymentRequest;
private VKClientMethodRequestData m_lastFriendRequest;
private VKClientMethodRequestData m_lastWallPostRequest;


public bool isLoggedIn {get; private set;}

public bool isInviteAvailable {get {return isLoggedIn;}}

public bool isPaymentAvailable {get {return isLoggedIn;}}

public bool isPublishAvailable {get {return isLoggedIn;}}





public const int CLIENT_POPUP_CANCEL = 0;
public const int CLIENT_POPUP_FAILED = 1;
public const int CLIENT_POPUP_OK = 2;

/// <summary>
/// The callback runs about two seconds later on a coroutine, never synchronously. A null callback
/// is ignored.
/// </summary>
public void EnsureInitialized(VKEventInitialized callback)
{
    if (callback != null)
    {
        StartCoroutine(CallVKInitCallback(callback));
    }
}

private IEnumerator CallVKInitCallback(VKEventInitialized callback)
{
    // Reports isLoggedIn, which Awake sets to false and nothing shown sets true, so success is
    // false.
    yield return new WaitForSeconds(2);
    callback(isLoggedIn, APP_ID, VIEWER_ID);
}


private void SendLog(string format, params object[] args)
{
}


/// <summary>
/// Sets the static Instance, and the object survives scene loads. A second instance replaces the
/// reference.
/// </summary>
private void Awake()
{
    Instance = GetComponent<VKCommunicator>();
    Instance.isLoggedIn = false;
    DontDestroyOnLoad(transform.gameObject);
}


private void Start()
{
}


private void Update()
{
}


/**
 * Показать окно приглашения в приложение (деприкейтнуто)
 **/
public void ShowInvitePopup()
{
    SendLog("ShowInvitePopup()");
}


/**
 * Показать окно запроса платежа
 * Аргументы:
 * item - ключ товарной позиции в сервисе, в котором будет производиться покупка
 * callback - обработчик ответа окна
 * customData - произвольные данные, которые будут переданы обработчику ответа
 **/
public void ShowPaymentPopup(string item, VKClientMethodResponse callback, object customData)
{
    SendLog("ShowPaymentPopup({0},...)", item);
    if (string.IsNullOrEmpty(item)) {
        return;
    }
    // Only the latest request is kept, so a second popup before a result replaces the earlier
    // callback.
    m_lastPaymentRequest = new VKClientMethodRequestData()
    {
        callback = callback,
        customData = customData
    };
}


/**
 * Показать окно отправки запроса на добавление в друзья
 * Аргументы остальные:
 * recipientFriendId - идентификатор друга, которому отправляется запрос
 * messageText - текст сообщения
 * requestKey - короткая строка проверочного кода
 * callback - обработчик ответа окна
 * customData - произвольные данные, которые будут переданы обработчику ответа
 **/
public void ShowFriendRequestPopup(string recipientFriendId, string messageText, string requestKey, VKClientMethodResponse callback, object customData)
{
    SendLog("ShowFriendRequestPopup({0},{1},{2},...)", recipientFriendId, messageText, requestKey);
    if (string.IsNullOrEmpty(messageText) || string.IsNullOrEmpty(recipientFriendId)) {
        return;
    }
    m_lastFriendRequest = new VKClientMethodRequestData()
    {
        callback = callback,
        customData = customData
    };
}

    /**
     * Публикация на своей плоскости
     * Аргументы:
     * messageText - текст сообщения
     * images - массив адресов изображений. Будут приложены к публикации
     * externalLinkUrl - адрес внешней ссылки. Будет приложена к публикации
     * callback - обработчик ответа окна
     * customData - произвольные данные, которые будут переданы обработчику ответа
     **/
    public void SendPublish(string messageText, string[] images, string externalLinkUrl, VKClientMethodResponse callback, object customData)
    {
        SendWallPost(VIEWER_ID, messageText, images, externalLinkUrl, callback, customData);
    }


/**
 * Отправка сообщения на плоскость пользователя
 * Аргументы:
 * recipientId - идентификатор пользователя, чыя плоскость будет использована для отправки
 * messageText - текст сообщения
 * images - массив адресов изображений. Будут приложены к публикации
 * externalLinkUrl - адрес внешней ссылки. Будет приложена к публикации
 **/
private void SendWallPost(string recipientId, string messageText, string[] images, string externalLinkUrl, VKClientMethodResponse callback, object customData)
{
    SendLog("SendWallPost({0},{1},{2},{3},...)", recipientId, messageText, images, externalLinkUrl);
    if (string.IsNullOrEmpty(recipientId)) {
        return;
    }
    // At least one of text, link, or a non-empty image array must be given.
    if (string.IsNullOrEmpty(messageText) && string.IsNullOrEmpty(externalLinkUrl) && !(images != null && images.Length > 0)) {
        return;
    }
    m_lastWallPostRequest = new VKClientMethodRequestData()
    {
        callback = callback,
        customData = customData
    };
}


/**
 * Получить данные о пользователе сервиса
 **/
public void RequestMyData(VKCallbackUserData callback, object customData)
{
    List<string> ids = new List<string>();
    ids.Add(VIEWER_ID);
    RequestUsers(ids, callback, customData);
}


/**
 * Получить пользователя сервиса и всех его друзей, которые пользуются сервисом
 **/
public void RequestMeAndAppFriends(VKCallbackUserData callback, object customData)
{
}


/**
 * Получить данные о произвольном количестве пользователей
 * Аргументы:
 * userIds - лист из идентификаторов
 * callback - обработчик данных
 **/
public void RequestUsers(List<string> userIds, VKCallbackUserData callback, object customData)
{
}


/**
 * Получить данные о пользователе сервиса и всех его друзьях
 * Аргументы:
 * - callback - обработчик данных
 **/
public void RequestFriends(VKCallbackUserData callback, object customData)
{
}


/**
 * Получить список id пользователя сервиса и его друзей
 * Аргументы:
 * callback - обработчик данных
 **/
public void RequestFriendList(VKCallbackUserList callback, object customData)
{
}


/**
 * Получить список id пользователей и его друзей, которые пользуются приложением
 * Аргументы:
 * callback - обработчик данных
 **/
public void RequestAppFriendList(VKCallbackUserList callback, object customData)
{
}


// Обработать результаты окна платежей
private void OnVKPaymentPopupResult(int status, string orderId, string error)
{
    SendLog("OnVKPaymentPopupResult({0}, {1}, {2})", status, orderId, error);
    if (m_lastPaymentRequest != null && m_lastPaymentRequest.callback != null)
    {
        m_lastPaymentRequest.callback(status, orderId, error, m_lastPaymentRequest.customData);
    }
    m_lastPaymentRequest = null;
}


// Обработать результаты окна отправки запроса на добавление в друзья
private void OnVKFriendRequestPopupResult(int status, string requestId, string error)
{
    SendLog("OnVKFriendRequestPopupResult({0}, {1}, {2})", status, requestId, error);
    if (m_lastFriendRequest != null && m_lastFriendRequest.callback != null)
    {
        m_lastFriendRequest.callback(status, requestId, error, m_lastFriendRequest.customData);
    }
    m_lastFriendRequest = null;
}


// Обработать результаты окна публикации на своей и чужой плоскости
private void OnVKWallPostResult(int status, string postId, string error)
{
    SendLog("OnVKWallPostResult({0}, {1}, {2})", status, postId, error);
    if (m_lastWallPostRequest != null && m_lastWallPostRequest.callback != null)
    {
        m_lastWallPostRequest.callback(status, postId, error, m_lastWallPostRequest.customData);
    }
    m_lastWallPostRequest = null;
}


}
