/*
 * Draws the map screen's GUI overlay and handles Escape, both for closing the checkpoint edit menu
 * and for quitting. Start fetches the MapController, initialises screen settings and the music
 * source, and then Init precomputes layout rects. Of these rects, a subset is converted to mouse
 * coordinates for IsControlsUnderMouse. OnGUI draws only the checkpoint menu, which is a small
 * state machine over m_isSet, m_isInsert and m_isDelete: the main menu sets one flag, the
 * following frames draw the level selector or the delete confirmation, and a successful model edit
 * rebuilds the map and hides the menu. Level lists for each game type and kind are read lazily
 * from BoardDataFile and cached until ClearLevelSelector resets them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapGUI : MonoBehaviour
{
    public GUISkin mapGuiSkin;

    public Texture musicTexture;
    public Texture noMusicTexture;

    public Texture soundTexture;
    public Texture noSoundTexture;
    
    public Texture quitTexture;

    public Texture buildTexture;
    public Texture playTexture;

    public Texture editTexture;

    public Texture mapTexture;
    public Texture mapEditTexture;

    AudioSource m_musicAudio;

    Rect m_toolbarRect;

    Rect m_editButton2Rect;
    Rect m_editButton3Rect;

    IList<Rect> m_rects;

    MapController m_mapController;

    /// <summary>
    /// Holds the time of the last Escape press that closed no menu; float.MinValue keeps the first
    /// press from ever counting as a double press.
    /// </summary>
    float m_backTime = float.MinValue;

    /// <summary>
    /// While true, OnGUI draws the checkpoint menu, and GoToMenu and ShowEditorMap ignore clicks.
    /// </summary>
    public bool m_isEditCheckPointMenu = false;
    string m_checkPointName = string.Empty;
    string m_levelName = string.Empty;
    /// <summary>
    /// These three flags choose the submenu. Set and Insert both show the level selector, and
    /// SetOrInsert checks m_isSet first.
    /// </summary>
    bool m_isDelete = false;
    bool m_isSet = false;
    bool m_isInsert = false;

    /// <summary>
    /// Each flag marks that its section's lists were read; ClearLevelSelector clears them so the
    /// next expand reads the files again.
    /// </summary>
    bool m_isLSinitialized = false;
    bool m_isLTinitialized = false;
    bool m_isLPinitialized = false;
    bool m_isSSinitialized = false;
    bool m_isSTinitialized = false;
    bool m_isSPinitialized = false;
    bool m_isSFinitialized = false;

    /// <summary>
    /// Each list stays null until its section is first expanded; DrawSectionList draws nothing for
    /// null.
    /// </summary>
    IList<string> m_LSlevels = null;
    IList<string> m_LTlevels = null;
    IList<string> m_LPlevels = null;
    IList<string> m_SSlevels = null;
    IList<string> m_STlevels = null;
    IList<string> m_SPlevels = null;
    IList<string> m_SFlevels = null;

    /// <summary>
    /// These sets are filled together with the matching level lists and mark which full names have
    /// a tutorial.
    /// </summary>
    HashSet<string> m_LStutorials = null;
    HashSet<string> m_LTtutorials = null;
    HashSet<string> m_LPtutorials = null;
    HashSet<string> m_SStutorials = null;
    HashSet<string> m_STtutorials = null;
    HashSet<string> m_SPtutorials = null;
    HashSet<string> m_SFtutorials = null;

    Vector2 m_sectionScrollPosition;

    /// <summary>
    /// Holds the expanded state of the seven selector sections, in the order LS, LT, LP, SS, ST,
    /// SP, SF.
    /// </summary>
    bool[] m_sections = new bool[7];
    string m_pwd = string.Empty;
    string m_code = string.Empty;

    bool m_showPwd = false;
    bool m_showCode = false;

    /// <summary>
    /// ScreenSettings.Init must run before Init, because Init reads its width, height and factor.
    /// </summary>
    void Start()
    {
        m_mapController = GetComponent<MapController>();
        ScreenSettings.instance.Init();
        InitAudio();
        Init();
    }

    void Update()
    {
        // If the checkpoint menu is open, Escape closes it and disarms the double press. Otherwise
        // two presses within 0.5 s quit: presses at 10.0 and 10.3 s quit, while presses at 10.0
        // and 10.6 s only re-arm the timer.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            if(m_isEditCheckPointMenu)
            {
                HideEditCheckPointMenu();
                m_backTime = float.MinValue;
            }
            else
            if(Time.time - m_backTime < 0.5f)
            {
                Quit();
            }
            else
            {
                m_backTime = Time.time;
            }
        }
    }

    void OnGUI()
    {
        // The matrix is set on every OnGUI call so that rects given in ScreenSettings units scale
        // to the real screen.
        ScreenSettings.instance.SetGuiMatrix();
        GUI.skin = mapGuiSkin;

        DrawEditCheckPointMenu();
    }

    void Quit()
    {
        MenuController.instance.Quit();
    }

    /// <summary>
    /// ShowPwd and ShowCode are mutually exclusive; each one turns the other prompt off.
    /// </summary>
    public void ShowPwd()
    {
        m_showPwd = true;
        m_showCode = false;
    }

    public void ShowCode()
    {
        m_showPwd = false;
        m_showCode = true;
    }

    /// <summary>
    /// Naming and focusing the field every frame sends keystrokes straight into it. When a change
    /// makes the text equal Settings.fullVersionPwd, the full version is enabled and the map is
    /// shown again. When it equals Settings.resetMapPwd, the map is reset and rebuilt. Each match,
    /// like Cancel, clears the text and closes the prompt.
    /// </summary>
    void DrawPwd()
    {
        GUILayout.BeginHorizontal();

        GUI.SetNextControlName("field");
        m_pwd = GUILayout.PasswordField(m_pwd, '*', GUILayout.Width(200f));
        GUI.FocusControl("field");

        if(GUI.changed && m_pwd == Settings.fullVersionPwd)
        {
            m_pwd = string.Empty;
            m_showPwd = false;
            Settings.isFullVersion = true;
            MenuController.instance.UpdateFPSLabel();
            m_mapController.ResetState();
            m_mapController.OnShowMap();
        }

        if(GUI.changed && m_pwd == Settings.resetMapPwd)
        {
            m_pwd = string.Empty;
            m_showPwd = false;
            CommonSpace.instance.ResetMap();
            m_mapController.FullUpdateMap();
            m_mapController.ResetState();
        }

        if(GUILayout.Button("Cancel"))
        {
            m_pwd = string.Empty;
            m_showPwd = false;
            m_mapController.ResetState();
        }

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// SelectionGrid gets -1 on every frame, so it returns a button index only in the frame of a
    /// click. Index 11 (X) clears the code and closes the keypad, and 10 (C) only clears it. The
    /// digits 0 to 9 are appended, and after each digit the accumulated code is compared with two
    /// fixed sequences. Digits that match neither keep accumulating until C or X clears them.
    /// </summary>
    void DrawCode()
    {
        int n = GUILayout.SelectionGrid(-1, new string[] { "   0", "   1", "   2", "   3", "   4", "   5",
                                                         "   6", "   7", "   8", "   9", "   C", "   X" }, 4);
        if(GUI.changed && n >= 0)
        {
            if(n == 11)
            {
                m_code = string.Empty;
                m_showCode = false;
                m_mapController.ResetState();
            }
            else
            if(n == 10)
            {
                m_code = string.Empty;
                m_mapController.ResetState();
            }
            else
            {
                m_code += n.ToString();
                if(m_code == "1414")
                {
                    m_code = string.Empty;
                    m_showCode = false;
                    CommonSpace.instance.ResetMap();
                    m_mapController.FullUpdateMap();
                    m_mapController.ResetState();
                }
                else
                if(m_code == "314159")
                {
                    m_code = string.Empty;
                    m_showCode = false;
                    Settings.isFullVersion = true;
                    MenuController.instance.UpdateFPSLabel();
                    m_mapController.ResetState();
                    m_mapController.OnShowMap();
                }
            }
        }
    }

    /// <summary>
    /// Needs an object tagged AudioMusic that carries an AudioSource; DrawToolbar reads and toggles
    /// it.
    /// </summary>
    void InitAudio()
    {
        m_musicAudio = GameObject.FindWithTag("AudioMusic").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Rects are in ScreenSettings units: the toolbar is a 50-high strip along the bottom, and the
    /// edit-button columns are 50 wide at the top right, 105 high for two buttons and 160 for
    /// three. Only the toolbar and the three-button rect are registered for hit testing.
    /// </summary>
    void Init()
    {
        float s = 50f;
        float b = 0f;
        m_toolbarRect = new Rect(b, ScreenSettings.height - s,
                                    ScreenSettings.width - b * 2f, s);

        float s2 = 50f;
        s = 105f;
        m_editButton2Rect = new Rect(ScreenSettings.width - b - s2, b, s2, s);
        s = 160f;
        m_editButton3Rect = new Rect(ScreenSettings.width - b - s2, b, s2, s);

        m_rects = new List<Rect>();
        m_rects.Add(GUItoMouseRect(m_toolbarRect));
        m_rects.Add(GUItoMouseRect(m_editButton3Rect));
    }

    /// <summary>
    /// GUI y grows downward from the top, while Input.mousePosition y grows upward from the bottom,
    /// so y is flipped and then everything is scaled by factor. For example, with height 800 and
    /// factor 1.5, the toolbar (0, 750, w, 50) becomes y = (800 - 750 - 50) * 1.5 = 0 and height
    /// 75.
    /// </summary>
    Rect GUItoMouseRect(Rect r)
    {
        float f = ScreenSettings.instance.factor;
        return new Rect(r.x * f, (ScreenSettings.height - r.y - r.height) * f,
                        r.width * f, r.height * f);
    }

    /// <summary>
    /// Tests against the rects computed once in Init, so it returns true when the mouse is over the
    /// toolbar or the edit column.
    /// </summary>
    public bool IsControlsUnderMouse()
    {
        foreach (Rect r in m_rects)
        {
            if(r.Contains(Input.mousePosition))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A null level name is normalised to empty, which the menu treats as an unassigned checkpoint
    /// that offers only Delete and Set.
    /// </summary>
    public void ShowEditCheckPointMenu(int cycle, string checkPointName)
    {
        m_isEditCheckPointMenu = true;
        m_checkPointName = checkPointName;
        m_levelName = m_mapController.model.GetLevelFullName(cycle, checkPointName);
        if(m_levelName == null)
            m_levelName = string.Empty;
    }

    /// <summary>
    /// Clears every submenu flag so the next open starts at the main menu, then tells the
    /// controller the menu has closed.
    /// </summary>
    public void HideEditCheckPointMenu()
    {
        m_isEditCheckPointMenu = false;
        m_checkPointName = string.Empty;
        m_levelName = string.Empty;
        m_isSet = false;
        m_isInsert = false;
        m_isDelete = false;

        m_mapController.ExitCheckPointMenu();
    }

    /// <summary>
    /// Only the flags are cleared; the cached lists are replaced when each section is next
    /// expanded.
    /// </summary>
    public void ClearLevelSelector()
    {
        m_isLSinitialized = false;
        m_isLTinitialized = false;
        m_isLPinitialized = false;
        m_isSSinitialized = false;
        m_isSTinitialized = false;
        m_isSPinitialized = false;
        m_isSFinitialized = false;
    }

    void UpdateCheckPoints()
    {
        m_mapController.FullUpdateMap();
    }

    /// <summary>
    /// Editor mode adds a third button, so it uses the taller rect.
    /// </summary>
    void DrawEditButtons()
    {
        bool isEditor = m_mapController.isEditorMode;
        
        GUILayout.BeginArea(isEditor ? m_editButton3Rect : m_editButton2Rect, mapGuiSkin.box);
        GUILayout.BeginVertical();

        if(GUILayout.Button(editTexture))
        {
            ClearLevelSelector();
            GoToMenu();
        }

        // Switches between the normal and editor map, or does nothing while the checkpoint menu is
        // open.
        if(GUILayout.Button(isEditor ? mapEditTexture : mapTexture))
            ShowEditorMap(!isEditor);

        if(isEditor)
        {
            if(GUILayout.Button(m_mapController.isEditorPlayMode ? playTexture : buildTexture))
                m_mapController.isEditorPlayMode = !m_mapController.isEditorPlayMode;
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    void DrawToolbar()
    {
        GUILayout.BeginArea(m_toolbarRect, mapGuiSkin.box);
        GUILayout.BeginHorizontal();
        
        // Each button shows the current state; a click flips it and stores the new setting in
        // Backup.
        if(m_musicAudio.isPlaying)
        {
            if(GUILayout.Button(musicTexture))
            {
                m_musicAudio.Pause();
                Backup.instance.music = false;
            }
        }
        else
        {
            if(GUILayout.Button(noMusicTexture))
            {
                m_musicAudio.Play();
                Backup.instance.music = true;
            }
        }

        if(CommonSpace.instance.isSoundMuted)
        {
            if(GUILayout.Button(noSoundTexture))
            {
                CommonSpace.instance.isSoundMuted = false;
                Backup.instance.sound = true;
            }
        }
        else
        {
            if(GUILayout.Button(soundTexture))
            {
                CommonSpace.instance.isSoundMuted = true;
                Backup.instance.sound = false;
            }
        }

        // The flexible space pushes the quit button to the far end of the toolbar.
        GUILayout.FlexibleSpace();

        if(GUILayout.Button(quitTexture))
            Quit();

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    void GoToMenu()
    {
        if(m_isEditCheckPointMenu)
            return;

        MenuController.instance.ShowMainMenu();
    }

    void ShowEditorMap(bool isEditorMode)
    {
        if(m_isEditCheckPointMenu)
            return;

        m_mapController.UpdateMode(isEditorMode);
    }

    void DrawEditCheckPointMenu()
    {
        if(!m_isEditCheckPointMenu)
            return;

        if(m_isSet || m_isInsert)
            DrawLevelSelector();
        else
        if(m_isDelete)
            DrawConfirmation();
        else
        {
            // Width is at least 150 and grows to the label's maximum width for a long level name.
            // Height is 50 per row: 8 rows with a level assigned (400) and 5 rows without one
            // (250).
            float w = 150f;
            if(m_levelName.Length > 0)
            {
                float min, max;
                GUI.skin.label.CalcMinMaxWidth(new GUIContent(m_levelName), out min, out max);
                w = Mathf.Max(w, max);
            }

            float lh = 50f;
            float h = lh * (m_levelName.Length > 0 ? 8 : 5);
            GUILayout.BeginArea(new Rect((ScreenSettings.width - w) * 0.5f,
                                            (ScreenSettings.height - h) * 0.5f,
                                            w, h),
                                        GUI.skin.box);
            GUILayout.Label(m_checkPointName + ":");
            GUILayout.Label(m_levelName);

            if(m_levelName.Length > 0)
            {
                if(GUILayout.Button("Play"))
                {
                    // The level number comes from the checkpoint's cycle and name. If Play returns
                    // false, the menu stays open.
                    int num = CommonSpace.instance.mapModel.GetLevelNum(m_mapController.GetCheckPointCycle(m_checkPointName), m_checkPointName, true);
                    if(m_mapController.Play(num))
                    {
                        ClearLevelSelector();
                        HideEditCheckPointMenu();
                    }
                }

                if(GUILayout.Button("Delete"))
                    m_isDelete = true;

                if(GUILayout.Button("Replace"))
                    m_isSet = true;

                if(GUILayout.Button("Insert"))
                    m_isInsert = true;
            }
            else
            {
                if(GUILayout.Button("Delete"))
                    m_isDelete = true;

                if(GUILayout.Button("Set"))
                    m_isSet = true;
            }

            if(GUILayout.Button("Cancel"))
                HideEditCheckPointMenu();

            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// OK does not check Delete's result; it rebuilds the map and closes the menu either way.
    /// Cancel only clears m_isDelete, which returns to the main checkpoint menu.
    /// </summary>
    void DrawConfirmation()
    {
        float w = 300f;
        float h = 200f;
        float b = 120;
        GUILayout.BeginArea(new Rect((ScreenSettings.width - w) * 0.5f,
                                        (ScreenSettings.height - h) * 0.5f,
                                        w, h),
                                    GUI.skin.box);
        GUILayout.FlexibleSpace();

        GUILayout.Label("Delete " + m_levelName + "?");

        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();

        if(GUILayout.Button("OK", GUILayout.Width(b)))
        {
            m_mapController.model.Delete(m_levelName);
            m_isDelete = false;
            UpdateCheckPoints();
            HideEditCheckPointMenu();
        }

        GUILayout.FlexibleSpace();

        if(GUILayout.Button("Cancel", GUILayout.Width(b)))
            m_isDelete = false;

        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Each of the seven sections reads its lists on first expand. After an expanded section is
    /// drawn, any GUI.changed this frame (a toggle or a level pick) closes the scroll view and area
    /// and returns, which keeps Begin and End balanced and skips the remaining sections, the legend
    /// and Cancel for that frame.
    /// </summary>
    void DrawLevelSelector()
    {
        float w = 400f;
        float h = 650f;
        GUILayout.BeginArea(new Rect((ScreenSettings.width - w) * 0.5f,
                                        (ScreenSettings.height - h) * 0.5f,
                                        w, h),
                                    GUI.skin.box);
        GUILayout.Label((m_isSet ? "SET: " : m_isInsert ? "INSERT: " : string.Empty) + m_checkPointName + ": " + m_levelName);

        m_sectionScrollPosition = GUILayout.BeginScrollView(m_sectionScrollPosition);

        m_sections[0] = GUILayout.Toggle(m_sections[0], "Lines Survival");
        if(m_sections[0])
        {
            if(!m_isLSinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Survival);
                m_LSlevels = f.GetSavedLevelFullNames();
                m_LStutorials = f.GetSavedTutorialFullNamesSet();
                m_isLSinitialized = true;
            }

            DrawSectionList(m_LSlevels, m_LStutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[1] = GUILayout.Toggle(m_sections[1], "Lines Terminator");
        if(m_sections[1])
        {
            if(!m_isLTinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Terminator);
                m_LTlevels = f.GetSavedLevelFullNames();
                m_LTtutorials = f.GetSavedTutorialFullNamesSet();
                m_isLTinitialized = true;
            }

            DrawSectionList(m_LTlevels, m_LTtutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[2] = GUILayout.Toggle(m_sections[2], "Lines Plates");
        if(m_sections[2])
        {
            if(!m_isLPinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Lines, GameKind.Plates);
                m_LPlevels = f.GetSavedLevelFullNames();
                m_LPtutorials = f.GetSavedTutorialFullNamesSet();
                m_isLPinitialized = true;
            }

            DrawSectionList(m_LPlevels, m_LPtutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[3] = GUILayout.Toggle(m_sections[3], "Shapes Survival");
        if(m_sections[3])
        {
            if(!m_isSSinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Survival);
                m_SSlevels = f.GetSavedLevelFullNames();
                m_SStutorials = f.GetSavedTutorialFullNamesSet();
                m_isSSinitialized = true;
            }

            DrawSectionList(m_SSlevels, m_SStutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[4] = GUILayout.Toggle(m_sections[4], "Shapes Terminator");
        if(m_sections[4])
        {
            if(!m_isSTinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Terminator);
                m_STlevels = f.GetSavedLevelFullNames();
                m_STtutorials = f.GetSavedTutorialFullNamesSet();
                m_isSTinitialized = true;
            }

            DrawSectionList(m_STlevels, m_STtutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[5] = GUILayout.Toggle(m_sections[5], "Shapes Plates");
        if(m_sections[5])
        {
            if(!m_isSPinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Plates);
                m_SPlevels = f.GetSavedLevelFullNames();
                m_SPtutorials = f.GetSavedTutorialFullNamesSet();
                m_isSPinitialized = true;
            }

            DrawSectionList(m_SPlevels, m_SPtutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        m_sections[6] = GUILayout.Toggle(m_sections[6], "Shapes Figures");
        if(m_sections[6])
        {
            if(!m_isSFinitialized)
            {
                BoardDataFile f = new BoardDataFile(GameType.Shapes, GameKind.Figures);
                m_SFlevels = f.GetSavedLevelFullNames();
                m_SFtutorials = f.GetSavedTutorialFullNamesSet();
                m_isSFinitialized = true;
            }

            DrawSectionList(m_SFlevels, m_SFtutorials);
            if(GUI.changed)
            {
                GUILayout.EndScrollView();
                GUILayout.EndArea();
                return;
            }
        }

        // This point is reached only when no expanded section reported a change.
        GUILayout.EndScrollView();

        GUILayout.Space(10f);

        GUILayout.Label("~ - already on map; <T> - Tutorial");

        if(GUILayout.Button("Cancel"))
        {
            m_isSet = false;
            m_isInsert = false;
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// A null list (a section never read) draws nothing. tutorNames is assumed non-null whenever
    /// lst is, because both are filled together. Each entry gets "~ " if it is already in the play
    /// list and "&lt;T&gt; " if it has a tutorial.
    /// </summary>
    void DrawSectionList(IList<string> lst, HashSet<string> tutorNames)
    {
        if(lst == null)
            return;

        MapModel m = m_mapController.model;
        // Buttons are left-aligned for the list, and centred alignment is restored on both the
        // break path and the normal exit, because the skin is shared by later controls.
        GUI.skin.button.alignment = TextAnchor.MiddleLeft;
        foreach (string s in lst)
        {
            string tut = tutorNames.Contains(s) ? "<T> " : string.Empty;
            string used = m.IsLevelInPlayList(s) ? "~ " : string.Empty;
            if(GUILayout.Button(used + tut + s))
            {
                // On success the menu is closed and the map rebuilt; break stops drawing further
                // entries this frame.
                if(SetOrInsert(s))
                {
                    m_isSet = false;
                    m_isInsert = false;
                    UpdateCheckPoints();
                    HideEditCheckPointMenu();
                    GUI.skin.button.alignment = TextAnchor.MiddleCenter;
                    break;
                }
            }
        }
        GUI.skin.button.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// Set takes precedence over Insert, with m_levelName as the checkpoint's current level. On
    /// failure the flags stay set, so the selector remains open.
    /// </summary>
    bool SetOrInsert(string newLevelName)
    {
        bool isSuccessful = false;

        if(m_isSet)
            isSuccessful = m_mapController.model.Set(m_levelName, newLevelName);
        else
        if(m_isInsert)
            isSuccessful = m_mapController.model.Insert(m_levelName, newLevelName);

        if(isSuccessful)
        {
            m_isSet = false;
            m_isInsert = false;
        }
        
        return isSuccessful;
    }
}
