using System.Collections.Generic;

/**
 * Хранит количество собранных артефактов для одного раунда
 */
public class ArtefactCounter
{
	private IDictionary<ArtefactType, int> m_dict;

	public ArtefactCounter()
	{
		m_dict = new Dictionary<ArtefactType, int>();
	}

	/**
	 * Добавляет указанные value к существующему количеству artefacts
	 */
	public void Add(ArtefactType type, int value)
	{
		// A missing type starts at the given value; negative values are added as is.
		if (!m_dict.ContainsKey(type)) {
			m_dict[type] = value;
		} else {
			m_dict[type] += value;
		}
	}

	/**
	 * Возвращает количество собранных artefacts или 0, если их еще нет
	 */
	public int this[ArtefactType type] {
		get {
			int count = 0;
			// TryGetValue yields 0 for a missing type, so absent types read as zero.
			m_dict.TryGetValue(type, out count);
			return count;
		}
	}

	public void Clear()
	{
		m_dict.Clear();
	}

	public void FromDict(IDictionary<string, object> dict)
	{
		m_dict.Clear();
		if (dict != null) {
			foreach (var entry in dict) {
				// Duplicate type names overwrite; an entry replaces rather than adds to the count.
				ArtefactType type = Helper.ToEnum<ArtefactType>(entry.Key);
				int count = Helper.ToInt(entry.Value);
				m_dict[type] = count;
			}
		}
	}

	public IDictionary<string, object> ToDict()
	{
		// Sorted keys give the same order on every call for the same counts.
		IDictionary<string, object> dict = new SortedDictionary<string, object>();
		foreach (var entry in m_dict) {
			dict[entry.Key.ToString()] = entry.Value;
		}
		return dict;
	}

}
