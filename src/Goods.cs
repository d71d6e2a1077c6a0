/*
 * Supplies display names and descriptions for lives and boosters from Stock entries keyed by
 * string, loaded lazily on the first lookup. In the full version the lines come from a data file,
 * falling back to the bundled asset; otherwise they come only from the asset. Unknown keys give an
 * empty default Stock, and Clear forces a reload on the next lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/** Goods - Lives and Inventory stuff
 */
public class Goods {
  private const string KEY_LIFE = "Life";
  private const string KEY_LIFE_AUTO = "LifeAuto";
  
  private IDictionary<string, Stock> m_stockDict;
  private Stock m_defaultStock;
  private bool m_isLoaded = false;

  public Goods() {
    m_stockDict = new Dictionary<string, Stock>();
    // Stock(null) has empty key, name and description, so missing entries show empty text instead
    // of failing.
    m_defaultStock = new Stock(null);
  }

  /** LIVES */
  public string GetLifeName(bool isAuto) {
    return GetByKey(isAuto ? KEY_LIFE_AUTO : KEY_LIFE).name;
  }

  public string GetLifeDesc(bool isAuto) {
    return GetByKey(isAuto ? KEY_LIFE_AUTO : KEY_LIFE).desc;
  }

  public string GetLifeSpriteName() {
    return "icon_heart";
  }

  /** INVENTORY */
  public string GetBoosterName(InventoryType type) {
    // Booster keys are enum names; for example, InventoryType.Hammer looks up the line keyed
    // Hammer.
    return GetByKey(type.ToString()).name;
  }

  public string GetBoosterDesc(InventoryType type) {
    return GetByKey(type.ToString()).desc;
  }

  public string GetBoosterSpriteName(InventoryType type) {
    return ShopEvents.GetSpriteName(type, false);
  }

  /** GET BY KEY */
  private Stock GetByKey(string key) {
    Load();
    Stock stock = null;
    m_stockDict.TryGetValue(key, out stock);
    return (stock != null) ? stock : m_defaultStock;
  }

  /** Clears Goods */
  public void Clear() {
    if (m_isLoaded) {
      m_stockDict.Clear();
      m_isLoaded = false;
    }
  }

  /* Initializes Goods from BoardData */
  private void Load() {
    if (m_isLoaded)
      return;
    // The flag is set before loading, so a missing source is not tried again until Clear.
    m_isLoaded = true;
    string[] strings = LoadStrings();
    if (strings == null)
      return;
    foreach (string s in strings) {
      string trimmed = s.Trim();
      if (trimmed.Length > 0) {
        // Each non-blank line must have the KEY===NAME===DESC form and a unique key, because
        // Dictionary.Add throws on a duplicate.
        Stock st = new Stock(trimmed);
        m_stockDict.Add(st.key, st);
      }
    }
  }

  /** Loads goods strings from disk or from resources */
  private string[] LoadStrings() {
    string[] strings = null;
    if (Settings.isFullVersion) {
      BoardDataFile dataFile = new BoardDataFile(GameType.Shapes, GameKind.Survival);
      strings = dataFile.LoadGoods();
      if (strings == null) {
        dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
        strings = dataFile.LoadGoods();
      }
    }
    else {
      BoardDataFile dataFile = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
      strings = dataFile.LoadGoods();
    }
    return strings;
  }
}
