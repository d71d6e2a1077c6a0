/*
 * Holds one booster type's count, split into a real and a virtual part, and reports every Set,
 * SetVirtual, UseOne or evented Add back to the Inventory singleton. Brush types carry a color
 * index. SuperBrush owns seven brush sub-items and can take the color and item of one of them
 * through UpdateFromSubInventory.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class InventoryItem
{
    /// <summary>
    /// The recolor types: the seven brushes plus SuperBrush, which counts as recolor but has no
    /// fixed color.
    /// </summary>
    static HashSet<InventoryType> s_recolor = new HashSet<InventoryType> { 
        InventoryType.Brush1, 
        InventoryType.Brush2, 
        InventoryType.Brush3, 
        InventoryType.Brush4, 
        InventoryType.Brush5, 
        InventoryType.Brush6, 
        InventoryType.Brush7, 
        InventoryType.SuperBrush 
    };

    private InventoryType m_type;
    private InventoryItem m_subItem;
    private int m_count;
    private int m_countVirtual;
    private bool m_isRecolor;
    /// <summary>
    /// -1 means no color; the constructor gives brushes 0 to 6.
    /// </summary>
    private int m_colorType = -1;
    private IList<InventoryItem> m_subInventoryItems;
    /// <summary>
    /// True for the brush sub-items that SuperBrush builds for itself.
    /// </summary>
    bool m_isSecond;

    public InventoryItem(InventoryType type, int count, int countVirtual, bool isSecond)
    {
        m_type = type;
        m_count = count;
        m_countVirtual = countVirtual;
        m_isSecond = isSecond;
        m_isRecolor = s_recolor.Contains(type);
        if (m_isRecolor)
        {
            SetColorType();
        }
        // Only SuperBrush builds sub-items, and they are brushes, so construction stops after one
        // level.
        InitSubInventory();
    }

    public InventoryItem(InventoryType type, bool isSecond) : this(type, 0, 0, isSecond)
    {
    }

    public InventoryItem(InventoryType type) : this (type, 0, 0, false)
    {
    }

    public InventoryItem(InventoryType type, int count, int countVirtual) : this(type, count, countVirtual, false)
    {
    }

    public string label
    {
        get
        {
            // Inserts a space at each step from lower to upper case, so SuperBrush reads "Super
            // Brush".
            return Regex.Replace(m_type.ToString(), "([a-z])([A-Z])", "$1 $2");
        }
    }

    public int count
    {
        get
        {
            // The visible count includes virtual stock; Inventory.ToPersistentData subtracts it
            // back out when saving.
            return m_count + m_countVirtual;
        }
    }

    public int countVirutual
    {
        get
        {
            return m_countVirtual;
        }
    }

    public InventoryType type
    {
        get
        {
            return m_type;
        }
    }

    public bool isRecolor
    {
        get
        {
            return m_isRecolor;
        }
    }

    public int colorType
    {
        get
        {
            return m_colorType;
        }
    }

    public IList<InventoryItem> subInventoryItems
    {
        get
        {
            return m_subInventoryItems;
        }
    }

    public InventoryItem subItem
    {
        get
        {
            return m_subItem;
        }
    }

    public bool isSecond
    {
        get
        {
            return m_isSecond;
        }
    }

    private void InitSubInventory()
    {
        if (m_type == InventoryType.SuperBrush && m_subInventoryItems == null)
        {
            m_subInventoryItems = new List<InventoryItem>()
            { 
                new InventoryItem(InventoryType.Brush1, true),
                new InventoryItem(InventoryType.Brush2, true),
                new InventoryItem(InventoryType.Brush3, true),
                new InventoryItem(InventoryType.Brush4, true),
                new InventoryItem(InventoryType.Brush5, true),
                new InventoryItem(InventoryType.Brush6, true),
                new InventoryItem(InventoryType.Brush7, true)
            };           
        }
    }

    public InventoryType? GetParentType()
    {
        // Every brush except SuperBrush reports SuperBrush as its parent; other types have none.
        if (m_isRecolor && m_type != InventoryType.SuperBrush)
        {
            return InventoryType.SuperBrush;
        }
        return null;
    }

    /// <summary>
    /// Only SuperBrush reacts. It takes the given item's color and keeps that item as subItem, but
    /// drops subItem when the color is negative, as when it is passed another SuperBrush.
    /// </summary>
    public void UpdateFromSubInventory(InventoryItem item)
    {
        if (m_type == InventoryType.SuperBrush)
        {
            m_colorType = item.colorType;
            m_subItem = item;
            if (m_colorType < 0)
            {
                m_subItem = null;
            }
        }
    }

    private void SetColorType()
    {
        // Brush1 to Brush7 map to colors 0 to 6; SuperBrush falls to the default and stays -1.
        switch (m_type)
        {
            case InventoryType.Brush1:
                m_colorType = 0;
                break;
            case InventoryType.Brush2:
                m_colorType = 1;
                break;
            case InventoryType.Brush3:
                m_colorType = 2;
                break;
            case InventoryType.Brush4:
                m_colorType = 3;
                break;
            case InventoryType.Brush5:
                m_colorType = 4;
                break;
            case InventoryType.Brush6:
                m_colorType = 5;
                break;
            case InventoryType.Brush7:
                m_colorType = 6;
                break;
            default:
                m_colorType = -1;
                break;
        }
    }

    public BallModel.BallModifier? ballModifier
    {
        get
        {
            // Only Invisibility maps to a ball modifier; every other type returns null.
            switch (m_type)
            {
                case InventoryType.Invisibility:
                    return BallModel.BallModifier.Invisibility;

                default:
                    break;
            }

            return null;
        }
    }

    /// <summary>
    /// Spends virtual stock first, so with 1 real and 2 virtual, the first two calls lower the
    /// virtual part. At zero it returns false and changes nothing.
    /// </summary>
    public bool UseOne()
    {
        if (m_countVirtual > 0)
        {
            m_countVirtual--;
            OnCountChanged();
            return true;
        }
        else if (m_count > 0)
        {
            m_count--;
            OnCountChanged();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Not clamped, unlike Set; the event fires only when add is nonzero and withEvent is true.
    /// </summary>
    public void Add(int add, bool withEvent)
    {
        m_count += add;
        if (add != 0 && withEvent)
        {
            OnCountChanged();
        }
    }

    public void AddVirtual(int add, bool withEvent)
    {
        m_countVirtual += add;
        if (add != 0 && withEvent)
        {
            OnCountChanged();
        }
    }

    /// <summary>
    /// Raises no change event; Inventory.ClearVirtualAndSave reports one batch change instead.
    /// </summary>
    public void ClearVirtual()
    {
        m_countVirtual = 0;
    }

    public void Set(int cnt)
    {
        // A negative count is stored as 0.
        cnt = cnt < 0 ? 0 : cnt;
        m_count = cnt;
        OnCountChanged();
    }

    public void SetVirtual(int cnt)
    {
        cnt = cnt < 0 ? 0 : cnt;
        m_countVirtual = cnt;
        OnCountChanged();
    }

    private void OnCountChanged()
    {
        // Inventory.instance is null while the singleton is still being constructed, so changes
        // made during its initial load are not reported.
        if (Inventory.instance != null)
        {
            Inventory.instance.OnCountChanged(this);
        }
    }

    public string tooltip
    {
        get
        {
            return string.Empty;
        }
    }
}
