/*
 * Makes a map warrior hop with a sound when clicked or when its z falls through -2, unless it is
 * tweening, sits at z >= 0, or the map is animating to the current point.
 */
using UnityEngine;

public class MapWarriorInteractive : MonoBehaviour {
	private const float Z = -2f;
	private float m_z;

	private void Update() {
		float oldZ = m_z;
		m_z = transform.position.z;
		if (oldZ > Z && m_z <= Z) {
			OnMouseDown();
		}
	}
	
	private void Start() {
	
	}

	private void OnMouseDown() {
		if (!LeanTween.isTweening(gameObject)) {
			Vector3 pos = transform.position;
			if (pos.z < 0f && !CommonSpace.instance.isMapAnimateToCurrent) {

				float y = Random.Range(0.6f, 1.6f);
				float t = 0.15f;
				int xDir = Random.value < 0.5f ? -1 : 1;
				// Both moves start together and end together, hopping to a random 0.6 to 1.6
				// height.
				LeanTween.moveLocalY(gameObject, y, t).setEase(LeanTweenType.easeOutQuad).setLoopPingPong().setLoopCount(4);
				LeanTween.moveLocalX(gameObject, xDir * Random.Range(0.3f, 1f), t*2).setEase(LeanTweenType.linear).setLoopPingPong().setLoopCount(2);

				CommonSpace.instance.audioSound.SelectTerminator();
			}
		}
	}
}
