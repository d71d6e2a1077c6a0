/*
 * Persists player settings, progress and saved games to Unity PlayerPrefs through one shared
 * instance. Flags and counters are stored as ints (1 for true, 0 for false), and structured data
 * is stored as JSON objects wrapped in PersistentData, each under a fixed string key. Every setter
 * and save marks the instance dirty by clearing m_isSaved. Commit flushes PlayerPrefs only while
 * the instance is dirty, so callers can batch changes and then call Commit once. Saved games get
 * one key per game type and kind from GetPrefsKey, and all map games share a single key.
 */
using System;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using MiniJSON;

public class Backup
{
    /// <summary>
    /// These are the integer encodings used for every boolean stored here, so any stored value
    /// other than TRUE reads back as false.
    /// </summary>
    public const int TRUE = 1;
    public const int FALSE = 0;
    /// <summary>
    /// The key strings are what is stored on the device, so changing one makes values saved under
    /// the old string unreadable; for example, RUBIES is saved under STARS.
    /// </summary>
    public const string MUSIC = "MUSIC";
    public const string SOUND = "SOUND";
    public const string PASSED_BOARD = "PASSED_BOARD";
    public const string PASSED_EDIT_BOARD = "PASSED_EDIT_BOARD";
    public const string PASSED_LEVEL = "PASSED_LEVEL";
    public const string PASSED_EDIT_LEVEL = "PASSED_EDIT_LEVEL";
    public const string INVENTORY = "INVENTORY";
    public const string STRICT_FIGURES = "STRICT_FIGURES";
    public const string EARLY_TUTORIAL_PATH = "EARLY_TUT_PATH";
    public const string DATA_LINES_SURVIVAL = "DATA_LS";
    public const string DATA_LINES_TERMINATOR = "DATA_LT";
    public const string DATA_LINES_PLATES = "DATA_LP";
    public const string DATA_SHAPES_SURVIVAL = "DATA_SS";
    public const string DATA_SHAPES_TERMINATOR = "DATA_ST";
    public const string DATA_SHAPES_PLATES = "DATA_SP";
    public const string DATA_SHAPES_FIGURES = "DATA_SF";
    public const string DATA_MAP_GAME = "DATA_MAP";
    public const string FULL_VERSION = "FULL_V";
    public const string SHOW_INFO = "SHOW_I";
    public const string LEVELS_SCORES = "LEVELS_SCORES";
    public const string RUBIES = "STARS";
    public const string LIVES = "LIVES";
	public const string SOCIAL_SCORE_FOR_UPDATE = "FB_LEVEL_FOR_UPDATE";
    public const string SOCIAL_SCORE = "SOCIAL_SCORE";
    public const string REG_DATE = "REG_DATE";
    public const string CUR_LEVEL_NUM = "CUR_LEVEL_NUM";
    public const string CUR_LEVEL_RETRIES = "CUR_LEVEL_RETRIES";
    public const string NOTIF_ID = "NOTIF_ID";
    public const string NOTIF_LIFE_ID = "NOTIF_LIFE_ID";
    public const string NOTIF_GIFT_ID = "NOTIF_GIFT_ID";
    public const string NOTIF_REGULAR_GIFT_ID = "NOTIF_REGGIFT_ID";
    public const string ADX_1ST_BUY = "ADX_1ST_BUY";
    public const string ADX_REGISTRATION = "ADX_REGISTRATION";
    public const string ADX_1_DAY_RET = "ADX_1_DAY_RET";
    public const string ADX_7_DAY_RET = "ADX_7_DAY_RET";
    /// <summary>
    /// The GA_ keys are private and are read or written only through the gaFirst* properties below.
    /// </summary>
    private const string GA_FIRST_MAP = "GA_FIRST_MAP";
    private const string GA_FIRST_TOUCH = "GA_FIRST_TOUCH";
    private const string GA_FIRST_PASSINTRO = "GA_FIRST_PASSINTRO";
    private const string GA_FIRST_PLAY = "GA_FIRST_PLAY";
    public const string REGULAR_GIFTS = "REGULAR_GIFTS";
    
    ServerBackup m_serverBackup;
    /// <summary>
    /// This dirty flag is false after any write through this class and true after Commit has called
    /// PlayerPrefs.Save. It starts false, so the first Commit flushes.
    /// </summary>
    bool m_isSaved = false;

    /// <summary>
    /// This shared instance is created by the static initializer; Settings reads it from its own
    /// static initializers, and GameData reads it when recording progress.
    /// </summary>
    private static Backup s_instance = new Backup();
    public static Backup instance { get { return s_instance; } }

    /// <summary>
    /// Удаляем все ключи, которые не используются в данной версии
    /// </summary>
    public void DeleteUnusedKeys()
    {
        // Any exception from PlayerPrefs during this cleanup is caught and dropped.
        try
        {
            PlayerPrefs.DeleteKey("LOCKED_BOARD");
            PlayerPrefs.DeleteKey("LOCKED_EDIT_BOARD");
        }
        catch { }
    }

    public void InitServerBackup(string userId)
    {
    }

    public bool isServerBackupLoaded
    {
        get { return true; }
    }

    public bool fullVersion
    {
        // This is read from PlayerPrefs on each access, whereas Settings caches it in a static
        // field when its type initializes.
        get { return PlayerPrefs.GetInt(FULL_VERSION, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(FULL_VERSION, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public bool showInfo
    {
        get { return PlayerPrefs.GetInt(SHOW_INFO, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(SHOW_INFO, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public bool music
    {
        // Music and sound read as on when never stored, while the flags read with FALSE defaults
        // start off.
        get { return GetBool(MUSIC, true); }
        set { SaveBool(MUSIC, value); }
    }

    public bool sound
    {
        get { return GetBool(SOUND, true); }
        set { SaveBool(SOUND, value); }
    }

    public bool strictFigures
    {
        get { return GetBool(STRICT_FIGURES, false); }
        set { SaveBool(STRICT_FIGURES, value); }
    }

    public bool earlyTutorialPath
    {
        // This reads as true until something stores false.
        get { return GetBool(EARLY_TUTORIAL_PATH, true); }
        set { SaveBool(EARLY_TUTORIAL_PATH, value); }
    }

    public int passedLevel
    {
        get { return GetInt(PASSED_LEVEL, 0); } // Если данные не записаны, то считаем, что ни один уровень не был пройден
        // GameData.SetPlayerWon writes here only when the won level number is higher, so that path
        // never lowers the value.
        set { SaveInt(PASSED_LEVEL, value); }
    }

    public int passedEditLevel
    {
        // This is the counterpart of passedLevel that GameData.SetPlayerWon uses while
        // mapModel.isEditorMode is set.
        get { return PlayerPrefs.GetInt(PASSED_EDIT_LEVEL, 0); }
        set
        {
            PlayerPrefs.SetInt(PASSED_EDIT_LEVEL, value);
            m_isSaved = false;
        }
    }

    public int socialScoreForUpdate
    {
        // It reads -1 when nothing is stored, which separates an absent value from a stored 0.
        get { return PlayerPrefs.GetInt(SOCIAL_SCORE_FOR_UPDATE, -1); }
        set { SaveInt(SOCIAL_SCORE_FOR_UPDATE, value); }
    }

    public void SaveInventory(PersistentData persistentData)
    {
        // The whole dictionary is serialized as one JSON string; SaveByKey logs and swallows any
        // failure.
        SaveByKey(INVENTORY, persistentData);
    }

    public PersistentData LoadInventory()
    {
        return LoadByKey(INVENTORY);
    }

    public PersistentData LoadSavedGame(GameData data)
    {
        // The key comes from GetPrefsKey, so a map game reads DATA_MAP whatever its type and kind.
        string strJson = PlayerPrefs.GetString(GetPrefsKey(data.type, data.kind, data.isMapData));
        if (strJson != null && strJson != string.Empty)
        {
            try
            {
                // If the JSON is not an object, the as-cast gives null, the PersistentData
                // constructor throws ArgumentNullException, and the catch logs it, so the method
                // returns null.
                IDictionary<string, object> dict = Json.Deserialize(strJson) as IDictionary<string, object>;
                return new PersistentData(dict);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return null;
    }

    public void DeleteSavedGame(GameData data)
    {
        // Only the stored string is removed; data.persistentData is left as it is.
        PlayerPrefs.DeleteKey(GetPrefsKey(data.type, data.kind, data.isMapData));
        m_isSaved = false;
    }

    public void SaveGame(GameData data, PersistentData persistentData)
    {
        try
        {
            // If serializing throws, nothing is written and m_isSaved is not cleared; the
            // exception is only logged.
            string strJson = Json.Serialize(persistentData.dict);
            PlayerPrefs.SetString(GetPrefsKey(data.type, data.kind, data.isMapData), strJson);
            m_isSaved = false;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void SaveLevelsScores(PersistentData persistentData)
    {
        SaveByKey(LEVELS_SCORES, persistentData);
    }

    public PersistentData LoadLevelsScores()
    {
        return LoadByKey(LEVELS_SCORES);
    }

    public void SaveRubies(PersistentData persistentData)
    {
        SaveByKey(RUBIES, persistentData);
    }

    public PersistentData LoadRubies()
    {
        return LoadByKey(RUBIES);
    }

    public void SaveLives(PersistentData persistentData)
    {
        SaveByKey(LIVES, persistentData);
    }

    public PersistentData LoadLives()
    {
        return LoadByKey(LIVES);
    }

    public void SaveRegularGifts(PersistentData persistentData)
    {
        SaveByKey(REGULAR_GIFTS, persistentData);
    }

    public PersistentData LoadRegularGifts()
    {
        return LoadByKey(REGULAR_GIFTS);
    }

    /// <summary>
    /// All the typed Save* helpers go through here, and each call replaces any earlier string under
    /// the key.
    /// </summary>
    public void SaveByKey(string key, PersistentData persistentData)
    {
        try
        {
            string strJson = Json.Serialize(persistentData.dict);
            PlayerPrefs.SetString(key, strJson);
            m_isSaved = false;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Returns null for a missing or empty key, for JSON that is not an object, and for any parse
    /// error, so callers must treat null as nothing saved.
    /// </summary>
    public PersistentData LoadByKey(string key)
    {
        try
        {
            string strJson = PlayerPrefs.GetString(key);
            if (strJson != null && strJson != string.Empty)
            {
                IDictionary<string, object> dict = Json.Deserialize(strJson) as IDictionary<string, object>;
                return new PersistentData(dict);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return null;
    }

    public int notificationId
    {
        // All four notification ids read 0 until they are first stored.
        get { return GetInt(NOTIF_ID, 0); }
        set { SaveInt(NOTIF_ID, value); }
    }

    public int notificationLifeId
    {
        get { return GetInt(NOTIF_LIFE_ID, 0); }
        set { SaveInt(NOTIF_LIFE_ID, value); }
    }

    public int notificationGiftId
    {
        get { return GetInt(NOTIF_GIFT_ID, 0); }
        set { SaveInt(NOTIF_GIFT_ID, value); }
    }

    public int notificationRegularGiftId
    {
        get { return GetInt(NOTIF_REGULAR_GIFT_ID, 0); }
        set { SaveInt(NOTIF_REGULAR_GIFT_ID, value); }
    }

    public DateTime regDate
    {
        get
        {
            string strDate = null;
            strDate = PlayerPrefs.GetString(REG_DATE);
            if (strDate == null || strDate == string.Empty)
            {
                // An unset registration date reads as DateTime.MinValue.
                return DateTime.MinValue;
            }
            DateTime date = DateTime.MinValue;
            // The bool result is ignored, so a string that fails to parse also yields
            // DateTime.MinValue, because TryParseExact sets the out value to its default on
            // failure.
            DateTime.TryParseExact(strDate, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out date);
            return date;
        }
        set
        {
            // Only the date part is kept, so a value with a time of 14:30 reads back at midnight
            // of the same day.
            string strDate = string.Format("{0:yyyy-MM-dd}", value);
            PlayerPrefs.SetString(REG_DATE, strDate);
            m_isSaved = false;
        }
    }

    public int currLevelNum
    {
        get { return GetInt(CUR_LEVEL_NUM, 0); }
        set { SaveInt(CUR_LEVEL_NUM, value); }
    }

    public int currLevelRetries
    {
        get { return GetInt(CUR_LEVEL_RETRIES, 0); }
        set { SaveInt(CUR_LEVEL_RETRIES, value); }
    }

    public bool adxFirstBuy
    {
        // The four ADX flags share the 1/0 encoding and each reads false until set.
        get { return PlayerPrefs.GetInt(ADX_1ST_BUY, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(ADX_1ST_BUY, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public bool adxRegistration
    {
        get { return PlayerPrefs.GetInt(ADX_REGISTRATION, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(ADX_REGISTRATION, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public bool adxDay1ret
    {
        get { return PlayerPrefs.GetInt(ADX_1_DAY_RET, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(ADX_1_DAY_RET, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public bool adxDay7ret
    {
        get { return PlayerPrefs.GetInt(ADX_7_DAY_RET, FALSE) == TRUE; }
        set
        {
            PlayerPrefs.SetInt(ADX_7_DAY_RET, value ? TRUE : FALSE);
            m_isSaved = false;
        }
    }

    public int gaFirstMap
    {
        // The GA counters are ints that read 0 until stored.
        get { return GetInt(GA_FIRST_MAP, 0); }
        set { SaveInt(GA_FIRST_MAP, value); }
    }

    public int gaFirstTouch
    {
        get { return GetInt(GA_FIRST_TOUCH, 0); }
        set { SaveInt(GA_FIRST_TOUCH, value); }
    }

    public int gaFirstPassIntro
    {
        get { return GetInt(GA_FIRST_PASSINTRO, 0); }
        set { SaveInt(GA_FIRST_PASSINTRO, value); }
    }

    public int gaFirstPlay
    {
        get { return GetInt(GA_FIRST_PLAY, 0); }
        set { SaveInt(GA_FIRST_PLAY, value); }
    }

    bool GetBool(string key, bool def)
    {
        // The default is encoded with the same 1/0 scheme, so an unset key returns def. For
        // example, GetBool(MUSIC, true) on a fresh install asks for 1 and returns true.
        return PlayerPrefs.GetInt(key, def ? TRUE : FALSE) == TRUE;
    }

    void SaveBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? TRUE : FALSE);
        // Like every setter here, this clears m_isSaved so that the next Commit flushes.
        m_isSaved = false;
    }

    int GetInt(string key, int def)
    {
        return PlayerPrefs.GetInt(key, def);
    }

    void SaveInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        m_isSaved = false;
    }

    /// <summary>
    /// Делает бэкап в PlayerPrefs
    /// </summary>
    public void Commit()
    {
        // The disk write is skipped when no setter in this class has run since the last flush. A
        // change made directly through PlayerPrefs does not clear the flag and so does not trigger
        // this flush.
        if (m_isSaved) { return; }

        PlayerPrefs.Save();
        m_isSaved = true;
    }

    public string passedBoard
    {
        // This reads as an empty string when nothing is stored.
        get { return PlayerPrefs.GetString(PASSED_BOARD); }
        set
        {
            PlayerPrefs.SetString(PASSED_BOARD, value);
            m_isSaved = false;
        }
    }

    public string passedEditBoard
    {
        get { return PlayerPrefs.GetString(PASSED_EDIT_BOARD); }
        set
        {
            PlayerPrefs.SetString(PASSED_EDIT_BOARD, value);
            m_isSaved = false;
        }
    }

    /// <summary>
    /// Map data takes precedence, so isMapData returns DATA_MAP regardless of type and kind.
    /// Otherwise each listed type and kind pair gets its own key. Figures is listed only under
    /// Shapes, so Lines with Figures, or any unlisted pair, returns string.Empty.
    /// </summary>
    public static string GetPrefsKey(GameType type, GameKind kind, bool isMapData)
    {
        string strKey = string.Empty;
        if (isMapData)
        {
            strKey = DATA_MAP_GAME;
        }
        else if (type == GameType.Lines)
        {
            switch (kind)
            {
                case GameKind.Survival: strKey = DATA_LINES_SURVIVAL; break;
                case GameKind.Terminator: strKey = DATA_LINES_TERMINATOR; break;
                case GameKind.Plates: strKey = DATA_LINES_PLATES; break;
            }
        }
        else if (type == GameType.Shapes)
        {
            switch (kind)
            {
                case GameKind.Survival: strKey = DATA_SHAPES_SURVIVAL; break;
                case GameKind.Terminator: strKey = DATA_SHAPES_TERMINATOR; break;
                case GameKind.Plates: strKey = DATA_SHAPES_PLATES; break;
                case GameKind.Figures: strKey = DATA_SHAPES_FIGURES; break;
            }
        }
        return strKey;
    }
}
