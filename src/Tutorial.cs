/*
 * Keeps an ordered list of tutorial steps, loaded from and saved to a BoardDataFile as JSON,
 * together with one current step. The constructor reads the stored string through Init and
 * FromString, which wrap each element of the top-level "s" array in a TutorialStep without parsing
 * it. Parsing happens when a step becomes current through SetCurrentStep, or after CopyFromTo.
 * Save rebuilds the JSON from each step's dict and writes it unless it matches the string last
 * loaded. Steps are identified by their position in m_steps, so currentStepNum is found by
 * searching the list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/**
 * 
 * Обучение геймплею
 * 
 * */
public class Tutorial
{
    private IList<TutorialStep> m_steps;
    private TutorialStep m_currentStep;
    private BoardDataFile m_boardDataFile;
    /// <summary>
    /// The JSON text as last read by FromString; Save compares against it so that unchanged data is
    /// not written.
    /// </summary>
    private string m_loadedData;


    public Tutorial(BoardDataFile boardDataFile)
    {
        m_boardDataFile = boardDataFile;
        m_steps = new List<TutorialStep>();
        Init();
    }


    public int Count { get { return m_steps.Count; } }


    public TutorialStep currentStep { get { return m_currentStep; } }


    public int currentStepNum {
        get {
            // Returns -1 when no step is current.
            return m_currentStep == null ? -1 : m_steps.IndexOf(m_currentStep);
        }
    }

    /**
     * 
     * Установить текущий шаг - первый
     * 
     * */
    public void FirstStep()
    {
        SetCurrentStep(0);
    }


    /**
     * 
     * Установить текущим следующий шаг
     * 
     * */
    public void NextStep()
    {
        // With no current step, currentStepNum is -1, so this selects step 0. Past the end it
        // clears the current step. Example: with 3 steps and step 2 current, n is 3, so the
        // current step becomes null.
        SetCurrentStep(currentStepNum + 1);
    }


    /**
     * 
     * Установить текущим шаг с номером n
     * 
     * */
    public TutorialStep SetCurrentStep(int n)
    {
        if (n >= 0 && n < m_steps.Count)
        {
            m_currentStep = m_steps[n];
        }
        else
        {
            m_currentStep = null;
        }

        // Runs on every selection and refreshes the step's fields from its dict; nothing is parsed
        // when the current step becomes null.
        ParseStepData();

        return m_currentStep;
    }


    /**
     * 
     * Добавить новый шаг в конец (пустой)
     * и установить его текущим
     * 
     * */
    public TutorialStep AddAndSetCurrent()
    {
        // The new step has a null dict, and its constructor has already reset its parsed fields to
        // defaults.
        TutorialStep step = new TutorialStep();

        m_steps.Add(step);
        m_currentStep = step;

        return step;
    }


    /**
     * 
     * Добавить пустой шаг перед шагом stepNum
     * и установить его текущим
     * 
     * */
    public TutorialStep InsertBeforeAndSetCurrent(int stepNum)
    {
        TutorialStep step = new TutorialStep();

        // List.Insert accepts stepNum from 0 to Count inclusive; Count appends, and any other
        // value throws ArgumentOutOfRangeException.
        m_steps.Insert(stepNum, step);
        m_currentStep = step;

        return step;
    }


    /**
     * 
     * Скопировать данные из предпоследнего шага
     * в последний
     * 
     * */
    public void CopyPrevToLast()
    {
        int count = m_steps.Count;

        // With fewer than two steps the source index is negative, so CopyFromTo does nothing.
        CopyFromTo(count - 2, count - 1);
    }


    public void CopyFromTo(int from, int to)
    {
        int count = m_steps.Count;

        // A copy onto the same step, or with either index out of range, is ignored without error.
        if (from != to && from >= 0 && from < count && to >= 0 && to < count)
        {
            CopyData(m_steps[from], m_steps[to]);
            // Reparses the current step, which covers the case where the destination is the
            // current step.
            ParseStepData();
        }
    }


    public void CopyData(TutorialStep source, TutorialStep dest)
    {
        // The round trip through JSON gives dest its own dictionary instead of sharing the
        // source's. A source with a null dict produces a null string, which leaves dest cleared.
        dest.FromString(source.GetString());
    }


    /**
     * 
     * Последний шаг не содержит информации
     * 
     * */
    public bool isLastStepEmpty
    {
        get {
            bool empty = true;

            int lastNum = m_steps.Count - 1;
            // An empty list counts as empty.
            if (lastNum >= 0)
            {
                empty = m_steps[lastNum].isEmpty;
            }

            return empty;
        }
    }


    /**
     * 
     * Шаг stepNum не содержит информации
     * 
     * */
    public bool IsStepEmpty(int stepNum)
    {
        bool empty = true;

        if (stepNum >= 0 && stepNum < m_steps.Count)
        {
            empty = m_steps[stepNum].isEmpty;
        }

        return empty;
    }


    /**
     * 
     * Удалить последний шаг
     * 
     * */
    public void RemoveLastStep()
    {
        RemoveStep(m_steps.Count - 1);
    }


    public void RemoveStep(int stepNum)
    {
        if (stepNum >= 0 && stepNum < m_steps.Count)
        {
            // Drops the current reference so that it never points at a removed step.
            if (m_currentStep == m_steps[stepNum])
            {
                m_currentStep = null;
            }

            // Clearing before removal nulls the step's dict, so any reference still held elsewhere
            // sees an empty step.
            m_steps[stepNum].Clear();
            m_steps.RemoveAt(stepNum);
        }
    }


    public void Clear()
    {
        m_currentStep = null;

        foreach (TutorialStep step in m_steps)
        {
            step.Clear();
        }

        m_steps.Clear();
    }


    /**
     * 
     * Сохранить в файл, если данные изменились
     * 
     * */
    public void Save()
    {
        string s = GetString();

        // A null string is always written, even when nothing was loaded; any other string is
        // written only when it has changed. Example: if "X" was loaded and the steps serialize
        // back to "X", nothing is saved.
        if (s == null || s != m_loadedData)
        {
            m_boardDataFile.SaveTutorial(s);
        }
    }


    private void ParseStepData()
    {
        if (m_currentStep != null)
        {
            m_currentStep.ParseData();
        }
    }


    private void Init()
    {
        FromString(m_boardDataFile.LoadTutorial());
    }


    private string GetString()
    {
        string s = null;
        IDictionary<string, object> dict = GetDict();
        if (dict == null)
        {
            s = null;
        }
        else
        {
            s = Json.Serialize(dict);
        }

        return s;
    }


    private IDictionary<string, object> GetDict()
    {
        IDictionary<string, object> dict = null;
        if (m_steps.Count > 0)
        {
            // A lone step without data produces no dictionary, so it saves as null, the same as
            // having no steps.
            if (m_steps.Count > 1 || m_steps[0].dict != null)
            {
                dict = new Dictionary<string, object>();

                // Steps go under key "s", the key FromString reads back; a step with a null dict
                // becomes a null element.
                dict["s"] = GetArrayOfSteps();
            }
        }

        return dict;
    }


    private IDictionary<string, object>[] GetArrayOfSteps()
    {
        IDictionary<string, object>[] arr = new IDictionary<string, object>[m_steps.Count];

        for (int i = 0; i < m_steps.Count; i++)
        {
            arr[i] = m_steps[i].dict;
        }

        return arr;
    }


    private void FromString(string s)
    {
        // Clear also resets the current step, so loading always starts with no step selected.
        Clear();
        m_loadedData = s;
        // A null or empty string leaves the tutorial with zero steps.
        if (s != null && s != string.Empty)
        {
            IDictionary<string, object> dict = Json.Deserialize(s) as IDictionary<string, object>;
            if (dict.ContainsKey("s"))
            {
                IList<object> steps = (IList<object>)dict["s"];
                foreach (object stepObj in steps)
                {
                    TutorialStep step = new TutorialStep();
                    // Elements that are not JSON objects become steps with a null dict, and such
                    // steps count as empty.
                    step.dict = stepObj as IDictionary<string, object>;
                    // Steps are stored unparsed, and their fields stay at defaults until they are
                    // parsed as the current step.
                    m_steps.Add(step);
                }
            }
        }
    }
}
