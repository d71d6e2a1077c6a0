/*
 * Wraps a MapPlayListNew and tracks the current level, answering lookups by cycle, checkpoint name
 * or level number. Init must run before other calls: it picks a file-backed board source in editor
 * mode and an asset-backed one otherwise, builds the playlist, turns any saved passed-board name
 * into a level number, and sets the current level to one past the passed level. Progress lives in
 * Backup.instance, with separate fields for editor and play. The editing methods act only in
 * editor mode and return false otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapModel
{
    MapPlayListNew m_mapPlayList;
    int m_currentLevelNum;

    bool m_isEditorMode;
    BoardDataFile m_boardDataFile;

    public MapModel()
    {
        m_isInitialized = false;
    }

    bool m_isInitialized;
    public bool isInitialized { get { return m_isInitialized; } }

    public bool isEditorMode { get { return m_isEditorMode; } }

    public void Init(bool isEditorMode, IList<string> checkPointNames, IDictionary<string, int> mapCheckPointNameToIndex)
    {
        m_isEditorMode = isEditorMode;

        m_boardDataFile = isEditorMode ? new BoardDataFile(GameType.Shapes, GameKind.Survival) : new BoardDataAsset(GameType.Shapes, GameKind.Survival);
        m_mapPlayList = new MapPlayListNew();
        m_mapPlayList.Init(m_boardDataFile, checkPointNames, mapCheckPointNameToIndex);

        TmpConvertLevelNameToLevelNum();
        ValidateCurrentBoard();

        m_isInitialized = true;
    }

    /// <summary>
    /// If Backup holds a passed board name, it is replaced by its level number and the name is
    /// cleared, so later code reads only the level fields. An exception is swallowed and leaves
    /// whatever was not yet written unchanged.
    /// </summary>
    void TmpConvertLevelNameToLevelNum()
    {
        try{
        string name = m_isEditorMode ? Backup.instance.passedEditBoard : Backup.instance.passedBoard;
        if(name != null && name.Length > 0)
        {
            if(m_isEditorMode)
            {
                Backup.instance.passedEditLevel = GetLevelNumForLevelName(name);
                Backup.instance.passedEditBoard = string.Empty;
            }
            else
            {
                Backup.instance.passedLevel = GetLevelNumForLevelName(name);
                Backup.instance.passedBoard = string.Empty;
            }
        }
        }catch{}
    }

    public int GetCycleCount(int additionalLevelCount)
    {
        return m_mapPlayList.GetCycleCount(additionalLevelCount);
    }

    public int GetLevelNum(int cycle, string checkPointName, bool isValid)
    {
        return m_mapPlayList.GetLevelNum(cycle, checkPointName, isValid);
    }

    public int GetCurrentLevelNum()
    {
        return m_currentLevelNum;
    }

    public int GetLevelNumForLevelName(string levelFullName)
    {
        return m_mapPlayList.GetLevelNumForLevelName(levelFullName);
    }

    public string GetLevelFullName(int cycle, string checkPointName)
    {
        return m_mapPlayList.GetLevelFullName(cycle, checkPointName);
    }

    public string GetLevelFullName(int levelNum)
    {
        return m_mapPlayList.GetLevelFullName(levelNum);
    }

    public bool HasTutorial(string levelFullName)
    {
        return m_boardDataFile.TutorialExists(levelFullName);
    }

    public bool IsAfterLast(int levelNum, int additionalLevelCount)
    {
        return m_mapPlayList.IsAfterLast(levelNum, additionalLevelCount);
    }

    /// <summary>
    /// The name needs the "point_" prefix plus at least one more character: "point_3" is valid and
    /// "point_" is not. IsValidRoad applies the same rule with "leg_".
    /// </summary>
    public bool IsValidCheckPoint(string checkPointName)
    {
        return (checkPointName.Length > 6 && checkPointName.Substring(0, 6) == "point_");
    }

    public bool IsValidRoad(string roadName)
    {
        return (roadName.Length > 4 && roadName.Substring(0, 4) == "leg_");
    }

    public bool IsLevelInPlayList(string fullLevelName)
    {
        return m_mapPlayList.LevelExists(fullLevelName);
    }

    public bool IsLevelExists(int levelNum)
    {
        return m_mapPlayList.LevelExists(levelNum);
    }

    /// <summary>
    /// Levels up to and including the current one are accessible, while IsUnlocked uses a strict
    /// less-than. With current 5, level 5 is accessible but not unlocked.
    /// </summary>
    public bool IsLevelAccessible(int levelNum)
    {
        return (levelNum <= m_currentLevelNum);
    }

    public bool IsCurrent(string checkPointName, int cycle)
    {
        return (checkPointName == GetCurrentCheckpoint(cycle));
    }

    public bool IsUnlocked(string name, int cycle, bool isRoad)
    {
        // A road maps to its checkpoint by swapping its first four characters for "point_", so
        // "leg_7" becomes "point_7".
        if(isRoad)
            name = "point_" + name.Substring(4);
        int num = GetLevelNum(cycle, name, false);
        return num < m_currentLevelNum;
    }

    public int GetPassedLevel()
    {
        return m_isEditorMode ? Backup.instance.passedEditLevel : Backup.instance.passedLevel;
    }

    public void ValidateCurrentBoard()
    {
        int passedNum = GetPassedLevel();
        // The current level is one past the passed level: passed 0 gives current 1.
        m_currentLevelNum = passedNum + 1;
    }

    public int GetCycle(int levelNum)
    {
        return m_mapPlayList.GetCycle(levelNum);
    }

    public string GetCurrentCheckpoint(int cycle)
    {
        // Returns null when the current level lies in another cycle.
        if(m_mapPlayList.GetCycle(m_currentLevelNum) != cycle)
            return null;

        return m_mapPlayList.GetCheckPointName(m_currentLevelNum);
    }

    /// <summary>
    /// Expects a name like "SP/abc": 'L' first means Lines and anything else Shapes, while S, P and
    /// T second mean Survival, Plates and Terminator, and anything else Figures. "SP/abc" gives
    /// Shapes, Plates and "abc". Null input, no slash or a prefix shorter than two characters gives
    /// null with Lines and Terminator. Text after a second slash is dropped.
    /// </summary>
    public static string ParseLevelFullName(string levelFullName, out GameType type, out GameKind kind)
    {
        type = GameType.Lines;
        kind = GameKind.Terminator;

        string name = null;
        if(levelFullName != null)
        {
            string[] temp = levelFullName.Split(new char[] { '/' });
            if(temp.Length > 1 && temp[0].Length > 1)
            {
                name = temp[1];
                char t0 = temp[0][0];
                char k1 = temp[0][1];
                type = t0 == 'L' ? GameType.Lines : GameType.Shapes;
                kind = k1 == 'S' ? GameKind.Survival : (k1 == 'P' ? GameKind.Plates : (k1 == 'T' ? GameKind.Terminator : GameKind.Figures));
            }
        }

        return name;
    }


    // EDITOR

    public bool Delete(string fullLevelName)
    {
        return m_isEditorMode ? m_mapPlayList.Delete(m_boardDataFile, fullLevelName) : false;
    }

    public bool Set(string fullLevelName, string newFullLevelName)
    {
        return m_isEditorMode ? m_mapPlayList.Set(m_boardDataFile, fullLevelName, newFullLevelName) : false;
    }

    public bool Insert(string fullLevelName, string insertingFullLevelName)
    {
        return m_isEditorMode ? m_mapPlayList.Insert(m_boardDataFile, fullLevelName, insertingFullLevelName) : false;
    }
}
