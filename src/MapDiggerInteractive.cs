/*
 * Moves a map creature sideways and up and down with LeanTween, and flips its idle animation left
 * or right every 3 to 9 seconds. It plays a bite animation and sound when tapped or when it
 * crosses z = -8. The left and right tweens call each other on completion, so the sideways motion
 * never stops.
 */
using UnityEngine;
using System;

public class MapDiggerInteractive : MonoBehaviour {

	public bool isLeft = false;

	public int num;

	private const float Z = -8f;

	private float m_changeDirTime = 0f;

	private float m_z = 0f;
    
	private void Start () {
		StartIdleAnimation();
		
		MoveRight();
		
		MoveTop();

		SetChangeDirTime();
	}

	void OnEnable() {
		StartIdleAnimation();
	}

	private void Update() {
		if(Time.time >= m_changeDirTime) {
			SetChangeDirTime();
			ChangeDir();
		}

		float oldZ = m_z;
		m_z = this.transform.position.z;
		// m_z starts at 0, so an object already at or below -8 on the first frame also counts as
		// crossing.
		if(oldZ > Z && m_z <= Z) {
			OnMouseDown();
		}
	}

	private void ChangeDir() {
		isLeft = !isLeft;

		StartIdleAnimation();
	}

	private void SetChangeDirTime() {
		// Integer Range excludes its upper bound, so the delay is 3 to 9 whole seconds.
		m_changeDirTime = Time.time + UnityEngine.Random.Range(3, 10);
	}

	private void StartIdleAnimation() {
		this.GetComponent<Animator>().SetTrigger(isLeft ? "left" : "right");
	}

    private void MoveRight()
    {
		MoveLeftRight(false, MoveLeft);
    }

    private void MoveLeft()
    {
		MoveLeftRight(true, MoveRight);
    }

    private void MoveLeftRight(bool isLeft, Action onComplete)
    {
        float toInt = isLeft ? -1 : 1;

        float x = 1 * toInt;

		// Each tween goes to x = ±1 and back twice before its callback starts the opposite side.
		LeanTween.moveLocalX(this.gameObject, x, 2).setEase(LeanTweenType.easeOutSine).setLoopPingPong().setLoopCount(2).setOnComplete(onComplete);
    }

	private void MoveTop() {
		LeanTween.moveLocalY(this.gameObject, 1.4f + 0.3f, 1.34f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
	}

	private void OnMouseDown()
	{
        if (transform.position.z < 0 && !CommonSpace.instance.isMapAnimateToCurrent)
        {
            this.GetComponent<Animator>().SetTrigger("eat");
            if(this.num == 1) {
               CommonSpace.instance.audioSound.MapMonsterBite1();
            }else {
               CommonSpace.instance.audioSound.MapMonsterBite2();
            }
        }
    }
}
