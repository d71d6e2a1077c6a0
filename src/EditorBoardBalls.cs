/*
 * Keeps the editor's list of ball and artefact models on the board, builds a scene object for each
 * one from an inspector-assigned prefab, and applies the selected tutorial tool to a clicked cell.
 * ApplyTutorialTool hands the click to create, recolor, move, rotate, mark and delete handlers.
 * Each handler first finds the model at the cell's row and column by a linear search of m_balls.
 * Python segments are also registered with an EditorPythons helper, which carries out chain moves,
 * rotation and deletion for them. ToDict and FromDict turn the balls, pythons, cells and step
 * settings into a string-keyed dictionary and back, so a tutorial step can be stored and shown
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EditorBoardBalls : MonoBehaviour
{
    /// <summary>
    /// Prefab handed to every view as its mark object; the other prefab fields are picked per ball
    /// kind in MakeBallView and MakeArtefactView.
    /// </summary>
    public GameObject prefabMark;

    /// <summary>
    /// Plain balls use the warrior prefab when the loaded board's kind is Terminator, and the
    /// dweller prefab otherwise.
    /// </summary>
    public GameObject prefabBallWarrior;
    public GameObject prefabBallDweller;

    public GameObject prefabMonster1;
    public GameObject prefabColorMonster1;
    public GameObject prefabMonster2;

    public GameObject prefabFrog;
    public GameObject prefabPenguin;
    public GameObject prefabTurtle;
    public GameObject prefabLizard;
    public GameObject prefabDigger;
    public GameObject prefabDragon;
    public GameObject prefabHorse;

    public GameObject prefabPythonHead;
    public GameObject prefabPythonElement;
    
    public GameObject prefabPiranha;
    public GameObject prefabBrush;
    public GameObject prefabChameleon;
    public GameObject prefabHealth;
    public GameObject prefabStone;
    public GameObject prefabLock;
    public GameObject prefabBall2;
    public GameObject prefabMutable;
    public GameObject prefabSkull;
    public GameObject prefabPearl;
    public GameObject prefabIce;
    public GameObject prefabLightning;
    public GameObject prefabChest;
    public GameObject prefabHammer;
    public GameObject prefabSword;
    public GameObject prefabBomb;
    public GameObject prefabColorBomb;
    public GameObject prefabTweenBall;
    public GameObject prefabSwapBall;
    
    
    /// <summary>
    /// Holds every model on the board, plain and artefact, python segments included. Lookups by
    /// cell return the first match, and CreateBall and CreateArtefact refuse a second model on an
    /// occupied cell.
    /// </summary>
    private IList<EditorBallModel> m_balls;
    /// <summary>
    /// Python chains; created in Start with a reference back to this component.
    /// </summary>
    private EditorPythons m_pythons;
    private EditorBoardCells m_boardCells;
    private EditorController m_editorController;

    /// <summary>
    /// Ball picked by the first click of a Move action, waiting for a second click on an empty
    /// cell; null when nothing is picked.
    /// </summary>
    private EditorBallModel m_ballToMove;

    /// <summary>
    /// Written as "em" by ToDict; IncreaseTotalEmittedMonsters keeps it at zero or above.
    /// </summary>
    private int m_totalEmittedMonsters;

    /// <summary>
    /// The list and helpers exist only after Unity runs Start, which is why Clear checks each of
    /// them for null.
    /// </summary>
    void Start()
    {
        m_balls = new List<EditorBallModel>();
        m_pythons = new EditorPythons(this);
        m_boardCells = GetComponent<EditorBoardCells>();
        // Needs an object tagged EditorController in the scene; without one FindWithTag returns
        // null and the GetComponent call throws.
        m_editorController = GameObject.FindWithTag("EditorController").GetComponent<EditorController>();
    }

    public int totalEmittedMonsters
    {
        get
        {
            return m_totalEmittedMonsters;
        }
    }

    /// <summary>
    /// Adds a signed delta and clamps at zero: a count of 2 with a delta of -5 becomes 0, not -3.
    /// </summary>
    public void IncreaseTotalEmittedMonsters(int delta) {
        m_totalEmittedMonsters += delta;
        if (m_totalEmittedMonsters < 0) {
            m_totalEmittedMonsters = 0;
        }
    }
    /// <summary>
    /// Cancels the pending hand move, clears each model before emptying the list, then clears the
    /// pythons and the cells' tutorial data. The emitted-monster count is not reset here.
    /// </summary>
    public void Clear()
    {
        ClearBallToMove();
        if (m_balls != null)
        {
            foreach (EditorBallModel ball in m_balls)
            {
                ball.Clear();
            }
            m_balls.Clear();
        }

        if (m_pythons != null)
        {
            m_pythons.Clear();
        }

        if (m_boardCells != null)
        {
            m_boardCells.ClearTutorialData();
        }
    }

    /// <summary>
    /// Any tool other than the Move action cancels a pending hand move first, so a picked ball does
    /// not stay selected while another tool is used.
    /// </summary>
    public void ApplyTutorialTool(EditorCellView cell, TutorialToolData tutorialToolData)
    {
        if (tutorialToolData.tool != EditorTutorialTool.Actions || tutorialToolData.action != EditorTutorialAction.Move)
        {
            ClearBallToMove();
        }

        switch (tutorialToolData.tool)
        {
            case EditorTutorialTool.Balls:
                CreateBall(cell, tutorialToolData.color);
                break;
            case EditorTutorialTool.Monsters:
                CreateArtefact(cell, tutorialToolData.monster, tutorialToolData.color);
                break;
            case EditorTutorialTool.Artefacts:
                CreateArtefact(cell, tutorialToolData.artefact, tutorialToolData.color);
                break;
            case EditorTutorialTool.Colors:
                Recolor(cell, tutorialToolData.color, tutorialToolData.colorNum);
                break;
            case EditorTutorialTool.Actions:
                switch (tutorialToolData.action)
                {
                    case EditorTutorialAction.MoveAuto:
                        MoveAuto(cell);
                        break;
                    case EditorTutorialAction.Move:
                        MoveByHand(cell);
                        break;
                    case EditorTutorialAction.Delete:
                        Delete(cell);
                        break;
                    case EditorTutorialAction.Rotate:
                        Rotate(cell);
                        break;
                    case EditorTutorialAction.Mark:
                        Mark(cell);
                        break;
                    case EditorTutorialAction.DeleteMarked:
                        DeleteMarked(cell);
                        break;
                    // Both cell-shift actions share one handler; the flag is true only for
                    // MoveCellsBack.
                    case EditorTutorialAction.MoveCellsForward:
                    case EditorTutorialAction.MoveCellsBack:
                        MoveCells(cell, tutorialToolData.action == EditorTutorialAction.MoveCellsBack);
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds a plain ball of the given color only on an empty cell; an occupied cell is left as it
    /// is.
    /// </summary>
    private void CreateBall(EditorCellView cell, int colorType)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm == null)
        {
            bm = new EditorBallModel(cell.model.row, cell.model.col, colorType, this, m_boardCells);
            m_balls.Add(bm);
            AddView(bm);
        }
    }

    /// <summary>
    /// Returns false when no board data is loaded.
    /// </summary>
    private bool IsTerminator()
    {
        return m_editorController.boardData != null && m_editorController.boardData.kind == GameKind.Terminator;
    }

    /// <summary>
    /// Instantiates the kind-specific prefab, attaches an EditorBallView component at runtime, and
    /// gives it the mark prefab, the warrior flag and the cell grid.
    /// </summary>
    private EditorBallView MakeBallView()
    {
        bool isTerminator = IsTerminator();
        GameObject prefab = isTerminator ? prefabBallWarrior : prefabBallDweller;
        GameObject prefabObject = Instantiate(prefab) as GameObject;
        EditorBallView view = prefabObject.AddComponent<EditorBallView>();
        view.prefabMark = prefabMark;
        view.SetWarrior(isTerminator);
        view.SetBoardCells(m_boardCells);
        return view;
    }

    /// <summary>
    /// The python segment is added to m_pythons before AddView runs, because MakeArtefactView asks
    /// m_pythons whether the segment is a head to choose its prefab.
    /// </summary>
    private void CreateArtefact(EditorCellView cell, ArtefactType artefactType, int colorType)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm == null)
        {
            bm = new EditorBallModel(cell.model.row, cell.model.col, colorType, artefactType, this, m_boardCells);
            m_balls.Add(bm);
            if (bm.isPython)
            {
                m_pythons.Add(bm);
            }
            AddView(bm);
        }
    }

    /**
     * For editor loading.
     */
    public EditorBallModel MakeArtefactModel(int row, int col, int colorType, ArtefactType artefactType) {
        EditorBallModel bm = new EditorBallModel(row, col, colorType, artefactType, this, m_boardCells);
        m_balls.Add(bm);
        return bm;
    }

    /// <summary>
    /// Picks the artefact or plain view by the model's flag, and parents it under this object so it
    /// stays in the board's hierarchy before handing it to the model.
    /// </summary>
    public void AddView(EditorBallModel bm)
    {
        EditorBallView view = bm.isArtefact ? MakeArtefactView(bm.type, bm) : MakeBallView();
        view.transform.parent = transform;
        bm.SetView(view);
    }

    /// <summary>
    /// Maps an artefact type to its prefab, and several color or variant types share one prefab.
    /// Python types choose the head or body prefab by asking m_pythons. An unmapped type prints a
    /// message and returns null.
    /// </summary>
    private EditorBallView MakeArtefactView(ArtefactType artefactType, EditorBallModel bm)
    {
        GameObject prefab = null;
        switch (artefactType)
        {
            case ArtefactType.Monster1:
                prefab = prefabMonster1;
                break;
            case ArtefactType.Monster2:
                prefab = prefabMonster2;
                break;
            case ArtefactType.ColorMonster1:
                prefab = prefabColorMonster1;
                break;
            case ArtefactType.ColorMonster2:
                prefab = prefabMonster2;
                break;
            case ArtefactType.ColorFrog:
                prefab = prefabFrog;
                break;
			case ArtefactType.Penguin:
				prefab = prefabPenguin;
				break;
            case ArtefactType.Turtle:
                prefab = prefabTurtle;
                break;
            case ArtefactType.Lizard:
            case ArtefactType.ColorLizard:
                prefab = prefabLizard;
                break;
            case ArtefactType.Digger:
            case ArtefactType.ColorDigger:
            case ArtefactType.WhiteDigger:
                prefab = prefabDigger;
                break;
            case ArtefactType.Dragon:
            case ArtefactType.ColorDragon:
            case ArtefactType.WhiteDragon:
                prefab = prefabDragon;
                break;
            case ArtefactType.Horse:
            case ArtefactType.ColorHorse:
                prefab = prefabHorse;
                break;
            case ArtefactType.Piranha:
            case ArtefactType.ColorPiranha:
                prefab = prefabPiranha;
                break;
            case ArtefactType.Brush:
                prefab = prefabBrush;
                break;
            case ArtefactType.Chameleon:
                prefab = prefabChameleon;
                break;
            case ArtefactType.Health:
                prefab = prefabHealth;
                break;
            case ArtefactType.Stone:
            case ArtefactType.MovingStone:
                prefab = prefabStone;
                break;
            case ArtefactType.Lock:
                prefab = prefabLock;
                break;
            case ArtefactType.Ball2:
                prefab = prefabBall2;
                break;
            case ArtefactType.Mutable:
                prefab = prefabMutable;
                break;
            case ArtefactType.Skull:
                prefab = prefabSkull;
                break;
            case ArtefactType.Pearl:
                prefab = prefabPearl;
                break;
            case ArtefactType.Ice:
                prefab = prefabIce;
                break;
            case ArtefactType.Lightning:
                prefab = prefabLightning;
                break;
            case ArtefactType.Chest:
                prefab = prefabChest;
                break;
			case ArtefactType.Hammer:
				prefab = prefabHammer;
				break;
            case ArtefactType.Bomb:
                prefab = prefabBomb;
                break;
            case ArtefactType.ColorBomb:
                prefab = prefabColorBomb;
                break;
            case ArtefactType.TweenBall:
                prefab = prefabTweenBall;
                break;
            case ArtefactType.SwapBall:
                prefab = prefabSwapBall;
                break;
            case ArtefactType.Python:
            case ArtefactType.ColorPython:
                if (m_pythons.IsHead(bm))
                {
                    prefab = prefabPythonHead;
                }
                else
                {
                    prefab = prefabPythonElement;
                }
                break;
            default:
                break;
        }

        // The component is added at runtime rather than stored in the prefab, and it gets the mark
        // prefab and the cell grid but no warrior flag.
        if (prefab != null)
        {
            GameObject prefabObject = Instantiate(prefab) as GameObject;
            EditorBallView view = prefabObject.AddComponent<EditorBallView>();
            view.prefabMark = prefabMark;
            view.SetBoardCells(m_boardCells);
            return view;
        }
        else
        {
            print("Prefab for Artefact " + artefactType + " not found!");
        }
        return null;
    }

    /// <summary>
    /// num picks the color slot: 1 sets the primary color, and 2 sets the second color and the next
    /// color together. Any other value changes no color but still refreshes the view.
    /// </summary>
    private void Recolor(EditorCellView cell, int color, int num)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            if (num == 1) {
                bm.colorType = color;
            } else if (num == 2) {
                bm.colorType2 = color;
                bm.nextColorType = color;
            }
            bm.UpdateView();
        }
    }

    /// <summary>
    /// Python segments are deleted through m_pythons, which is handed this object. Other models are
    /// cleared and removed from the list directly.
    /// </summary>
    private void Delete(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            if (bm.isPython)
            {
                m_pythons.Delete(bm, this);
            }
            else
            {
                bm.Clear();
                m_balls.Remove(bm);
            }
        }
    }

    /// <summary>
    /// Python rotation goes to the chain. Both paths end by refreshing the clicked model's view.
    /// </summary>
    private void Rotate(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            if (bm.isPython)
            {
                m_pythons.Rotate(bm);
            }
            else
            {
                bm.Rotate();
            }

            bm.UpdateView();
        }
    }

    /// <summary>
    /// Toggles the mark, so a second Mark click on the same ball unmarks it.
    /// </summary>
    private void Mark(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            bm.marked = !bm.marked;
            bm.UpdateView();
        }
    }

    /// <summary>
    /// Acts only when the clicked ball is itself marked; it then removes every marked model. The
    /// loop runs backwards so RemoveAt does not shift entries not yet visited. Python head views
    /// are rebuilt afterwards in every case.
    /// </summary>
    private void DeleteMarked(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null && bm.marked)
        {
            for (int i = m_balls.Count - 1; i >= 0; i--)
            {
                if (m_balls[i].marked)
                {
                    m_balls[i].Clear();
                    m_balls.RemoveAt(i);
                }
            }

            m_pythons.DeleteMarked();
        }
        UpdatePythonHeads();
    }

    /// <summary>
    /// Creates a new view for each head that m_pythons reports; MakeArtefactView then gives it the
    /// head prefab.
    /// </summary>
    private void UpdatePythonHeads()
    {
        foreach (EditorBallModel b in m_pythons.GetHeads())
        {
            AddView(b);
        }
    }

    /// <summary>
    /// A non-python ball tries its own automatic move first. Only when MoveAuto returns false is it
    /// sent to the board's target cell.
    /// </summary>
    private void MoveAuto(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            if (bm.isPython)
            {
                m_pythons.MoveAuto(bm);
            }
            else
            {
                if (!bm.MoveAuto())
                {
                    MoveToTarget(cell);
                }
            }
            bm.UpdateView();
        }
    }

    /// <summary>
    /// Moves the ball only if its cell has a nonzero source and a target cell exists and is empty.
    /// The source on the old cell and the target and flag on the new one are then zeroed, and both
    /// cell views are refreshed.
    /// </summary>
    private void MoveToTarget(EditorCellView cell)
    {
        if (cell.model.source != 0)
        {
            EditorBallModel bm = GetBallModel(cell.model);
            if (bm != null)
            {
                EditorCellView tc = m_boardCells.GetTargetCell();
                if (tc != null)
                {
                    EditorBallModel other = GetBallModel(tc.model);
                    if (other == null)
                    {
                        bm.UpdatePosition(tc.model.row, tc.model.col);
                        cell.model.source = 0;
                        cell.ModelChanged();
                        tc.model.target = 0;
                        tc.model.flag = 0;
                        tc.ModelChanged();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works in two clicks. Clicking a non-python ball selects it; clicking the same ball again
    /// cancels, and clicking another ball moves the selection to it. Clicking an empty cell moves
    /// the selected ball there and clears the selection. Pythons cannot be picked.
    /// </summary>
    private void MoveByHand(EditorCellView cell)
    {
        EditorBallModel bm = GetBallModel(cell.model);
        if (bm != null)
        {
            if (!bm.isPython)
            {
                if (bm == m_ballToMove)
                {
                    ClearBallToMove();
                }
                else
                {
                    ClearBallToMove();
                    m_ballToMove = bm;
                    bm.selected = true;
                }
            }
        }
        else if (m_ballToMove != null)
        {
            m_ballToMove.MoveByHand(cell.model.row, cell.model.col);
            m_ballToMove.UpdateView();
            ClearBallToMove();
        }
    }

    /// <summary>
    /// Returns early when nothing is picked; otherwise it unselects every model, not only the
    /// picked one.
    /// </summary>
    public void ClearBallToMove()
    {
        if (m_ballToMove == null)
        {
            return;
        }

        m_ballToMove = null;
        foreach (EditorBallModel b in m_balls)
        {
            b.selected = false;
        }
    }

    /// <summary>
    /// Clears and removes each given model; a model that is not in the list is still cleared,
    /// because List.Remove just returns false for it.
    /// </summary>
    public void DeleteModels(IList<EditorBallModel> models)
    {
        foreach (EditorBallModel m in models)
        {
            m.Clear();
            m_balls.Remove(m);
        }
    }

    public void DeleteModel(EditorBallModel model)
    {
        model.Clear();
        m_balls.Remove(model);
    }

    public int GetBallColorCount(EditorCellView cell)
    {
        EditorBallModel model = GetBallModel(cell.model);
        if (model != null)
        {
            return model.GetColorCount();
        }
        return 0;
    }

    public EditorBallModel GetBallModel(EditorCellModel model)
    {
        return GetBallModel(model.row, model.col);
    }

    /// <summary>
    /// Linear scan returning the first model at the position, or null; its cost grows with the
    /// number of models.
    /// </summary>
    public EditorBallModel GetBallModel(int row, int col)
    {
        foreach (EditorBallModel m in m_balls)
        {
            if (m.row == row && m.col == col)
            {
                return m;
            }
        }
        return null;
    }

    /// <summary>
    /// The whole cell grid is shifted by EditorBoardCells, which receives this object; the clicked
    /// cell plays no part.
    /// </summary>
    private void MoveCells(EditorCellView cell, bool isBack)
    {
        m_boardCells.MoveCells(this, isBack);
    }

    /// <summary>
    /// ToDict returns null for an empty board, so the step's dict is then set to null.
    /// </summary>
    public void UpdateTutorialStep(TutorialStep step)
    {
        if (step != null)
        {
            step.dict = ToDict();
        }
    }

    /// <summary>
    /// Empties the board first, so a step with no saved data shows an empty board.
    /// </summary>
    public void ShowTutorialStep(TutorialStep step)
    {
        Clear();
        if (step != null && step.dict != null)
        {
            FromDict(step.dict);
        }
    }

    /// <summary>
    /// Returns null when there are no balls and no cell entries, even if pythons or step settings
    /// exist. "inv", "tt" and "fkey" are written only when present; "inf" is always written. Step
    /// settings come from the controller's current tutorial step.
    /// </summary>
    public IDictionary<string, object> ToDict()
    {
        IDictionary<string, object>[] cells = m_boardCells.ToArray();
        if (m_balls.Count == 0 && cells.Length == 0)
        {
            return null;
        }

        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict["b"] = GetArrayOfBalls();
        dict["p"] = m_pythons.ToArray();
        dict["em"] = m_totalEmittedMonsters;
        dict["cells"] = cells;
        InventoryType? inventory = m_editorController.tutorial.currentStep.inventory;
        if (inventory != null) {
            dict["inv"] = inventory.ToString();
        }
        IDictionary<string, object> tutorText = m_editorController.tutorial.currentStep.tutorText.ToDict();
        if (tutorText != null) {
            dict["tt"] = tutorText;
        }
        string figureKey = m_editorController.tutorial.currentStep.figureKey;
        if (figureKey != null && figureKey.Length > 0) {
            dict["fkey"] = figureKey;
        }

        dict["inf"] = m_editorController.tutorial.currentStep.gameInfoElement.ToString();
        return dict;
    }

    /// <summary>
    /// Skips null entries and keeps the order of m_balls.
    /// </summary>
    IDictionary<string, object>[] GetArrayOfBalls()
    {
        List<IDictionary<string, object>> result = new List<IDictionary<string, object>>();
        foreach (EditorBallModel m in m_balls)
        {
            if (m != null)
            {
                result.Add(m.ToDict());
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Cells load first because each ball is checked against the loaded grid. A ball past the last
    /// row or column, or on a cell that cannot hold a ball, is skipped. Each ball is parsed inside
    /// its own try, so a bad entry is logged and the rest still load. A failure outside that loop,
    /// such as a missing "b" key, is logged and ends the load.
    /// </summary>
    public void FromDict(IDictionary<string, object> dict)
    {
        try
        {
            m_balls.Clear();
            m_boardCells.ClearTutorialData();
            if (dict.ContainsKey("cells"))
            {
                m_boardCells.FromList((IList<object>)dict["cells"]);
            }
            IList<object> balls = (IList<object>)dict["b"];

            int rows = m_boardCells.rows;
            int cols = m_boardCells.cols;

            foreach (IDictionary<string, object> b in balls)
            {
                try
                {
                    int row = Helper.ToInt(b["r"]);
                    int col = Helper.ToInt(b["c"]);
                    if (row >= rows || col >= cols)
                    {
                        continue;
                    }
                    EditorCellModel cm = m_boardCells.GetCellModel(row, col);
                    if (cm == null || !cm.IsForBall())
                    {
                        continue;
                    }
                    int colorType = Helper.ToInt(b["ct"]);
                    // Optional keys fall back to defaults: the second and next colors become -1,
                    // age becomes 0 and direction becomes Top.
                    int colorType2 = b.ContainsKey("ct2") ? Helper.ToInt(b["ct2"]) : -1;
                    if (b.ContainsKey("at"))
                    {
                        int age = b.ContainsKey("a") ? Helper.ToInt(b["a"]) : 0;
                        int nextColorType = b.ContainsKey("nct") ? Helper.ToInt(b["nct"]) : -1;
                        string artefactTypeString = b["at"].ToString();
                        // Enum.Parse throws on an unknown name; the per-ball catch logs it and
                        // moves on to the next entry.
                        ArtefactType artefactType = (ArtefactType)Enum.Parse(typeof(ArtefactType), artefactTypeString);
                        string directionString = b.ContainsKey("dir") ? b["dir"].ToString() : Direction.Top.ToString();
                        Direction dir = (Direction)Enum.Parse(typeof(Direction), directionString);
                        EditorBallModel ebm = new EditorBallModel(row, col, colorType, artefactType, this, m_boardCells);
                        ebm.colorType2 = colorType2;
                        ebm.nextColorType = nextColorType;
                        ebm.direction = dir;
                        ebm.age = age;
                        m_balls.Add(ebm);
                        AddView(ebm);
                    }
                    else
                    {
                        EditorBallModel ebm = new EditorBallModel(row, col, colorType, this, m_boardCells);
                        m_balls.Add(ebm);
                        AddView(ebm);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Pythons are restored from "p" after the plain balls, then AddView runs for each head
            // that m_pythons reports.
            if (dict.ContainsKey("p"))
            {
                balls = (IList<object>)dict["p"];
                m_pythons.FromList(this, balls);

                foreach (EditorBallModel b in m_pythons.GetHeads())
                {
                    AddView(b);
                }
            }

            // A missing "em" leaves the previous count in place, since Clear does not reset it.
            if (dict.ContainsKey("em"))
            {
                m_totalEmittedMonsters = Helper.ToInt(dict["em"]);
            }

            // Reached only when nothing above threw an exception.
            m_editorController.UpdateTutorialInventory();

        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
