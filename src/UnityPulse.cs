/*
 * Runs a coroutine on a hidden, persistent object that calls every subscribed action once right
 * away and then every 30 seconds. Init creates that object once and must run before instance is
 * used. The first subscription starts the beat and removing the last handler stops it, so the
 * coroutine runs only while someone listens.
 */
using UnityEngine;
using System.Collections;


public class UnityPulse : MonoBehaviour
{
	const int BEAT_PERIOD_SECONDS = 30;

	static GameObject s_unityPulse;

	static UnityPulse s_instance = null;
	public static UnityPulse instance
	{
		get
		{
			return s_instance;
		}
	}


	public static void Init()
	{
		if (s_unityPulse == null)
		{
			s_unityPulse = new GameObject();
			s_unityPulse.name = "~UnityPulse";
			s_instance = s_unityPulse.AddComponent<UnityPulse>();
			s_unityPulse.isStatic = true;
			s_unityPulse.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(s_unityPulse);
		}
	}

	System.Action m_eventBeat;
	bool m_active;
	IEnumerator m_beat;


	//--------------------------------------------------------------------------
	public void Subscribe(System.Action action)
	{
		try
		{
			m_eventBeat += action;
			if ((!m_active) && (m_eventBeat.GetInvocationList().Length > 0))
			{
				BeatStart();
			}
		}
		catch
		{
		}
	}

	//--------------------------------------------------------------------------
	public void Unsubscribe(System.Action action)
	{
		try
		{
			m_eventBeat -= action;
			// Removing the last handler leaves the delegate null, which this check treats as no
			// listeners.
			if (m_active && ((m_eventBeat == null) || (m_eventBeat.GetInvocationList().Length < 1)))
			{
				BeatStop();
			}
		}
		catch
		{
		}
	}

	//--------------------------------------------------------------------------
	void OnDestroy()
	{
		BeatStop();
	}

	//--------------------------------------------------------------------------
	void BeatStart()
	{
		Debug.Log("BeatStart");
		m_active = true;
		m_beat = Beat();
		StartCoroutine(m_beat);
	}

	//--------------------------------------------------------------------------
	void BeatStop()
	{
		Debug.Log("BeatStop");
		m_active = false;
		if (m_beat != null)
		{
			StopCoroutine(m_beat);
			m_beat = null;
		}
	}

	//--------------------------------------------------------------------------
	IEnumerator Beat()
	{
		// The loop fires immediately on start, then every 30 seconds, until BeatStop stops it.
		while (m_active)
		{
			// The field is read on every beat, so handlers added or removed during a wait take
			// effect at the next call.
			if(m_eventBeat != null)
			{
				m_eventBeat();
			}
			yield return new WaitForSeconds(BEAT_PERIOD_SECONDS);
		}
	}
}
