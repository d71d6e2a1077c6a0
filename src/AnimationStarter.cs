/*
 * Unity component whose Start and Update methods are both empty, so it does nothing.
 */
using UnityEngine;

public class AnimationStarter : MonoBehaviour {
	void Start () {
	}
	
	void Update () {
	
	}
}
