/*
 * Tracks which board a game session is playing and how it moves to the next one. StartBoard
 * records the board file, the board data and an optional ordered list of board names, and marks
 * the session running. RestartBoard replays those three, and StartNextBoard advances through the
 * name list with wraparound. FinishBoard only marks the session finished, and SetPlayerWon records
 * map progress in Backup. Map sessions take their type and kind from each board they start.
 */
using UnityEngine;
using System;

public class GameData
{
    protected GameType m_type;
    protected GameKind m_kind;
    protected bool m_isFinished;
    protected bool m_isMapData;
    protected BoardDataFile m_boardDataFile;
    protected BoardData m_boardData;
    /// <summary>
    /// This is the ordered list that GetNextBoardData walks; when it is null, the next board is the
    /// current one.
    /// </summary>
    protected string[] m_boardNames;
    /// <summary>
    /// This is set from outside, for example by Settings after restoring a save, and StartBoard
    /// leaves it untouched.
    /// </summary>
    protected PersistentData m_persistentData;
    protected int m_levelNum;

    public GameData(GameType type, GameKind kind, bool isMapData)
    {
        m_type = type;
        m_kind = kind;
        m_isMapData = isMapData;
        // Первоначально данные не запущены
        m_isFinished = true;
    }

    /// <summary>
    /// This replaces type and kind without touching the board, and a later StartBoard on map data
    /// overwrites them again.
    /// </summary>
    public void SetGameTypeKind(GameType type, GameKind kind)
    {
        m_type = type;
        m_kind = kind;
    }

    public PersistentData persistentData
    {
        get { return m_persistentData; }
        set { m_persistentData = value; }
    }

    public GameType type
    {
        get { return m_type; }
    }

    public GameKind kind
    {
        get { return m_kind; }
    }

    public bool isMapData
    {
        get { return m_isMapData; }
    }

    public bool isFinished
    {
        get { return m_isFinished; }
    }


    public int levelNum
    {
        get { return m_levelNum; }
        set { m_levelNum = value; }
    }

    public void FinishBoard()
    {
        m_isFinished = true;
    }

    public void StartBoard(BoardDataFile boardDataFile, BoardData boardData)
    {
        StartBoard(boardDataFile, boardData, null);
    }

    public void StartBoard(BoardDataFile boardDataFile, BoardData boardData, string[] boardNames)
    {
        m_isFinished = false;
        m_boardDataFile = boardDataFile;
        m_boardData = boardData;
        m_boardNames = boardNames;
        if (m_isMapData)
        {
            // 2013/10/07
            // Перезаписываем при загрузке, т.к. могло поменяться состояние игры
            // в меню (заблокированы т.е. не запускались)
            m_type = boardData.type;
            m_kind = boardData.kind;
        }
    }

    public bool allowEdit 
    {
        // This is false until a board file has been started.
        get { return m_boardDataFile != null && m_boardDataFile.allowEdit; }
    }

    public void RestartBoard()
    {
        // The stored file, board and names are reused, so a map session also re-reads type and
        // kind from the board.
        StartBoard(m_boardDataFile, m_boardData, m_boardNames);
    }

    public void StartNextBoard()
    {
        // Перезагружаем с assets, если изменял редактор, чтобы данные, запущенные в игре, совпадали
        // с теми, что в редакторе
        if (allowEdit && m_boardDataFile.LoadBoardData(m_boardData.name))
        {
            // The reloaded copy replaces m_boardData, so GetNextBoardData looks up the current
            // name in the fresh data.
            m_boardData = m_boardDataFile.boardData;
        }
        StartBoard(m_boardDataFile, GetNextBoardData(), m_boardNames);
    }

    public void FinishCurrentBoard()
    {
        FinishBoard();
    }

    public void SetPlayerWon(bool playerWon)
    {
        // 2013/09/24
        // Записываем пройденный уровень
        if (playerWon && m_isMapData)
        {
            // Editor-mode wins go to passedEditLevel, keeping them apart from regular progress,
            // while losses and non-map wins change nothing.
            if (CommonSpace.instance.mapModel.isEditorMode)
            {
                if (Backup.instance.passedEditLevel < m_levelNum)
                {
                    Backup.instance.passedEditLevel = m_levelNum;
                }
            }
            else
            {
                // Progress only moves forward: with passedLevel at 5, winning level 3 leaves 5 and
                // winning level 7 stores 7.
                if (Backup.instance.passedLevel < m_levelNum)
                {
                    Backup.instance.passedLevel = m_levelNum;
                }
            }
        }
    }

    public BoardData boardData 
    {
        get { return m_boardData; }
    }

    public BoardDataFile boardDataFile
    {
        get { return m_boardDataFile; }
    }

    public override string ToString()
    {
        return string.Format("[GameData: m_type={0}, m_kind={1}, m_isFinished={2}]", m_type, m_kind, m_isFinished);
    }

    BoardData GetNextBoardData()
    {
        if (m_boardNames != null && m_boardDataFile != null)
        {
            // For example, with the names a, b, c and current board c, index 2 becomes 3 and wraps
            // to 0, so a is loaded next.
            int index = Array.IndexOf(m_boardNames, m_boardData.name); 
            if (index >= 0)
            {
                index++;
                if (index >= m_boardNames.Length)
                {
                    index = 0;
                }
                if (m_boardDataFile.LoadBoardData(m_boardNames[index]))
                {
                    return m_boardDataFile.boardData;
                }
            }
        }
        // This falls back to the current board when there is no list or file, when the current
        // name is not in the list, or when loading fails; StartNextBoard then restarts the same
        // board.
        return m_boardData;
    }
}
