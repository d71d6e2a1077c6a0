/*
 * Drives the social connection from a scene object: socialConnect.Update runs every frame, and a
 * coroutine started in Start requests data every 30 seconds and tries a score update on every
 * eleventh pass. Clearing m_isRunning ends the loop at its next wake-up.
 */
using UnityEngine;
using System.Collections;

public class SocialUpdater : MonoBehaviour {
	
	private const float INTERVAL_SEC = 30;  
	
	private int m_counter;
	private bool m_isRunning;
	private float m_updateInterval = INTERVAL_SEC;
	
	private void Start() {
		StartUpdate();
	}
	
	private void Update() {
		CommonSpace.instance.socialConnect.Update();
	}
	
	private void OnDestroy() {
		StopUpdate();
	}
	
	private IEnumerator SocialUpdate() {
		while(m_isRunning) {
			// The counter is incremented before the comparison, so of the passes at 0, 30 ... 300
			// s, the eleventh reaches 11 and triggers the first score update.
			if (++m_counter > 10) {
				CommonSpace.instance.socialConnect.TryUpdateScore();
				m_counter = 0;
			}
			CommonSpace.instance.socialConnect.TryRequestData();
			yield return new WaitForSeconds(m_updateInterval);
		}
	} 

	public void StopUpdate() {
		m_isRunning = false;
		StopCoroutine(SocialUpdate());
	}

	public void StartUpdate() {
		m_isRunning = true;
		StartCoroutine(SocialUpdate());
	}
}
