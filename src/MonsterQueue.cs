/*
 * Keeps an ordered list of MonsterParam entries and converts it to and from text, one
 * key/count/length line per entry. Parse replaces the contents and stops at a line reading end;
 * after non-empty input, the queue always holds at least one entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class MonsterQueue {
  private IList<MonsterParam> m_queue;

  public MonsterQueue() {
    m_queue = new List<MonsterParam>();
  }

  public void Clear() {
    m_queue.Clear();
  }

  public void Add(MonsterParam param) {
    m_queue.Add(param);
  }
	
  public void Add(MonsterParam param, MonsterParam anchorParam, bool before) {
    // A missing anchor makes IndexOf return -1; inserting before then throws, while inserting
    // after puts the entry at index 0.
    int index = m_queue.IndexOf(anchorParam);
    m_queue.Insert(before ? index : index + 1, param);
  }

  public void Remove(MonsterParam param) {
    // Matching is by reference, since MonsterParam does not override Equals.
    m_queue.Remove(param);
  }

  public MonsterParam this[int index] {
    get { return m_queue[index]; }
  }

  public int Count {
    get { return m_queue.Count; }
  }

  public int GetTotalMonstersCount() {
    int count = 0;
    foreach (MonsterParam param in m_queue) {
      count += param.count;
    }
    return count;
  }

  public override string ToString() {
    return string.Format("[MonsterQueue: Count={0}, queue={1}]", Count, m_queue);
  }

  public string GetString() {
    StringBuilder builder = new StringBuilder();
    foreach (MonsterParam param in m_queue) {
      builder.Append(param.GetString()).Append("\n");
    }
    return builder.ToString();
  }

  public void Parse(string s) {
    // Null or empty text leaves the current queue untouched.
    if (s == null || s.Length == 0)
      return;
    string[] param = Regex.Split(s, @"\n");
    Clear();
    foreach (string str in param) {
      string key = str.Trim();
      if (key.Length == 0)
        continue;
      if (key == "end")
        break;
      m_queue.Add(MonsterParam.FromString(key));
    }
    if (m_queue.Count == 0) {
      m_queue.Add(new MonsterParam(ArtefactType.ColorMonster1));
    }
  }
}
