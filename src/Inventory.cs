/*
 * Keeps the player's booster counts in one singleton. The constructor creates an item for each
 * listed type and loads saved counts. Items report their own changes back through OnCountChanged,
 * and listeners receive either a per-item CountChanged or a single AllCountsChanged after bulk
 * work, during which m_isManyChanges mutes the per-item events. Counts are saved through Backup as
 * real and virtual parts, and level unlocking is delegated to LevelsInventoriesTable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Контроллер инвентаря/бустеров.
/// </summary>
public class Inventory
{
    public delegate void SelectionClearedHandler();

    public delegate void CountChangedHandler(InventoryItem item);

    public delegate void AllCountsChangedHandler();

    /// <summary>
    /// Master order of types; GetAllTypes, InitEmpty and GetTypesSorted follow it.
    /// </summary>
    static InventoryType[] s_inventories = new InventoryType[]
    {
        InventoryType.Hammer,
        InventoryType.Bomb,
        InventoryType.Lightning,
        InventoryType.Brush1,
        InventoryType.Brush2,
        InventoryType.Brush3,
        InventoryType.Brush4,
        InventoryType.Brush5,
        InventoryType.Brush6,
        InventoryType.Brush7,
        InventoryType.SuperBrush,
        InventoryType.Swap,
        InventoryType.Teleport,
        InventoryType.Reducer
    };

    /// <summary>
    /// The seven single-color brushes, left out of AddToAll and of the sorted display list.
    /// </summary>
    static InventoryType[] s_hiddentInventories = new InventoryType[]
    {
        InventoryType.Brush1,
        InventoryType.Brush2,
        InventoryType.Brush3,
        InventoryType.Brush4,
        InventoryType.Brush5,
        InventoryType.Brush6,
        InventoryType.Brush7,
    };

    static HashSet<InventoryType> s_hiddenInventoriesSet = new HashSet<InventoryType>(s_hiddentInventories);

    private IDictionary<InventoryType, InventoryItem> m_mapInventory;

    private InventoryType? m_selectedType;

    public event SelectionClearedHandler SelectionCleared;

    public event CountChangedHandler CountChanged;

    public event AllCountsChangedHandler AllCountsChanged;

    private LevelsInventoriesTable m_table;

    /// <summary>
    /// m_isManyChanges mutes per-item CountChanged during batches; m_isLoaded lets Load(false) skip
    /// once data has been read.
    /// </summary>
    private bool m_isManyChanges = false, m_isLoaded = false;

    public static Inventory instance
    {
        get
        {
            return m_instance;
        }
    }

    public LevelsInventoriesTable table {
        get {
            return m_table;
        }
    }

    public bool IsUnlocked(int level, InventoryType type)
    {
        // Owning any stock unlocks a type, whatever the level table says.
        return CountOf(type) > 0 || m_table.GetInventoryTableData(level).IsUnlocked(type);
    }

    public IList<InventoryType> GetNewOpenedTypes(int level)
    {
        return m_table.GetNewOpenedTypes(level);
    }

    private void InitEmpty()
    {
        foreach (var type in s_inventories)
        {
            m_mapInventory[type] = new InventoryItem(type);
        }
    }

    public void ClearAll()
    {
        m_isManyChanges = true;
        // Each Set raises a per-item change, which the flag mutes, so listeners get only the one
        // AllCountsChanged; the cleared counts are not saved here.
        foreach (var type in GetAllTypes())
        {
            Set(type, 0);
        }
        OnAllCountsChanged();
        m_isManyChanges = false;
    }

    public void AddToAll(int count)
    {
        m_isManyChanges = true;
        foreach (var type in GetAllTypes())
        {
            // Hidden brushes are skipped, so only the types that GetTypesSorted lists grow.
            if(!s_hiddenInventoriesSet.Contains(type))
            {
                InventoryItem item = Get(type);
                item.Add(count, true);
            }
        }
        OnAllCountsChanged();
        m_isManyChanges = false;
    }

    public int CountAll()
    {
        // Gives the number of types in the map, not the number of items; Get, Add and Set grow it
        // by inserting missing types.
        return m_mapInventory.Count;
    }

    public IList<InventoryType> GetAllTypes()
    {
        return s_inventories;
    }

    public ICollection<InventoryType> GetUnlockedTypes(int level)
    {
        return m_table.GetInventoryTableData(level).types;
    }

    public HashSet<InventoryType> GetHiddenInventoryTypesSet()
    {
        return s_hiddenInventoriesSet;
    }

    public InventoryType[] hiddenInventoryTypes
    {
        get
        {
            return s_hiddentInventories;
        }
    }

    /// <summary>
    /// Builds the display order in three passes over s_inventories, with hidden types left out:
    /// unlocked with stock, then unlocked but empty, then locked. Because stock alone unlocks a
    /// type, the last group holds only empty types. Example: Hammer 2 and unlocked, Bomb 0 and
    /// unlocked, Swap locked gives Hammer, Bomb, Swap.
    /// </summary>
    public IList<InventoryType> GetTypesSorted(int level)
    {
        IList<InventoryType> list = new List<InventoryType>();

        foreach (var type in s_inventories)
        {
            if (CountOf(type) > 0 && !s_hiddenInventoriesSet.Contains(type) && IsUnlocked(level, type))
            {
                list.Add(type);
            }
        }

        foreach (var type in s_inventories)
        {
            if (CountOf(type) == 0 && !s_hiddenInventoriesSet.Contains(type) && IsUnlocked(level, type))
            {
                list.Add(type);
            }
        }

        foreach (var type in s_inventories)
        {
            if (!s_hiddenInventoriesSet.Contains(type) && !IsUnlocked(level, type))
            {
                list.Add(type);
            }
        }

        return list;
    }

    /// <summary>
    /// A missing type is created with zero count and stored, so the returned item is always in the
    /// map and its later changes are saved with it.
    /// </summary>
    public InventoryItem Get(InventoryType type)
    {
        InventoryItem item;
        if (!m_mapInventory.TryGetValue(type, out item))
        {
            var newItem = new InventoryItem(type);
            m_mapInventory[type] = newItem;
            item = newItem;
        }

        return item;
    }

    public InventoryType? GetParentType(InventoryType type)
    {
        return Get(type).GetParentType();
    }

    /// <summary>
    /// Unlike Get, a missing type is reported as 0 without being added.
    /// </summary>
    public int CountOf(InventoryType type)
    {
        if (m_mapInventory.ContainsKey(type))
        {
            return m_mapInventory[type].count;
        }

        return 0;
    }

    /// <summary>
    /// A non-positive count is refused with false and changes nothing; otherwise the real count
    /// grows, and the item is created when needed.
    /// </summary>
    public bool Add(InventoryType type, int count, bool withEvent)
    {
        if (count > 0)
        {
            if (!m_mapInventory.ContainsKey(type))
            {
                m_mapInventory[type] = new InventoryItem(type);
            }

            m_mapInventory[type].Add(count, withEvent);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same as Add, but raises the virtual part and saves at once.
    /// </summary>
    public bool AddVirtualAndSave(InventoryType type, int count, bool withEvent)
    {
        if (count > 0)
        {
            if (!m_mapInventory.ContainsKey(type))
            {
                m_mapInventory[type] = new InventoryItem(type);
            }

            m_mapInventory[type].AddVirtual(count, withEvent);
            Save();
            return true;
        }

        return false;
    }

    public void ClearVirtualAndSave()
    {
        bool isVirtualClearNeeded = false;
        m_isManyChanges = true;
        foreach (var pair in m_mapInventory)
        {
            // Every item is cleared regardless, but the event and the save happen only if at least
            // one item had a virtual count, so a call with nothing to clear writes nothing.
            isVirtualClearNeeded = isVirtualClearNeeded || pair.Value.countVirutual > 0;
            pair.Value.ClearVirtual();
        }
        if(isVirtualClearNeeded)
        {
        	OnAllCountsChanged();
            Save();
        }
        m_isManyChanges = false;
    }

    public void EventCountChanged(InventoryType type)
    {
        OnCountChanged(Get(type));
    }

    public bool AddAndSave(InventoryType type, int count, bool withEvent)
    {
        bool result = Add(type, count, withEvent);
        if (result)
        {
            Save();
        }
        return result;
    }

    /// <summary>
    /// Creates the item if needed; InventoryItem.Set clamps negatives to 0 and reports the change
    /// back through OnCountChanged.
    /// </summary>
    public void Set(InventoryType type, int count)
    {
        if (!m_mapInventory.ContainsKey(type))
        {
            m_mapInventory[type] = new InventoryItem(type);
        }
        m_mapInventory[type].Set(count);
    }

    public void SetVirtual(InventoryType type, int count)
    {
        if (!m_mapInventory.ContainsKey(type))
        {
            m_mapInventory[type] = new InventoryItem(type);
        }
        m_mapInventory[type].SetVirtual(count);
    }

    /// <summary>
    /// Sums each item's count, virtual part included.
    /// </summary>
    public int GetTotalItemsCount()
    {
        int total = 0;
        foreach (var pair in m_mapInventory)
        {
            total += pair.Value.count;
        }
        return total;
    }

    public void Select(InventoryType type)
    {
        // A type with no stock cannot be selected; the call then leaves any previous selection in
        // place.
        if (CountOf(type) > 0)
        {
            m_selectedType = type;
        }
    }

    public void ClearSelection()
    {
        m_selectedType = null;
        OnSelectionCleared();
    }

    private void OnSelectionCleared()
    {
        if (SelectionCleared != null)
        {
            SelectionCleared();
        }
    }

    /// <summary>
    /// Internal so that InventoryItem can report its changes; it stays silent while a batch has
    /// m_isManyChanges set.
    /// </summary>
    internal void OnCountChanged(InventoryItem item)
    {
        if(!m_isManyChanges && CountChanged != null)
        {
            CountChanged(item);
        }
    }

    private void OnAllCountsChanged()
    {
        if(AllCountsChanged != null)
        {
            AllCountsChanged();
        }
    }

    public InventoryType? selected
    {
        get
        {
            return m_selectedType;
        }
    }

    public InventoryItem selectedItem
    {
        get
        {
            return m_selectedType == null ? null : Get((InventoryType)m_selectedType);
        }
    }

    public string GetHelp(InventoryType inventoryType)
    {
        return Get(inventoryType).tooltip;
    }

    public void Save()
    {
        Backup.instance.SaveInventory(ToPersistentData());
    }

    public void Load(bool force)
    {
        // Data that is already loaded is kept unless a reload is forced.
        if(!force && m_isLoaded) {
            return;
        }
        m_isManyChanges = true;
        // A null backup leaves m_isLoaded false, so the next Load(false) tries again.
        m_isLoaded = FromPersistentData(Backup.instance.LoadInventory());
        OnAllCountsChanged();
        m_isManyChanges = false;
    }

    /// <summary>
    /// Stores each type by name. The saved real count is count minus the virtual part. With no
    /// virtual part an int is written, otherwise the string "real|virtual"; for example, count 5
    /// with 2 virtual becomes "3|2". Returns null only when the map is missing.
    /// </summary>
    public PersistentData ToPersistentData()
    {
        if (m_mapInventory != null)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            foreach (var pair in m_mapInventory)
            {
                var virtualCount = pair.Value.countVirutual;
                var realCount = pair.Value.count - virtualCount;
                if (virtualCount <= 0)
                {
                    dict[pair.Key.ToString()] = realCount;
                }
                else
                {
                    dict[pair.Key.ToString()] = realCount + "|" + virtualCount;
                }
            }
            return new PersistentData(dict);
        }
        return null;
    }

    public bool FromPersistentData(PersistentData persistentData)
    {
        if (persistentData != null)
        {
            char[] delimiter = new char[] { '|' };
            foreach (KeyValuePair<string, object> pair in persistentData.dict)
            {
                try
                {
                    // Enum.Parse throws ArgumentException for unknown names; the catch below logs
                    // it and skips only that entry.
                    InventoryType itemType = (InventoryType)((int)Enum.Parse(typeof(InventoryType), pair.Key));
                    int x = 0;
                    int x2 = 0;

                    object val_to_parse = pair.Value;
                    // A string value must split into exactly two parts; any other shape, or a part
                    // that fails to parse, leaves that part at 0.
                    if (val_to_parse is string && val_to_parse is string)
                    {
                        var vals = (val_to_parse as string).Split(delimiter);
                        if (vals.Length == 2)
                        {
                            int.TryParse(vals[0], out x);
                            int.TryParse(vals[1], out x2);
                        }
                    }
                    else
                    {
                        // A non-string value is a plain real count with no virtual part.
                        x = Helper.ToInt(val_to_parse);
                    }

                    Set(itemType, x);
                    SetVirtual(itemType, x2);
                }
                catch (ArgumentException aex)
                {
                    Debug.LogException(aex);
                }

            }

            // True whenever data exists, even if some entries were skipped.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Static initializers run in text order, so this must stay below s_inventories and
    /// s_hiddenInventoriesSet, which InitEmpty reads during construction.
    /// </summary>
    private static Inventory m_instance = new Inventory();
    private Inventory()
    {
        m_mapInventory = new Dictionary<InventoryType, InventoryItem>();
        m_table = new LevelsInventoriesTable();

        InitEmpty();
        // While this runs, instance is still null, so items loaded here have no Inventory to
        // notify and raise no CountChanged.
        Load(false);
    }
}
