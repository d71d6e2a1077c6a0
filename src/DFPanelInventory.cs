/*
 * Drives an inventory panel made of dfGUI controls: a scrolling list of item buttons, a pop-up
 * sub-inventory of child items, a "selected item" panel and an info label. Start finds the child
 * controls by name, fills both lists from Inventory.instance and subscribes to its events. Clicks
 * pass through tutorial and help checks before they select an item, toggle the sub-inventory or
 * open the purchase screen through DFGameEvents. Count changes that arrive while the panel is
 * hidden only set m_isNeedResort, and the resort runs once the panel becomes visible. Show and
 * hide are LeanTween tweens whose completion callbacks switch IsVisible and restore Opacity to 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class DFPanelInventory: MonoBehaviour
{
    /// <summary>
    /// Read only through the inventoryPadding property.
    /// </summary>
    private const int SCROLL_PANEL_PADDING_TOP = 0;
    private const string PanelSelectedInventory = "PanelSelectedInventory";
    private const string PanelSubInventory = "PanelSubInventory";
    private const string Scrollbar = "Scrollbar";
    private const string ScrollPanelInventory = "ScrollPanelInventory";
    /// <summary>
    /// This name and the two below are looked up inside the selected panel or its button, not from
    /// the panel root.
    /// </summary>
    private const string ButtonSelectedInventory = "Button";
    private const string SpriteSelectedInventory = "Sprite";
    private const string LabelSelectedInventory = "LabelCount";
    private const string LabelInventoryInfo = "LabelInventoryInfo";

    public GameObject inventoryItemPrefab;
    public GameObject subInventoryItemPrefab;

    private dfPanel m_panel;
    private DFGameEvents m_gameEvents;
    private dfPanel m_panelSubInventory;
    private dfScrollbar m_scrollbar;
    private dfScrollPanel m_scrollPanelInventory;
    private dfPanel m_panelSelectedInventory;
    private dfButton m_buttonSelectedInventory;
    private dfSprite m_spriteSelectedInventory;
    private dfLabel m_labelSelectedInventory;
    private dfLabel m_labelInfo;

    private IList<dfControl> m_inventoryItems;
    /// <summary>
    /// Maps each type created in FillInventory to its control. Indexing it with any other type
    /// throws KeyNotFoundException, which affects ResortInventory, ScrollTo, GetViewportPos and the
    /// tutorial arrow.
    /// </summary>
    private IDictionary<InventoryType, dfControl> m_inventoryTypeItemMap;
    /// <summary>
    /// Holds every sub item created. UpdateSubInventoryCount puts only the first N back into the
    /// panel, so the panel's Controls can be a subset of this list.
    /// </summary>
    private IList<dfControl> m_subInventoryItems;
    private bool m_isNeedResort;

    /// <summary>
    /// Size taken in Start and used as the base for UpdateSize, so a scaled size never feeds into
    /// the next tween.
    /// </summary>
    private Vector2 m_panelSelectedSize;
    /// <summary>
    /// Rest position of the sub panel. UpdatePosition adds its y offset to this value.
    /// </summary>
    private Vector2 m_panelSubInventoryPosition;

    private InventoryType? m_tutorialInventoryType;
    /// <summary>
    /// Control the tutorial arrow follows. While it is non-null, each scroll change scrolls back to
    /// it.
    /// </summary>
    private dfControl m_visibleInventory;
    private bool m_isScrollReturned;

    /// <summary>
    /// Call order matters here: controls must be found before the fill methods use them, and
    /// SetScrollPadding reads m_inventoryItems[0], so it must run after FillInventory.
    /// </summary>
    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_gameEvents = m_panel.Parent.GetComponent<DFGameEvents>();
        m_panelSubInventory = m_panel.Find<dfPanel>(PanelSubInventory);
        m_scrollbar = m_panel.Find<dfScrollbar>(Scrollbar);
        m_scrollPanelInventory = m_panel.Find<dfScrollPanel>(ScrollPanelInventory);
        m_panelSelectedInventory = m_panel.Find<dfPanel>(PanelSelectedInventory);
        // Provisional value. FillSubInventory overwrites it after FitToContents.
        m_panelSubInventoryPosition = m_panelSubInventory.RelativePosition;
        m_panelSelectedSize = m_panelSelectedInventory.Size;

        m_buttonSelectedInventory = m_panelSelectedInventory.Find<dfButton>(ButtonSelectedInventory);
        m_spriteSelectedInventory = m_buttonSelectedInventory.Find<dfSprite>(SpriteSelectedInventory);
        m_labelSelectedInventory = m_panelSelectedInventory.Find<dfLabel>(LabelSelectedInventory);
        m_labelInfo = m_panel.Find<dfLabel>(LabelInventoryInfo);
        // The info label starts empty and fully transparent. ShowInfo fades it in and out.
        m_labelInfo.Text = string.Empty;
        m_labelInfo.Opacity = 0;

        m_buttonSelectedInventory.Click += OnSelectedInventoryClick;

        // Both panels start hidden, so the first Show call passes its IsVisible guard.
        m_panelSubInventory.IsVisible = false;
        m_panelSelectedInventory.IsVisible = false;

        FillInventory();
        FillSubInventory();

        Inventory.instance.SelectionCleared += OnInventorySelectionCleared;
        Inventory.instance.CountChanged += OnInventoryCountChanged;
        Inventory.instance.AllCountsChanged += OnInventoryAllCountsChanged;
        m_panel.IsVisibleChanged += HandleIsVisibleChanged;
        m_scrollPanelInventory.ScrollPositionChanged += HandleScrollPositionChanged;
        SetScrollPadding();
    }

    private void HandleScrollPositionChanged(dfControl control, Vector2 value)
    {
        if (m_visibleInventory != null)
        {
            // Pins the tutorial target in place: if the user drags the list, the target is
            // scrolled back into view and the arrow is redrawn at its new position.
            m_scrollPanelInventory.ScrollIntoView(m_visibleInventory);
            AddArrowToInventoryControl(m_visibleInventory);
        }
    }

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        // The deferred refresh runs only when the panel becomes visible, not when it hides.
        if (value && m_isNeedResort)
        {
            UpdateAllCounts();
            ResortInventory();
        }
    }

    private void OnInventoryClick(InventoryType type)
    {
        if (CommonSpace.instance.gameController.isTutorial)
        {
            // In the tutorial, only the target type or its parent is accepted, and nothing is
            // accepted while the sub panel is open.
            if (!m_tutorialInventoryType.HasValue ||
                (type != m_tutorialInventoryType && type != Inventory.instance.GetParentType(m_tutorialInventoryType.Value)) ||
                m_panelSubInventory.IsVisible)
            {
                return;
            }
        }
        // In the HELP state a click shows the item's description and stops there.
        if (IsShowHelp(type))
        {
            return;
        }
        if (!Inventory.instance.IsUnlocked(CommonSpace.instance.gameController.levelNum, type))
        {
            return;
        }
        // Three outcomes: a count of 0 or less opens the purchase screen, an item with sub items
        // toggles the sub panel, and any other item is selected directly.
        int count = Inventory.instance.CountOf(type);
        if (count <= 0)
        {
            HidePanelSubInventory();
            m_gameEvents.ShowBuyInventory(Inventory.instance.Get(type));
        }
        else if (Inventory.instance.Get(type).subInventoryItems != null)
        {
            ShowHideSubInventory();
            // Only previews the parent without the punch effect. Inventory.Select is not called,
            // so the real selection happens when a sub item is clicked.
            ShowSelectedInventory(type, type, false);
        }
        else
        {
            HidePanelSubInventory();
            SelectInventory(type);
        }
    }

    private void OnSubInventoryClick(InventoryType type)
    {
        if (CommonSpace.instance.gameController.isTutorial)
        {
            // Sub-item clicks in the tutorial must match the target type exactly; its parent is
            // not accepted.
            if (!m_tutorialInventoryType.HasValue || type != m_tutorialInventoryType)
            {
                return;
            }
        }
        if (IsShowHelp(type))
        {
            return;
        }
        HidePanelSubInventory();
        SelectInventory(type);
    }

    private void OnSelectedInventoryClick(dfControl c, dfMouseEventArgs args)
    {
        // Deselecting is blocked during the tutorial and while an item is being moved.
        if (CommonSpace.instance.gameController.isTutorial)
        {
            return;
        }
        if (Inventory.instance.selected.HasValue)
        {
            if (IsShowHelp(Inventory.instance.selected.Value))
            {
                return;
            }
        }
        if (CommonSpace.instance.gameController.state == GameState.INVENTORY_MOVING)
        {
            return;
        }
        if (Inventory.instance.selected.HasValue)
        {
            InventoryType type = Inventory.instance.selected.Value;
            // The selection is cleared first, and the old type is passed to the controller because
            // the selection no longer holds it.
            Inventory.instance.ClearSelection();
            CommonSpace.instance.gameController.OnDeselectInventory(type);
        }
        // Runs even with no selection, which closes a parent preview opened from OnInventoryClick.
        HideSelectedInventory();
        HidePanelSubInventory();
    }

    // remove selection
    private void OnInventorySelectionCleared()
    {
        HideSelectedInventory();
        HidePanelSubInventory();
    }

    private void OnInventoryCountChanged(InventoryItem item)
    {
        // While hidden, the flag is set and UpdateAllCounts later rereads every count.
        if (!m_panel.IsVisible)
        {
            m_isNeedResort = true;
            return;
        }
        dfControl dfControl = null;
        DFInventoryItem inventoryItem = null;
        // Linear search for the list control of this type. If none matches, only the flag is
        // reset.
        foreach (dfControl c in m_inventoryItems)
        {
            DFInventoryItem x = c.GetComponent<DFInventoryItem>();
            if (x.inventoryType == item.type)
            {
                dfControl = c;
                inventoryItem = x;
                break;
            }
        }
        if (inventoryItem != null)
        {
            // A resort happens only when the count crosses zero, so 0→3 and 1→0 resort and 3→1
            // does not.
            bool isResort = (inventoryItem.count == 0 && item.count > 0) || (inventoryItem.count > 0 && item.count == 0);
            inventoryItem.count = item.count;
            if (isResort)
            {
                ResortInventory();
            }
            if (m_scrollPanelInventory.IsVisible && item.count > 0)
            {
                m_scrollPanelInventory.ScrollIntoView(dfControl);
            }
        }
        // Cleared even when no control matched.
        m_isNeedResort = false;
    }

    private void OnInventoryAllCountsChanged()
    {
        if (m_panel.IsVisible)
        {
            UpdateAllCounts();
            ResortInventory();
        }
        else
        {
            m_isNeedResort = true;
        }
    }

    private void SetScrollPadding()
    {
        // Every item is treated as having the first item's width.
        int panelWidth = (int)m_inventoryItems[0].Width;
        // Worked example: list width 500 and item width 90 give 5 per row, a remainder of 50,
        // padding 50+45=95, 4 gaps, and 95/4=23.75, which skips the loop. The right padding
        // becomes 23.
        int itemsPerRowWithPadding = (int)m_scrollPanelInventory.Width / panelWidth;
        int padding = (int)m_scrollPanelInventory.Width % panelWidth;

        padding += panelWidth / 2;
        int spaceNumber = itemsPerRowWithPadding - 1;

        // Runs while each gap would get less than one pixel, adding one item width to the padding
        // on each pass.
        while (padding / (float)spaceNumber < 1)
        {
            padding += panelWidth;
            itemsPerRowWithPadding--;
        }

        RectOffset rectOffsetPadding = m_scrollPanelInventory.FlowPadding;

        // Integer division drops the remainder. Only the right side of FlowPadding changes.
        rectOffsetPadding.right = padding / spaceNumber;
        m_scrollPanelInventory.FlowPadding = rectOffsetPadding;
    }

    private void FillInventory()
    {
        m_inventoryItems = new List<dfControl>();
        m_inventoryTypeItemMap = new Dictionary<InventoryType, dfControl>();
        // Suspending layout makes the flow layout run once after all items are added, not after
        // each one.
        m_scrollPanelInventory.SuspendLayout();
        // The first order uses level 0. ResortInventory later reorders by the current level.
        foreach (InventoryType type in Inventory.instance.GetTypesSorted(0))
        {
            dfControl item = m_scrollPanelInventory.AddPrefab(inventoryItemPrefab);
            DFInventoryItem inventoryItem = item.GetComponent<DFInventoryItem>();
            inventoryItem.inventoryType = type;
            inventoryItem.count = Inventory.instance.CountOf(type);
            // Every item starts unlocked. ResortInventory sets the real lock state.
            inventoryItem.unlocked = true;
            inventoryItem.clickHandler += OnInventoryClick;
            m_inventoryItems.Add(item);
            m_inventoryTypeItemMap.Add(type, item);
        }
        m_scrollPanelInventory.ResumeLayout();
    }

    private void UpdateAllCounts()
    {
        foreach (dfControl item in m_inventoryItems)
        {
            DFInventoryItem inventoryItem = item.GetComponent<DFInventoryItem>();
            inventoryItem.count = Inventory.instance.CountOf(inventoryItem.inventoryType);
        }
    }

    /// <summary>
    /// Walks the sorted types and the panel's children together. For each type it moves to the next
    /// child that has a DFInventoryItem, updates that child's unlocked flag and puts the type's
    /// mapped control in its slot. Example: children [A,B,C] sorted as [C,A,B] become [C,A,B].
    /// </summary>
    private void ResortInventory()
    {
        int levelNum = CommonSpace.instance.gameController.levelNum;
        int i = 0;
        foreach (InventoryType type in Inventory.instance.GetTypesSorted(levelNum))
        {
            for (; i < m_scrollPanelInventory.Controls.Count; i++)
            {
                dfControl dfControl = m_scrollPanelInventory.Controls[i];
                dfControl.Invalidate();
                DFInventoryItem inventoryItem = dfControl.GetComponent<DFInventoryItem>();
                if (inventoryItem != null)
                {
                    inventoryItem.unlocked = Inventory.instance.IsUnlocked(levelNum, inventoryItem.inventoryType);
                    m_scrollPanelInventory.Controls[i] = m_inventoryTypeItemMap[type];
                    // A break skips the for-loop increment, so i is advanced here and the next
                    // type starts at the next slot.
                    i++;
                    break;
                }
            }
        }
        // Both resets make the scroll panel lay out the children again in their new order.
        m_scrollPanelInventory.ResetLayout();
        m_scrollPanelInventory.Reset();
        m_isNeedResort = false;
    }

    private void FillSubInventory()
    {
        m_subInventoryItems = new List<dfControl>();
        m_panelSubInventory.SuspendLayout();
        // Creates one control for each hidden type, whatever its parent. UpdateSubInventoryCount
        // later trims the panel.
        foreach (InventoryType subType in Inventory.instance.hiddenInventoryTypes)
        {

            dfControl item = m_panelSubInventory.AddPrefab(subInventoryItemPrefab);
            DFSubInventoryItem inventoryItem = item.GetComponent<DFSubInventoryItem>();
            inventoryItem.inventoryType = subType;
            inventoryItem.clickHandler += OnSubInventoryClick;
            m_subInventoryItems.Add(item);
        }
        m_panelSubInventory.ResumeLayout();
        // The rest position is taken after FitToContents, because resizing can move the panel.
        m_panelSubInventory.FitToContents();
        m_panelSubInventoryPosition = m_panelSubInventory.RelativePosition;
    }

    /// <summary>
    /// Tween callback: obj is the parameter set with setOnUpdateParam. A value of 0 places the
    /// panel at rest, and Size.y offsets it by its full height.
    /// </summary>
    private void UpdatePosition(float value, object obj)
    {
        if (obj == m_panelSubInventory)
        {
            Vector2 pos = m_panelSubInventoryPosition;
            pos.y += value;
            m_panelSubInventory.RelativePosition = pos;
        }
    }

    /// <summary>
    /// Runs when the slide-in finishes. Each item starts its effect 0.05 s after the one before, so
    /// the third starts at 0.1 s.
    /// </summary>
    private void EffectSubInventory()
    {
        CommonSpace.instance.audioSound.BrushSubmenu();
        m_panelSubInventory.BringToFront();
        int i = 0;
        float PERIOD = 0.05f;

        // Iterates only the controls now in the panel. The stagger index counts only controls that
        // have a DFSubInventoryItem.
        foreach (dfControl item in m_panelSubInventory.Controls)
        {
            DFSubInventoryItem subItem = item.GetComponent<DFSubInventoryItem>();
            if (subItem != null)
            {
                subItem.Effect(PERIOD * i, 0.7f, 0.5f);
                i++;
            }
        }
    }

    private void ShowHideSubInventory()
    {
        if (m_panelSubInventory.IsVisible)
        {
            HidePanelSubInventory();
        }
        else
        {
            ShowSubInventory();
        }
    }

    /// <summary>
    /// Choosing a sub item updates its parent through UpdateFromSubInventory and selects the
    /// parent, while the sprite shows the sub item. Choosing the current selection again does
    /// nothing.
    /// </summary>
    private void SelectInventory(InventoryType type)
    {
        InventoryItem invItem = Inventory.instance.Get(type);
        if (invItem.GetParentType() != null)
        {
            InventoryItem parInvItem = Inventory.instance.Get(invItem.GetParentType().Value);
            parInvItem.UpdateFromSubInventory(invItem);
            type = parInvItem.type;
        }
        if (type == Inventory.instance.selected)
        {
            return;
        }
        // The previous selection is read before Select so that the controller gets both values.
        InventoryType? oldType = Inventory.instance.selected;
        Inventory.instance.Select(type);
        CommonSpace.instance.gameController.OnSelectInventory(oldType, type);
        ShowSelectedInventory(invItem.type, type, true);
    }

    private void ShowSelectedInventory(InventoryType type, InventoryType parentType, bool isStrongEffect)
    {
        // The sprite comes from type, while the count and description come from parentType.
        m_spriteSelectedInventory.SpriteName = ShopEvents.GetSpriteName(type, false);
        InventoryItem item = Inventory.instance.Get(parentType);
        m_labelSelectedInventory.Text = item.count.ToString();
        m_labelInfo.Text = CommonSpace.instance.goods.GetBoosterDesc(item.type);

        ShowSelected(isStrongEffect);
        ShowInfo(true);
        // The selected panel takes the scroll list's place. HideSelectedInventory reverses this.
        HideInventory();
        VolumeEffect(true);
    }

    private void HideSelectedInventory()
    {
        // Without this guard, the list would be faded in again and the volume effect turned off a
        // second time.
        if (!m_panelSelectedInventory.IsVisible)
        {
            return;
        }
        else
        {
            HideSelected();
            ShowInfo(false);
            ShowInventory();
            VolumeEffect(false);
        }
    }

    private void ShowInfo(bool show)
    {
        // Cancelling first stops an old fade from fighting the new one. The fade-out starts from
        // the current opacity, so an interrupted fade-in does not jump.
        LeanTween.cancel(m_labelInfo.gameObject);
        if (show)
        {
            LeanTween.value(m_labelInfo.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.5f).setOnUpdateParam(m_labelInfo);
        }
        else
        {
            LeanTween.value(m_labelInfo.gameObject, Helper.DFUpdateOpacity, m_labelInfo.Opacity, 0, 0.5f).setOnUpdateParam(m_labelInfo);
        }
    }

    private void ShowSelected(bool isStrongEffect)
    {
        // The strong effect punch-scales the panel from 1 to 1.5 over one second. The weak effect
        // is a 0.3 s fade-in.
        if (isStrongEffect)
        {
            LeanTween.cancel(m_panelSelectedInventory.gameObject);
            m_panelSelectedInventory.Opacity = 1;
            m_panelSelectedInventory.Show();
            LeanTween.value(m_panelSelectedInventory.gameObject, UpdateSize, 1, 1.5f, 1)
                     .setEase(LeanTweenType.punch)
                     .setOnUpdateParam(m_panelSelectedInventory);
        }
        else
        {
            m_panelSelectedInventory.Opacity = 0;
            m_panelSelectedInventory.Show();
            LeanTween.value(m_panelSelectedInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f)
                         .setOnUpdateParam(m_panelSelectedInventory);
        }
    }

    private void UpdateSize(float value, object obj)
    {
        if (obj == m_panelSelectedInventory)
        {
            // Scales from the size stored in Start, so repeated punches do not compound.
            m_panelSelectedInventory.Size = m_panelSelectedSize * value;
        }
    }

    private void HideSelected()
    {
        // The completion callback hides the panel and restores full opacity, so the next
        // ShowSelected starts from a known state.
        LeanTween.value(m_panelSelectedInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f)
                 .setOnUpdateParam(m_panelSelectedInventory)
                 .setOnComplete((object x) =>
                 {
                     m_panelSelectedInventory.IsVisible = false;
                     m_panelSelectedInventory.Opacity = 1;
                 });
    }

    private void ShowInventory()
    {
        // Cancelling stops an earlier HideInventory completion from hiding the list after it has
        // been shown again. IsVisible is set at once, not at the end of the tween.
        LeanTween.cancel(m_scrollPanelInventory.gameObject);
        LeanTween.value(m_scrollPanelInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f)
                 .setOnUpdateParam(m_scrollPanelInventory);
        m_scrollPanelInventory.IsVisible = true;
    }

    private void HideInventory()
    {
        LeanTween.cancel(m_scrollPanelInventory.gameObject);
        LeanTween.value(m_scrollPanelInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f)
                 .setOnUpdateParam(m_scrollPanelInventory)
                 .setOnComplete((object x) =>
                 {
                     m_scrollPanelInventory.IsVisible = false;
                     m_scrollPanelInventory.Opacity = 1;
                 });
    }

    /// <summary>
    /// Has a side effect: in the HELP state it shows the description and returns true, and callers
    /// stop.
    /// </summary>
    private bool IsShowHelp(InventoryType type)
    {
        if (CommonSpace.instance.gameController.state == GameState.HELP)
        {
            CommonSpace.instance.gameController.ShowHelp(
                CommonSpace.instance.goods.GetBoosterDesc(type));
            return true;
        }
        return false;
    }

    private void ShowTutorialArrowOnInventory()
    {
        if (!m_tutorialInventoryType.HasValue)
        {
            return;
        }
        InventoryType? type = m_tutorialInventoryType;
        // A hidden sub type points the arrow at its parent's control in the scroll list.
        if (Inventory.instance.GetHiddenInventoryTypesSet().Contains(type.Value))
        {
            type = Inventory.instance.GetParentType(type.Value);
        }
        dfControl targetControl = m_inventoryTypeItemMap[type.Value];
        // Pins the list to this control through HandleScrollPositionChanged.
        m_visibleInventory = targetControl;
        m_scrollPanelInventory.ScrollIntoView(targetControl);
        AddArrowToInventoryControl(targetControl);
    }

    private void ShowTutorialArrowOnSubInventory()
    {
        if (!m_tutorialInventoryType.HasValue)
        {
            return;
        }
        // Removes the scroll-list pin while the arrow moves to the sub panel.
        m_visibleInventory = null;
        if (!Inventory.instance.GetHiddenInventoryTypesSet().Contains(m_tutorialInventoryType.Value))
        {
            return;
        }
        dfControl targetSubControl = null;
        foreach (dfControl dfControl in m_subInventoryItems)
        {
            InventoryType? type = dfControl.GetComponent<DFSubInventoryItem>().inventoryType;
            if (type == m_tutorialInventoryType)
            {
                targetSubControl = dfControl;
                break;
            }
        }
        // Draws the arrow only if the target is in the panel and visible, because
        // UpdateSubInventoryCount may have removed it.
        if (targetSubControl != null && targetSubControl.Parent == m_panelSubInventory && targetSubControl.IsVisible)
        {
            AddArrowToInventoryControl(targetSubControl);
        }
    }

    private void AddArrowToInventoryControl(dfControl c)
    {
        // Points at the control's centre: a control at (100,200) with size 80×60 gives (140,230).
        MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().ShowArrow(
            new Vector2(c.GetAbsolutePosition().x + c.Width * 0.5f, c.GetAbsolutePosition().y + c.Height * 0.5f),
            true);
    }

    private void HideArrowDown()
    {
        // Also clears the pin, so scrolling is free again.
        m_visibleInventory = null;
        MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>().HideArrow();
    }

    private void HideTutorialArrowOnSubInventory()
    {
        HideArrowDown();
    }

    public void OnStartLevel(int level)
    {
        // ResortInventory reads the level from gameController.levelNum, not from this argument.
        UpdateLock(level);
    }

    /**
     * Update locked/unlocked panels
     */
    public void UpdateLock(int level)
    {
        if (m_panel.IsVisible)
        {
            ResortInventory();
        }
        else
        {
            m_isNeedResort = true;
        }
    }

    /// <summary>
    /// Null removes the arrow. A hidden target with the sub panel open points at the sub item.
    /// Every other target points at the list entry.
    /// </summary>
    public void ShowTutorialInventory(InventoryType? type)
    {
        m_tutorialInventoryType = type;
        if (!type.HasValue)
        {
            HideArrowDown();
        }
        else if (m_panelSubInventory.IsVisible && Inventory.instance.GetHiddenInventoryTypesSet().Contains(type.Value))
        {
            ShowTutorialArrowOnSubInventory();
        }
        else
        {
            ShowTutorialArrowOnInventory();
        }
    }

    /// <summary>
    /// Removes every child and its click handler, then adds back the first count items in
    /// hiddenInventoryTypes order. Unsubscribing first avoids a second subscription on re-add. A
    /// count larger than the list throws ArgumentOutOfRangeException.
    /// </summary>
    public void UpdateSubInventoryCount(int count)
    {
        m_panelSubInventory.SuspendLayout();
        for (int i = m_panelSubInventory.Controls.Count - 1; i >= 0; i--)
        {
            dfControl item = m_panelSubInventory.Controls[i];
            DFSubInventoryItem subInventoryItem = item.GetComponent<DFSubInventoryItem>();
            subInventoryItem.clickHandler -= OnSubInventoryClick;
            m_panelSubInventory.RemoveControl(item);
            item.Hide();
        }
        m_panelSubInventory.Controls.Clear();
        for (int i = 0; i < count; i++)
        {
            dfControl item = m_subInventoryItems[i];
            DFSubInventoryItem subInventoryItem = item.GetComponent<DFSubInventoryItem>();
            subInventoryItem.clickHandler += OnSubInventoryClick;
            item.Show();
            m_panelSubInventory.AddControl(item);
        }
        m_panelSubInventory.ResumeLayout();
        // Centring after ResumeLayout lets it use the final child layout.
        m_panelSubInventory.CenterChildControls();
    }

    public void HideSubInventory()
    {
        // The public hide also hides the selected panel, but only if the sub panel was open.
        if (!m_panelSubInventory.IsVisible)
        {
            return;
        }
        else
        {
            HidePanelSubInventory();
            HideSelectedInventory();
        }
    }

    private void HidePanelSubInventory()
    {
        // Slides the panel down by its height and fades it out over 0.3 s. IsVisible stays true
        // until the fade ends, so a ShowSubInventory call during that time does nothing.
        if (m_panelSubInventory.IsVisible)
        {
            LeanTween.cancel(m_panelSubInventory.gameObject);
            HideTutorialArrowOnSubInventory();
            m_panelSubInventory.SendToBack();
            LeanTween.value(m_panelSubInventory.gameObject, UpdatePosition, 0, m_panelSubInventory.Size.y, 0.3f)
                     .setOnUpdateParam(m_panelSubInventory);

            LeanTween.value(m_panelSubInventory.gameObject, Helper.DFUpdateOpacity, 1, 0, 0.3f)
                     .setOnUpdateParam(m_panelSubInventory)
                     .setOnComplete((object x) =>
                     {
                         m_panelSubInventory.IsVisible = false;
                         m_panelSubInventory.Opacity = 1;
                     });
        }
    }

    public void ShowSubInventory()
    {
        // Slides up in 0.1 s, then plays the item effect. A 0.3 s fade-in then shows the tutorial
        // arrow. IsVisible is set at once, so repeated calls do nothing.
        if (!m_panelSubInventory.IsVisible)
        {
            m_panelSubInventory.CenterChildControls();
            LeanTween.cancel(m_panelSubInventory.gameObject);
            m_panelSubInventory.SendToBack();
            LeanTween.value(m_panelSubInventory.gameObject, UpdatePosition, m_panelSubInventory.Size.y, 0, 0.1f)
                     .setOnUpdateParam(m_panelSubInventory)
                     .setOnComplete(EffectSubInventory);

            LeanTween.value(m_panelSubInventory.gameObject, Helper.DFUpdateOpacity, 0, 1, 0.3f)
                     .setOnUpdateParam(m_panelSubInventory)
                     .setOnComplete(ShowTutorialArrowOnSubInventory);
            m_panelSubInventory.IsVisible = true;
        }
    }

    public int inventoryPadding { get { return SCROLL_PANEL_PADDING_TOP; } }

    public bool isSubInventoryClicked
    {
        // True when the control under the mouse is inside the sub panel.
        get { return dfInputManager.ControlUnderMouse != null && m_panelSubInventory.Contains(dfInputManager.ControlUnderMouse); }
    }

    public Vector2 GetSelectedInventoryViewportPos()
    {
        // Returns viewport coordinates from the render camera, where 0 and 1 are the screen edges.
        return m_spriteSelectedInventory.GUIManager.RenderCamera.WorldToViewportPoint(m_spriteSelectedInventory.transform.position);
    }

    private void VolumeEffect(bool show)
    {
        CommonSpace.instance.gameController.boardBalls.boardEffects.VolumeEffect(show);
    }

    public void ScrollTo(InventoryType bonus)
    {
        // Looked up before the visibility check, so an unknown type throws even while hidden.
        dfControl item = m_inventoryTypeItemMap[bonus];
        if (m_panel.IsVisible && m_scrollPanelInventory.IsVisible)
        {
            m_scrollPanelInventory.ScrollIntoView(item);
        }
    }

    public Vector3 GetViewportPos(InventoryType bonus)
    {
        dfControl item = m_inventoryTypeItemMap[bonus];
        if (m_panel.IsVisible && m_scrollPanelInventory.IsVisible)
        {
            return item.GUIManager.RenderCamera.WorldToViewportPoint(item.transform.position);
        }
        // Vector3.zero means the list is hidden, but a real position at the viewport origin would
        // look the same.
        return Vector3.zero;
    }

}
