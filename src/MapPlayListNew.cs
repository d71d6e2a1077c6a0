/*
 * Keeps levels as a flat ordered list and maps each level number onto a repeating cycle of
 * checkpoints: number n belongs to checkpoint (n-1) mod checkpointCount in cycle
 * (n-1)/checkpointCount + 1. Init takes the checkpoint list and name-to-index map by reference and
 * loads one level name per line from a BoardDataFile. Delete, Set and Insert change the list,
 * rebuild the name-to-number map and save. The checkpoint list is only assigned in Init, so the
 * cycle methods need Init to have run.
 */
using System.Collections.Generic;
using System.Text;

public class MapPlayListNew {
	private IList<string> m_playList;
	private IList<string> m_checkPointList;
	private IDictionary<string, int> m_mapLevelNameToLevelNum;
	private IDictionary<string, int> m_mapCheckPointNameToIndex;

	public MapPlayListNew() {
		m_playList = new List<string>();
		m_mapLevelNameToLevelNum = new Dictionary<string, int>();
		m_mapCheckPointNameToIndex = new Dictionary<string, int>();
	}
	
	public void Init(BoardDataFile bdf, IList<string> checkPointNames, IDictionary<string, int> mapCheckPointNameToIndex) {
		m_playList.Clear();
		m_mapLevelNameToLevelNum.Clear();
		m_checkPointList = checkPointNames;
		m_mapCheckPointNameToIndex = mapCheckPointNameToIndex;
		Load(bdf);
	}

	public bool LevelExists(int levelNum) {
		return levelNum > 0 && levelNum <= m_playList.Count;
	}
	
	public bool LevelExists(string fullLevelName) {
		return m_mapLevelNameToLevelNum.ContainsKey(fullLevelName);
	}

	public string GetLevelFullName(int cycle, string checkPointName) {
		string fullLevelName = null;
		int levelNum = GetLevelNum(cycle, checkPointName, true);
		if (levelNum > 0) {
			fullLevelName = m_playList[levelNum-1];
		}
		return fullLevelName;
	}

	public int GetLevelNumForLevelName(string levelFullName) {
		int num = 0;
		if (levelFullName != null && levelFullName.Length > 0) {
			m_mapLevelNameToLevelNum.TryGetValue(levelFullName, out num);
		}
		return num;
	}

	public int GetLevelNum(int cycle, string checkPointName, bool isValid) {
		int levelNum = 0;
		if (checkPointName != null) {
			int cpIdx = -1;
			// A missing key leaves cpIdx at 0 (TryGetValue resets it), so it is set back to -1.
			if (!m_mapCheckPointNameToIndex.TryGetValue(checkPointName, out cpIdx)) {
				cpIdx = -1;
			}
			if (cpIdx >= 0) {
				// Example: 5 checkpoints, cycle 2, index 3 give num 8 and level number 9; with
				// isValid false the number comes back even if no level is stored there.
				int num = m_checkPointList.Count * (cycle - 1) + cpIdx;
				if (!isValid || (num < m_playList.Count && num >= 0)) {
					levelNum = num + 1;
				}
			}
		}
		return levelNum;
	}

	public string GetCheckPointName(int levelNum) {
		int lIdx = levelNum - 1;
		if (lIdx >= 0 && m_checkPointList.Count > 0) {
			// Reverse of GetLevelNum: level 9 with 5 checkpoints gives index 8 % 5 = 3.
			return m_checkPointList[lIdx % m_checkPointList.Count];
		}
		return null;
	}

	public int GetCycle(int levelNum) {
		int lIdx = levelNum - 1;
		if (lIdx >= 0 && m_checkPointList.Count > 0) {
			return lIdx / m_checkPointList.Count + 1;
		}
		return 1;
	}

	public int GetLastPrevCycleLevelNum(int levelNum) {
		int cycle = GetCycle(levelNum);
		// Counts the levels before the cycle holding levelNum: level 9 with 5 checkpoints is in
		// cycle 2, giving 5.
		return m_checkPointList.Count * (cycle - 1);
	}

	public int GetCycleCount(int additionalLevelCount) {
		if (m_checkPointList.Count == 0) {
			return 1;
		}
		// Rounds up: 12 levels plus 0 over 5 checkpoints gives 2 with remainder 2, so 3 cycles; an
		// empty list gives 0.
		int num = (m_playList.Count + additionalLevelCount) / m_checkPointList.Count;
		if ((m_playList.Count + additionalLevelCount) % m_checkPointList.Count > 0) {
			num++;
		}
		return num;
	}

	public string GetLevelFullName(int levelNum) {
		if (levelNum > 0 && levelNum <= m_playList.Count) {
			return m_playList[levelNum - 1];
		}
		return null;
	}
	
	public bool IsAfterLast(int levelNum, int additionalLevelCount) {
		return levelNum > (m_playList.Count + additionalLevelCount);
	}

	private void Save(BoardDataFile bdf) {
		bdf.SavePlayList(GetString());
	}

	private void Load(BoardDataFile bdf) {
		Parse(bdf.LoadPlayList());
	}
	
	private string GetString() {
		StringBuilder sb = new StringBuilder();
		foreach (var levelName in m_playList) {
			sb.Append(levelName).Append("\n");
		}
		return sb.ToString();
	}
	
	private void Parse(string text) {
		if (text == null) {
			return;
		}
		var lines = text.Split('\n');
		char[] rchars = { '\r' };
		int num = 0;
		foreach (var line in lines) {
			if (line.Length > 0) {
				string value = line.Trim(rchars);
				int sepIndex = line.IndexOf("/");
				// A "/" past position 2 marks a "checkpoint/level" line, so only the part after it
				// is kept; empty names are skipped.
				if (sepIndex > 2) {
					value = value.Substring(sepIndex + 1);
				}
				if (value.Length > 0) {
					m_playList.Add(value);
					m_mapLevelNameToLevelNum[value] = ++num;
				}
			}
		}
	}

	public bool Delete(BoardDataFile bdf, string fullLevelName) {
		bool result = Remove(fullLevelName);
		if (result) {
			UpdateValues();
			Save(bdf);
		}
		return result;
	}

	public bool Set(BoardDataFile bdf, string fullLevelName, string newFullLevelName) {
		bool isChanged = false;
		// Removing the new name first keeps each name once; the removal can shift entries before
		// the IndexOf below.
		if (fullLevelName != newFullLevelName) {
			Remove(newFullLevelName);
		}
		// An empty or unknown fullLevelName appends and a known one is replaced in place; each
		// path saves and returns true.
		if (fullLevelName == null || fullLevelName.Length == 0) {
			m_playList.Add(newFullLevelName);
			isChanged = true;
		}
		else {
			int num = m_playList.IndexOf(fullLevelName);
			if (num >= 0) {
				m_playList[num] = newFullLevelName;
			}
			else {
				m_playList.Add(newFullLevelName);
			}
			isChanged = true;
		}
		if (isChanged) {
			UpdateValues();
			Save(bdf);
		}
		return isChanged;
	}

	public bool Insert(BoardDataFile bdf, string fullLevelName, string insertingFullLevelName) {
		bool result = false;
		// Nothing happens for an empty inserting name or for inserting a name before itself.
		if (insertingFullLevelName == null || insertingFullLevelName.Length == 0 || fullLevelName == insertingFullLevelName) {
			return result;
		}
		if (fullLevelName == null || fullLevelName.Length == 0) {
			result = Set(bdf, fullLevelName, insertingFullLevelName);
			return result;
		}
		Remove(insertingFullLevelName);
		// The new name lands just before fullLevelName: [a, b, c] with Insert(b, c) first removes
		// c, then gives [a, c, b].
		int num = m_playList.IndexOf(fullLevelName);
		if (num >= 0) {
			m_playList.Insert(num, insertingFullLevelName);
		}
		else {
			m_playList.Add(insertingFullLevelName);
		}
		result = true;
		if (result) {
			UpdateValues();
			Save(bdf);
		}
		return result;
	}

	private void UpdateValues() {
		m_mapLevelNameToLevelNum.Clear();
		for (int i = 0; i < m_playList.Count; i++) {
			// A repeated name keeps the number of its last position.
			m_mapLevelNameToLevelNum[m_playList[i]] = i + 1;
		}
	}

	private bool Remove(string fullLevelName) {
		if (fullLevelName != null && fullLevelName.Length > 0) {
			int num = m_playList.IndexOf(fullLevelName);
			if (num >= 0) {
				m_playList.RemoveAt(num);
				return true;
			}
		}
		return false;
	}
}
