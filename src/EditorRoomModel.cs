/*
 * Holds one room cell's grid position and the values of its left and bottom walls, along with
 * optional wall views that display them; the views are attached from outside through the
 * properties, and CleanUp destroys their game objects.
 */
using UnityEngine;
using System;

public class EditorRoomModel
{
	protected int m_row;
	protected int m_col;
	protected int m_leftWall;
	protected int m_bottomWall;
	
	protected EditorWallView m_leftWallView;
	protected EditorWallView m_bottomWallView;
	
	public EditorRoomModel()
	{
	}
	
	public EditorRoomModel(int row, int col, int leftWall, int bottomWall)
	{
		m_row = row;
		m_col = col;
		m_leftWall = leftWall;
		m_bottomWall = bottomWall;
	}
	
	/// <summary>
	/// Copies the position and wall values only, so the clone starts with no wall views attached.
	/// </summary>
	public EditorRoomModel Clone()
	{
		return new EditorRoomModel(m_row, m_col, m_leftWall, m_bottomWall);
	}
	
	#region propereties
	
	public int row
	{
		get
		{
			return m_row;
		}
	}
	
	public int col
	{
		get
		{
			return m_col;
		}
	}
	
	public int leftWall
	{
		get
		{
			return m_leftWall;
		}
		set
		{
			m_leftWall = value;
		}
	}
	
	public int bottomWall
	{
		get
		{
			return m_bottomWall;
		}
		set
		{
			m_bottomWall = value;
		}
	}
	
	public EditorWallView leftWallView
	{
		get
		{
			return m_leftWallView;
		}
		set
		{
			m_leftWallView = value;
		}
	}
	
	public EditorWallView bottomWallView
	{
		get
		{
			return m_bottomWallView;
		}
		set
		{
			m_bottomWallView = value;
		}
	}
	
	#endregion
	
	/// <summary>
	/// Views not yet attached are skipped; SetEditMode switches each view's collider, which decides
	/// whether that wall receives mouse clicks.
	/// </summary>
	public void EnableWallSelection(bool enable)
	{
		if(m_leftWallView != null)
		{
			m_leftWallView.SetEditMode(enable);
		}
		if(m_bottomWallView != null)
		{
			m_bottomWallView.SetEditMode(enable);
		}
	}
	
	/// <summary>
	/// Cleans up.
	/// </summary>
	public void CleanUp()
	{
		if(m_leftWallView != null)
		{
			UnityEngine.Object.Destroy(m_leftWallView.gameObject);
			// Setting the field to null after Destroy keeps later EnableWallSelection or CleanUp
			// calls from touching the destroyed view.
			m_leftWallView = null;
		}
		if(m_bottomWallView != null)
		{
			UnityEngine.Object.Destroy(m_bottomWallView.gameObject);
			m_bottomWallView = null;
		}
	}
}
