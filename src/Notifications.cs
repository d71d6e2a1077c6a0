/*
 * Schedules and cancels local notifications for a new life, a friend's gift and a regular gift,
 * sending at most one per type while its scheduled id is still recorded. Ids come from a counter
 * persisted in Backup, and the last id issued for each type is also saved there so it can be
 * cancelled after a restart. Two per-instance dictionaries hold, for each type, the id scheduled
 * and the id last cancelled, with 0 meaning none. Constructing the object cancels any saved life
 * notification.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Notifications
{
    private const string ACTIVITY = "com.unity3d.player.UnityPlayerNativeActivity";
    
    private const string LIFE_MESSAGE = "You got one life!";
    private const string LIFE_TITLE = "Color Smash Story";
    
    private const string GIFT_MESSAGE = "You got a gift from your friend!";
    private const string GIFT_TITLE = "Color Smash Story";
    
    private const string REGULAR_GIFT_MESSAGE = "You got a gift!";
    private const string REGULAR_GIFT_TITLE = "Color Smash Story";

    /// <summary>
    /// The cancelled ids stop the same saved id from being cancelled twice by this instance.
    /// </summary>
    private IDictionary<LocalNotificationType, int> m_cancelledTypeIdDict;
    private IDictionary<LocalNotificationType, int> m_scheduledTypeIdDict;

    public Notifications()
    {
        this.Init();
        this.CancelLife(); //Cancel when app was on at the moment of next gift or life
    }  

    public void ScheduleLife(int livesExist, int periodForNew)
    {
        Debug.Log("call ScheduleLife livesExist = " + livesExist + " period = " + periodForNew);
        // Scheduled only when no lives remain and no life notification is recorded as scheduled.
        // The delay adds 5 seconds, so a period of 1800 fires after 1805.
        if(livesExist == 0 && m_scheduledTypeIdDict[LocalNotificationType.Life] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.Life);
            m_scheduledTypeIdDict[LocalNotificationType.Life] = id;
            Send(id, LIFE_TITLE, LIFE_MESSAGE, periodForNew + 5);

            Debug.Log("ScheduleLife id = " + id);
        }
    }

    public void ScheduleGift(int periodForNew)
    {
        // No condition on lives here; a gift is not rescheduled until CancelForType clears the
        // recorded id.
        if(m_scheduledTypeIdDict[LocalNotificationType.Gift] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.Gift);
            m_scheduledTypeIdDict[LocalNotificationType.Gift] = id;
            Send(id, GIFT_TITLE, GIFT_MESSAGE, periodForNew);

            Debug.Log("ScheduleGift id = " + id);
        }
    }

    public void ScheduleRegularGift(int periodForNew)
    {
        if(m_scheduledTypeIdDict[LocalNotificationType.RegularGift] == 0)
        {
            int id = GetAndSaveNewId(LocalNotificationType.RegularGift);
            m_scheduledTypeIdDict[LocalNotificationType.RegularGift] = id;
            Send(id, REGULAR_GIFT_TITLE, REGULAR_GIFT_MESSAGE, periodForNew);

            Debug.Log("ScheduleRegularGift id = " + id);
        }
    }

    public void CancelLife()
    {
        CancelForType(LocalNotificationType.Life);
    }

    public void CancelGift()
    {
        CancelForType(LocalNotificationType.Gift);
    }

    public void CancelRegularGift()
    {
        CancelForType(LocalNotificationType.RegularGift);
    }

    /// <summary>
    /// Reads the id saved in Backup, which cancelling does not clear, so this stays true after a
    /// cancel.
    /// </summary>
    public bool ExistsForType(LocalNotificationType type)
    {
        return (GetSavedId(type) != 0);
    }

    private void Init()
    {             
        if(m_cancelledTypeIdDict == null)
        {
            m_cancelledTypeIdDict = new Dictionary<LocalNotificationType, int>();        
            m_scheduledTypeIdDict = new Dictionary<LocalNotificationType, int>();        
            
            // Every enum value gets an entry, because the Schedule and Cancel methods index the
            // dictionaries directly.
            foreach(LocalNotificationType type in Enum.GetValues(typeof(LocalNotificationType)))
            {
                m_cancelledTypeIdDict[type] = 0;
                m_scheduledTypeIdDict[type] = 0;
            }
        }
    }

    private void CancelForType(LocalNotificationType notificationType)
    {
        int id = GetSavedId(notificationType);

        // An id of 0 means nothing was saved; an id already cancelled by this instance is skipped.
        if(id != 0 && id != m_cancelledTypeIdDict[notificationType])
        {
            m_cancelledTypeIdDict[notificationType] = id;

            //Anyway was cancelled!
            //Avoid add to scheduled for period of next visit.
            if(m_scheduledTypeIdDict[notificationType] == id)
            {
                m_scheduledTypeIdDict[notificationType] = 0;
            }

            this.Cancel(id);

            Debug.Log("Cancel id = " + id + " for type " + notificationType.ToString());
        }
    }

    /// <summary>
    /// Types not handled by the switch return 0.
    /// </summary>
    private int GetSavedId(LocalNotificationType notificationType)
    {
        int id = 0;

        switch(notificationType)
        {
        case LocalNotificationType.Life:
            id = Backup.instance.notificationLifeId;
            break;
        case LocalNotificationType.Gift:
            id = Backup.instance.notificationGiftId;
            break;
        case LocalNotificationType.RegularGift:
            id = Backup.instance.notificationRegularGiftId;
            break;
        }

        return id;
    }

    private int GetAndSaveNewId(LocalNotificationType notificationType)
    {
        int generalId = Backup.instance.notificationId;

        // For example, a stored MaxValue becomes 0 and the new id is 1; a negative value also
        // restarts at 1. Issued ids are therefore at least 1, keeping 0 free to mean none.
        if (generalId == Int32.MaxValue || generalId < 0)
            generalId = 0;

        int id = generalId + 1;

        Backup.instance.notificationId = id;

        switch(notificationType)
        {
        case LocalNotificationType.Life:
            Backup.instance.notificationLifeId = id;
            break;
        case LocalNotificationType.Gift:
            Backup.instance.notificationGiftId = id;
            break;
        case LocalNotificationType.RegularGift:
            Backup.instance.notificationRegularGiftId = id;
            break;
        }

        return id;
    }
    
    /// <summary>
    /// Sends a single, non-repeating notification after delaySec seconds, with sound and vibration,
    /// aimed at the ACTIVITY class.
    /// </summary>
    private void Send(int id, string title, string message, int delaySec)
    {        
        ELANNotification notification = new ELANNotification();

        notification.message = message;
	    notification.title = title;
	    notification.repetition = 0;
	    notification.delay = delaySec;
		notification.useSound = true;
		notification.useVibration = true;
	    notification.delayTypeTime = EnumTimeType.seconds;  
	    notification.ID = id;    
        notification.fullClassName = ACTIVITY;
                
        notification.send();
    }

    /// <summary>
    /// Cancelling needs only the id and the repetition setting.
    /// </summary>
    private void Cancel(int id)
    {
        ELANNotification notification = new ELANNotification();

        notification.repetition = 0;
        notification.ID = id;
        
        notification.cancel();
    }
}
