/*
 * Maps level numbers to RubyFactorsData read from a text of "level=data" lines. For each level it
 * picks the entry with the greatest key not above that level and caches the answer per level.
 * Loading is lazy and happens once until Clear is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelsRubyFactorsTable
{
    private IDictionary<int, RubyFactorsData> m_table;
    private RubyFactorsData m_defaultData;

    private IDictionary<int, RubyFactorsData> m_cache;

    private bool m_isLoaded;

    public LevelsRubyFactorsTable()
    {
        m_table = new SortedDictionary<int, RubyFactorsData>();
        m_defaultData = new RubyFactorsData(null);

        m_cache = new Dictionary<int, RubyFactorsData>();
    }

    public RubyFactorsData GetStarsFactorData(int level)
    {
        Load();
        if (m_cache.ContainsKey(level)) { return m_cache[level]; }

        RubyFactorsData result = m_defaultData;

        // SortedDictionary enumerates keys in ascending order, so the scan can stop at the first
        // key above the level. With keys 1, 10 and 20, level 15 gets the entry for 10 and level 0
        // gets the default.
        foreach (KeyValuePair<int, RubyFactorsData> pair in m_table)
        {
            if (pair.Key <= level)
            {
                result = pair.Value;
            }
            else
            {
                break;
            }
        }
        m_cache[level] = result;

        return result;
    }

    public void Clear()
    {
        if (m_isLoaded)
        {
            m_table.Clear();
            m_cache.Clear();
            m_isLoaded = false;
        }
    }

    public void Load()
    {
        if (m_isLoaded) { return; }
        // The flag is set before parsing, so a load that throws is not retried until Clear.
        m_isLoaded = true;

        string data = LoadString();
        if (data != null)
        {
            string[] lines = data.Split('\n');
            foreach (string line in lines)
            {
                string[] parts = line.Split('=');
                // Lines without '=' are skipped. A non-numeric key makes int.Parse throw, and a
                // repeated key makes Add throw.
                if (parts.Length > 1) { m_table.Add(int.Parse(parts[0].Trim()), new RubyFactorsData(parts[1].Trim())); }
            }
        }
    }

    private string LoadString()
    {
        string result = null;
        if (Settings.isFullVersion)
        {
            BoardDataFile dataFile = new BoardDataFile(GameType.Shapes, GameKind.Survival);
            result = dataFile.LoadRubyFactorsByLevel();
            
            // The full version prefers the file and falls back to the bundled asset when the file
            // returns null.
            if (result == null)
            {
                //File not found, load from Resources
                dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
                result = dataFile.LoadRubyFactorsByLevel();
            }
        }
        else
        {
            BoardDataFile dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
            result = dataFile.LoadRubyFactorsByLevel();
        }
        return result;
    }
}
