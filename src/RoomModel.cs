/*
 * Board room at a fixed row and column holding integer values for its left and bottom walls plus
 * optional scene objects that show them; CleanUp destroys those objects and forgets them, so a
 * second call does nothing.
 */
using UnityEngine;

public class RoomModel {
	
	protected	int					m_row;
	protected	int					m_col;
	
	protected	int					m_leftWall;
	protected	int					m_bottomWall;
	
	protected	GameObject			m_leftWallView = null;
	protected	GameObject			m_bottomWallView = null;

	public RoomModel(int row, int col, int leftWall, int bottomWall)
	{
		m_row		=	row;
		m_col		=	col;
		
		m_leftWall	=	leftWall;
		m_bottomWall=	bottomWall;
	}
	
	/// <summary>
	/// Copies position and wall values from an editor room model.
	/// </summary>
	public RoomModel(EditorRoomModel eRoomModel): this(eRoomModel.row,eRoomModel.col, eRoomModel.leftWall, eRoomModel.bottomWall)
	{
	}
	
	public int row
	{
		get {
			return m_row;
		}
	}
	
	public int col
	{
		get {
			return m_col;
		}
	}
	
	public int leftWall
	{
		get{
			return m_leftWall;
		}
		set{
			m_leftWall = value;
		}
	}
	
	public int bottomWall
	{
		get{
			return m_bottomWall;
		}
		set{
			m_bottomWall = value;
		}
	}
	
	public GameObject leftWallView
	{
		get {
			return m_leftWallView;
		}
		
		set{
			m_leftWallView	=	value;
		}
	}
	
	public GameObject bottomWallView
	{
		get {
			return m_bottomWallView;
		}
		
		set{
			m_bottomWallView	=	value;
		}
	}
	
	public void CleanUp()
	{
		if (m_leftWallView != null)
		{
			Object.Destroy(m_leftWallView);
			
			// Clearing the reference after Destroy keeps the null checks meaningful on a later
			// call.
			m_leftWallView	=	null;
		}
		
		if (m_bottomWallView != null)
		{
			Object.Destroy(m_bottomWallView);
			
			m_bottomWallView	=	null;
		}
	}
}
