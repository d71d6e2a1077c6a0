/*
 * Maps level numbers to InventoryTableData read lazily from "level=types" lines. Every public
 * query calls Load first; Load reads the text once, from a file in the full version with an asset
 * fallback, or from the asset otherwise. A level without its own entry takes the data of the
 * nearest lower listed level, or the all-unlocked default below the first entry. GetNewOpenedTypes
 * reports which types a listed level adds over the previous one, and Clear empties the table so
 * the next query reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelsInventoriesTable
{
    private IDictionary<int, InventoryTableData> m_table;
    private InventoryTableData m_defaultData;
    private bool m_isLoaded;

	public LevelsInventoriesTable()
	{
        // Kept sorted by level so the lookups can stop at the first key above the wanted level.
        m_table = new SortedDictionary<int, InventoryTableData>();
        m_defaultData = new InventoryTableData(null);
	}

    /// <summary>
    /// Example: entries at 1, 5 and 10; level 7 passes 1 and 5, stops at 10 and returns level 5's
    /// data, while level 0 returns the default.
    /// </summary>
    public InventoryTableData GetInventoryTableData(int level)
    {
        Load();
        
        InventoryTableData data = m_defaultData;
        foreach (var item in m_table)
        {
            if (item.Key <= level)
            {
                data = item.Value;
            }
            else
            {
                break;
            }
        }
        return data;
    }

    public IList<InventoryType> GetNewOpenedTypes(int level)
    {
        Load();

        // Only a level with its own entry can open new types; other levels give null, not an empty
        // list.
        if (level <= 0 || !m_table.ContainsKey(level))
        {
            return null;
        }

        InventoryTableData prevData = null;
        // For level 1, or when no entry lies at or below level - 1, prevData stays null and the
        // result is null.
        if (level > 1)
        {
            int prevLevel = level-1;

            foreach (var item in m_table)
            {
                if (item.Key <= prevLevel)
                {
                    prevData = item.Value;
                }
                else
                {
                    break;
                }
            }
        }

        // Stays null when no type is new, so callers must check for null.
        IList<InventoryType> list = null;

        if (prevData != null)
        {
            foreach (var type in m_table[level].types)
            {
                if (!prevData.Contains(type))
                {
                    if (list == null) {
                        list = new List<InventoryType>();
                    }
                    list.Add(type);
                }
            }
        }

        return list;
    }

    public void Clear()
    {
        if (m_isLoaded)
        {
            m_table.Clear();
            m_isLoaded = false;
        }
    }

    public void Load()
    {
        if (m_isLoaded)
        {
            return;
        }

        // Set before reading, so a missing text is not looked for again until Clear.
        m_isLoaded = true;

        string text = LoadString();

        if (text != null)
        {
            string[] lines = text.Split('\n');
            foreach (var line in lines)
            {
                // Lines without '=' are skipped and only the text between the first and second '='
                // is used; Trim strips a trailing '\r'. int.Parse throws on a non-numeric key, and
                // Add throws on a repeated level.
                string[] keyValue = line.Split('=');
                if (keyValue.Length > 1)
                {
                    m_table.Add(int.Parse(keyValue[0].Trim()), new InventoryTableData(keyValue[1].Trim()));
                }
            }
        }
    }

    string LoadString()
    {
        string text = null;

        // The full version prefers the file and falls back to the asset when the file yields null.
        if (Settings.isFullVersion)
        {
            BoardDataFile file = new BoardDataFile(GameType.Shapes, GameKind.Survival);
            text = file.LoadInventoriesByLevel();
            if (text == null)
            {
                file = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
                text = file.LoadInventoriesByLevel();
            }
        }
        else
        {
            BoardDataFile file = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
            text = file.LoadInventoriesByLevel();
        }
        
        return text;
    }
}
