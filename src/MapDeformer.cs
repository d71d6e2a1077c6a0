/*
 * Bends the flat map onto a sphere whose radius is the start point's distance from the ground's
 * origin, treating local x and z as arc lengths. Execute runs once: it finds the start point and
 * the road, then rotates every other child from the top of the sphere. It records each child's
 * angle by name in the shared dictionary and bends the road mesh's vertices. Finally it drops its
 * references, so the instance cannot run again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MapDeformer {

	private GameObject m_mapGround;

	private IDictionary<string, float> m_dictNameToAngle;

	private bool m_isDone = false;

	private Transform m_startPoint = null;

	private Transform m_road = null;

	private float m_radius = 0;

	public MapDeformer(GameObject mapGround, IDictionary<string, float> dictNameToAngle) {
		m_mapGround = mapGround;
		m_dictNameToAngle = dictNameToAngle;
	}

	public void Execute() {
		if(m_isDone) {
			return;
		}
		m_isDone = true;
		FindStartPoints();
		DeformChildren();
		DeformRoad();
		CleanUp();
	}

	private void CleanUp() {
		m_mapGround = null;
		m_startPoint = null;
		m_road = null;
		m_dictNameToAngle = null;
	}

	private void FindStartPoints() {
		m_startPoint = m_mapGround.transform.FindChild("map_start_point");
		m_road = m_mapGround.transform.FindChild("road");
		m_radius = m_startPoint.localPosition.magnitude;
	}

	private void DeformChildren() {
		Vector3 standPoint = new Vector3(0, m_radius, 0);

		for(int i=0; i<m_mapGround.transform.childCount; i++) {
			Transform child = m_mapGround.transform.GetChild(i);
			if(child == m_startPoint || child == m_road) {
				continue;
			}

			Vector3 pos = child.localPosition;
			// Arc length divided by radius gives the angle in radians; e.g. z equal to the radius
			// gives 1 rad, about 57.3 degrees.
			float ver = pos.z / m_radius;
			float hor = pos.x / m_radius;

			child.position = standPoint;
			float vertDegree = -ver * Mathf.Rad2Deg;
			child.RotateAround(Vector3.zero, Vector3.forward, hor * Mathf.Rad2Deg);
			child.RotateAround(Vector3.zero, Vector3.right, vertDegree);

			// Offsetting by 35 degrees gives the stored angle; e.g. vertDegree -45 stores -10.
			float degree = vertDegree - (-35f);
			if(degree > 360f) {
				degree -= 360f;
			}
			m_dictNameToAngle[child.name] = degree;
		}

		UnityEngine.Object.Destroy(m_startPoint.gameObject);
	}

	private void DeformRoad() {
		if(m_road == null) {
			return;
		}

		// The extra 0.01 puts the road just above the sphere surface; subtracting roadPos returns
		// each bent vertex to the road's local space.
		Vector3 standPoint = new Vector3(0, m_radius + 0.01f, 0);
		Vector3 roadPos = m_road.localPosition;

		Mesh mesh = m_road.GetComponent<MeshFilter>().mesh;
		int vertexCount = mesh.vertexCount;

		Vector3[] vertices = mesh.vertices;
		Vector3[] newVertices = new Vector3[vertexCount];
		for(int i=0; i<vertexCount; i++) {
			Vector3 vertex = vertices[i];
			float ver = (vertex.z + roadPos.z) / m_radius;
			float hor = (vertex.x + roadPos.x) / m_radius;
			
			Quaternion quat = Quaternion.Euler(new Vector3(-ver * Mathf.Rad2Deg, 180, hor * Mathf.Rad2Deg));
			Vector3 newVertice =  quat * standPoint - roadPos;

			newVertices[i] = newVertice;
		}

		mesh.vertices = newVertices;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

}
