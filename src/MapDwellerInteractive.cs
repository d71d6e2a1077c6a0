/*
 * Makes a map dweller hop a random height with a sound when tapped or when it crosses z = -2,
 * ignoring requests while a tween runs.
 */
using UnityEngine;

public class MapDwellerInteractive : MonoBehaviour {

	private const float Z = -2f;

	private float m_z = 0;

	private void Update() {
		float oldZ = m_z;
		m_z = this.transform.position.z;
		if(oldZ > Z && m_z <= Z) {
			OnMouseDown();
		}
	}

	void Start () {

	}

	private void OnMouseDown()
	{
		if(!LeanTween.isTweening(this.gameObject)) {

			if (transform.position.z < 0 && !CommonSpace.instance.isMapAnimateToCurrent)
			{
				float y = UnityEngine.Random.Range(0.5f, 2f);
				// Duration scales with height: y 1.5 takes 0.3 s each way.
				float time = y * 0.2f;
				LeanTween.moveLocalY(this.gameObject, y, time).setEase(LeanTweenType.easeOutQuad).setLoopPingPong().setLoopCount(2);
				CommonSpace.instance.audioSound.Select();
			}
		}
	}

}
