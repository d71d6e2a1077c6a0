using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime owner of every ball, artefact and monster on the level board (the object tagged
/// "Board"): selection and moves, chains, the opponent's emission, monsters' steps, boosters,
/// tutorial playback and saved games. At most one live model sits in a cell; m_grid maps cells to
/// models and m_balls keeps them in creation order.
/// </summary>
public class BoardBalls : MonoBehaviour
{
	const float BALL_Z = -3.0f;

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
	public GameObject prefabBomb;
	public GameObject prefabColorBomb;
	public GameObject prefabTweenBall;
	public GameObject prefabDoubleBall;
	public GameObject prefabSwapBall;

	/// <summary>
	/// The flying booster (an InventoryView) and the icon a chest sends to the booster bar.
	/// </summary>
	public GameObject prefabInventory;
	public GameObject prefabInventoryIcon;

	BoardCells m_boardCells;
	BoardEffects m_boardEffects;
	Pythons m_pythons = new Pythons();
	ArtefactCounter m_artefactCounter = new ArtefactCounter();

	IList<BallModel> m_balls = new List<BallModel>();
	BallModel[,] m_grid;

	int m_totalMonstersToEmit;
	int m_emittedMonsters;

	BallModel m_selected;
	CellModel m_targetCell;
	BallModel m_moving;
	BallModel m_movingOnto;
	bool m_isSwap;
	int m_inventoryRow = -1;
	int m_inventoryCol = -1;
	BallModel m_inventoryBall;

	List<BallModel> m_chain = new List<BallModel>();
	List<CellModel> m_chainCells = new List<CellModel>();
	List<CellModel> m_reducerCells = new List<CellModel>();
	int m_figuresFound;

	// properties ********************************************************************

	public BoardCells boardCells
	{
		get
		{
			if (m_boardCells == null)
			{
				m_boardCells = GetComponent<BoardCells>();
			}
			return m_boardCells;
		}
	}

	public BoardEffects boardEffects
	{
		get
		{
			if (m_boardEffects == null)
			{
				m_boardEffects = GetComponent<BoardEffects>();
			}
			return m_boardEffects;
		}
	}

	public Pythons pythons { get { return m_pythons; } }

	public CellModel targetCell
	{
		get { return m_targetCell; }
		set { m_targetCell = value; }
	}

	public int totalMonstersToEmit { get { return m_totalMonstersToEmit; } }

	GameController gameController { get { return CommonSpace.instance.gameController; } }

	BoardData boardData { get { return gameController.boardData; } }

	int rows { get { return m_grid == null ? 0 : m_grid.GetLength(0); } }

	int cols { get { return m_grid == null ? 0 : m_grid.GetLength(1); } }

	bool isLines { get { return boardData.type == GameType.Lines; } }

	// registry ********************************************************************

	void EnsureGrid()
	{
		BoardData bd = boardData;
		if (bd != null && (m_grid == null || m_grid.GetLength(0) != bd.rows || m_grid.GetLength(1) != bd.cols))
		{
			m_grid = new BallModel[bd.rows, bd.cols];
			foreach (BallModel bm in m_balls)
			{
				if (IsOnBoard(bm.row, bm.col))
				{
					m_grid[bm.row, bm.col] = bm;
				}
			}
		}
	}

	bool IsOnBoard(int row, int col)
	{
		return row >= 0 && col >= 0 && row < rows && col < cols;
	}

	void Register(BallModel bm)
	{
		EnsureGrid();
		m_balls.Add(bm);
		m_grid[bm.row, bm.col] = bm;
	}

	void Unregister(BallModel bm)
	{
		m_balls.Remove(bm);
		if (IsOnBoard(bm.row, bm.col) && m_grid[bm.row, bm.col] == bm)
		{
			m_grid[bm.row, bm.col] = null;
		}
		if (m_selected == bm)
		{
			m_selected = null;
		}
	}

	/// <summary>
	/// Marks the model deleted and takes it off the board. The view keeps its model, so it plays
	/// the model's own delete, collect or kill effect; withView drops it at once instead.
	/// </summary>
	void Kill(BallModel bm, bool withView)
	{
		bm.deleted = true;
		bm.selected = false;
		Unregister(bm);
		if (withView && bm.view != null)
		{
			bm.DeleteView();
			DestroyImmediate(bm.view.gameObject);
			bm.view = null;
		}
	}

	public BallModel GetBallModel(int row, int col)
	{
		if (!IsOnBoard(row, col))
		{
			return null;
		}
		BallModel bm = m_grid[row, col];
		return (bm == null || bm.deleted) ? null : bm;
	}

	public BallModel GetBallModel(CellModel cm)
	{
		return GetBallModel(cm.row, cm.col);
	}

	/// <summary>
	/// The 4 orthogonal neighbours, plus the 4 diagonal ones when withDiagonals, plus the ball in
	/// the cell itself when withCenter.
	/// </summary>
	public IList<BallModel> GetAdjacentBallModels(int row, int col, bool withDiagonals, bool withCenter)
	{
		IList<BallModel> result = new List<BallModel>();
		for (int dr = -1; dr <= 1; dr++)
		{
			for (int dc = -1; dc <= 1; dc++)
			{
				if ((dr == 0 && dc == 0 && !withCenter) || (dr != 0 && dc != 0 && !withDiagonals))
				{
					continue;
				}
				BallModel bm = GetBallModel(row + dr, col + dc);
				if (bm != null)
				{
					result.Add(bm);
				}
			}
		}
		return result;
	}

	public int PosToIndex(int row, int col)
	{
		return row * boardData.cols + col;
	}

	public void IndexToPos(int index, out int row, out int col)
	{
		row = index / boardData.cols;
		col = index % boardData.cols;
	}

	// paths ********************************************************************

	static readonly int[] s_offRow = { 1, -1, 0, 0 };
	static readonly int[] s_offCol = { 0, 0, 1, -1 };

	/// <summary>
	/// Walls are stored as each cell's left and bottom wall, so a step between two neighbours is
	/// blocked by the wall of the cell with the larger row or column (as ArtefactModel.WallBetween).
	/// </summary>
	bool IsWallBetween(int r1, int c1, int r2, int c2)
	{
		if (r1 == r2)
		{
			return boardCells.GetRoomModel(r1, Mathf.Max(c1, c2)).leftWall != Wall.None;
		}
		return boardCells.GetRoomModel(Mathf.Max(r1, r2), c1).bottomWall != Wall.None;
	}

	bool IsPassable(int row, int col)
	{
		if (!IsOnBoard(row, col) || !boardCells.GetCellModel(row, col).IsForMovingArtefact())
		{
			return false;
		}
		BallModel bm = GetBallModel(row, col);
		return bm == null || bm.invisible;
	}

	/// <summary>
	/// Shortest orthogonal path (BFS) through free active unflagged cells, both ends included;
	/// the start and end cells themselves may be occupied. Empty when there is none.
	/// </summary>
	public IList<GamePos> GetGeneralPath(int r1, int c1, int r2, int c2)
	{
		List<GamePos> path = new List<GamePos>();
		EnsureGrid();
		if (!IsOnBoard(r1, c1) || !IsOnBoard(r2, c2) || (r1 == r2 && c1 == c2))
		{
			return path;
		}
		int[] prev = new int[rows * cols];
		for (int i = 0; i < prev.Length; i++)
		{
			prev[i] = -2;
		}
		Queue<int> queue = new Queue<int>();
		int start = r1 * cols + c1;
		int end = r2 * cols + c2;
		prev[start] = -1;
		queue.Enqueue(start);
		while (queue.Count > 0 && prev[end] == -2)
		{
			int idx = queue.Dequeue();
			int r = idx / cols;
			int c = idx % cols;
			for (int k = 0; k < 4; k++)
			{
				int nr = r + s_offRow[k];
				int nc = c + s_offCol[k];
				if (!IsOnBoard(nr, nc) || prev[nr * cols + nc] != -2 || IsWallBetween(r, c, nr, nc))
				{
					continue;
				}
				bool isEnd = nr * cols + nc == end;
				if (isEnd ? boardCells.GetCellModel(nr, nc).IsForMovingArtefact() : IsPassable(nr, nc))
				{
					prev[nr * cols + nc] = idx;
					queue.Enqueue(nr * cols + nc);
				}
			}
		}
		if (prev[end] != -2)
		{
			for (int idx = end; idx >= 0; idx = prev[idx])
			{
				path.Insert(0, new GamePos(idx / cols, idx % cols));
			}
		}
		return path;
	}

	IList<Vector3> PathToWaypoints(IList<GamePos> path, float z)
	{
		IList<Vector3> waypoints = new List<Vector3>();
		foreach (GamePos p in path)
		{
			Vector3 pos = boardCells.GetPosition(p.row, p.col);
			pos.z = z;
			waypoints.Add(pos);
		}
		return waypoints;
	}

	// selection ********************************************************************

	public bool IsBallSelected(int row, int col)
	{
		BallModel bm = GetBallModel(row, col);
		return bm != null && bm == m_selected && bm.selected;
	}

	public bool HasSelectedBall()
	{
		return m_selected != null && !m_selected.deleted;
	}

	void SetInventoryStartMove()
	{
		gameController.state = gameController.isTutorial ? GameState.TUTOR_INVENTORY_START_MOVE : GameState.INVENTORY_START_MOVE;
	}

	bool CanTargetByInventory(InventoryItem item, BallModel bm)
	{
		switch (item.type)
		{
			case InventoryType.Hammer:
				return bm.isBreakable;
			case InventoryType.Lightning:
				return bm.isBreakable && bm.IsShowColor();
			default:
				return bm.CanBeModifiedByInventory(item);
		}
	}

	/// <summary>
	/// Whether the selected piece may go onto another ball: a Swap booster swaps any two movable
	/// balls; tools (Brush, Hammer, Lightning, SwapBall) act by CanBeMovedOnBall.
	/// </summary>
	bool CanMoveSelectedOnto(BallModel target)
	{
		if (m_selected == null || target == null || target == m_selected)
		{
			return false;
		}
		if (Inventory.instance.selected == InventoryType.Swap)
		{
			return target.movable && !boardCells.GetCellModel(target.row, target.col).isLocking;
		}
		return m_selected.CanBeMovedOnBall(target);
	}

	/// <summary>
	/// A booster that targets a ball takes the tapped ball as its target and starts flying; a tap
	/// on a ball the selected piece can act on starts that move; otherwise the tapped ball's
	/// selection toggles (one at a time; balls on locking cells never get selected).
	/// </summary>
	public void TrySelect(BallView view)
	{
		BallModel bm = view.model;
		if (bm == null || bm.deleted)
		{
			return;
		}
		InventoryItem item = Inventory.instance.selectedItem;
		if (item != null && CanTargetByInventory(item, bm))
		{
			m_inventoryBall = bm;
			m_inventoryRow = bm.row;
			m_inventoryCol = bm.col;
			SetInventoryStartMove();
			return;
		}
		if (m_selected != null && m_selected != bm && !gameController.isTutorial && CanMoveSelectedOnto(bm))
		{
			m_targetCell = boardCells.GetCellModel(bm.row, bm.col);
			gameController.state = GameState.PLAYER_STEP;
			return;
		}
		if (bm.selectable && !boardCells.GetCellModel(bm.row, bm.col).isLocking)
		{
			if (bm.selected)
			{
				bm.selected = false;
				m_selected = null;
			}
			else
			{
				if (m_selected != null)
				{
					m_selected.selected = false;
				}
				bm.selected = true;
				m_selected = bm;
			}
		}
	}

	/// <summary>
	/// Clears the target and the highlights; the selected ball stays selected (CellView relies on
	/// it to show the no-path hint).
	/// </summary>
	public void ClearSelection()
	{
		if (m_targetCell != null)
		{
			m_targetCell.selected = false;
			m_targetCell = null;
		}
		boardCells.Unhighlight();
	}

	public void SetInventoryTarget(int row, int col)
	{
		m_inventoryRow = row;
		m_inventoryCol = col;
		m_inventoryBall = null;
	}

	public bool CanMoveToCell(CellModel target)
	{
		if (!HasSelectedBall() || target == null)
		{
			return false;
		}
		BallModel occupant = GetBallModel(target);
		if (occupant != null)
		{
			return CanMoveSelectedOnto(occupant);
		}
		if (!target.IsForMovingArtefact() || !m_selected.CanBeMovedOnBall(null))
		{
			return false;
		}
		if (Inventory.instance.selected == InventoryType.Teleport)
		{
			return true;
		}
		return GetGeneralPath(m_selected.row, m_selected.col, target.row, target.col).Count > 1;
	}

	/// <summary>
	/// Remembers the bomb's cell; true if a breakable piece lies in it or its 8 neighbours.
	/// </summary>
	public bool CanUseBomb(int row, int col)
	{
		SetInventoryTarget(row, col);
		foreach (BallModel bm in GetAdjacentBallModels(row, col, true, true))
		{
			if (bm.isBreakable)
			{
				return true;
			}
		}
		return false;
	}

	public bool CanUseReducer()
	{
		return FindChainBalls(boardData.parameters.chainLength - 1, false).Count > 0;
	}

	public bool IsCellForBallExists()
	{
		return GetFreeCells(CellModel.SPAWN_POINT).Count > 0;
	}

	/// <summary>
	/// True if some selectable movable piece (not on a locking cell) has a free neighbour to step
	/// to, or is a tool with a ball to act on.
	/// </summary>
	public bool HasMovables()
	{
		EnsureGrid();
		foreach (BallModel bm in m_balls)
		{
			if (bm.deleted || !bm.movable || !bm.selectable || boardCells.GetCellModel(bm.row, bm.col).isLocking)
			{
				continue;
			}
			if (bm.CanBeMovedOnBall(null))
			{
				for (int k = 0; k < 4; k++)
				{
					int r = bm.row + s_offRow[k];
					int c = bm.col + s_offCol[k];
					if (IsPassable(r, c) && GetBallModel(r, c) == null && !IsWallBetween(bm.row, bm.col, r, c))
					{
						return true;
					}
				}
			}
			ArtefactModel am = bm as ArtefactModel;
			if (am != null && am.movesOnBall)
			{
				foreach (BallModel other in m_balls)
				{
					if (!other.deleted && am.CanBeMovedOnBall(other))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	// moves ********************************************************************

	/// <summary>
	/// Starts the view's move to targetCell: a walk along the path, a teleport (Teleport booster)
	/// or a swap (Swap booster, SwapBall); tools walk onto their target ball. The view sets
	/// MOVED / TUTOR_MOVED on arrival.
	/// </summary>
	public void Move()
	{
		m_moving = m_selected;
		m_movingOnto = null;
		m_isSwap = false;
		if (m_moving == null || m_targetCell == null)
		{
			m_moving = null;
			StartCoroutine(HandOnMoved());
			return;
		}
		m_movingOnto = GetBallModel(m_targetCell);
		ArtefactModel am = m_moving as ArtefactModel;
		m_isSwap = m_movingOnto != null && (Inventory.instance.selected == InventoryType.Swap || (am != null && am.type == ArtefactType.SwapBall));
		BallView view = m_moving.view;
		if (view == null)
		{
			StartCoroutine(HandOnMoved());
			return;
		}
		float z = view.transform.position.z;
		IList<Vector3> direct = PathToWaypoints(new GamePos[] { new GamePos(m_moving.row, m_moving.col), new GamePos(m_targetCell.row, m_targetCell.col) }, z);
		if (m_isSwap)
		{
			view.Swap(direct);
		}
		else if (m_movingOnto == null && Inventory.instance.selected == InventoryType.Teleport)
		{
			view.Teleport(direct);
		}
		else
		{
			IList<GamePos> path = GetGeneralPath(m_moving.row, m_moving.col, m_targetCell.row, m_targetCell.col);
			view.Move(path.Count > 1 ? PathToWaypoints(path, z) : direct, false);
		}
	}

	/// <summary>
	/// With nothing to move the turn goes on as an arrival hands it on: on a later frame, after
	/// the caller has set MOVING.
	/// </summary>
	IEnumerator HandOnMoved()
	{
		yield return null;
		gameController.state = gameController.isTutorial ? GameState.TUTOR_MOVED : GameState.MOVED;
	}

	/// <summary>
	/// Commits the move: the ball takes its new cell, a swap exchanges both balls, a tool acts on
	/// its target ball and is used up. A Teleport or Swap booster is spent here.
	/// </summary>
	public void Moved()
	{
		BallModel bm = m_moving;
		m_moving = null;
		if (bm != null && !bm.deleted && m_targetCell != null)
		{
			int row = m_targetCell.row;
			int col = m_targetCell.col;
			BallModel other = m_movingOnto;
			if (other != null && !other.deleted)
			{
				if (m_isSwap)
				{
					int oldRow = bm.row;
					int oldCol = bm.col;
					MoveBallToAnotherCell(other, oldRow, oldCol);
					MoveBallToAnotherCell(bm, row, col);
					if (other.view != null)
					{
						other.view.ChangePosition();
					}
				}
				else
				{
					ApplyTool(bm as ArtefactModel, other);
				}
			}
			else
			{
				MoveBallToAnotherCell(bm, row, col);
			}
			bm.selected = false;
		}
		m_movingOnto = null;
		m_selected = null;
		ClearSelection();
		InventoryType? selected = Inventory.instance.selected;
		if (selected == InventoryType.Teleport || selected == InventoryType.Swap)
		{
			gameController.UseSelectedInventory();
		}
	}

	void ApplyTool(ArtefactModel tool, BallModel target)
	{
		if (tool == null)
		{
			return;
		}
		List<BallModel> removed = new List<BallModel>();
		if (tool.type == ArtefactType.Brush)
		{
			target.ModifyByArtefact(tool);
		}
		else if (tool.type == ArtefactType.Hammer)
		{
			removed.Add(target);
		}
		else if (tool.type == ArtefactType.Lightning)
		{
			AddSameColor(target, removed);
		}
		Kill(tool, false);
		if (removed.Count > 0)
		{
			SetBreakEffect(removed, tool.type == ArtefactType.Hammer ? InventoryType.Hammer : InventoryType.Lightning);
			if (RemovePieces(removed) > 0)
			{
				gameController.ValidateGameFinished();
			}
		}
	}

	/// <summary>
	/// Picks the views' break effect (hammer, bomb or lightning).
	/// </summary>
	void SetBreakEffect(IList<BallModel> list, InventoryType type)
	{
		foreach (BallModel bm in list)
		{
			if (bm.view == null)
			{
				continue;
			}
			if (type == InventoryType.Hammer)
			{
				bm.view.hammer = true;
			}
			else if (type == InventoryType.Bomb)
			{
				bm.view.bomb = true;
			}
			else
			{
				bm.view.lightning = true;
			}
		}
	}

	void AddSameColor(BallModel target, List<BallModel> list)
	{
		list.Add(target);
		if (target.colorType < 0)
		{
			return;
		}
		foreach (BallModel bm in m_balls)
		{
			if (bm != target && bm.isBreakable && bm.IsShowColor() && bm.IsEqualByColorType(target))
			{
				list.Add(bm);
			}
		}
	}

	/// <summary>
	/// Moves the model (and its grid slot) to another cell; views that animate themselves are
	/// left to the caller (BoardCells.MoveCells, ArtefactView.SetModel). The cell's covers are
	/// updated here rather than by the view, which cannot do it before its Start.
	/// </summary>
	public void MoveBallToAnotherCell(BallModel bm, int row, int col)
	{
		EnsureGrid();
		if (IsOnBoard(bm.row, bm.col) && m_grid[bm.row, bm.col] == bm)
		{
			m_grid[bm.row, bm.col] = null;
		}
		BallView view = bm.view;
		bm.view = null;
		bm.UpdatePosition(row, col);
		bm.view = view;
		ArtefactModel am = bm as ArtefactModel;
		if (view != null && (am == null || !am.isMonster) && boardCells.IsCellsExist())
		{
			boardCells.GetCell(row, col).OnBallAppear();
		}
		if (!bm.deleted)
		{
			m_grid[row, col] = bm;
		}
	}

	// chains ********************************************************************

	bool IsChainMember(BallModel bm, int colorType)
	{
		return bm != null && bm.isChainBuilder && bm.IsShowColor() && bm.ContainsColor(colorType);
	}

	static readonly int[] s_lineRow = { 0, 1, 1, 1 };
	static readonly int[] s_lineCol = { 1, 0, 1, -1 };

	/// <summary>
	/// Balls forming chains of at least length: Lines = straight runs (rows, columns, both
	/// diagonals); Shapes = orthogonally connected groups; one colour at a time, so a two-coloured
	/// piece may join runs of either colour. assignColors records the colours that made the chain
	/// (chainColorType, chainColorType2 for a second one).
	/// </summary>
	List<BallModel> FindChainBalls(int length, bool assignColors)
	{
		EnsureGrid();
		List<BallModel> result = new List<BallModel>();
		HashSet<BallModel> inResult = new HashSet<BallModel>();
		int numColors = BallColorsCount();
		for (int color = 0; color < numColors; color++)
		{
			if (isLines)
			{
				for (int d = 0; d < 4; d++)
				{
					for (int r = 0; r < rows; r++)
					{
						for (int c = 0; c < cols; c++)
						{
							if (!IsChainMember(GetBallModel(r, c), color) || IsChainMember(GetBallModel(r - s_lineRow[d], c - s_lineCol[d]), color))
							{
								continue;
							}
							List<BallModel> run = new List<BallModel>();
							for (int rr = r, cc = c; IsChainMember(GetBallModel(rr, cc), color); rr += s_lineRow[d], cc += s_lineCol[d])
							{
								run.Add(GetBallModel(rr, cc));
							}
							if (run.Count >= length)
							{
								AddToChain(run, color, result, inResult, assignColors);
							}
						}
					}
				}
			}
			else
			{
				foreach (List<BallModel> group in GetColorGroups(color))
				{
					if (group.Count >= length)
					{
						AddToChain(group, color, result, inResult, assignColors);
					}
				}
			}
		}
		return result;
	}

	int BallColorsCount()
	{
		return BoardDataParams.NUM_COLORS_MAX;
	}

	void AddToChain(IList<BallModel> balls, int color, List<BallModel> result, HashSet<BallModel> inResult, bool assignColors)
	{
		foreach (BallModel bm in balls)
		{
			if (assignColors)
			{
				if (bm.chainColorType < 0)
				{
					bm.chainColorType = color;
				}
				else if (bm.chainColorType != color)
				{
					bm.chainColorType2 = color;
				}
			}
			if (inResult.Add(bm))
			{
				result.Add(bm);
			}
		}
	}

	/// <summary>
	/// Orthogonally connected groups of chain builders sharing the colour.
	/// </summary>
	List<List<BallModel>> GetColorGroups(int color)
	{
		List<List<BallModel>> groups = new List<List<BallModel>>();
		HashSet<BallModel> visited = new HashSet<BallModel>();
		for (int r = 0; r < rows; r++)
		{
			for (int c = 0; c < cols; c++)
			{
				BallModel first = GetBallModel(r, c);
				if (!IsChainMember(first, color) || visited.Contains(first))
				{
					continue;
				}
				List<BallModel> group = new List<BallModel>();
				Queue<BallModel> queue = new Queue<BallModel>();
				queue.Enqueue(first);
				visited.Add(first);
				while (queue.Count > 0)
				{
					BallModel bm = queue.Dequeue();
					group.Add(bm);
					for (int k = 0; k < 4; k++)
					{
						BallModel next = GetBallModel(bm.row + s_offRow[k], bm.col + s_offCol[k]);
						if (IsChainMember(next, color) && visited.Add(next))
						{
							queue.Enqueue(next);
						}
					}
				}
				groups.Add(group);
			}
		}
		return groups;
	}

	/// <summary>
	/// Marks what the next UpdatePlayerState removes; returns whether anything was found. Figures
	/// levels also look for the level's figure in each same-coloured group (FigureResolver); its
	/// balls join the chain with inFigure set.
	/// </summary>
	public bool MarkChains()
	{
		EnsureGrid();
		foreach (BallModel bm in m_balls)
		{
			bm.chainColorType = -1;
			bm.chainColorType2 = -1;
			bm.inFigure = false;
		}
		m_figuresFound = 0;
		m_chain = FindChainBalls(gameController.chainLength, true);
		FMatrix figure = gameController.figureMatrix;
		if (boardData.kind == GameKind.Figures && figure != null)
		{
			HashSet<BallModel> inChain = new HashSet<BallModel>(m_chain);
			for (int color = 0; color < BallColorsCount(); color++)
			{
				foreach (List<BallModel> group in GetColorGroups(color))
				{
					if (group.Count < figure.count || group[0].inFigure)
					{
						continue;
					}
					FigureResolver resolver = new FigureResolver();
					resolver.Init(figure, new List<BallModel>(group), Settings.instance.isStrictFigures);
					if (resolver.Process())
					{
						m_figuresFound++;
						foreach (BallModel bm in resolver.modelsWithMaxFigures)
						{
							bm.inFigure = true;
							if (bm.chainColorType < 0)
							{
								bm.chainColorType = color;
							}
							if (inChain.Add(bm))
							{
								m_chain.Add(bm);
							}
						}
					}
					resolver.CleanUp();
				}
			}
		}
		m_chainCells.Clear();
		foreach (BallModel bm in m_chain)
		{
			m_chainCells.Add(boardCells.GetCellModel(bm.row, bm.col));
		}
		return m_chain.Count > 0;
	}

	public int ShowChains()
	{
		foreach (BallModel bm in m_chain)
		{
			CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
			cm.highlightShape = true;
			boardCells.GetCell(cm.row, cm.col).ModelChanged();
			if (bm.view != null)
			{
				bm.view.EffectInChain(0, 0.5f);
			}
		}
		return m_chain.Count;
	}

	public void HighlightChains(ComboType combo, bool counted)
	{
		foreach (CellModel cm in m_chainCells)
		{
			if (counted)
			{
				cm.highlightCountedShape = true;
			}
			else
			{
				cm.highlightShape = true;
			}
			CellView cv = boardCells.GetCell(cm.row, cm.col);
			cv.ModelChanged();
			if (combo != ComboType.None)
			{
				cm.highlightComboShape = true;
				cv.ModelChanged();
			}
		}
	}

	/// <summary>
	/// Reducer preview: (un)marks the cells of chains one shorter than the level's chain length
	/// with the long highlight.
	/// </summary>
	public void FindAndHighlightChains(bool show)
	{
		foreach (CellModel cm in m_reducerCells)
		{
			cm.highlightShapeLong = false;
			boardCells.GetCell(cm.row, cm.col).ModelChanged();
		}
		m_reducerCells.Clear();
		if (show)
		{
			foreach (BallModel bm in FindChainBalls(boardData.parameters.chainLength - 1, false))
			{
				CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
				cm.highlightShapeLong = true;
				boardCells.GetCell(cm.row, cm.col).ModelChanged();
				m_reducerCells.Add(cm);
			}
		}
	}

	// removal ********************************************************************

	/// <summary>
	/// Removes the pieces, and with every bomb among them the breakable pieces around it. A piece
	/// whose UpdateOnDelete turns it into something else (Monster2, TweenBall, DoubleBall) stays.
	/// The health of the removed pieces and their boosters go to GameController; returns the
	/// number of monsters removed.
	/// </summary>
	int RemovePieces(List<BallModel> list)
	{
		int monsters = 0;
		int health = 0;
		List<BallModel> producers = new List<BallModel>();
		HashSet<BallModel> set = new HashSet<BallModel>(list);
		for (int i = 0; i < list.Count; i++)
		{
			ArtefactModel bomb = list[i] as ArtefactModel;
			if (bomb != null && bomb.isBomb)
			{
				foreach (BallModel bm in GetAdjacentBallModels(bomb.row, bomb.col, true, false))
				{
					if (bm.isBreakable && set.Add(bm))
					{
						if (bm.view != null)
						{
							bm.view.bomb = true;
						}
						list.Add(bm);
					}
				}
			}
		}
		foreach (BallModel bm in list)
		{
			if (bm.deleted)
			{
				continue;
			}
			ArtefactModel am = bm as ArtefactModel;
			if (am != null)
			{
				health += am.healthPoints;
				if (am.givesInventory)
				{
					producers.Add(am);
				}
				bool isMonster = am.isMonster;
				if (am.UpdateOnDelete(this))
				{
					continue;
				}
				if (isMonster)
				{
					monsters++;
				}
			}
			Kill(bm, false);
		}
		m_pythons.ClearDeleted(boardData, this);
		if (health != 0)
		{
			gameController.AddPlayerHealth(health);
		}
		if (producers.Count > 0)
		{
			gameController.AddInventory(producers);
		}
		return monsters;
	}

	/// <summary>
	/// Removes the marked chains with the side-removable pieces next to them, picks the plates
	/// under them, and reports the hit to GameController.OnEffectiveHit. Balls on burning cells go
	/// but count for nothing and touch no neighbours.
	/// </summary>
	public void UpdatePlayerState(bool increaseStepCounter)
	{
		FindAndHighlightChains(false);
		int ballsReturned = 0;
		int ballsCollected = 0;
		int[] colorTypesCollected = new int[BoardDataParams.PLAYER_TARGETS_NUM];
		int pickedPlates = 0;
		Vector3 center = Vector3.zero;
		List<BallModel> removed = new List<BallModel>();
		HashSet<BallModel> inRemoved = new HashSet<BallModel>(m_chain);
		foreach (BallModel bm in m_chain)
		{
			removed.Add(bm);
			CellModel cm = boardCells.GetCellModel(bm.row, bm.col);
			center += boardCells.GetLocalPosition(bm.row, bm.col);
			if (cm.isBurning)
			{
				continue;
			}
			if (bm.canReturn)
			{
				ballsReturned++;
			}
			if (!(bm is ArtefactModel) || bm.isLikeBall)
			{
				int ct = bm.chainColorType >= 0 ? bm.chainColorType : bm.colorType;
				if (ct >= 0 && ct < colorTypesCollected.Length)
				{
					colorTypesCollected[ct]++;
				}
				ballsCollected++;
				bm.collected = !bm.inFigure;
			}
			if (cm.plate)
			{
				cm.plate = false;
				boardCells.GetCell(cm.row, cm.col).ModelChanged();
				pickedPlates++;
			}
			foreach (BallModel side in GetAdjacentBallModels(bm.row, bm.col, isLines, false))
			{
				ArtefactModel am = side as ArtefactModel;
				if (am != null && am.isChainSideRemovable && inRemoved.Add(am))
				{
					removed.Add(am);
				}
			}
		}
		if (m_chain.Count > 0)
		{
			center /= m_chain.Count;
		}
		int monsters = RemovePieces(removed);
		if (pickedPlates > 0)
		{
			boardCells.UpdatePlates(pickedPlates);
		}
		int pickedFigures = m_figuresFound;
		m_chain.Clear();
		m_figuresFound = 0;
		gameController.OnEffectiveHit(ballsReturned, ballsCollected, colorTypesCollected, 1.0f,
			monsters, pickedPlates, pickedFigures, increaseStepCounter, center);
	}

	// opponent ********************************************************************

	/// <summary>
	/// Empty cells that take a new piece: the spawn cells of the type, or with type 0 (or none of
	/// that type on the board) every active unflagged cell.
	/// </summary>
	List<CellModel> GetFreeCells(int spawnPointType)
	{
		EnsureGrid();
		List<CellModel> result = new List<CellModel>();
		bool useSpawn = spawnPointType != CellModel.FREE_SPAWN_POINT && boardCells.HasSpawnPoints(spawnPointType);
		IList<CellModel> cells = useSpawn ? boardCells.GetSpawnCellModels(spawnPointType) : boardCells.GetCellsForNewBall();
		foreach (CellModel cm in cells)
		{
			if (cm.IsForNewBall(useSpawn ? spawnPointType : 0) && GetBallModel(cm) == null)
			{
				result.Add(cm);
			}
		}
		return result;
	}

	CellModel TakeRandomCell(List<CellModel> cells)
	{
		int i = UnityEngine.Random.Range(0, cells.Count);
		CellModel cm = cells[i];
		cells.RemoveAt(i);
		return cm;
	}

	public void InitTotalMonsters()
	{
		m_totalMonstersToEmit = boardData.parameters.monsterQueue.GetTotalMonstersCount();
	}

	int CountMonstersOnBoard()
	{
		int count = m_pythons.Count;
		foreach (BallModel bm in m_balls)
		{
			ArtefactModel am = bm as ArtefactModel;
			if (am != null && !am.deleted && am.isMonster && !am.isPython)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Monsters still to be emitted from the queue plus those alive on the board (a python counts
	/// once, as in the queue).
	/// </summary>
	public int GetTotalMonstersToCatch()
	{
		return Mathf.Max(0, m_totalMonstersToEmit - m_emittedMonsters) + CountMonstersOnBoard();
	}

	/// <summary>
	/// First turn: the unkillable monster artefacts on their own spawn cells, a WhiteDigger on each
	/// digger spawn cell (4) and a WhiteDragon on each dragon spawn cell (5).
	/// </summary>
	public int EmitMonsterArtefacts()
	{
		int count = 0;
		count += EmitOnSpawnCells(CellModel.ARTEFACT_DIGGER_SPAWN_POINT, ArtefactType.WhiteDigger);
		count += EmitOnSpawnCells(CellModel.ARTEFACT_DRAGON_SPAWN_POINT, ArtefactType.WhiteDragon);
		return count;
	}

	int EmitOnSpawnCells(int spawnPointType, ArtefactType type)
	{
		int count = 0;
		if (boardCells.HasSpawnPoints(spawnPointType))
		{
			foreach (CellModel cm in GetFreeCells(spawnPointType))
			{
				AddNewArtefact(MakeArtefactModel(cm.row, cm.col, type) as ArtefactModel);
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Terminator: the next monsters of the level's queue, monstersOnBoard of them per turn; with
	/// "limit" never more than monstersOnBoard alive, with "wave" only when none is left alive.
	/// </summary>
	public bool EmitMonsters()
	{
		return EmitTerminatorMonsters(false);
	}

	/// <summary>
	/// After kills: tops the board up to monstersOnBoard (in wave mode only once it is empty).
	/// </summary>
	public bool EmitAdditionalMonsters()
	{
		return EmitTerminatorMonsters(true);
	}

	bool EmitTerminatorMonsters(bool topUp)
	{
		if (boardData.kind != GameKind.Terminator)
		{
			return false;
		}
		BoardDataParams p = boardData.parameters;
		int alive = CountMonstersOnBoard();
		if (p.isWave && alive > 0)
		{
			return false;
		}
		int count = (topUp || p.isLimit) ? p.monstersOnBoard - alive : p.monstersOnBoard;
		return EmitFromQueue(count) > 0;
	}

	int EmitFromQueue(int count)
	{
		MonsterQueue queue = boardData.parameters.monsterQueue;
		int emitted = 0;
		while (count > 0 && m_emittedMonsters < m_totalMonstersToEmit)
		{
			MonsterParam param = null;
			int n = m_emittedMonsters;
			for (int i = 0; i < queue.Count; i++)
			{
				if (n < queue[i].count)
				{
					param = queue[i];
					break;
				}
				n -= queue[i].count;
			}
			if (param == null || !EmitMonster(param))
			{
				break;
			}
			m_emittedMonsters++;
			emitted++;
			count--;
		}
		return emitted;
	}

	bool EmitMonster(MonsterParam param)
	{
		BoardData bd = boardData;
		if (ArtefactModel.IsMultiCell(param.type))
		{
			IList<int> free = new List<int>();
			foreach (CellModel cm in GetFreeCells(CellModel.FREE_SPAWN_POINT))
			{
				free.Add(PosToIndex(cm.row, cm.col));
			}
			if (free.Count == 0)
			{
				return false;
			}
			Python py = m_pythons.Add(param.type, param.length, free, bd, this);
			for (int i = 0; i < py.Length; i++)
			{
				py[i].UpdateColorType(py[0].colorType);
				AddNewArtefact(py[i]);
			}
			return py.Length > 0;
		}
		int spawnPointType = CellModel.MONSTER_SPAWN_POINT;
		if (ArtefactModel.HasHorizontalDirection(param.type))
		{
			bool isDigger = param.type == ArtefactType.Digger || param.type == ArtefactType.ColorDigger;
			int own = isDigger ? CellModel.ARTEFACT_DIGGER_SPAWN_POINT : CellModel.ARTEFACT_DRAGON_SPAWN_POINT;
			if (boardCells.HasSpawnPoints(own))
			{
				spawnPointType = own;
			}
		}
		List<CellModel> cells = GetFreeCells(spawnPointType);
		if (cells.Count == 0)
		{
			cells = GetFreeCells(CellModel.FREE_SPAWN_POINT);
		}
		if (cells.Count == 0)
		{
			return false;
		}
		CellModel cell = TakeRandomCell(cells);
		AddNewArtefact(MakeArtefactModel(cell.row, cell.col, param.type) as ArtefactModel);
		return true;
	}

	public int FirstOpponentStep()
	{
		return EmitItems(boardData.parameters.numInitItems);
	}

	public int NextOpponentStep()
	{
		return EmitItems(boardData.parameters.numAddNew);
	}

	/// <summary>
	/// New pieces on free spawn cells: each artefact type of the level appears with its step
	/// probability, stepNum at a time, at most limit per game (0 = no limit); plain balls of a
	/// random colour fill the rest up to count.
	/// </summary>
	int EmitItems(int count)
	{
		BoardDataParams p = boardData.parameters;
		List<CellModel> cells = GetFreeCells(CellModel.SPAWN_POINT);
		List<ArtefactType> artefacts = new List<ArtefactType>();
		foreach (ArtefactType type in p.artefactTypes)
		{
			BoardParam bp = p.GetParam(type);
			if (bp.stepProbability <= 0 || UnityEngine.Random.value >= bp.stepProbability)
			{
				continue;
			}
			for (int i = 0; i < bp.stepNum && (bp.limit <= 0 || m_artefactCounter[type] < bp.limit); i++)
			{
				artefacts.Add(type);
				m_artefactCounter.Add(type, 1);
			}
		}
		int emitted = 0;
		foreach (ArtefactType type in artefacts)
		{
			if (cells.Count == 0)
			{
				break;
			}
			CellModel cm = TakeRandomCell(cells);
			AddNewArtefact(MakeArtefactModel(cm.row, cm.col, type) as ArtefactModel);
			emitted++;
		}
		for (int i = emitted; i < count && cells.Count > 0; i++)
		{
			CellModel cm = TakeRandomCell(cells);
			BallModel bm = new BallModel(cm.row, cm.col, UnityEngine.Random.Range(0, p.numColors));
			Register(bm);
			AddView(bm, true);
			emitted++;
		}
		PostInitAll();
		return emitted;
	}

	void PostInitAll()
	{
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			ArtefactModel am = bm as ArtefactModel;
			if (am != null && am.view != null)
			{
				am.PostInit(boardData, this);
			}
		}
	}

	/// <summary>
	/// Each artefact's and python's step (moves, eating, ageing, colour changes).
	/// </summary>
	public void UpdateArtefactsOnStep(bool isPlayerSuccess)
	{
		BoardData bd = boardData;
		int removedPlates = 0;
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			ArtefactModel am = bm as ArtefactModel;
			if (am != null && !am.deleted && !am.isPython)
			{
				am.StepUpdate(bd, this, isPlayerSuccess, ref removedPlates);
			}
		}
		m_pythons.StepUpdate(bd, this, isPlayerSuccess);
		m_pythons.ClearDeleted(bd, this);
		if (removedPlates > 0)
		{
			boardCells.UpdatePlates(removedPlates);
		}
		PostInitAll();
	}

	// artefacts and monsters ********************************************************************

	/// <summary>
	/// A monster eats the ball. In Survival the ball is taken off the player's score. The view
	/// keeps its model to play the delete effect (a view dropped by Delete has no model for its
	/// idle animation).
	/// </summary>
	public void EatBall(BallModel bm)
	{
		if (boardData.kind == GameKind.Survival && (!(bm is ArtefactModel) || bm.isLikeBall) && bm.colorType >= 0)
		{
			int[] colorTypes = new int[BoardDataParams.PLAYER_TARGETS_NUM];
			if (bm.colorType < colorTypes.Length)
			{
				colorTypes[bm.colorType] = 1;
			}
			gameController.DecreasePlayerScore(1, colorTypes);
			gameController.ShowSoul(bm, true);
		}
		Kill(bm, false);
	}

	public void BurnBall(BallModel bm)
	{
		bm.burnt = true;
		Kill(bm, false);
	}

	public void RemoveArtefact(ArtefactModel am)
	{
		Kill(am, false);
	}

	public void ReplaceArtefactWithBall(ArtefactModel am)
	{
		Kill(am, true);
		BallModel bm = new BallModel(am.row, am.col, am.colorType);
		Register(bm);
		AddView(bm, false);
	}

	public void ChangeArtefactType(ArtefactModel am)
	{
		ChangeArtefactView(am);
	}

	public void ChangeArtefactView(ArtefactModel am)
	{
		am.DeleteView();
		am.view = null;
		AddView(am, false);
	}

	/// <summary>
	/// A new artefact model, not registered and without a view (AddNewArtefact does both): random
	/// colour(s) where the type has them, a random (horizontal for diggers and dragons) direction.
	/// </summary>
	public BallModel MakeArtefactModel(int row, int col, ArtefactType type)
	{
		int numColors = Mathf.Max(1, boardData.parameters.numColors);
		int colorType = ArtefactModel.HasColorType(type) ? UnityEngine.Random.Range(0, numColors) : -1;
		int colorType2 = -1;
		if (ArtefactModel.HasColorType2(type))
		{
			colorType2 = UnityEngine.Random.Range(0, numColors);
			for (int i = 0; i < 10 && numColors > 1 && colorType2 == colorType; i++)
			{
				colorType2 = UnityEngine.Random.Range(0, numColors);
			}
		}
		Direction dir = Direction.Top;
		if (ArtefactModel.HasHorizontalDirection(type))
		{
			dir = ArtefactModel.GetRandomHorizontalDirection();
		}
		else if (ArtefactModel.HasDirection(type))
		{
			dir = ArtefactModel.GetRandomDirection();
		}
		ArtefactModel am = new ArtefactModel(row, col, type, colorType, colorType2, 0, -1, dir);
		am.Init(boardData, this);
		if (type == ArtefactType.Chameleon)
		{
			am.NeedPostInit();
		}
		return am;
	}

	public void AddNewArtefact(ArtefactModel am)
	{
		Register(am);
		AddView(am, true);
	}

	// views ********************************************************************

	void AddView(BallModel bm, bool appear)
	{
		ArtefactModel am = bm as ArtefactModel;
		BallView view = am != null ? (BallView)MakeArtefactView(am) : MakeBallView();
		view.transform.parent = transform;
		Vector3 pos = boardCells.GetLocalPosition(bm.row, bm.col);
		pos.z += BALL_Z;
		view.transform.localPosition = pos;
		view.SetModel(bm);
		if (!appear)
		{
			view.effectAppearMove = false;
		}
	}

	BallView MakeBallView()
	{
		bool isWarrior = boardData.kind == GameKind.Terminator;
		GameObject go = CommonSpace.instance.factories.Get(FactoryType.BALL);
		go.tag = Tags.Ball;
		BallView view = GetOrAddComponent<BallView>(go);
		view.SetWarrior(isWarrior);
		GameObject staticObject = CommonSpace.instance.factories.Get(isWarrior ? FactoryType.BALL_WARRIOR_STATIC : FactoryType.BALL_DWELLER_STATIC);
		if (staticObject != null)
		{
			staticObject.transform.parent = go.transform;
			staticObject.transform.localPosition = Vector3.zero;
			view.SetStaticViewObject(staticObject);
		}
		return view;
	}

	GameObject GetArtefactPrefab(ArtefactModel am)
	{
		switch (am.type)
		{
			case ArtefactType.Monster1:
				return prefabMonster1;
			case ArtefactType.Monster2:
			case ArtefactType.ColorMonster2:
				return prefabMonster2;
			case ArtefactType.ColorMonster1:
				return prefabColorMonster1;
			case ArtefactType.ColorFrog:
				return prefabFrog;
			case ArtefactType.Penguin:
				return prefabPenguin;
			case ArtefactType.Turtle:
				return prefabTurtle;
			case ArtefactType.Lizard:
			case ArtefactType.ColorLizard:
				return prefabLizard;
			case ArtefactType.Digger:
			case ArtefactType.ColorDigger:
			case ArtefactType.WhiteDigger:
				return prefabDigger;
			case ArtefactType.Dragon:
			case ArtefactType.ColorDragon:
			case ArtefactType.WhiteDragon:
				return prefabDragon;
			case ArtefactType.Horse:
			case ArtefactType.ColorHorse:
				return prefabHorse;
			case ArtefactType.Piranha:
			case ArtefactType.ColorPiranha:
				return prefabPiranha;
			case ArtefactType.Brush:
				return prefabBrush;
			case ArtefactType.Chameleon:
				return prefabChameleon;
			case ArtefactType.Health:
				return prefabHealth;
			case ArtefactType.Stone:
			case ArtefactType.MovingStone:
				return prefabStone;
			case ArtefactType.Lock:
				return prefabLock;
			case ArtefactType.Ball2:
				return prefabBall2;
			case ArtefactType.Mutable:
				return prefabMutable;
			case ArtefactType.Skull:
				return prefabSkull;
			case ArtefactType.Pearl:
				return prefabPearl;
			case ArtefactType.Ice:
				return prefabIce;
			case ArtefactType.Lightning:
				return prefabLightning;
			case ArtefactType.Chest:
				return prefabChest;
			case ArtefactType.Hammer:
				return prefabHammer;
			case ArtefactType.Bomb:
				return prefabBomb;
			case ArtefactType.ColorBomb:
				return prefabColorBomb;
			case ArtefactType.TweenBall:
				return prefabTweenBall;
			case ArtefactType.DoubleBall:
				return prefabDoubleBall != null ? prefabDoubleBall : prefabTweenBall;
			case ArtefactType.SwapBall:
				return prefabSwapBall;
			case ArtefactType.Python:
			case ArtefactType.ColorPython:
				return m_pythons.IsHead(am) ? prefabPythonHead : prefabPythonElement;
		}
		return null;
	}

	static T GetOrAddComponent<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		if (c == null)
		{
			c = go.AddComponent<T>();
		}
		return c;
	}

	ArtefactView MakeArtefactView(ArtefactModel am)
	{
		GameObject prefab = GetArtefactPrefab(am);
		GameObject go = Instantiate(prefab) as GameObject;
		go.tag = Tags.Artefact;
		ArtefactView view = GetOrAddComponent<ArtefactView>(go);
		view.SetViewObject(go);
		if (am.isPython && m_pythons.IsHead(am))
		{
			view.SetHead();
		}
		return view;
	}

	// boosters ********************************************************************

	Vector3 GetInventoryTargetPosition()
	{
		if (IsOnBoard(m_inventoryRow, m_inventoryCol))
		{
			Vector3 pos = boardCells.GetPosition(m_inventoryRow, m_inventoryCol);
			pos.z += BALL_Z;
			return pos;
		}
		return transform.position;
	}

	/// <summary>
	/// Flies the selected booster from the booster bar to its target; the InventoryView sets
	/// INVENTORY_MOVING, then INVENTORY_MOVED (or the TUTOR_ states) when it lands.
	/// </summary>
	public void MoveInventory()
	{
		InventoryItem item = Inventory.instance.selectedItem;
		if (item == null)
		{
			gameController.state = gameController.isTutorial ? GameState.TUTOR_CONTINUE_PLAYER_STEP : GameState.PLAYER_IDLE;
			return;
		}
		Vector3 end = GetInventoryTargetPosition();
		Vector2 vp = gameController.gameEvents.GetSelectedInventoryViewportPos();
		Vector3 start = Camera.main.ViewportToWorldPoint(new Vector3(vp.x, vp.y, 0));
		start.z = end.z;
		GameObject go = Instantiate(prefabInventory) as GameObject;
		InventoryView view = GetOrAddComponent<InventoryView>(go);
		go.transform.parent = transform.parent;
		view.SetViewObject(go);
		view.Init(gameController, item, start, end);
	}

	/// <summary>
	/// Applies the landed booster to its target, spends it, then reports: a Reducer hit goes
	/// through UpdatePlayerState (OnEffectiveHit), everything else through ValidateGameFinished.
	/// </summary>
	public void UseInventory()
	{
		InventoryItem item = Inventory.instance.selectedItem;
		FindAndHighlightChains(false);
		boardCells.Unhighlight();
		if (item == null)
		{
			return;
		}
		BallModel target = m_inventoryBall != null && !m_inventoryBall.deleted ? m_inventoryBall : null;
		List<BallModel> removed = new List<BallModel>();
		bool reducerHit = false;
		switch (item.type)
		{
			case InventoryType.Hammer:
				if (target != null)
				{
					removed.Add(target);
				}
				break;
			case InventoryType.Lightning:
				if (target != null)
				{
					AddSameColor(target, removed);
				}
				break;
			case InventoryType.Bomb:
				foreach (BallModel bm in GetAdjacentBallModels(m_inventoryRow, m_inventoryCol, true, true))
				{
					if (bm.isBreakable)
					{
						removed.Add(bm);
					}
				}
				break;
			case InventoryType.Flag:
				if (IsOnBoard(m_inventoryRow, m_inventoryCol))
				{
					boardCells.GetCellModel(m_inventoryRow, m_inventoryCol).flag = true;
					boardCells.GetCell(m_inventoryRow, m_inventoryCol).ModelChanged();
				}
				break;
			case InventoryType.Reducer:
				reducerHit = MarkChains();
				break;
			default:
				if (target != null && target.CanBeModifiedByInventory(item))
				{
					target.ModifyByInventory(item);
				}
				break;
		}
		m_inventoryBall = null;
		m_inventoryRow = -1;
		m_inventoryCol = -1;
		gameController.UseSelectedInventory();
		if (removed.Count > 0)
		{
			SetBreakEffect(removed, item.type);
			RemovePieces(removed);
		}
		if (reducerHit)
		{
			UpdatePlayerState(false);
		}
		else
		{
			gameController.ValidateGameFinished();
		}
	}

	/// <summary>
	/// A collected chest's booster: the bar scrolls to it, an icon flies there, the booster is
	/// added to the virtual (level) stock at once.
	/// </summary>
	public void MoveInventoryToShop(BallModel producer, InventoryType type)
	{
		DFGameEvents gameEvents = gameController.gameEvents;
		gameEvents.ScrollTo(type);
		Vector3 start = boardCells.GetPosition(producer.row, producer.col);
		start.z += BALL_Z;
		Vector3 end = Camera.main.ViewportToWorldPoint(gameEvents.GetInventoryViewportPos(type));
		end.z = start.z;
		GameObject icon = Instantiate(prefabInventoryIcon) as GameObject;
		icon.transform.position = start;
		LeanTween.move(icon, end, 1.0f);
		Destroy(icon, 1.0f);
		Inventory.instance.AddVirtualAndSave(type, 1, true);
	}

	public void ClearBallModifier(BallModel.BallModifier? modifier)
	{
		foreach (BallModel bm in m_balls)
		{
			if (bm.view != null)
			{
				bm.ClearModifier(modifier);
			}
		}
	}

	// game ********************************************************************

	/// <summary>
	/// Removes every piece and view and resets selection and counters.
	/// </summary>
	public void Clear()
	{
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			Kill(bm, true);
		}
		m_grid = null;
		m_pythons.Clear();
		m_chain.Clear();
		m_chainCells.Clear();
		m_reducerCells.Clear();
		m_selected = null;
		m_targetCell = null;
		m_moving = null;
		m_movingOnto = null;
		m_inventoryBall = null;
		m_inventoryRow = -1;
		m_inventoryCol = -1;
		m_emittedMonsters = 0;
		m_figuresFound = 0;
	}

	public void InitNewGame()
	{
		m_totalMonstersToEmit = 0;
		m_artefactCounter.Clear();
		EnsureGrid();
	}

	// tutorial and saved games ********************************************************************

	BallModel ModelFromDict(IDictionary<string, object> d)
	{
		int row = Helper.ToInt(d["r"]);
		int col = Helper.ToInt(d["c"]);
		int colorType = Helper.ToInt(d["ct"]);
		int colorType2 = d.ContainsKey("ct2") ? Helper.ToInt(d["ct2"]) : -1;
		if (!d.ContainsKey("at"))
		{
			return new BallModel(row, col, colorType, colorType2);
		}
		ArtefactType type = Helper.ToEnum<ArtefactType>(d["at"].ToString());
		int age = d.ContainsKey("a") ? Helper.ToInt(d["a"]) : 0;
		int nextColorType = d.ContainsKey("nct") ? Helper.ToInt(d["nct"]) : -1;
		Direction dir = d.ContainsKey("dir") ? Helper.ToEnum<Direction>(d["dir"].ToString()) : Direction.Top;
		return new ArtefactModel(row, col, type, colorType, colorType2, age, nextColorType, dir);
	}

	bool IsSameAsDict(BallModel bm, IDictionary<string, object> d)
	{
		ArtefactModel am = bm as ArtefactModel;
		string type = d.ContainsKey("at") ? d["at"].ToString() : null;
		return bm.colorType == Helper.ToInt(d["ct"])
			&& bm.colorType2 == (d.ContainsKey("ct2") ? Helper.ToInt(d["ct2"]) : -1)
			&& (am == null ? type == null : (am.type.ToString() == type && !am.isPython));
	}

	bool IsPlaceForModel(int row, int col)
	{
		return IsOnBoard(row, col) && boardCells.GetCellModel(row, col).IsForBall();
	}

	/// <summary>
	/// Python segments must already be registered (Python.FromDict looks them up); heads then get
	/// their head views.
	/// </summary>
	void PythonsFromDict(IDictionary<string, object> dict)
	{
		m_pythons.Clear();
		if (dict.ContainsKey("p"))
		{
			m_pythons.FromList(this, (IList<object>)dict["p"]);
			foreach (ArtefactModel head in m_pythons.GetHeads())
			{
				ChangeArtefactView(head);
			}
		}
	}

	/// <summary>
	/// Lays out the current tutorial step (the dict EditorBoardBalls.ToDict writes): pieces that
	/// match the step stay, others go, missing ones appear. True if pieces appeared.
	/// </summary>
	public bool UpdateFromTutorial()
	{
		TutorialStep step = gameController.tutorial == null ? null : gameController.tutorial.currentStep;
		if (step == null)
		{
			return false;
		}
		EnsureGrid();
		IDictionary<string, object> dict = step.dict;
		boardCells.TutorialDataFromDict(dict);
		bool appeared = false;
		HashSet<BallModel> keep = new HashSet<BallModel>();
		if (dict != null && dict.ContainsKey("b"))
		{
			foreach (object o in (IList<object>)dict["b"])
			{
				IDictionary<string, object> d = (IDictionary<string, object>)o;
				int row = Helper.ToInt(d["r"]);
				int col = Helper.ToInt(d["c"]);
				if (!IsPlaceForModel(row, col))
				{
					continue;
				}
				BallModel bm = GetBallModel(row, col);
				if (bm != null && IsSameAsDict(bm, d) && !keep.Contains(bm))
				{
					keep.Add(bm);
					continue;
				}
				if (bm != null)
				{
					Kill(bm, true);
				}
				bm = ModelFromDict(d);
				Register(bm);
				AddView(bm, true);
				keep.Add(bm);
				appeared = true;
			}
		}
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			if (!keep.Contains(bm))
			{
				Kill(bm, false);
			}
		}
		if (dict != null)
		{
			PythonsFromDict(dict);
			if (dict.ContainsKey("em"))
			{
				m_emittedMonsters = Helper.ToInt(dict["em"]);
			}
		}
		else
		{
			m_pythons.Clear();
		}
		m_chain.Clear();
		PostInitAll();
		return appeared;
	}

	public IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		List<object> balls = new List<object>();
		foreach (BallModel bm in m_balls)
		{
			balls.Add(bm.ToDict());
		}
		dict["b"] = balls;
		dict["p"] = new List<object>(m_pythons.ToArray());
		dict["em"] = m_emittedMonsters;
		dict["ac"] = m_artefactCounter.ToDict();
		if (HasSelectedBall())
		{
			dict["sel"] = PosToIndex(m_selected.row, m_selected.col);
		}
		return dict;
	}

	/// <summary>
	/// Restores a saved game (after BoardCells.FromDict); restored pieces do not fly in.
	/// </summary>
	public void FromDict(IDictionary<string, object> dict)
	{
		foreach (BallModel bm in new List<BallModel>(m_balls))
		{
			Kill(bm, true);
		}
		EnsureGrid();
		if (dict.ContainsKey("b"))
		{
			foreach (object o in (IList<object>)dict["b"])
			{
				BallModel bm = ModelFromDict((IDictionary<string, object>)o);
				if (IsPlaceForModel(bm.row, bm.col) && GetBallModel(bm.row, bm.col) == null)
				{
					Register(bm);
					AddView(bm, false);
				}
			}
		}
		PythonsFromDict(dict);
		m_emittedMonsters = dict.ContainsKey("em") ? Helper.ToInt(dict["em"]) : 0;
		m_artefactCounter.FromDict(dict.ContainsKey("ac") ? dict["ac"] as IDictionary<string, object> : null);
		if (dict.ContainsKey("sel"))
		{
			int row;
			int col;
			IndexToPos(Helper.ToInt(dict["sel"]), out row, out col);
			BallModel bm = GetBallModel(row, col);
			if (bm != null && bm.selectable)
			{
				bm.selected = true;
				m_selected = bm;
			}
		}
	}
}
