/*
 * Holds tutorial texts keyed by TutorTextType and converts them to and from a string-keyed
 * dictionary whose keys are the enum member names. ToDict and InitFromDict are the two directions
 * of that conversion. GetTextOrDefault falls back to a second text type when the first has
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;

/**
 * 
 * Тексты обучения
 * 
 * */
public class TutorText
{
    private IDictionary<TutorTextType, string> m_textDict;

    public TutorText()
    {
        m_textDict = new Dictionary<TutorTextType, string>();
    }


    public IDictionary<string, object> ToDict()
    {
        // An empty map yields null, not an empty dictionary.
        if (m_textDict.Count == 0) return null;

        IDictionary<string, object> dict = new Dictionary<string, object>();

        foreach (TutorTextType textType in m_textDict.Keys)
        {
            dict[textType.ToString()] = m_textDict[textType];
        }

        return dict;
    }

    /**
     * 
     * Заполняет тексты из словаря
     * 
     * */
    public void InitFromDict(IDictionary<string, object> d)
    {
        // Old texts are dropped first, so a null argument leaves the map empty.
        m_textDict.Clear();
        if (d == null) return;

        foreach (string textType in d.Keys)
        {
            m_textDict[Helper.ToEnum<TutorTextType>(textType)] = d[textType].ToString();
        }
    }


    public string GetText(TutorTextType textType)
    {
        return m_textDict.ContainsKey(textType) ? m_textDict[textType] : string.Empty;
    }


    public string GetTextOrDefault(TutorTextType textType, TutorTextType defaultTextType)
    {
        string text = GetText(textType);

        // A missing text and an empty text both trigger the fallback, because GetText returns
        // string.Empty for a missing key.
        if (text.Length == 0)
        {
            text = GetText(defaultTextType);
        }

        return text;
    }


    public bool Has(TutorTextType textType)
    {
        return m_textDict.ContainsKey(textType);
    }


    public ICollection<TutorTextType> Keys { get { return m_textDict.Keys; } }


    public void SetText(TutorTextType textType, string text)
    {
        m_textDict[textType] = text;
        // Storing and then removing means a null text deletes the entry, so Has reports false for
        // it afterwards.
        if (text == null) m_textDict.Remove(textType);
    }


    public void Clear()
    {
        m_textDict.Clear();
    }
}
