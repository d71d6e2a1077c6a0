/*
 * Builds and runs the editor's board grid. CreateBoard clones every cell and room model from the
 * controller's board data, creates one cell view per slot plus walls between neighbours, centres
 * the grid and fits it below the top GUI. Cell views, room models and slot positions share one
 * row-major index, row * cols + col. MoveCell swaps views within m_cells, while rooms and
 * positions stay tied to their slots. Edits live only in the clones until UpdateLevel writes them
 * back. Moving cells are bundled into groups along their row or column, and MoveCells steps each
 * group one cell at a time, animating the cells and any balls on them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EditorBoardCells : MonoBehaviour {
  public EditorCellView prefabCell;
  public EditorWallView prefabWall;
  /// <summary>
  /// Gap between neighbouring cells in local units; wall views are centred halfway across it.
  /// </summary>
  public float space = 0.1f;
  /// <summary>
  /// Border added on each side when sizing the board and the ambient square.
  /// </summary>
  public float margin = 0.2f;
  /// <summary>
  /// Minimum column count the ambient square is sized for, so boards narrower than this still get a
  /// square of this width.
  /// </summary>
  public int ambientCols = 9;

  /// <summary>
  /// Cell views in row-major order. MoveCell swaps entries, so the view at an index always matches
  /// its model's row and col.
  /// </summary>
  IList<EditorCellView> m_cells;
  /// <summary>
  /// Cloned room models at the same index as m_cells; they are never swapped, so each stays with
  /// its grid slot.
  /// </summary>
  IList<EditorRoomModel> m_roomModels;
  BoardData m_level;
  /// <summary>
  /// Rebuilt by InitMovingGroups; each group gets CleanUp before the list is emptied.
  /// </summary>
  IList<EditorBoardCellGroup> m_movingCellGroups;
  /// <summary>
  /// Centre of each slot relative to this transform, same index as m_cells and never reordered.
  /// </summary>
  IList<Vector3> m_localPositions;

  void Awake()
  {
    m_cells = new List<EditorCellView>();
    m_roomModels = new List<EditorRoomModel>();
    m_localPositions = new List<Vector3>();
    m_movingCellGroups = new List<EditorBoardCellGroup>();
  }

  void OnDestroy()
  {
    ClearMovingCellGroups();
    m_localPositions.Clear();
    m_cells.Clear();
    foreach (var rm in m_roomModels)
    {
      rm.CleanUp();
    }
    m_roomModels.Clear();
  }

  private void ClearMovingCellGroups()
  {
    if (m_movingCellGroups == null)
      return;

    foreach (var mcg in m_movingCellGroups)
    {
      mcg.CleanUp();
    }
    m_movingCellGroups.Clear();
  }

  /// <summary>
  /// Callers must keep col within 0..cols-1: a larger col maps into the next row, e.g. with 5
  /// columns (1, 7) reads index 12, the cell at (2, 2).
  /// </summary>
  public EditorCellView GetCell(int row, int col)
  {
    return m_cells[row * m_level.cols + col];
  }

  public EditorCellModel GetCellModel(int row, int col)
  {
    return m_cells[row * m_level.cols + col].model;
  }

  public EditorRoomModel GetRoomModel(int row, int col)
  {
    return m_roomModels[row * m_level.cols + col];
  }

  /// <summary>
  /// Depends only on the slot, not on which view currently occupies it.
  /// </summary>
  public Vector3 GetLocalPosition(int row, int col) {
    return m_localPositions[row * m_level.cols + col];
  }

  public Vector3 GetPosition(int row, int col) {
    return transform.position + m_localPositions[row * m_level.cols + col];
  }

  /// <summary>
  /// Destroys every cell view and cleans up the groups and room models, leaving empty lists for
  /// CreateBoard to refill.
  /// </summary>
  public void Clear()
  {
    ClearMovingCellGroups();

    if (m_localPositions != null)
    {
      m_localPositions.Clear();
    }

    if (m_cells != null)
    {
      foreach (var c in m_cells)
      {
        // Unity defers Destroy to the end of the frame, so detaching first takes the view out of
        // this board's hierarchy at once.
        c.transform.parent = null;
        Destroy(c.gameObject);
      }
      m_cells.Clear();
    }

    if (m_roomModels != null)
    {
      foreach (var c in m_roomModels)
      {
        c.CleanUp();
      }
      m_roomModels.Clear();
    }
  }

  /// <summary>
  /// Zero until CreateBoard has assigned a level.
  /// </summary>
  public int rows
  {
    get
    {
      return m_level == null ? 0 : m_level.rows;
    }
  }

  public int cols
  {
    get
    {
      return m_level == null ? 0 : m_level.cols;
    }
  }

  public BoardDataParams parameters
  {
    get
    {
      return m_level.parameters;
    }
  }

  /// <summary>
  /// Copies the edited clones back into the board data; without this call, edits stay only in the
  /// clones made by CreateBoard.
  /// </summary>
  public void UpdateLevel()
  {
    foreach (var ev in m_cells)
    {
      m_level.SetCellModel(ev.model);
    }

    foreach (var rm in m_roomModels)
    {
      m_level.SetRoomModel(rm);
    }

  }

  public void CreateBoard(EditorController controller)
  {
    Clear();
    m_level = controller.boardData;

    var cellW = prefabCell.width;
    var cellH = prefabCell.height;

    // make ambient square by max of horizontal/vertical
    var ambientSize = cellW * ambientCols + space * (ambientCols - 1) + margin * 2;
    // sizeV is the extent along x from the column count and sizeH the extent along y from rows;
    // e.g. cellW 1, space 0.1, margin 0.2 and 3 columns give 3 + 0.2 + 0.4 = 3.6.
    var sizeV = cellW * m_level.cols + space * (m_level.cols - 1) + margin * 2;
    var sizeH = cellH * m_level.rows + space * (m_level.rows - 1) + margin * 2;
    // The square takes the largest of the three sizes, so it always contains the board; with the
    // defaults and cellW 1 the ambient part alone is 9 + 0.8 + 0.4 = 10.2.
    ambientSize = Mathf.Max(ambientSize, Mathf.Max(sizeV, sizeH));

    var movingCellsSet = new HashSet<EditorCellModel>();

    for (int i=0;i<m_level.rows;++i)
    {
      for (int j=0;j<m_level.cols;++j)
      {
        // Cloned so the board data is untouched until UpdateLevel.
        EditorCellModel model = m_level.GetCell(i, j).Clone();
        var roomModel = m_level.GetRoom(i, j).Clone();
        m_roomModels.Add(roomModel);
        var cellView = Instantiate(prefabCell) as EditorCellView;

        // Only active cells with a direction become moving cells; InitMovingGroups consumes this
        // set.
        if (model.direction != Direction.None && model.IsActive())
        {
          movingCellsSet.Add(model);
        }

        cellView.controller = controller;
        cellView.transform.parent = transform;
        cellView.SetModel(model);

        // Centres the grid on the board origin: in the 3.6-wide example, column 0 gets 0 + 0.2 -
        // 1.3 = -1.1 and column 2 gets 2.2 + 0.2 - 1.3 = 1.1. y grows with the row, so row 0 is
        // the bottom row.
        Vector3 pos = new Vector3(j * (cellW + space) + margin - (sizeV-cellW) * 0.5f,
                                  i * (cellH + space) + margin - (sizeH-cellH) * 0.5f, cellView.transform.position.z);

        cellView.transform.localPosition = pos;
        m_localPositions.Add(pos);

        m_cells.Add(cellView);

        // Each slot owns the wall to its left and the wall below it, so no wall is created twice
        // and the outer edges get none.
        if (j > 0)
        {
          var leftWall = Instantiate(prefabWall) as EditorWallView;
          leftWall.transform.parent = transform;
          leftWall.transform.localPosition = new Vector3(-(cellW + space) * 0.5f, 0, 0) + pos;
          roomModel.leftWallView = leftWall;
          leftWall.Init(EditorWallView.Type.Left, roomModel, controller);
        }

        if (i > 0)
        {
          var bottomWall = Instantiate(prefabWall) as EditorWallView;
          bottomWall.transform.parent = transform;
          // A quarter turn about z lays this wall across the gap between rows instead of between
          // columns.
          bottomWall.transform.Rotate(Vector3.forward, 90);
          bottomWall.transform.localPosition = new Vector3(0, -(cellH + space) * 0.5f, 0) + pos;
          roomModel.bottomWallView = bottomWall;
          bottomWall.Init(EditorWallView.Type.Bottom, roomModel, controller);
        }

      }
    }

    InitMovingGroups(movingCellsSet);
    // Reset because PositionBoard translates relative to a board centred at the origin.
    transform.position = Vector3.zero;

    // resize camera for phones
    if (Screen.width < Screen.height)
    {
      // orthographicSize is half the view height, so this makes half the view width ambientSize /
      // 2 and the ambient square spans the full width of a portrait screen.
      Camera.main.orthographicSize = ambientSize * 0.5f * Screen.height / Screen.width;
    }

    PositionBoard(controller, ambientSize);
  }

  /// <summary>
  /// Moves the board so the top edge of the ambient square meets the screen row just below the top
  /// GUI bar.
  /// </summary>
  private void PositionBoard(EditorController controller, float ambientSize)
  {

    var ambienY = ambientSize * 0.5f;

    // Screen y grows upward, so subtracting the scaled GUI height from the screen height gives the
    // bar's lower edge.
    float maxScreenY = Screen.height - controller.topGuiHeight * ScreenSettings.instance.factor;
    Vector3 boardWorldMax = Camera.main.ScreenToWorldPoint(new Vector3(0, maxScreenY, 0));

    transform.Translate(0, boardWorldMax.y - ambienY, 0);
  }

  public void EnableWallSelection(bool enable)
  {
    foreach (var cv in m_cells)
    {
      cv.EnableWallSelection(enable);
    }

    foreach (var rm in m_roomModels)
    {
      rm.EnableWallSelection(enable);
    }
  }

  /// <summary>
  /// Returns true when the item was placed and false when it was toggled off; an action with no
  /// case here also returns false.
  /// </summary>
  public bool ApplyTutorialInventory(EditorCellView cell, TutorialToolData toolData)
  {
    bool added = false;
    switch (toolData.action)
    {
      case EditorTutorialAction.Source:
        added = SetSource(cell);
        break;
      case EditorTutorialAction.Target:
        added = SetTarget(cell);
        break;
      case EditorTutorialAction.Flag:
        added = SetFlag(cell);
        break;
      case EditorTutorialAction.Plate:
        added = SetPlate(cell);
        break;
      case EditorTutorialAction.InfoElement:
        added = SetInfoElement(cell);
        break;
    }

    return added;
  }

  /// <summary>
  /// Cells that already carry no marker are not refreshed.
  /// </summary>
  public void ClearTutorialData()
  {
    foreach (var ev in m_cells)
    {
      EditorCellModel lm = ev.model;
      if (lm.source != 0 || lm.target != 0 || lm.flag != 0 || lm.plate != 0 || lm.infoElement != 0)
      {
        lm.source = 0;
        lm.target = 0;
        lm.flag = 0;
        lm.plate = 0;
        lm.infoElement = 0;
        ev.ModelChanged();

      }
    }
  }

  /// <summary>
  /// Exports only cells that carry a tutorial marker or a direction; plain cells and holes are left
  /// out.
  /// </summary>
  public IDictionary<string, object>[] ToArray()
  {
    var arr = new List<IDictionary<string, object>>();

    foreach (var ev in m_cells)
    {
      EditorCellModel lm = ev.model;
      if (lm.source != 0 || lm.target != 0 || lm.flag != 0 || lm.plate != 0 || lm.infoElement != 0 || lm.direction != Direction.None)
      {
        arr.Add(lm.ToDict());
      }
    }

    return arr.ToArray();
  }

  /// <summary>
  /// Each entry needs "r" and "c" keys naming a slot. Every moving cell is first turned into a
  /// hole, so moving cells absent from the list vanish, and the groups are rebuilt only from cells
  /// the list makes moving.
  /// </summary>
  public void FromList(IList<object> lst)
  {
    var movingCellsSet = new HashSet<EditorCellModel>();

    if (lst == null)
      return;

    HideMovingCells();

    foreach (var obj in lst)
    {
      var dict = obj as IDictionary<string, object>;
      var ev = GetCell(Helper.ToInt(dict["r"]), Helper.ToInt(dict["c"]));
      if (ev != null)
      {
        ev.model.FromDict(dict);
        ev.ModelChanged();
        if (ev.model.IsActive() && ev.model.direction != Direction.None)
        {
          movingCellsSet.Add(ev.model);
        }
      }
    }

    ClearMovingCellGroups();
    InitMovingGroups(movingCellsSet);
  }

  private void HideMovingCells()
  {
    foreach (var ev in m_cells)
    {
      if (ev.model.direction != Direction.None)
      {
        // Clear sets type 0, so the cell becomes a hole with no markers but keeps its coordinates.
        ev.model.Clear();
        ev.ModelChanged();
      }
    }
  }

  public void ClearTutorialSource()
  {
    foreach (var ev in m_cells)
    {
      if (ev.model.source != 0)
      {
        ev.model.source = 0;
        ev.ModelChanged();
        // Stops after the first match, so only one source is removed.
        break;
      }
    }
  }

  public EditorCellView GetTargetCell()
  {
    foreach (var ev in m_cells)
    {
      if (ev.model.target == 1)
      {
        return ev;
      }
    }
    return null;
  }

  /// <summary>
  /// Toggles the board's single source: a cell that already has it loses it and false is returned;
  /// otherwise the first other holder loses it and this cell gets it.
  /// </summary>
  private bool SetSource(EditorCellView cell)
  {
    if (cell.model.source == 1)
    {
      cell.model.source = 0;
      cell.ModelChanged();
      return false;
    }

    foreach (var ev in m_cells)
    {
      if (ev.model.source == 1)
      {
        ev.model.source = 0;
        ev.ModelChanged();
        break;
      }
    }

    cell.model.source = 1;
    cell.ModelChanged();
    return true;
  }

  /// <summary>
  /// Same exclusive toggle as SetSource, for the target.
  /// </summary>
  private bool SetTarget(EditorCellView cell)
  {
    if (cell.model.target == 1)
    {
      cell.model.target = 0;
      cell.ModelChanged();
      return false;
    }

    foreach (var ev in m_cells)
    {
      if (ev.model.target == 1)
      {
        ev.model.target = 0;
        ev.ModelChanged();
        break;
      }
    }

    cell.model.target = 1;
    cell.ModelChanged();
    return true;
  }

  /// <summary>
  /// Flags are not exclusive, so only the given cell is toggled; plates below follow the same rule.
  /// </summary>
  private bool SetFlag(EditorCellView cell)
  {
    if (cell.model.flag != 0)
    {
      cell.model.flag = 0;
      cell.ModelChanged();
      return false;
    }

    cell.model.flag = 1;
    cell.ModelChanged();
    return true;
  }

  private bool SetPlate(EditorCellView cell)
  {
    if (cell.model.plate != 0)
    {
      cell.model.plate = 0;
      cell.ModelChanged();
      return false;
    }

    cell.model.plate = 1;
    cell.ModelChanged();
    return true;
  }

  /// <summary>
  /// Exclusive like the source: any non-zero value on this cell is removed, while elsewhere only
  /// the first cell holding the value 1 is cleared.
  /// </summary>
  private bool SetInfoElement(EditorCellView cell)
  {
    if (cell.model.infoElement != 0)
    {
      cell.model.infoElement = 0;
      cell.ModelChanged();
      return false;
    }

    foreach (var ev in m_cells)
    {
      if (ev.model.infoElement == 1)
      {
        ev.model.infoElement = 0;
        ev.ModelChanged();
        break;
      }
    }

    cell.model.infoElement = 1;
    cell.ModelChanged();
    return true;
  }

  /// <summary>
  /// Swaps the cell at (row, col) with a hole at (newRow, newCol). It returns false with nothing
  /// changed when the target is off the board or not a hole. Both models take each other's
  /// coordinates and the views trade places in m_cells; their transforms are moved later by
  /// MoveCellPosition.
  /// </summary>
  public bool MoveCell(int row, int col, int newRow, int newCol)
  {
    bool res = false;

    int numRows = m_level.rows;
    int numCols = m_level.cols;

    if (newRow >= 0 && newRow < numRows && newCol >= 0 && newCol < numCols)
    {
      EditorCellView nextCell = GetCell(newRow, newCol);

      if (nextCell.model.IsHole())
      {
        EditorCellView currentCell = GetCell(row, col);

        nextCell.model.Move(row, col);
        currentCell.model.Move(newRow, newCol);

        m_cells[row * numCols + col] = nextCell;
        m_cells[newRow * numCols + newCol] = currentCell;

        res = true;
      }

    }

    return res;
  }

  public bool MoveCell(int row, int col, Direction dir)
  {
    int nextRow = row;
    int nextCol = col;

    switch(dir)
    {
      // Top raises the row because row 0 is at the bottom; e.g. (2, 1) moving Top tries (3, 1).
      case Direction.Top:
        nextRow++;
        break;

      case Direction.Bottom:
        nextRow--;
        break;

      case Direction.Left:
        nextCol--;
        break;

      case Direction.Right:
        nextCol++;
        break;
    }

    return MoveCell(row, col, nextRow, nextCol);
  }

  /// <summary>
  /// Call after MoveCell: each slot's current view is sent to that slot's position. Active views
  /// tween over t seconds and holes jump there at once. Example: after (2, 1) moved Top into (3,
  /// 1), the hole now at (2, 1) snaps to slot (2, 1) and the moving view tweens to slot (3, 1).
  /// </summary>
  public void MoveCellPosition(int row1, int col1, int row2, int col2, float t, LeanTweenType easeType)
  {
    var cellView1 = GetCell(row1, col1);
    var pos1 = GetLocalPosition(row1, col1);
    var cellView2 = GetCell(row2, col2);
    var pos2 = GetLocalPosition(row2, col2);

    if (cellView1.model.IsActive())
    {
      LeanTween.moveLocal(cellView1.gameObject, pos1, t).setEase(easeType);
    }
    else
    {
      cellView1.gameObject.transform.localPosition = pos1;
    }

    if (cellView2.model.IsActive())
    {
      LeanTween.moveLocal(cellView2.gameObject, pos2, t).setEase(easeType);
    }
    else
    {
      cellView2.gameObject.transform.localPosition = pos2;
    }

  }

  /// <summary>
  /// Advances every moving group by one step. A group that can't move has its direction flipped
  /// once and is skipped if it still can't move.
  /// </summary>
  public void MoveCells(EditorBoardBalls boardBalls, bool isBack)
  {
    // finding for every cell group
    for (int i = 0; i < m_movingCellGroups.Count; ++i)
    {
      var cg = m_movingCellGroups[i];
      cg.moveBack = isBack;
      var canMove = cg.CanMove(this);
      if (!canMove)
      {
        cg.FlipDirection(this, true);
        canMove = cg.CanMove(this);
      }

      if (!canMove)
        continue;

      cg.Reset();
      // Read once so every cell in the group moves the same way during this step.
      var dir = cg.currentMoveDirection;
      var cell = cg.Next();
      while(cell != null)
      {
        var row = cell.row;
        var col = cell.col;
        // Looked up before MoveCell changes the cell's row and col.
        var bm = boardBalls.GetBallModel(cell);
        var res = MoveCell(row, col, dir);
        // A cell blocked by a non-hole neighbour stays put while the rest of its group still
        // moves.
        if (res)
        {
          var newRow = cell.row;
          var newCol = cell.col;
          var t = 0.1f;
          var easeType = LeanTweenType.linear;
          MoveCellPosition(row, col, newRow, newCol, t, easeType);
          // update move ball
          if (bm != null)
          {
            // The ball follows its cell: its model updates at once and its view tweens with the
            // same 0.1 s linear timing, then UpdateView runs when the tween completes.
            bm.UpdatePosition(newRow, newCol);
            if (bm.view != null)
            {
              var newPos = GetLocalPosition(newRow, newCol);
              // keep view z position
              newPos.z = bm.view.transform.localPosition.z;
              LeanTween.moveLocal(bm.view.gameObject, newPos, t).setEase(easeType).setOnComplete(x => bm.UpdateView());
            }
          }
        }

        cell = cg.Next();
      }

    }
  }

  /// <summary>
  /// Starting from any remaining cell, scans both ways along its column for Top or Bottom, or along
  /// its row for Left or Right, and groups every active cell with the same direction. An active
  /// cell without a direction ends a scan, while holes and cells moving another way are skipped.
  /// Example for one column, bottom up: Top, hole, Top, plain, Top gives groups {row 0, row 2} and
  /// {row 4}.
  /// </summary>
  void InitMovingGroups(HashSet<EditorCellModel> movingCellsSet)
  {
    int numRows = m_level.rows;
    int numCols = m_level.cols;

    while (movingCellsSet.Count > 0)
    {
      EditorCellModel cell = null;
      // HashSet order is unspecified, so which cell seeds each group is arbitrary.
      foreach (var ecm in movingCellsSet)
      {
        cell = ecm;
        break;
      }

      EditorBoardCellGroup group = new EditorBoardCellGroup ();
      m_movingCellGroups.Add(group);
      group.Add(cell);
      movingCellsSet.Remove(cell);

      int row = cell.row;
      int col = cell.col;
      Direction dir = cell.direction;

      if (dir == Direction.Top || dir == Direction.Bottom)
      {
        for (int r = row + 1; r < numRows; ++r)
        {
          EditorCellModel currentCell = GetCellModel(r, col);
          if (currentCell.direction == Direction.None && currentCell.IsActive())
            break;

          if (currentCell.direction == dir && currentCell.IsActive())
          {
            group.Add(currentCell);
            movingCellsSet.Remove(currentCell);
          }
        }

        for (int r = row - 1; r >= 0; --r)
        {
          EditorCellModel currentCell = GetCellModel(r, col);
          if (currentCell.direction == Direction.None && currentCell.IsActive())
            break;

          if (currentCell.direction == dir && currentCell.IsActive())
          {
            group.Add(currentCell);
            movingCellsSet.Remove(currentCell);
          }
        }
      }
      else if (dir == Direction.Left || dir == Direction.Right)
      {
        for (int c = col + 1; c < numCols; ++c)
        {
          EditorCellModel currentCell = GetCellModel(row, c);
          if (currentCell.direction == Direction.None && currentCell.IsActive())
            break;

          if (currentCell.direction == dir && currentCell.IsActive())
          {
            group.Add(currentCell);
            movingCellsSet.Remove(currentCell);
          }
        }

        for (int c = col - 1; c >= 0; --c)
        {
          EditorCellModel currentCell = GetCellModel(row, c);
          if (currentCell.direction == Direction.None && currentCell.IsActive())
            break;

          if (currentCell.direction == dir && currentCell.IsActive())
          {
            group.Add(currentCell);
            movingCellsSet.Remove(currentCell);
          }
        }

      }

    }

    movingCellsSet.Clear();
  }

}
