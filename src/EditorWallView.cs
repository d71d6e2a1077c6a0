/*
 * A clickable wall piece that edits one side of a room model. A click, or entering the wall with
 * Fire1 held, toggles the left or bottom wall value chosen at Init, and the room's matching view
 * then redraws by showing or hiding its renderer or first child. Init must run before any input or
 * UpdateModel, because both read the room model that Init sets.
 */
using UnityEngine;

public class EditorWallView : MonoBehaviour
{
	public enum Type
	{
		Left,
		Bottom
	}
	
	protected Type m_type;
	protected EditorRoomModel m_roomModel;
	protected EditorController m_controller;	
	protected int m_model;
	
	private void OnDestroy()
	{
		m_roomModel = null;
		m_controller = null;
	}
	
	/// <summary>
	/// Holding Fire1 while the pointer moves over walls applies the selected tool to each wall it
	/// enters, so walls can be painted by dragging.
	/// </summary>
	private void OnMouseEnter()
	{
		if(Input.GetButton("Fire1"))
		{
			ApplyInventory();
		}
	}
	
	private void OnMouseDown()
	{
		ApplyInventory();
	}
	
	public override string ToString()
	{
		return string.Format ("[EditorWallView: m_type={0}, m_row={1}, m_col={2}]", m_type, m_roomModel == null ? -1 : m_roomModel.row, m_roomModel == null ? -1 : m_roomModel.col);
	}
	
	/// <summary>
	/// Applies the inventory.
	/// </summary>
	private void ApplyInventory()
	{
		if(m_roomModel == null)
		{
			return;
		}
		
		int invType = m_controller.selectedCellType;
		if(invType != 20 && invType != 21)
		{
			return;
		}
		// Type 20 gives invModel 1, which toggles: a wall value of 0 becomes 1 and 1 becomes 0.
		// Type 21 gives invModel 0, so either value ends as 0.
		int invModel = invType == 20 ? 1 : 0;
		

		if(m_type == Type.Left)
		{
			int curModel = m_roomModel.leftWall;
			m_roomModel.leftWall = curModel == invModel ? 0 : invModel;
			if(m_roomModel.leftWallView != null)
			{
				m_roomModel.leftWallView.UpdateModel();
			}
		}
		else if(m_type == Type.Bottom)
		{
			int curModel = m_roomModel.bottomWall;
			m_roomModel.bottomWall = curModel == invModel ? 0 : invModel;
			if(m_roomModel.bottomWallView != null)
			{
				m_roomModel.bottomWallView.UpdateModel();
			}
		}
	}
	
	/// <summary>
	/// Init the specified type and roomModel.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="roomModel">Room model.</param>
	public void Init(EditorWallView.Type type, EditorRoomModel roomModel, EditorController controller)
	{
		m_type = type;
		m_roomModel = roomModel;
		m_controller = controller;
		UpdateModel();
	}
	
	/// <summary>
	/// Updates the model.
	/// </summary>
	public void UpdateModel()
	{
		if(m_type == Type.Left)
		{
			SetModel(m_roomModel.leftWall);
		}
		else if(m_type == Type.Bottom)
		{
			SetModel(m_roomModel.bottomWall);
		}
	}

	/// <summary>
	/// Gets the type.
	/// </summary>
	public Type type
	{
		get
		{
			return m_type;
		}
	}
	
	/// <summary>
	/// Sets the model.
	/// </summary>
	/// <param name="model">Model.</param>
	public void SetModel(int model)
	{
		m_model = model;
		// A zero model hides the wall. When this object has no renderer, the first child is
		// switched instead, which needs at least one child to exist.
		if(renderer != null)
		{
			renderer.enabled = m_model != 0;
		}
		else
		{
			GameObject rootObject = transform.GetChild(0).gameObject;
			rootObject.gameObject.SetActive(m_model != 0);
		}
	}
	
	/// <summary>
	/// Sets the edit mode.
	/// </summary>
	/// <param name="isEdit">If set to <c>true</c> is edit.</param>
	public void SetEditMode(bool isEdit)
	{
		collider.enabled = isEdit;
	}
}
