/*
 * Runs a fixed sequence of booster gifts spaced by SCHEDULE_INTERVALS days, saving the current
 * schedule index and due time through Backup. Activate loads the saved state and schedules the
 * next gift if the previous one was given. It also subscribes RechargeNotification to UnityPulse,
 * which keeps a local notification pointed at the due time and moved out of the nightly silence
 * period. Once the gift is due, ProcessAssignActualGift picks a random booster, shows the popup,
 * applies the gift and schedules the next one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class RegularGiftSystem
{
    private const string KEY_SCHEDULE_INDEX = "i";
    private const string KEY_SCHEDULE_TIME = "t";
    private const int BOOSTERS_PER_GIFT = 3;
    /// <summary>
    /// Days between gifts, indexed by scheduleIndex - 1. After the eighth gift no further gift is
    /// scheduled.
    /// </summary>
    private static int[] SCHEDULE_INTERVALS = { 1, 1, 1, 3, 3, 5, 5, 10 };
    private readonly int NOTIFICATION_RECHARGE_MINIMUM_REMAINING_SECONDS = 2 * 60; // 2 minutes
    private readonly int NOTIFICATION_RECHARGE_SHORT_TIMEOUT_SECONDS = 3 * 60; // 3 minutes
    private readonly int NOTIFICATION_RECHARGE_LONG_TIMEOUT_SECONDS = 60 * 60; // 1 hour
    private readonly TimeSpan m_silencePeriodStart = new TimeSpan(21, 0, 0); // 21:00 local time
    /// <summary>
    /// A start later than the finish means the silence spans midnight: it runs from 21:00 until
    /// 17:00 local time.
    /// </summary>
    private readonly TimeSpan m_silencePeriodFinish = new TimeSpan(17, 0, 0); // 17:00 local time
    private readonly bool m_silencePeriodIncludesMidnight;

    private bool m_active = false;
    private RegularGiftBox m_currentGift = null;
    private DateTime m_lastNotificationTime = DateTime.MinValue;
    
    public RegularGiftSystem()
    {
        m_silencePeriodIncludesMidnight = m_silencePeriodFinish < m_silencePeriodStart;
        Clear();
        UnityPulse.Init();
    }

    private void Clear()
    {
        m_currentGift = null;
    }

    public void Reset()
    {
        Clear();
        // Clear followed by SaveData writes an empty dictionary, so the LoadData that follows
        // restarts the schedule at index 1.
        SaveData();
        LoadData();
    }

    //===========================
    // COMMON FUNCTIONS
    //===========================
    public void Activate()
    {
        if (!m_active)
        {
            m_active = true;
            LoadData();
            // The m_active check keeps the handler from being subscribed twice.
            UnityPulse.instance.Subscribe(RechargeNotification);
        }
    }

    public bool ProcessAssignActualGift()
    {
        if (!m_active) { return false; }

        if (m_currentGift != null && m_currentGift.IsActual())
        {
            return ShowPopupGiftArrived();
        }
        return false;
    }

    private bool IsSilencePeriodActive(DateTime time)
    {
        TimeSpan local = time.ToLocalTime().TimeOfDay;
        if (m_silencePeriodIncludesMidnight) {
            return (local >= m_silencePeriodStart) || (local < m_silencePeriodFinish);
        }
        return (local >= m_silencePeriodStart) && (local < m_silencePeriodFinish);
    }

    private DateTime ShiftToTheEndOfSilencePeriod(DateTime targetTime)
    {
        DateTime result = targetTime.ToLocalTime();
        // Times before 17:00 move to 17:00 the same day, and later ones to 17:00 the next day. So
        // 03:00 becomes 17:00 today and 22:30 becomes 17:00 tomorrow. A UTC input is returned as
        // UTC.
        if (result.TimeOfDay < m_silencePeriodFinish)
        {
            result = result.Date.Add(m_silencePeriodFinish);
        }
        else
        {
            result = result.Date.Add(m_silencePeriodFinish).AddDays(1);
        }
        if (targetTime.Kind == DateTimeKind.Utc)
        {
            result = result.ToUniversalTime();
        }
        return result;
    }

    private DateTime FixBySilencePeriod(DateTime targetTime)
    {
        if (IsSilencePeriodActive(targetTime))
        {
            return ShiftToTheEndOfSilencePeriod(targetTime);
        }
        return targetTime;
    }

    //===========================
    // NOTIFICATION FUNCTIONS
    //===========================
    private void RechargeNotification()
    {
        if (m_currentGift != null && m_currentGift.scheduleTime != DateTime.MinValue)
        {
            DateTime now = DateTime.UtcNow;
            // A new notification is set only when none is recorded or the recorded one fires
            // within two minutes, so repeated pulses do not keep rescheduling it.
            if (m_lastNotificationTime < now.AddSeconds(NOTIFICATION_RECHARGE_MINIMUM_REMAINING_SECONDS))
            {
                // A future gift is announced three minutes after it becomes due, and an overdue
                // one an hour from now. For example, a gift due in 600 seconds gives 780.
                int delta = (int)(m_currentGift.scheduleTime.ToUniversalTime() - now).TotalSeconds;
                if (delta > 0)
                {
                    delta += NOTIFICATION_RECHARGE_SHORT_TIMEOUT_SECONDS;
                }
                else
                {
                    delta = NOTIFICATION_RECHARGE_LONG_TIMEOUT_SECONDS;
                }

                DateTime notificationTime = FixBySilencePeriod(now.AddSeconds(delta));
                int afterSeconds = (int)(notificationTime - now).TotalSeconds;

                ClearNotification(false);
                SetNotification(afterSeconds);
            }
        }
    }

    private void SetNotification(int afterSeconds)
    {
        m_lastNotificationTime = DateTime.UtcNow.AddSeconds(afterSeconds);
        CommonSpace.instance.notifications.ScheduleRegularGift(afterSeconds);
    }
    
    private void ClearNotification(bool always)
    {
        // With always false, the platform notification is cancelled only when one was recorded
        // here. LoadData passes true to drop any notification already scheduled.
        if (always || m_lastNotificationTime > DateTime.MinValue)
        {
            CommonSpace.instance.notifications.CancelRegularGift();
            m_lastNotificationTime = DateTime.MinValue;
        }
    }

    //===========================
    // DATA FUNCTIONS
    //===========================
    private void LoadData()
    {
        ClearNotification(true);

        RegularGiftBox result = null;
        PersistentData data = Backup.instance.LoadRegularGifts();
        System.Collections.IDictionary dict = (data != null ? data.dict : null) as System.Collections.IDictionary;
        if (dict != null)
        {
            result = new RegularGiftBox();
            result.scheduleIndex = GiftHelper.GetIntegerFromDict(dict, KEY_SCHEDULE_INDEX);
            result.scheduleTime = GiftHelper.GetDateTimeUTCFromDict(dict, KEY_SCHEDULE_TIME);

            if (result.scheduleIndex > 0)
            {
                // SaveData writes no time for a given gift, so a missing time marks the gift as
                // assigned. A missing or zero index means there is no gift, and the schedule
                // starts over.
                result.assigned = (result.scheduleTime == DateTime.MinValue);
            }
            else
            {
                result = null;
            }
        }
        m_currentGift = result;
        if (SetNextScheduledGift()) { SaveData(); }
    }

    private void SaveData()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if (m_currentGift != null)
        {
            GiftHelper.AddNotZeroIntegerToDict(dict, KEY_SCHEDULE_INDEX, m_currentGift.scheduleIndex);
            // giftUnit is not saved, so after a reload a due gift gets a new random booster.
            if (!m_currentGift.assigned) { GiftHelper.AddDateTimeUTCToDict(dict, KEY_SCHEDULE_TIME, m_currentGift.scheduleTime); }
        }

        Backup.instance.SaveRegularGifts(new PersistentData(dict));
    }

    //===========================
    // STATE FUNCTIONS
    //===========================
    private bool ShowPopupGiftArrived()
    {
        if (m_currentGift != null)
        {
            if (m_currentGift.giftUnit == null)
            {
                m_currentGift.giftUnit = RegularGiftUnit.CreateRandomInventory(BOOSTERS_PER_GIFT);
            }

            DFRegularGiftArrived giftArrived = MenuController.instance.dfRegularGiftArrived.GetComponent<DFRegularGiftArrived>();
            // The gift is applied right after the popup is shown, not when it closes, and true is
            // returned even if Apply fails.
            giftArrived.UpdateView(m_currentGift, null);
            giftArrived.Show();

            AssignCurrentGift(true);
            return true;
        }
        return false;
    }

    //===========================
    // SCHEDULE FUNCTIONS
    //===========================
    private bool SetNextScheduledGift()
    {
        int nextScheduleIndex = 1;
        if (m_currentGift != null)
        {
            if (m_currentGift.assigned)
            {
                nextScheduleIndex = m_currentGift.scheduleIndex + 1;
            }
            else
            {
                // An unassigned gift is still pending, so nothing is rescheduled.
                return false;
            }
        }
        ClearNotification(false);
        // Past the end of the table, the last assigned gift stays current and is saved without a
        // time, so later loads end up here again.
        if (nextScheduleIndex > SCHEDULE_INTERVALS.Length) { return false; }

        m_currentGift = new RegularGiftBox();
        m_currentGift.scheduleIndex = nextScheduleIndex;
        // For example, index 4 is due 3 days from now.
        m_currentGift.scheduleTime = DateTime.UtcNow.AddDays(SCHEDULE_INTERVALS[nextScheduleIndex - 1]);
        RechargeNotification();

        return true;
    }

    private void AssignCurrentGift(bool withInventoryEvent)
    {
        if (m_currentGift != null && m_currentGift.giftUnit != null && m_currentGift.IsActual() && m_currentGift.giftUnit.Apply(withInventoryEvent))
        {
            m_currentGift.assigned = true;
            // When a next gift exists, it replaces m_currentGift, so SaveData stores the newly
            // scheduled gift rather than the one just given.
            SetNextScheduledGift();
            SaveData();
        }
    }

}
