/*
 * Holds one editor cell's grid coordinates, type, modifier, direction and tutorial markers, and
 * converts them to and from a dictionary with short keys. Type 0 means a hole and any other type
 * an active cell; a direction other than None marks a moving cell. EditorBoardCells clones these
 * models, moves their coordinates when cells swap places and serialises them through ToDict and
 * FromDict.
 */
using System.Collections.Generic;

public class EditorCellModel {
  protected int m_row;
  protected int m_col;
  protected int m_type;
  protected int m_modifier;
  protected Direction m_direction;
  protected int m_flag;
  protected int m_plate;
  protected int m_infoElement;
  protected bool m_selected;

  protected int m_spawnPoint;
  protected int m_source;
  protected int m_target;

  public EditorCellModel (int row, int col, int type, Direction dir, int spawnPoint, int flag, int plate, int infoElement)
  {
    m_row = row;
    m_col = col;
    m_type = type;
    m_direction = dir;
    m_spawnPoint = spawnPoint;
    m_flag = flag;
    m_plate = plate;
    m_infoElement = infoElement;
  }

  /// <summary>
  /// Source and target are not passed to the constructor or copied, so a clone starts with both at
  /// 0.
  /// </summary>
  public EditorCellModel Clone()
  {
    return new EditorCellModel (m_row, m_col, m_type, m_direction, m_spawnPoint, m_flag, m_plate, m_infoElement) {m_modifier = m_modifier};
  }

  public int row { get { return m_row; } }
  public int col { get { return m_col; } }
  public int type { get { return m_type; } set { m_type = value; } }
  public int spawnPoint { get { return m_spawnPoint; } set { m_spawnPoint = value; } }
  public int source { get { return m_source; } set { m_source = value; } }
  public int target { get { return m_target; } set { m_target = value; } }
  public int modifier { get { return m_modifier; } set { m_modifier = value; } }
  public int flag { get { return m_flag; } set { m_flag = value; } }
  public int plate { get { return m_plate; } set { m_plate = value; } }
  public int infoElement { get { return m_infoElement; } set { m_infoElement = value; } }
  /// <summary>
  /// Modifier 4 reads as burning and 3 as locking, the only two modifiers the modifiedType setter
  /// keeps.
  /// </summary>
  public bool isBurning { get { return m_modifier == 4; } }
  public bool isLocking { get { return m_modifier == 3; } }
  public Direction direction { get { return m_direction; } set { m_direction = value; } }
  /// <summary>
  /// True when the cell has a direction.
  /// </summary>
  public bool isMoving { get { return m_direction != Direction.None; } }

  /// <summary>
  /// Combines type and modifier into one value. The getter gives 0 for a hole, the modifier for an
  /// active cell that has one, and the type otherwise. Example: setting 4 gives type 1 and modifier
  /// 4 and reads back 4; setting 7 gives type 1 and modifier 0 and reads back 1.
  /// </summary>
  public int modifiedType
  {
    get
    {
      int res = m_type;
      if (res != 0 && m_modifier != 0)
        res = m_modifier;
      return res;
    }

    set
    {
      if (value != 1 && value != 0)
      {
        m_type = 1;
        m_modifier = value;
        if (m_modifier != 3 &&
          m_modifier != 4)
        {
          m_modifier = 0;
        }
      }
      else
      {
        m_type = value;
        m_modifier = 0;
      }
    }
  }

  /// <summary>
  /// Changes only the stored coordinates; the caller must also move the model in its grid storage,
  /// as EditorBoardCells.MoveCell does.
  /// </summary>
  public void Move(int newRow, int newCol)
  {
    m_row = newRow;
    m_col = newCol;
  }

  public bool IsHole()
  {
    return m_type == 0;
  }

  /// <summary>
  /// IsActive, IsForBall and IsForNewBall all return the opposite of IsHole.
  /// </summary>
  public bool IsActive()
  {
    return m_type != 0;
  }

  public bool IsForBall()
  {
    return m_type != 0;
  }

  public bool IsForNewBall()
  {
    return m_type != 0;
  }

  public override string ToString ()
  {
    return string.Format ("[EditorCellModel: m_row={0}, m_col={1}, m_type={2}, m_direction={3} m_modifier={4}, m_spawnPoint={5}", m_row, m_col, m_type, m_direction, m_modifier, m_spawnPoint);
  }

  /// <summary>
  /// "r", "c" and "t" are always written. Other keys appear only when non-zero, and the direction
  /// is written by its enum name, so default values are simply absent.
  /// </summary>
  public IDictionary<string, object> ToDict()
  {
    IDictionary<string, object> d = new Dictionary<string, object>();
    d["r"] = m_row;
    d["c"] = m_col;
    d["t"] = m_type;

    if (m_modifier != 0)
      d["m"] = m_modifier;

    if (m_direction != Direction.None)
      d["dir"] = m_direction.ToString();

    if (m_flag != 0)
      d["f"] = m_flag;

    if (m_plate != 0)
      d["p"] = m_plate;

    if (m_spawnPoint != 0)
      d["sp"] = m_spawnPoint;

    if (m_source != 0)
      d["src"] = m_source;

    if (m_target != 0)
      d["trg"] = m_target;

    if (m_infoElement != 0)
      d["ie"] = m_infoElement;

    return d;
  }

  /// <summary>
  /// Missing keys fall back to defaults: type to 1 (active), the others to 0 or None. This lets
  /// ToDict output restore the cell. Row and column are not read, so the cell keeps its own.
  /// </summary>
  public void FromDict(IDictionary<string, object> dict)
  {
    m_type = dict.ContainsKey("t") ? Helper.ToInt(dict["t"]) : 1;
    m_modifier = dict.ContainsKey("m") ? Helper.ToInt(dict["m"]) : 0;
    m_direction = dict.ContainsKey("dir") ? Helper.ToEnum<Direction>(dict["dir"].ToString()) : Direction.None;
    m_spawnPoint = dict.ContainsKey("sp") ? Helper.ToInt(dict["sp"]) : 0;
    m_source = dict.ContainsKey("src") ? Helper.ToInt(dict["src"]) : 0;
    m_target = dict.ContainsKey("trg") ? Helper.ToInt(dict["trg"]) : 0;
    m_flag = dict.ContainsKey("f") ? Helper.ToInt(dict["f"]) : 0;
    m_plate = dict.ContainsKey("p") ? Helper.ToInt(dict["p"]) : 0;
    m_infoElement = dict.ContainsKey("ie") ? Helper.ToInt(dict["ie"]) : 0;
  }

  /// <summary>
  /// Turns the cell into a hole with no modifier, direction or markers, keeping its coordinates.
  /// </summary>
  public void Clear()
  {
    m_type = 0;
    m_modifier = 0;
    m_direction = Direction.None;
    m_spawnPoint = 0;
    m_source = 0;
    m_target = 0;
    m_flag = 0;
    m_plate = 0;
    m_infoElement = 0;
  }
}
