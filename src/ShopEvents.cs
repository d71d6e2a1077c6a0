/*
 * Builds and drives a panel-based shop screen. The item list is built once, on the first Update
 * that finds the panel visible: one child panel per type not in the hidden set, with name label,
 * icon sprite, count label and "+1" and "0" buttons, all tagged with their InventoryType. Button
 * handlers change Inventory.instance, save, and refresh the count labels found by tag and name;
 * the named bottom buttons go through OnClick, and becoming visible refreshes all counts. The
 * static helpers map types to sprite names and cached GUI styles loaded from Resources.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShopEvents : MonoBehaviour
{
    /// <summary>
    /// OnClick compares these with the object name of the clicked control.
    /// </summary>
    const string ButtonAllAdd = "ButtonAllAdd";
    const string ButtonAllZero = "ButtonAllZero";
    const string ButtonPlay = "ButtonPlay";

    const string ScrollPanel = "ScrollPanel";

    /// <summary>
    /// Name given to each item's count label so UpdateCount can find it with Find.
    /// </summary>
    const string LabelCount = "LabelCount";

    /// <summary>
    /// Ensures the item list is built only once, the first time the panel is seen visible.
    /// </summary>
    bool m_isInitialized;
    bool m_isMapGame;

    dfPanel m_panel;
    dfScrollPanel m_scrollPanel;
	
	/// <summary>
	/// Caches for this class's GetItemStyle, one per icon variant; entries are never removed.
	/// </summary>
	private static IDictionary<InventoryType, GUIStyle> s_iconStyles = new Dictionary<InventoryType, GUIStyle>();
	private static IDictionary<InventoryType, GUIStyle> s_iconSecondStyles = new Dictionary<InventoryType, GUIStyle>();

    void Start()
    {
        m_panel = GetComponent<dfPanel>();
        m_scrollPanel = m_panel.Find<dfScrollPanel>(ScrollPanel);
    }

    public void OnKeyEscape()
    {
        ReturnToGame();
    }

    void Update()
    {
        // Building waits until the panel is visible; Start has already set m_panel by then.
        if (m_panel.IsVisible && !m_isInitialized)
        {
            m_isInitialized = true;
            Init();
        }
    }
    
    public bool isMapGame
    {
        get { return m_isMapGame; }
        set { m_isMapGame = value; }
    }

    void Init()
    {
        // Layout is suspended while the children are added and resumed once at the end, then the
        // children are centered.
        m_scrollPanel.SuspendLayout();

        var hiddenTypes = Inventory.instance.GetHiddenInventoryTypesSet();

        foreach (var type in Inventory.instance.GetAllTypes())
        {
            if (hiddenTypes.Contains(type))
            {
                continue;
            }
            MakeShopItem(type);
        }

        m_scrollPanel.ResumeLayout();
        m_scrollPanel.CenterChildControls();
    }

    dfControl MakeShopItem(InventoryType type)
    {
        float panelW = 200;
        float panelH = 250;
        // Each item panel is 200 by 250 and tagged with its type; UpdateCount and the button
        // handlers depend on these tags.
        dfPanel panel = m_scrollPanel.AddControl<dfPanel>();
        panel.SuspendLayout();
        panel.Tag = type;
        panel.Size = new Vector2(panelW, panelH);
        panel.BackgroundSprite = "horz-scroll-track";
        
        dfLabel label = panel.AddControl<dfLabel>();
        // TextScale is the wanted size over the font's size, e.g. 26 over a 52 size font gives
        // 0.5.
        label.TextScale = 26f / label.Font.FontSize;
        label.Text = type.ToString();
        label.RelativePosition = new Vector3(0, 16);
        label.AutoHeight = true;
        label.Width = panel.Width;
        label.TextAlignment = TextAlignment.Center;
        
        float spriteW = 120;
        float spriteH = 112;
        dfSprite sprite = panel.AddControl<dfSprite>();
        sprite.SpriteName = GetSpriteName(type, false);
        sprite.Size = new Vector2(spriteW, spriteH);
        // Centered horizontally at (200 - 120) * 0.5 = 40 and placed just below the name label.
        sprite.RelativePosition = new Vector3((panel.Width - spriteW) * 0.5f, label.Height + label.RelativePosition.y);

        dfLabel label2 = panel.AddControl<dfLabel>();
        label2.name = LabelCount;
        label2.TextScale = 30f / label2.Font.FontSize;
        label2.RelativePosition = new Vector3(0, 120, 0);
        label2.Text = Inventory.instance.CountOf(type)+"";
        label2.AutoHeight = true;
        label2.Width = panel.Width;
        label2.Padding.right = 10;
        label2.TextAlignment = TextAlignment.Right;
        
        float buttonW = 90;
        float buttonH = 79;

        dfButton buttonOne = panel.AddControl<dfButton>();
        buttonOne.Atlas = m_scrollPanel.Atlas;
        buttonOne.Text = "+1";
        buttonOne.TextScale = 30f / buttonOne.Font.FontSize;
        buttonOne.Size = new Vector2(buttonW, buttonH);
        buttonOne.BackgroundSprite = "cs_button_gray_reg";
        buttonOne.PressedBackgroundColor = Color.gray;

        // Two 90-wide buttons at x 5 and 105 leave 5 at each edge and 10 between: 5 + 90 + 10 + 90
        // + 5 = 200.
        buttonOne.RelativePosition = new Vector3(5, 165);
        buttonOne.Click += AddToInventory;
        buttonOne.Tag = type;

        dfButton buttonZero = panel.AddControl<dfButton>();
        buttonZero.Atlas = m_scrollPanel.Atlas;
        buttonZero.Text = "0";
        buttonZero.TextScale = 30f / buttonZero.Font.FontSize;
        buttonZero.Size = new Vector2(buttonW, buttonH);

        buttonZero.BackgroundSprite = "cs_button_gray_reg";
        buttonZero.PressedBackgroundColor = Color.gray;

        buttonZero.RelativePosition = new Vector3(105, 165);
        buttonZero.Click += ZeroToInventory;
        buttonZero.Tag = type;

        panel.ResumeLayout();

        return panel;
    }

    /// <summary>
    /// Refreshes every item panel; children that are not panels tagged with a type are skipped.
    /// </summary>
    void UpdateCount()
    {
        foreach (dfControl control in m_scrollPanel.Controls)
        {

            if (control is dfPanel && control.Tag is InventoryType)
            {
                dfLabel labelCount = control.Find<dfLabel>(LabelCount);
                labelCount.Text = Inventory.instance.CountOf((InventoryType)control.Tag)+"";
            }
        }
    }

    void UpdateCount(InventoryType type)
    {
        foreach (dfControl control in m_scrollPanel.Controls)
        {

            // Stops at the first panel tagged with the type, since there is one panel per type.
            if (control is dfPanel && control.Tag is InventoryType && (InventoryType)control.Tag == type)
            {
                dfLabel labelCount = control.Find<dfLabel>(LabelCount);
                labelCount.Text = Inventory.instance.CountOf((InventoryType)control.Tag)+"";
                break;
            }
        }
    }

    void AddToInventory(dfControl control, dfMouseEventArgs args)
    {
        InventoryType type = (InventoryType)control.Tag;
        // AddAndSave adds and persists in one call.
        Inventory.instance.AddAndSave(type, 1, true);
        UpdateCount(type);
    }

    void ZeroToInventory(dfControl control, dfMouseEventArgs args)
    {
        InventoryType type = (InventoryType)control.Tag;

        // A count already at zero needs no change, so nothing is saved.
        if (Inventory.instance.CountOf(type) == 0)
        {
            return;
        }

        Inventory.instance.Set(type, 0);
        if (Inventory.instance.selected == type &&
            Inventory.instance.selected != null)
        {
            Inventory.instance.ClearSelection();
        }
        Inventory.instance.Save();
        UpdateCount(type);
    }

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
	    // Dispatches on the object name of the event source, not on the control argument; names
	    // not listed are ignored.
	    var name = ((UnityEngine.Object)mouseEvent.Source).name;
	    switch (name)
	    {
	        case ButtonPlay:
	            ReturnToGame();
	            break;
	        case ButtonAllAdd:
	            AllAdd(10);
	            break;
	        case ButtonAllZero:
	            AllZero();
	            break;
	    }
    }

    public void OnIsVisibleChanged(dfControl control, bool value)
    {
        // Recounts when this panel becomes visible so the labels match counts changed while it was
        // hidden.
        if (control == m_panel && value)
        {
            UpdateCount();
        }
    }

	void AllAdd(int count)
	{
	    Inventory.instance.AddToAll(count);
	    Inventory.instance.Save();
        UpdateCount();
    }

	void AllZero()
	{
	    Inventory.instance.ClearAll();
	    Inventory.instance.ClearSelection();
	    Inventory.instance.Save();
        UpdateCount();
    }

	void ReturnToGame()
	{
	    MenuController.instance.ShowGame(false, m_isMapGame);
	}

	#region static


	/// <summary>
	/// The brush types map to brushN or dropN with N one below the brush number; other types ignore
	/// isSecond, and types not listed return null.
	/// </summary>
	public static string GetSpriteName(InventoryType type, bool isSecond)
	{
        switch (type)
        {
            case InventoryType.Brush1:
                return isSecond ? "drop0" : "brush0";
            case InventoryType.Brush2:
                return isSecond ? "drop1" : "brush1";
            case InventoryType.Brush3:
                return isSecond ? "drop2" : "brush2";
            case InventoryType.Brush4:
                return isSecond ? "drop3" : "brush3";
            case InventoryType.Brush5:
                return isSecond ? "drop4" : "brush4";
            case InventoryType.Brush6:
                return isSecond ? "drop5" : "brush5";
            case InventoryType.Brush7:
		        return isSecond ? "drop6" : "brush6";
            case InventoryType.SuperBrush:
		        return "100x100_cleanbrush";
            case InventoryType.Bomb:
		        return "100x100_bomb";
            case InventoryType.Hammer:
		        return "100x100_hammer";
            case InventoryType.Invisibility:
		        return "100x100_Invisibility";
            case InventoryType.Teleport:
		        return "100x100_teleport";
            case InventoryType.Reducer:
		        return "100x100_reducer";
            case InventoryType.Repeater:
		        return "100x100_repeater";
            case InventoryType.Flag:
		        return "100x100_flag";
            case InventoryType.Lightning:
		        return "100x100_lightning";
            case InventoryType.Swap:
		        return "100x100_swap";
        }
        return null;
    }

	public static GUIStyle GetItemStyle(InventoryItem item, bool isSecond)
	{
		// Builds the style on first request and caches it per type and variant, so later calls
		// return the same instance.
		GUIStyle result = null;
		IDictionary<InventoryType, GUIStyle> dict = isSecond ? s_iconSecondStyles : s_iconStyles;
		if (!dict.ContainsKey(item.type)) {
			result = new GUIStyle();
			result.normal.background = GetItemTexture(item.type, isSecond);
			dict.Add(item.type, result);
		} else {
			result = dict[item.type];
		}
		return result;
	}

	public static Texture2D GetItemTexture(InventoryType type, bool isSecond)
	{
	    // Textures live under Inventory/Textures with the same names as the sprites.
	    return Resources.Load<Texture2D>("Inventory/Textures/" + GetSpriteName(type, isSecond));
	}
	#endregion

}
