/*
 * Wraps a non-null string-keyed dictionary that Backup serializes as JSON and rebuilds. It holds
 * the caller's dictionary by reference rather than copying it.
 */
using System;
using System.Collections.Generic;

public class PersistentData
{
    private IDictionary<string, object> m_dict;

    public PersistentData(IDictionary<string, object> dict)
    {
        if (dict == null)
        {
            throw new ArgumentNullException("dict");
        }
        m_dict = dict;
    }

    public IDictionary<string, object> dict
    {
        get { return m_dict; }
    }
}
