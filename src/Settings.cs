/*
 * Holds the current game selection as shared state: one GameData per type and kind for the menu,
 * the one last started as a regular game, and a separate map game. SetGameTypeKind points the menu
 * at a slot, StartNewGame copies it into the running game, and ReturnToGame copies it back.
 * LoadSavedGame restores a saved session from Backup into the menu or map GameData, checking type,
 * kind, name and group before starting its board. Static full-version and info flags are read from
 * Backup once and written back when set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Settings
{
    public const int LIVES_COUNT_TO_BUY = 3;
    public const string DEFAULT_MOBILE_SOCIAL_NETWORK = "FB";
    public const string RESET_MAP_CODE = "1414";
    public const string FULL_VERSION_CODE = "314159";
    public const string INTRO_CODE = "2718";

    private GameData m_menuData;
    private GameData m_gameData;
    private GameData m_mapGameData;
    /// <summary>
    /// Static initializers run in textual order, so these read Backup before m_instance is created
    /// further down. m_isPlayerVersion is kept as the negation of m_isFullVersion both here and in
    /// the setter.
    /// </summary>
    private static bool m_isFullVersion = Backup.instance.fullVersion;
    private static bool m_isPlayerVersion = !m_isFullVersion;
    private static bool m_isShowInfo = Backup.instance.showInfo;
    private bool m_isAllLevelsAccessible = false;
    public bool isEarlyTutorialPath = true;
    public bool isStrictFigures = false;

    GameData[] m_arrGameData;

    public static string fullVersionPwd
    {
        get { return "full"; }
    }

    public static string resetMapPwd
    {
        get { return "rm"; }
    }

    public static string introPwd
    {
        get { return "in"; }
    }

    private Settings()
    {
        // There are seven slots, one per listed type and kind pair, placed by GetIndex. The
        // running game starts as Lines Survival, and the map game gets its own GameData with
        // isMapData set.
        m_arrGameData = new GameData[7];
        GameData data = new GameData(GameType.Lines, GameKind.Survival, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Lines, GameKind.Terminator, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Lines, GameKind.Plates, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Shapes, GameKind.Survival, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Shapes, GameKind.Terminator, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Shapes, GameKind.Plates, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        data = new GameData(GameType.Shapes, GameKind.Figures, false);
        m_arrGameData[GetIndex(data.type, data.kind)] = data;
        m_gameData = GetData(GameType.Lines, GameKind.Survival);
        m_mapGameData = new GameData(GameType.Lines, GameKind.Survival, true);
    }

    private static Settings m_instance = new Settings();
    public static Settings instance { get { return m_instance; } }

    public static bool isFullVersion
    {
        get { return m_isFullVersion; }
        set
        {
            m_isFullVersion = value;
            m_isPlayerVersion = !value;
            Backup.instance.fullVersion = m_isFullVersion;
            // Besides persisting the flag, the setter empties the levels ruby table, the goods and
            // the inventory table.
            CommonSpace.instance.levelsRubySystem.ClearTable();
            CommonSpace.instance.goods.Clear();
            Inventory.instance.table.Clear();
        }
    }

    public static bool isPlayerVersion
    {
        get { return m_isPlayerVersion; }
    }

    public static bool isShowInfo
    {
        get { return m_isShowInfo; }
        set
        {
            m_isShowInfo = value;
            Backup.instance.showInfo = m_isShowInfo;
        }
    }

    public bool isAllLevelsAccessible
    {
        get { return m_isAllLevelsAccessible; }
        set { m_isAllLevelsAccessible = value; }
    }

    public void SetGameTypeKind(GameType type, GameKind kind)
    {
        // This only points m_menuData at a shared slot; the slot objects are reused, so each slot
        // keeps its state across selections.
        m_menuData = GetData(type, kind);
    }

    public GameData GetGameData(bool isMapGame)
    {
        return isMapGame ? m_mapGameData : m_gameData;
    }

    public GameData GetMenuData()
    {
        return m_menuData;
    }

    public GameData mapGameData
    {
        get { return m_mapGameData; }
    }

    public void StartNewGame(bool isMapGame)
    {
        if (!isMapGame)
        {
            // Map games keep their own GameData, so only the regular game follows the menu
            // selection.
            m_gameData = m_menuData;
        }
    }

    public void ReturnToGame(bool isMapGame)
    {
        if (!isMapGame)
        {
            m_menuData = m_gameData;
        }
    }

    public bool isGameChanged
    {
        // This is a reference comparison: it is true when the menu points at a different slot than
        // the running game, including while m_menuData is still null.
        get { return m_gameData != m_menuData; }
    }

    int GetIndex(GameType type, GameKind kind)
    {
        // Pairs that are not listed, such as Lines with Figures, fall through to 0 and share the
        // Lines Survival slot.
        int i = 0;
        switch (type)
        {
            case GameType.Lines:
                {
                    switch (kind)
                    {
                        case GameKind.Survival: i = 0; break;
                        case GameKind.Terminator: i = 1; break;
                        case GameKind.Plates: i = 2; break;
                    }
                }
                break;
            case GameType.Shapes:
                {
                    switch (kind)
                    {
                        case GameKind.Survival: i = 3; break;
                        case GameKind.Terminator: i = 4; break;
                        case GameKind.Plates: i = 5; break;
                        case GameKind.Figures: i = 6; break;
                    }
                }
                break;
        }
        return i;
    }
    
    GameData GetData(GameType type, GameKind kind)
    {
        return m_arrGameData[GetIndex(type, kind)];
    }

    public bool LoadSavedGame(string levelName, bool isMapGame)
    {
        // Naming a level requires the save to be group 1 with that exact name, while the other
        // overload passes group 0, which accepts any name and group.
        return LoadSavedGame(levelName, 1, isMapGame);
    }

    public bool LoadSavedGame(bool isMapGame)
    {
        return LoadSavedGame(null, 0, isMapGame);
    }

    private bool LoadSavedGame(string levelName, int fileGroup, bool isMapGame)
    {
        GameData data = isMapGame ? m_mapGameData : m_menuData;
        // m_menuData is null until SetGameTypeKind runs, which gives false here for a regular
        // game.
        if (data == null)
        {
            return false;
        }

        try
        {
            return FromPersistentData(Backup.instance.LoadSavedGame(data), levelName, fileGroup, isMapGame);
        }
        catch(Exception e)
        {
            // Any exception from loading or restoring is logged and becomes false.
            Debug.LogException(e);
        }

        return false;
    }
    
    private bool FromPersistentData(PersistentData persistentData, string name, int fileGroup, bool isMapGame)
    {
        if (persistentData != null)
        {
            GameData data = isMapGame ? m_mapGameData : m_menuData;
            IDictionary<string, object> dict = persistentData.dict;
            object type, kind;
            dict.TryGetValue("type", out type);
            dict.TryGetValue("kind", out kind);
            // The stored type and kind are compared as strings with the enum names, so a missing
            // entry becomes an empty string and fails the match.
            if (type + string.Empty != data.type.ToString() || kind + string.Empty != data.kind.ToString())
            {
                return false;
            }

            object strName;
            dict.TryGetValue("name", out strName);
            if (name != null && strName + string.Empty != name)
            {
                return false;
            }

            object objGroup = 0;
            dict.TryGetValue("group", out objGroup);
            // The group must be stored as a boxed long. When the key is absent, TryGetValue sets
            // objGroup to null and this unboxing throws, which the caller catches.
            int group = (int)(long)objGroup;
            if (fileGroup > 0 && fileGroup != group)
            {
                return false;
            }

            BoardDataFile boardDataFile = null;
            // Group 1 loads through BoardDataAsset and group 2 through BoardDataFile; any other
            // group loads nothing, and the method returns false.
            if (group == 1)
            {
                boardDataFile = new BoardDataAsset(data.type, data.kind);
            }
            else if (group == 2)
            {
                boardDataFile = new BoardDataFile(data.type, data.kind);
            }
            if (boardDataFile != null && boardDataFile.LoadBoardData(strName + string.Empty))
            {
                // Map sessions start without a name list, so StartNextBoard keeps them on the same
                // board, while regular sessions get the file's saved level names to cycle through.
                if (isMapGame)
                {
                    data.StartBoard(boardDataFile, boardDataFile.boardData);
                }
                else
                {
                    data.StartBoard(boardDataFile, boardDataFile.boardData, boardDataFile.GetSavedLevelNamesArray());
                }
                // This is attached after StartBoard, which leaves persistentData alone, so the
                // restored dictionary stays with the session.
                data.persistentData = new PersistentData(dict);
                return true;
            }
        }
        return false;
    }
}
