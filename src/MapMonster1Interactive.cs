/*
 * Plays a hammer-strike reaction on a map monster when it is clicked or when its z drops through
 * -2 in Update. A hammer is created once as a sibling and drops in and swings, then the monster
 * dips and shakes, with sounds on the same delays. Nothing starts while the object is tweening,
 * sits at z >= 0, or the map is animating to the current point.
 */
using UnityEngine;

public class MapMonster1Interactive : MonoBehaviour {
	private const float Z = -2f;
	public GameObject inventoryHammerPrefab;
	private GameObject m_inventoryHammer;
	private float m_z;

	private void Update() {
		float oldZ = m_z;
		m_z = transform.position.z;
		// Fires only on the frame z crosses from above -2 to -2 or below, so staying low does not
		// repeat the reaction.
		if (oldZ > Z && m_z <= Z) {
			OnMouseDown();
		}
	}

	private void OnMouseDown() {
		if (!LeanTween.isTweening(gameObject)) {
			Vector3 pos = transform.position;
			if (pos.z < 0f && !CommonSpace.instance.isMapAnimateToCurrent) {
				MakeInventoryHammer();
				float delay = 0.56f;
				if (m_inventoryHammer != null) {
					Vector3 localPos = m_inventoryHammer.transform.localPosition;
					var y = localPos.y;
					localPos.y = 0-0.5f;
					m_inventoryHammer.transform.localPosition = localPos;
					LeanTween.moveLocalY(m_inventoryHammer, y, 0.4f);
					m_inventoryHammer.SetActive(true);
					m_inventoryHammer.GetComponentInChildren<Animator>().SetTrigger("boom");
					LeanTween.delayedCall(delay, () => {
						CommonSpace.instance.audioSound.Hammer();
						m_inventoryHammer.SetActive(false);
					});
				}
				else {
					delay = 0f;
				}
				if (delay > 0f) {
					LeanTween.moveLocalY(gameObject, -0.1f, 0.6f).setEase(LeanTweenType.punch).setDelay(delay);
					// With a hammer, the strike sound and the dip both start at 0.56 s and the
					// shake at 0.86 s; without one, the shake starts at once.
					delay += 0.3f;
				}
				Quaternion startRot = transform.localRotation;
				var yRot = transform.localEulerAngles.y;
				// Random.Range with ints gives 5 to 59 degrees; after the 0.1 s shake loops the
				// saved rotation is restored before the legacy animation plays.
				LeanTween.rotateLocal(gameObject, Vector3.up * (yRot + Random.Range(5, 60)), 0.1f).setDelay(delay).setEase(LeanTweenType.easeShake).setLoopCount(4).setLoopClamp().setOnComplete((object x) => {
					transform.localRotation = startRot;
					animation.Play();
				});
				LeanTween.delayedCall(delay, () => {
					CommonSpace.instance.audioSound.MapMonsterShake();
				});
			}
		}
	}

	private void MakeInventoryHammer() {
		if (m_inventoryHammer == null && inventoryHammerPrefab != null) {
			m_inventoryHammer = Instantiate(inventoryHammerPrefab) as GameObject;
			m_inventoryHammer.transform.parent = transform.parent;
			m_inventoryHammer.transform.localPosition = new Vector3(0f, 1.2f, 0f);
			m_inventoryHammer.transform.localRotation = Quaternion.identity;
			m_inventoryHammer.SetActive(false);
		}
	}
}
