using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns all chains on the board; each ball belongs to at most one chain, and chains left empty are
/// dropped after deletions.
/// </summary>
public class EditorPythons
{
	private EditorBoardBalls m_boardBalls;
	private IList<EditorPython> m_pythons;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="EditorPythons"/> class.
	/// </summary>
	/// <param name="boardBalls">Board balls.</param>
	public EditorPythons(EditorBoardBalls boardBalls)
	{
		m_boardBalls = boardBalls;
		m_pythons = new List<EditorPython>();
	}
	
	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear()
	{
		foreach(EditorPython python in m_pythons)
		{
			python.Clear();
		}
		m_pythons.Clear();
	}
	
	/// <summary>
	/// Add the specified bm.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public void Add(EditorBallModel bm)
	{
		// A ball already in a chain is ignored so it is never linked twice.
		if(Contains(bm))
		{
			return;
		}
		
		bool pythonAdded = false;
		foreach(EditorPython python in m_pythons)
		{
			if(python.Add(bm))
			{
				pythonAdded = true;
				break;
			}
		}
		
		// No existing chain accepted the ball, so it starts a new chain of its own type as its
		// head.
		if(!pythonAdded)
		{
			EditorPython python = new EditorPython(bm.type);
			python.Add(bm);
			m_pythons.Add(python);

		}
	}
	
	/// <summary>
	/// Contains the specified bm.
	/// </summary>
	/// <returns><c>true</c> if this instance contains the specified bm; otherwise, <c>false</c>.</returns>
	/// <param name="bm">Bm.</param>
	public bool Contains(EditorBallModel bm)
	{
		foreach(EditorPython python in m_pythons)
		{
			if(python.Contains(bm))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Delete the specified bm.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public void Delete(EditorBallModel bm, EditorBoardBalls boardBalls)
	{
		foreach(EditorPython python in m_pythons)
		{
			// Only the first chain holding the ball is cut; the cut balls are also removed from
			// the board.
			IList<EditorBallModel> lst = python.DeleteTail(bm);
			if(lst != null && lst.Count > 0)
			{
				boardBalls.DeleteModels(lst);
				break;
			}
		}
		ClearEmpty();
	}
	
	/// <summary>
	/// Rotates the specified bm.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public void Rotate(EditorBallModel bm)
	{
		foreach(EditorPython python in m_pythons)
		{
			if(python.Rotate(bm))
			{
				break;
			}
		}
	}
	
	/// <summary>
	/// Deletes the marked.
	/// </summary>
	public void DeleteMarked()
	{
		foreach(EditorPython python in m_pythons)
		{
			python.DeleteMarked();
		}
		ClearEmpty();
	}
	
	/// <summary>
	/// Determines whether this instance is head the specified bm.
	/// </summary>
	/// <returns><c>true</c> if this instance is head the specified bm; otherwise, <c>false</c>.</returns>
	/// <param name="bm">Bm.</param>
	public bool IsHead(EditorBallModel bm)
	{
		foreach(EditorPython python in m_pythons)
		{
			if(python.IsHead(bm))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Moves the auto.
	/// </summary>
	/// <param name="bm">Bm.</param>
	public void MoveAuto(EditorBallModel bm)
	{
		foreach(EditorPython python in m_pythons)
		{
			if(python.Contains(bm))
			{
				python.Move(m_boardBalls);
				break;
			}
		}
	}
	
	/// <summary>
	/// Gets the head.
	/// </summary>
	/// <returns>The head.</returns>
	public IList<EditorBallModel> GetHeads()
	{
		IList<EditorBallModel> lst = new List<EditorBallModel>();
		foreach(EditorPython python in m_pythons)
		{
			EditorBallModel bm = python.Head;
			if(bm != null)
			{
				lst.Add(bm);
			}
		}
		return lst;
	}
	
	/// <summary>
	/// Clears the empty.
	/// </summary>
	private void ClearEmpty()
	{
		for(int i = m_pythons.Count - 1; i >= 0; i--)
		{
			if(m_pythons[i].Length == 0)
			{
				m_pythons.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Toes the array.
	/// </summary>
	public IDictionary<string, object>[] ToArray()
	{
		List<IDictionary<string,object>> lst = new List<IDictionary<string, object>>();
		foreach(EditorPython python in m_pythons)
		{
			if(python.Length > 0)
			{
				lst.Add(python.ToDict());
			}
		}
		return lst.ToArray();
	}
	
	/// <summary>
	/// Fromes the list.
	/// </summary>
	public void FromList(EditorBoardBalls boardBalls, IList<object> lst)
	{
		// Each entry is loaded on its own, so one bad chain does not stop the others; chains that
		// load empty are discarded.
		foreach(IDictionary<string, object> dict in lst)
		{
			try
			{
				EditorPython python = new EditorPython();
				python.FromDict(boardBalls, dict);
				if(python.Length > 0)
				{
					m_pythons.Add(python);
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
