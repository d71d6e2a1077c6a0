/*
 * Drives the map screen's overlay UI. Start looks up the map controller, the map GUI and the child
 * panels by name, hides the dialog background, the exit window and the intro shield, and
 * subscribes to code-panel and visibility events. Clicks arrive through OnClick, which switches on
 * the clicked control's name and routes to play, the options menu, editor-mode toggles, intro and
 * ending, social login and gPlay actions. Password text and code-panel entries are compared
 * against fixed strings to unlock the full version, reset the map or replay the intro. The intro
 * and the ending share one paged text sequence that advances on clicks on the intro shield, and
 * m_isIntro keeps a second one from starting while one runs.
 */
using System;
using UnityEngine;
using Parse;

public class DFMapEvents : MonoBehaviour
{
    /// <summary>
    /// Names of child controls, used with Find or compared against the clicked control's name in
    /// OnClick; they must match the names in the panel hierarchy.
    /// </summary>
    const string PanelLives = "PanelLives";
    const string PanelPwd = "PanelPwd";
    const string TextboxPwd = "TextboxPwd";
    const string ButtonClosePwd = "ButtonClosePwd";
    const string PanelCode = "PanelCode";
    const string PanelEdit = "PanelEdit";
    const string ButtonEdit = "ButtonEdit";
    const string ButtonMap = "ButtonMap";
    const string ButtonEditableMap = "ButtonEditableMap";
    const string ButtonBuildMap = "ButtonBuildMap";
    const string ButtonPlayMap = "ButtonPlayMap";
    const string ButtonIntro = "ButtonIntro";
    const string ButtonEnding = "ButtonEnding";
    
    const string ButtonGPlay = "ButtonGPlay";
    const string ButtonAchievements = "ButtonAchievements";
    const string ButtonLiderboard = "ButtonLiderboard";
    
    const string LabelCycle = "LabelCycle";
    const string ButtonFB = "ButtonFB";
    const string ButtonPlay = "ButtonPlay";
    const string ButtonMenu = "ButtonMenu";
    const string PanelTutorText = "PanelTutorText";
    const string PanelIntroShield = "PanelIntroShield";
    
    const string DialogBg = "DialogBg";
    const string WindowExit = "WindowExit";
    
    MusicManager m_musicManager;
    MapController m_mapController;
    MapGUI m_mapGUI;
    
    /// <summary>
    /// Full name of the level picked in the checkpoint edit menu; it is stored as empty rather than
    /// null when no name is found.
    /// </summary>
    string m_levelName;
    
    dfPanel m_panel;
    
    dfPanel m_panelPwd;
    dfPanel m_panelCode;
    dfPanel m_panelEdit;
    dfPanel m_panelLives;
    DFPanelTutorText m_panelTutorText;
    dfPanel m_panelIntroShield;
    dfPanel m_windowExit;
    
    dfButton m_buttonGPlay;
    
    dfButton m_buttonPlay;
    
    dfLabel m_labelCycle;
    
    /// <summary>
    /// Set in StartIntro and cleared only when EndIntro's fade-out completes; while it is set,
    /// Play, ShowIntro and ShowEnding return without acting.
    /// </summary>
    bool m_isIntro = false;
    /// <summary>
    /// Marks the running sequence as the ending, which skips starting auto-rotation and skips the
    /// analytics calls in NextPage.
    /// </summary>
    bool m_isEnding = false;
    /// <summary>
    /// Pages of the running intro or ending, filled by ShowIntro or ShowEnding before StartIntro.
    /// </summary>
    String[] m_arrIntroText;
    /// <summary>
    /// Index of the page on screen; it starts at -1 so that the first NextPage shows page 0.
    /// </summary>
    int m_introPage;
    
    dfPanel m_dialogBg;
    
    void Start () 
    {
        // Both lookups expect an object tagged MapContainer with these components beneath it.
        m_mapController = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapController>();
        m_mapGUI = GameObject.FindWithTag("MapContainer").GetComponentInChildren<MapGUI>();
        // The map GUI starts disabled; ShowEditorMap enables it when editor mode is entered.
        m_mapGUI.enabled = false;
        
        m_panel = GetComponent<dfPanel>();
        
        //DialogBg
        m_dialogBg = m_panel.Find<dfPanel>(DialogBg);
        m_dialogBg.Hide();
        
        m_windowExit = m_panel.Find<dfPanel>(WindowExit);
        // The exit window receives the map controller so it can disable map input while it is
        // open.
        m_windowExit.GetComponent<DFWindowExit>().SetMapController(m_mapController);
        m_windowExit.Hide();
        
        m_panelLives = m_panel.Find<dfPanel>(PanelLives);
        
        m_panelPwd = m_panel.Find<dfPanel>(PanelPwd);
        m_panelCode = m_panel.Find<dfPanel>(PanelCode);
        m_panelEdit = m_panel.Find<dfPanel>(PanelEdit);
    
        m_buttonGPlay = m_panelEdit.Find<dfButton>(ButtonGPlay);
        
        m_labelCycle = m_panelEdit.Find<dfLabel>(LabelCycle);
    
        m_panelIntroShield = m_panel.Find<dfPanel>(PanelIntroShield);
        m_panelIntroShield.Hide();
        
        // The tutorial text starts empty and gets its first text from an intro page.
        m_panelTutorText = m_panel.Find<dfPanel>(PanelTutorText).GetComponent<DFPanelTutorText>();
        m_panelTutorText.SetTutorialText(string.Empty);
        
        UpdateToolbarEdit();
        
        m_panelCode.GetComponent<MapCode>().CodeChanged += new MapCode.CodeChangedEventHandler(OnCodeChanged);

        // Each time this panel becomes visible, the screen fades in through the menu controller's
        // fader.
        m_panel.IsVisibleChanged += new PropertyChangedEventHandler<bool>(HandleIsVisibleChanged);   
        
        // The intro plays automatically when the current level number is 1.
        if (CommonSpace.instance.mapModel.GetCurrentLevelNum() == 1)
		    ShowIntro();
        
        UpdateGPlayButton();   
    }
    
    private void HandleIsVisibleChanged(dfControl control, bool value) 
    {
        if (value)
            MenuController.instance.fader.FadeIn(null);
    }
    
    public void OnKeyEscape()
    {
        // Escape closes the innermost open layer first: the checkpoint edit menu, then the exit
        // window, then the intro shield. If none of these is open, it opens the exit window.
        if (m_mapGUI.m_isEditCheckPointMenu)
        {
            m_mapGUI.HideEditCheckPointMenu();
        }
        else if (m_windowExit.IsVisible)
        {
            m_windowExit.GetComponent<DFWindowExit>().OnKeyEscape();
        }
        else if (m_panelIntroShield.IsVisible)
        {
            // DoClick raises the shield's Click, which advances a page once StartIntro has
            // attached OnIntroShieldClick.
            m_panelIntroShield.DoClick();
        }
        else
        {
            ShowExitWindow();    
        }
    }
    
    public void ShowExitWindow()
    {
        m_windowExit.GetComponent<DFWindowExit>().Show();
    }
    
    void UpdateToolbarEdit()
    {
        // The edit toolbar is shown only in the full version. Example: in editor mode with
        // isEditorPlayMode false, ButtonBuildMap and ButtonEditableMap show and ButtonPlayMap and
        // ButtonMap hide. Outside editor mode, both build and play buttons hide and only ButtonMap
        // shows.
        m_panelEdit.IsVisible = Settings.isFullVersion;
        if (Settings.isFullVersion)
        {
            bool isEditorMode = m_mapController.isEditorMode;
                    
            m_panelEdit.Find<dfButton>(ButtonBuildMap).IsVisible = isEditorMode && !m_mapController.isEditorPlayMode;
            m_panelEdit.Find<dfButton>(ButtonPlayMap).IsVisible = isEditorMode && m_mapController.isEditorPlayMode;
            
            m_panelEdit.Find<dfButton>(ButtonMap).IsVisible = !isEditorMode;
            m_panelEdit.Find<dfButton>(ButtonEditableMap).IsVisible = isEditorMode;
        }
    }
    
    public void OnIsVisibleChanged(dfControl control, bool value)
    {
        // Refreshes the toolbar whenever this panel is shown, so it matches the current
        // full-version and editor state.
        if (value && control == m_panel)
        {
			UpdateToolbarEdit();
        }
    }
    
    public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // Dispatches on the name of the control that raised the click, so one handler serves many
        // buttons; unknown names do nothing.
        switch (mouseEvent.Source.name)
        {
		case ButtonPlay:
            Play();
            break;
        case ButtonMenu: 
            // The options dialog stays closed while the menu controller reports that dialogs are
            // not allowed.
            if (MenuController.instance.IsNotAllowDialog()) break;
            MenuController.instance.dfOptions.Show();
            break;
        case ButtonClosePwd:
            HidePwd();
            m_mapController.ResetState();
            break;
        case ButtonEdit:
            m_mapGUI.ClearLevelSelector();
            GoToMenu();
            break;
        case ButtonMap:
            // ButtonMap enters editor mode and ButtonEditableMap leaves it; the toolbar is
            // refreshed right after so the swapped buttons appear.
            ShowEditorMap(true);
			UpdateToolbarEdit();
            break;
        case ButtonEditableMap:
            ShowEditorMap(false);
			UpdateToolbarEdit();
            break;
        case ButtonBuildMap:
            // Build and play switch the controller's editor sub-mode, and the toolbar then shows
            // the button for the other sub-mode.
            m_mapController.isEditorPlayMode = true;
            UpdateToolbarEdit();
            break;
        case ButtonPlayMap:
            m_mapController.isEditorPlayMode = false;
            UpdateToolbarEdit();
            break;

        case ButtonIntro:
            ShowIntro();
            break;

        case ButtonEnding:
            ShowEnding();
            break;

        case ButtonFB:
            LoginFB();
            break;

        case ButtonGPlay:
            GPlayLogin();
            break;
        
        case ButtonAchievements:
            ShowAchievements();
            break;

        case ButtonLiderboard:
            ShowLiderboard();
            break;
        
        }
    }
    
    
     
    public void OnTextChanged(dfControl control, string text)
    {
        // Runs on every text change, so a password takes effect as soon as the typed text equals
        // it in full.
        if (control.name == TextboxPwd)
        {
            //Check password
            if (text == Settings.fullVersionPwd)
            {
                HidePwd();
                // Unlocks the full version, then refreshes the FPS label, the map state, the shown
                // map and the edit toolbar.
                Settings.isFullVersion = true;
				MenuController.instance.UpdateFPSLabel();
                m_mapController.ResetState();
                m_mapController.OnShowMap();
                UpdateToolbarEdit();
            }
            else if (text == Settings.resetMapPwd)
            {
                HidePwd();
                // Resets the shared map data, then fully redraws the map before resetting
                // controller state.
                CommonSpace.instance.ResetMap();
                m_mapController.FullUpdateMap();
                m_mapController.ResetState();
            }
            else if (text == Settings.introPwd)
            {
                HidePwd();
                m_mapController.ResetState();
                ShowIntro();
            }
        }
    }
    
    private void OnCodeChanged(MapCode mapCode, string code, bool isVisible)
    {
        // An empty code resets map state and brings back the lives panel only if the code panel is
        // no longer visible. Each fixed code below hides the code panel, performs its action and
        // brings back the lives panel.
        if (code == string.Empty)
        {
            m_mapController.ResetState();
            if (!isVisible)
            {
                m_panelLives.IsVisible = true;
            }
        }
        else if (code == "1414")
        {
            mapCode.Hide();
            
            // Same map reset as the reset password.
            CommonSpace.instance.ResetMap();
            m_mapController.FullUpdateMap();
            m_mapController.ResetState();
            
            m_panelLives.IsVisible = true;
        }
        else if (code == "314159")
        {
            mapCode.Hide();
            
            // Same full-version unlock steps as the full-version password.
            Settings.isFullVersion = true;
            MenuController.instance.UpdateFPSLabel();
            
            m_mapController.ResetState();
            m_mapController.OnShowMap();
            
            UpdateToolbarEdit();
            
            m_panelLives.IsVisible = true;
        }
        else if (code == "2718") 
        {
            mapCode.Hide();
            
            m_mapController.ResetState();
            
            m_panelLives.IsVisible = true;

            // Replays the intro, the same as the intro password.
            ShowIntro();
        }
    }
    

    //DialogBg
    public void ShowDialogBg(bool show)
    {
        // Cancelling first lets a show interrupt a running fade-out, so that fade's completion can
        // no longer hide the background. Both directions fade from the current opacity over 0.3 s.
        LeanTween.cancel(m_dialogBg.gameObject);
        if (show) 
        {
            m_dialogBg.Show();
            LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 1f, 0.3f).setOnUpdateParam(m_dialogBg);
        }
        else
        {
            // Hide is deferred to the end of the fade so the background stays visible while it
            // fades out.
            LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 0f, 0.3f).setOnUpdateParam(m_dialogBg).setOnComplete((x => {
                m_dialogBg.Hide();
            }));
        }
    }
    
    
    public DFLivesSystem dfLivesSystem
    {
        // Looked up on every access instead of being cached.
        get { return m_panelLives.GetComponent<DFLivesSystem>(); }
    }
    
    public bool ComponentUnderMouse 
    {
        get 
        {
            // It's not a model (dark layer), this means on popup or sidepanel
            return dfInputManager.ControlUnderMouse != null && !(dfInputManager.ControlUnderMouse is dfPanel);
        }
    }
    
    
    public void ShowPwd()
    {
        // The password and code panels replace each other, and the lives panel is hidden while
        // either is open. Focusing the textbox lets typing go straight in.
        m_panelPwd.IsVisible = true;
        m_panelPwd.Find<dfTextbox>(TextboxPwd).Focus();

        m_panelCode.IsVisible = false;
        m_panelLives.IsVisible = false;
    }
    
    
    public void ShowCode()
    {
        m_panelPwd.IsVisible = false;
        m_panelCode.IsVisible = true;

        m_panelLives.IsVisible = false;
    }
    
    
    public void ShowEditCheckPointMenu(int cycle, string checkPointName)
    {
        // Marks the checkpoint edit menu as open, which blocks GoToMenu and makes Escape close the
        // menu first.
        m_mapGUI.m_isEditCheckPointMenu = true;
        
        m_levelName = m_mapController.model.GetLevelFullName(cycle, checkPointName);
        if (m_levelName == null)
        {
            m_levelName = string.Empty;
        }
    }
    
    
    public void ShowCycle(int cycle, int count)
    {
        // Example: cycle 2 of 5 is shown as "2/5".
        m_labelCycle.Text = String.Format("{0}/{1}", cycle, count);
    }
    
    
    void Play()
    {
        // Play is ignored while the intro or ending runs.
        if (m_isIntro) return;
        m_mapController.PlayCurrent();
    }
    
    void HidePwd()
    {
        m_panelPwd.IsVisible = false;
        // Clearing the box means a reopened password panel starts empty; the lives panel comes
        // back in its place.
        m_panelPwd.Find<dfTextbox>(TextboxPwd).Text = string.Empty;
        m_panelLives.IsVisible = true;
    }


    void ClearLevelSelector()
    {
    }
    
    
    void GoToMenu()
    {
        // Returning to the main menu is blocked while the map GUI is enabled and the checkpoint
        // edit menu is open.
        if (m_mapGUI.enabled && m_mapGUI.m_isEditCheckPointMenu)
            return;
        
        MenuController.instance.ShowMainMenu();
    }
    
    void ShowEditorMap(bool isEditorMode)
    {
        // The GUI flag is set before the check, so the controller's mode stays unchanged only when
        // editor mode is entered with the checkpoint menu open; leaving editor mode always calls
        // UpdateMode(false).
        m_mapGUI.enabled = isEditorMode;
        
        if (m_mapGUI.enabled && m_mapGUI.m_isEditCheckPointMenu)
            return;
        
        m_mapController.UpdateMode(isEditorMode);
    }
    
    void HideEditCheckPointMenu()
    {
        // Closing the menu clears the flag and the stored level name, then lets the controller
        // leave its checkpoint menu.
        m_mapGUI.m_isEditCheckPointMenu = false;
        
        m_levelName = string.Empty;
        
        m_mapController.ExitCheckPointMenu();
    }
    
    
    void LoginFB()
    {
        SocialConnect socialConnect = CommonSpace.instance.socialConnect;
		print("1 LoginFB " + socialConnect.isLoggedIn);
        // When already logged in, the friends panel is shown directly; otherwise RequestShow is
        // called on it first.
        if (socialConnect.isLoggedIn)
        {
			MenuController.instance.dfFriends.GetComponent<DFFriends>().Show();
        }
        else 
        {
			print("2 LoginFB ");

            if (CommonSpace.instance.audioSound != null)
				CommonSpace.instance.audioSound.Click();
			
			MenuController.instance.dfFriends.GetComponent<DFFriends>().RequestShow();
			
			// A login already in progress is not started again, so repeated clicks don't start
			// parallel logins.
			if (socialConnect.isLoggingIn)
				return;

			print("3 LoginFB ");
			socialConnect.Login();
        }
    }
    
    
    public void ShowFBLoginError()
    {
        // Shown only while this panel exists and is visible. Cancelling restarts the flash if a
        // new error arrives mid-fade.
        if (m_panel == null || !m_panel.IsVisible) return;
        dfSprite spriteFBError = m_panel.Find<dfSprite>("SpriteFBError");
        LeanTween.cancel(spriteFBError.gameObject);
        spriteFBError.Opacity = 1f;
        spriteFBError.IsVisible = true;
        // Fades from 1 to 0 over 4 s with ease-in-expo, so the sprite stays close to fully opaque
        // for most of that time before it is hidden.
        LeanTween.value(spriteFBError.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 4f).setOnUpdateParam(spriteFBError).setOnComplete((x => {
            spriteFBError.IsVisible = false;
        })).setEase(LeanTweenType.easeInExpo);
    }
    
    
    void StartIntro()
    {
        // Only one sequence runs at a time; auto-rotation starts for the intro but not for the
        // ending.
        if (m_isIntro) return;
        m_isIntro = true;
        if (!m_isEnding) m_mapController.StartAutoRotation();
        
        m_panelTutorText.Init();
        
        LeanTween.cancel(m_panelIntroShield.gameObject);
        m_panelIntroShield.Opacity = 0f;
        m_panelIntroShield.Show();
        // The shield fades to 0.1 opacity over 0.5 s. Only when that fade completes is the first
        // page shown and the click handler attached, so clicks during the fade-in advance nothing.
        LeanTween.value(m_panelIntroShield.gameObject, Helper.DFUpdateOpacity, 0f, 0.1f, 0.5f).setOnUpdateParam(m_panelIntroShield).setOnComplete((x => {
            
            m_introPage = -1;
            NextPage();
            
            m_panelIntroShield.Click += OnIntroShieldClick;
        }));
    }
    
    void OnIntroShieldClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        // The tutorial panel advances its avatar and calls NextPage as the continuation.
        NextAvatar();
    }

    void  EndIntro()
    {
        m_panelTutorText.SetTutorialText(string.Empty);
        m_panelTutorText.InitAvatarWizard(false);
        LeanTween.cancel(m_panelIntroShield.gameObject);
        // m_isIntro stays true until this 0.5 s fade completes, so a new intro or ending can't
        // start while the shield is still fading out.
        LeanTween.value(m_panelIntroShield.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f).setOnUpdateParam(m_panelIntroShield).setOnComplete((x => {
            
            m_panelIntroShield.Hide();
            m_isIntro = false;
            m_isEnding = false;
            
            m_panelIntroShield.Click -= OnIntroShieldClick;
            if (!m_isEnding) m_mapController.EndAutoRotation();
        }));
    }
    
    void NextAvatar()
    {
        m_panelTutorText.NextAvatar(NextPage);
    }

    void NextPage()
    {
        // Pages that are empty after trailing whitespace is trimmed are skipped by recursion, and
        // running past the last page ends the sequence. Example: pages "Hi", "  \n", "Bye" show
        // "Hi"; the next call skips index 1 and shows "Bye"; the one after that calls EndIntro.
        m_introPage++;
        // The second-page analytics event fires only for the intro, never the ending, and only in
        // the player version.
        if (!m_isEnding && m_introPage == 1 && Settings.isPlayerVersion) CommonSpace.instance.backOffice.GameAnaliticsFirstIntroPage2();

        if (m_introPage < m_arrIntroText.Length)
        {
            string strTutor = m_arrIntroText[m_introPage].TrimEnd(' ', '\n','\r','\t');
            if (strTutor.Length == 0)
            {
                NextPage();
            }
            else
            {
                m_panelTutorText.SetTutorialText(strTutor);
                m_panelTutorText.UpdateWizardAvatarPosition();
            }
        }
        else
        {
            EndIntro();
            // m_isEnding is still set at this point because EndIntro clears it only after its
            // fade, so finishing the ending skips this analytics call.
            if (!m_isEnding && Settings.isPlayerVersion) CommonSpace.instance.backOffice.GameAnaliticsFirstPassIntro();
        }
    }
    
    public void ShowIntro()
    {
        if (m_isIntro) return;
        
        m_arrIntroText = null;
        
        BoardDataFile boardData = null;
        // In the full version the text comes from the file-based board data. If that returns null,
        // or outside the full version, the asset-based one is used instead.
        if (Settings.isFullVersion)
        {   
            boardData = new BoardDataFile(GameType.Shapes, GameKind.Survival);
            m_arrIntroText = boardData.LoadMapIntro();
        }
        
        if (m_arrIntroText == null)
        {
            // BoardDataAsset is assignable to a BoardDataFile variable, so it offers the same
            // loaders.
            boardData = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
            m_arrIntroText = boardData.LoadMapIntro();
        }
        
        // With no pages loaded, no intro starts.
        if (m_arrIntroText == null || m_arrIntroText.Length <= 0) return;
        
        StartIntro();
    }
    
    public void ShowEnding()
    {
        // Same loading and fallback as ShowIntro but for the ending text; m_isEnding is set only
        // when there is text to show.
        if (m_isIntro) return;
        
        m_arrIntroText = null;
        
        BoardDataFile boardData = null;
        if (Settings.isFullVersion)
        {   
            boardData = new BoardDataFile(GameType.Shapes, GameKind.Survival);
            m_arrIntroText = boardData.LoadMapEnding();
        }
        
        if (m_arrIntroText == null)
        {
            boardData = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
            m_arrIntroText = boardData.LoadMapEnding();
        }
        
        if (m_arrIntroText == null || m_arrIntroText.Length <= 0) return;
        
        m_isEnding = true;
        StartIntro();
    }
    
    void UpdateGPlayButton()
    {
        // The gPlay button label is not updated in the player version; otherwise it shows the
        // action a click will take.
        if (Settings.isPlayerVersion) return;

        m_buttonGPlay.Text = CommonSpace.instance.gPlay.isLoggedIn ? "LOGOUT" : "LOGIN";
    }
    
    void GPlayLogin()
    {
        if (Settings.isPlayerVersion) return;
        
        if (CommonSpace.instance.gPlay.isLoggedIn)
        {
            CommonSpace.instance.gPlay.LogOut();
            UpdateGPlayButton();
        }
        else
            CommonSpace.instance.gPlay.LogIn(false, () => { UpdateGPlayButton(); });
        
        
    }
    
    void ShowAchievements()
    {
        // Does nothing in the player version.
        if (Settings.isPlayerVersion) return;

        CommonSpace.instance.gPlay.AchievementUI();
    }
    
    void ShowLiderboard()
    {
        // Does nothing in the player version.
        if (Settings.isPlayerVersion) return;

        CommonSpace.instance.gPlay.LiderboardUI();
    }
}
