/*
 * Keeps the player's lives count and a single regrowth timer, persisted through Backup.instance,
 * regrowing lives one at a time up to a cap. The UTC date m_newLifeDate marks when the growing
 * life is due, and DateTime.MinValue means nothing is growing. A one-second coroutine adds a due
 * life, starts the next timer when below the cap and fires LivesChanged. AddLivesAfterInterval
 * catches up several lives at once at startup and on resume. Purchases and gifts add lives
 * directly, while LooseLifeTemporary and ReturnLifeLimit lower and restore the cap.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Snapshot of the system state for listeners; added is nonzero only in LivesAdded events.
/// </summary>
public struct LivesSystemEvent
{
    public int lives;
    public int added;
    public int level;
    public int intervalSec;
    public bool isGrowing;
    /// <summary>
    /// Seconds until the growing life is due: int.MaxValue when none is growing, negative once
    /// overdue.
    /// </summary>
    public int secondsLast;

    public override string ToString()
    {
        return string.Format("[LivesSystemEvent: lives={0}, added={1}, level={2}, intervalSec={3}, isGrowing={4}, secondsLast={5}]", lives, added, level, intervalSec, isGrowing, secondsLast);
    }
}


public class LivesSystem : MonoBehaviour
{
    public delegate void LivesChangedEventHandler(LivesSystemEvent e);
    public event LivesChangedEventHandler LivesChanged;
    public delegate void LivesAddedEventHandler(LivesSystemEvent e);
    public event LivesAddedEventHandler LivesAdded;

    private const int MAX_GROWING_LIVES = 3;
    private const int START_LIVES = 3;
    private const float UPDATE_INTERVAL_SEC = 1f;
    
    private LifeGrowIntervalTable m_table;
    private int m_lives;
    private int m_newLifeGrowIntervalSec;
    private DateTime m_newLifeDate = DateTime.MinValue;
    private bool m_isLoaded = false;
    /// <summary>
    /// Starts at MAX_GROWING_LIVES; each LooseLifeTemporary lowers it by one until ReturnLifeLimit
    /// restores it.
    /// </summary>
    private int m_maxGrowingLives = MAX_GROWING_LIVES;
    /// <summary>
    /// Cached level used for the interval lookup; left unchanged while the map is in editor mode.
    /// </summary>
    private int m_level = 1;

    private void Awake()
    {
        Init();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // On resume, lives whose timers ran out during the pause are credited.
        if (!pauseStatus)
        {
            AddLivesAfterInterval();
        }
    }

    public LivesSystemEvent GetLivesSystemEvent()
    {
        return CreateLivesSystemEvent();
    }

    public bool isLoaded
    {
        get 
        { 
            return m_isLoaded; 
        }
    }

    public int lives
    {
        get
        {
            return m_lives;
        }

    } 

    public int newLifeGrowIntervalSec
    {
        get
        {
            return m_newLifeGrowIntervalSec;
        }
    }

    public bool canGrowNewLife
    {
        get
        {
            return  m_lives < m_maxGrowingLives && m_newLifeDate == DateTime.MinValue;   
        }
    }

    public bool lifeIsGrowing
    {
        get 
        {
            return m_newLifeDate != DateTime.MinValue;
        }
    }

    public bool canAddPresentedLife
    {
        get
        {
            return m_lives < m_maxGrowingLives;
        }
    }

    public int GetSecToNewLife()
    {
        if (m_newLifeDate == DateTime.MinValue)
        {
            return int.MaxValue;
        }

        // Negative once the due date has passed: a date 5.3 seconds ago gives -5.
        return (int)(m_newLifeDate - DateTime.UtcNow).TotalSeconds;

    }

    public void LooseLifeTemporary()
    {
        // Lowering the cap and the lives together keeps their gap unchanged, so canGrowNewLife
        // does not start a timer because of this loss.
        if (m_lives > 0)
        {
            --m_maxGrowingLives;
            --m_lives;
            Save();
            OnLivesChanged();   
        }
    }

    public void ReturnLifeLimit(bool withLife)
    {
        m_maxGrowingLives = MAX_GROWING_LIVES;

        if (withLife)
        {
            ++m_lives;
            Save();
        }

        OnLivesChanged();

        // Without the life, lives may stay below the cap, so a notification is rescheduled for any
        // running timer.
        if (!withLife)
        {
            int secToLife = GetSecToNewLife();
            if (secToLife < int.MaxValue)
            {
                CommonSpace.instance.notifications.ScheduleLife(m_lives, secToLife);
            }
        }
    }

    public void AddGrownLife(bool isFireEvent)
    {
        if (m_newLifeDate != DateTime.MinValue)
        {
            if (GetSecToNewLife() <= 0)
            {
                CommonSpace.instance.notifications.CancelLife();
                m_newLifeDate = DateTime.MinValue;
                // A due life at or above the cap is dropped: the timer is cleared and saved
                // without adding a life.
                if (m_lives >= m_maxGrowingLives)
                {
                    Save();
                    return;
                }
                ++m_lives;
                Save();

                if (isFireEvent)
                {
                    OnLivesChanged();
                }

                // LivesAdded is sent regardless of isFireEvent.
                OnLivesAdded(1);
            }
        }
    }

    public int AddPresentedLife(int count)
    {
        int added = 0;
        // Adds lives only up to the cap: with lives 2, cap 3 and count 3, one life is added and 1
        // is returned.
        while (count-- > 0)
        {
            if (!canAddPresentedLife)
            {
                break;
            }
            ++m_lives;
            ++added;
        }

        if (added > 0)
        {
            CommonSpace.instance.notifications.CancelLife();
            Save();
            OnLivesChanged();
            OnLivesAdded(added);
        }

        return added;
    }

    public int AddBoughtLife(int count)
    {
        // Bought lives ignore the cap, so lives can exceed MAX_GROWING_LIVES.
        m_lives += count;
        CommonSpace.instance.notifications.CancelLife();
        Save();
        OnLivesChanged();
        OnLivesAdded(count);

        return count;
    }

    public void RemoveLives(bool save)
    {
        // Zero lives with a zero interval is the state that AddLivesAfterInterval refills with
        // START_LIVES, which Reset relies on.
        m_lives = 0;
        m_newLifeGrowIntervalSec = 0;
        m_newLifeDate = DateTime.MinValue;
        if (save)
        {
            Save();
        }
        OnLivesChanged();
    }

    public void Reset()
    {
        RemoveLives(false);
        m_level = 1;
        AddLivesAfterInterval();
    }

    private void Init()
    {
        // Order matters: the table must exist before the coroutine can start a timer, and Load
        // must run before the catch-up so it works on the stored values.
        LoadLiveGrowIntervalTable();
        Load();
        AddLivesAfterInterval();
        StartCoroutine(UpdateLives());

        int secToLife = GetSecToNewLife();
        if (secToLife < int.MaxValue)
        {
            CommonSpace.instance.notifications.ScheduleLife(m_lives, secToLife);
        }
    }

    private IEnumerator UpdateLives()
    {
        for (; ; )
        {
            AddGrownLife(false);
            StartGrowNewLife(false);
            OnLivesChanged();
            yield return new WaitForSeconds(UPDATE_INTERVAL_SEC);
        }
    }

    private void StartGrowNewLife(bool isFireEvent)
    {
        if (!canGrowNewLife)
        {
            return;
        }
        // The interval depends on the current level, so no timer starts until the map can report
        // it.
        if (!CommonSpace.instance.mapModel.isInitialized)
        {
            return;
        }

        m_newLifeGrowIntervalSec = GetNewLiveGrowIntervalSec(GetCurrentLevel());
        DateTime now = DateTime.UtcNow;
        m_newLifeDate = now.AddSeconds(m_newLifeGrowIntervalSec);
        Save();

        if (isFireEvent)
        {
            OnLivesChanged();
        }
    }

    private int GetCurrentLevel()
    {
        MapModel m = CommonSpace.instance.mapModel;
        if (!m.isEditorMode)
        {
            m_level = m.GetCurrentLevelNum();
        }
        return m_level;
    }

    private int GetNewLiveGrowIntervalSec(int level)
    {
        return m_table.GetIntervalSec(level);
    }

    private void AddLivesAfterInterval()
    {
        // No lives and no interval ever set is treated as a fresh state and filled with
        // START_LIVES at level 1.
        if (m_lives == 0 && m_newLifeGrowIntervalSec <= 0)
        {
            m_lives = START_LIVES;
            m_level = 1;
            Save();
            OnLivesChanged();
            return;
        }

        if (m_lives >= m_maxGrowingLives || m_newLifeGrowIntervalSec <= 0 || m_newLifeDate == DateTime.MinValue)
        {
            OnLivesChanged();
            return;
        }

        DateTime now = DateTime.UtcNow;
        if (now < m_newLifeDate)
        {
            return;
        }

        // Each overdue interval adds a life and moves the due date forward by one interval. With
        // lives 1, cap 3, interval 300 and a due date 400 s ago, the first pass gives 2 lives due
        // 100 s ago, and the second gives 3, reaching the cap and clearing the timer.
        int diffLives = m_maxGrowingLives - m_lives;

        for (int i = 0; i < diffLives; i++)
        {
            if (m_newLifeDate < now)
            {
                m_lives++;
                // если вырастает макс. жизней - что-то делать с таймером
                if (m_lives == m_maxGrowingLives)
                {
                    m_newLifeDate = DateTime.MinValue;
                }
                else
                {
                    m_newLifeDate = m_newLifeDate.AddSeconds(m_newLifeGrowIntervalSec);
                }
            }
            else
            {
                break;
            }
        }

        Save();
        OnLivesChanged();
    }

    private void OnLivesChanged()
    {
        if (LivesChanged != null)
        { 
            LivesSystemEvent e = CreateLivesSystemEvent();
            LivesChanged(e);
        }
    }

    private void OnLivesAdded(int added)
    {
        if (LivesAdded != null)
        {
            LivesSystemEvent e = CreateLivesSystemEvent();
            e.added = added;
            LivesAdded(e);
        }
    }

    private LivesSystemEvent CreateLivesSystemEvent()
    {
        LivesSystemEvent e;
                e = new LivesSystemEvent();
                e.added = 0;
                e.lives = m_lives;
                e.intervalSec = m_newLifeGrowIntervalSec;
                e.level = m_level;
                e.isGrowing = lifeIsGrowing;
                e.secondsLast = GetSecToNewLife();
        return e;
    }
    private void LoadLiveGrowIntervalTable()
    {
        m_table = new LifeGrowIntervalTable();
        m_table.Load();
    }

    private void Save()
    {
        // These keys must match the ones read in Load.
        IDictionary<string, object> dict = new Dictionary<string, object>()
        {
            { "l", m_lives },
            { "i", m_newLifeGrowIntervalSec },
            { "d", m_newLifeDate },
            { "lvl", m_level }
        };

        PersistentData data = new PersistentData(dict);
        Backup.instance.SaveLives(data);
    }

    private void Load()
    {
        PersistentData data = Backup.instance.LoadLives();
        if (data != null)
        {
            m_lives = Helper.ToInt(data.dict["l"]);
            m_newLifeGrowIntervalSec = Helper.ToInt(data.dict["i"]);
            // The date is read back by parsing its string form.
            m_newLifeDate = DateTime.Parse(data.dict["d"].ToString());
            m_level = Helper.ToInt(data.dict["lvl"]);

        }

        // Set even when nothing was stored, which leaves the field defaults in place.
        m_isLoaded = true;
    }
}
