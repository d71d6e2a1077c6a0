/*
 * Holds the best score and ruby count reached on one level, plus a flag marking that the result
 * still needs a social save. It converts to and from a dictionary with short keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelScore
{
    private int m_score;
    private int m_rubies;
    private int m_levelNum;
    private bool m_isSocialNotSaved;

    public LevelScore(int levelNum, int score, int rubies, bool isSocialNotSaved)
    {
        m_levelNum = levelNum;
        m_score = score;
        m_rubies = rubies;
        m_isSocialNotSaved = isSocialNotSaved;
    }

    /// <summary>
    /// Score and rubies are each raised to their maximum independently. For example, a stored 100
    /// with 2 rubies and a new 80 with 3 rubies keeps 100, stores 3 and returns true. A change sets
    /// the unsaved flag only when the kept score is positive.
    /// </summary>
    public bool UpdateScoreStars(int score, int rubies)
    {
        bool updated = false;
        if (score > m_score)
        {
            m_score = score;
            updated = true;
        }

        if (rubies > m_rubies)
        {
            m_rubies = rubies;
            updated = true;
        }

        if (updated && m_score > 0) { SocialNotSaved(); }
        return updated;
    }

    public int levelNum { get { return m_levelNum; } }
    public int score { get { return m_score; } }
    public int rubies { get { return m_rubies; } }
    public bool isSocialNotSaved { get { return m_isSocialNotSaved; } }

    public void SocialSaved() { m_isSocialNotSaved = false; }
    public void SocialNotSaved() { m_isSocialNotSaved = true; }

    public IDictionary<string, object> ToDict()
    {
        IDictionary<string, object> result = new Dictionary<string, object>();

        result["n"] = m_levelNum;
        result["sc"] = m_score;
        result["st"] = m_rubies;

        // The "x" key is written only when the result is unsaved; FromDict treats its mere
        // presence as unsaved.
        if (m_isSocialNotSaved) { result["x"] = 1; }
        return result;
    }

    public static LevelScore FromDict(IDictionary<string, object> dict)
    {
        if (dict == null) { return null; }

        string levelName = dict.ContainsKey("l") ? dict["l"].ToString() : string.Empty;
        int score = dict.ContainsKey("sc") ? Helper.ToInt(dict["sc"]) : 0;
        int rubies = dict.ContainsKey("st") ? Helper.ToInt(dict["st"]) : 0;
        int levelNum = dict.ContainsKey("n") ? Helper.ToInt(dict["n"]) : 0;
        bool isSocialNotSaved = dict.ContainsKey("x");

        // When no level number is stored but a level name under "l" is, the number is looked up
        // from the map model.
        if (levelNum == 0 && levelName.Length > 0)
        {
            levelNum = CommonSpace.instance.mapModel.GetLevelNumForLevelName(levelName);
        }

        return new LevelScore(levelNum, score, rubies, isSocialNotSaved);
    }

    public override string ToString()
    {
        return string.Format("[LevelScore: m_levelNum={0}, m_score={1}, m_rubies={2}]", m_levelNum, m_score, m_rubies);
    }
}
