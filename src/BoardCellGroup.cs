/*
 * Groups cells that share one movement direction and keeps them ordered so the group can be moved
 * as a unit. The first added cell fixes the direction. Later cells are kept sorted by column for
 * horizontal moves, or by row for vertical ones. CanMove checks that every cell has a free target
 * one step ahead, and FlipDirection swaps the group's direction with its opposite. Reset must run
 * before Next, which walks the cells starting from the moving front.
 */
using System.Collections.Generic;

public class BoardCellGroup
{
	private IList<CellModel> m_cells;
	private Direction m_direction = Direction.None;
	private Direction m_backDirection = Direction.None;

	/// <summary>
	/// -1 means no position; Next returns null until Reset sets one.
	/// </summary>
	private int m_currentIndex = -1;

	public BoardCellGroup()
	{
		m_cells = new List<CellModel>();
	}

	public Direction direction
	{
		get
		{
			return m_direction;
		}
	}

	public void Add(CellModel cm)
	{
		if (m_cells.Count == 0)
		{
			m_direction = cm.direction;
			// Kept so FlipDirection can swap the two; a first cell with None leaves both None.
			m_backDirection = OppositeDirection(m_direction);
			m_cells.Add(cm);
		}
		else
		{
			bool added = false;
			// Keeps ascending column order, and a cell with an equal column goes after the
			// existing ones: columns 2,5 plus 3 gives 2,3,5.
			if (m_direction == Direction.Left || m_direction == Direction.Right)
			{
				for (int i = 0; i < m_cells.Count; i++)
				{
					int col = m_cells[i].col;
					if (cm.col < col)
					{
						m_cells.Insert(i, cm);
						added = true;
						break;
					}
				}
				if (!added)
				{
					m_cells.Add(cm);
				}
			}
			else if (m_direction == Direction.Top || m_direction == Direction.Bottom)
			{
				for (int i = 0; i < m_cells.Count; i++)
				{
					int row = m_cells[i].row;
					if (cm.row < row)
					{
						m_cells.Insert(i, cm);
						added = true;
						break;
					}
				}
				if (!added)
				{
					m_cells.Add(cm);
				}
			}
		}
	}

	public bool CanMove(BoardCells boardCells)
	{
		bool result = true;
		for (int i = 0; i < m_cells.Count; i++)
		{
			CellModel cm = m_cells[i];
			int row = cm.row;
			int col = cm.col;
			switch (m_direction)
			{
				case Direction.Left:
					col--;
					break;
				case Direction.Right:
					col++;
					break;
				case Direction.Top:
					// Top raises the row and Bottom lowers it.
					row++;
					break;
				case Direction.Bottom:
					row--;
					break;
			}
			if (!CanMoveTo(boardCells, row, col))
			{
				result = false;
				break;
			}
		}
		return result;
	}

	private bool CanMoveTo(BoardCells boardCells, int row, int col)
	{
		CellModel cm = col < 0 || row < 0 || col >= boardCells.cols || row >= boardCells.rows ? null : boardCells.GetCellModel(row, col);
		// A target is blocked when it is off the board or holds an active cell with another
		// direction; an active cell with the same direction is not a block.
		if (cm == null || (cm.IsActive() && cm.direction != m_direction))
		{
			return false;
		}
		return true;
	}

	private Direction OppositeDirection(Direction dir)
	{
		Direction res = Direction.None;
		switch (dir)
		{
			case Direction.Left:
				res = Direction.Right;
				break;
			case Direction.Right:
				res = Direction.Left;
				break;
			case Direction.Top:
				res = Direction.Bottom;
				break;
			case Direction.Bottom:
				res = Direction.Top;
				break;
		}
		return res;
	}

	public bool FlipDirection(BoardCells boardCells, bool changeView)
	{
		Direction tmp = m_backDirection;
		m_backDirection = m_direction;
		m_direction = tmp;
		for (int i = 0; i < m_cells.Count; i++)
		{
			CellModel cm = m_cells[i];
			cm.direction = m_direction;
			if (changeView)
			{
				boardCells.GetCell(cm.row, cm.col).ModelChanged();
			}
		}
		// False when the group had no direction to flip.
		return m_direction != Direction.None;
	}

	public void Reset()
	{
		int count = m_cells.Count;
		if (count == 0)
		{
			m_currentIndex = -1;
		}
		// Starts at the cell nearest the front: index 0 for Left/Bottom, the last index for
		// Top/Right.
		switch (m_direction)
		{
			case Direction.Left:
			case Direction.Bottom:
				m_currentIndex = 0;
				break;
			case Direction.Top:
			case Direction.Right:
				m_currentIndex = count - 1;
				break;
		}
	}

	public CellModel Next()
	{
		// Past either end it yields null and leaves the index unchanged, which ends the walk.
		CellModel res = m_currentIndex < 0 || m_currentIndex >= m_cells.Count ? null : m_cells[m_currentIndex];
		if (res != null)
		{
			switch (m_direction)
			{
				case Direction.Left:
				case Direction.Bottom:
					m_currentIndex++;
					break;
				case Direction.Top:
				case Direction.Right:
					m_currentIndex--;
					break;
			}
		}
		return res;
	}

	public void CleanUp()
	{
		m_cells.Clear();
	}

	public override string ToString()
	{
		return Helper.ToString(m_cells);
	}
}
