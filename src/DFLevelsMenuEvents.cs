/*
 * Runs a level-selection panel built from df GUI controls. It switches between a list of main
 * levels and a list of editable levels, fills the visible list with sorted level names, and opens
 * the chosen level in the game. Update checks the menu game data on every frame while the panel is
 * visible. If the type or kind changed, or the active mode has no names yet, it marks both lists
 * stale and reloads only the list being shown. The hidden list is reloaded later, when the
 * checkbox switches to it. m_isEditableLevels decides which arrays, listbox and board file every
 * handler uses.
 */
using UnityEngine;
using System.Collections.Generic;

public class DFLevelsMenuEvents : MonoBehaviour
{
	private const string LabelGameType = "LabelGameType";
	private const string ButtonEditor = "ButtonEditor";
	private const string ButtonMainMenu = "ButtonMainMenu";
	private const string ButtonPlay = "ButtonPlay";
	private const string ButtonRefresh = "ButtonRefresh";
	private const string CheckboxEditableLevels = "CheckboxEditableLevels";
	private const string ListboxMainLevels = "ListboxMainLevels";
	private const string ListboxEditableLevels = "ListboxEditableLevels";
	
	/// <summary>
	/// Current mode, read by every handler to pick the list it works on. It starts false, so the
	/// main list is shown first.
	/// </summary>
	private bool m_isEditableLevels = false;
	
	/// <summary>
	/// Editable-level cache: the board file that loads the levels, the sorted names, display labels
	/// in the same order, and the set of tutorial names. A listbox index i maps to
	/// m_editableLevelNames[i].
	/// </summary>
	private BoardDataFile m_boardDataFileAdditional;
	private string[] m_editableLevelNames;
	private string[] m_editableLevelLabels;
	private HashSet<string> m_editableTutorialNames;
	
	/// <summary>
	/// Main-level cache, filled by ReloadMainLevels from a BoardDataAsset. It is indexed the same
	/// way as the editable cache.
	/// </summary>
	private BoardDataFile m_boardDataFileMain;
	private string[] m_mainLevelNames;
	private string[] m_mainLevelLabels;
	private HashSet<string> m_mainTutorialNames;
	
	/// <summary>
	/// Type and kind that the cached lists were built for. Update compares them with the menu data
	/// to detect a change.
	/// </summary>
	private GameType m_type;
	private GameKind m_kind;
	/// <summary>
	/// Stale flags. Update sets both flags, and each Show method clears only its own flag, so the
	/// list not on screen stays stale until it is shown.
	/// </summary>
	private bool m_needRefreshMainLevels;
	private bool m_needRefreshEditableLevels = false;
	
	private dfPanel m_panel;
	private dfLabel m_labelGameType;
	private dfControl m_buttonRefresh;
	private dfControl m_buttonPlay;
	private dfListbox m_listboxMainLevels;
	private dfListbox m_listboxEditableLevels;
	
	/// <summary>
	/// Both listboxes share one click handler and one key handler. Those handlers tell the lists
	/// apart only through m_isEditableLevels.
	/// </summary>
	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_labelGameType = m_panel.Find<dfLabel>( LabelGameType );
		m_buttonRefresh = m_panel.Find( ButtonRefresh );
		m_buttonPlay = m_panel.Find( ButtonPlay );
		m_panel.IsVisibleChanged += OnScreenVisibleChanged;
		
		m_listboxMainLevels = m_panel.Find<dfListbox>( ListboxMainLevels );
		m_listboxEditableLevels = m_panel.Find<dfListbox>( ListboxEditableLevels );
		m_listboxMainLevels.ItemClicked += OnListItemClicked;
		m_listboxEditableLevels.ItemClicked += OnListItemClicked;
		m_listboxMainLevels.KeyUp += OnListKeyUp;
		m_listboxEditableLevels.KeyUp += OnListKeyUp;
		
		dfCheckbox checkboxEditableLevels = m_panel.Find<dfCheckbox>( CheckboxEditableLevels );
		// Makes the checkbox match the starting mode, which is the main list.
		checkboxEditableLevels.IsChecked = m_isEditableLevels;
	}
	
	public void OnKeyEscape()
	{
		GoToMainMenu();
	}
	
	void Update()
	{
		// Nothing is reloaded while the panel is hidden. A change made meanwhile is picked up on
		// the first visible frame.
		if( m_panel.IsVisible )
		{
			GameData gameData = Settings.instance.GetMenuData();
			// The null-name checks make the first visible frame load the active list even when the
			// type and kind still equal the stored values.
			if( gameData.type != m_type || gameData.kind != m_kind
			   || ( m_isEditableLevels && m_editableLevelNames == null ) || ( ! m_isEditableLevels && m_mainLevelNames == null ) )
			{
				m_type = gameData.type;
				m_kind = gameData.kind;
				UpdateLabelGameType();
				m_needRefreshMainLevels = true;
				m_needRefreshEditableLevels = true;
				// Clears both selections so an index from the old level set does not carry over
				// into the new lists.
				m_listboxEditableLevels.SelectedIndex = -1;
				m_listboxMainLevels.SelectedIndex = -1;
				
				if( m_isEditableLevels )
				{
					// The flag was just set to true, so this always forces a reload of the shown
					// list.
					ShowEditableLevels( m_needRefreshEditableLevels );
				}
				else
				{
					ShowMainLevels( m_needRefreshMainLevels );
				}
			}
		}
	}
	
	public void OnClick( dfControl control, dfMouseEventArgs mouseEvent )
	{
		// Dispatches on the name of the control that raised the event. Names that match no case
		// are ignored.
		switch( mouseEvent.Source.name )
		{
		case ButtonEditor:
			GoToEditor();
			break;
		case ButtonMainMenu:
			GoToMainMenu();
			break;
		case ButtonPlay:
			GoToGame();
			break;
		case ButtonRefresh:
			// Refresh rereads the level names only for the list that is currently shown.
			if( m_isEditableLevels )
			{
				ShowEditableLevels( true );
			}
			else
			{
				ShowMainLevels( true );
			}
			break;
		}
	}
	
	public void OnCheckChanged( dfControl control, bool value )
	{
		switch( control.name )
		{
		case CheckboxEditableLevels:
			if( value )
			{
				// Passing reload = false means the list is reread only if its stale flag is set.
				// Otherwise the cached arrays are reused.
				ShowEditableLevels( false );
			}
			else
			{
				ShowMainLevels( false );
			}
			break;
		}
	}
	
	public void OnListItemClicked( dfControl control, int selectedIndex )
	{
		// A negative index means no item was hit, so nothing is opened.
		if( selectedIndex >= 0 )
		{
			if( m_isEditableLevels )
			{
				OpenEditableLevel( selectedIndex, MenuController.screen.Game );
			}
			else
			{
				OpenMainLevel( selectedIndex, MenuController.screen.Game );
			}
		}
	}
	
	public void OnListKeyUp( dfControl control, dfKeyEventArgs keyEvent )
	{
		if( keyEvent.KeyCode == KeyCode.Return )
		{
			// Return opens the selected item of whichever list is active, the same way a click
			// does.
			int index = m_isEditableLevels ? m_listboxEditableLevels.SelectedIndex : m_listboxMainLevels.SelectedIndex;
			if( index >= 0 )
			{
				if( m_isEditableLevels )
				{
					OpenEditableLevel( index, MenuController.screen.Game );
				}
				else
				{
					OpenMainLevel( index, MenuController.screen.Game );
				}
			}
			
			// The key is consumed even when nothing is selected and no level opens.
			keyEvent.Use();
		}
	}
	
	public void OnScreenVisibleChanged( dfControl control, bool value )
	{
		// Only the change to visible matters. It refreshes the Play button and moves focus to the
		// shown list.
		if( value )
		{
			ShowButtonPlay();
			FocusOnList();
		}
	}
	
	private void FocusOnList()
	{
		// Because ShowListboxLevels keeps exactly one listbox visible, at most one branch applies.
		if( m_listboxMainLevels.IsVisible )
		{
			m_listboxMainLevels.Focus();
		}
		else if( m_listboxEditableLevels.IsVisible )
		{
			m_listboxEditableLevels.Focus();
		}
	}
	
	private void UpdateLabelGameType()
	{
		m_labelGameType.Text = m_type + " " + m_kind;
	}
	
	private void ShowButtonRefresh()
	{
		m_buttonRefresh.IsVisible = m_isEditableLevels;
	}
	
	private void ShowButtonPlay()
	{
		// Play, which resumes the current game, is shown only when that game is neither changed
		// nor finished.
		m_buttonPlay.IsVisible = ! Settings.instance.isGameChanged && ! Settings.instance.GetGameData( false ).isFinished;
	}
	
	private void ShowListboxLevels()
	{
		// Each scrollbar follows its listbox, so the hidden list leaves no scrollbar on screen.
		m_listboxMainLevels.IsVisible = ! m_isEditableLevels;
		m_listboxMainLevels.Scrollbar.IsVisible = m_listboxMainLevels.IsVisible;
		m_listboxEditableLevels.IsVisible = m_isEditableLevels;
		m_listboxEditableLevels.Scrollbar.IsVisible = m_listboxEditableLevels.IsVisible;
	}
	
	private void ReloadListboxLevels()
	{
		if( m_isEditableLevels )
		{
			m_listboxEditableLevels.Items = m_editableLevelLabels;
			// Scrolls to the current selection. After Update has reset the selection, that index
			// is -1.
			m_listboxEditableLevels.EnsureVisible( m_listboxEditableLevels.SelectedIndex );
		}
		else
		{
			m_listboxMainLevels.Items = m_mainLevelLabels;
			m_listboxMainLevels.EnsureVisible( m_listboxMainLevels.SelectedIndex );
		}
	}
	
	private void OpenMainLevel( int levelNum, MenuController.screen screen )
	{
		// An index past the end returns without doing anything. On a successful load it starts a
		// new game, passes the board and the full name list to StartBoard, and shows the game.
		if( levelNum >= m_mainLevelNames.Length )
		{
			return;
		}
		if( m_boardDataFileMain.LoadBoardData( m_mainLevelNames [levelNum] ) )
		{
			Settings.instance.StartNewGame( false );
			Settings.instance.GetMenuData().StartBoard( m_boardDataFileMain, m_boardDataFileMain.boardData, m_mainLevelNames );
			MenuController.instance.ShowGame( true, false );
		}
	}
	
	private void OpenEditableLevel( int levelNum, MenuController.screen screen )
	{
		// Same flow as OpenMainLevel, but using the editable-level cache.
		if( levelNum >= m_editableLevelNames.Length )
		{
			return;
		}
		if( m_boardDataFileAdditional.LoadBoardData( m_editableLevelNames [levelNum] ) )
		{
			Settings.instance.StartNewGame( false );
			Settings.instance.GetMenuData().StartBoard( m_boardDataFileAdditional, m_boardDataFileAdditional.boardData, m_editableLevelNames );
			MenuController.instance.ShowGame( true, false );
		}
	}
	
	private void ShowEditableLevels( bool reload )
	{
		m_isEditableLevels = true;
		
		ShowButtonRefresh();
		ShowListboxLevels();
		
		// Reloads when a reload is forced or when Update has marked this list stale. Either way
		// the flag is cleared afterwards.
		if( reload || m_needRefreshEditableLevels )
		{
			ReloadEditableLevels();
			ReloadListboxLevels();
		}
		
		m_needRefreshEditableLevels = false;
		m_listboxEditableLevels.Focus();
	}
	
	public void ReloadEditableLevels()
	{
		// Labels are built from the sorted array, so label i and name i always refer to the same
		// level. For example, names {"b","a"} with tutorial set {"a"} become names ["a","b"] and
		// labels ["<T> a","b"].
		m_boardDataFileAdditional = new BoardDataFile( m_type, m_kind );
		m_editableLevelNames = m_boardDataFileAdditional.GetSavedLevelNamesArray();
		System.Array.Sort( m_editableLevelNames );
		m_editableTutorialNames = m_boardDataFileAdditional.GetSavedTutorialNamesSet();
		
		m_editableLevelLabels = new string[ m_editableLevelNames.Length ];
		for( int i = 0; i < m_editableLevelLabels.Length; i++ )
		{
			if( m_editableTutorialNames.Contains( m_editableLevelNames [i] ) )
			{
				m_editableLevelLabels [i] = "<T> " + m_editableLevelNames [i];
			}
			else
			{
				m_editableLevelLabels [i] = m_editableLevelNames [i];
			}
		}
	}
	
	private void ShowMainLevels( bool reload )
	{
		m_isEditableLevels = false;
		
		ShowButtonRefresh();
		ShowListboxLevels();
		
		if( reload || m_needRefreshMainLevels )
		{
			ReloadMainLevels();
			ReloadListboxLevels();
		}
		
		m_needRefreshMainLevels = false;
		m_listboxMainLevels.Focus();
	}
	
	private void ReloadMainLevels()
	{
		// The main levels come from a BoardDataAsset stored in a BoardDataFile field. Apart from
		// that, labels are built exactly as in ReloadEditableLevels.
		m_boardDataFileMain = new BoardDataAsset( m_type, m_kind );
		m_mainLevelNames = m_boardDataFileMain.GetSavedLevelNamesArray();
		System.Array.Sort( m_mainLevelNames );
		m_mainTutorialNames = m_boardDataFileMain.GetSavedTutorialNamesSet();
		
		m_mainLevelLabels = new string[ m_mainLevelNames.Length ];
		for( int i = 0; i < m_mainLevelLabels.Length; i++ )
		{
			if( m_mainTutorialNames.Contains( m_mainLevelNames [i] ) )
			{
				m_mainLevelLabels [i] = "<T> " + m_mainLevelNames [i];
			}
			else
			{
				m_mainLevelLabels [i] = m_mainLevelNames [i];
			}
		}
	}
	
	private void GoToMainMenu()
	{
		MenuController.instance.ShowMainMenu();
	}
	
	/// <summary>
	/// Resumes the game by passing false as the first argument, where opening a level passes true.
	/// </summary>
	private void GoToGame()
	{
		MenuController.instance.ShowGame( false, false );
	}
	
	private void GoToEditor()
	{
		MenuController.instance.ShowEditor( false );
	}
}
