/*
 * Plays an animation after random delays between minSeconds and maxSeconds. An Animator is
 * preferred, playing the state named stateName; otherwise the legacy Animation plays a random clip
 * from animationName. With neither component, the script disables itself.
 */
using UnityEngine;

public class RandomAnimation : MonoBehaviour {
	public float maxSeconds = 5;
	public float minSeconds = 0;
	public bool startRandom = true;
	public string stateName = "Anim";
	
	public string[] animationName;
	
	private float m_nextAnimationTime;
	private Animator m_anim;
	private int m_stateHash;
	// Use this for initialization
	void Start () {
		m_anim = GetComponent<Animator> ();
		if(m_anim != null) {
			m_stateHash = Animator.StringToHash (stateName);
			if(startRandom) {
				SetNextTime ();
			}
		} else if(animation == null) {
			enabled = false;
		} else if(startRandom) {
			SetNextTime();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// With startRandom false, m_nextAnimationTime stays 0, so the first Update plays at once.
		if(Time.time >= m_nextAnimationTime) {
			PlayAnimation();
			SetNextTime();
		}
	}

	private void PlayAnimation() {
		if(m_anim != null) {
			m_anim.Play(m_stateHash);
		} else if(animation != null) {
			if(animationName.Length > 0) {
				// Integer Random.Range excludes the upper bound, so the index is always in range.
				string anim = animationName[UnityEngine.Random.Range(0, animationName.Length)];
				if(animation.isPlaying) {
					animation.CrossFade(anim, 0.5f);
				} else {
					animation.Play(anim);
				}
			} else {
				animation.Play ();
			}
		}
	}

	private void SetNextTime() {
		m_nextAnimationTime = UnityEngine.Random.Range (minSeconds, maxSeconds) + Time.time;
	}
}
