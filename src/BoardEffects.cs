/*
 * Creates and manages the board's visual and audio effects as children of this object: one-shot
 * prefabs removed by timed Destroy calls, at most one persistent shield instance, and two child
 * objects whose audio is started, stopped or muted. Start must run before the audio methods can
 * act, because it looks up both children and subscribes to the sound-mute event. Chest effects are
 * counted while they run, and callers can read that count through isCollectRubyEffect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoardEffects : MonoBehaviour {
	public GameObject prefabShuffleEffect;
	public GameObject prefabShieldEffect;
	public GameObject prefabChest;
	public GameObject prefabBigBooster;
	public GameObject prefabSmashEffect;
	public GameObject prefabBonusEffect;
	
	private GameObject m_shieldEffect;
	private GameObject m_volumeEffect;
	private GameObject m_fireSoundEffect;
	/// <summary>
	/// Goes up when a chest effect starts and down after the delay returned by Chest.Init, so
	/// overlapping chests keep it above zero until the last one ends.
	/// </summary>
	private int m_collectRubyEffect;
	
	public bool isCollectRubyEffect { get { return m_collectRubyEffect > 0; } }
	
	// Use this for initialization
	void Start () {
		// Both children must exist under this transform, or the .gameObject access throws before
		// the mute handler is subscribed.
		m_volumeEffect = transform.FindChild("fx_magic").gameObject;
		m_fireSoundEffect = transform.FindChild("FireSoundEffect").gameObject;
		
		CommonSpace.instance.SoundMuted += OnSoundMuted;
		// Applies the current mute state at once, because subscribing does not run the handler.
		OnSoundMuted(CommonSpace.instance.isSoundMuted);
	}
	
	public void CollectRubyEffect(int newStarsCount, IList<Vector3> starPositions, int startPosIndex) {
		if (prefabChest == null)
			return;
		
		++m_collectRubyEffect;
		GameObject fx_chest = Instantiate(prefabChest, transform.position, prefabChest.transform.rotation) as GameObject;
		Chest chest = fx_chest.AddComponent<Chest>();
		fx_chest.transform.parent = transform;
		// Init returns the effect's length in seconds, and that value decides when the counter is
		// decremented.
		float delay = chest.Init(newStarsCount, starPositions, startPosIndex, 
			prefabBigBooster, prefabBonusEffect);

		LeanTween.delayedCall(delay, () => {
			--m_collectRubyEffect;
		});
	}
	
	public void ShowShuffleEffect() {
		if (prefabShuffleEffect != null) {
			GameObject fx_shuffle = Instantiate(prefabShuffleEffect, transform.position, prefabShuffleEffect.transform.rotation) as GameObject;
			// Shifted 2 units along its own negative z axis before it is parented.
			fx_shuffle.transform.Translate(0.0f, 0.0f, -2.0f);
			fx_shuffle.transform.parent = transform;
			Helper.SetGameEffectLayer(fx_shuffle);
			Destroy(fx_shuffle, 3.0f);
		}
	}

	public void ShowInventoryShieldEffect(bool show) {
		if (prefabShieldEffect != null) {
			// Repeated show calls while a shield exists are ignored, and hide does nothing when
			// there is none, so at most one instance exists.
			if (show && m_shieldEffect == null) {
				GameObject fx_shield = Instantiate(prefabShieldEffect, transform.position, prefabShieldEffect.transform.rotation) as GameObject;
				fx_shield.transform.Translate(0.0f, 0.0f, -2.0f);
				fx_shield.transform.parent = transform;
				m_shieldEffect = fx_shield;
			} 
			else if (!show && m_shieldEffect != null) {
				Destroy(m_shieldEffect);
				m_shieldEffect = null;
			}
		}
	}

	public void VolumeEffect(bool show) {
		if (m_volumeEffect != null) {
			// The object is activated before Play, since an AudioSource on an inactive object does
			// not play.
			m_volumeEffect.SetActive(show);
			if (show)
				m_volumeEffect.audio.Play();
			else
				m_volumeEffect.audio.Stop();
		}
	}
	
	public void FireSoundEffect(bool active) {
		if (m_fireSoundEffect != null) {
			if (active) {
				m_fireSoundEffect.audio.Play();
			}
			else {
				m_fireSoundEffect.audio.Stop();
			}
		}
	}
	
	private void OnSoundMuted(bool isMuted) {
		if (m_volumeEffect != null) {
			var orgActive = m_volumeEffect.activeSelf;
			// Activates the object only for as long as it takes to set the mute flag, then
			// restores its earlier active state, so muting never changes visibility.
			m_volumeEffect.SetActive(true);
			m_volumeEffect.audio.mute = isMuted;
			m_volumeEffect.SetActive(orgActive);
		}
		
		if (m_fireSoundEffect != null) {
			var orgActive = m_fireSoundEffect.activeSelf;
			m_fireSoundEffect.SetActive(true);
			m_fireSoundEffect.audio.mute = isMuted;
			m_fireSoundEffect.SetActive(orgActive);
		}
	}
	
	public void SmashEffect() {
		if (prefabSmashEffect != null) {
			var delay = 0.3f;
			var time = 1.0f;
			var duration = 0.1f;
			
			// Spawned with identity rotation so the -4 translate moves along world z, and only
			// then given the prefab's rotation.
			var fx = Instantiate(prefabSmashEffect, transform.position, Quaternion.identity) as GameObject;
			fx.transform.Translate(0.0f, 0.0f, -4.0f);
			fx.transform.rotation = prefabSmashEffect.transform.rotation;
			fx.transform.parent = transform;
			var word = fx.transform.FindChild("smash").gameObject;
			word.SetActive(false);
			
			// Timeline: the word stays hidden for 0.1 s, then scales to 1.5x over 1.3 s while
			// fading from 0.3 s after it appears, over 1.0 s. Destroy fires at 0.3+1.0+0.1 = 1.4
			// s, which is when the scale ends.
			LeanTween.delayedCall(duration, () => {
				word.SetActive(true);
				LeanTween.scale(word, word.transform.localScale * 1.5f, time + delay).setEase(LeanTweenType.easeOutCirc);
				LeanTween.alpha(word, 0.0f, time).setDelay(delay);
			});
			
			Destroy(fx, delay + time + duration);
			Helper.SetGameEffectLayer(fx);
		}
	}
}
