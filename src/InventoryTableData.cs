/*
 * Holds the set of inventory types named in one comma-separated entry, or stands for every type
 * unlocked when built from null. Parse turns each non-empty token into a key through
 * Helper.ToEnum; IsUnlocked also honors the all-unlocked mode, while Contains and types see only
 * the explicit list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class InventoryTableData
{
    private IDictionary<InventoryType, bool> m_dict;

    /// <summary>
    /// True only for an instance built from null; it then reports every type unlocked while its
    /// type list stays empty.
    /// </summary>
    private bool m_isAll;

    public InventoryTableData(string s)
	{
        m_dict = new Dictionary<InventoryType, bool>();
        if (s != null)
        {
            Parse(s);
        }
        else
        {
            m_isAll = true;
        }
	}

    void Parse(string s)
    {
        // Empty tokens, as from a trailing comma, are skipped; a repeated name collapses into one
        // key because the indexer overwrites.
        string[] types = s.Split(',');
        foreach (var item in types)
        {
            if (item.Length > 0)
            {
                InventoryType type = Helper.ToEnum<InventoryType>(item);
                m_dict[type] = true;
            }
        }
    }

    public bool IsUnlocked(InventoryType type)
    {
        return m_dict.ContainsKey(type) || m_isAll;
    }

    /// <summary>
    /// Ignores the all-unlocked mode, so the null-built default contains nothing.
    /// </summary>
    public bool Contains(InventoryType type)
    {
        return m_dict.ContainsKey(type);
    }

    public ICollection<InventoryType> types
    {
        get { return m_dict.Keys; }
    }

    public override string ToString()
    {
        return string.Format("[InventoryTableData: types={0}, isAll={1}]", types, m_isAll);
    }
}
