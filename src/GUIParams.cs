/*
 * Draws an immediate-mode editor panel for the board parameters held by the EditorController on
 * the same GameObject, and writes each change back on every GUI pass through setter delegates or
 * fields passed by ref. OnGUI walks one running Rect down the screen through collapsible sections,
 * and each Draw helper moves that Rect down by a row height plus margin before drawing, so the
 * order of calls sets the layout. Update adds drag-to-scroll over the left label strip. At the end
 * of each OnGUI pass the scroll view's content height is set to the measured height. Start must
 * run Init before OnGUI, because the rects and name arrays come from Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIParams : MonoBehaviour {
    public GUISkin guiSkin;
    public Texture addTexture;
    public Texture editTexture;
    public Texture deleteTexture;
    public Texture okTexture;
    public Texture cancelTexture;
    /// <summary>
    /// Set in Start from a component on the same GameObject; OnGUI reads boardData from it and
    /// returns early while that is null.
    /// </summary>
    private EditorController m_editorController;
    private Vector2 m_scrollPosition = Vector2.zero;
    /// <summary>
    /// Column rects for a single row, in the row group's local space: label 0–130, "-" button
    /// 135–170, slider 175–355, "+" button 360–395, value text 400–450.
    /// </summary>
    private Rect m_labelRect;
    private Rect m_ButtonDecRect;
    private Rect m_textRect;
    private Rect m_ButtonIncRect;
    private Rect m_text2Rect;
    private Rect m_groupRect;
    private Rect m_scrollRect;
    private Rect m_scrollInnerRect;
    private GUIStyle m_titleStyle;
    private GUIStyle m_titleToggleStyle;
    private Rect m_titleRect;
    /// <summary>
    /// m_margin is the gap between rows and m_h is the height of one row, both in GUI units before
    /// the screen scale is applied.
    /// </summary>
    private float m_margin = 8f;
    private float m_h = 35f;

    /// <summary>
    /// Mouse position and scroll position saved at the moment of the press; later drag offsets are
    /// measured from them.
    /// </summary>
    private Vector3 m_startPos;
    private Vector2 m_startScrollPosition;

    private bool m_startDrag = false;
    /// <summary>
    /// Screen-pixel x limit: a drag scrolls only when it starts left of the label column's right
    /// edge, so slider drags do not scroll the panel.
    /// </summary>
    private float m_maxScrollMouseX;

    /// <summary>
    /// One expanded flag per collapsible section, indexed by sectionIndex in OnGUI, which uses
    /// indices 0 to 5. All flags start false, so every section starts collapsed.
    /// </summary>
    private bool[] m_sectionExpanded = new bool[7];
    /// <summary>
    /// Parallel collections: entry i of each names array labels entry i of its type list, so a
    /// selection-grid index can be mapped straight back to a value.
    /// </summary>
    private IList<ArtefactType> m_monsterTypes;
    private string[] m_monsterTypeNames;
    private IList<VisualTheme> m_visualThemes;
    private string[] m_visualThemeNames;
    /// <summary>
    /// -1 means no selection yet. The theme index is filled in from the current parameters the
    /// first time its grid is drawn.
    /// </summary>
    private int m_selectedMonsterType = -1;
    private int m_selectedVisualTheme = -1;

    private void Start() {
        m_editorController = GetComponent<EditorController>();
        Init();
    }

    private void Update() {
        // The press branch comes first, so the drag branch does not run in the frame the button
        // goes down.
        if (Input.GetMouseButtonDown(0) && Input.mousePosition.x < m_maxScrollMouseX) {
            m_startPos = Input.mousePosition;
            m_startScrollPosition = m_scrollPosition;
        }
        else if (Input.GetMouseButton(0) && Input.mousePosition.x < m_maxScrollMouseX) {
            Vector3 p = Input.mousePosition;
            // A 4-pixel dead zone keeps a tap or click from scrolling. Screen y grows upward, so
            // dragging up raises the scroll y and moves the content up. Dividing by factor turns
            // screen pixels into scaled GUI units: with factor 2, a 100-pixel drag moves the
            // scroll by 50.
            if (Mathf.Abs(m_startPos.y - p.y) > 4f) {
                m_startDrag = true;
                m_scrollPosition.y = m_startScrollPosition.y + (p.y - m_startPos.y) / ScreenSettings.instance.factor;
            }
        }
        else if (Input.GetMouseButtonUp(0)) {
            if (m_startDrag) {
                m_startDrag = false;
            }
        }
    }

    private void Init() {
        // Each rect is one row tall (m_h) and relative to a row group; the groups themselves move
        // down the panel.
        m_labelRect = new Rect(0, 0, 130, m_h);
        m_ButtonDecRect = new Rect(135, 0, 35, m_h);
        m_textRect = new Rect(175, 0, 180, m_h);
        m_ButtonIncRect = new Rect(175 + 185, 0, 35, m_h);
        m_text2Rect = new Rect(175 + 185 + 40, 0, 50, m_h);
        // Starting row: inset by the margin on the left and top, and as wide as the screen minus
        // both margins. OnGUI copies it each pass and moves only the copy.
        m_groupRect = new Rect(m_margin, m_margin, ScreenSettings.width - m_margin * 2, m_h);
        m_scrollRect = new Rect(0, 0, ScreenSettings.width, ScreenSettings.height);
        // The content rect is 20 units narrower than the view, so no horizontal scrolling is
        // needed. Its height is replaced at the end of each OnGUI pass.
        m_scrollInnerRect = new Rect(0, 0, ScreenSettings.width - 20, ScreenSettings.height);
        m_titleRect = new Rect(0, 0, 400, m_h);

        // Right edge of the label column converted to screen pixels. For example, (8 + 130) ×
        // factor 2 gives 276 pixels.
        m_maxScrollMouseX = (m_groupRect.x + m_labelRect.width) * ScreenSettings.instance.factor;

        m_monsterTypes = ArtefactModel.GetMonsters();
        m_monsterTypeNames = new string[m_monsterTypes.Count];
        for (int i = 0; i < m_monsterTypeNames.Length; i++) {
            ArtefactType type = m_monsterTypes[i];
            m_monsterTypeNames[i] = type.ToString();
        }
        // Enum.GetValues and Enum.GetNames return entries in the same order, so the theme names
        // line up with m_visualThemes by index.
        m_visualThemes = new List<VisualTheme>((VisualTheme[]) System.Enum.GetValues(typeof (VisualTheme)));
        m_visualThemeNames = System.Enum.GetNames(typeof(VisualTheme));
    }

    void OnGUI() {
        if (m_editorController.boardData == null) {
            return;
        }
        GameKind kind = m_editorController.boardData.kind;
        BoardDataParams parameters = m_editorController.boardData.parameters;

        // Applies the scaling matrix, so all rects here are in fixed GUI units rather than screen
        // pixels.
        ScreenSettings.instance.SetGuiMatrix();

        GUI.skin = guiSkin;

        // The styles are built lazily here because GUI.skin can only be read inside OnGUI.
        if (m_titleStyle == null) {
            m_titleStyle = new GUIStyle(GUI.skin.GetStyle("label"));
            m_titleStyle.normal.textColor = Color.white;
            m_titleStyle.fontStyle = FontStyle.BoldAndItalic;
        }

        if (m_titleToggleStyle == null) {
            m_titleToggleStyle = new GUIStyle(GUI.skin.GetStyle("toggle"));
            m_titleToggleStyle.normal.textColor = Color.white;
            m_titleToggleStyle.fontStyle = FontStyle.BoldAndItalic;
        }

        // The returned position takes in scrollbar and wheel input; Update also writes
        // m_scrollPosition between passes.
        m_scrollPosition = GUI.BeginScrollView(m_scrollRect, m_scrollPosition, m_scrollInnerRect);

        // A working copy, so m_groupRect stays at the top row for the next pass.
        Rect groupRect = new Rect(m_groupRect);

        bool isSurvival = kind == GameKind.Survival;

        // Sections are numbered in a fixed order so each one keeps its own expanded flag.
        // Whichever kind-specific section appears below uses index 2.
        int sectionIndex = 0;
        // moveDown is false only for this first title, so it sits at the very top of the panel.
        DrawTitle(ref groupRect, m_editorController.boardData.typeKindString, false, sectionIndex); 
        if (m_sectionExpanded[sectionIndex]) {
            DrawInt(ref groupRect, "Chain Length", parameters.chainLength, parameters.SetChainLength, 2, 7, 1);
            DrawInt(ref groupRect, "Num Colors", parameters.numColors, parameters.SetNumColors, 1, 7, 1);
            DrawInt(ref groupRect, "Num Add New", parameters.numAddNew, parameters.SetNumAddNew, 1, 10, 1);
            DrawInt(ref groupRect, "Num Init Items", parameters.numInitItems, parameters.SetNumInitItems, 0, 20, 1);
            DrawInt(ref groupRect, "Player Moves", parameters.playerMoves, parameters.SetPlayerMoves, 1, 99, 1);
        }

        sectionIndex++;
        DrawTitle(ref groupRect, "visual theme:", true, sectionIndex);
        if (m_sectionExpanded[sectionIndex]) {
            DrawLabel(ref groupRect, parameters.visualTheme.ToString());
            int columns = 3;
            Rect selGrid = groupRect;
            selGrid.x += m_labelRect.width;
            // Grid height is the number of rows times 1.2 row heights. For example, 7 themes in 3
            // columns gives ceil(7/3) = 3 rows, and 3 × 35 × 1.2 = 126 units.
            selGrid.height = Mathf.Ceil((float) m_visualThemeNames.Length / columns) * groupRect.height * 1.2f;
            selGrid.width = 280f;
            // Reset so that GUI.changed afterwards reports only a click on this grid.
            GUI.changed = false;
            // IndexOf returns -1 if the current theme is not in the list; the grid then shows
            // nothing selected.
            if (m_selectedVisualTheme < 0) {
                m_selectedVisualTheme = m_visualThemes.IndexOf(parameters.visualTheme);
            }
            m_selectedVisualTheme = GUI.SelectionGrid(selGrid, m_selectedVisualTheme, m_visualThemeNames, columns);
            if (GUI.changed) {
                parameters.visualTheme = m_visualThemes[m_selectedVisualTheme];
            }
            // Advances by the grid height minus one row, because the next helper adds a row height
            // plus margin before it draws.
            groupRect.y += selGrid.height + m_margin * 0 - groupRect.height;
        }

        sectionIndex++;
        if (kind == GameKind.Terminator) {
            DrawTitle(ref groupRect, "monsters:", true, sectionIndex);
            if (m_sectionExpanded[sectionIndex]) {
                DrawInt(ref groupRect, "On Board", parameters.monstersOnBoard, parameters.SetMonstersOnBoard, 1, 20, 1);
                DrawBool(ref groupRect, "Limit", parameters.isLimit, parameters.SetLimit);
                DrawBool(ref groupRect, "Wave", parameters.isWave, parameters.SetWave);
                
                // Extra gap before the total line. The total is drawn directly at the label-column
                // offset, without a row group.
                groupRect.y += groupRect.height + m_margin * 2;

                Rect monstersCountRect = groupRect;
                monstersCountRect.x += m_labelRect.width;
                monstersCountRect.width -= m_labelRect.width;
                GUI.Label(monstersCountRect, "Total monsters: " + parameters.monsterQueue.GetTotalMonstersCount());

                // The queue is read anew on each iteration because DrawMonsterParam can add or
                // remove entries while the loop runs.
                for (int i = 0; i < parameters.monsterQueue.Count; i++) {
                    DrawMonsterParam(parameters.monsterQueue, i, ref groupRect);
                }
            }
        }
        else if (kind == GameKind.Survival) {
            DrawTitle(ref groupRect, "player:", true, sectionIndex);
            if (m_sectionExpanded[sectionIndex]) {
                DrawInt(ref groupRect, "Score", parameters.playerCommonTarget, parameters.SetPlayerCommonTarget, 0, 99, 1);
                groupRect.y += m_margin;
                // Seven per-index targets; the index i is passed through to SetPlayerTarget along
                // with the value.
                for (int i = 0; i < 7; i++) {
                    DrawIntInt(ref groupRect, "Score " + (i+1), parameters.GetPlayerTarget(i), parameters.SetPlayerTarget, i, 0, 99, 1);
                }
            }
        }
        else if (kind == GameKind.Plates) {
            DrawTitle(ref groupRect, "player:", true, sectionIndex);
            if (m_sectionExpanded[sectionIndex]) {
                DrawInt(ref groupRect, "Plates", parameters.plates, parameters.SetPlates, 1, 99, 1);
                DrawInt(ref groupRect, "On Board", parameters.platesOnBoard, parameters.SetPlatesOnBoard, 1, 99, 1);
                DrawBool(ref groupRect, "Limit", parameters.isLimit, parameters.SetLimit);
            }
        }
        else if (kind == GameKind.Figures) {
            DrawTitle(ref groupRect, "player:", true, sectionIndex);
            if (m_sectionExpanded[sectionIndex]) {
                DrawInt(ref groupRect, "Figures", parameters.figures, parameters.SetFigures, 1, 99, 1);
                DrawInt(ref groupRect, "Difficulty", parameters.difficulty, parameters.SetDifficulty, 4, 7, 1);
            }
        }

        sectionIndex++;
        DrawTitle(ref groupRect, "ruby factors:", true, sectionIndex);
        if (m_sectionExpanded[sectionIndex]) {
            for (int i = 0; i < parameters.rubyFactors.Count; i++) {
                DrawFloatInt(ref groupRect, "Ruby " + (i + 1), parameters.rubyFactors[i], parameters.SetRubyFactor, i, 0f, 2f, 0.01f);
            }
            DrawFloat(ref groupRect, "Full", parameters.rubyFull, parameters.SetRubyFull, 0f, 2f, 0.01f);
        }

        sectionIndex++;
        DrawTitle(ref groupRect, "artefact probability, count, limit:", true, sectionIndex);
        if (m_sectionExpanded[sectionIndex]) {
            // The fields of param are passed by ref, so the simple helpers assign the edited
            // values straight into them.
            foreach (ArtefactType type in parameters.artefactTypes) {
                BoardParam param = parameters.GetParam(type);
                DrawFloatSimple(ref groupRect, param.label, ref param.stepProbability, 0f, 1f, 0.01f);
                DrawIntSimple(ref groupRect, "...count", ref param.stepNum, 1, 10, 1);
                DrawIntSimple(ref groupRect, "...limit", ref param.limit, 0, 99, 1);
            }
        }

        sectionIndex++;
        DrawTitle(ref groupRect, "chest probability:", true, sectionIndex);
        if (m_sectionExpanded[sectionIndex]) {
            foreach (string key in parameters.chestKeys) {
                // The cpSword chest entry is listed only on Survival boards.
                if (key == "cpSword" && !isSurvival) {
                    continue;
                }

                BoardParam param = parameters.GetParam(key);
                DrawFloatSimple(ref groupRect, param.label, ref param.chestProbability, 0f, 1f, 0.01f);
            }
        }

        // A wider gap of four margins separates the Back button from the last section.
        groupRect.y += groupRect.height + m_margin * 4;
        GUI.BeginGroup(groupRect);
        if (GUI.Button(m_labelRect, "Back")) {
            m_editorController.ShowParams(false);
        }
        GUI.EndGroup();
        // Content height is the bottom of the Back row plus a margin. Because it is set after
        // drawing, the scroll view uses the new height from the next pass on.
        if (m_scrollInnerRect.height != groupRect.y + groupRect.height + m_margin) {
            m_scrollInnerRect.height = groupRect.y + groupRect.height + m_margin;
        }

        GUI.EndScrollView();
}

    /// <summary>
    /// Draws one queue entry: an extra add button above entry 0, the count (plus length for python
    /// types), then either a type grid with Cancel or an add/edit/delete button row. Delete asks
    /// for confirmation first. The first-row add passes true to queue.Add, while the per-row add
    /// passes false.
    /// </summary>
    private void DrawMonsterParam(MonsterQueue queue, int n, ref Rect groupRect) {
        groupRect.y += m_margin * 2;

        MonsterParam param = queue[n];

        if (n == 0) {
            groupRect.y += groupRect.height;
            GUI.BeginGroup(groupRect);
            Rect addRect = new Rect(m_labelRect.width, 0, 90f, groupRect.height);
            if (GUI.Button(addRect, addTexture)) {
                queue.Add(new MonsterParam(ArtefactType.ColorMonster1), param, true);
            }
            GUI.EndGroup();
        }

        DrawIntSimple(ref groupRect, param.label, ref param.count, 1, 20, 1);
        if (param.type == ArtefactType.Python || param.type == ArtefactType.ColorPython) {
            DrawIntSimple(ref groupRect, "   length", ref param.length, 1, 20, 1);
        }
        groupRect.y += groupRect.height + m_margin;

        // While choosing a type, the grid replaces the button row. m_selectedMonsterType is shared
        // by all entries, and CloseMonsterParams keeps only one entry in this mode.
        if (param.isSelectingType) {
            int columns = 2;
            Rect selGrid = groupRect;
            selGrid.x += m_labelRect.width;
            selGrid.height = Mathf.Ceil((float) m_monsterTypeNames.Length / columns) * groupRect.height * 1.2f;
            selGrid.width = 280f;
            GUI.changed = false;
            // The grid is 280 units wide in 2 columns; its height follows the same rows × 1.2 rule
            // as the theme grid.
            m_selectedMonsterType = GUI.SelectionGrid(selGrid, m_selectedMonsterType, m_monsterTypeNames, columns);
            if (GUI.changed) {
                param.isSelectingType = false;

                param.ChangeType(m_monsterTypes[m_selectedMonsterType]);
            }
            // The Cancel button goes one row below the grid.
            groupRect.y += selGrid.height + m_margin * 2;

            selGrid = groupRect;
            selGrid.x += m_labelRect.width;
            selGrid.width = 90f;
            if (GUI.Button(selGrid, cancelTexture)) {
                param.isSelectingType = false;
            }
        }
        else {
            GUI.BeginGroup(groupRect);
            Rect buttonRect = new Rect(m_labelRect.width, 0, 90f, groupRect.height);
            if (param.isDeleting) {
                GUI.Label(buttonRect, "Remove ?");
                buttonRect.x += buttonRect.width + m_margin;
                if (GUI.Button(buttonRect, okTexture)) {
                    param.isDeleting = false;
                    // At least one entry always stays; the delete button itself appears only while
                    // the queue has more than one entry.
                    if (queue.Count > 1) {
                        queue.Remove(param);
                    }
                }
                buttonRect.x += buttonRect.width + m_margin;
                if (GUI.Button(buttonRect, cancelTexture)) {
                    param.isDeleting = false;
                }
            }
            else {
                if (GUI.Button(buttonRect, addTexture)) {
                    // Clears selecting and deleting on every entry first, so at most one entry is
                    // ever in either mode.
                    CloseMonsterParams(queue);
                    queue.Add(new MonsterParam(ArtefactType.ColorMonster1), param, false);
                }

                buttonRect.x += buttonRect.width + m_margin;
                if (GUI.Button(buttonRect, editTexture)) {
                    CloseMonsterParams(queue);
                    param.isSelectingType = true;
                    // Preselects the entry's current type in the grid.
                    m_selectedMonsterType = m_monsterTypes.IndexOf(param.type);
                }

                if (queue.Count > 1) {
                    buttonRect.x += buttonRect.width + m_margin;
                    if (GUI.Button(buttonRect, deleteTexture)) {
                        CloseMonsterParams(queue);
                        param.isDeleting = true;
                    }
                }
            }
            GUI.EndGroup();
        }
    }

    private void CloseMonsterParams(MonsterQueue queue) {
        for (int i = 0; i < queue.Count; i++) {
            MonsterParam monsterParam = queue[i];
            monsterParam.isDeleting = false;
            monsterParam.isSelectingType = false;
        }
    }

    /// <summary>
    /// Rounds to two decimals: 0.456 becomes 45.6, then 46, then 0.46.
    /// </summary>
    private float Round2(float v) {
        return Mathf.Round(v * 100) / 100;
    }

    /// <summary>
    /// Adds a plus sign for positive values: 3 becomes "+3", while -2 stays "-2" and 0 stays "0".
    /// </summary>
    private string ToSigned(int v) {
        return v > 0 ? "+" + v : "" + v;
    }

    private void OnDestroy() {
        m_editorController = null;
    }

    /// <summary>
    /// Draws a section header as a toggle bound to that section's expanded flag. Moving y up by the
    /// margin afterwards means the next row lands one row height below the title: a title at y 8
    /// leaves y at 0, and the next row sits at 0 + 35 + 8 = 43.
    /// </summary>
    private void DrawTitle(ref Rect groupRect, string title, bool moveDown, int sectionIndex) {
        if (moveDown) {
            groupRect.y += groupRect.height + m_margin;
        }
        GUI.BeginGroup(groupRect);
        m_sectionExpanded[sectionIndex] = GUI.Toggle(m_titleRect, m_sectionExpanded[sectionIndex], title, m_titleToggleStyle);
        GUI.EndGroup();
        groupRect.y -= m_margin;
    }

    private void DrawLabel(ref Rect groupRect, string label) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);
        GUI.EndGroup();
    }

    private void DrawBool(ref Rect groupRect, string label, bool currentValue, System.Action<bool> setter) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // The slider maps false and true to 0 and 1 and reads anything above 0.5 as true. The
        // setter is called on every pass, and a button press later in the same pass overrides it.
        // The label shows the value from before this pass.
        setter(GUI.HorizontalSlider(m_textRect, currentValue ? 1f : 0f, 0f, 1f) > 0.5f);
        if (GUI.Button(m_ButtonDecRect, "-")) {
            setter(false);
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            setter(true);
        }
        GUI.Label(m_text2Rect, currentValue ? "+" : "-");
        GUI.EndGroup();

    }

    private void DrawInt(ref Rect groupRect, string label, int currentValue, System.Action<int> setter, int MIN, int MAX, int DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // The slider works in units of DELTA, and the int cast drops the fraction: with DELTA 1, a
        // slider value of 4.7 becomes 4. The buttons step from currentValue and clamp to MIN..MAX.
        var r = (int) GUI.HorizontalSlider(m_textRect, currentValue / DELTA, MIN / DELTA, MAX / DELTA) * DELTA;
        setter(r);
        if (GUI.Button(m_ButtonDecRect, "-")) {
            setter(Mathf.Max(currentValue - DELTA, MIN));
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            setter(Mathf.Min(currentValue + DELTA, MAX));
        }
        GUI.Label(m_text2Rect, currentValue + "");
        GUI.EndGroup();
    }

    private void DrawIntSimple(ref Rect groupRect, string label, ref int currentValue, int MIN, int MAX, int DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // Unlike DrawInt, this writes through ref, so the buttons step from the value the slider
        // just set.
        currentValue = (int) GUI.HorizontalSlider(m_textRect, currentValue / DELTA, MIN / DELTA, MAX / DELTA) * DELTA;
        if (GUI.Button(m_ButtonDecRect, "-")) {
            currentValue = Mathf.Max(currentValue - DELTA, MIN);
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            currentValue = Mathf.Min(currentValue + DELTA, MAX);
        }
        GUI.Label(m_text2Rect, currentValue + "");

        GUI.EndGroup();
    }


    private void DrawFloat(ref Rect groupRect, string label, float currentValue, System.Action<float> setter, float MIN, float MAX, float DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // Slider output is rounded to two decimals before the setter gets it. The buttons step by
        // DELTA from the incoming value and clamp to MIN..MAX.
        setter(Round2(GUI.HorizontalSlider(m_textRect, currentValue, MIN, MAX)));
        if (GUI.Button(m_ButtonDecRect, "-")) {
            setter(Mathf.Max(currentValue - DELTA, MIN));
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            setter(Mathf.Min(currentValue + DELTA, MAX));
        }
        GUI.Label(m_text2Rect, currentValue + "");

        GUI.EndGroup();
    }

    private void DrawFloatInt(ref Rect groupRect, string label, float currentValue, System.Action<float, int> setter, int param2, float MIN, float MAX, float DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // Same as DrawFloat, with param2 passed as the setter's second argument; the ruby section
        // uses it for the factor index.
        setter(Round2(GUI.HorizontalSlider(m_textRect, currentValue, MIN, MAX)), param2);
        if (GUI.Button(m_ButtonDecRect, "-")) {
            setter(Mathf.Max(currentValue - DELTA, MIN), param2);
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            setter(Mathf.Min(currentValue + DELTA, MAX), param2);
        }
        GUI.Label(m_text2Rect, currentValue + "");

        GUI.EndGroup();
    }

    private void DrawFloatSimple(ref Rect groupRect, string label, ref float currentValue, float MIN, float MAX, float DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // Writes through ref, so a button press steps from the rounded slider value set just
        // above.
        currentValue = Round2(GUI.HorizontalSlider(m_textRect, currentValue, MIN, MAX));
        if (GUI.Button(m_ButtonDecRect, "-")) {
            currentValue = Mathf.Max(currentValue - DELTA, MIN);
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            currentValue = Mathf.Min(currentValue + DELTA, MAX);
        }
        GUI.Label(m_text2Rect, currentValue + "");

        GUI.EndGroup();
    }

    private void DrawIntInt(ref Rect groupRect, string label, int currentValue, System.Action<int, int> setter, int param1, int MIN, int MAX, int DELTA) {
        groupRect.y += groupRect.height + m_margin;
        GUI.BeginGroup(groupRect);
        GUI.Label(m_labelRect, label);

        // The index comes first here and the value second, the reverse of DrawFloatInt. The slider
        // value is cast to int with no DELTA scaling.
        setter(param1, (int) GUI.HorizontalSlider(m_textRect, currentValue, MIN, MAX));
        if (GUI.Button(m_ButtonDecRect, "-")) {
            setter(param1, Mathf.Max(currentValue - DELTA, MIN));
        }
        if (GUI.Button(m_ButtonIncRect, "+")) {
            setter(param1, Mathf.Min(currentValue + DELTA, MAX));
        }
        GUI.Label(m_text2Rect, currentValue + "");

        GUI.EndGroup();
    }
}
