/*
 * Builds and runs a rectangular game board: cell and room models are made from the
 * GameController's board data, one cell view is spawned per slot, and wall objects are placed
 * where a room has a left or bottom wall. The class then answers queries by row and column and
 * sorts cells into spawn-point lists, plate-holding cells and groups of cells that travel
 * together. It moves those groups step by step by swapping a cell into an adjacent hole and
 * tweening the views and any ball riding on them. It also saves and restores the changed cells
 * through dictionaries and drives tutorial highlights. Create must run after Awake and before the
 * row/column queries, since those read the arrays that CreateBoard fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardCells: MonoBehaviour
{
    /// <summary>
    /// Template for every cell view; its width and height set the grid pitch together with space.
    /// </summary>
    public CellView prefabCell;
    public GameObject prefabWall;
    /// <summary>
    /// Gap between neighbouring cells, in the same units as the cell prefab size.
    /// </summary>
    public float space = 0.1f;
    /// <summary>
    /// Border added on each side of the board when its overall size is computed.
    /// </summary>
    public float margin = 0.2f;
    /// <summary>
    /// Minimum board width in cells used for the ambient size, so small boards still frame like a
    /// board this many columns wide.
    /// </summary>
    public int ambientCols = 9;

    /// <summary>
    /// Candidate object systems; GetCellObjectSystem picks the one whose visualTheme matches the
    /// current board.
    /// </summary>
    public CellObjectSystem[] cellObjectSystems;

    BoardData m_boardData;
    /// <summary>
    /// Cell views in row-major order, indexed row * cols + col; MoveCell swaps entries so each
    /// index always holds the view now sitting in that slot.
    /// </summary>
    IList<CellView> m_cells;
    /// <summary>
    /// Local position of each slot, in the same row-major order; unlike m_cells it is never
    /// swapped, so it stays the fixed target a view is tweened to.
    /// </summary>
    IList<Vector3> m_localPositions;
    /// <summary>
    /// Spawn-point lists, one per spawnPoint code 1 to 5, filled in CreateBoard and FromDict and
    /// read through GetSpawnCellModels.
    /// </summary>
    IList<CellModel> m_spawnCellModels;
    IList<CellModel> m_monsterSpawnCellModels;
    IList<CellModel> m_plateSpawnCellModels;
    IList<CellModel> m_artefactDiggerSpawnCellModels;
    IList<CellModel> m_artefactDragonSpawnCellModels;
    /// <summary>
    /// Views currently holding a plate; EmitPlates adds to it, UpdatePlates drops entries whose
    /// model lost its plate, and InitFlagsAndPlates rebuilds it.
    /// </summary>
    IList<CellView> m_cellsWithPlate;
    /// <summary>
    /// Groups of same-direction moving cells built by InitMovingGroups and advanced by MoveCells.
    /// </summary>
    IList<BoardCellGroup> m_movingCellGroups;

    /// <summary>
    /// Cell and room models indexed [row, col]; both are null between Clear and MakeFieldModels.
    /// </summary>
    CellModel[,] m_fieldModel;
    RoomModel[,] m_fieldRoomModel;

    /// <summary>
    /// Side length, in board units, of the square the camera must show: the largest of the
    /// ambient-column width, the board width and the board height.
    /// </summary>
    float m_ambientSize;

    VisualTheme m_visualTheme;
    CellObjectSystem m_cellObjectSystem;

    /// <summary>
    /// Number of burning cells counted while the board was built; it is not updated afterwards.
    /// </summary>
    int m_fireCellCount;
    public float ambientSize { get { return m_ambientSize; } }
    /// <summary>
    /// Both dimensions report 0 while no field model exists, so they are safe to read before
    /// Create.
    /// </summary>
    public int rows { get { return m_fieldModel == null ? 0 : m_fieldModel.GetLength(0); } }
    public int cols { get { return m_fieldModel == null ? 0 : m_fieldModel.GetLength(1); } }

    /// <summary>
    /// Creates the lists once per component; other methods assume they are non-null and only clear
    /// them.
    /// </summary>
    void Awake()
    {
        m_cells = new List<CellView>();
        m_localPositions = new List<Vector3>();
        m_spawnCellModels = new List<CellModel>();
        m_monsterSpawnCellModels = new List<CellModel>();
        m_plateSpawnCellModels = new List<CellModel>();
        m_artefactDiggerSpawnCellModels = new List<CellModel>();
        m_artefactDragonSpawnCellModels = new List<CellModel>();
        m_cellsWithPlate = new List<CellView>();
        m_movingCellGroups = new List<BoardCellGroup>();
    }

    /// <summary>
    /// Clears groups and lists; the cell views themselves are not destroyed here.
    /// </summary>
    void OnDestroy()
    {
        ClearMovingCellGroups();
        m_spawnCellModels.Clear();
        m_monsterSpawnCellModels.Clear();
        m_plateSpawnCellModels.Clear();
        m_artefactDiggerSpawnCellModels.Clear();
        m_artefactDragonSpawnCellModels.Clear();
        m_cellsWithPlate.Clear();
        m_cells.Clear();
        m_localPositions.Clear();
    }

    /// <summary>
    /// Lazily resolves and caches the object system: it falls back to the first entry and takes the
    /// first one whose visualTheme equals the board's theme. CreateBoard resets the cache so a new
    /// theme is picked up; an empty cellObjectSystems array makes the fallback index out of range.
    /// </summary>
    public CellObjectSystem GetCellObjectSystem()
    {
        if(m_cellObjectSystem == null)
        {
            m_cellObjectSystem = cellObjectSystems[0];
            foreach (var os in cellObjectSystems)
            {
                if(os.visualTheme == m_visualTheme)
                {
                    m_cellObjectSystem = os;
                    break;
                }
            }
        }
        return m_cellObjectSystem;
    }

	/// <summary>
	/// Rebuilds the whole board from the current board data; see CreateBoard.
	/// </summary>
	public void Create()
    {
        CreateBoard();
    }
    public bool IsCellsExist()
    {
        return m_cells.Count > 0;
    }

    /// <summary>
    /// Row-major lookup: with 7 columns, row 2 col 3 reads index 2 * 7 + 3 = 17.
    /// </summary>
    public CellView GetCell(int row, int col)
    {
        return m_cells[row * m_boardData.cols + col];
    }

    public CellModel GetCellModel(int row, int col)
    {
        return m_fieldModel[row, col];
    }

    public RoomModel GetRoomModel(int row, int col)
    {
        return m_fieldRoomModel[row, col];
    }

    public Vector3 GetLocalPosition(int row, int col)
    {
        return m_localPositions[row * m_boardData.cols + col];
    }

    /// <summary>
    /// World position of a slot, adding the board transform's position to the stored local offset.
    /// </summary>
    public Vector3 GetPosition(int row, int col)
    {
        return transform.position + m_localPositions[row * m_boardData.cols + col];
    }

    public int fireCellCount { get { return m_fireCellCount; } }

    /// <summary>
    /// Swaps the cell at (row, col) with the one at (newRow, newCol), and only when the destination
    /// is inside the grid and its model is a hole. The models are told their new coordinates, then
    /// both the model array and the view list are swapped; m_localPositions is left alone, so each
    /// view is afterwards out of place until MoveCellPosition animates it. Returns false when
    /// nothing moved; the source coordinates are not bounds-checked.
    /// </summary>
    public bool MoveCell(int row, int col, int newRow, int newCol)
    {
        bool retVal = false;
        if(m_fieldModel != null)
        {
            int rowNum = m_fieldModel.GetLength(0);
            int colNum = m_fieldModel.GetLength(1);
            if(newRow >= 0 && newRow < rowNum &&
               newCol >= 0 && newCol < colNum)
            {
                if(m_fieldModel[newRow, newCol].IsHole())
                {
                    CellModel cm1 = m_fieldModel[row, col];
                    CellModel cm2 = m_fieldModel[newRow, newCol];
                    CellView cv1 = m_cells[row * colNum + col];
                    CellView cv2 = m_cells[newRow * colNum + newCol];

                    cm2.Move(row, col);
                    cm1.Move(newRow, newCol);

                    m_fieldModel[row, col] = cm2;
                    m_fieldModel[newRow, newCol] = cm1;

                    m_cells[row * colNum + col] = cv2;
                    m_cells[newRow * colNum + newCol] = cv1;

                    retVal = true;
                }
            }
        }
        return retVal;
    }
    /// <summary>
    /// Converts a direction into a one-step offset; Top adds one to the row because row 0 is laid
    /// out lowest on screen (y grows with r in CreateBoard). Direction.None leaves the target equal
    /// to the source, which is not a hole in practice unless the cell itself is one.
    /// </summary>
    public bool MoveCell(int row, int col, Direction dir)
    {
        int nr = row;
        int nc = col;
        switch(dir)
        {
        case Direction.Top:
            ++nr;
            break;
        case Direction.Bottom:
            --nr;
            break;
        case Direction.Left:
            --nc;
            break;
        case Direction.Right:
            ++nc;
            break;
        }
        return MoveCell(row, col, nr, nc);
    }

    /// <summary>
    /// Sends both swapped views to the local positions of the slots they now occupy: active cells
    /// are tweened over t seconds, inactive ones are snapped in place at once.
    /// </summary>
    public void MoveCellPosition(int row1, int col1, int row2, int col2, float t, LeanTweenType easeType)
    {
        var cv1 = GetCell(row1, col1);
        Vector3 pos1 = GetLocalPosition(row1, col1);
        var cv2 = GetCell(row2, col2);
        Vector3 pos2 = GetLocalPosition(row2, col2);
        if(cv1.model.IsActive())
        {
            MoveCellViewTo(cv1, pos1, t, easeType);
        }
        else
        {
            cv1.gameObject.transform.localPosition = pos1;
        }
        if(cv2.model.IsActive())
        {
            MoveCellViewTo(cv2, pos2, t, easeType);
        }
        else
        {
            cv2.gameObject.transform.localPosition = pos2;
        }
    }

    /// <summary>
    /// Starts the view's moving helper before the tween and stops it in the completion callback;
    /// mcv is captured so the callback uses the same helper.
    /// </summary>
    private void MoveCellViewTo(CellView cv, Vector3 pos, float t, LeanTweenType easeType)
    {
        var mcv = cv.movingCellView;
        if (mcv != null)
            mcv.Move();
        LeanTween.moveLocal(cv.gameObject, pos, t).setEase(easeType).setOnComplete(x => { if (mcv != null) mcv.Stop(); });
    }


    /// <summary>
    /// Advances every moving group by one cell step and reports whether any cell actually moved.
    /// </summary>
    public bool MoveCells(BoardBalls boardBalls)
    {
        bool result = false;
        for(int i = 0; i < m_movingCellGroups.Count; ++i)
        {
            var bcg = m_movingCellGroups[i];
            bool canMove = bcg.CanMove(this);

            // A group that cannot continue reverses and is tested again, so groups bounce back and
            // forth between obstacles.
            if(!canMove)
            {
                // Backward move
                bcg.FlipDirection(this, true);
                canMove = bcg.CanMove(this);
            }
            if(canMove)
            {
                // Reset rewinds the group's iterator before walking its cells with Next until it
                // returns null.
                bcg.Reset();
                var dir = bcg.direction;
                CellModel cellModel = bcg.Next();
                while(cellModel != null)
                {
                    int initialRow = cellModel.row;
                    int initialCol = cellModel.col;
                    // The ball is looked up before the swap, while the model still holds its old
                    // coordinates.
                    BallModel ballModel = boardBalls.GetBallModel(cellModel);
                    if(MoveCell(initialRow, initialCol, dir))
                    {
                        result = true;
                        // Read after MoveCell, which passed this model the destination
                        // coordinates, so row and col are the slot it moved into.
                        int row = cellModel.row;
                        int col = cellModel.col;
                        float moveTime = 0.5f;
                        LeanTweenType moveEaseType = LeanTweenType.linear;

                        MoveCellPosition(initialRow, initialCol, row, col, moveTime, moveEaseType);
                        if(ballModel != null)
                        {
                            boardBalls.MoveBallToAnotherCell(ballModel, row, col);
                            if(ballModel.view != null)
                            {
                                Vector3 pos = GetLocalPosition(row, col);
                                // The ball keeps its own depth so it stays drawn above the cell
                                // while sliding with it.
                                pos.z = ballModel.view.transform.localPosition.z;
                                LeanTween.moveLocal(ballModel.view.gameObject, pos, moveTime).setEase(moveEaseType);
                            }
                        }
                    }

                    cellModel = bcg.Next();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Partitions the set into groups: it takes any remaining cell, then scans along its axis (the
    /// column for Top/Bottom, the row for Left/Right) in both directions. Active cells with the
    /// same direction join the group; the scan in that direction stops at the first active cell
    /// with no direction, while inactive cells and cells with another direction are passed over.
    /// The caller's set is consumed and left empty.
    /// </summary>
    void InitMovingGroups(HashSet<CellModel> movingCellsSet)
    {
        int rows = m_fieldModel.GetLength(0);
        int cols = m_fieldModel.GetLength(1);

        while (movingCellsSet.Count > 0)
        {
            CellModel cellModel = null;
            // Takes an arbitrary element of the set as the group's seed; HashSet has no indexer.
            foreach(var cm in movingCellsSet)
            {
                cellModel = cm;
                break;
            }
            var bcg = new BoardCellGroup();
            m_movingCellGroups.Add(bcg);
            bcg.Add(cellModel);
            movingCellsSet.Remove(cellModel);

            int row = cellModel.row;
            int col = cellModel.col;
            var dir = cellModel.direction;
            if(dir == Direction.Top || dir == Direction.Bottom)
            {
                for(int r = row + 1;r < rows; ++r)
                {
                    var cm = GetCellModel(r, col);
                    if(cm.direction == Direction.None && cm.IsActive()) break;
                    if(cm.direction == dir && cm.IsActive())
                    {
                        bcg.Add(cm);
                        movingCellsSet.Remove(cm);
                    }
                }
                for(int r = row - 1; r >= 0; --r)
                {
                    var cm = GetCellModel(r, col);
                    if(cm.direction == Direction.None && cm.IsActive()) break;
                    if(cm.direction == dir && cm.IsActive())
                    {
                        bcg.Add(cm);
                        movingCellsSet.Remove(cm);
                    }
                }
            }
            else if(dir == Direction.Left || dir == Direction.Right)
            {
                for(int c = col + 1; c < cols; ++c)
                {
                    var cm = GetCellModel(row, c);
                    if(cm.direction == Direction.None && cm.IsActive()) break;
                    if(cm.direction == dir && cm.IsActive())
                    {
                        bcg.Add(cm);
                        movingCellsSet.Remove(cm);
                    }
                }
                for(int c = col -1; c >= 0; --c)
                {
                    var cm = GetCellModel(row, c);
                    if(cm.direction == Direction.None && cm.IsActive()) break;
                    if(cm.direction == dir && cm.IsActive())
                    {
                        bcg.Add(cm);
                        movingCellsSet.Remove(cm);
                    }
                }
            }
        }
        movingCellsSet.Clear();
    }

    /// <summary>
    /// Maps a spawnPoint code to its list: 1 general, 2 monster, 3 plate, 4 and 5 artefact lists;
    /// any other code returns null. The live list is returned, so callers see later changes.
    /// </summary>
    public IList<CellModel> GetSpawnCellModels(int spawnPointType)
    {
        switch(spawnPointType)
        {
        case 1:
            return m_spawnCellModels;
        case 2:
            return m_monsterSpawnCellModels;
        case 3:
            return m_plateSpawnCellModels;
        case 4:
            return m_artefactDiggerSpawnCellModels;
        case 5:
            return m_artefactDragonSpawnCellModels;
        default:
            return null;
        }
    }

    /// <summary>
    /// Same code mapping as GetSpawnCellModels, returning false for unknown codes instead of null.
    /// </summary>
    public bool HasSpawnPoints(int spawnPointType)
    {
        switch(spawnPointType)
        {
        case 1:
            return m_spawnCellModels.Count > 0;
        case 2:
            return m_monsterSpawnCellModels.Count > 0;
        case 3:
            return m_plateSpawnCellModels.Count > 0;
        case 4:
            return m_artefactDiggerSpawnCellModels.Count > 0;
        case 5:
            return m_artefactDragonSpawnCellModels.Count > 0;
        default:
            return false;
        }
    }

    public void Unhighlight()
    {
        foreach(var cv in m_cells)
        {
            cv.Unhighlight();
        }
    }

    void ClearMovingCellGroups()
    {
        foreach(var bcg in m_movingCellGroups)
        {
            bcg.CleanUp();
        }
        m_movingCellGroups.Clear();
    }

    /// <summary>
    /// Resets all board state: detaches and destroys each cell view, clears every list and the
    /// field arrays so CreateBoard can start from an empty board.
    /// </summary>
    void Clear()
    {
        m_fireCellCount = 0;
        ClearMovingCellGroups();
        foreach (var c in m_cells)
        {
            // Unparented before Destroy, which only takes effect at frame end, so the old views
            // stop counting as children of the board at once.
            c.transform.parent = null;
            GameObject.Destroy(c.gameObject);
        }
        m_spawnCellModels.Clear();
        m_monsterSpawnCellModels.Clear();
        m_plateSpawnCellModels.Clear();
        m_artefactDiggerSpawnCellModels.Clear();
        m_artefactDragonSpawnCellModels.Clear();
        m_cellsWithPlate.Clear();
        m_cells.Clear();
        m_localPositions.Clear();

        ClearFieldModels();
    }

    /// <summary>
    /// Handles either array being null by taking the dimensions from whichever exists; room models
    /// get CleanUp before being dropped.
    /// </summary>
    void ClearFieldModels()
    {
        if(m_fieldModel == null && m_fieldRoomModel == null)
        {
            return;
        }
        int rows = (m_fieldModel != null) ? m_fieldModel.GetLength(0) : m_fieldRoomModel.GetLength(0);
        int cols = (m_fieldModel != null) ? m_fieldModel.GetLength(1) : m_fieldRoomModel.GetLength(1);
        for(int r = 0; r < rows; ++r)
        {
            for(int c = 0; c < cols; ++c)
            {
                if(m_fieldModel != null)
                {
                    m_fieldModel[r, c] = null;
                }
                if(m_fieldRoomModel != null)
                {
                    if(m_fieldRoomModel[r,c] != null)
                    {
                        m_fieldRoomModel[r,c].CleanUp();
                        m_fieldRoomModel[r,c] = null;
                    }
                }
            }
        }
        m_fieldModel = null;
        m_fieldRoomModel = null;
    }

    /// <summary>
    /// Allocates both grids at the board data's size and wraps each data cell and room in a fresh
    /// model.
    /// </summary>
    void MakeFieldModels()
    {
        int rows = m_boardData.rows;
        int cols = m_boardData.cols;

        m_fieldModel = new CellModel[rows, cols];
        m_fieldRoomModel = new RoomModel[rows, cols];
        for(int r = 0; r < rows; ++r)
        {
            for(int c = 0; c < cols; ++c)
            {
                m_fieldModel[r, c] = new CellModel(m_boardData.GetCell(r, c));
                m_fieldRoomModel[r, c] = new RoomModel(m_boardData.GetRoom(r, c));
            }
        }
    }

    /// <summary>
    /// Full rebuild: clears old state, fetches board data from the object tagged GameController,
    /// makes the models, then creates views, walls, spawn lists and moving groups, and finally fits
    /// the camera in portrait mode.
    /// </summary>
    void CreateBoard()
    {
        Clear();

        // Reset rotation before calculating positions
        transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        m_boardData = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().boardData;
        m_visualTheme = m_boardData.parameters.visualTheme;
        // Drops the cached object system so the next GetCellObjectSystem call matches the new
        // theme.
        m_cellObjectSystem = null;
        m_fireCellCount = 0;

        MakeFieldModels();

        float w = prefabCell.width;
        float h = prefabCell.height;

        // Overall extent is cells plus gaps between them plus a margin on both sides; with w = 1,
        // space = 0.1, margin = 0.2 and 9 ambient columns it is 9 + 0.8 + 0.4 = 10.2.
        m_ambientSize = w * ambientCols + space * (ambientCols - 1) + margin * 2.0f;
        float bsize = w * m_boardData.cols + space * (m_boardData.cols - 1) + margin * 2.0f;
        float fsize = h * m_boardData.rows + space * (m_boardData.rows - 1) + margin * 2.0f;
        m_ambientSize = Mathf.Max(m_ambientSize, Mathf.Max(bsize, fsize));

        HashSet<CellModel> movingCellsSet = new HashSet<CellModel>();
        for (int r = 0; r < m_boardData.rows; ++r)
        {
            for (int c = 0; c < m_boardData.cols; ++c)
            {
                CellModel cm = GetCellModel(r, c);
                RoomModel rm = GetRoomModel(r, c);
                if(cm.isBurning)
                {
                    ++m_fireCellCount;
                }
                // Each cell joins at most one spawn list according to its code; 0 or any other
                // code joins none.
                switch(cm.spawnPoint)
                {
                case 1:
                    m_spawnCellModels.Add(cm);
                    break;
                case 2:
                    m_monsterSpawnCellModels.Add(cm);
                    break;
                case 3:
                    m_plateSpawnCellModels.Add(cm);
                    break;
                case 4:
                    m_artefactDiggerSpawnCellModels.Add(cm);
                    break;
                case 5:
                    m_artefactDragonSpawnCellModels.Add(cm);
                    break;
                }
                // Views are appended in row-major order, which is what the row * cols + col
                // indexing relies on.
                var cell = Instantiate(prefabCell) as CellView;
                cell.transform.parent = transform;
                cell.transform.rotation = transform.rotation;
                cell.SetModel(cm);
                // Centres the grid on the board origin: with w = 1, space = 0.1, margin = 0.2 and
                // 3 columns, bsize = 3.6, so column 0 sits at x = 0.2 - 1.3 = -1.1 and column 2 at
                // 2.2 + 0.2 - 1.3 = 1.1. The random depth between 0.5 and 0.6 gives each cell a
                // slightly different z.
                var pos = new Vector3(c * (w + space) + margin - (bsize - w) * 0.5f, r * (h + space) + margin - (fsize - h) * 0.5f, UnityEngine.Random.Range(0.5f, 0.6f));
                cell.transform.localPosition = pos;
                m_cells.Add(cell);
                m_localPositions.Add(pos);

                if(rm.leftWall != 0)
                {
                    var wall = Instantiate(prefabWall) as GameObject;
                    wall.transform.parent = transform;
                    // Half a pitch to the left of the cell centre puts the wall on the shared edge
                    // with the left neighbour.
                    wall.transform.localPosition = new Vector3(-(w + space) * 0.5f, 0.0f, 0.0f) + pos;
                    rm.leftWallView = wall;
                }
                if(rm.bottomWall != 0)
                {
                    var wall = Instantiate(prefabWall) as GameObject;
                    wall.transform.parent = transform;
                    // The wall prefab is rotated a quarter turn to lie horizontally, then placed
                    // half a pitch below the cell on its bottom edge.
                    wall.transform.Rotate(Vector3.forward, 90.0f);
                    wall.transform.localPosition = new Vector3(0.0f, -(h + space) * 0.5f, 0.0f) + pos;
                    rm.bottomWallView = wall;
                }


                // Only active cells with a direction become moving cells.
                if(cm.direction != Direction.None && cm.IsActive())
                {
                    movingCellsSet.Add(cm);
                }
            }
        }
        InitMovingGroups(movingCellsSet);

        // In portrait, the orthographic size (half the visible height) is set so the ambient
        // square fills boardHeightFraction of the screen height: ambient 10.2 and fraction 0.6
        // give 10.2 * 0.5 / 0.6 = 8.5. The effect camera copies it so effects line up with the
        // board.
        if (Screen.width < Screen.height)
        {
            var boardHeightFraction = CommonSpace.instance.gameController.gameEvents.boardHeightFraction;
            float ambientHeightPixels = boardHeightFraction * Screen.height;
            Camera.main.orthographicSize = m_ambientSize * 0.5f * Screen.height / ambientHeightPixels;
            CommonSpace.instance.gameEffectCamera.orthographicSize = Camera.main.orthographicSize;
        }
    }

    /// <summary>
    /// Collects the up to eight surrounding views whose models are active; offsets that fall
    /// outside the grid are skipped, so a corner cell yields at most three.
    /// </summary>
    public IList<CellView> GetAdjacentCellViews(int row1, int col1)
    {
        IList<CellView> result = new List<CellView>();
        int[] offRowArray = { -1, -1, -1,  0, 0,  1, 1, 1 };
        int[] offColArray = { -1,  0,  1, -1, 1, -1, 0, 1 };

        for(int n = 0; n < offRowArray.Length; ++n)
        {
            int offRow = offRowArray[n];
            int offCol = offColArray[n];

            int col = col1 + offRow;
            int row = row1 + offCol;
            if(col > -1 && row > -1 && col < m_boardData.cols && row < m_boardData.rows)
            {
                var cv = GetCell(row, col);
                if(cv != null && cv.model.IsActive())
                {
                    result.Add(cv);
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Scans row by row and returns every model whose IsForMovingArtefact check passes; an empty
    /// list when none do.
    /// </summary>
    public IList<CellModel> GetCellsForNewBall()
    {
        IList<CellModel> result = new List<CellModel>();
        int rows = m_fieldModel.GetLength(0);
        int cols = m_fieldModel.GetLength(1);
        for(int r = 0; r < rows; ++r)
        {
            for(int c = 0; c < cols; ++c)
            {
                var cm = m_fieldModel[r, c];
                if(cm.IsForMovingArtefact())
                {
                    result.Add(cm);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Converts the cell's world position to viewport coordinates (0 to 1 across the screen) before
    /// handing it to the event effect.
    /// </summary>
    public void NoPath(int row, int col)
    {
        var cell = GetCell(row, col);
        var pos = Camera.main.WorldToViewportPoint(cell.transform.position);
        CommonSpace.instance.gameController.gameEvents.NoPathEffect(pos);
    }
    public void NoMove(int row, int col)
    {
        var cell = GetCell(row, col);
        var pos = Camera.main.WorldToViewportPoint(cell.transform.position);
        CommonSpace.instance.gameController.gameEvents.NoMoveEffect(pos);
    }

    /// <summary>
    /// Only on plate boards: tops plates up to a target, placing them on random free cells. The
    /// target is the smaller of limit and the plate spawn-cell count (capped by platesOnBoard when
    /// isLimit is set), or platesOnBoard when there are no plate spawn cells. Example: limit 5,
    /// three plate spawn cells, isLimit with platesOnBoard 2 gives target min(5, 2) = 2; with one
    /// plate already down, one more is placed. Returns true if any plate was added.
    /// </summary>
    public bool EmitPlates(int limit)
    {
        bool result = false;

        if(m_boardData.kind == GameKind.Plates)
        {
            // Code 3 restricts placement to plate spawn cells; 0 lets GetCellsForPlates use every
            // active cell.
            int spawnPointType = HasSpawnPoints(3) ? 3 : 0;
            BoardDataParams bdp = m_boardData.parameters;
            int platesSpawnNum = GetSpawnCellModels(3).Count;
            if(platesSpawnNum > 0 && bdp.isLimit && platesSpawnNum > bdp.platesOnBoard)
            {
                platesSpawnNum = bdp.platesOnBoard;
            }
            int leftLimit = Mathf.Min(limit, platesSpawnNum > 0 ? platesSpawnNum : bdp.platesOnBoard);
            int platesNum = GetPlatesOnBoard();
            bool needEmit = platesNum < leftLimit;
            if(needEmit)
            {
                int platesToAdd = leftLimit - platesNum;
                var cellsForPlates = GetCellsForPlates(spawnPointType);
                // Stops early when free cells run out, so fewer plates than requested may be
                // placed.
                while(platesToAdd > 0 && cellsForPlates.Count > 0)
                {
                    int ind = UnityEngine.Random.Range(0, cellsForPlates.Count);
                    var cv = cellsForPlates[ind];
                    m_cellsWithPlate.Add(cv);
                    // Each chosen cell is removed from the candidates so no cell gets two plates
                    // in one call.
                    cellsForPlates.RemoveAt(ind);
                    cv.model.plate = true;
                    cv.ModelChanged();
                    result = true;
                    --platesToAdd;
                }
            }
        }

        return result;
    }

    public int GetPlatesOnBoard()
    {
        return m_cellsWithPlate.Count;
    }

    /// <summary>
    /// Walks the list from the end so RemoveAt does not shift unvisited entries, dropping at most
    /// removed entries whose model no longer has a plate.
    /// </summary>
    public void UpdatePlates(int removed)
    {
        for(int i = m_cellsWithPlate.Count-1; removed > 0 && i >= 0; --i)
        {
            if(!m_cellsWithPlate[i].model.plate)
            {
                m_cellsWithPlate.RemoveAt(i);
                --removed;
            }
        }
    }

    /// <summary>
    /// Returns views without a plate: from the plate spawn list when spawnPointType is 3, otherwise
    /// from every active cell.
    /// </summary>
    IList<CellView> GetCellsForPlates(int spawnPointType)
    {
        IList<CellView> result = new List<CellView>();
        // If board spawn points available add cells from spawn point list
        if(spawnPointType == 3)
        {
            foreach(var spawnCell in m_plateSpawnCellModels)
            {
                if(!spawnCell.plate)
                {
                    result.Add(GetCell(spawnCell.row, spawnCell.col));
                }
            }
        }
        // Collect all cells on board
        else
        {
            foreach(var cv in m_cells)
            {
                if(cv.model.IsActive() && !cv.model.plate)
                {
                    result.Add(cv);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Scans row by row and returns the view of the first cell whose model has a non-zero
    /// infoElement, or null when none does.
    /// </summary>
    public CellView GetGameInfoCell(GameInfoElement element)
    {
        int rowNum = m_fieldModel.GetLength(0);
        int colNum = m_fieldModel.GetLength(1);
        for(int row = 0; row < rowNum; ++row)
        {
            for(int col = 0; col < colNum; ++col)
            {
                var cm = m_fieldModel[row, col];
                if(cm.infoElement != 0)
                {
                    return GetCell(cm.row, cm.col);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Saves only the changed cells under key "c"; an empty dictionary is returned before any board
    /// exists.
    /// </summary>
    public IDictionary<string, object> ToDict()
    {
        IDictionary<string, object> retVal = new Dictionary<string, object>();
        if(m_boardData != null)
        {
            retVal["c"] = GetArrayModifiedCells();
        }
        return retVal;
    }

    /// <summary>
    /// Includes active cells that carry a flag, a plate or are moving, each serialized by its
    /// model's ToDict.
    /// </summary>
    IDictionary<string, object>[] GetArrayModifiedCells()
    {
        var list = new List<IDictionary<string, object> >();
        int rowNum = m_fieldModel.GetLength(0);
        int colNum = m_fieldModel.GetLength(1);
        for(int r = 0; r < rowNum; ++r)
        {
            for(int c = 0; c < colNum; ++c)
            {
                var cm = m_fieldModel[r, c];
                if(cm.IsActive() && (cm.flag || cm.plate || cm.isMoving))
                {
                    list.Add(cm.ToDict());
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Rebuilds m_cellsWithPlate from the models and refreshes views that show a plate or flag, for
    /// example after FromDict, which does not touch that list.
    /// </summary>
    public void InitFlagsAndPlates()
    {
        m_cellsWithPlate.Clear();
        foreach(var c in m_cells)
        {
            if(c.model.plate)
            {
                m_cellsWithPlate.Add(c);
                c.ModelChanged();
            }
            if(c.model.flag)
            {
                c.ModelChanged();
            }
        }
    }

    /// <summary>
    /// Restores what ToDict saved: moving cells, plates and flags are first reset, then each entry
    /// is applied by its "r" and "c" coordinates. A bad entry is logged and skipped so the rest
    /// still load; the outer catch logs a failure to read the "c" list itself. Moving cells are put
    /// back into spawn lists and regrouped at the end.
    /// </summary>
    public void FromDict(IDictionary<string, object> dict)
    {
        if(m_fieldModel != null && dict != null && dict.ContainsKey("c"))
        {
            ClearMovingCellsAndPlatesAndFlags();
            try
            {
                HashSet<CellModel> movingCellModels = new HashSet<CellModel>();
                IList<object> cells = (IList<object>)dict["c"];
                foreach(IDictionary<string, object> cellDict in cells)
                {
                    try
                    {
                        int row = Helper.ToInt(cellDict["r"]);
                        int col = Helper.ToInt(cellDict["c"]);
                        var cm = m_fieldModel[row, col];
                        if(cm != null)
                        {
                            cm.FromDict(cellDict);
                            if(cm.isMoving)
                            {
                                movingCellModels.Add(cm);
                                // Only moving cells are re-added to spawn lists, because the reset
                                // step removed just those; static spawn cells were never taken
                                // out.
                                switch(cm.spawnPoint)
                                {
                                case 1:
                                    m_spawnCellModels.Add(cm);
                                    break;
                                case 2:
                                    m_monsterSpawnCellModels.Add(cm);
                                    break;
                                case 3:
                                    m_plateSpawnCellModels.Add(cm);
                                    break;
                                case 4:
                                    m_artefactDiggerSpawnCellModels.Add(cm);
                                    break;
                                case 5:
                                    m_artefactDragonSpawnCellModels.Add(cm);
                                    break;
                                }
                            }
                            var cv = GetCell(row, col);
                            cv.ModelChanged();
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                InitMovingGroups(movingCellModels);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Turns every moving cell back into a plain cell by zeroing type, direction, spawnPoint and
    /// modifier and removing it from all spawn lists, and strips every flag and plate. Activity is
    /// read before the reset so the view is refreshed for cells that were visible before it.
    /// </summary>
    void ClearMovingCellsAndPlatesAndFlags()
    {
        ClearMovingCellGroups();
        int r,r1;
        for(r = 0, r1 = m_fieldModel.GetLength(0); r < r1; ++r)
        {
            int c, c1;
            for(c = 0, c1 = m_fieldModel.GetLength(1); c < c1; ++c)
            {
                var cm = m_fieldModel[r, c];
                bool isActive = cm.IsActive();
                bool modelChanged = false;
                if(cm.isMoving)
                {
                    cm.type = 0;
                    cm.direction = Direction.None;
                    cm.spawnPoint = 0;
                    cm.modifier = 0;
                    m_spawnCellModels.Remove(cm);
                    m_monsterSpawnCellModels.Remove(cm);
                    m_plateSpawnCellModels.Remove(cm);
                    m_artefactDiggerSpawnCellModels.Remove(cm);
                    m_artefactDragonSpawnCellModels.Remove(cm);
                    modelChanged = true;
                }
                if(cm.plate || cm.flag)
                {
                    cm.flag = false;
                    cm.plate = false;
                    modelChanged = true;
                }
                if(isActive && modelChanged)
                {
                    var cv = GetCell(cm.row, cm.col);
                    cv.ModelChanged();
                }
            }
        }
    }

    public void PunchEffect()
    {
        // Cancelling first stops a running punch or quake from stacking with the new tween.
        LeanTween.cancel(gameObject);  // To cancel previous tweens
        // Punch easing moves the board down by 0.1 and back over 0.3 seconds after a 0.02 second
        // delay.
        LeanTween.moveLocalY(gameObject, -0.1f, 0.3f).setEase(LeanTweenType.punch).setDelay(0.02f);
    }

    public void QuakeEffect()
    {
        LeanTween.cancel(gameObject);  // To cancel previous tweens
        // Seven clamped loops of 0.05 seconds shake the board sideways for about 0.35 seconds.
        LeanTween.moveLocalX(gameObject, 0.1f, 0.05f).setEase(LeanTweenType.easeShake).setLoopClamp().setLoopCount(7);
    }


    /// <summary>
    /// Replaces all tutorial markings: ClearTutorialData wipes them and records cells that lost a
    /// flag or plate, then each "cells" entry sets source, target, info element, flag and plate,
    /// with missing optional keys read as 0. Cells that get their flag or plate back are taken out
    /// of those sets, so only cells whose marking really disappeared get ModelChanged at the end.
    /// </summary>
    public void TutorialDataFromDict(IDictionary<string, object> dict)
    {
        HashSet<CellModel> flagCellModels = new HashSet<CellModel>();
        HashSet<CellModel> plateCellModels = new HashSet<CellModel>();
        ClearTutorialData(flagCellModels, plateCellModels);

        if(dict != null && dict.ContainsKey("cells"))
        {
            IList<object> cells = (IList<object>)dict["cells"];
            foreach(var o in cells)
            {
                IDictionary<string, object> cellDict = (IDictionary<string, object>)o;

                int row = Helper.ToInt(cellDict["r"]);
                int col = Helper.ToInt(cellDict["c"]);
                int src = cellDict.ContainsKey("src") ? Helper.ToInt(cellDict["src"]) : 0;
                int trg = cellDict.ContainsKey("trg") ? Helper.ToInt(cellDict["trg"]) : 0;
                int ie = cellDict.ContainsKey("ie") ? Helper.ToInt(cellDict["ie"]) : 0;
                int f = cellDict.ContainsKey("f") ? Helper.ToInt(cellDict["f"]) : 0;
                int p = cellDict.ContainsKey("p") ? Helper.ToInt(cellDict["p"]) : 0;

                var cm = GetCellModel(row, col);
                cm.tutorSource = src;
                cm.tutorTarget = trg;
                cm.infoElement = ie;
                cm.flag = f != 0;
                cm.plate = p != 0;
                if(cm.flag && flagCellModels.Contains(cm))
                {
                    flagCellModels.Remove(cm);
                }
                if(cm.plate && plateCellModels.Contains(cm))
                {
                    plateCellModels.Remove(cm);
                }
            }
        }

        foreach(var cm in flagCellModels)
        {
            var cv = GetCell(cm.row, cm.col);
            cv.ModelChanged();
        }
        foreach(var cm in plateCellModels)
        {
            var cv = GetCell(cm.row, cm.col);
            cv.ModelChanged();
        }
    }

    /// <summary>
    /// Zeroes tutor source, target and info element on every cell, clears flags and plates, and
    /// adds the cells that had them to the caller's sets.
    /// </summary>
    public void ClearTutorialData(HashSet<CellModel> flagCells, HashSet<CellModel> plateCells)
    {
        var rows = m_fieldModel.GetLength(0);
        var cols = m_fieldModel.GetLength(1);
        for(int row = 0; row < rows; ++row)
        {
            for(int col = 0; col < cols; ++col)
            {
                var cm = m_fieldModel[row, col];
                if(cm.tutorSource != 0)
                {
                    cm.tutorSource = 0;
                }
                if(cm.tutorTarget != 0)
                {
                    cm.tutorTarget = 0;
                }
                if(cm.infoElement != 0)
                {
                    cm.infoElement = 0;
                }
                if(cm.flag)
                {
                    cm.flag = false;
                    flagCells.Add(cm);
                }
                if(cm.plate)
                {
                    cm.plate = false;
                    plateCells.Add(cm);
                }
            }
        }
    }

    public CellModel GetCellTutorSource()
    {
        var rows = m_fieldModel.GetLength(0);
        var cols = m_fieldModel.GetLength(1);
        for(int row = 0; row < rows; ++row)
        {
            for(int col = 0; col < cols; ++col)
            {
                var cm = m_fieldModel[row, col];
                if(cm.tutorSource != 0)
                {
                    return cm;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// With a null cm the first tutor source found is used; returns false when there is none.
    /// </summary>
    public bool ShowTutorSource(CellModel cm, bool show)
    {
        if(cm == null)
        {
            cm = GetCellTutorSource();
        }
        if(cm != null)
        {
            var cv = GetCell(cm.row, cm.col);
            cv.ShowTutorSource(show);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The break leaves only the column loop, so the scan continues with the next row and the first
    /// target cell of each row is shown; returns true if any target was found.
    /// </summary>
    public bool ShowTutorTarget(bool show)
    {
        bool retVal = false;
        var rows = m_fieldModel.GetLength(0);
        var cols = m_fieldModel.GetLength(1);
        for(int row = 0; row < rows; ++row)
        {
            for(int col = 0; col < cols; ++col)
            {
                var cm = m_fieldModel[row, col];
                if(cm.tutorTarget != 0)
                {
                    var cv = GetCell(cm.row, cm.col);
                    cv.ShowTutorTarget(show);
                    retVal = true;
                    break;
                }
            }
        }
        return retVal;
    }
    /// <summary>
    /// Finds a tutor source and target, with a cell marked as both counting as target, and asks
    /// BoardBalls for a path between them. The path is drawn through the PathRenderer on this
    /// object using a cell pitch widened by the gap on both sides; nothing is drawn unless both
    /// ends exist.
    /// </summary>
    public void ShowSourceTargetPath(BoardBalls boardBalls)
    {
        CellModel cmSource = null;
        CellModel cmTarget = null;
        var rows = m_fieldModel.GetLength(0);
        var cols = m_fieldModel.GetLength(1);
        for(int row = 0; row < rows; ++row)
        {
            for(int col = 0; col < cols; ++col)
            {
                var cm = m_fieldModel[row, col];
                if(cm.tutorTarget != 0)
                {
                    cmTarget = cm;
                    if(cmSource != null)
                    {
                        break;
                    }
                }
                else if(cm.tutorSource != 0)
                {
                    cmSource = cm;
                    if(cmTarget != null)
                    {
                        break;
                    }
                }
            }
            if(cmSource != null && cmTarget != null)
            {
                break;
            }
        }
        if(cmSource != null && cmTarget != null)
        {
            var path = boardBalls.GetGeneralPath(cmSource.row, cmSource.col, cmTarget.row, cmTarget.col);
            GetComponent<PathRenderer>().CreatePath(this, path, prefabCell.width + space*2.0f, prefabCell.height + space*2.0f);
        }
    }
    /// <summary>
    /// Hides whatever path ShowSourceTargetPath drew, using the same PathRenderer component.
    /// </summary>
    public void HideSourceTargetPath()
    {
        GetComponent<PathRenderer>().HidePath();
    }
}
