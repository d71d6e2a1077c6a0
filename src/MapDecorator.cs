/*
 * Fills the map ground with decoration prefabs at marker children and lets callers show one of two
 * variants per map half. DecorateMap prepares the four root lists, runs Execute once, then
 * activates the first variant of trees and buildings in both halves. CleanUp resets the flags and
 * lists so that a later DecorateMap can build again. Execute reads each marker's first letter for
 * its kind and its stored angle for its half, instantiates prefabs under shared roots, destroys
 * the marker, then static-batches the roots. EnableTrees and EnableBuildings do nothing until
 * DecorateMap has set the ready flag.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MapDecorator : MonoBehaviour {

	public GameObject shadowPrefab;

	public GameObject[] treePrefabs;
	public GameObject[] smallTreePrefabs;
	public GameObject[] treePrefabs2;
	public GameObject[] smallTreePrefabs2;
	
	public GameObject[] grassPrefabs;

	public GameObject[] decorPrefabs;

	public GameObject[] buildingPrefabs;
	public GameObject[] buildingPrefabs2;

	public GameObject[] characterPrefabs;

	private bool m_isDone = false;

	private GameObject m_mapGround = null;

	private GameObject m_grassRoot = null;

	private GameObject m_decorRoot = null;

	private GameObject m_shadowRoot = null;

	/// <summary>
	/// Each of the four root lists holds CYCLE_COUNT roots, one per variant; index cycle-1 holds
	/// that cycle's variant.
	/// </summary>
	private IList<GameObject> m_treeRootsHalf1 = null;

	private IList<GameObject> m_treeRootsHalf2 = null;

	private IList<GameObject> m_buildingRootsHalf1 = null;

	private IList<GameObject> m_buildingRootsHalf2 = null;

	/// <summary>
	/// Number of variant roots per list; GetTreeRoot and GetBuildingsRoot wrap cycles with it.
	/// </summary>
	private const int CYCLE_COUNT = 2;

	/// <summary>
	/// Set only after Execute has filled the root lists, so Enable calls made earlier do nothing.
	/// </summary>
	private bool m_isReady = false;

	public void DecorateMap() {
		Init(ref m_treeRootsHalf1);
		Init(ref m_treeRootsHalf2);
		Init(ref m_buildingRootsHalf1);
		Init(ref m_buildingRootsHalf2);

		Execute();

		m_isReady = true;

		EnableTrees(1, 1);
		EnableTrees(1, 2);
		EnableBuildings(1, 1);
		EnableBuildings(1, 2);
	}

	public void CleanUp() {
		m_isReady = false;
		m_isDone = false;
		m_treeRootsHalf1.Clear();
		m_treeRootsHalf2.Clear();
		m_buildingRootsHalf1.Clear();
		m_buildingRootsHalf2.Clear();
		m_mapGround = null;
		m_grassRoot = null;
		m_decorRoot = null;
		m_shadowRoot = null;
	}

	private void Init(ref IList<GameObject> lst) {
		if (lst == null) {
			lst = new List<GameObject>();
		}else {
			lst.Clear();
		}
	}

	/// <summary>
	/// Shows only the root at index cycle-1 in the chosen half and hides the others; any half other
	/// than 1 means half 2, and a cycle outside 1..CYCLE_COUNT hides every root. Example: cycle 2
	/// activates index 1 and deactivates index 0.
	/// </summary>
	public void EnableTrees(int cycle, int half) {
		if(m_isReady){
			IList<GameObject> lst;
			if(half == 1) {
				lst = m_treeRootsHalf1;
			}else {
				lst = m_treeRootsHalf2;
			}
	
			for(int i=0; i<lst.Count; i++) {
				lst[i].SetActive(i == cycle - 1);
			}
		}
	}

	private GameObject GetTreeRoot(int cycle, int half) {
		// Example: cycle 1 gives index 0, cycle 2 gives 1, and cycle 3 wraps back to 0.
		int count = (cycle-1) % MapDecorator.CYCLE_COUNT;
		IList<GameObject> lst;
		if(half == 1) {
			lst = m_treeRootsHalf1;
		}else {
			lst = m_treeRootsHalf2;
		}
		return lst[count];
	}

	public void EnableBuildings(int cycle, int half) {
		if(m_isReady){
			IList<GameObject> lst;
			if(half == 1) {
				lst = m_buildingRootsHalf1;
			}else {
				lst = m_buildingRootsHalf2;
			}
			
			for(int i=0; i<lst.Count; i++) {
				lst[i].SetActive(i == cycle - 1);
			}
		}
	}

	private GameObject GetBuildingsRoot(int cycle, int half) {
		int count = (cycle-1) % MapDecorator.CYCLE_COUNT;
		IList<GameObject> lst;
		if(half == 1) {
			lst = m_buildingRootsHalf1;
		}else {
			lst = m_buildingRootsHalf2;
		}

		return lst[count];
	}

	/// <summary>
	/// Zeroing the local transform aligns the root with its parent, so a child placed at a marker's
	/// local pose lands where the marker was.
	/// </summary>
	private void AddRootObject(GameObject child, GameObject parent) {
		child.transform.parent = parent.transform;
		child.transform.localRotation = Quaternion.identity;
		child.transform.localPosition = Vector3.zero;
	}


	public void Execute() {
		if(m_isDone) {
			return;
		}
		m_isDone = true;

		IDictionary<string, float> dictNameToAngle = this.GetComponent<MapController>().dictNameToAngle;

		// Fixed seeds give the same prefab picks on every run; each category has its own
		// generator, so its sequence does not depend on how many picks the others made. The second
		// variant uses other seeds so that it differs from the first.
		System.Random treeRandom1 = new System.Random(1);
		System.Random treeRandom2 = new System.Random(5);
		System.Random small_treeRandom1 = new System.Random(1);
		System.Random small_treeRandom2 = new System.Random(5);
		System.Random grassRandom = new System.Random(10);

		System.Random decorRandom = new System.Random(100);

		m_mapGround = GameObject.FindWithTag("MapGround");

		for(int i=0; i< MapDecorator.CYCLE_COUNT; i++) {
			GameObject obj = new GameObject();
			m_treeRootsHalf1.Add(obj);
			this.AddRootObject(obj, m_mapGround);
			obj = new GameObject();
			m_treeRootsHalf2.Add(obj);
			this.AddRootObject(obj, m_mapGround);
			obj = new GameObject();
			m_buildingRootsHalf1.Add(obj);
			this.AddRootObject(obj, m_mapGround);
			obj = new GameObject();
			m_buildingRootsHalf2.Add(obj);
			this.AddRootObject(obj, m_mapGround);
		}

		m_grassRoot = new GameObject();
		m_decorRoot = new GameObject();
		m_shadowRoot = new GameObject();
		this.AddRootObject(m_grassRoot, m_mapGround);
		this.AddRootObject(m_decorRoot, m_mapGround);
		this.AddRootObject(m_shadowRoot, m_mapGround);

		// The count includes the roots just added; their default names have 'e' as the second
		// character, so IsValidName skips them.
		int count = m_mapGround.transform.childCount;

		// Children are copied first so that the loop works on a fixed list while markers are
		// scheduled for destruction.
		Transform[] children = new Transform[count];

		for(int i=0; i<count; i++) {
			children[i] = m_mapGround.transform.GetChild(i);
		}

		// On small-memory devices every kind except characters gets a null prefab array, so
		// nothing is placed, but the marker is still destroyed.
		bool isSmallMemory = CommonSpace.instance.isSmallMemory;

		for(int i=0; i<count; i++) {
			Transform child = children[i];
			string name = child.name;

			if(!this.IsValidName(name)) {
				continue;
			}

			// Markers whose stored angle is below 180 go to half 1, and all others go to half 2; a
			// name absent from the dictionary throws.
			int half = dictNameToAngle[child.name] < 180 ? 1 : 2;

			/// tree
			if(this.IsValidTreePoint(name)) {
				this.PlaceShadow(child, shadowPrefab, m_shadowRoot);
				// An 's' as the eighth character selects the small tree sets.
				if(child.name.Length > 7 && child.name[7] == 's') {
					this.DecorateMap(child, isSmallMemory ? null : smallTreePrefabs, small_treeRandom1, 0, this.GetTreeRoot(1, half), true);
					this.DecorateMap(child, isSmallMemory ? null : smallTreePrefabs2, small_treeRandom2, 0, this.GetTreeRoot(2, half), true);
				}else{
					this.DecorateMap(child, isSmallMemory ? null : treePrefabs, treeRandom1, 0, this.GetTreeRoot(1, half), true);
					this.DecorateMap(child, isSmallMemory ? null : treePrefabs2, treeRandom2, 0, this.GetTreeRoot(2, half), true);

				}
			}
			/// grass
			else if(this.IsValidGrassPoint(name)) {
				this.DecorateMap(child, isSmallMemory ? null : grassPrefabs, grassRandom, 0, m_decorRoot, true);
			}
			/// stick
			else if(this.IsValidDecorPoint(name)) {
				this.DecorateMap(child, isSmallMemory ? null : decorPrefabs, decorRandom, 0, m_grassRoot, true);
			}
			else if(this.IsValidBuildingPoint(name)) {
				// Building prefabs are chosen by the number after the last underscore rather than
				// at random, and both variants use the same index.
				int buildingIndex = this.GetIndexFromName(name);
				this.DecorateMap(child, isSmallMemory ? null : buildingPrefabs, null, buildingIndex, this.GetBuildingsRoot(1, half), true);
				this.DecorateMap(child, isSmallMemory ? null : buildingPrefabs2, null, buildingIndex, this.GetBuildingsRoot(2, half), true);
			}
			else if(this.IsValidCharacterPoint(name)) {
				int characterIndex = 0;
				// The last character is parsed as the prefab index; a non-digit leaves 0, and a
				// digit past the array is clamped, e.g. 5 with three prefabs becomes 2.
				if(int.TryParse(child.name[child.name.Length - 1].ToString(), out characterIndex) && characterIndex >= characterPrefabs.Length) {
					characterIndex = characterPrefabs.Length - 1;
				}
				// Characters are not static and sit directly under the ground, so they are left
				// out of batching and variant switching.
				this.DecorateMap(child, characterPrefabs, null, characterIndex, m_mapGround, false);
			}

			/// free memory
			UnityEngine.Object.Destroy(child.gameObject);
		}

		// Combine merges each root's static children for static batching, so it runs after all
		// prefabs are placed and marked static.
		for(int i=0; i< MapDecorator.CYCLE_COUNT; i++) {
			StaticBatchingUtility.Combine(m_treeRootsHalf1[i]);
			StaticBatchingUtility.Combine(m_treeRootsHalf2[i]);
		}
		StaticBatchingUtility.Combine(m_grassRoot);
		StaticBatchingUtility.Combine(m_decorRoot);
		StaticBatchingUtility.Combine(m_shadowRoot);

		m_mapGround = null;
	}

	private bool IsValidName(string name) {
		return name[1] == '_';
	}

	private bool IsValidTreePoint(string name) {
		return name[0] == 't';
	}

	private bool IsValidGrassPoint(string name) {
		return name[0] == 'g';
	}

	private bool IsValidDecorPoint(string name) {
		return name[0] == 'd';
	}

	private bool IsValidBuildingPoint(string name) {
		return name[0] == 'b';
	}

	private bool IsValidCharacterPoint(string name) {
		return name[0] == 'c';
	}

	/// <summary>
	/// Returns the integer after the last underscore, e.g. "b_house_3" gives 3; unparsable text
	/// gives 0 because TryParse sets it, and a trailing underscore gives -1, which DecorateMap
	/// rejects.
	/// </summary>
	private int GetIndexFromName(string name) {
		int lastIndex = name.LastIndexOf('_') + 1;
		int index = -1;
		if(lastIndex < name.Length) {
			int.TryParse(name.Substring(lastIndex), out index);
		}
		return index;
	}

	private void PlaceShadow(Transform stub, GameObject prefab, GameObject root) {
	}
	
	/// <summary>
	/// With a generator, the index is drawn from 0 to Length-1 and the passed index is ignored;
	/// without one, the given index must be in range or nothing is placed. The instance copies the
	/// marker's local pose and name under the root.
	/// </summary>
	private void DecorateMap(Transform stub, GameObject[] prefabs, System.Random r, int index, GameObject root, bool isStatic) {
		if(prefabs != null && prefabs.Length > 0) {
			if(r != null) {
				index = r.Next(0, prefabs.Length);
			}
			if(index < prefabs.Length && index >= 0) {
				GameObject obj = Instantiate(prefabs[index]) as GameObject;
				if(obj.renderer != null) {
					/// not sure about settings for (mobile) shadow
					obj.renderer.castShadows = false;
					obj.renderer.receiveShadows = false;
				}
				obj.transform.parent = root.transform;
				obj.transform.localPosition = stub.localPosition;
				obj.transform.localRotation = stub.localRotation;
				obj.name = stub.name;
				obj.isStatic = isStatic;
			}
		}

	}
}
