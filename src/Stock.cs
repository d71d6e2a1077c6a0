/*
 * Splits one goods line on its === separators into a trimmed key, name and description for Goods
 * lookups; a null line gives three empty strings.
 */
using System;
using System.Text.RegularExpressions;

/** Stock - Names and descriptions of Lives and Inventory 
 */
public class Stock {
  private const string DELIMETER = "===";
  private string m_key;
  private string m_name;
  private string m_desc;

  public Stock(string s) {
    Parse(s);
  }
  
  public string key {
    get { return m_key; }
  }

  public string name {
    get { return m_name; }
  }

  public string desc {
    get { return m_desc; }
  }

  /** KEY===NAME===DESC */
  private void Parse(string s) {
    if (s == null) {
      m_key = string.Empty;
      m_name = string.Empty;
      m_desc = string.Empty;
    }
    else {
      Regex regex = new Regex(DELIMETER);
      // A line with fewer than two separators throws IndexOutOfRangeException, and any text after
      // a third separator is ignored.
      string[] Words = regex.Split(s);
      m_key = Words[0].Trim();
      m_name = Words[1].Trim();
      m_desc = Words[2].Trim();
    }
  }
}
