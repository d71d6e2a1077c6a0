/*
 * Runs the level-won dialog. Start caches child controls, hides the panel and the Edit and Restart
 * buttons, and subscribes to clicks and visibility changes. When shown, it pushes itself as modal,
 * drops in with a bounce, and fills the level label, two score panels and the friends' scores
 * list. The buttons start the next board, restart, open the editor or go to the map, and every
 * path except the map also stops the fireworks. The social login button is shown only while not
 * logged in, and UpdateFriendsView and UpdateLevelScoresView refresh the scores list while the
 * panel is visible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DFPanelWin : MonoBehaviour {

	private const string LabelName = "LabelName";
	private const string PanelScore = "PanelScore";
	private const string PanelLastScore = "PanelLastScore";

	private const string ButtonNext = "ButtonNext";
	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonRestart = "ButtonRestart";

	private const string LevelScoresView = "LevelScoresView";

	private const string ButtonFBConnect = "ButtonFBConnect";


	private dfPanel m_panel;
	private dfLabel m_labelName;
	private dfPanel m_panelScore;
	private dfPanel m_panelLastScore;
	private dfSprite m_spriteBonus;
	private dfSprite m_spriteBg;

	private dfPanel m_panelLevelScores;
	private dfButton m_buttonFBConnect;

	private dfButton m_buttonNext;
	private dfButton m_buttonMap;
	private dfButton m_buttonRestart;
	private dfButton m_buttonEdit;

	private bool m_isClosing;

	private int m_level;
	/// <summary>
	/// Set once a non-empty score list has been shown; while set, further score updates are ignored
	/// until the panel is hidden.
	/// </summary>
	private bool m_isScoreForLevelShown;

	private Vector2 m_startPosition;

    // Use this for initialization
	void Start () {

		m_panel = GetComponent<dfPanel>();
		// The panel starts fully transparent; DropIn sets opacity back to 1 when it is shown.
		m_panel.Opacity = 0.0f;
		m_labelName = m_panel.Find<dfLabel> (LabelName);
		m_panelScore = m_panel.Find<dfPanel> (PanelScore);
		m_panelLastScore = m_panel.Find<dfPanel> (PanelLastScore);

        m_buttonFBConnect = m_panel.Find<dfButton>(ButtonFBConnect);
		m_buttonFBConnect.Hide();
		
		
		m_panelLevelScores = m_panel.Find<dfPanel>(LevelScoresView);
		m_panelLevelScores.Hide();
		
		
        m_buttonNext = m_panel.Find<dfButton> (ButtonNext);
        m_buttonMap = m_panel.Find<dfButton> (ButtonMap);
        m_buttonRestart = m_panel.Find<dfButton>(ButtonRestart);
        m_buttonEdit = m_panel.Find<dfButton> (ButtonEdit);



        m_panel.Hide();
		m_buttonEdit.Hide();
		m_buttonRestart.Hide();
		
		m_buttonFBConnect.Click += new MouseEventHandler (OnFBConnectClick);
		
        m_buttonNext.Click += new MouseEventHandler (NextHandleClick);
        m_buttonMap.Click += new MouseEventHandler (MapHandleClick);
        m_buttonEdit.Click += new MouseEventHandler (EditHandleClick);
		m_buttonRestart.Click += new MouseEventHandler (RestartHandleClick);

		m_panel.IsVisibleChanged += new PropertyChangedEventHandler <bool> (HandleIsVisibleChanged);
		
		// Layout position captured before any DropIn moves the panel; DropIn tweens back to it.
		m_startPosition = m_panel.RelativePosition;

    }

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
        if (value){

			// Re-evaluated on every show, so the login button disappears once the player is logged
			// in.
			m_buttonFBConnect.IsVisible = !CommonSpace.instance.socialConnect.isLoggedIn;

			MenuController.instance.HideDialogs();
			
			DropIn();
			dfGUIManager.PushModal(m_panel);
            
            BoardData bd = CommonSpace.instance.gameController.boardData;
            Init(bd, CommonSpace.instance.gameController.levelNum, CommonSpace.instance.gameController.isTutorial);
        }
		else{
			// Clearing on hide lets the next show accept a fresh score list.
			m_isScoreForLevelShown = false;
		}
    }


	private void Init(BoardData bd, int levelNum, bool isTutorial){
		
		m_level = levelNum;
		
		m_labelName.Text = string.Format("LEVEL {0}" , m_level);
 
		// Both score panels get the same level and differ only in the flag passed to ShowScore.
		m_panelScore.GetComponent<DFPanelScore>().ShowScore (m_level, true);
		m_panelLastScore.GetComponent<DFPanelScore>().ShowScore (m_level, false);
		
		ShowHideButtons();
		
		// Requests the friends' scores for this level; results may arrive later through
		// UpdateLevelScoresView.
		m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
	}

	private void ShowHideButtons(){
		m_buttonRestart.IsVisible = Settings.isFullVersion;
        m_buttonEdit.IsVisible = Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit;
	}

    private void NextHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
    {
        if (m_isClosing){
            return;
        }

		if (MenuController.instance.fader.isTransition){
			return;
		}

		// The dialog starts hiding, fireworks stop, then the next board is chosen and started.
		Hide();
		CommonSpace.instance.gameController.StopFireworks();
		StartNextBoard();
    }

    private void MapHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
    {
        if (m_isClosing){
            return;
        }
        
		GoToMap();
    }

	private void RestartHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing){
			return;
		}
		
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		Hide();
		CommonSpace.instance.gameController.StopFireworks();
		RestartBoard();
	}

	private void EditHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
        if (m_isClosing){
            return;
        }

        Hide();
		CommonSpace.instance.gameController.StopFireworks();
		GoToEditor();
	}

  
    
	private void UpdatePositionY (float value, object obj)
	{
		dfControl uiObj = obj as dfControl;
		
		Vector2 posY = uiObj.RelativePosition;
		posY.y = value;
		uiObj.RelativePosition = posY;
	}
 
	/// <summary>
	/// The cast yields null for anything that is not a dfControl, and then nothing changes.
	/// </summary>
	private void UpdateObjectOpacity (float value, object obj)
	{
		dfControl uiObj = obj as dfControl;
		
		if (uiObj != null){
			uiObj.Opacity = value;
		}
	}
 
	private void FadeIn()
	{
		LeanTween.value(this.gameObject, UpdateOpacity, 0.0f, 1.0f, 0.5f);
	}
 
	/// <summary>
	/// Same drop as the loss dialog: from y = -Height down to m_startPosition over 1 s with a
	/// bounce.
	/// </summary>
	private void DropIn()
	{
		Vector2 startPos = new Vector2(m_startPosition.x, -m_panel.Height);
		
		m_panel.RelativePosition = startPos;
		m_panel.Opacity = 1.0f;
		
		LeanTween.value(this.gameObject, UpdatePosition, startPos, m_startPosition, 1.0f).setEase(LeanTweenType.easeOutBounce);
	}
 
 
	private void UpdatePosition (Vector3 pos)
	{
		m_panel.RelativePosition = pos;
	}

    //hide panel
    public void Hide()
    {
        // Ignores calls during the fade and while already hidden, so PopModal runs at most once
        // per show.
        if (m_isClosing || !m_panel.IsVisible){
            return;
        }

		CommonSpace.instance.gameController.gameEvents.ShowDialogBg (false);
        CommonSpace.instance.audioSound.Click();

		m_isClosing = true;

        // Stops a DropIn still in progress so it does not move the panel during the fade.
        LeanTween.cancel(this.gameObject);

        LeanTween.value(
            this.gameObject,
            UpdateOpacity,
            1.0f, 0.0f,
            0.5f
        )
        .setOnComplete(
            delegate(object x) {
                // Hiding raises HandleIsVisibleChanged with false, which clears
                // m_isScoreForLevelShown.
                m_panel.IsVisible = false;
                dfGUIManager.PopModal();
				m_isClosing = false;
            }
        );
	}
 
	private void UpdateOpacity (float value)
	{
		m_panel.Opacity = value;
	}
 
	private void StartNextBoard(){
		// In map games the next map level is parsed and loaded; otherwise menu data advances and
		// the board restarts.
		if (CommonSpace.instance.gameController.isMapGame){
			CommonSpace.instance.mapModel.ValidateCurrentBoard();
			
			GameType gameType;
			GameKind gameKind;
			
			MapModel mapModel = CommonSpace.instance.mapModel;
			int currentLevel = mapModel.GetCurrentLevelNum();
			string fullLevelName = mapModel.GetLevelFullName(currentLevel);
			// A null levelNum means the name did not parse, which is treated as the end of the
			// game: the map and its ending are shown.
			string levelNum = MapModel.ParseLevelFullName(fullLevelName, out gameType, out gameKind);
			
			if (levelNum != null){
				// The next level starts only with lives left or when it has a tutorial; otherwise
				// the map is shown.
				if (CommonSpace.instance.livesSystem.lives > 0 || mapModel.HasTutorial(fullLevelName)){
					// Editor mode loads boards from BoardDataFile, and play mode from
					// BoardDataAsset.
					BoardDataFile bdFile = CommonSpace.instance.mapModel.isEditorMode ? new BoardDataFile(gameType, gameKind) : new BoardDataAsset(gameType, gameKind);
					
					if (bdFile.LoadBoardData(levelNum)){
						GameData gameData = Settings.instance.GetGameData(true);
						gameData.levelNum = currentLevel;
						gameData.StartBoard(bdFile, bdFile.boardData, null);
						
						CommonSpace.instance.gameController.state = GameState.START;
					}
					else{
						// If loading fails, the level is recorded as passed (the stored value only
						// grows), the current board is validated again and the method recurses.
						// Recursion stops when a level loads, lives run out or the name no longer
						// parses.
						if (mapModel.isEditorMode){
							if (Backup.instance.passedEditLevel < currentLevel){
								Backup.instance.passedEditLevel = currentLevel;
							}
						}
						else if (Backup.instance.passedLevel < currentLevel){
							Backup.instance.passedLevel = currentLevel;
						}
						
						mapModel.ValidateCurrentBoard();
						StartNextBoard();
					}
				}
				else{
					MenuController.instance.ShowMap();
				}
			}
			else{
				//end of game
				MenuController.instance.ShowMap();
				MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>().ShowEnding();
			}
		}
		else{
			Settings.instance.GetMenuData ().StartNextBoard();
			CommonSpace.instance.gameController.state = GameState.START;
		}
	}
 
	private void RestartBoard(){
		CommonSpace.instance.gameController.DeleteSavedGame();
		CommonSpace.instance.gameController.state = GameState.START;
	}
 
	private void GoToEditor()
	{
		MenuController.instance.ShowEditor (true);
	}
	
	public void GoToMap(){
		if (m_isClosing){
			return;
		}
		
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		Hide();
		
		CommonSpace.instance.gameController.StopFireworks();
		MenuController.instance.fader.FadeOut (CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}
 
	private void OnFBConnectClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		// The click sound plays even when the request is then ignored; Login is called only when
		// the player is neither logged in nor already logging in.
		CommonSpace.instance.audioSound.Click();
		
		SocialConnect socialConnect = CommonSpace.instance.socialConnect;
		
		if (socialConnect.isLoggedIn){
			return;
		}
		if (socialConnect.isLoggingIn){
			return;
		}
		
		socialConnect.Login();
	}
 
	public void UpdateFriendsView(){
		// Refreshes only a visible panel with a known level that has not yet locked in a score
		// list.
		if (m_panel.IsVisible && m_level > 0 && !m_isScoreForLevelShown){
			m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
		}
	}
 
	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList){
		if (m_panelLevelScores == null || m_isScoreForLevelShown){
			return;
		}
		
		m_buttonFBConnect.IsVisible = !CommonSpace.instance.socialConnect.isLoggedIn;
		
		// A logged-in player with the panel visible gets the list; an empty list is shown without
		// locking, so a later non-empty list can replace it. Otherwise the scores panel is hidden.
		if (CommonSpace.instance.socialConnect.isLoggedIn && m_panel.IsVisible){
			if (scoreDataList.Count > 0){
				m_isScoreForLevelShown = true;
			}
			m_panelLevelScores.GetComponent<DFLevelScoresView>().UpdateView(level, scoreDataList);
		}
		else{
			m_panelLevelScores.GetComponent<DFLevelScoresView>().HidePanel();
		}
	}
}
