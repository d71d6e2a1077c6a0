/*
 * Swings the object about its local y axis back and forth between minAngle and maxAngle. Each
 * swing has a random duration, and swings are separated by random pauses.
 */
using UnityEngine;

public class AvatarAnimation : MonoBehaviour {
	public float minInterval = 1;
	public float maxInterval = 3;
	public float minDuration = 1;
	public float maxDuration = 3;
	public float maxAngle = 30;
	public float minAngle = 0;
	
	float m_animationTime = -1;
	float m_duration;
	bool m_isForward;
	
	void Start () {
		Init(true);
	}
	
	void Update () {
		if(m_animationTime >= 0 && Time.time >= m_animationTime) {
			LeanTween.rotateLocal(gameObject, new Vector3(0, m_isForward ? maxAngle : minAngle, 0), m_duration);
			Init(false);
		}
	}
	
	void Init(bool firstTime) {
		m_isForward = !m_isForward;
		m_duration = Random.Range(minDuration, maxDuration);
		// The first call schedules time 0, so the first swing starts on the next Update. Later
		// swings wait a random interval plus the current swing's duration, and the direction flips
		// on each call.
		m_animationTime = firstTime ? 0 : Time.time + Random.Range(minInterval, maxInterval) + m_duration;
	}
}
