/*
 * Models snake-like pythons on the game board: each Python is an ordered chain of artefact models
 * from head (index 0) to tail, with a HashSet mirroring the list for membership checks, and
 * Pythons manages a group of them. Create lays a chain along a random walk of free cells, and each
 * step without player success moves the head forward, either eating a ball and growing one segment
 * behind the head or pulling the body along. After changes UpdateDirections recomputes every
 * segment's direction and back direction, and chains are saved and restored as dictionaries of
 * cell coordinates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;


public class Python {

    private ArtefactType m_type;
    /// <summary>
    /// List and set hold the same models; every method here that changes one also changes the
    /// other.
    /// </summary>
    private IList<ArtefactModel> m_artefactModels;
    private HashSet<ArtefactModel> m_artefactModelsSet;

    public Python(ArtefactType type) {
        m_type = type;
        m_artefactModels = new List<ArtefactModel>();
        m_artefactModelsSet = new HashSet<ArtefactModel>();
    }

    /// <summary>
    /// Parameterless form used when restoring saved data; FromDict then overwrites the type.
    /// </summary>
    public Python() : this(ArtefactType.Python) {

    }

    public ArtefactModel this[int index] {
        get { return m_artefactModels[index]; }
    }

    public int Length {
        get { return m_artefactModels.Count; }
    }

    /// <summary>
    /// Начальное заполнение случайными элементами в доступных ячейках
    /// </summary>
    public void Create(int length, IList<int> arrIdxFreeCell, BoardData boardData, BoardBalls boardBalls) {
        // Nothing is created for a non-positive length or when there are no free cells.
        if (length < 1 || arrIdxFreeCell.Count == 0) return;

        var hashIndexFreeCell = new HashSet<int>(arrIdxFreeCell);

        var lst = new List<IList<int>>();
        int maxLength = -1;
        int maxIndex = -1;
        // Up to three random walks are tried and the longest is kept; the strict comparison keeps
        // the earliest of equal lengths, and a full-length walk ends the search. Example: for
        // length 5, attempts of 3 and then 5 cells stop after the second.
        for (int i = 3; i > 0; --i) {
            var lstIndices = FindIndices(length, arrIdxFreeCell, hashIndexFreeCell, boardData, boardBalls);
            lst.Add(lstIndices);
            if (maxLength < lstIndices.Count) {
                maxLength = lstIndices.Count;
                maxIndex = lst.Count - 1;
            }
            if (maxLength == length) {
                break;
            }
        }
      
        // Every walk holds at least its start cell, so the first attempt already sets maxIndex.
        var indices = lst[maxIndex];
        lst.Clear();

        // Indices are in walk order, so the walk's start cell becomes the head.
        foreach (var idx in indices) {
            int r, c;
            boardBalls.IndexToPos(idx, out r, out c);
            var am = (boardBalls.MakeArtefactModel(r, c, m_type) as ArtefactModel);
            m_artefactModels.Add(am);
            m_artefactModelsSet.Add(am);
        }

        // Directions are derived only once all segments exist, since each depends on its
        // neighbour.
        UpdateDirections();
    }

    /// <summary>
    /// Column difference wins over row difference; a smaller row gives Bottom, and a larger row or
    /// the same cell falls through to Top. Example: from (2,3) to (4,3) gives Top, to (2,1) gives
    /// Left.
    /// </summary>
    public static Direction DirectionFromTo(ArtefactModel amFrom, ArtefactModel amTo) {
        var dir = Direction.Top;
        if (amTo.col < amFrom.col) {
            dir = Direction.Left;
        } else if (amTo.col > amFrom.col) {
            dir = Direction.Right;
        } else if (amTo.row < amFrom.row) {
            dir = Direction.Bottom;
        }

        return dir;
    }

    /// <summary>
    /// Обновление питона на шаге игры
    /// </summary>
    public bool StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess) {
        // Returns true only when a move was attempted; the python stays put on a successful player
        // step.
        var result = false;
        if (!isPlayerSuccess) {
            Move(boardData, boardBalls);
            result = true;
        }
        return result;
    }

    public bool BelongsTo(ArtefactModel am) {
        return m_artefactModelsSet.Contains(am);
    }

    public bool IsHead(ArtefactModel am) {
        // Reference comparison against the first segment; false for an empty python.
        return m_artefactModels.Count > 0 && m_artefactModels[0] == am;
    }

    public void ChangeDir() {
        // Requires at least one segment.
        var amHead = m_artefactModels[0];
        // With a body, the direction toward the second segment and the current direction are
        // passed as exclusions; a lone segment is also the tail, so its back direction is
        // refreshed too.
        if (m_artefactModels.Count > 1) {
            amHead.UpdateDirection(ArtefactModel.GetRandomDirectionExclude(DirectionFromTo(amHead, m_artefactModels[1]), amHead.dir));
        } else {
            amHead.UpdateDirection(ArtefactModel.GetRandomDirectionExclude(amHead.dir, amHead.dir));
            UpdateLastElementBackDirection();
        }
        if (amHead.view != null) amHead.view.ModelChanged();
    }

    public void Move(BoardData boardData, BoardBalls boardBalls) {
        int newRow;
        int newCol;
        // Target is one cell from the head in its current direction, as mapped in
        // GetForwardRowCol.
        GetForwardRowCol(out newRow, out newCol);
        if (CanMove(newRow, newCol, boardData, boardBalls)) {
            var am = m_artefactModels[0];
            // Head state is saved before moving because it is handed to whatever fills the vacated
            // cell.
            int oldRow = am.row;
            int oldCol = am.col;
            var amDir = am.dir;
            var amBackDir = am.backDir;
            int amColorType = am.colorType;
            var ballModelEaten = boardBalls.GetBallModel(newRow, newCol);
            if (ballModelEaten != null) {
                boardBalls.EatBall(ballModelEaten);
                if (am.view != null) (am.view as ArtefactView).AnimateEat();

                // The eaten ball's colour is taken only when both colour types are non-negative.
                if (ballModelEaten.colorType >= 0 && am.colorType >= 0) {
                    am.UpdateColorType(ballModelEaten.colorType);
                }
            }
            boardBalls.MoveBallToAnotherCell(am, newRow, newCol);
            am.view.ModelChanged();

            // если съели
            if (ballModelEaten != null) {

                // Growth: a new segment is made in the cell the head left, copying its old
                // direction, back direction and colour, and inserted right behind the head, so the
                // rest of the body stays put this step.
                var amNew = (boardBalls.MakeArtefactModel(oldRow, oldCol, m_type) as ArtefactModel);
                amNew.UpdateDirection(amDir);
                amNew.UpdateBackDirection(amBackDir);
                amNew.UpdateColorType(amColorType);
                boardBalls.AddNewArtefact(amNew);

                m_artefactModels.Insert(1, amNew);
                m_artefactModelsSet.Add(amNew);

                // Head's back direction now points at the new segment, and ChangeDir then turns
                // the head away from it.
                am.UpdateBackDirection(DirectionFromTo(am, amNew));

                ChangeDir();
            } else {
                // если не съели двигаем всех инкр.
                for (int i = 1; i < m_artefactModels.Count; ++i) {
                    var amNext = m_artefactModels[i];
                    int nextRow = amNext.row;
                    int nextCol = amNext.col;
                    var nextDir = amNext.dir;
                    amNext.UpdateDirection(amDir);

                    // Tail's back direction is copied from the direction it was just given, before
                    // it moves.
                    if (i == m_artefactModels.Count - 1) {
                        UpdateLastElementBackDirection();
                    }

                    boardBalls.MoveBallToAnotherCell(amNext, oldRow, oldCol);

                    oldRow = nextRow;
                    oldCol = nextCol;
                    amDir = nextDir;
                }

                // Recomputes all directions from the new positions, replacing the values handed
                // along above.
                UpdateDirections();
            }
        } else {
            // When the forward cell is blocked the head only turns and no segment changes cell.
            ChangeDir();
        }
    }

    /// <summary>
    /// Необходимо убрать все deleted
    /// </summary>
    public void RemoveAllDeleted(BoardData boardData, BoardBalls boardBalls) {
        if (m_artefactModels.Count == 0) return;

        // Scan stops once both a deleted and a surviving segment have been seen, which is all the
        // checks below need.
        bool bHasDeleted = false;
        bool bHasNonDeleted = false;
        for (int i = 0; i < m_artefactModels.Count; ++i) {
            var am = m_artefactModels[i];
            if (am.deleted) {
                bHasDeleted = true;
                if (bHasNonDeleted) break;
            } else {
                bHasNonDeleted = true;
                if (bHasDeleted) break;
            }
        }

        if (!bHasDeleted) {
            return;
        }

        if (!bHasNonDeleted) {
            Clear();
            return;
        }

        // Remembered so that a replaced head gets its view changed at the end.
        var isFirstDeleted = m_artefactModels[0].deleted;

        var lstNonDeleted = new List<ArtefactModel>();
        // Cell of every segment in original order; these are the slots survivors are packed into.
        var lstRowColHead = new List<GamePos>(m_artefactModels.Count);

        for (int i = 0; i < m_artefactModels.Count; ++i) {
            var am = m_artefactModels[i];

            if (!am.deleted) {
                lstNonDeleted.Add(am);
            }

            lstRowColHead.Add(new GamePos(am.row, am.col));
        }

        // First survivor becomes the head and keeps its cell; each later survivor moves into the
        // cell of the next original index, closing gaps. Example: A, B(deleted), C, D moves C into
        // B's old cell and D into C's, leaving D's old cell empty.
        int nNonDeleted = lstNonDeleted.Count;
        var amHead = lstNonDeleted[0];
        int posHead = -1;
        for (int i = 0; i < m_artefactModels.Count; ++i) {
            if (posHead < 0 && m_artefactModels[i] == amHead) {
                posHead = i;
            } else if (posHead >= 0) {
                if (i - posHead >= nNonDeleted) break;

                var am = lstNonDeleted[i - posHead];
                var rowcol = lstRowColHead[i];
                if (rowcol.row != am.row || rowcol.col != am.col) {
                    boardBalls.MoveBallToAnotherCell(am, rowcol.row, rowcol.col);
                }
            }
        }

        // Old list and set are emptied before the survivors become the new list and the set is
        // refilled to match.
        Clear();
        m_artefactModels = lstNonDeleted;
        m_artefactModelsSet.UnionWith(m_artefactModels);
        if (isFirstDeleted && m_artefactModels.Count > 0 && m_artefactModels[0].view != null) {
            boardBalls.ChangeArtefactView(m_artefactModels[0]);
        }

        UpdateDirections();
    }

    public ArtefactModel Head {
        get {
            return m_artefactModels.Count > 0 ? m_artefactModels[0] : null;
        }
    }

    public void Clear() {
        m_artefactModels.Clear();
        m_artefactModelsSet.Clear();
    }

    public IDictionary<string, object> ToDict() {
        IDictionary<string, object>dict = new Dictionary<string, object>();
        // Saved form: "t" holds the type name and "m" an array of {"r","c"} cells from head to
        // tail, the layout FromDict reads back.
        dict["t"] = m_type.ToString();
        dict["m"] = ToArray();
        return dict;
    }

    private IDictionary<string, object>[] ToArray() {
        var lst = new List<IDictionary<string, object>>();
        foreach (var am in m_artefactModels) {
            lst.Add(ToRowColDict(am));
        }
        return lst.ToArray();
    }

    private IDictionary<string, object> ToRowColDict(ArtefactModel am) {
        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict["r"] = am.row;
        dict["c"] = am.col;
        return dict;
    }

    public void FromDict(BoardBalls boardBalls, IDictionary<string, object> dict) {
        // Any exception, such as a missing key, an unknown type name, a cell without an artefact
        // model or a broken chain, is caught and leaves the python empty rather than partly
        // loaded.
        try {
            var sType = dict["t"].ToString();
            m_type = (ArtefactType)Enum.Parse(typeof(ArtefactType), sType);

            var arrModels = (IList<object>)dict["m"];
            foreach (IDictionary<string, object> a in arrModels) {
                // Coordinates must be boxed long values; another boxed numeric type makes the
                // unboxing cast throw.
                int r = (int)((long)a["r"]);
                int c = (int)((long)a["c"]);
                var bm = (boardBalls.GetBallModel(r, c) as ArtefactModel);
                if (bm != null) {
                    // Add ignores a model already in the chain.
                    Add(bm);
                } else {
                    throw new ArgumentNullException();
                }
            }

            if (!ValidateCohesion()) {
                throw new Exception("python not linked");
            }

            UpdateDirections();
        } catch {
            Clear();
        }
    }

    private void PrintDirections() {
        var sb = new StringBuilder();
        foreach (var am in m_artefactModels) {
            // Logs head-to-tail pairs of direction and back direction, separated by '*'.
            sb.Append(am.dir).Append(", b:").Append(am.backDir).Append("*");
        }
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Each non-head segment's direction points toward its predecessor and each predecessor's back
    /// direction toward its successor; the tail's back direction copies its own direction. Example:
    /// head (5,6) with segment (5,5) gives the segment Right and the head back direction Left.
    /// </summary>
    private void UpdateDirections() {
        if (m_artefactModels.Count == 0) return;

        if (m_artefactModels.Count > 1) {
            var am0 = m_artefactModels[0];
            var am1 = m_artefactModels[1];
            // A head facing straight into its second segment is given a random other direction.
            if (am0.dir == DirectionFromTo(am0, am1)) {
                am0.UpdateDirection(ArtefactModel.GetRandomDirectionExclude(am0.dir, am0.dir));
            }
        }

        for (int i = m_artefactModels.Count - 1; i >= 1; --i) {
            var am = m_artefactModels[i];
            var amPrev = m_artefactModels[i-1];

            am.UpdateDirection(DirectionFromTo(am, amPrev));

            var amPrevDir = DirectionFromTo(amPrev, am);
            amPrev.UpdateBackDirection(amPrevDir);
        }

        // Tail is skipped here because UpdateLastElementBackDirection refreshes its view after
        // setting its back direction.
        for (int i = m_artefactModels.Count - 2; i >= 0; --i) {
            var am = m_artefactModels[i];
            if (am.view != null) am.view.ModelChanged();
        }

        UpdateLastElementBackDirection();
    }

    private void UpdateLastElementBackDirection() {
        if (m_artefactModels.Count == 0) return;
        var am = m_artefactModels[m_artefactModels.Count-1];
        am.UpdateBackDirection(am.dir);
        if (am.view != null) am.view.ModelChanged();
    }

    private bool ValidateCohesion() {
        // True for an empty or one-segment chain; otherwise each segment must be linked to the one
        // before it, stopping at the first break.
        bool result = true;
        if (m_artefactModels.Count > 0) {
            ArtefactModel amOld = m_artefactModels[0];
            for (int i = 1; i < m_artefactModels.Count; ++i) {
                ArtefactModel am = m_artefactModels[i];
                if (IsLinked(amOld, am)) {
                    amOld = am;
                } else {
                    result = false;
                    break;
                }
            }
        }
        return result;
    }

    private bool IsLinked(ArtefactModel am1, ArtefactModel am2) {
        int dr = am1.row - am2.row;
        int dc = am1.col - am2.col;
        // Linked means exactly one cell apart horizontally or vertically: (3,4) and (3,5) are
        // linked, diagonal (3,4) and (4,5) are not, and neither is the same cell.
        return (dr == 0 && (dc == 1 || dc == -1)) || (dc == 0 && (dr == 1 || dr == -1));
    }

    private void Add(ArtefactModel am) {
        if (!m_artefactModelsSet.Contains(am)) {
            m_artefactModels.Add(am);
            m_artefactModelsSet.Add(am);
        }
    }

    private bool CanMove(int newRow, int newCol, BoardData boardData, BoardBalls boardBalls) {
        if (m_artefactModels.Count == 0) return false;
        var am = m_artefactModels[0];
        // Delegates to the head's CanMoveFromTo with the final flag set to true.
        bool result = am.CanMoveFromTo(am.row, newRow, am.col, newCol, boardData, boardBalls, true);
        return result;
    }

    private void GetForwardRowCol(out int row, out int col) {
        var am = m_artefactModels[0];
        row = am.row;
        col = am.col;
        // Row grows toward Top and shrinks toward Bottom, matching DirectionFromTo, and column
        // grows to the Right; requires a non-empty chain.
        switch (am.dir) {
            case Direction.Bottom: --row; break;
            case Direction.Top: ++row; break;
            case Direction.Left: --col; break;
            case Direction.Right: ++col; break;
        }
    }

    /// <summary>
    /// Random self-avoiding walk over free cells from a random free start; it adds one neighbour at
    /// a time up to length cells and stops early at a dead end, so the result can be shorter than
    /// asked but always holds the start cell.
    /// </summary>
    private IList<int> FindIndices(int length, IList<int> arrIdxFreeCell, HashSet<int> hashIndexFreeCell, BoardData boardData, BoardBalls boardBalls) {
        var lst = new List<int>(length);
        var lstIdxTemp = new List<int>(4);
        var hashIdxFound = new HashSet<int>();
        int idx = UnityEngine.Random.Range(0, arrIdxFreeCell.Count);
        var idxStart = arrIdxFreeCell[idx];
        int r, c;
        boardBalls.IndexToPos(idxStart, out r, out c);
        lst.Add(idxStart);
        hashIdxFound.Add(idxStart);
        // First array is applied to the column and second to the row, so neighbours are tried as
        // column +1, column -1, row +1, row -1.
        var arrRowOff = new int[] { 1, -1, 0, 0 };
        var arrColOff = new int[] { 0, 0, 1, -1 };
        int idxTemp;
        // 100 marks the stored pair as unset; otherwise it holds the row and column change of a
        // chosen step.
        int restirctedRow = 100, restrictedCol = 100;
        while (--length > 0) {
            lstIdxTemp.Clear();
            int oldC = c, oldR = r;
            bool isStraightCorner = false;
            for (int i = 0; i < arrRowOff.Length; ++i) {
                var cOff = arrRowOff[i];
                var rOff = arrColOff[i];
                c = oldC + cOff;
                r = oldR + rOff;
                if (c > -1 && r > -1 && c < boardData.cols && r < boardData.rows) {
                    idxTemp = boardBalls.PosToIndex(r, c);
                    // A candidate must be on the board, not yet in this walk, and in the free set.
                    if (!hashIdxFound.Contains(idxTemp) && hashIndexFreeCell.Contains(idxTemp)) {
                        lstIdxTemp.Add(idxTemp);
                        // A candidate whose row and column equal the stored pair is added three
                        // times in all, tripling its odds, and the pair is kept for the next step;
                        // otherwise the pair is reset below.
                        if (!isStraightCorner && restirctedRow < 100 && restirctedRow == r && restrictedCol == c) {
                            lstIdxTemp.Add(idxTemp);
                            lstIdxTemp.Add(idxTemp);
                            isStraightCorner = true;
                        }
                    }
                }
            }
            if (!isStraightCorner) {
                restirctedRow = 100;
                restrictedCol = 100;
            }

            if (lstIdxTemp.Count > 0) { 
                idxTemp = lstIdxTemp[UnityEngine.Random.Range(0, lstIdxTemp.Count)];
                
                boardBalls.IndexToPos(idxTemp, out r, out c);
                // Only an unset pair takes this step's change, e.g. moving from (2,2) to (2,3)
                // stores (0,1).
                if (restirctedRow == 100) {
                    restirctedRow = r - oldR;
                    restrictedCol = c - oldC;
                }
                lst.Add(idxTemp);
                hashIdxFound.Add(idxTemp);
            } else {
                // No free unvisited neighbour, so the walk ends short.
                break;
            }
        }        

        return lst;
    }
}

/// <summary>
/// Ordered group of pythons; chains without segments are kept out when added or loaded and are
/// removed after deletions.
/// </summary>
public class Pythons {
    private IList<Python> m_pythons;

    public Pythons() {
        m_pythons = new List<Python>();
    }

    /// <summary>
    /// Counts only pythons that have segments.
    /// </summary>
    public int Count {
        get {
            int result = 0;
            foreach (var p in m_pythons) {
                if (p.Length > 0) ++result;
            }
            return result;
        }
    }

    public Python Add(ArtefactType type, int length, IList<int> arrIdxFreeCell, BoardData boardData, BoardBalls boardBalls) {
        var py = new Python(type);
        py.Create(length, arrIdxFreeCell, boardData, boardBalls);
        // The python is returned even when creation produced nothing, so callers can check Length;
        // only non-empty ones are kept.
        if (py.Length > 0) {
            m_pythons.Add(py);
        }
        return py;
    }

    public bool IsHead(ArtefactModel am) {
        foreach (var py in m_pythons) {
            if (py.IsHead(am)) {
                return true;
            }
        }

        return false;
    }

    public IList<ArtefactModel> GetHeads() {
        var result = new List<ArtefactModel>();

        foreach (var py in m_pythons) {
            var head = py.Head;
            if (head != null) result.Add(head);
        }

        return result;
    }

    /// <summary>
    /// Each python moves on its own when the player step failed; the returned value stays false.
    /// </summary>
    public bool StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess) {
        var result = false;
        foreach (var py in m_pythons) {
            py.StepUpdate(boardData, boardBalls, isPlayerSuccess);
        }
        return result;
    }

    /// <summary>
    /// Compacting may empty a python, so empty ones are removed afterwards.
    /// </summary>
    public void ClearDeleted(BoardData boardData, BoardBalls boardBalls) {
        foreach (var py in m_pythons) {
            py.RemoveAllDeleted(boardData, boardBalls);
        }
        ClearEmpty();
    }

    public void Clear() {
        foreach (var py in m_pythons) {
            py.Clear();
        }
        m_pythons.Clear();
    }

    public IDictionary<string, object>[] ToArray() {
        var lst = new List<IDictionary<string, object>>();

        foreach (var py in m_pythons) {
            if (py.Length > 0) lst.Add(py.ToDict());
        }

        return lst.ToArray();
    }

    /// <summary>
    /// Replaces the whole group; an entry FromDict leaves empty is skipped, and an exception from
    /// one entry is logged so later entries still load.
    /// </summary>
    public void FromList(BoardBalls boardBalls, IList<object> lst) {
        m_pythons.Clear();

        foreach (IDictionary<string, object> dict in lst) {
            try {
                var py = new Python();
                py.FromDict(boardBalls, dict);
                if (py.Length > 0) m_pythons.Add(py);
            } catch(Exception e) {
                Debug.LogException(e);
            }
        }
    }

    private void ClearEmpty() {
        // Iterates backwards so RemoveAt does not shift entries not yet checked.
        for (int i = m_pythons.Count - 1; i >= 0; --i) {
            if (m_pythons[i].Length == 0) {
                m_pythons.RemoveAt(i);
            }
        }
    }
}
