/*
 * Holds a visual theme and the prefab arrays for cell bases and for main and rare decorations.
 */
using UnityEngine;

public class CellObjectSystem : MonoBehaviour
{
	public VisualTheme visualTheme;
	
	public GameObject[] cellBase;
	public GameObject[] cellDecorMain;
	public GameObject[] cellDecorRare;
}
