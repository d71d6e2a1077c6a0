/*
 * Draws an immediate-mode shop screen that lists every inventory type in a four-column scrolling
 * grid, with a "+1" and a "0" button on each cell and a bottom-right row of "Clear All", "All +
 * 10" and "Play". Each OnGUI pass first sets the scaled GUI matrix and skin, then draws the grid
 * and the button row. Every change goes through Inventory.instance and is saved at once. Escape
 * and Play both leave through ReturnToGame, which passes the isMapGame flag to MenuController. The
 * static GetItemStyle and GetItemTexture pair caches one GUIStyle per type and icon variant,
 * loading its texture from Resources on first request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InventoryShop : MonoBehaviour
{
	public GUISkin guiSkin;
	private bool m_isMapGame;
	/// <summary>
	/// Cell size in GUI units; DrawInventories derives the grid's content size from these and
	/// m_inventorySpace.
	/// </summary>
	private float m_inventoryItemW = 100;
	private float m_inventoryItemH = 140;
	private float m_inventorySpace = 2;
	/// <summary>
	/// Kept between OnGUI calls so the scroll offset survives from frame to frame; BeginScrollView
	/// returns the updated value.
	/// </summary>
	private Vector2 m_inventoryScrollPosition = Vector2.zero;
	
	/// <summary>
	/// Static caches shared by every instance and keyed by type, one per icon variant so both
	/// variants of a type can be cached; entries are never removed.
	/// </summary>
	private static IDictionary<InventoryType, GUIStyle> s_iconStyles = new Dictionary<InventoryType, GUIStyle>();
	private static IDictionary<InventoryType, GUIStyle> s_iconSecondStyles = new Dictionary<InventoryType, GUIStyle>();

	void Start()
	{
		// Screen scaling must be set up before the first OnGUI calls SetGuiMatrix.
		ScreenSettings.instance.Init();
	}

	void Update()
	{
		// GetKeyUp is true only on the frame of release, so holding Escape returns to the game
		// once.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			ReturnToGame();
		}
	}

	void OnGUI()
	{
		// Must come before any drawing so the rects below, given in ScreenSettings.width and
		// height units, are scaled to the real screen.
		ScreenSettings.instance.SetGuiMatrix();

		GUI.skin = guiSkin;

		DrawInventories();		
		DrawButtons();
	}

	void DrawInventories()
	{
		int inventoryColumns = 4;
		int inventoryCount = Inventory.instance.CountAll();
		// Example: 10 types in 4 columns gives CeilToInt(2.5) = 3 rows.
		int inventoryRows = Mathf.CeilToInt((float)inventoryCount / inventoryColumns);
	
		// Content size of the whole grid: 4 columns of 100 with spacing 2 give 406 wide, and 3
		// rows of 140 give 424 high.
		Rect inventoryRect = new Rect(0f, 0f, m_inventoryItemW*inventoryColumns + m_inventorySpace*(inventoryColumns-1), m_inventoryItemH*inventoryRows + m_inventorySpace*(inventoryRows-1));
		Rect scrollRect = new Rect(inventoryRect);
		// The viewport is made 35 wider than the content, leaving room beside the cells for the
		// vertical scrollbar.
		scrollRect.width += 35f;
		scrollRect.x = 20;
		scrollRect.y = 20;

		// Clamped to the screen with a 20 margin on each side horizontally and 80 in total
		// vertically; the x of 20 set above is then replaced by centering, while y stays 20.
		scrollRect.width = Mathf.Clamp(scrollRect.width, 0, ScreenSettings.width - 40);
		scrollRect.height = Mathf.Clamp(scrollRect.height, 0, ScreenSettings.height - 80);
		scrollRect.x = (ScreenSettings.width - scrollRect.width) * 0.5f;

		m_inventoryScrollPosition = GUI.BeginScrollView(scrollRect, m_inventoryScrollPosition, inventoryRect);
		
		Rect itemRect = new Rect(0, 0, m_inventoryItemW, m_inventoryItemH);

		// Cells fill left to right and wrap every inventoryColumns; e.g. the fifth cell (number 4)
		// resets x to 0 and moves y down by 142.
		int number = 0;
		foreach (var type in Inventory.instance.GetAllTypes()) {
			if (number % inventoryColumns == 0) {
				itemRect.x = 0;
				// The first cell stays at y = 0; only the start of each later row steps down.
				if (number > 0) {
					itemRect.y += m_inventoryItemH + m_inventorySpace;
				}
			} else {
				itemRect.x += m_inventoryItemW + m_inventorySpace;
			}
			
			DrawInventoryItem(itemRect, type);

			number++;
		}

		GUI.EndScrollView(true);
	}

	void DrawInventoryItem(Rect itemRect, InventoryType type)
	{
		float itemButtonH = 40;
		float itemCountLabelH = 30;
		float itemCountLabelW = 50;
		float itemSpace = 5;

		GUI.Box(itemRect, type + "");

		InventoryItem item = Inventory.instance.Get(type);
		// GetItemStyle reads item.type, so this needs Get to return an item for every listed type.
		GUIStyle itemStyle = GetItemStyle(item, false);
		if (itemStyle != null) {
			GUI.Label(new Rect(itemRect.x+20, itemRect.y+20, 60, 60), "", itemStyle);
		}

		// The skin's label alignment is shared by all later labels, so it is restored right after
		// this count label.
		TextAnchor oldTextAnchor = GUI.skin.label.alignment;
		GUI.skin.label.alignment = TextAnchor.MiddleRight;
		GUI.Label(new Rect(itemRect.x + itemRect.width - itemCountLabelW - itemSpace, itemRect.y + itemCountLabelW, 
		                   itemCountLabelW, itemCountLabelH), Inventory.instance.CountOf(type) + "");
		GUI.skin.label.alignment = oldTextAnchor;

		// Each button is (100 - 5) * 0.5 - 5 = 42.5 wide and 40 high, sitting 5 above the cell's
		// bottom; the second is shifted right by its width plus 5.
		Rect buttonRect = new Rect(itemRect.x + itemSpace, itemRect.y + itemRect.height - itemButtonH - itemSpace, 
		                           (itemRect.width - itemSpace) * 0.5f - itemSpace, itemButtonH);
		if (GUI.Button(buttonRect, "+1")) {
			Inventory.instance.Add(type, 1, true);
			// Saving on every click keeps counts stored even if the screen is left without
			// pressing Play.
			Inventory.instance.Save();
		}
		buttonRect.x += buttonRect.width + itemSpace;
		if (GUI.Button(buttonRect, "0")) {
			Inventory.instance.Set(type, 0);
			// Zeroing the selected type also clears the selection, so no selection is left on a
			// type with no items.
			if (Inventory.instance.selected == type &&
			    Inventory.instance.selected != null) {
				Inventory.instance.ClearSelection();
			}
			Inventory.instance.Save();
		}
	}

	void DrawButtons()
	{
		int buttonW = 100;
		int buttonH = 35;
		int buttonSpace = 10;
		int columns = 3;
		
		// Group is 100 * 3 + 10 * 3 = 330 wide, anchored to the right edge and 10 above the
		// bottom; buttons sit at x 0, 110 and 220, leaving 10 free on the right.
		int groupW = buttonW * columns + buttonSpace*columns;
		int groupH = buttonH;
		GUI.BeginGroup(new Rect((float)ScreenSettings.width - groupW, (float)ScreenSettings.height - groupH - buttonSpace, groupW, groupH));
		
		if (GUI.Button(new Rect((buttonW + buttonSpace)*0, 0, buttonW, buttonH), "Clear All")) {
			Inventory.instance.ClearAll();
			Inventory.instance.ClearSelection();
			Inventory.instance.Save();
		}
		
		if (GUI.Button(new Rect((buttonW + buttonSpace)*1, 0, buttonW, buttonH), "All + 10")) {
			Inventory.instance.AddToAll(10);
			Inventory.instance.Save();
		}
		
		if (GUI.Button(new Rect((buttonW + buttonSpace)*2, 0, buttonW, buttonH), "Play")) {
			ReturnToGame();
		}
		
		GUI.EndGroup();
	}

	public bool isMapGame {
		get { return m_isMapGame; }
		set { m_isMapGame = value; }
	}

	/// <summary>
	/// Hands control back to the game with the flag last set through isMapGame.
	/// </summary>
	void ReturnToGame()
	{
		MenuController.instance.ShowGame(false, m_isMapGame);
	}

	// static

	public static GUIStyle GetItemStyle(InventoryItem item, bool isSecond)
	{
		// Builds the style on first request and caches it, so later calls for the same type and
		// variant return the same instance; a missing texture is cached as a null background and
		// not retried.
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

	/// <summary>
	/// The seven brush types have two variants picked by isSecond, dropN or brushN with N one below
	/// the brush number; other types ignore isSecond, and types not listed return null.
	/// </summary>
	public static Texture2D GetItemTexture(InventoryType type, bool isSecond)
	{
	    Texture2D tex = null;
		
		switch (type) {
		    case InventoryType.Brush1:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop0" : "Inventory/Textures/brush0");
		        break;
		    case InventoryType.Brush2:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop1" : "Inventory/Textures/brush1");
		        break;
		    case InventoryType.Brush3:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop2" : "Inventory/Textures/brush2");
		        break;
		    case InventoryType.Brush4:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop3" : "Inventory/Textures/brush3");
		        break;
		    case InventoryType.Brush5:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop4" : "Inventory/Textures/brush4");
		        break;
		    case InventoryType.Brush6:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop5" : "Inventory/Textures/brush5");
		        break;
		    case InventoryType.Brush7:
				tex = Resources.Load<Texture2D>(isSecond ? "Inventory/Textures/drop6" : "Inventory/Textures/brush6");
		        break;
		    case InventoryType.SuperBrush:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_superbrush");
		        break;
		    case InventoryType.Bomb:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_bomb");
		        break;
		    case InventoryType.Hammer:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_hammer");
		        break;
		    case InventoryType.Invisibility:
				tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_Invisibility");
		        break;
		    case InventoryType.Teleport:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_teleport");
		        break;
		    case InventoryType.Reducer:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_reducer");
		        break;
		    case InventoryType.Repeater:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_repeater");
		        break;
		    case InventoryType.Flag:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_flag");
		        break;
		    case InventoryType.Lightning:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_lightning");
		        break;
		    case InventoryType.Swap:
		        tex = Resources.Load<Texture2D>("Inventory/Textures/100x100_swap");
		        break;
		}    
	    return tex;
	}
}
