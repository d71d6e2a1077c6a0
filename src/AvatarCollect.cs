/*
 * Drives idle effects on a collection avatar: an endless slow spin, a vertical bob, a scale pop
 * and a final tilt. Rotate and Pulse share one m_effect flag, so a call whose value matches the
 * flag does nothing.
 */
using UnityEngine;

public class AvatarCollect : MonoBehaviour {
	bool m_effect;
	Vector3 m_initPosition;

	public void Rotate(bool effect) {
		if(effect != m_effect) {
			m_effect = effect;
			if(m_effect) {
				// One full turn every 12 s, repeated forever until cancelled.
				LeanTween.rotateAround(gameObject, Vector3.back, 360, 12).setLoopClamp().setLoopCount(-1);
			}
			else {
				LeanTween.cancel(gameObject);
			}
		}
	}
	
	public void Pulse(bool effect) {
		if(effect != m_effect) {
			m_effect = effect;
			LeanTween.cancel(gameObject);
			if(m_effect) {
				Vector3 v;
				v = transform.eulerAngles;
				v.z = 0;
				transform.localEulerAngles = v;
				m_initPosition = transform.localPosition;
				// The z angle is zeroed and the start position saved, so turning the pulse off
				// puts the piece back where it began.
				LeanTween.moveLocalY(gameObject, gameObject.transform.localPosition.y + 0.15f, Random.Range(0.3f, 0.8f)).setLoopPingPong();
			}
			else {
				transform.localPosition = m_initPosition;
			}
		}
	}

	public void Effect() {
		LeanTween.scale(gameObject, Vector3.one * 1.0f, 1.0f).setEase(LeanTweenType.easeOutBack).setDelay(1.0f);
	}

	public void EffectFinished() {
		LeanTween.rotateZ(gameObject, -90, 0.2f).setDelay(0.5f);
	}
}
