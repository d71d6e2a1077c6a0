/*
 * Draws the level editor's immediate-mode GUI every frame and forwards the user's actions to an
 * EditorController taken from the same GameObject. OnGUI applies the screen matrix and skin, then
 * draws the controls in a fixed order: the top strip with its drop-down tool grid, the create row
 * with row and column combo boxes, the name and params row, the play row, and the bottom toolbar.
 * A tool pick is turned into a cell type id and reported to the controller. UpdateLevel and
 * UpdateFromLevel copy board size and view mode between the combo boxes and a BoardData. A modal
 * window asks before replacing an existing file, and it blocks the controller while it is open.
 */
using UnityEngine;

/// <summary>
/// IMGUI controls
/// </summary>
public class GUIMain : MonoBehaviour
{
	/// <summary>
	/// Height of the top strip. It also places the tool grid and the first row below the board.
	/// </summary>
	public const float INVENTORY_HEIGHT 	= 60f;
	public GUISkin guiSkin;
	public Texture[] toolbarTextures;

	// references
	private EditorController m_editorController;

	private int m_selectedCellType 			= 0;
	public int selectedCellType 			{ get { return m_selectedCellType; } }

	/// <summary>
	/// Index into toolbarTextures and the selection grid's current value. It must stay below
	/// toolbarTextures.Length.
	/// </summary>
	private int m_tool;

	public float topGuiHeight				{ get { return INVENTORY_HEIGHT; } }

	private GUIStyle listStyle 				= new GUIStyle();
	private bool m_isToolbarVisible 		= false;
	private bool m_isGeneralView 			= false;
	private GUIContent[] comboBoxListRows;
	private GUIContent[] comboBoxListCols;
	private ComboBoxUnityGUI comboBoxRows;
	private ComboBoxUnityGUI comboBoxCols;
		
	void Awake()
	{
		Init();
	}
	
	void Start()
	{
		m_editorController = GetComponent<EditorController>(); 
	}

	void OnGUI()
	{
		// Set before anything is drawn, so every rect below uses ScreenSettings units.
		ScreenSettings.instance.SetGuiMatrix();

		GUI.skin = guiSkin;

		DrawInventory();
		DrawNewLevel();
		DrawSetParams();
		DrawPlayButton();
		DrawToolbar();
	}

	void OnDestroy()
	{
		m_editorController = null;
	}

	public void UpdateLevel(BoardData level)
	{
		// Combo index 0 stands for size 4, so index 5 gives 9. The lists cover 4 to 12.
		level.rows = comboBoxRows.SelectedItemIndex + 4;
		level.cols = comboBoxCols.SelectedItemIndex + 4;
	}

	public void UpdateFromLevel(BoardData level)
	{
		// Expects rows and cols between 4 and 12, so that the index falls inside the nine-entry
		// lists.
		comboBoxRows.SelectedItemIndex = level.rows - 4;
		comboBoxCols.SelectedItemIndex = level.cols - 4;
		m_isGeneralView = level.isGeneralView;
	}

	void Init()
	{
		comboBoxListRows = new GUIContent[9];
		for (int i = 0; i < comboBoxListRows.Length; ++i) 
		{
			// Labels run from 4 to 12 (4 + i for i = 0..8).
			comboBoxListRows[i] = new GUIContent((4 + i) + string.Empty);
		}
		
		comboBoxListCols = new GUIContent[9];
		for (int i = 0; i < comboBoxListCols.Length; ++i) 
		{
			comboBoxListCols[i] = new GUIContent((4 + i) + string.Empty);
		}

		listStyle.padding.left = 
			listStyle.padding.right =
				listStyle.padding.top = 
					listStyle.padding.bottom = 4;

		listStyle.normal.textColor = Color.white; 
		listStyle.onHover.background = listStyle.hover.background = new Texture2D (2, 2);
		
		// Index 5 preselects the label "9".
		int comboBoxRowsIdx = 5;
		comboBoxRows = new ComboBoxUnityGUI(comboBoxListRows[comboBoxRowsIdx], comboBoxListRows, "button", "box", listStyle);
		comboBoxRows.SelectedItemIndex = comboBoxRowsIdx;

		int comboBoxColsIdx = 5;
		comboBoxCols = new ComboBoxUnityGUI(comboBoxListCols[comboBoxColsIdx], comboBoxListCols, "button", "box", listStyle);
		comboBoxCols.SelectedItemIndex = comboBoxColsIdx;

		float spacing = 20f;
		// Leaves a height equal to ScreenSettings.width between the strip and the create row. The
		// rows then stack at +50 and +40, and the toolbar sits 50 above the bottom. For example, a
		// width of 640 gives 720, 770 and 810.
		m_newGameY = ScreenSettings.width + INVENTORY_HEIGHT + spacing;
		m_paramsY = m_newGameY + 50f;
		m_playButtonY = m_paramsY + 40f;
		m_toolbarY = ScreenSettings.height - 50f;
	}

	void DrawInventory()
	{
		// Nothing in the strip is drawn until the controller has board data.
		if(m_editorController.boardData != null)
		{
			float y = 5f;
			// Keeps a 5-unit margin on each side: the width shrinks by 10 and the height becomes
			// 60 - 10 = 50.
			Rect inventoryRect = new Rect(y, y, 
			                            ScreenSettings.width - y * 2f,
			                            INVENTORY_HEIGHT - y * 2f);
			
			GUI.BeginGroup(inventoryRect);
			
			Rect imageRect = new Rect(0f, 0f, inventoryRect.height, inventoryRect.height);

			// 1. toolbar
			if (GUI.Button(imageRect, toolbarTextures[m_tool]))
			{
				m_isToolbarVisible = !m_isToolbarVisible;
				// Without this reset, the click that opens the grid would set GUI.changed. The
				// check below the grid in this same pass would then take it as a tool pick.
				GUI.changed = false;
			}
			
			// 2. kind of the cell type
			imageRect.x += imageRect.width + 20f;
			imageRect.width = inventoryRect.width - imageRect.x;
			GUI.Label(imageRect, m_editorController.boardData.typeKindString);

			GUI.EndGroup();
			
			// toolbar
			if(m_isToolbarVisible)
			{
				// The grid panel drops below the strip. Inside the group, coordinates start at its
				// corner, so y is reset to 0 for the box.
				Rect groupRect = new Rect(0f, INVENTORY_HEIGHT, ScreenSettings.width, ScreenSettings.width);

				GUI.BeginGroup(groupRect);
				groupRect.y = 0f;
				GUI.Box(groupRect, string.Empty);

				int columns = 7;

				// Each grid row is 50 units tall. For example, 12 textures in 7 columns give
				// ceil(12/7) = 2 rows, so the height is 100.
				float height = Mathf.Ceil(toolbarTextures.Length/(float)columns) * 50f;
				m_tool = GUI.SelectionGrid(new Rect(y, y, columns * 50f, height), m_tool, toolbarTextures, columns);
				if (GUI.changed)
				{
					m_isToolbarVisible = false;
					GUI.changed = false;

					int oldCellType = m_selectedCellType;
					// Tool indices above 11 leave the previous cell type in place.
					switch(m_tool)
					{
						case 0:  
							m_selectedCellType = 0; break;
						case 1:  
							m_selectedCellType = 1; break;
						case 2:  
							m_selectedCellType = 20; break;
						case 3:  
							m_selectedCellType = 21; break;
						case 4:  
							m_selectedCellType = 3; break;
						case 5:  
							m_selectedCellType = 4; break;
						case 6:  
							m_selectedCellType = 5; break;
						case 7:  
							m_selectedCellType = 30; break;
						case 8:  
							m_selectedCellType = 31; break;
						case 9:  
							m_selectedCellType = 32; break;
						case 10: 
							m_selectedCellType = 33; break;
						case 11: 
							m_selectedCellType = 34; break;
					}
					// The controller is called after any grid change, even when the old and new
					// ids match.
					m_editorController.OnInventoryChanged(oldCellType, m_selectedCellType);
				}
				
				GUI.EndGroup();
			}
		}
	}

	private float m_newGameY;
	private float m_paramsY;
	private float m_playButtonY;
	private float m_toolbarY;
	private void DrawNewLevel()
	{
		float y = 5f;
		float controlHeight = 35f;

		Rect rect = new Rect(y, m_newGameY, 100f, controlHeight);
		if(GUI.Button(rect, "Create"))
		{
			m_isToolbarVisible = false;
			m_editorController.Create();
		}
		
		// The labels and combo boxes take INVENTORY_HEIGHT (60) as their width. Each step adds the
		// previous width plus 5, with another 20 before each label.
		rect.x += rect.width + y + 20f;
		rect.width = INVENTORY_HEIGHT;
		GUI.Label(rect, "ROWS:");
		
		rect.x += rect.width + y;
		comboBoxRows.Show(rect);
		
		rect.x += rect.width + y + 20f;
		GUI.Label(rect, "COLS:");

		rect.x += rect.width + y;
		comboBoxCols.Show(rect);
	}

	private void DrawSetParams()
	{
		if(m_editorController.boardData != null)
		{
			float y 				= 5f;
			float controlHeight 	= 35f;
			float controlWidth		= 100f;
			
			Rect rect = new Rect(y, m_paramsY, controlWidth, controlHeight);
			GUI.Label(rect, "Name");
	
			rect.x += rect.width + y;
			rect.width = 250f;
			// The value TextField returns is written straight back into the board name on every
			// event.
			m_editorController.boardData.name = GUI.TextField(rect, m_editorController.boardData.name);
	
			// Params button
			rect.x = ScreenSettings.width - y - controlWidth;
			rect.width = controlWidth;
			if(GUI.Button(rect, "Params"))
			{
				m_isToolbarVisible = false;
				m_editorController.ShowParams(true);
			}
		}
	}
	
	private void DrawPlayButton()
	{
		float y = 5f;
		float controlHeight = 35f;

		Rect rect = new Rect(y, m_playButtonY, 200f, controlHeight);
		if(GUI.Button(rect, "Save and Play"))
		{
			Event.current.Use(); // removes error "Keyboard control has changed"
			
			m_isToolbarVisible = false;
			// Saves first, so that play starts from the stored data.
			m_editorController.SaveBoardData();
			m_editorController.PlayEditedGame();
		}

		if(m_editorController.boardData != null)
		{
			rect.x += y + rect.width;
			rect.width = 100f;
			if(GUI.Button(rect, "Tutorial"))
			{
				m_isToolbarVisible = false;
				m_editorController.SaveBoardData();
				m_editorController.ShowTutorial(true);
			}

			// Board visibility mode
			rect.x += y * 2f + rect.width;
			rect.width = 200f;
			// Reset so that only the toggle itself updates boardData. Earlier controls in this
			// pass may have set GUI.changed.
			GUI.changed = false;
			m_isGeneralView = GUI.Toggle(rect, m_isGeneralView, " General view");
			if (GUI.changed)
			{
				m_editorController.boardData.isGeneralView = m_isGeneralView;
			}
		}
	}

	bool m_showFileExistsWindow = false; // this window hides other buttons

	private void DrawToolbar()
	{
		float y = 5f;
		float controlHeight = 35f;

		Rect rect = new Rect(y, m_toolbarY, 100f, controlHeight);
		if(GUI.Button(rect, "Save"))
		{
			m_isToolbarVisible = false;
			// New data is saved at once. Otherwise the confirmation window opens and the
			// controller stays blocked until it is answered.
			if(!m_editorController.BoardDataExists())
			{
				m_editorController.SaveBoardData();
			}
			else
			{
				m_showFileExistsWindow = true;
				m_editorController.isBlocked = m_showFileExistsWindow;
			}
		}

		if(m_editorController.boardData != null)
		{
			// saved
			if(m_editorController.boardData.saved)
			{
				rect.x += rect.width + y;
				GUI.Label(rect, "Saved");
			}
		}

		// load
		rect.x = ScreenSettings.width - y - rect.width - y - rect.width;
		if(GUI.Button(rect, "Load"))
		{
			m_isToolbarVisible = false;
			m_editorController.ShowBoardDataList(true);
		}
		
		// BACK
		rect.x = ScreenSettings.width - y - rect.width;
		if(GUI.Button(rect, "Back"))
		{
			m_isToolbarVisible = false;
			m_editorController.GoToLevelMenu();
		}

		if(m_showFileExistsWindow)
		{
			// The window must be requested on every pass while the flag is set. ReplaceFileWindow
			// draws its contents.
			GUI.ModalWindow(0, GetReplaceWindowRect(), ReplaceFileWindow, string.Empty);
		}
	}

	private Rect GetReplaceWindowRect()
	{
		int width = 300;
		int height = 150;
		// Centers a 300x150 window. For example, a 640-wide screen puts it at x = 170.
		return new Rect((ScreenSettings.width - width) * 0.5f, (ScreenSettings.height - height) * 0.5f,
		                width, height);
	}

	void ReplaceFileWindow(int windowId)
	{
		GUI.Label(new Rect(20, 30, 280, 35), "File exists. Replace?");
				
		// Rects are relative to the window. Ok overwrites the file, then closes the window and
		// unblocks the controller.
		if(GUI.Button(new Rect(20, 100, 100, 35), "Ok"))
		{
			m_editorController.SaveBoardData();
			m_showFileExistsWindow = false;
			m_editorController.isBlocked = m_showFileExistsWindow;
		}
		
		// Cancel closes the window and unblocks the controller without saving.
		if(GUI.Button(new Rect(180, 100, 100, 35), "Cancel"))
		{
			m_showFileExistsWindow = false;
			m_editorController.isBlocked = m_showFileExistsWindow;
		}
	}
}
