/*
 * Coordinates the level editor screen. It owns the current BoardData and the BoardDataFile it is
 * saved through, shows one of the main, params, board list or tutorial GUIs at a time, and tells
 * the cell and ball boards when to build or clear. Update rebuilds the file object and empties the
 * board whenever the menu's game type or kind changes, runs a deferred board load, and maps Escape
 * to closing the topmost panel. Cell views call back for the selected tool and tutorial state, and
 * for ApplyTutorialTool, which sends a tutorial edit either to the cell board or to the ball
 * board.
 */
using UnityEngine;

public class EditorController : MonoBehaviour
{
    private EditorBoardCells m_boardCells = null;
	private EditorBoardBalls m_boardBalls = null;
	
    private BoardData m_boardData = null;

    private GUIMain m_guiMain = null;
    private GUIParams m_guiParams = null;
    private GUIBoards m_guiBoards = null;
    private GUITutorial m_guiTutorial = null;

    private Tutorial m_tutorial = null;
    private BoardDataFile m_boardDataFile = null;

    /// <summary>
    /// Set by EditCurrentBoard and consumed in Update, so the game's board is loaded on a later
    /// frame rather than inside the caller.
    /// </summary>
    private bool m_loadCurrentGameBoard = false;

    /// <summary>
    /// The last menu type and kind seen; a mismatch in Update discards the loaded board.
    /// </summary>
    private GameType m_type;
    private GameKind m_kind;

    private bool m_isTutorial = false;
    private bool m_isBlocked = false;

    public BoardData boardData
    {
        get
        {
            return m_boardData;
        }
    }

    void Awake()
    {
        // Both boards are components on the object tagged EditorBoard; the cell board starts
        // hidden until a level exists.
        m_boardBalls = GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardBalls>();
        m_boardCells = GameObject.FindWithTag("EditorBoard").GetComponent<EditorBoardCells>();
        m_boardCells.gameObject.SetActive(false);

        m_guiMain = GetComponent<GUIMain>();
        m_guiParams = GetComponent<GUIParams>();
        m_guiParams.enabled = false;
        m_guiBoards = GetComponent<GUIBoards>();
        m_guiBoards.enabled = false;
        m_guiTutorial = GetComponent<GUITutorial>();
        m_guiTutorial.enabled = false;

		ScreenSettings.instance.Init();
    }

    void Update()
    {
        GameData gameData = Settings.instance.GetMenuData();
        // Also runs after ClearBoard has nulled the file, so a BoardDataFile always exists once
        // this block has run.
        if (gameData.type != m_type || gameData.kind != m_kind || m_boardDataFile == null)
        {
            m_type = gameData.type;
            m_kind = gameData.kind;
            m_boardDataFile = new BoardDataFile(m_type, m_kind);
            m_boardData = null;
            m_boardCells.Clear();
            m_boardCells.gameObject.SetActive(false);
        }

        // Runs after the type check, so the file taken from the game data is not replaced by that
        // reset later in the same frame.
        if (m_loadCurrentGameBoard)
        {
            m_loadCurrentGameBoard = false;
            LoadCurrentGameBoard();
        }

        // Escape closes the params panel first, then the board list, then the tutorial; only when
        // none is open does it leave for the level menu.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (m_guiParams.enabled)
                ShowParams(false);
            else if (m_guiBoards.enabled)
                ShowBoardDataList(false);
            else if (m_isTutorial)
            {
                // Hands the current step to the ball board before ShowTutorial(false) saves and
                // discards the tutorial.
                OnTutorialStepChanging();
                ShowTutorial(false);
            }
            else
                GoToLevelMenu();
        }
    }

    void OnDestroy()
    {
		m_boardBalls = null;
        m_boardCells = null;
        m_boardData = null;
        m_guiMain = null;
        m_guiParams = null;
        m_guiBoards = null;
        m_boardDataFile = null;
    }

    public float topGuiHeight
    {
        get
        {
            return m_guiMain.topGuiHeight;
        }
    }

    public int selectedCellType
    {
        get
        {
            return m_guiMain.selectedCellType;
        }
    }

    // ------------------ tutorial

    public bool isTutorial
    {
        get
        {
            return m_isTutorial;
        }
    }

    public Tutorial tutorial
    {
        get
        {
            return m_tutorial;
        }
    }

    public bool isBlocked
    {
        get
        {
            return m_isBlocked;
        }
        set
        {
            m_isBlocked = value;
        }
    }

    // ------------------ create

    public void Create()
    {
        // Creates a new level for the current type and kind; the cell board is rebuilt and wall
        // selection is matched to the tool already selected.
        m_boardData = new BoardData(m_type, m_kind);
        m_guiMain.UpdateLevel(m_boardData);
        ShowParams(false);
        m_boardCells.CreateBoard(this);
        m_boardCells.EnableWallSelection(selectedCellType == 20 || selectedCellType == 21);

        // GoToLevelMenu reads and resets this flag when returning to the menu.
        CommonSpace.instance.levelCreated = true;
    }

    // ------------------ show

    public void ShowParams(bool show)
    {
        // Each Show method makes one GUI active and shows the board only when no panel is open and
        // a level exists.
        m_guiMain.enabled = !show;
        m_guiBoards.enabled = false;
        m_guiParams.enabled = show;
        m_guiTutorial.enabled = false;
        m_boardCells.gameObject.SetActive(!show && m_boardData != null);
    }

    public void ShowBoardDataList(bool show)
    {
        m_guiMain.enabled = !show;
        m_guiBoards.enabled = show;
        m_guiParams.enabled = false;
        m_guiTutorial.enabled = false;
        m_boardCells.gameObject.SetActive(!show && m_boardData != null);
        if (show)
            m_guiBoards.SetBoardDataNames(m_boardDataFile.GetSavedLevelNamesArray());
    }

    public void ShowTutorial(bool show)
    {
        // Opening creates a tutorial from the current file. Closing needs one to exist, saves it
        // and drops it.
        if (show)
        {
            m_tutorial = new Tutorial(m_boardDataFile);
        }
        else
        {
            m_tutorial.Save();
            m_tutorial.Clear();
            m_tutorial = null;
        }

        m_guiMain.enabled = !show;
        m_guiBoards.enabled = false;
        m_guiParams.enabled = false;
        m_guiTutorial.enabled = show;
        m_isTutorial = show;

        // The board is shown and rebuilt both when the tutorial opens and when it closes; closing
        // also clears the ball board.
        m_boardCells.gameObject.SetActive(true);
        m_boardCells.CreateBoard(this);

        if (!show)
            m_boardBalls.Clear();
        else
            m_guiTutorial.UpdateFromTutorial();
    }

    public void OnTutorialStepChanging()
    {
        m_boardBalls.UpdateTutorialStep(m_tutorial.currentStep);
    }

    public void OnTutorialStepChanged()
    {
        m_boardBalls.ShowTutorialStep(m_tutorial.currentStep);
    }

    // ------------------ level management

    public bool BoardDataExists()
    {
        // The file checks against its own boardData, so the editor's level is assigned to it
        // first.
        m_boardDataFile.boardData = m_boardData;
        return m_boardDataFile.BoardDataExists();
    }

    public void SaveBoardData()
    {
        // The cell board updates the level before the file is written.
        m_boardCells.UpdateLevel();
        m_boardDataFile.boardData = m_boardData;
        m_boardDataFile.Save();
    }

    public void PlayEditedGame()
    {
        if (m_boardData == null)
            return;

        // Starts play with the edited level and the list of saved names, then clears the editor,
        // so the next Update builds a new file for the menu's type.
        Settings.instance.GetMenuData().StartBoard(m_boardDataFile, m_boardData, m_boardDataFile.GetSavedLevelNamesArray());
        
        ClearBoard();
        MenuController.instance.ShowGame(true, false);
    }

    public void LoadBoardData(string name)
    {
        // On failure nothing changes and the board list stays open.
        if (m_boardDataFile.LoadBoardData(name))
        {
            m_boardData = m_boardDataFile.boardData;
            ShowBoardDataList(false);
            m_guiMain.UpdateFromLevel(m_boardData);
            m_boardCells.CreateBoard(this);
            m_boardCells.EnableWallSelection(selectedCellType == 20 || selectedCellType == 21);
        }
    }

    public string GetBoardDataDir()
    {
        return m_boardDataFile.GetBoardDataDir();
    }

    public void GoToLevelMenu()
    {
        ClearBoard();
        // Passes whether a level was created in this session, then resets the flag.
        MenuController.instance.ShowLevelMenu(CommonSpace.instance.levelCreated);
        CommonSpace.instance.levelCreated = false;
    }

    // ------------------ edit type

    public void EditCurrentBoard()
    {
        m_loadCurrentGameBoard = true;
    }

    private void LoadCurrentGameBoard()
    {
        // Switches to the game's own file object, so later saves go through it.
        m_boardDataFile = Settings.instance.GetGameData(false).boardDataFile;
        m_boardData = m_boardDataFile.boardData;

        m_guiMain.UpdateFromLevel(m_boardData);

        m_boardCells.gameObject.SetActive(true);
        m_boardCells.CreateBoard(this);
        m_boardCells.EnableWallSelection(selectedCellType == 20 || selectedCellType == 21);
    }

    private void ClearBoard()
    {
        m_boardBalls.Clear();
        m_boardCells.Clear();
        // A null file makes the next Update create a new one.
        m_boardDataFile = null;
        m_boardData = null;
        m_boardCells.gameObject.SetActive(false);
    }

    // ------------------ editing

    public void OnInventoryChanged(int oldSelectedCellType, int selectedCellType)
    {
        // Tools 20 and 21 disable cell colliders so that cells do not take their clicks.
        m_boardCells.EnableWallSelection(selectedCellType == 20 || selectedCellType == 21);
    }

    public void ApplyTutorialTool(EditorCellView cell)
    {
        if (!m_isTutorial || cell == null || cell.model == null)
            return;

        TutorialToolData toolData = m_guiTutorial.GetToolData();
        // Source, target, flag, plate and info element actions edit the cell board; all other
        // tools act on the ball at this cell.
        if (toolData.tool == EditorTutorialTool.Actions && (toolData.action == EditorTutorialAction.Source || toolData.action == EditorTutorialAction.Target || toolData.action == EditorTutorialAction.Flag || toolData.action == EditorTutorialAction.Plate || toolData.action == EditorTutorialAction.InfoElement))
        {
            if (m_boardCells.ApplyTutorialInventory(cell, toolData))
            {
                // A placed source empties the current step's inventory and refreshes the tutorial
                // GUI.
                if (toolData.tool == EditorTutorialTool.Actions && toolData.action == EditorTutorialAction.Source)
                {
                    m_tutorial.currentStep.inventory = null;
                    m_guiTutorial.UpdateTutorialInventory();
                }
            }
        }
        else
        {
            // With the Colors tool on a ball of more than one color, the GUI validates the color
            // number instead of the tool being applied directly.
            int ballColorCount = m_boardBalls.GetBallColorCount(cell);
            if (toolData.tool == EditorTutorialTool.Colors && ballColorCount > 1)
                m_guiTutorial.ValidateColorNum(cell, ballColorCount);
            else
                ApplyTutorialToolToBall(cell, toolData);
        }
    }

    public void ApplyTutorialToolToBall(EditorCellView cell, TutorialToolData toolData)
    {
        m_boardBalls.ApplyTutorialTool(cell, toolData);
    }

    public void UpdateTutorialInventory()
    {
        m_guiTutorial.UpdateTutorialInventory();
    }

    public void TutorialInventoryChanged()
    {
        // Counterpart to the Source branch of ApplyTutorialTool, which nulls the inventory: here a
        // non-null inventory clears the tutorial source from the cell board.
        if (m_tutorial.currentStep.inventory != null)
            m_boardCells.ClearTutorialSource();
    }

    public int totalEmittedMonsters
    {
        get
        {
            return m_boardBalls.totalEmittedMonsters;
        }
    }

    /// <summary>
    /// The ball board keeps the count; this only forwards the change.
    /// </summary>
    public void IncreaseTotalEmittedMonsters(int delta)
    {
        m_boardBalls.IncreaseTotalEmittedMonsters(delta);
    }
}
