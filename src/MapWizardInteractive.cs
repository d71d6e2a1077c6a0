/*
 * Places a map wizard at one of three spots around its first recorded local position and reports
 * clicks, with its checkpoint name, to the MapController under the object tagged "MapContainer".
 * Each placement cancels running tweens and snaps into place.
 */
using UnityEngine;

public class MapWizardInteractive : MonoBehaviour {
	private const float DELTA = 0.65f;
	private const float DELTAZ = 0.5f;
	
	private enum Position {
		left,
		right,
		behind,
	};

	private Vector3 m_startPos;
	private bool m_isStartPos;
	private string m_checkPointName;
	private Position m_position = Position.behind;

	private void Start() {
	
	}

	private void OnMouseUpAsButton() {
		GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>().OnWizardClick(m_checkPointName);
	}
	
	public string checkPointName {
		get { return m_checkPointName; }
		set { m_checkPointName = value; }
	}

	public void SetStartPos() {
		// The start position is captured only on the first placement, so later moves stay relative
		// to the original spot.
		if (!m_isStartPos) {
			m_isStartPos = true;
			m_startPos = transform.localPosition;
		}
	}

	public void Left() {
		SetStartPos();
		LeanTween.cancel(gameObject);
		m_position = Position.left;
		transform.localPosition = GetPos(m_position);
	}

	public void Behind() {
		SetStartPos();
		LeanTween.cancel(gameObject);
		m_position = Position.behind;
		transform.localPosition = GetPos(m_position);
	}

	public void Right() {
		SetStartPos();
		LeanTween.cancel(gameObject);
		m_position = Position.right;
		transform.localPosition = GetPos(m_position);
	}

	public void RandomPos() {
		var v = Random.value;
		if (v < 0.33f) {
			Left();
		}
		else if (v < 0.66f) {
			Right();
		}
		else {
			Behind();
		}
	}
	
	private Vector3 GetPos(Position position) {
		// Coordinates are set, not offset: left puts x at 0.65, right at -0.65, behind puts z at
		// -0.5, keeping the other start values.
		Vector3 pos = m_startPos;
		switch (position) {
			case Position.behind:
				pos.z = -DELTAZ;
				break;
			case Position.left:
				pos.x = DELTA;
				break;
			case Position.right:
				pos.x = -DELTA;
				break;
		}
		return pos;
	}
}
