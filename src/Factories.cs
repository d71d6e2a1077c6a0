using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Pools of ball view objects, one per FactoryType. Get reuses a returned object or instantiates
/// the type's prefab, which is loaded from Resources on first use (this object is created before
/// any scene exists).
/// </summary>
public class Factories
{
	public const string PREFAB_BALL = "Prefabs/ball";
	public const string PREFAB_BALL_DWELLER_STATIC = "Prefabs/ball_dweller_static";
	public const string PREFAB_BALL_DWELLER_ANIM = "Prefabs/ball_dweller_anim";
	public const string PREFAB_BALL_WARRIOR_STATIC = "Prefabs/ball_warrior_static";
	public const string PREFAB_BALL_WARRIOR_ANIM = "Prefabs/ball_warrior_anim";

	private IDictionary<FactoryType, GameObject> m_prefabs;
	private IDictionary<FactoryType, Stack<GameObject>> m_pools;

	public Factories()
	{
		m_prefabs = new Dictionary<FactoryType, GameObject>();
		m_pools = new Dictionary<FactoryType, Stack<GameObject>>();
	}

	public GameObject Get(FactoryType type)
	{
		Stack<GameObject> pool = GetPool(type);
		while (pool.Count > 0)
		{
			GameObject go = pool.Pop();
			// A pooled object dies with its scene; such entries are skipped.
			if (go != null)
			{
				go.transform.parent = null;
				go.SetActive(true);
				return go;
			}
		}
		return (GameObject)Object.Instantiate(GetPrefab(type));
	}

	/// <summary>
	/// Takes an object back into the pool of its type. Null is ignored.
	/// </summary>
	public void Return(FactoryType type, GameObject go)
	{
		if (go == null)
		{
			return;
		}
		go.SetActive(false);
		GetPool(type).Push(go);
	}

	private Stack<GameObject> GetPool(FactoryType type)
	{
		Stack<GameObject> pool;
		if (!m_pools.TryGetValue(type, out pool))
		{
			pool = new Stack<GameObject>();
			m_pools[type] = pool;
		}
		return pool;
	}

	private GameObject GetPrefab(FactoryType type)
	{
		GameObject prefab;
		if (!m_prefabs.TryGetValue(type, out prefab) || prefab == null)
		{
			prefab = (GameObject)Resources.Load(GetPrefabPath(type));
			m_prefabs[type] = prefab;
		}
		return prefab;
	}

	private static string GetPrefabPath(FactoryType type)
	{
		switch (type)
		{
			case FactoryType.BALL_DWELLER_STATIC:
				return PREFAB_BALL_DWELLER_STATIC;
			case FactoryType.BALL_DWELLER_ANIM:
				return PREFAB_BALL_DWELLER_ANIM;
			case FactoryType.BALL_WARRIOR_STATIC:
				return PREFAB_BALL_WARRIOR_STATIC;
			case FactoryType.BALL_WARRIOR_ANIM:
				return PREFAB_BALL_WARRIOR_ANIM;
		}
		return PREFAB_BALL;
	}
}
