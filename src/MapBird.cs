/*
 * Animates a clickable bird. On start or re-enable it resets its pose and runs three LeanTween
 * motions: a horizontal leg that turns the child face and reverses at each end, plus vertical and
 * depth bobbing that re-randomizes after each cycle. Update plays a random clip every 3 to 15
 * seconds, and the AudioSource follows the shared mute setting.
 */
using UnityEngine;

public class MapBird : MonoBehaviour {
	
	public AudioClip[] sounds;

	private bool m_isLeft;
	private int m_tweenTurnId;
	private int m_tweenLeftRightId;
	
	private bool m_isTouched;
	
	private float m_soundTime;
	
	private void Start() {
		
		audio.mute = CommonSpace.instance.isSoundMuted;
		CommonSpace.instance.SoundMuted += OnSoundMuted;
		
		StartAnimation();
		
		NextSoundTime();

	}
	
	private void Update() {
		
		if (sounds.Length > 0 && Time.time >= m_soundTime) {
			PlayOneShot(sounds[Random.Range(0, sounds.Length)]);
			NextSoundTime();
		}
		
	}
	
	private void NextSoundTime() {
		m_soundTime = Time.time + Random.Range(3, 15f);
	}
	
	private void StartAnimation() {
		
		// OnEnable runs before Start, so this reset happens twice on first activation. Cancelling
		// every tween on the object first stops the loops from being started twice.
		LeanTween.cancel(gameObject);
		transform.localPosition = new Vector3(-3, 3, 0);
		transform.localEulerAngles = Vector3.zero;
		
		Transform face = gameObject.GetComponentInChildren<Transform>();
		LeanTween.cancel(face.gameObject, m_tweenTurnId);
		face.localEulerAngles = Vector3.zero;
		
		m_isLeft = true;
		
		MoveLeft();
		MoveTopBottom();
		MoveBackForward();
		
	}
	
	private void OnEnable() {
		StartAnimation();
	}
	
	private void OnMouseDown() {
		
		// Turn flips m_isLeft, so the branch is chosen from the state before the click, and the
		// bird reverses mid-leg.
		if (m_isLeft) {
			Turn();
			MoveRight();
		}
		else {
			Turn();
			MoveLeft();
		}
		
	}
	
	private void Turn() {
		
		Transform face = transform.GetChild(0);
		LeanTween.cancel(face.gameObject, m_tweenTurnId);
		m_isLeft = !m_isLeft;
		
		var angle = Vector3.up * (m_isLeft ? 90 : -90);
		
		m_tweenTurnId = LeanTween.rotateLocal(face.gameObject, angle, 0.5f)
			.setEase(LeanTweenType.easeOutQuad).id;
		
	}
	
	private void MoveLeft() {

		LeanTween.cancel(gameObject, m_tweenLeftRightId);
		
		float x = Random.Range(0.1f, 7f);
		// The target is a positive x from 0.1 to 7. If the bird is already at or past it, the
		// current x is added, so from x=5 a roll of 2 gives 7.
		if (transform.localPosition.x >= x) x += transform.localPosition.x;
		
		float t = Random.Range(1f, 4f);
		
		m_tweenLeftRightId = LeanTween.moveLocalX(gameObject, x, t)
			.setEase(LeanTweenType.linear)
			.setOnComplete((o) => { Turn(); MoveRight(); })
			.id;

	}
	
	private void MoveRight() {

		LeanTween.cancel(gameObject, m_tweenLeftRightId);
		
		float x = -Random.Range(0.1f, 7f);
		if (transform.localPosition.x <= x) x -= transform.localPosition.x;
		
		float t = Random.Range(1f, 4f);
		
		m_tweenLeftRightId = LeanTween.moveLocalX(gameObject, x, t)
			.setEase(LeanTweenType.linear)
			.setOnComplete((o) => { Turn(); MoveLeft(); })
			.id;

	}
	
	private void MoveTopBottom() {
		
		float y = Random.Range(0.3f, 6f);
		float t = Random.Range(0.3f, 3f);
		
		// After a limited number of ping-pong loops, the completion callback starts a new cycle
		// with a fresh height and duration.
		LeanTween.moveLocalY(gameObject, y, t)
			.setEase(LeanTweenType.easeInOutSine)
			.setLoopPingPong()
			.setLoopCount(2)
			.setOnComplete((x) => { MoveTopBottom(); });

	}
	
	private void MoveBackForward() {
		
		float z = Random.Range(-3f, 3f);
		float t = Random.Range(0.3f, 3f);
		
		LeanTween.moveLocalZ(gameObject, z, t)
			.setEase(LeanTweenType.easeInOutSine)
			.setLoopPingPong()
			.setLoopCount(2)
			.setOnComplete((x) => { MoveBackForward(); });
		
	}
	
	private void OnSoundMuted(bool isMuted) {
		audio.mute = isMuted;
	}

	private void PlayOneShot(AudioClip clip) {
		
		// PlayClipAtPoint does not play through this object's AudioSource, so its mute flag is
		// checked by hand. Clips are also skipped when the main camera is 10 units or more away.
		if (clip != null && !audio.mute && 
			Vector3.Distance(Camera.main.transform.position, transform.position) < 10f) {
			AudioSource.PlayClipAtPoint(clip, transform.position);
		}
				
	}
	
}
