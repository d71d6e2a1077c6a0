/*
 * Draws an immediate-mode game HUD and turns clicks into state changes on the scene's
 * GameController. Other code pushes score, move and finish values in through write-only
 * properties. Update tracks mouse drags over the inventory strip and loads a per-board info panel
 * once the controller enters one of the game-info states. OnGUI waits for board data, then applies
 * the screen scaling matrix and skin before drawing the info panel. Buttons, the inventory strip,
 * the sub-item row and the modal windows go through shared helpers that check the controller
 * state, and menu or board switches are deferred with Invoke so they run after the current GUI
 * pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIController : MonoBehaviour {
    public GUISkin guiSkin;
    /// <summary>
    /// Inspector-assigned textures: plusTexture marks an inventory cell with zero items, and
    /// tutorialSourceTexture is the bobbing pointer drawn over the cell or sub-item the tutorial
    /// step expects.
    /// </summary>
    public Texture plusTexture, tutorialSourceTexture, shielsTexture;

    GameController m_gameController;

    int m_playerTotalMoves, m_playerAttempts;
    int[] m_playerTargets, m_playerScore;
    int m_playerCommonTarget, m_playerCommonScore;

    int m_totalPlates, m_pickedPlates;

    int m_monstersToCatch, m_monsters;

    // Game finish
    bool m_gameFinished, m_playerWon;
    /// <summary>
    /// Height reserved for the top bar, exposed through topGuiHeight; DrawTopGui lays its group out
    /// inside it.
    /// </summary>
    const float TOP_GUI_HEIGHT = 70;
    const float TOP_GUI_BOTTOM_MARGIN = 5;

    /// <summary>
    /// The scroll offset is written both by the GUI scroll view and by Update's drag handling. The
    /// start copy is the offset at mouse-down, so a drag sets an absolute offset from that point
    /// instead of adding a delta every frame.
    /// </summary>
    Vector2 m_inventoryScrollPosition, m_startInventoryScrollPosition;
    Vector3 m_startPos;
    /// <summary>
    /// m_startDragInventory is set once a drag passes the threshold, and DrawInventoryItem ignores
    /// button clicks while it is set, so releasing a drag over a cell does not select it.
    /// m_insideInventory records whether the press began inside the strip.
    /// </summary>
    bool m_startDragInventory, m_insideInventory;

    /// <summary>
    /// Layout constants are in the design units used under ScreenSettings' GUI matrix;
    /// DrawInventory converts the strip rectangle to pixels separately for mouse tests.
    /// </summary>
    public const float INVENTORY_Y = 560;
    const float INVENTORY_HEIGHT = 85;
    const float INVENTORY_MARGIN_L = 10;
    const float INVENTORY_MARGIN_R = 10;
    const float TOP_INVENTORY_MARGIN = 5;

    /// <summary>
    /// The strip in screen pixels with a bottom-left origin, matching Input.mousePosition. It stays
    /// zero-sized until DrawInventory first fills it, so Contains returns false and no drag can
    /// start before that.
    /// </summary>
    Rect m_inventoryRectangle;
    /// <summary>
    /// The item whose row of sub-items is open above the strip; null means the row is closed.
    /// </summary>
    InventoryItem m_itemWithSubInventory;
    string m_currentTime = string.Empty;
    string m_tutorialText = string.Empty;

    /// <summary>
    /// DrawBottomGui resets these help fields when HELP is entered, and m_helpClicks == 0 chooses
    /// the "click on some item" prompt.
    /// </summary>
    public string m_help = string.Empty;
    public float m_helpTime;
    public int m_helpClicks, m_oldHelpClicks;

    /// <summary>
    /// Write-only setters store values pushed in from outside; only totalMonstersToCatch and
    /// topGuiHeight can be read back.
    /// </summary>
    public int playerTotalMoves {
        set { m_playerTotalMoves = value; }
    }

    public int playerAttempts {
        set { m_playerAttempts = value; }
    }

    public int[] playerTargets {
        set { m_playerTargets = value; }
    }

    public int[] playerScore {
        set { m_playerScore = value; }
    }

	public int playerCommonTarget {
		set { m_playerCommonTarget = value; }
	}

	public int playerCommonScore {
        set { m_playerCommonScore = value; }
    }

    public int totalPlates {
        set { m_totalPlates = value; }
    }

    public int pickedPlates {
        set { m_pickedPlates = value; }
    }

	public int totalMonstersToCatch {
		get { return m_monstersToCatch; }
		set { m_monstersToCatch = value; }
    }

	public int totalMonsters {
		set { m_monsters = value; }
	}

    public bool gameFinished {
        set { m_gameFinished = value; }
    }

    public bool playerWon {
        set { m_playerWon = value; }
    }

	public float topGuiHeight {
		get { return TOP_GUI_HEIGHT; }
	}

    /// <summary>
    /// Assigning help both stores the text that DrawHelp shows and forwards it to
    /// GameController.ShowHelp. The getter returns the stored text only.
    /// </summary>
    public string help {
        get { return m_help; }
        set {
            m_help = value;
            m_gameController.ShowHelp(value);
        }
    }

    /// <summary>
    /// m_inventoryToBuy being non-null opens a purchase window, and m_allowBuyInventory picks which
    /// one. m_addedInventory and its time drive the auto-scroll to a just-bought item.
    /// </summary>
    float m_animated01;
    InventoryType? m_inventoryToBuy;
    InventoryType? m_addedInventory;
    float m_addedInventoryTime;
    bool m_allowBuyInventory;
    /// <summary>
    /// Null means no info panel is shown; otherwise it holds either an image or a text, and
    /// DrawGameInfo lays out the two cases differently.
    /// </summary>
    GUIContent m_gameInfo;

	// Use this for initialization
	void Start () {
		// If no object has the tag, the chained GetComponent throws. Every other method
		// dereferences m_gameController, so Start must have run first.
		m_gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		ScreenSettings.instance.Init();        
	}

	void Update() {
		if(m_gameController.isTutorial) {
			// sin spans -1..1, so the *0.5+0.5 step maps it to 0..1, with a period of 2π/6 ≈ 1.05
			// s; at t = 0 the value is 0.5. The value bobs the tutorial pointer and is only
			// updated in tutorial games.
			m_animated01 = Mathf.Sin(Time.realtimeSinceStartup * 6) * 0.5f + 0.5f;
		}

        // Inventory scroll handling
        if(Input.GetMouseButtonDown(0) && !m_gameFinished) {
            // Presses are ignored once the game is finished, so the strip cannot be dragged behind
            // the finish window.
            m_startPos = Input.mousePosition;
            m_startInventoryScrollPosition = m_inventoryScrollPosition;
        
            // Input.mousePosition is in pixels with its origin at the bottom left, which is why
            // m_inventoryRectangle is stored flipped and scaled.
            m_insideInventory = m_inventoryRectangle.Contains(m_startPos);
        } else if(Input.GetMouseButton(0) && m_insideInventory) {
            Vector3 endPos = Input.mousePosition;

            // INVENTORY_MARGIN_L doubles as a 10-pixel dead zone so a tap does not scroll.
            // Example: a press at x = 200 dragged to x = 230 moves 30 > 10, so the offset becomes
            // start - 30 and earlier cells come into view.
            if(Mathf.Abs(m_startPos.x - endPos.x) > INVENTORY_MARGIN_L) {
                m_startDragInventory = true;
                m_inventoryScrollPosition.x = m_startInventoryScrollPosition.x - (endPos.x - m_startPos.x);
            }
        } else if(Input.GetMouseButtonUp(0) && m_startDragInventory) {
            // Only a release after a real drag clears the flags. After a plain tap
            // m_insideInventory keeps its value until the next press overwrites it.
            m_startDragInventory = false;
            m_insideInventory = false;
        }

        // LoadGameInfo either fills m_gameInfo or leaves the info state, so this check does not
        // fire again on the next frame.
        if(m_gameInfo == null && IsGameInfoState()) {
            LoadGameInfo();
        }
	}

    bool IsGameInfoState() {
        // These are exactly the three states that EnterGameInfoState produces and
        // ExitGameInfoState maps back.
        return m_gameController.state == GameState.GAME_INFO_PLAYER_IDLE ||
            m_gameController.state == GameState.GAME_INFO_GAME_IDLE ||
            m_gameController.state == GameState.TUTOR_GAME_INFO_GAME_IDLE;
    }

	void OnGUI () {
		// No GUI is drawn until the controller has board data. SetGuiMatrix must run before any
		// drawing so that the design-unit constants are scaled to the screen.
		if(m_gameController.boardData == null) {
			return;
		}

        ScreenSettings.instance.SetGuiMatrix();

        GUI.skin = guiSkin;

        DrawGameInfo();
	}

    void DrawFinish() {
        // The window is wider when the player won, to fit the larger headline. Window ID 0 keeps
        // it distinct from the purchase windows, which use IDs 1 and 2.
        int width = m_playerWon ? 400 : 300;
        int height = 200;

        GUI.ModalWindow (0, new Rect ((ScreenSettings.width - width) * 0.5f, (ScreenSettings.height - height) * 0.5f, width, height), 
            OnFinishWindow, string.Empty);

    }

    void OnFinishWindow(int windowID) {
        GUIStyle textStyle = new GUIStyle();
        textStyle.fontSize = m_playerWon ? 50 : 40;
        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.normal.textColor = Color.white;

        GUILayout.Label(m_playerWon ? "PASSED!!!" : "Failed...", textStyle);

        GUILayout.Space(50);

        GUILayout.BeginHorizontal();

        GUILayoutOption buttonWidth = GUILayout.MinWidth (100);
        // Each button stops the fireworks and cancels any pending purchase before navigating, so
        // no buy window or PLAYER_BUYING_INVENTORY state outlives the board. After a win, Restart
        // appears only in the full version; after a loss, only while the controller reports
        // hasLife.
        if (m_playerWon) {
            if (GUILayout.Button ("Next", buttonWidth)) {
                m_gameController.StopFireworks ();
                CancelBuyInventory();

                StartNextBoard ();
            }

            GUILayout.FlexibleSpace ();

            if (Settings.isFullVersion) {
                if (GUILayout.Button ("Restart", buttonWidth)) {
                    m_gameController.StopFireworks ();
                    CancelBuyInventory();

                    RestartBoard ();
                }

                GUILayout.FlexibleSpace ();
            }
        } else {
            if(m_gameController.hasLife) {
                if (GUILayout.Button ("Restart", buttonWidth)) {
                    m_gameController.StopFireworks ();
                    CancelBuyInventory();

                    RestartBoard ();
                }

                GUILayout.FlexibleSpace ();
            }
        }

        // One button serves both modes: it is labelled MAP for map games and Menu otherwise, and
        // it always navigates through the deferred GoToLevelMenu.
        if (GUILayout.Button (m_gameController.isMapGame ? "MAP" : "Menu", buttonWidth)) {
            m_gameController.StopFireworks ();
            CancelBuyInventory();

            GoToLevelMenuAfter ();
        }

        bool allowEdit = Settings.instance.GetGameData(m_gameController.isMapGame).allowEdit;
        if(allowEdit) {
            GUILayout.FlexibleSpace ();

            if (GUILayout.Button ("Edit")) {
                m_gameController.StopFireworks ();
                CancelBuyInventory();

                GoToEditorAfter();
            }
        }

        GUILayout.EndHorizontal ();
    }



    /// <summary>
    /// With these values the group is centered horizontally and is 2 × 230 = 460 units wide. It
    /// starts at y = 5 + 30 = 35 and is 70 - 5 - 30 = 35 high. The skin's label alignment is left
    /// at MiddleLeft, and since the skin is shared this affects later labels.
    /// </summary>
    void DrawTopGui() {
		int topMargin = 5;
		int scoreWidth = 230;
	    int monstersWidth = 30;

		Rect topRectangle = new Rect(topMargin, topMargin, ScreenSettings.width - topMargin * 2, monstersWidth);


        GUI.skin.label.alignment = TextAnchor.UpperCenter;

		topRectangle = new Rect(ScreenSettings.width * 0.5f - scoreWidth, topMargin + monstersWidth, scoreWidth * 2,
            TOP_GUI_HEIGHT - TOP_GUI_BOTTOM_MARGIN - monstersWidth);
		GUI.BeginGroup(topRectangle);	

        GUI.skin.label.alignment = TextAnchor.MiddleLeft;

        // Center on x
        topRectangle.x = 0;
        topRectangle.y = TOP_GUI_BOTTOM_MARGIN;

		GUI.EndGroup();
	}

    void DrawBottomGui() {
        const int BUTTON_HEIGHT = 35;
        const int BUTTON_WIDTH = 85;
        const float INNER_MARGIN = 5;
        int widthId = 0;

        bool allowEdit = Settings.instance.GetGameData(m_gameController.isMapGame).allowEdit;
        // This value becomes the group height: 40 per slot, so 200 when editing is allowed and 160
        // otherwise.
        int groupWidth = (int)(BUTTON_HEIGHT + INNER_MARGIN) * (allowEdit ? 5 : 4);
        Rect groupRectangle = new Rect(INVENTORY_MARGIN_L, INVENTORY_Y + INVENTORY_HEIGHT + INNER_MARGIN * 2, 
            ScreenSettings.width - INVENTORY_MARGIN_L - INVENTORY_MARGIN_R, groupWidth);

        GUI.BeginGroup(groupRectangle);

        // Buttons
        if(Settings.isFullVersion) {
            // widthId++ gives each button that is actually present the next slot at x = 90 × i, so
            // skipped buttons leave no gap. In the full version with editing, Restart is at 0, ?
            // at 90, Shop at 180 and Edit at 270. The group itself starts at y = 560 + 85 + 10 =
            // 655.
            if(GUI.Button(new Rect((BUTTON_WIDTH + INNER_MARGIN) * widthId++, 0, BUTTON_WIDTH, BUTTON_HEIGHT), "Restart")) {

                HideSubInventory();
                RestartBoard();
            }
        } else {
            if(GUI.Button(new Rect((BUTTON_WIDTH + INNER_MARGIN) * widthId++, 0, BUTTON_WIDTH, BUTTON_HEIGHT), "Help")) {
                // Info is loaded only when EnterGameInfoState actually changed the state, that is,
                // from one of the three idle states.
                if(EnterGameInfoState()) {
                    LoadGameInfo();
                }
            }
        }

        if(GUI.Button(new Rect((BUTTON_WIDTH + INNER_MARGIN) * widthId++, 0, BUTTON_WIDTH, BUTTON_HEIGHT), 
                      m_gameController.state == GameState.HELP ? "Play" : "?")) {
            // The ? button toggles only between PLAYER_IDLE and HELP; in any other state the click
            // leaves the state alone. Entering HELP clears the old text and resets the timer and
            // click count.
            if(m_gameController.state == GameState.PLAYER_IDLE) {
                m_gameController.state = GameState.HELP;
            } else if(m_gameController.state == GameState.HELP) {
                m_gameController.state = GameState.PLAYER_IDLE;
            }

            if(m_gameController.state == GameState.HELP) {
                m_help = string.Empty;
                m_helpTime = Time.time;
                m_helpClicks = 0;
            }
        }

        // Pro version only
        if(Settings.isFullVersion) {
            if(GUI.Button(new Rect((BUTTON_WIDTH + INNER_MARGIN) * widthId++, 0, BUTTON_WIDTH, BUTTON_HEIGHT), "Shop")) {
                HideSubInventory();

                GoToShop();
            }

            if(allowEdit) {
                if(GUI.Button(new Rect((BUTTON_WIDTH + INNER_MARGIN) * widthId++, 0, BUTTON_WIDTH, BUTTON_HEIGHT), "Edit")) {
                    HideSubInventory();

                    GoToEditor();
                }
            }
        }

        bool playerVersion = Settings.isPlayerVersion;
        // The right-pinned button reads Back in the full version, otherwise Give up in the player
        // version, otherwise MAP. All three labels run BackMapGiveUp.
        string backTitle = Settings.isFullVersion ? "Back" : playerVersion ? "Give up" : "MAP";
        if(GUI.Button(new Rect(groupRectangle.width - BUTTON_WIDTH, 0, BUTTON_WIDTH, BUTTON_HEIGHT), backTitle)) {
            BackMapGiveUp();
        }

        string title = null;

        if(m_gameController.state == GameState.HELP) {
            title = m_helpClicks == 0 ? "Click on some item to get help" : "Click somewhere to continue playing";
        } else {
            // The full version shows the board kind, name, color count and add count, for example
            // "kind: name" followed by "[c:5, add:3]" on a second line; other versions show an
            // empty title.
            title = Settings.isFullVersion ? m_gameController.boardData.typeKindString + ": "
                + m_gameController.boardData.name + "\n[c:" + m_gameController.boardData.parameters.numColors + ", add:"
                + m_gameController.boardData.parameters.numAddNew + "]" : "";
        }

		GUI.skin.label.alignment = TextAnchor.LowerLeft;
        GUI.Label(new Rect(0, BUTTON_HEIGHT + INNER_MARGIN, groupRectangle.width, BUTTON_HEIGHT * 2), title);
        GUI.EndGroup();
    }

    void BackMapGiveUp() {
        // The sub-item row and any purchase are closed first. In the player version the board is
        // then abandoned: the saved game is deleted, the map data's board is finished, and for map
        // games ReturnLifeLimit(false) is called before the deferred navigation.
        HideSubInventory();

        CancelBuyInventory();
        
        if(Settings.isPlayerVersion) {
            m_gameController.DeleteSavedGame();

            Settings.instance.mapGameData.FinishBoard();

            if(m_gameController.isMapGame) {
                m_gameController.ReturnLifeLimit(false);
            }
        }

        GoToLevelMenuAfter();
    }

    void DrawSelectedInventory() {
        // This draws a 60×60 button centered at INVENTORY_Y with the selected item's style, or its
        // subItem's style when it has one. In HELP a click shows help; outside tutorials a click
        // clears the selection.
        if(Inventory.instance.selected != null) {
            float c = 50;
            float d = 50;

            float backWidth = c * 1.2f;
            float backHeight = d * 1.2f;

            Rect mii = new Rect((ScreenSettings.width - backWidth) * 0.5f, INVENTORY_Y, backWidth, backHeight);

            Rect itemR = new Rect(mii.x + (backWidth - c) * 0.5f, mii.y + 5, c, d);
            if(GUI.Button(mii, string.Empty)) {
                if(m_gameController.state == GameState.HELP) {
                    help = Inventory.instance.GetHelp(Inventory.instance.selected.Value);
                } else if(!m_gameController.isTutorial) {
                    ClearInventory(Inventory.instance.selected.Value);
                }
            }

            // The selection is checked again because ClearInventory in the click branch just above
            // clears it during the same pass.
            if(Inventory.instance.selected != null) {
                InventoryItem item = Inventory.instance.selectedItem;
                if(item.subItem != null) {
                    item = item.subItem;
                }

                GUI.Label(itemR, string.Empty, ShopEvents.GetItemStyle(item, false));
            }
        }
    }

    void DrawInventory() {
        Rect inventoryMainRectangle = new Rect(INVENTORY_MARGIN_L, INVENTORY_Y, ScreenSettings.width - INVENTORY_MARGIN_L - INVENTORY_MARGIN_R, INVENTORY_HEIGHT);
        GUI.skin.label.alignment = TextAnchor.MiddleLeft;

        // The pixel rectangle is built only once, while its width is still zero, so it uses the
        // scale factor at the first draw. Example: with a design height of 768, the strip (y 560,
        // height 85 - 10 = 75) gets y = 768 - 560 - 75 = 133, and then every field is multiplied
        // by the factor.
        if(m_inventoryRectangle.width == 0) {
            m_inventoryRectangle = new Rect(inventoryMainRectangle);
            m_inventoryRectangle.height -= INVENTORY_MARGIN_L;

            // Top Y axis of Canvas is bottom Y axis of screen
            m_inventoryRectangle.y = ScreenSettings.height - m_inventoryRectangle.y - m_inventoryRectangle.height;

            // need to scale from in points
            m_inventoryRectangle.x *= ScreenSettings.instance.factor;
            m_inventoryRectangle.y *= ScreenSettings.instance.factor;
            m_inventoryRectangle.width *= ScreenSettings.instance.factor;
            m_inventoryRectangle.height *= ScreenSettings.instance.factor;
        }

        Rect scrollViewRectangle = new Rect(0, 0, inventoryMainRectangle.width, inventoryMainRectangle.height);
        float itemMargin = INVENTORY_MARGIN_L;
        const float itemSpacing = 2;
        // Cells are 65 units wide and 85 - 10 = 75 high. The content width is (65 + 2) × count, so
        // 10 types give 670, and the scroll view scrolls horizontally when that exceeds the strip
        // width.
        Rect scrollViewItemR = new Rect(0, 0, 65, scrollViewRectangle.height - itemMargin);

        IList<InventoryType> types = null;
        if(Settings.isFullVersion) {
            types = Inventory.instance.GetTypesSorted(0);
        } else {
            types = Inventory.instance.GetTypesSorted(0);
        }

        int count = types.Count;
        Rect scrollViewGroupRectangle = new Rect(0, 0, (scrollViewItemR.width + itemSpacing)
            * count, scrollViewItemR.height);

        GUI.BeginGroup(inventoryMainRectangle);

        // The scroll view's returned offset is written back, so its own scrolling and Update's
        // drag share one value.
        m_inventoryScrollPosition = GUI.BeginScrollView(scrollViewRectangle, m_inventoryScrollPosition, scrollViewGroupRectangle);

        foreach(InventoryType type in types) {
            DrawInventoryItem(scrollViewItemR, type);
            scrollViewItemR.x += scrollViewItemR.width + itemSpacing;
        }

        // Passing true makes the view handle the scroll wheel when it ends.
        GUI.EndScrollView(true);
        GUI.EndGroup();
    }

    void DrawInventoryItem(Rect scrollViewItemR, InventoryType type) {
        bool selected = Inventory.instance.selected == type && Inventory.instance.selected != null;
        Rect itemR = scrollViewItemR;
        itemR.y += 5;
        itemR.height -= 5;
            // need is true when the tutorial is waiting for an inventory pick, no sub-item row is
            // open, and this cell is the step's inventory type or its parent. That puts the
            // pointer on the strip cell the player must press first.
            var need = m_itemWithSubInventory == null && m_gameController.state == GameState.TUTOR_PLAYER_SELECT_INVENTORY &&
				(type == m_gameController.tutorial.currentStep.inventory ||
                 type == Inventory.instance.GetParentType(m_gameController.tutorial.currentStep.inventory.Value) ); 
            // Clicks are ignored while a drag is in progress. In HELP a click shows help. In
            // PLAYER_IDLE it toggles the selection. Otherwise only the tutorial's pointed cell can
            // be selected.
            if(GUI.Button(itemR, string.Empty) 
               && !m_startDragInventory) 
            {
            if(m_gameController.state == GameState.HELP) {
                help = Inventory.instance.GetHelp(type);
            } else if(m_gameController.state == GameState.PLAYER_IDLE) {
                if(selected) {
                    ClearInventory(type);
                } else {
                    SelectInventory(type);
                }
            } else if(need && !selected) {
                SelectInventory(type);
            }
        }

        // The icon is 50×50, centered in the cell and 20 units below its top; types without a
        // texture simply show no icon.
        var itemTexture = ShopEvents.GetItemTexture(type, false);
        if(itemTexture != null) {
            float c = 50;
            float d = 50;
            
            Rect itemRectangle = new Rect(scrollViewItemR.x
                + (scrollViewItemR.width - c) * 0.5f, scrollViewItemR.y + 20, c, d);
            GUI.DrawTexture(itemRectangle, itemTexture);
        }

        if(need && tutorialSourceTexture != null) {
            int w = 32, h = 32;
            // The pointer bobs downward by up to 0.3 × 32 = 9.6 units as m_animated01 goes from 0
            // to 1.
            var sourceR = new Rect(scrollViewItemR.x + (scrollViewItemR.width - w) * 0.5f
                                   , scrollViewItemR.y + m_animated01 * h * 0.3f, w, h);

            GUI.DrawTexture(sourceR, tutorialSourceTexture);

            const float speed = 0.15f;
            if(m_inventoryScrollPosition.x > scrollViewItemR.x) {
                // With t = 0.15, SmoothStep moves about 6% (3t² − 2t³ ≈ 0.061) of the remaining
                // distance per frame. Example: an offset of 300 aiming at a cell at 100 becomes
                // about 287.85.
                m_inventoryScrollPosition.x = Mathf.SmoothStep(m_inventoryScrollPosition.x, scrollViewItemR.x, speed);
            } else if(m_inventoryScrollPosition.x + m_inventoryRectangle.width / ScreenSettings.instance.factor < scrollViewItemR.x + scrollViewItemR.width) {
                m_inventoryScrollPosition.x = Mathf.SmoothStep(m_inventoryScrollPosition.x, scrollViewItemR.x + scrollViewItemR.width - 
                    m_inventoryRectangle.width / ScreenSettings.instance.factor, speed);
            }
        }

        // After a purchase the strip scrolls the same way toward the bought cell, but it snaps
        // there once more than a second has passed. m_addedInventory is cleared only when the cell
        // is fully visible, which ends the scroll.
        if(!need && m_addedInventory != null && type == m_addedInventory.Value) {
            const float speed = 0.15f;

            float time = Time.time - m_addedInventoryTime;

            if(m_inventoryScrollPosition.x > scrollViewItemR.x) {
                if(time > 1) {
                    m_inventoryScrollPosition.x = scrollViewItemR.x;
                } else {
                    m_inventoryScrollPosition.x = Mathf.SmoothStep(m_inventoryScrollPosition.x, scrollViewItemR.x, speed);
                }
            } else if(m_inventoryScrollPosition.x + m_inventoryRectangle.width / ScreenSettings.instance.factor < scrollViewItemR.x + scrollViewItemR.width) {
                if(time > 1) {
                    m_inventoryScrollPosition.x = scrollViewItemR.x + scrollViewItemR.width - m_inventoryRectangle.width / ScreenSettings.instance.factor;
                } else {
                    m_inventoryScrollPosition.x = Mathf.SmoothStep(m_inventoryScrollPosition.x, scrollViewItemR.x + scrollViewItemR.width - 
                        m_inventoryRectangle.width / ScreenSettings.instance.factor, speed);
                }
            } else {
                m_addedInventory = null;
            }
        }

        float w1 = 5;
        float lw = 50;
        float lh = 30;

        // The shared skin alignment is saved and restored so the count label's UpperRight setting
        // does not leak into other labels.
        TextAnchor anchor = GUI.skin.label.alignment;
        GUI.skin.label.alignment = TextAnchor.UpperRight;

        int count = Inventory.instance.CountOf(type);
        // A positive count is drawn at the cell's top right. Zero shows plusTexture instead, and
        // pressing that cell goes through SelectInventory to BuyInventory.
        if(count > 0) {
            GUI.Label(new Rect(scrollViewItemR.x + scrollViewItemR.width - lw - w1, scrollViewItemR.y, lw, lh), count.ToString());
        } else {
            GUI.Label(new Rect(scrollViewItemR.x + scrollViewItemR.width - 30, scrollViewItemR.y, 30, 30), plusTexture);
        }

        GUI.skin.label.alignment = anchor;
    }

    void DrawSubInventory() {
        // Nothing is drawn in HELP, so the open row hides but m_itemWithSubInventory stays set.
        if(m_gameController.state == GameState.HELP) {
            return;
        }

        if(m_itemWithSubInventory != null) {
            float itemW = 50, itemH = 50, inputW = 2, inputH = 2;

            int count = m_itemWithSubInventory.subInventoryItems.Count;
            // Recolor items show one entry per board color. Example: 4 entries give a width of 4 ×
            // 52 − 2 = 206, placed at y = 560 − 50 − 2 = 508, just above the strip.
            if(m_itemWithSubInventory.isRecolor) {
                count = m_gameController.boardData.parameters.numColors;
            }

            float width = (itemW + inputW) * count - inputW;
            float height = itemH;

            Rect mii = new Rect((ScreenSettings.width - width) * 0.5f, INVENTORY_Y - height - inputH, width, height);

            Rect r = new Rect(0, 0, itemW, itemH);
            GUI.BeginGroup(mii);

            int j = 0;
            Rect need = new Rect();

            bool show = false;
            foreach(InventoryItem item in m_itemWithSubInventory.subInventoryItems) {
                // In a tutorial, only the sub-item that matches the current step reacts to clicks;
                // in PLAYER_IDLE all of them do.
                show = m_gameController.state == GameState.TUTOR_PLAYER_SELECT_INVENTORY &&
                    item.type == m_gameController.tutorial.currentStep.inventory;
                if(GUI.Button(r, ShopEvents.GetItemTexture(item.type, item.isSecond))) {
                    if(m_gameController.state == GameState.HELP) {
                        help = Inventory.instance.GetHelp(item.type);
                    } else if(m_gameController.state == GameState.PLAYER_IDLE || show) {
                        SelectSubInventory(item);
                    }
                }

                // The loop stops after count buttons, so recolor items list no more sub-items than
                // the board has colors.
                if(++j >= count) {
                    break;
                }

                if(show && tutorialSourceTexture != null) {
                    int w = 32, h = 32;
                    // The pointer rectangle is in screen coordinates (mii is added) because it is
                    // drawn after EndGroup. That way it can sit above the row without being
                    // clipped by the group.
                    need = new Rect(mii.x + r.x + (r.width - w) * 0.5f
                        , mii.y + r.y - h * 0.5f + m_animated01 * height * 0.3f, w, h);
                }
                
                r.x += itemW + inputW;
            }

            GUI.EndGroup();

            if(need.width > 0 && tutorialSourceTexture != null) {
                GUI.DrawTexture(need, tutorialSourceTexture);
            }
        }
    }

    public void HideSubInventory() {
        m_itemWithSubInventory = null;
    }

    void SelectSubInventory(InventoryItem subInventoryItem) {
        // Clicks during INVENTORY_MOVING are ignored. Otherwise the chosen sub-item is copied into
        // its parent, the parent type (not the sub-item type) becomes the selection, the
        // controller gets the previous selection too, and the row closes.
        if(m_gameController.state == GameState.INVENTORY_MOVING) {
            // can't select another item
            return;
        }

        m_itemWithSubInventory.UpdateFromSubInventory(subInventoryItem);

        InventoryType? oldSelected = Inventory.instance.selected;
        Inventory.instance.Select(m_itemWithSubInventory.type);

        m_gameController.OnSelectInventory(oldSelected, m_itemWithSubInventory.type);
        AnimateSelectInventory(subInventoryItem.type);

        m_itemWithSubInventory = null;
    }

	void SelectInventory(InventoryType type) {
        if(m_gameController.state == GameState.INVENTORY_MOVING) {
            // can't select another item
            return;
        }

        // An owned item with sub-items toggles its row open or closed; an owned item without them
        // is selected directly; an item with zero count starts a purchase instead.
        if(Inventory.instance.CountOf(type) > 0) {
            InventoryItem item = Inventory.instance.Get(type);

            if(item.subInventoryItems != null) {
                if(m_itemWithSubInventory == item) {
                    m_itemWithSubInventory = null;
                } else {
                    m_itemWithSubInventory = item;
                }
            } else {
                HideSubInventory();

                InventoryType? oldSelected = Inventory.instance.selected;
                Inventory.instance.Select(type);

                m_gameController.OnSelectInventory(oldSelected, type);

				AnimateSelectInventory(type);
            }
        } else {
            HideSubInventory();

            BuyInventory(type);
        }
	}

    void AnimateSelectInventory(InventoryType type) {
        // Do nothing right now
    }

    void ClearInventory(InventoryType type) {
        // This does nothing during INVENTORY_MOVING. Otherwise it closes the row, clears the
        // selection and tells the controller which type was deselected.
        if(m_gameController.state == GameState.INVENTORY_MOVING) {
            // can't select another item
            return;
        }
        
        m_itemWithSubInventory = null;

        Inventory.instance.ClearSelection();

        m_gameController.OnDeselectInventory(type);
    }

    void RestartBoard() {
        // The info panel is cleared and the saved game deleted before the state is set to START,
        // which the controller acts on.
        ClearGameInfo();

        m_gameController.DeleteSavedGame();
        m_gameController.state = GameState.START;
    }

    void StartNextBoard() {
        // The delay makes the board switch run after the current GUI pass. Invoke looks the method
        // up by name, so renaming StartNextBoardAfter breaks this without a compile error.
        this.Invoke("StartNextBoardAfter", 0.01f);
    }

    void StartNextBoardAfter() {
        if(m_gameController.isMapGame) {
            // For map games, the current level's full name is parsed into type, kind and file
            // name. If the file loads, the board starts with that level number; otherwise the map
            // is shown because there is no further board.
            bool needGoToLevelScreen = false;
            CommonSpace.instance.mapModel.ValidateCurrentBoard();

            GameKind boardKind;
            GameType boardType;
            int levelNum = CommonSpace.instance.mapModel.GetCurrentLevelNum();
            string levelFullName = CommonSpace.instance.mapModel.GetLevelFullName(levelNum);

            string levelFileName = MapModel.ParseLevelFullName(levelFullName, out boardType, out boardKind);
            if(levelFileName != null) {
                BoardDataFile file = new BoardDataAsset(boardType, boardKind);

                if (file.LoadBoardData(levelFileName)) {
                    GameData gameData = Settings.instance.GetGameData(true);

                    gameData.levelNum = CommonSpace.instance.mapModel.GetCurrentLevelNum();
                    gameData.StartBoard(file, file.boardData, null);

                    m_gameController.state = GameState.START;
                    needGoToLevelScreen = true;
                }
            }

            if(!needGoToLevelScreen) {
                // Map board is absent, no more level
                MenuController.instance.ShowMap();
            }
        } else {
            // For non-map games, the menu data picks the next board, and START makes the
            // controller load it.
            Settings.instance.GetMenuData().StartNextBoard();
            m_gameController.state = GameState.START;
        }
    }

    void GoToLevelMenuAfter() {
        // The navigation is deferred by name, like StartNextBoard, and so depends on the
        // GoToLevelMenu method name.
        this.Invoke("GoToLevelMenu", 0.01f);
    }

    bool IsIdleState() {
        GameState state = m_gameController.state;
        // These idle states gate the shop and the editor, so both can open only between moves or
        // during tutorial waits.
        return state == GameState.PLAYER_IDLE || state == GameState.GAME_IDLE ||
                   state == GameState.TUTOR_GAME_IDLE ||
                   state == GameState.TUTOR_GAME_INFO_GAME_IDLE ||
                   state == GameState.TUTOR_PLAYER_SELECT_SOURCE ||
                   state == GameState.TUTOR_PLAYER_SELECT_TARGET ||
                   state == GameState.TUTOR_PLAYER_SELECT_INVENTORY ||
            state == GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET
            ;
    }

    void GoToLevelMenu() {
        ClearGameInfo();

        if(m_gameController.isMapGame) {
            // A finished map game is set to CLEAR before the map is shown. Non-map games pass the
            // levelCreated flag to the level menu and then reset it, so it applies only once.
            if(m_gameController.gameFinished) {
                m_gameController.state = GameState.CLEAR;
            }

            MenuController.instance.ShowMap();
        } else {
            MenuController.instance.ShowLevelMenu(CommonSpace.instance.levelCreated);
            CommonSpace.instance.levelCreated = false;
        }
    }

    void GoToShop() {
        // Tutorials never open the shop, and neither do non-idle states.
        if(m_gameController.isTutorial || !IsIdleState()) {
            return;
        }

        MenuController.instance.ShowShop(m_gameController.isMapGame);
    }

    void GoToEditorAfter() {
        this.Invoke("GoToEditor", 0.01f);
    }

    void GoToEditor() {
        if(!IsIdleState()) {
            return;
        }

        MenuController.instance.ShowEditor(true);
    }

    void DrawHelp() {
        // The box is 80% of the screen width and as tall as the label style needs. Both are
        // centered, with 10 units of padding around the text. Example: a width of 1024 gives a
        // text width of 819.2 and a box 20 units larger each way.
        if(m_gameController.state == GameState.HELP && m_help != null && m_help.Length > 0) {
            Rect labelRectangle = new Rect(0, 0, ScreenSettings.width * 0.8f, 0);

            GUIStyle style = GUI.skin.GetStyle("label");

            labelRectangle.height = style.CalcHeight(new GUIContent(help), labelRectangle.width);
            labelRectangle.x = (ScreenSettings.width - labelRectangle.width) * 0.5f;
            labelRectangle.y = (ScreenSettings.height - labelRectangle.height) * 0.5f;

            float inputX = 10;
            Rect backR = new Rect(labelRectangle);
            backR.x -= inputX;
            backR.width += inputX * 2;
            backR.y -= inputX;
            backR.height += inputX * 2;

            GUI.Box(backR, string.Empty);

            GUI.Label(labelRectangle, m_help);
        }
    }


    /// <summary>
    /// This returns true in the full version, or otherwise only when the player has no items at
    /// all.
    /// </summary>
    bool AllowBuyInventory(InventoryType type) {
        // Lite version has inventory
        return Settings.isFullVersion || Inventory.instance.GetTotalItemsCount() == 0;
    }

    void BuyInventory(InventoryType type) {
        // Buying is handed to the controller with the inventory's item for the type; this class
        // opens no window itself here.
        m_gameController.BuyInventory(Inventory.instance.Get(type));
    }

    void DrawBuyInventory() {
        if(m_inventoryToBuy != null) {
            // Window IDs 2 and 1 keep the two purchase windows apart from each other and from the
            // finish window's ID 0.
            if(m_allowBuyInventory) {
                GUI.ModalWindow (2, CenteredRect(300, 150), BuyFunc, " ");
            } else {
                GUI.ModalWindow (1, CenteredRect(300, 100), NotAllowBuyFunc, " ");
            }
        }
    }

    Rect CenteredRect(float w, float h) {
        // Example: w = 300 on a 1024-wide design screen gives x = 362.
        return new Rect((ScreenSettings.width - w) * 0.5f, (ScreenSettings.height - h) * 0.5f, w, h);
    }
    
    void NotAllowBuyFunc(int windowId) {
        Rect itemRectangle = new Rect(10, 10, 50, 50);
        GUI.Label(itemRectangle, ShopEvents.GetItemTexture(m_inventoryToBuy.Value, false));
        
        GUI.Label(new Rect(60, 20, 230, 30), "Not enough money...");
        
        float bw = 120, bh = 40;
        // The coordinates are local to the 300×100 window, so the Close button sits at x = 90, y =
        // 55.
        if(GUI.Button(new Rect((300f - bw) * 0.5f, 100 - bh - 5, bw, bh), "Close")) {
            CancelBuyInventory();
        }
    }

    void BuyFunc(int windowId) {
        Rect itemRectangle = new Rect(10, 10, 50, 50);
        GUI.Label(itemRectangle, ShopEvents.GetItemTexture(m_inventoryToBuy.Value, false));

        // Buy at x = 20 and Cancel at x = 280 − 120 = 160 share y = 150 − 40 − 5 = 105 inside the
        // 300×150 window.
        GUI.Label(new Rect(60, 10, 230, 60), "Price: $1 (3 items)");

        float bw = 120, bh = 40;
        if(GUI.Button(new Rect(20, 150 - bh - 5, bw, bh), "Buy")) {
            // Three items are added and saved. m_addedInventory and its time then start
            // DrawInventoryItem's scroll to the bought cell before the window closes.
            Inventory.instance.AddAndSave(m_inventoryToBuy.Value, 3, true);
            
            m_addedInventory = m_inventoryToBuy;
            m_addedInventoryTime = Time.time;

            CancelBuyInventory();
        }

        if(GUI.Button(new Rect(280 - bw, 150 - bh - 5, bw, bh), "Cancel")) {
            CancelBuyInventory();
        }
    }

    public void CancelBuyInventory() {
        m_inventoryToBuy = null;
        
        // Only PLAYER_BUYING_INVENTORY returns to PLAYER_IDLE, and other states are untouched, so
        // the finish window and other callers can use this in any state.
        if(m_gameController.state == GameState.PLAYER_BUYING_INVENTORY) {
            m_gameController.state = GameState.PLAYER_IDLE;
        }
    }

    // Game Info

    public void LoadGameInfo() {
        // Any previous panel is dropped first. Info is needed for non-map games without edit
        // rights, and for map games outside editor mode. An image is preferred over text, and when
        // neither exists the info state is left so play continues.
        m_gameInfo = null;
        CommonSpace.instance.gameInfo.CleanUp();

        bool needInfo = (!m_gameController.isMapGame && !Settings.instance.GetGameData(m_gameController.isMapGame).allowEdit) ||
            (m_gameController.isMapGame && !CommonSpace.instance.mapModel.isEditorMode);

        if(needInfo) {
            Texture image = CommonSpace.instance.gameInfo.GetImg(m_gameController.boardData.typeKindShortString, 
                m_gameController.boardData.name);

            if(image != null) {
                m_gameInfo = new GUIContent(image);
            } else {
                string text = CommonSpace.instance.gameInfo.Get(m_gameController.boardData.typeKindShortString, 
                    m_gameController.boardData.name);

                if(text != null) {
                    m_gameInfo = new GUIContent(text);
                }
            }
        }

        if(m_gameInfo == null) {
            // Do not need any game info
			ExitGameInfoState();
		}        
    }



    void ExitGameInfoState() {
        // Each of the three info states maps back to its idle state; any other state is written
        // back unchanged.
        GameState state = m_gameController.state;
        switch(state) {
            case GameState.GAME_INFO_PLAYER_IDLE:
                state = GameState.PLAYER_IDLE;
                break;
            case GameState.GAME_INFO_GAME_IDLE:
                state = GameState.GAME_IDLE;
                break;
            case GameState.TUTOR_GAME_INFO_GAME_IDLE:
                state = GameState.TUTOR_GAME_IDLE;
                break;
        }

        m_gameController.state = state;        
    }

    bool EnterGameInfoState() {
        // This returns true only when the state actually changed, which happens only from
        // PLAYER_IDLE, GAME_IDLE or TUTOR_GAME_IDLE.
        GameState oldState = m_gameController.state;
        bool isTutorial = m_gameController.isTutorial;

		GameState state = oldState;
        switch(state) {
            case GameState.PLAYER_IDLE:
                state = GameState.GAME_INFO_PLAYER_IDLE;
                break;
            case GameState.GAME_IDLE:
                state = GameState.GAME_INFO_GAME_IDLE;
                break;
            case GameState.TUTOR_GAME_IDLE:
                state = GameState.TUTOR_GAME_INFO_GAME_IDLE;
                break;
        }

        bool changed = m_gameController.state != state;
        m_gameController.state = state;
        return changed;
    }

    void DrawGameInfo() {
        if(m_gameInfo != null) {
            const float w = 400, bm = 5;

            // The width is fixed at 400 and the text height is capped at 650. Example: a text
            // needing 300 gives a 340-high window with Play at x = (400 − 120) / 2 = 140 and y =
            // 340 − 40 − 5 = 295.
            float h = GUI.skin.label.CalcHeight(m_gameInfo, w - bm * 2);
            if(h > 650) {
                h = 650;
            }

            const int closeW = 120, closeH = 40;

            // Image case
            if(m_gameInfo.image != null) {
                Rect windowRect = CenteredRect(w, h);
                GUI.BeginGroup(windowRect);

                windowRect.x = 0;
                windowRect.y = 0;

                Rect imageRect = new Rect(windowRect);
                GUIStyle imageStyle = new GUIStyle();
                // The cast with as yields null for textures that are not Texture2D, and then the
                // box has no background.
                imageStyle.normal.background = m_gameInfo.image as Texture2D;
                GUI.Box(imageRect, string.Empty, imageStyle);

                float centerX = (windowRect.width - closeW) * 0.5f;
                if(GUI.Button(new Rect(centerX, windowRect.height - closeH - bm, closeW, closeH), 
                              "Play")) {
                  ClearGameInfo();
                  ExitGameInfoState();
                }

                GUI.EndGroup();
                // Text case
            } else {
                Rect windowRect = CenteredRect(w, h + closeH);
                Rect textRect = new Rect(bm, bm, w - bm * 2, h);
                // The alignment is saved and restored around the label because the skin is shared
                // with every other label.
                TextAnchor savedAnchor = GUI.skin.label.alignment;

                GUI.skin.label.alignment = TextAnchor.UpperLeft;

                GUI.BeginGroup(windowRect);

                windowRect.x = 0;
                windowRect.y = 0;
                GUI.Box(windowRect, string.Empty);

                GUI.Label(textRect, m_gameInfo);

                GUI.skin.label.alignment = savedAnchor;

                if(GUI.Button(new Rect(windowRect.x + (windowRect.width - closeW) * 0.5f, 
                                       windowRect.y + (windowRect.height - closeH - bm), closeW, closeH), "Play")) {
                    ClearGameInfo();
                    ExitGameInfoState();
                }

                GUI.EndGroup();
            }
        }
    }

    void ClearGameInfo() {
        // The panel is cleared and the game-info store cleaned up. Update will reload the panel if
        // the state is still an info state.
        m_gameInfo = null;
        CommonSpace.instance.gameInfo.CleanUp();
    }
}
