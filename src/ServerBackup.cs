/*
 * Keeps a per-user key/value dictionary under a fixed network string and pushes it through
 * DBParseBackup. The constructor sets the network and user id and then calls Load, which hands
 * this instance to DBParseBackup.Load. m_dict stays null until SetDict supplies one, and while it
 * is null, getters return their defaults and every save is skipped. Each typed Save writes one key
 * and then sends the whole dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServerBackup
{
    private const bool IS_SAFE = false;

    IDictionary<string, object> m_dict;

    string m_userId;

    string m_network;

    DBParseBackup m_dbParseBackup;

    public ServerBackup(string userId)
    {
        m_network = "VK";
        m_userId = userId;
        Load();
    }

    public string network
    {
        get { return m_network; }
    }

    public string userId
    {
        get { return m_userId; }
    }

    public void SavePersistentData(string key, PersistentData persistentData)
    {
        Save(key, persistentData.dict);
    }

    public void SaveBool(string key, bool value)
    {
        Save(key, value);
    }

    public void SaveInt(string key, int value)
    {
        Save(key, value);
    }

    public void SaveString(string key, string value)
    {
        Save(key, value);
    }

    public PersistentData GetPersistentData(string key)
    {
        object obj = null;
        if (m_dict == null)
        {
            return null;
        }
        m_dict.TryGetValue(key, out obj);
        // A stored value that is not a dictionary makes the as-cast null, and the PersistentData
        // constructor then throws ArgumentNullException.
        return obj == null ? null : new PersistentData(obj as IDictionary<string, object>);
    }

    public bool GetBool(string key, bool defaultValue)
    {
        object obj = null;
        if (m_dict == null || !m_dict.TryGetValue(key, out obj))
        {
            return defaultValue;
        }
        // The value is unboxed directly, so a stored non-bool throws InvalidCastException.
        return (bool)obj;
    }

    public int GetInt(string key, int defaultValue)
    {
        object obj = null;
        if (m_dict == null || !m_dict.TryGetValue(key, out obj))
        {
            return defaultValue;
        }
        // This accepts a boxed int or a boxed long and narrows the long to int; any other type
        // throws.
        return obj is int ? (int)obj : (int)(long)obj;
    }

    public string GetString(string key, string defaultValue)
    {
        object obj = null;
        if (m_dict == null || !m_dict.TryGetValue(key, out obj))
        {
            return defaultValue;
        }
        // A non-string value yields null rather than defaultValue.
        return obj as string;
    }
	
    /// <summary>
    /// Skipped, like Save, until Load has supplied a dictionary.
    /// </summary>
    void Save(string key, object value)
    {
        if (m_dict == null)
        {
            return;
        }
        m_dict[key] = value;
        Save();
    }

	void Save()
    {
        if (m_dict == null)
        {
            return;
        }

        // The backup object is created lazily here as well as in Load, so either path can run
        // first.
        if (m_dbParseBackup == null)
        {
            m_dbParseBackup = new DBParseBackup();
        }

        try
        {
            m_dbParseBackup.Save(m_userId, m_network, m_dict);
        }
        catch(Exception e)
        {
            // Failures are only logged, and the in-memory dictionary keeps the new value either
            // way.
            Debug.LogError(e);
        }
    }

    void Load()
    {
        if (m_dbParseBackup == null)
        {
            m_dbParseBackup = new DBParseBackup();
        }

        try
        {
            m_dbParseBackup.Load(this);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
    
    /// <summary>
    /// A null argument keeps the existing dictionary or creates an empty one, so after any call
    /// isLoaded is true and saves go through.
    /// </summary>
    public void SetDict(IDictionary<string, object> dict) 
    {
        if (dict != null) 
        {
            m_dict = dict;
        }
        if (m_dict == null) 
        {
            m_dict = new Dictionary<string, object>();
        }
    }
    
    public bool isLoaded
    {
        get { return m_dict != null; }
    }
}
