/*
 * Holds the state of one board cell: position, type (zero is a hole), modifier, movement
 * direction, flag and plate markers, spawn-point kind, and highlight and tutorial values.
 * Predicates such as IsForNewBall combine type, flag and spawn point to decide what may occupy the
 * cell. ToDict and FromDict use short keys and write the full record only for moving cells, so a
 * FromDict call on a non-moving cell only updates its flag and plate. The tooltip builds readable
 * text from the modifier, flag, plate and spawn point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CellModel
{
	/// <summary>
	/// Spawn-point kinds stored in m_spawnPoint. In IsForNewBall, a request of kind 0 accepts any
	/// active, unflagged cell.
	/// </summary>
	public const int FREE_SPAWN_POINT = 0;
	public const int SPAWN_POINT = 1;
	public const int MONSTER_SPAWN_POINT = 2;
	public const int PLATE_SPAWN_POINT = 3;
	public const int ARTEFACT_DIGGER_SPAWN_POINT = 4;
	public const int ARTEFACT_DRAGON_SPAWN_POINT = 5;

	// starts from zero
	protected int m_row;
	protected int m_col;

	protected int m_type; // 0 - not active (for example a hole), other types are active (they can have balls)
	protected int m_modifier;	// modifications of type ('digger' uses this property)

	protected Direction m_direction;

	protected bool m_flag;
	
	protected bool m_plate;
		
	protected int m_spawnPoint;	// 1 - cell is spawn point for new balls

	protected int m_tutorSource;
	protected int m_tutorTarget;
	protected int m_infoElement;

	protected bool m_selected;

	public CellModel(int row, int col, int type, Direction dir, int spawnPoint, int modifier)
	{
		m_row = row;
		m_col = col;
		m_type = type;
		m_direction = dir;
		m_spawnPoint = spawnPoint;
		m_modifier = modifier;
	}
	
	public CellModel(EditorCellModel eCellModel) : this(eCellModel.row, eCellModel.col, eCellModel.type, eCellModel.direction,
		eCellModel.spawnPoint, eCellModel.modifier) {
	}
	
	/////////////////////////////////////////////////////
	// properties
	/////////////////////////////////////////////////////
	// in non-existing cells row and col is (-1, -1)
	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	
	// Zero type is 'non-existing' cell (hole at board) 
	// The other types is real cells (and can be decorated by cell decorator from scene object) 
	//   and can contains balls, artifacts, monsters
	public int type {
		get { return m_type; }
		set { m_type = value; }
	}
	
	// modifies ('digger' uses this)
	public int modifier {
		get { return m_modifier; }
		set { m_modifier = value; }
	}

	public int spawnPoint {
		get { return m_spawnPoint; }
		set { m_spawnPoint = value; }
	}

	public bool flag {
		get { return m_flag; }
		set { m_flag = value; }
	}
	
	public bool plate {
		get { return m_plate; }
		set { m_plate = value; }
	}
	
	// temporary highlight (used by can-swap-logic, move to preview, ...)
	public bool highlighted { get; set; }

	public bool highlightShape { get; set; }
	public bool highlightShapeLong { get; set; }
	public bool highlightComboShape { get; set; }
	public bool highlightCountedShape { get; set; }
	public bool highlightDelayedShape { get; set; }

	/// <summary>
	/// Modifier 4 reads as burning and 3 as locking. Since there is a single modifier value, a cell
	/// is never both.
	/// </summary>
	public bool isBurning { get { return m_modifier == 4; } }
    public bool isLocking { get { return m_modifier == 3; } }

	public Direction direction { get { return m_direction; } set { m_direction = value; } }

	public bool isMoving { get { return m_direction != Direction.None; } }

	public int tutorSource { get { return m_tutorSource; } set { m_tutorSource = value; } }
	public int tutorTarget { get { return m_tutorTarget; } set { m_tutorTarget = value; } }
	public int infoElement { get { return m_infoElement; } set { m_infoElement = value; } }

	// internal use only (for optimization)
	public void Move(int newRow, int newCol) {
		m_row = newRow;
		m_col = newCol;
	}
	
	// user selection
	public bool selected {
		// Any assignment, true or false, also clears highlighted.
		set {
			highlighted = false;
			m_selected = value;
		}
		get {
			return m_selected;
		}
	}

	/////////////////////////////////////////////////////
	// methods
	/////////////////////////////////////////////////////
	public bool IsHole()
	{
		return m_type == 0;
	}

	public bool IsActive()
	{
		return m_type != 0;
	}

	public bool IsForNewBall(int spawnPointType)
	{
		// Example with an active, unflagged cell whose spawnPoint is 2: a request of 2 matches, 1
		// does not, and 0 matches. A flag always excludes the cell.
		return (m_type != 0) && !m_flag && (spawnPointType == 0 || m_spawnPoint == spawnPointType);
	}
	
	public bool IsForMovingArtefact()
	{
		// Same test as IsForNewBall without the spawn-point condition.
		return (m_type != 0) && !m_flag;
	}

	public bool IsForBall()
	{
		return m_type != 0;
	}

	public override string ToString ()
	{
		return string.Format ("[CellModel: m_row={0}, m_col={1}, m_type={2}, m_direction={3} m_modifier={4}, m_flag={5}, m_plate={6}]", m_row, m_col, m_type, m_direction, m_modifier, m_flag, m_plate);
	}
	
	/// <summary>
	/// Converts to dictionary suitable for SF.
	/// </summary>
	/// <returns>The dictionary.</returns>
	public IDictionary<string, object> ToDict() {
		IDictionary<string, object> result = new Dictionary<string, object>();
		
		// A cell with no direction writes only r, c and optional f/p, leaving out type, modifier
		// and spawn point. FromDict uses the presence of "dir" to tell the two forms apart.
		if (m_direction != Direction.None)
			FullToDict(result);
		else {
			result["r"] = m_row;
			result["c"] = m_col;
			if (m_flag)
				result["f"] = 1;
			if (m_plate)
				result["p"] = 1;
		}
		
		return result;
	}
	
	/// <summary>
	/// Zero or false values are left out, and FromDict reads a missing t, m or sp back as 0.
	/// </summary>
	private void FullToDict(IDictionary<string, object> dict) {
		dict["r"] = m_row;
		dict["c"] = m_col;
		if (m_type != 0) dict["t"] = m_type;
		if (m_modifier != 0) dict["m"] = m_modifier;
		if (m_direction != Direction.None) dict["dir"] = m_direction.ToString();
		if (m_flag) dict["f"] = 1;
		if (m_plate) dict["p"] = 1;
		if (m_spawnPoint != 0) dict["sp"] = m_spawnPoint;
	}
	
	public void FromDict(IDictionary<string, object> d) {
		// Without "dir", type, modifier, spawn point and direction keep their current values, so
		// the dictionary updates an existing cell rather than describing a new one.
		var hasDirection = d.ContainsKey("dir");
		if (hasDirection) {
			m_type = d.ContainsKey("t") ? Helper.ToInt(d["t"]) : 0;
			m_modifier = d.ContainsKey("m") ? Helper.ToInt(d["m"]) : 0;
			m_spawnPoint = d.ContainsKey("sp") ? Helper.ToInt(d["sp"]) : 0;
			// Parses the enum name written by ToString in FullToDict.
			m_direction = d.ContainsKey("dir") ? Helper.ToEnum<Direction>(d["dir"].ToString()) : Direction.None;
		}
		
		// The key's presence alone sets these; its value is ignored, and a missing key clears
		// them.
		m_flag = d.ContainsKey("f");
		m_plate = d.ContainsKey("p");
	}
	
	public string tooltip {
		get {
			// Each sentence ends with a space, so the result has a trailing space, or is empty
			// when nothing applies.
			string result = string.Empty;
			
			if (isBurning)
			{
				result += "Ball on this cell does not counted as collected and does not touches neghbour artefacts and monsters. ";
			}
			else if (isLocking)
			{
				result += "Ball on this cell can not be moved to another cell. ";
			}
			
			if (m_flag)
			{
				result += "Flag on this cell makes it not accessible for new balls and for new and moving artefacts and monsters. ";
			}
			
			if (m_plate)
			{
				result += "Plate on this cell must be collected by chain on this cell. ";
			}
			
			// Spawn kinds 1–3 get a sentence; 0, 4 and 5 add nothing.
			if (m_spawnPoint == 1)
			{
				result += "This cell is place for new ball. ";
			}
			else if (m_spawnPoint == 2)
			{
				result += "This cell is place for new monster. ";
			}
			else if (m_spawnPoint == 3)
			{
				result += "This cell is place for new plate. ";
			}
			
			return result;
		}
	}
}
