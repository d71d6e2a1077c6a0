/*
 * Keeps an ordered map from checkpoint names to full level names, where a level's number is its
 * checkpoint's 1-based position in the key list. It is loaded from and saved to a BoardDataFile as
 * "checkpoint/level" lines, and a checkpoint with an empty value is a free slot. Init clears all
 * state, loads, and can merge in new checkpoints. Each mutator that succeeds rebuilds the lookup
 * tables with UpdateValues and then saves, so the file follows memory.
 */
using System.Collections.Generic;
using System.Text;

public class MapPlayList {
	private IList<string> m_playListKeys;
	private IDictionary<string, string> m_playList;
	private HashSet<string> m_playListValuesSet;
	/// <summary>
	/// Filled by Parse and rebuilt by UpdateValues, so numbers follow the key list's order.
	/// </summary>
	private IDictionary<string, int> m_mapLevelNameToLevelNum;

	public MapPlayList() {
		m_playList = new Dictionary<string, string>();
		m_playListKeys = new List<string>();
		m_playListValuesSet = new HashSet<string>();
		m_mapLevelNameToLevelNum = new Dictionary<string, int>();
	}
	
	public void Init(BoardDataFile bdf, IList<string> allCheckPointNames, bool update) {
		m_playList.Clear();
		m_playListKeys.Clear();
		m_playListValuesSet.Clear();
		m_mapLevelNameToLevelNum.Clear();
		Load(bdf);
		if (update) {
			UpdateFromCheckPoints(bdf, allCheckPointNames);
		}
	}

	public bool CheckPointExists(string checkPointName) {
		return m_playList.ContainsKey(checkPointName);
	}
	
	public bool LevelExists(string fullLevelName) {
		return m_playListValuesSet.Contains(fullLevelName);
	}

	public string GetLevelFullName(string checkPointName) {
		string fullLevelName = null;
		if (checkPointName != null) {
			m_playList.TryGetValue(checkPointName, out fullLevelName);
		}
		return fullLevelName;
	}

	/// <summary>
	/// Returns 0 for null, empty or unknown names; empty names are skipped because free slots map
	/// the empty string to a number.
	/// </summary>
	public int GetLevelNumForLevelName(string levelFullName) {
		int num = 0;
		if (levelFullName != null && levelFullName.Length > 0) {
			m_mapLevelNameToLevelNum.TryGetValue(levelFullName, out num);
		}
		return num;
	}

	public int GetLevelNum(string checkPointName) {
		return GetLevelNumForLevelName(GetLevelFullName(checkPointName));
	}

	/// <summary>
	/// levelNum is 1-based; 0, negatives and numbers past the key count give null.
	/// </summary>
	public string GetCheckPointName(int levelNum) {
		if (levelNum > 0 && levelNum <= m_playListKeys.Count) {
			return m_playListKeys[levelNum - 1];
		}
		return null;
	}

	public string GetLevelFullName(int levelNum) {
		return GetLevelFullName(GetCheckPointName(levelNum));
	}
	
	public bool IsAfterLast(int levelNum) {
		return levelNum > m_playListKeys.Count;
	}

	private void UpdateFromCheckPoints(BoardDataFile bdf, IList<string> allCheckPointNames) {
		if (allCheckPointNames != null) {
			bool hasNew = false;
			foreach (var key in allCheckPointNames) {
				if (!m_playList.ContainsKey(key)) {
					m_playList[key] = string.Empty;
					m_playListKeys.Add(key);
					hasNew = true;
				}
			}
			// New checkpoints are saved only when at least one was added; sorting the whole key
			// list can renumber every level.
			if (hasNew) {
				((List<string>)m_playListKeys).Sort(new CheckPointComparer());
				UpdateValues();
				Save(bdf);
			}
		}
	}
	
	private void Save(BoardDataFile bdf) {
		bdf.SavePlayList(GetString());
	}

	private void Load(BoardDataFile bdf) {
		Parse(bdf.LoadPlayList());
	}
	
	private string GetString() {
		StringBuilder sb = new StringBuilder();
		foreach (var key in m_playListKeys) {
			sb.Append(key).Append("/").Append(m_playList[key]).Append("\n");
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Each line splits at its first "/", only '\r' is trimmed from the level name, and lines
	/// without "/" are skipped. Levels are numbered by line order, empty values included. A
	/// repeated checkpoint name makes Dictionary.Add throw.
	/// </summary>
	private void Parse(string text) {
		if (text == null) {
			return;
		}
		var lines = text.Split('\n');
		char[] rchars = { '\r' };
		int num = 0;
		foreach (var line in lines) {
			if (line.Length > 0) {
				int sepIndex = line.IndexOf("/");
				if (sepIndex >= 0) {
					string key = line.Substring(0, sepIndex);
					string value = line.Substring(sepIndex + 1).Trim(rchars);
					m_playListKeys.Add(key);
					m_playList.Add(key, value);
					m_playListValuesSet.Add(value);
					m_mapLevelNameToLevelNum[value] = ++num;
				}
			}
		}
	}

	public bool Clear(BoardDataFile bdf, string checkPointName, string fullLevelName) {
		bool result = false;
		// Succeeds only when the checkpoint holds exactly this non-empty level; the slot is
		// emptied and no other level changes number.
		if (fullLevelName != null && fullLevelName.Length > 0 && m_playList.ContainsKey(checkPointName) && m_playList[checkPointName].Length > 0 && m_playList[checkPointName] == fullLevelName) {
			m_playList[checkPointName] = string.Empty;
			UpdateValues();
			Save(bdf);
			result = true;
		}
		return result;
	}

	public bool Delete(BoardDataFile bdf, string checkPointName, string fullLevelName) {
		bool result = false;
		// Example: A=x, B=y, C=z with Delete(B, y) gives A=x, B=z, C=empty, so z moves from number
		// 3 to 2.
		if (fullLevelName != null && fullLevelName.Length > 0 && m_playList.ContainsKey(checkPointName) && m_playList[checkPointName] == fullLevelName) {
			// Shifts every later level one slot up and empties the last; only known checkpoints
			// reach this loop.
			for (int i = m_playListKeys.IndexOf(checkPointName); i < m_playListKeys.Count; i++) {
				if (i + 1 < m_playListKeys.Count) {
					m_playList[m_playListKeys[i]] = m_playList[m_playListKeys[i + 1]];
				}
				else {
					m_playList[m_playListKeys[i]] = string.Empty;
				}
			}
			UpdateValues();
			Save(bdf);
			result = true;
		}
		return result;
	}

	public bool Set(BoardDataFile bdf, string checkPointName, string fullLevelName) {
		bool result = false;
		// Skips when the checkpoint already holds this level. The level is emptied from any other
		// slot first so it appears once; an unknown checkpoint is appended to the key list without
		// resorting.
		if (fullLevelName != null && fullLevelName.Length > 0 && (!m_playList.ContainsKey(checkPointName) || m_playList[checkPointName] != fullLevelName)) {
			if (m_playListValuesSet.Contains(fullLevelName)) {
				Remove(fullLevelName);
			}
			if (!m_playList.ContainsKey(checkPointName)) {
				m_playListKeys.Add(checkPointName);
			}
			m_playList[checkPointName] = fullLevelName;
			UpdateValues();
			Save(bdf);
			result = true;
		}
		return result;
	}

	public bool Insert(BoardDataFile bdf, string checkPointName, string fullLevelName) {
		bool result = false;
		// Needs an occupied slot holding a different level. Values shift down until an empty slot
		// takes the pushed one: A=x, B=y, C=empty, D=w with Insert(A, n) gives A=n, B=x, C=y, D=w.
		// With no empty slot the last value is dropped.
		if (fullLevelName != null && fullLevelName.Length > 0 && m_playList.ContainsKey(checkPointName) && m_playList[checkPointName].Length > 0 && m_playList[checkPointName] != fullLevelName) {
			if (m_playListValuesSet.Contains(fullLevelName)) {
				Remove(fullLevelName);
			}
			string insValue = fullLevelName;
			for (int i = m_playListKeys.IndexOf(checkPointName); i < m_playListKeys.Count; i++) {
				string curValue = m_playList[m_playListKeys[i]];
				m_playList[m_playListKeys[i]] = insValue;
				insValue = curValue;
				if (insValue.Length == 0) {
					break;
				}
			}
			UpdateValues();
			Save(bdf);
			result = true;
		}
		
		return result;
	}

	private void UpdateValues() {
		m_playListValuesSet.Clear();
		foreach (var kv in m_playList) {
			if (kv.Value.Length > 0) {
				m_playListValuesSet.Add(kv.Value);
			}
		}
		m_mapLevelNameToLevelNum.Clear();
		for (int i = 0; i < m_playListKeys.Count; i++) {
			// Free slots also write the empty string here, so it ends up with the number of the
			// last free slot.
			m_mapLevelNameToLevelNum[m_playList[m_playListKeys[i]]] = i + 1;
		}
	}

	private void Remove(string fullLevelName) {
		if (fullLevelName.Length > 0) {
			foreach (var key in m_playListKeys) {
				if (m_playList[key] == fullLevelName) {
					m_playList[key] = string.Empty;
				}
			}
		}
	}
}
