/*
 * Swaps the "road" and "point_" children of a map ground for the children of a new road prefab
 * instance placed at the ground's position and rotation. CleanUp drops both references, so Execute
 * runs once per instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapUpdater {
	private GameObject m_mapGround;
	private GameObject m_roadPrefab;

	public MapUpdater(GameObject mapGround, GameObject roadPrefab) {
		m_mapGround = mapGround;
		m_roadPrefab = roadPrefab;
	}
	
	public void Execute() {
		Transform roadTf = m_mapGround.transform.FindChild("road");
		// Destroy is deferred to the end of the frame, so detaching first takes the object out of
		// the hierarchy at once.
		roadTf.parent = null;
		GameObject.Destroy(roadTf.gameObject);

		// Runs backwards because detaching a child shifts the indices of those after it.
		for (int i = m_mapGround.transform.childCount-1; i >= 0; i--) {
			Transform child = m_mapGround.transform.GetChild(i);
			if (child.name.StartsWith("point_")) {
				child.parent = null;
				GameObject.Destroy(child.gameObject);
			}
		}
		
		Transform newRoadTf = (GameObject.Instantiate(m_roadPrefab, m_mapGround.transform.position, m_mapGround.transform.rotation) as GameObject).transform;
		IList<Transform> children = new List<Transform>(newRoadTf.childCount);
		int newRoadChildCount = newRoadTf.childCount;
		// Children are collected before reparenting because each move shrinks newRoadTf's child
		// list.
		for (int i = 0; i < newRoadChildCount; i++) {
			children.Add(newRoadTf.GetChild(i));
		}
		for (int i = 0; i < newRoadChildCount; i++) {
			children[i].parent = m_mapGround.transform;
		}
		GameObject.Destroy(newRoadTf.gameObject);
		
		CleanUp();
	}

	private void CleanUp() {
		m_mapGround = null;
		m_roadPrefab = null;
	}
}
