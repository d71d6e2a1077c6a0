/*
 * Draws a level-selection screen with Unity's immediate-mode GUI. It lists either the main or the
 * editable levels in a scrollable selection grid and opens a clicked level in the game. Update
 * does the loading: it reloads the active list when Refresh was pressed, when the menu type or
 * kind changed, or when the active list has no names. It also returns to the main menu on Escape.
 * OnGUI only draws, switches mode and sets the refresh request, inside an area centered on the
 * screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelMenu : MonoBehaviour
{
    public GUISkin menuSkin;
	
	public float areaHeight;
	public float areaWidth;
    public float listMaxHeight;
    
    private Vector2 scrollPosition;
    
    
    void Start()
    {
		ScreenSettings.instance.Init();
        
		// Grid rows use the skin's button style, aligned left so level names line up. menuSkin
		// must be assigned before Start runs.
		m_selectionGridStyle = new GUIStyle( menuSkin.button );
		m_selectionGridStyle.alignment = TextAnchor.MiddleLeft;
    }
    

	private bool m_initialized = false;
	private bool m_editableLevels = false;

	private BoardDataFile m_boardDataFileAdditional;
	private string[] m_editableLevelNames;
	private string[] m_editableLevelLabels;
	private HashSet<string> m_editableTutorialNames;

	private BoardDataFile m_boardDataFileMain;
	private string[] m_mainLevelNames;
	private string[] m_mainLevelLabels;
	private HashSet<string> m_mainTutorialNames;
	
	private GUIStyle m_selectionGridStyle;
	private GameType m_type;
	private GameKind m_kind;
	/// <summary>
	/// Set by the Refresh button in OnGUI and consumed on the next Update, so reloading happens
	/// outside GUI drawing.
	/// </summary>
	private bool m_needRefresh;
	
	void Update()
	{
		GameData gameData = Settings.instance.GetMenuData();
		if( m_needRefresh || gameData.type != m_type || gameData.kind != m_kind
		   || (m_editableLevels && m_editableLevelNames == null) || (!m_editableLevels && m_mainLevelNames == null))
		{
			m_needRefresh = false;
			if( gameData.type != m_type || gameData.kind != m_kind )
			{
				// A type or kind change drops both caches. The null names then force the other
				// list to reload when it is switched to.
				m_mainLevelNames = null;
				m_mainLevelLabels = null;
				m_editableLevelNames = null;
				m_editableLevelLabels = null;
			}
			m_type = gameData.type;
			m_kind = gameData.kind;
			if( m_editableLevels )
			{
				// Update always reloads the active list, from the new type and kind.
				ShowEditableLevels(true);
			}
			else
			{
				ShowMainLevels(true);
			}
		}
		if( Input.GetKeyUp(KeyCode.Escape) )
		{
			GoToMainMenu();
		}
	}
	
	void OnGUI()
	{
		ScreenSettings.instance.SetGuiMatrix();
        
        GUI.skin = menuSkin;
        
		// Centers the area in the screen size reported by ScreenSettings. For example, width 1024
		// and areaWidth 600 give left = 212.
		float left = ScreenSettings.width * 0.5f - areaWidth * 0.5f;
		float top = ScreenSettings.height * 0.5f - areaHeight * 0.5f;
		GUILayout.BeginArea( new Rect( left, top, areaWidth, areaHeight ) );

		GUILayout.BeginHorizontal();
		GUILayout.Label( m_type + " " + m_kind, GUILayout.MinWidth(200) );
		GUILayout.FlexibleSpace();
		if( m_editableLevels && GUILayout.Button( "Refresh" ) )
		{
			m_needRefresh = true;
		}
		GUILayout.EndHorizontal();
		
		scrollPosition = GUILayout.BeginScrollView( scrollPosition, GUILayout.MaxHeight( listMaxHeight ) );
		// Passing -1 leaves no cell selected. SelectionGrid returns a different index only on the
		// frame a cell is clicked, and that opens the level.
		int clickedLevelNum = -1;
		if( m_editableLevels )
		{
			if( m_editableLevelLabels != null )
			{
				clickedLevelNum = GUILayout.SelectionGrid( clickedLevelNum, m_editableLevelLabels, 1, m_selectionGridStyle );
				if( clickedLevelNum > -1 )
				{
					OpenEditableLevel( clickedLevelNum, MenuController.screen.Game );
				}
			}
		}
		else
		{
			if( m_mainLevelLabels != null )
			{
				clickedLevelNum = GUILayout.SelectionGrid( clickedLevelNum, m_mainLevelLabels, 1, m_selectionGridStyle );
				if( clickedLevelNum > -1 )
				{
					OpenMainLevel( clickedLevelNum, MenuController.screen.Game );
				}
			}
		}
		GUILayout.EndScrollView();
		
		GUILayout.FlexibleSpace();

		GUILayout.BeginVertical(GUI.skin.box);
		if( m_editableLevels )
		{
			GUILayout.BeginHorizontal();
			if( GUILayout.Button( "Editor" ) )
			{
				GoToEditor();
			}
			if( GUILayout.Button( "Main Boards" ) )
			{
				// Switching modes without a reload reuses the cached names. If that cache is null,
				// the next Update loads it.
				ShowMainLevels(false);
			}
			GUILayout.EndHorizontal();
		}
		else
		{
			if( GUILayout.Button( "Editable Boards" ) )
			{
				ShowEditableLevels(false);
			}
		}
		GUILayout.Space(10);
		GUILayout.BeginHorizontal();
		// Continue Playing is offered only when the current game is unchanged and not finished.
		if( ! Settings.instance.isGameChanged && ! Settings.instance.GetGameData(false).isFinished )
		{
			if( GUILayout.Button( "Continue Playing" ) )
			{
				GoToGame();
			}
		}
		if( GUILayout.Button( "Main Menu" ) )
		{
			GoToMainMenu();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		
		GUILayout.EndArea();
	}

	private void OpenMainLevel( int levelNum, MenuController.screen screen )
	{
		// The index comes from a grid built over labels that are as long as the name array, so it
		// stays in range.
		if( m_boardDataFileMain.LoadBoardData(m_mainLevelNames[ levelNum ]) )
		{
			Settings.instance.GetMenuData().StartBoard( m_boardDataFileMain, m_boardDataFileMain.boardData, m_mainLevelNames );
			MenuController.instance.ShowGame( true, false );
		}
	}
	
	private void OpenEditableLevel( int levelNum, MenuController.screen screen )
	{
		if( m_boardDataFileAdditional.LoadBoardData(m_editableLevelNames[ levelNum ]) )
		{
			Settings.instance.GetMenuData().StartBoard( m_boardDataFileAdditional, m_boardDataFileAdditional.boardData, m_editableLevelNames );
			MenuController.instance.ShowGame( true, false );
		}
	}
	
	private void ShowEditableLevels(bool reload)
	{
		m_editableLevels = true;
		// Without reload, only the mode changes.
		if(reload)
		{
			ReloadEditableLevels();
		}		
	}

	public void ReloadEditableLevels()
	{
		// Builds labels from the sorted names, adding "<T> " before tutorial levels, so label i
		// matches name i.
		m_boardDataFileAdditional = new BoardDataFile( m_type, m_kind );
		m_editableLevelNames = m_boardDataFileAdditional.GetSavedLevelNamesArray();
		System.Array.Sort(m_editableLevelNames);
		m_editableTutorialNames = m_boardDataFileAdditional.GetSavedTutorialNamesSet();

		m_editableLevelLabels = new string[ m_editableLevelNames.Length ];
		for(int i=0; i<m_editableLevelLabels.Length; i++)
		{
			if(m_editableTutorialNames.Contains(m_editableLevelNames[i]))
			{
				m_editableLevelLabels[i] = "<T> "+m_editableLevelNames[i];
			}
			else
			{
				m_editableLevelLabels[i] = m_editableLevelNames[i];
			}
		}
	}
	
	private void ShowMainLevels(bool reload)
	{
		m_editableLevels = false;
		if(reload)
		{
			ReloadMainLevels();
		}
	}
	
	private void ReloadMainLevels()
	{
		// Main levels come from a BoardDataAsset. Apart from that, labels are built as for the
		// editable list.
		m_boardDataFileMain = new BoardDataAsset( m_type, m_kind );
		m_mainLevelNames = m_boardDataFileMain.GetSavedLevelNamesArray();
		System.Array.Sort(m_mainLevelNames);
		m_mainTutorialNames = m_boardDataFileMain.GetSavedTutorialNamesSet();
		
		m_mainLevelLabels = new string[ m_mainLevelNames.Length ];
		for(int i=0; i<m_mainLevelLabels.Length; i++)
		{
			if(m_mainTutorialNames.Contains(m_mainLevelNames[i]))
			{
				m_mainLevelLabels[i] = "<T> "+m_mainLevelNames[i];
			}
			else
			{
				m_mainLevelLabels[i] = m_mainLevelNames[i];
			}
		}
	}

	private void GoToMainMenu()
	{
		MenuController.instance.ShowMainMenu();
	}
	
	private void GoToGame()
	{
		// Resumes the current game by passing false as the first argument, where opening a level
		// passes true.
		MenuController.instance.ShowGame( false, false );
	}
	
	private void GoToEditor()
	{
		MenuController.instance.ShowEditor( false );
	}
}
