using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chain of board balls of one artefact type, ordered head first; each added ball must sit one
/// cell from the previous last ball, so the list stays a connected path.
/// </summary>
public class EditorPython
{
	private IList<EditorBallModel> m_balls;
	private ArtefactType m_type;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="EditorPython"/> class.
	/// </summary>
	/// <param name="type">Type.</param>
	public EditorPython(ArtefactType type)
	{
		m_type = type;
		m_balls = new List<EditorBallModel>();
	}
	
	public EditorPython() : this(ArtefactType.Python)
	{
	}
	
	/// <summary>
	/// Length this instance.
	/// </summary>
	public int Length
	{
		get
		{
			return m_balls.Count;
		}
	}
	
	/// <summary>
	/// Add the specified bm.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public bool Add(EditorBallModel bm)
	{
		// Balls that are not python pieces or are of another artefact type are refused, which lets
		// EditorPythons offer one ball to every chain and start a new one when all refuse.
		if(!bm.isPython || bm.type != m_type)
		{
			return false;
		}
		
		if(m_balls.Count > 0)
		{
			EditorBallModel bmLast = m_balls[m_balls.Count - 1];
			if(!IsNeighbours(bm, bmLast))
			{
				return false;
			}
		}
		
		m_balls.Add(bm);
		
		// Linking runs after the insert: the old last ball gets its back direction pointed at the
		// new ball, and the new ball faces back toward it.
		if(m_balls.Count > 1)
		{
			EditorBallModel bmLast = m_balls[m_balls.Count - 2];
			bmLast.backDirection = DirectionFromTo(bmLast, bm);

			bm.direction = bm.backDirection = DirectionFromTo(bm, bmLast);
			
			bmLast.UpdateView();
			bm.UpdateView();
		}
		else
		{
			// head has no tail !
			bm.backDirection = bm.direction;
			bm.UpdateView();
		}
		
		return true;
	}
	
	/// <summary>
	/// Directions from to.
	/// </summary>
	/// <returns>The from to.</returns>
	/// <param name="bmFrom">Bm from.</param>
	/// <param name="bmTo">Bm to.</param>
	public static Direction DirectionFromTo(EditorBallModel bmFrom, EditorBallModel bmTo)
	{
		Direction dir = Direction.Top;
		if(bmTo.col < bmFrom.col)
		{
			dir = Direction.Left;
		}
		else if(bmTo.col > bmFrom.col)
		{
			dir = Direction.Right;
		}
		else if(bmTo.row < bmFrom.row)
		{
			dir = Direction.Bottom;
		}
		return dir;
	}
	
    /// <summary>
    /// Determines whether the specified balls are neighbours.
    /// </summary>
    /// <returns><c>true</c> if the specified balls are neighbours; otherwise, <c>false</c>.</returns>
    /// <param name="bm1">Bm1.</param>
    /// <param name="bm2">Bm2.</param>
    private bool IsNeighbours(EditorBallModel bm1, EditorBallModel bm2)
    {
        int colDif = Math.Abs(bm1.col - bm2.col);
        int rowDif = Math.Abs(bm1.row - bm2.row);
        bool neighbours = (colDif == 0 && rowDif == 1) || (colDif == 1 && rowDif == 0);
		
		// adding to head only when head is free in its way to next element
		if((m_balls[0] == bm2 && InFrontOf(bm1, bm2)) || (m_balls[0] == bm1 && InFrontOf(bm2, bm1)))
		{
			neighbours = false;
		}
		
        return neighbours;
    }
	
	/// <summary>
	/// Determines whether bm1 is in front of bm2.
	/// </summary>
	/// <returns><c>true</c> if bm1 is in front of bm2; otherwise, <c>false</c>.</returns>
	/// <param name="bm1">Bm1.</param>
	/// <param name="bm2">Bm2.</param>
	private bool InFrontOf(EditorBallModel bm1, EditorBallModel bm2)
	{
		return bm2.direction == DirectionFromTo(bm2, bm1);
	}
	
	/// <summary>
	/// Contains the specified bm.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public bool Contains(EditorBallModel bm)
	{
		return m_balls.Contains(bm);
	}
	
	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear()
	{
		m_balls.Clear();
	}
	
	/// <summary>
	/// Deletes the tail.
	/// </summary>
	/// <returns>The tail.</returns>
	/// <param name="bm">Bm.</param>
	public IList<EditorBallModel> DeleteTail(EditorBallModel bm)
	{
		int idxTail = -1;
		for(int i = 0; i < m_balls.Count; i++)
		{
			if(m_balls[i] == bm)
			{
				idxTail = i;
				break;
			}
		}
		
		if(idxTail < 0)
		{
			return null;
		}
		
		IList<EditorBallModel> result = new List<EditorBallModel>(m_balls.Count - idxTail);
		for(int i = m_balls.Count - 1; i >= idxTail; i--)
		{
			result.Add(m_balls[i]);
			m_balls.RemoveAt(i);
		}
		
		UpdateTailBackDirection();
		
		return result;
	}
	
	/// <summary>
	/// Updates the tail direction.
	/// </summary>
	private void UpdateTailBackDirection()
	{
		if(m_balls.Count > 0)
		{
			EditorBallModel bmLast = m_balls[m_balls.Count - 1];
			bmLast.backDirection = bmLast.direction;
			bmLast.UpdateView();
		}
	}
	
	/// <summary>
	/// Rotates the head.
	/// </summary>
	public bool Rotate(EditorBallModel bm)
	{
		bool result = false;
		
		// Only head can be rotated !
		if(m_balls.Count > 0 && m_balls[0] == bm)
		{
			Direction dir = ArtefactModel.GetNextClockwiseDirection(bm.direction);
			if(m_balls.Count > 1 && m_balls[1].direction == ArtefactModel.GetOppositeDirection(dir))
			{
				dir = ArtefactModel.GetNextClockwiseDirection(dir);
			}
			bm.direction = dir;
			if(m_balls.Count == 1)
			{
				bm.backDirection = bm.direction;
			}
			result = true;
		}
		
		return result;
	}

	/// <summary>
	/// Determines whether this instance is head the specified bm.
	/// </summary>
	/// <returns><c>true</c> if this instance is head the specified bm; otherwise, <c>false</c>.</returns>
	/// <param name="bm">Bm.</param>
	public bool IsHead(EditorBallModel bm)
	{
		return m_balls.Count > 0 && m_balls[0] == bm;
	}
	
	/// <summary>
	/// Gets the head.
	/// </summary>
	public EditorBallModel Head
	{
		get
		{
			return m_balls.Count > 0 ? m_balls[0] : null;
		}
	}

	/// <summary>
	/// Move this instance.
	/// </summary>
	public void Move(EditorBoardBalls boardBalls)
	{
    	int row, col;
    	GetForwardRowCol(out row, out col);
	
		if(CanMove(row, col))
		{
			EditorBallModel bm = m_balls[0];
			
			// save moving data
			int oldRow = bm.row;
			int oldCol = bm.col;
			Direction dir = bm.direction;
			Direction dirBack = bm.backDirection;
	        // Kept from before the move so the grown ball gets the head's old colour even when the
	        // head takes the eaten ball's colour below.
	        int colorType = bm.colorType;
			
			// check for pay
	        EditorBallModel bmTo = boardBalls.GetBallModel(row, col);
	        if (bmTo != null) {
				boardBalls.DeleteModel(bmTo);
	            if(bmTo.hasColorType && bmTo.colorType >= 0 && bm.hasColorType && bm.colorType >= 0)
	            {
	                // diferent color type - so replace by new
	                bm.colorType = bmTo.colorType;
	            }
	        }
			
			// move
			bm.MoveByHand(row, col);
			bm.UpdateView();
			
			if (bmTo != null) {
				// add tail
				EditorBallModel bmTail = boardBalls.MakeArtefactModel(oldRow, oldCol, colorType, m_type);
				bmTail.direction = dir;
				bmTail.backDirection = dirBack;
				m_balls.Insert(1, bmTail);
				boardBalls.AddView(bmTail);
				
				// fix moving ball direction
				bm.backDirection = DirectionFromTo(bm, bmTail);
				
				// change direction
				ChangeDir();
				
				return;
			}
			
			// oldRow, oldCol and dir are carried down the chain: each ball moves to the cell and
			// direction the ball before it just left.
			for(int i = 1; i < m_balls.Count; i++)
			{
				EditorBallModel bmCur = m_balls[i];
				int newOldRow = bmCur.row;
				int newOldCol = bmCur.col;
				Direction newOldDir = bmCur.direction;
				
				bmCur.direction = dir;
				if(i == m_balls.Count - 1)
				{
					UpdateLastElementBackDirection();
				}
				bmCur.MoveByHand(oldRow, oldCol);
				
				oldRow = newOldRow;
				oldCol = newOldCol;
				dir = newOldDir;

				bmCur.UpdateView();
			}
			
			UpdateDirections();
		}
		else
		{
			ChangeDir();
		}
	}

	/// <summary>
	/// Deletes the marked.
	/// </summary>
	public void DeleteMarked()
	{
		bool deleted = false;
		IList<EditorBallModel> oldBalls = new List<EditorBallModel>(m_balls);
		
		// delete marked balls
		for(int i = m_balls.Count - 1; i >= 0; i--)
		{
			EditorBallModel bm = m_balls[i];
			if(bm.marked)
			{
				m_balls.RemoveAt(i);
				deleted = true;
			}
		}

		if(deleted)
		{
			// find index of most left not deleted ball
			int newIdxVis = -1;
			for(int i = 0; i < oldBalls.Count; i++)
			{
				if(newIdxVis < 0 && !oldBalls[i].marked)
				{
					newIdxVis = i;
					break;
				}
			}
			
			for(int i = m_balls.Count - 1; i >= 0; i--)
			{
				EditorBallModel bm = m_balls[i];
				// i + newIdxVis stays in range because the survivors number at most old count
				// minus newIdxVis.
				EditorBallModel bmOld = oldBalls[i + newIdxVis];
				bm.UpdatePosition(bmOld.row, bmOld.col);
				bm.direction = bmOld.direction;
				bm.backDirection = bmOld.backDirection;
			}
			
			UpdateDirections();
		}
	}
	
	/// <summary>
	/// Changes the dir.
	/// </summary>
	private void ChangeDir()
	{
        if(m_balls.Count > 0)
        {
			EditorBallModel head = m_balls[0];
			Direction dirPref = head.direction;
			if(m_balls.Count > 1)
			{
				// The head should not turn toward the second ball, which lies opposite that ball's
				// facing.
				dirPref = ArtefactModel.GetOppositeDirection(m_balls[1].direction);
			}
			head.direction = ArtefactModel.GetRandomDirectionExclude(head.direction, dirPref);
			if(m_balls.Count == 1)
			{
				head.backDirection = head.direction;
			}
			head.UpdateView();
		}
	}

    /// <summary>
    /// Gets the forward row col.
    /// </summary>
    /// <param name="row">Row.</param>
    /// <param name="col">Col.</param>
    private void GetForwardRowCol(out int row, out int col)
    {
        EditorBallModel bm = m_balls[0];
        row = bm.row;
        col = bm.col;
        switch(bm.direction)
        {
        case Direction.Bottom:
            row--;
            break;
        case Direction.Top:
            row++;
            break;
        case Direction.Left:
            col--;
            break;
        case Direction.Right:
            col++;
            break;
        }
    }
	
    /// <summary>
    /// Determines whether this instance can move the specified newRow newCol.
    /// </summary>
    /// <returns><c>true</c> if this instance can move the specified newRow newCol; otherwise, <c>false</c>.</returns>
    /// <param name="newRow">New row.</param>
    /// <param name="newCol">New col.</param>
    private bool CanMove(int newRow, int newCol)
    {
		if(m_balls.Count == 0)
		{
			return false;
		}
		EditorBallModel bm = m_balls[0];
        bool canMove = bm.CanMoveFromTo(bm.row, newRow, bm.col, newCol, true); // pass true to allow moving to non-empty cell by unity
        return canMove;
    }
	
	/// <summary>
	/// Updates the directions.
	/// </summary>
	private void UpdateDirections()
	{
		if(m_balls.Count == 0)
		{
			return;
		}
		// Walking from tail to head, each ball faces its predecessor and the predecessor's back
		// points at it.
		for(int i = m_balls.Count - 1; i >= 1; i--)
		{
			EditorBallModel bm = m_balls[i];
			EditorBallModel bmPrev = m_balls[i - 1];
			bm.direction = DirectionFromTo(bm, bmPrev);
			bmPrev.backDirection = DirectionFromTo(bmPrev, bm);
		}
		for(int i = m_balls.Count - 2; i >= 0; i--)
		{
			m_balls[i].UpdateView();
		}
		UpdateLastElementBackDirection();
	}
	
	/// <summary>
	/// Updates the last element back direction.
	/// </summary>
	private void UpdateLastElementBackDirection()
	{
		if(m_balls.Count == 0)
		{
			return;
		}
		EditorBallModel bm = m_balls[m_balls.Count - 1];
		bm.backDirection = bm.direction;
		bm.UpdateView();
	}
	
	/// <summary>
	/// Validates the cohesion.
	/// </summary>
	private bool ValidateCohesion()
	{
		bool cohesion = true;
		if(m_balls.Count > 0)
		{
			EditorBallModel bmPrev = m_balls[0];
			for(int i = 1; i < m_balls.Count; i++)
			{
				EditorBallModel bm = m_balls[i];
				if(IsLinked(bmPrev, bm))
				{
					bmPrev = bm;
				}
				else
				{
					cohesion = false;
					break;
				}
			}
		}
		return cohesion;
	}
	
	/// <summary>
	/// Determines whether this instance is linked the specified bm1 bm2.
	/// </summary>
	/// <returns><c>true</c> if this instance is linked the specified bm1 bm2; otherwise, <c>false</c>.</returns>
	/// <param name="bm1">Bm1.</param>
	/// <param name="bm2">Bm2.</param>
	private bool IsLinked(EditorBallModel bm1, EditorBallModel bm2)
	{
		int dif1 = bm1.row - bm2.row;
		int dif2 = bm1.col - bm2.col;
		return (dif1 == 0 && (dif2 == 1 || dif2 == -1)) || (dif2 == 0 && (dif1 == 1 || dif1 == -1));
	}
	
	/// <summary>
	/// Toes the dict.
	/// </summary>
	public IDictionary<string, object> ToDict()
	{
        IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["t"] = m_type.ToString();
		dict["m"] = ToArray();
		return dict;
	}
	
	private IDictionary<string,object>[] ToArray()
	{
		List<IDictionary<string,object>> lst = new List<IDictionary<string, object>>();
		foreach(EditorBallModel bm in m_balls)
		{
			lst.Add(ToRowColDict(bm));
		}
		return lst.ToArray();
	}
	
	private IDictionary<string, object> ToRowColDict(EditorBallModel bm)
	{
        IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["r"] = bm.row;
		dict["c"] = bm.col;
		return dict;
	}
	
	/// <summary>
	/// Fromes the dict.
	/// </summary>
	public void FromDict(EditorBoardBalls boardBalls, IDictionary<string, object> dict)
	{
		try
		{
			string strType = dict["t"].ToString();
			m_type = (ArtefactType)Enum.Parse(typeof(ArtefactType), strType);
			
			IList<object> lst = (IList<object>)dict["m"];
			foreach(IDictionary<string,object> cell in lst)
			{
				int row = Helper.ToInt(cell["r"]);
				int col = Helper.ToInt(cell["c"]);
				EditorBallModel bm = boardBalls.GetBallModel(row, col);
				if(bm != null)
				{
					Add(bm);
				}
				else
				{
					throw new ArgumentNullException();
				}
			}
			
			// Add silently refuses balls that are not neighbours, so connection is checked again
			// on the finished list.
			if(!ValidateCohesion())
			{
				throw new Exception("editor python not linked");
			}
			
			UpdateDirections();
		}
		catch
		{
			Clear();
		}
	}
}
