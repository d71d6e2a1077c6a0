/*
 * Wraps one tutorial step as a JSON-style dictionary and exposes fields parsed from it: an
 * optional inventory kind from "inv", a game-info element from "inf", a figure key from "fkey",
 * and texts from either "t" or "tt". ParseData copies those keys into the public fields and into
 * TutorText. FromString and GetString convert the dictionary to and from JSON. Neither setting
 * dict nor FromString reparses, so the fields stay stale until ParseData runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/**
 * 
 * Шаг обучения
 * 
 * */
public class TutorialStep
{
    public InventoryType? inventory;
    public string figureKey;
    public GameInfoElement gameInfoElement;

    private IDictionary<string, object> m_dict;
    private TutorText m_tutorText = new TutorText();


    public TutorialStep()
    {
        ParseData();
    }


    public TutorText tutorText { get { return m_tutorText; } }


    public IDictionary<string, object> dict
    {
        get { return m_dict; }
        set { m_dict = value; }
    }


    public void Clear()
    {
        m_dict = null;
        ParseData();
    }


    /**
     * 
     * Нету ходов/ячеек
     * 
     * */
    public bool isEmpty
    {
        get {
            // An existing dict must hold a list under "b"; a list with no elements makes the step
            // empty.
            return m_dict == null || ((IList<object>)m_dict["b"]).Count == 0;
        }
    }


    /**
     * 
     * Задать данные из строки
     * 
     * */
    public void FromString(string s)
    {
        Clear();
        // Clear runs first, so null, empty or unparsable input leaves the step with no dict and
        // default fields. A JSON value that is not an object also ends up as a null dict.
        if (s == null || s == string.Empty) return;

        try
        {
            m_dict = Json.Deserialize(s) as IDictionary<string, object>;
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }


    /**
     * 
     * Вернуть строковое представление
     * 
     * */
    public string GetString()
    {
        string s = null;
        if (m_dict != null)
        {
            try
            {
                s = Json.Serialize(m_dict);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        return s;
    }


    /**
     * 
     * Разобрать объект данных
     * 
     * */
    public void ParseData()
    {
        // Without data, every parsed field returns to its default.
        if (m_dict == null)
        {
            m_tutorText.Clear();
            inventory = null;
            figureKey = null;
            gameInfoElement = GameInfoElement.NoInfo;
        }
        else
        {
            // An exception partway through keeps the fields already set and leaves the later ones
            // at their previous values; the texts were cleared before that point.
            try
            {
                m_tutorText.Clear();

                if (m_dict.ContainsKey("inv"))
                {
                    inventory = Helper.ToEnum<InventoryType>(m_dict["inv"].ToString());
                }
                else
                {
                    inventory = null;
                }

                if (m_dict.ContainsKey("inf"))
                {
                    gameInfoElement = Helper.ToEnum<GameInfoElement>(m_dict["inf"].ToString());
                }
                else
                {
                    gameInfoElement = GameInfoElement.NoInfo;
                }

                // A single string under "t" takes precedence and becomes the Step text. "tt" is
                // read only when "t" is absent, as a map from text-type names to strings.
                if (m_dict.ContainsKey("t"))
                {
                    m_tutorText.SetText(TutorTextType.Step, m_dict["t"].ToString());
                }
                else if (m_dict.ContainsKey("tt"))
                {
                    m_tutorText.InitFromDict(m_dict["tt"] as IDictionary<string, object>);
                }

                if (m_dict.ContainsKey("fkey"))
                {
                    figureKey = m_dict["fkey"].ToString();
                }
                else
                {
                    figureKey = null;
                }

            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
