/*
 * Tracks one half of a map's checkpoints, indexes them by object and by name, and keeps a wizard
 * avatar and a current-position effect at one of them. SetCheckPoints takes this half's slice of
 * the full list and rebuilds both lookups, which BelongsTo and GetCheckPoint read, so it must run
 * before those calls. PlaceWizard creates the avatar and effect on first use and moves them when
 * the checkpoint changes. It destroys them when the name is not in this half. CleanUp drops the
 * lists and destroys both objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class HalfMap
{
    /// <summary>
    /// 1 selects the first half; any other value selects the second.
    /// </summary>
    int m_halfNum;
    
    int m_cycle;
    
    IList<GameObject> m_checkPoints;
    /// <summary>
    /// Position of each checkpoint within m_checkPoints, keyed by object and by name; with
    /// duplicate names, the later index wins.
    /// </summary>
    IDictionary<GameObject, int> m_mapCheckPointToIndex;
    IDictionary<string, int> m_mapCheckPointNameToIndex;
    
    GameObject m_wizard;
    GameObject m_currentEffect;
    
    /// <summary>
    /// Name of the checkpoint the wizard was last placed at; null after DestroyWizard.
    /// </summary>
    string m_wizardCheckPointName;
    
    public HalfMap(int halfNum)
    {
        m_halfNum = halfNum;
    }
    
    public int halfNum
    {
        get { return m_halfNum; }
    }
    
    public int cycle
    {
        get { return m_cycle; }
        set { m_cycle = value; }
    }
    
    public IList<GameObject> checkPoints
    {
        get { return m_checkPoints; }
    }
    
	public void DestroyWizard()
    {
        if (m_wizard != null)
        {
            GameObject.Destroy(m_wizard);
            m_wizard = null;
            m_wizardCheckPointName = null;
        }
    }
    
    public void DestroyCurrentEffect()
    {
        if (m_currentEffect != null)
        {
            GameObject.Destroy(m_currentEffect);
            m_currentEffect = null;
        }
    }
    
    public void SetCheckPoints(IList<GameObject> allCheckPoints)
    {
        // Half 1 takes indices 0 to n/2-1 and the other half takes n/2 to n-1, so with an odd
        // count the second half gets the extra checkpoint. Example: 7 checkpoints give count 3, so
        // half 1 gets 0..2 and half 2 gets 3..6.
        int count = allCheckPoints.Count/2;
        int index = m_halfNum == 1 ? 0 : count;
        int length = m_halfNum == 1 ? count : allCheckPoints.Count;
        
        // The cast requires the caller to pass a List<GameObject>. GetRange builds a new list, so
        // clearing it in CleanUp leaves the caller's list untouched.
        m_checkPoints = ((List<GameObject>)allCheckPoints).GetRange(index, length-index);
        
        // The dictionaries are created once and cleared before each refill.
        if (m_mapCheckPointToIndex == null)
        {
            m_mapCheckPointToIndex = new Dictionary<GameObject, int>();
            m_mapCheckPointNameToIndex = new Dictionary<string, int>();
        }
        
        m_mapCheckPointToIndex.Clear();
        m_mapCheckPointNameToIndex.Clear();
        for (int i = 0; i < m_checkPoints.Count; i++)
        {
            GameObject checkPoint = m_checkPoints[i];
            m_mapCheckPointToIndex[checkPoint] = i;
            m_mapCheckPointNameToIndex[checkPoint.name] = i;
        }
    }
    
    
    public bool BelongsTo(GameObject checkPoint)
    {
        return m_mapCheckPointToIndex.ContainsKey(checkPoint);
    }
    
    
    public bool BelongsTo(string checkPointName)
    {
        return m_mapCheckPointNameToIndex.ContainsKey(checkPointName);
    }
    
    public GameObject GetCheckPoint(string name)
    {
        // A null name returns null here instead of reaching the dictionary lookup, which would
        // throw on a null key.
        if (name == null) return null;
        
        int intIndex = -1;
        if (m_mapCheckPointNameToIndex.TryGetValue(name, out intIndex))
        {
            return m_checkPoints[intIndex];
        }
        return null;
    }
    
    public void PlaceWizard(string currentCheckPointName, GameObject mapWizardPrefab, GameObject mapCurrentEffectPrefab)
    {
        m_wizardCheckPointName = currentCheckPointName;
        GameObject checkpoint = GetCheckPoint(currentCheckPointName);
        // A name not found in this half gives a null transform, which removes both the avatar and
        // the effect.
        AddWizardAvatar(checkpoint == null ? null : checkpoint.transform, mapWizardPrefab);
        AddCurrentEffect(checkpoint == null ? null : checkpoint.transform, mapCurrentEffectPrefab);
    }
    
    private void AddWizardAvatar(Transform checkpoint, GameObject mapWizardPrefab)
    {
        if (checkpoint == null)
        {
            DestroyWizard();
        }
        else
        {
            // A new avatar is placed at the checkpoint, parented to the checkpoint's parent, and
            // then RandomPos is called. An existing avatar moves only when its stored name
            // differs, so repeated calls for the same checkpoint keep its position.
            if (m_wizard == null)
            {
                if (mapWizardPrefab != null)
                {
                    Vector3 position = checkpoint.position;
                    Quaternion rotation = checkpoint.rotation;
                    
                    m_wizard = GameObject.Instantiate(mapWizardPrefab, position, rotation) as GameObject;
                    m_wizard.transform.parent = checkpoint.parent;
                    
                    MapWizardInteractive mapWizard = m_wizard.GetComponentInChildren<MapWizardInteractive>();
                    mapWizard.RandomPos();
                    mapWizard.checkPointName = m_wizardCheckPointName;
                }
            }
            else
            {
                MapWizardInteractive mapWizard = m_wizard.GetComponentInChildren<MapWizardInteractive>();
                if (mapWizard.checkPointName != m_wizardCheckPointName)
                {
                    Vector3 position = checkpoint.position;
                    Quaternion rotation = checkpoint.rotation;
                    
                    m_wizard.transform.position = position;
                    m_wizard.transform.rotation = rotation;
                    mapWizard.RandomPos();
                    mapWizard.checkPointName = m_wizardCheckPointName;
                }
            }
        }
    }

    private void AddCurrentEffect(Transform checkpoint, GameObject mapCurrentEffectPrefab)
    {
        if (checkpoint == null)
        {
            DestroyCurrentEffect();
        }
        else
        {
            if (m_currentEffect == null)
            {
                if (mapCurrentEffectPrefab != null)
                {
                    m_currentEffect = GameObject.Instantiate(mapCurrentEffectPrefab) as GameObject;
                }
            }
            
            // Unlike the avatar, the effect is re-parented and moved on every call.
            if (m_currentEffect != null)
            {
                m_currentEffect.transform.parent = checkpoint.parent;
                m_currentEffect.transform.position = checkpoint.position;
                m_currentEffect.transform.rotation = checkpoint.rotation;
            }
        }
    }
    
    
    public void CleanUp()
    {
        // SetCheckPoints recreates the dictionaries after CleanUp, so the object can be filled
        // again.
        if (m_checkPoints != null)
        {
            m_checkPoints.Clear();
            m_checkPoints = null;
        }
        
        if (m_mapCheckPointToIndex != null)
        {
            m_mapCheckPointToIndex.Clear();
            m_mapCheckPointToIndex = null;
            
            m_mapCheckPointNameToIndex.Clear();
            m_mapCheckPointNameToIndex = null;
        }
            
        DestroyWizard();
        DestroyCurrentEffect();
    }

    public override string ToString ()
    {
        return string.Format ("[HalfMap: halfNum={0}, cycle={1}, m_wizard={2}, m_currentEffect={3}]", 
            m_halfNum, m_cycle, m_wizard, m_currentEffect);
    }
}
