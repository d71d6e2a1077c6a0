/*
 * Maps level thresholds to life regrowth intervals read from the LifeByLevelMinutes text resource,
 * with one key=value pair of minutes per line, and answers in seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LifeGrowIntervalTable
{
    private const int DEFAULT_INTERVAL_SEC = 300; 
    private IDictionary<int, int> m_table;

    public LifeGrowIntervalTable()
    {
        // Sorted keys let GetIntervalSec stop at the first threshold above the level.
        m_table = new SortedDictionary<int, int>();
    }

    public int GetIntervalSec(int level)
    {
        // Takes the value of the highest key not above level: with 1=5 and 10=8, level 12 gives 8
        // minutes, or 480 seconds, while level 0 or a value of 0 gives the 300-second default.
        int intervalMin = 0;
        foreach (KeyValuePair<int, int> kv in m_table)
        {
            if (kv.Key <= level)
            {
                intervalMin = kv.Value;
            }
            else
            {
                break;
            }
        }

        int intervalSec;
        if (intervalMin == 0)
        {
            intervalSec = DEFAULT_INTERVAL_SEC;
        }
        else
        {
            intervalSec = intervalMin * 60;
        }
        return intervalSec;
    }

    public void Load()
    {
        m_table.Clear();
        TextAsset t = Resources.Load<TextAsset>("LifeByLevelMinutes");
        if (t != null)
        {
            string text = t.text;
            string[] lines = text.Split(new char[] { '\n' });
            foreach (string line in lines)
            {
                string[] fields = line.Split(new char[] { '=' });
                if (fields.Length > 1)
                {
                    // Lines without '=' are skipped; int.Parse throws on non-numeric text, and Add
                    // throws on a repeated key.
                    m_table.Add(
                        int.Parse(fields[0].Trim()),
                        int.Parse(fields[1].Trim())
                    );
                }
            }

            Resources.UnloadAsset(t);
        }
    }
}
