/*
 * Reports app opens, launches, registration, retention, level and sale events to AdXTracking under
 * CLIENTID. Awake makes the first instance the static instance, loads the one-time flags from
 * Backup, then reports the app open, registration and retention. Each one-time event is sent only
 * while its flag is false; after that the flag is set in memory and in Backup, so later runs skip
 * it. Every call is wrapped so an exception is logged and swallowed.
 */
using UnityEngine;

public class TrackerAdX : MonoBehaviour
{
	public const string CLIENTID = "YOUR_ADX_CLIENT_ID";
	public const string APPLEITUNESID = "APPLEITUNESID";
	
	// instance
	private static TrackerAdX s_instance;
	
	bool m_becomeDepositor;
	bool m_registration;
	bool m_day1retantion;
	bool m_day7retantion;
	
	public static TrackerAdX instance {
		get{ return s_instance; }
	}
	
	void Awake()
	{
		// A later instance does not replace the first, but it still runs the rest of Awake and
		// sends its own reports.
		if (s_instance == null) {
			s_instance = this;
		}
		m_becomeDepositor = Backup.instance.adxFirstBuy;
		m_registration = Backup.instance.adxRegistration;
		m_day1retantion = Backup.instance.adxDay1ret;
		m_day7retantion = Backup.instance.adxDay7ret;

		AppOpen();
		Registration();
		Retention();
	}
	
	void OnEnable()
	{
	}
	
	private void OnApplicationPause(bool pauseStatus) 
	{
		// Only resuming (pauseStatus false) counts as a game launch.
		if (!pauseStatus){
			GameLaunch();
		}
	}
	
	public void GameLaunch()
	{
		try
		{
			AdXTracking.SendAdXEvent(CLIENTID,"gamelaunches_count","1",string.Empty);
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}

	public void AppOpen()
	{
		try
		{
			AdXTracking.reportAppOpen(CLIENTID,APPLEITUNESID);
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}
	
	public void Registration()
	{
		try
		{
			if(!m_registration)
			{
				AdXTracking.SendAdXEvent(CLIENTID,"registration_count","1",string.Empty);
				// The flag is set only after the send returns, so a send that throws leaves it
				// false and the event is tried again on a later call.
				m_registration = true;
				Backup.instance.adxRegistration = true;
			}
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}
	
	public void LevelReached()
	{
		try
		{
			AdXTracking.SendAdXEvent(CLIENTID,"reachesfifthlevel_count","1",string.Empty);
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}
	
	public void Retention()
	{
		try
		{
			int day = GetDay();
			// Fires only when the day count is exactly 1 or 7 at the time this runs; if no launch
			// happens on that day, the event is never sent.
			if(!m_day1retantion && day == 1)
			{
				AdXTracking.SendAdXEvent(CLIENTID,"day_1_retention","1",string.Empty);
				m_day1retantion = true;
				Backup.instance.adxDay1ret = true;
			}
			if(!m_day7retantion && day == 7)
			{
				AdXTracking.SendAdXEvent(CLIENTID,"day_7_retention","1",string.Empty);
				m_day7retantion = true;
				Backup.instance.adxDay7ret = true;
			}
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}
	
	public void Sale()
	{
		try
		{
			AdXTracking.SendAdXEvent(CLIENTID,"sale_count","1",string.Empty);
			// Each sale also reports a fixed value of "1.00" in USD, and only the first sale ever
			// sends become_depositor.
			AdXTracking.SendAdXEvent(CLIENTID,"sale_value", "1.00", "USD");
			if(!m_becomeDepositor)
			{
				AdXTracking.SendAdXEvent(CLIENTID,"become_depositor","1",string.Empty);
				m_becomeDepositor = true;
				Backup.instance.adxFirstBuy = true;
			}
		}
        catch (System.Exception e)
        {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Counts whole days from the stored registration date to the start of today, e.g. a
	/// registration seven days before today gives 7; an unset date (DateTime.MinValue) gives 0.
	/// </summary>
	int GetDay()
	{
		int day = 0;
		System.DateTime regDate = Backup.instance.regDate;
		if (regDate != System.DateTime.MinValue)
		{
			day = (System.DateTime.Today).Subtract(regDate).Days;
		}
		return day;
	}
}
