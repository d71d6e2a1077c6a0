/*
 * Holds the editor state of one board piece, either a plain coloured ball or an artefact, and
 * simulates its automatic moves on the grid. The constructor derives capability flags from the
 * artefact type through ArtefactModel, and those flags gate the colour and direction setters and
 * the movement rules. Setters and moves only mark the model dirty; UpdateView later clears the
 * flag and asks the bound EditorBallView to redraw. MoveAuto picks a per-type step rule, and Move
 * walks cells checked by CanMoveFromTo and WallBetween against EditorBoardCells. Eaten or removed
 * pieces are handed back to EditorBoardBalls.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditorBallModel {
    public const Direction INITIAL_DIRECTION = Direction.Right;
    public const Direction INITIAL_HORIZONTAL_DIRECTION = Direction.Right;
    /// <summary>
    /// A static field rather than a const, since a const cannot hold the result of a method call;
    /// it is the back direction given to new pieces that have a full direction.
    /// </summary>
    public static Direction INITIAL_BACK_DIRECTION = ArtefactModel.GetOppositeDirection(Direction.Right);
	int m_row;
	int m_col;
    bool m_isArtefact;
    bool m_isPython;
    ArtefactType m_type;
    /// <summary>
    /// -1 means no colour; the view skips painting negative colour values, and ToDict omits a
    /// negative second or next colour.
    /// </summary>
    int m_colorType = -1;
    int m_colorType2 = -1;
    int m_nextColorType = -1;
    Direction m_direction;
    Direction m_backDirection;
    int m_age = 0;
    bool m_hasColorType = false;
    bool m_hasColorType2 = false;
    bool m_hasNextColorType = false;
    bool m_hasDirection = false;
    bool m_hasHorizontalDirection = false;
    bool m_isPythonFood = false;
    bool m_isFood = false;
    /// <summary>
    /// Set when a visible value changes and cleared only by UpdateView; InitDirection can already
    /// set it during construction.
    /// </summary>
    bool m_isDirty = false;
    EditorBallView m_view;
    /// <summary>
    /// Not dirty-tracked, because EditorBallView polls this flag every frame to start or stop its
    /// pulse animation.
    /// </summary>
    bool m_selected = false;
    bool m_marked = false;
    EditorBoardBalls m_boardBalls;
    EditorBoardCells m_boardCells;

    /// <summary>
    /// The type argument is read only when isArtefact is true. Plain balls keep the default m_type
    /// and are treated as coloured and as edible by both python and non-python eaters.
    /// </summary>
    public EditorBallModel(int row, int col, bool isArtefact, int colorType, ArtefactType type,
            EditorBoardBalls boardBalls, EditorBoardCells boardCells) {
        m_boardBalls = boardBalls;
        m_boardCells = boardCells;
        m_row = row;
        m_col = col;
        m_isArtefact = isArtefact;
        if (isArtefact) {
            m_type = type;
            m_isPython = (type == ArtefactType.Python || type == ArtefactType.ColorPython);
            m_hasColorType = ArtefactModel.HasColorType(type);
            m_hasColorType2 = ArtefactModel.HasColorType2(type);
            m_hasNextColorType = ArtefactModel.HasNextColorType(type);
            m_hasDirection = ArtefactModel.HasDirection(type);
            m_hasHorizontalDirection = ArtefactModel.HasHorizontalDirection(type);
            m_isFood = ArtefactModel.IsFood(type);
            m_isPythonFood = ArtefactModel.IsPythonFood(type);
        } else {
            m_hasColorType = true;
            m_isFood = true;
            m_isPythonFood = true;
        }

        // Types without a colour slot keep -1, whatever colorType was passed.
        if (m_hasColorType) {
            m_colorType = colorType;
        }

        // These run after m_colorType is set because the second and next colours are drawn to
        // differ from it.
        InitDirection();
        InitColorType2();
        InitNextColorType();
    }

    public EditorBallModel(int row, int col, int colorType,
            EditorBoardBalls boardBalls, EditorBoardCells boardCells)
            : this(row, col, false, colorType, ArtefactType.Brush, boardBalls, boardCells)
    {
    }
    
    public EditorBallModel(int row, int col, int colorType, ArtefactType type,
            EditorBoardBalls boardBalls, EditorBoardCells boardCells)
            : this(row, col, true, colorType, type, boardBalls, boardCells)
    {
    }

    void InitDirection() {
        if (m_hasDirection) {
            // Goes through the property setter, which accepts Right for both direction kinds and
            // marks the model dirty if the stored value differed.
            direction = Direction.Right;
            backDirection = INITIAL_BACK_DIRECTION;
        } else if (m_hasHorizontalDirection) {
            direction = Direction.Right;
        }
    }

    void InitColorType2() {
        if (m_hasColorType2) {
            m_colorType2 = GetOtherColorType(m_colorType);
        }
    }

    void InitNextColorType() {
        if (m_hasNextColorType) {
            m_nextColorType = GetOtherColorType(m_colorType);
        }
    }

    /// <summary>
    /// Draws random colours in [0, numColors) until one differs from restrictedColorType, for at
    /// most 10 draws; the post-decrement test allows exactly 10. If every draw collides, as always
    /// happens with numColors 1 and restriction 0, the restricted colour itself is returned.
    /// Example: restriction 2 with 4 colours ends at the first draw of 0, 1 or 3. With restriction
    /// -1 the first draw already differs.
    /// </summary>
    int GetOtherColorType(int restrictedColorType) {
        int numColors = m_boardCells.parameters.numColors;
        int colorType = restrictedColorType;
        int retries = 10;
        

        while (colorType == restrictedColorType && retries-- > 0) {
            colorType = Random.Range(0, numColors);
        }

        return colorType;
    }

    /// <summary>
    /// Destroys the view's game object through its Clear and drops the board references, but only
    /// when a view is bound; without one the references are kept.
    /// </summary>
    public void Clear() {
        if (m_view != null) {
            m_view.Clear();
            m_view = null;
            m_boardBalls = null;
            m_boardCells = null;
        }
    }

    public bool isDirty {
        get {
            return m_isDirty;
        }
    }

    /// <summary>
    /// A null view is ignored. Any previous view is cleared, which destroys its game object, before
    /// the new one is bound and drawn through SetModel.
    /// </summary>
    public void SetView(EditorBallView view) {
        if (view != null) {
            if (m_view != null) {
                m_view.Clear();
            }
            m_view = view;
            m_view.SetModel(this);
        }
    }

    /// <summary>
    /// Clears the dirty flag even when no view is bound; SetView draws the full state itself, so
    /// nothing is lost.
    /// </summary>
    public void UpdateView() {
        if (m_isDirty) {
            m_isDirty = false;
            if (m_view != null) {
                m_view.ModelChanged();
            }
        }
    }

    public void UpdatePosition(int row, int col) {
        if (m_row != row || m_col != col) {
            m_row = row;
            m_col = col;
            m_isDirty = true;
        }
    }

    public EditorBallView view {
        get {
            return m_view;
        }
    }

    public int row {
        get {
            return m_row;
        }
    }

    public int col {
        get {
            return m_col;
        }
    }
    
    public bool hasColorType {
        get {
            return m_hasColorType; 
        }
    }

    public bool hasColorType2 {
        get {
            return m_hasColorType2;
        }
    }

    public bool hasNextColorType {
        get {
            return m_hasNextColorType;
        }
    }

    public bool isPython {
        get {
            return m_isPython;
        }
    }

    public bool isPythonFood {
        get {
            return m_isPythonFood;
        }
    }

    public bool isFood {
        get {
            return m_isFood;
        }
    }

    public bool isArtefact {
        get {
            return m_isArtefact;
        }
    }

    public ArtefactType type {
        get {
            return m_type;
        }
    }

    public bool selected {
        get {
            return m_selected;
        }
        
        set {
            m_selected = value;
        }
    }

    public bool marked {
        get {
            return m_marked;
        }

        set {
            if (m_marked != value) {
                m_marked = value;
                m_isDirty = true;
            }
        }
    }

    public int colorType {
        get {
            return m_colorType; 
        }

        set {
            // Ignored for types without a primary colour slot; an unchanged value leaves the dirty
            // flag alone.
            if (m_hasColorType && m_colorType != value) {
                m_colorType = value;
                m_isDirty = true;
            }
        }
    }

    public int colorType2 {
        get {
            return m_colorType2;
        }

        set {
            if (m_hasColorType2 && m_colorType2 != value) {
                m_colorType2 = value;
                m_isDirty = true;
            }
        }
    }

    public int nextColorType {
        get {
            return m_nextColorType;
        }

        set {
            if (m_hasNextColorType && m_nextColorType != value) {
                m_nextColorType = value;
                m_isDirty = true;
            }
        }
    }

    public int age {
        get {
            return m_age; 
        }

        set {
            if (m_age != value) {
                m_age = value;
                m_isDirty = true;
            }
        }
    }

    /// <summary>
    /// Pieces with a full direction step to ArtefactModel.GetNextClockwiseDirection,
    /// horizontal-only pieces flip to the opposite side, and backDirection is left unchanged.
    /// </summary>
    public void Rotate() {
        if (m_hasDirection) {
            m_direction = ArtefactModel.GetNextClockwiseDirection(m_direction);
            m_isDirty = true;
        } else if (m_hasHorizontalDirection) {
            m_direction = ArtefactModel.GetOppositeDirection(m_direction);
            m_isDirty = true;
        }
    }

	/// <summary>
	/// Runs one automatic step for moving artefact types. It returns true whenever the type has a
	/// movement rule, even if that rule only turned or removed the piece. Plain balls, pieces
	/// without a direction flag and other types return false.
	/// </summary>
	public bool MoveAuto() {
		bool moved = false;
		
		if (m_hasDirection || m_hasHorizontalDirection) {
            if (m_isArtefact) {
                switch (m_type) {
                    case ArtefactType.Digger:
                    case ArtefactType.ColorDigger:
                    case ArtefactType.WhiteDigger:
                        MoveDigger();
                        moved = true;
                        break;

                    case ArtefactType.ColorFrog: 
                        MoveFrog();
                        moved = true;
                        break;

                    case ArtefactType.Lizard:
                    case ArtefactType.ColorLizard:
                        MoveLizard();
                        moved = true;
                        break;

                    case ArtefactType.Turtle:
                        MoveTurtle();
                        moved = true;
                        break;

                    case ArtefactType.Penguin:
                        MovePenguin();
                        moved = true;
                        break;

                    case ArtefactType.MovingStone:
                        MoveStone();
                        moved = true;
                        break;

                    case ArtefactType.Piranha:
                    case ArtefactType.ColorPiranha:
                        MovePiranha();
                        moved = true;
                        break;

                    default:
                        break;
                }
            }
        }

        return moved;
	}

    /// <summary>
    /// Diggers go one cell and may eat an edible ball there; when blocked they turn through Rotate
    /// instead.
    /// </summary>
    void MoveDigger() {
        if (!Move(1, true)) {            
            Rotate();
        }
    }

    void MoveFrog() {
        if (!Move(1, false)) {
            Rotate();
        }
    }

    /// <summary>
    /// A lizard slides up to 100 cells and stops before the first blocked cell; the board edge
    /// bounds the slide because out-of-range cells fail CanMoveFromTo.
    /// </summary>
    void MoveLizard() {
        if (!Move(100, false)) {
            Rotate();
        }
    }

    void MoveTurtle() {
        if (!Move(1, false)) {
            Rotate();
        }
    }

    void MovePenguin() {
        if (!Move(1, false)) {
            Rotate();
        }
    }

    /// <summary>
    /// A stone that cannot step assigns a random direction through the setter, which keeps it only
    /// if the piece's direction flags allow that value.
    /// </summary>
    void MoveStone() {
        if (!Move(1, false)) {
            direction = ArtefactModel.GetRandomDirection();
        }
    }

    /// <summary>
    /// A piranha that can neither step nor eat is passed to the board's DeleteModel, so callers
    /// should not assume it is still on the board afterwards.
    /// </summary>
    void MovePiranha() {
        if (!Move(1, true)) {
            m_boardBalls.DeleteModel(this);
        }
    }

    /// <summary>
    /// Horses accept only a knight's move from the current cell and silently ignore any other
    /// target. No bounds, occupancy or wall checks are made here. Move also ends here, so its
    /// result goes through the same horse test.
    /// </summary>
    public void MoveByHand(int row, int col) {
        if (m_isArtefact) {            
    	    if (m_type == ArtefactType.Horse || m_type == ArtefactType.ColorHorse) {
    	        if (!IsHorseMove(row, col)) {
    	            return;
    	        }
    	    }     
        }
	    m_row = row;
	    m_col = col;
	    m_isDirty = true;
    }

	/// <summary>
	/// The two arrays are paired by index into the eight knight offsets. Example: from row 3, col
	/// 3, the target (5, 4) matches offset (2, 1) and is accepted, while (4, 4) matches none.
	/// </summary>
	bool IsHorseMove(int newRow, int newCol) {
	    int[] rmoves = { 2, 1, -1, -2, -2, -1, 1, 2 };
	    int[] cmoves = { 1, 2, 2, 1, -1, -2, -2, -1 };
		
	    for (int i = 0; i < rmoves.Length; i++) {
	        int row = m_row + rmoves[i];
	        int col = m_col + cmoves[i];
	        if (row == newRow && col == newCol) {
	            return true;
	        }
        }
		
	    return false;
	}

    public Direction direction {
        get {
            return m_direction;
        }

        set {
            // Horizontal-only pieces accept only Left and Right, and pieces with neither flag
            // ignore every assignment.
            if (m_hasDirection || (m_hasHorizontalDirection && IsHorizontal(value))) {
                if (m_direction != value) {
                    m_direction = value;
                    m_isDirty = true;
                }
            }
        }
    }

    bool IsHorizontal(Direction dir) {
        return dir == Direction.Right || dir == Direction.Left;
    }

    public Direction backDirection {
        get {
            return m_backDirection;
        }

        // Unlike direction, this setter has no capability check.
        set {
            if (m_backDirection != value) {
                m_backDirection = value;
                m_isDirty = true;
            }
        }
    }

    /// <summary>
    /// Returns 0 for pieces without a colour, 2 when a second or next colour exists, and 1
    /// otherwise.
    /// </summary>
    public int GetColorCount() {
        if (m_hasColorType) {
            if (m_hasColorType2 || m_hasNextColorType) {
                return 2;
            } else {
                return 1;
            }
        } else {
            return 0;
        }
    }

	/// <summary>
	/// Walks along m_direction from the current cell; each step targets start plus currentLength
	/// and checks the edge from the previous target. Row grows toward Top and shrinks toward
	/// Bottom. The walk stops on an edible ball when eatBalls is set, at maxLength, or before the
	/// first blocked cell, and a block at the first step means no move. Example: a lizard at col 2
	/// facing Right, with cols 3 and 4 open and col 5 blocked, ends at col 4.
	/// </summary>
	bool Move(int maxLength, bool eatBalls) {
		int oldRow = m_row;
		int oldCol = m_col;
        int row = m_row;
        int col = m_col;
		bool moved = false;
        EditorBallModel bm = null;

        for (int currentLength = 1; currentLength <= maxLength; currentLength++) {
        	// oldRow and oldCol trail one step behind, so each CanMoveFromTo call covers a single
        	// cell edge.
        	oldRow = row;
			oldCol = col;
	        switch (m_direction) {
				case Direction.Bottom:
			        row = m_row - currentLength;
			        break;
				case Direction.Top:
			        row = m_row + currentLength;
			        break;
				case Direction.Left:
			        col = m_col - currentLength;
			        break;
				case Direction.Right:
			        col = m_col + currentLength;
			        break;
			}

            bool canMove = CanMoveFromTo(oldRow, row, oldCol, col, eatBalls);
	        // An edible ball ends the walk at its cell; the ball is deleted only after the loop,
	        // once the move is committed.
	        if (eatBalls && canMove) {
	            bm = m_boardBalls.GetBallModel(row, col);
	            if (bm != null) {
	                moved = true;
	                break ;
                }
			}
			
            if (currentLength == maxLength && canMove) {
				moved = true;
            	break ;
			}

            // On a block after at least one good step, row and col roll back to the last reachable
            // cell.
            if (canMove == false) {
                if (currentLength > 1) {
                    row = oldRow;
                    col = oldCol;
                    moved = true;
                }
                break ;
            }
        }

        if (moved) {
            if (bm != null) {
                m_boardBalls.DeleteModel(bm);
            }
	        MoveByHand(row, col);
		}

		return moved;
	}

    /// <summary>
    /// Checks run in order: bounds first so GetCell is never asked for an outside cell, then
    /// whether the cell takes a new ball, then occupancy, then walls. An occupied cell passes only
    /// when eating is allowed and the occupant is edible for this piece.
    /// </summary>
    public bool CanMoveFromTo(int oldRow, int row, int oldCol, int col, bool eatBalls) {
        if (row < 0 || row >= m_boardCells.rows || col < 0 || col >= m_boardCells.cols) {
            return false;
        }

        // центры комнат
        if (!m_boardCells.GetCell(row, col).model.IsForNewBall()) {
            return false;
        }

        // занятые шары
        EditorBallModel bm = m_boardBalls.GetBallModel(row, col);
        if (bm != null) {
            if (!eatBalls || !CanBeEaten(bm)) {
                return false;
            }
        }

        // стены
        if (WallBetween(oldRow, row, oldCol, col)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Pythons eat what counts as python food and every other eater eats what counts as food; plain
    /// balls are both.
    /// </summary>
    protected bool CanBeEaten(EditorBallModel bm) {
        return m_isPython ? bm.isPythonFood : bm.isFood;
    }

    /// <summary>
    /// A cell's leftWall separates it from its left neighbour and its bottomWall from the cell
    /// below, so a move in either direction reads the cells on the higher-index side. Example: col
    /// 4 to 5 and col 5 to 4 both read leftWall of col 5, and row 3 to 4 reads bottomWall of row 4.
    /// Diagonal or zero moves report no wall. The parameters are local copies used as loop
    /// counters.
    /// </summary>
    protected bool WallBetween(int oldRow, int row, int oldCol, int col) {
        bool wallBetween = false;

        if (oldRow == row) {
        	if (col > oldCol) {
                for (; col > oldCol; col--) {
	                if (m_boardCells.GetRoomModel(row, col).leftWall != 0) {
	                    wallBetween = true;
	                    break ;
	                }
	            }
	        } else if (col < oldCol) {
	            // Starting one past the target skips the target's own left wall, which faces away
	            // from the start cell.
	            col++;
                for (; col <= oldCol; col++) {
	                if (m_boardCells.GetRoomModel(row, col).leftWall != 0) {
	                    wallBetween = true;
	                    break ;
	                }
	            }
	        }
	    } else if (oldCol == col) {
        	if (row > oldRow) {
	            for (; row > oldRow; row--) {
	                if (m_boardCells.GetRoomModel(row, col).bottomWall != 0) {
	                    wallBetween = true;
	                    break ;
	                }
	            }
	        } else if (row < oldRow) {
	            row++;
	            for (; row <= oldRow; row++) {
	                if (m_boardCells.GetRoomModel(row, col).bottomWall != 0) {
	                    wallBetween = true;
	                    break ;
	                }
	            }
	        }
	    }
	    
        return wallBetween;
    }

    /// <summary>
    /// Serialises with short keys: position and primary colour always, the second colour when set,
    /// and for artefacts the type name, a positive age, the next colour and any direction other
    /// than None. Enums are written by name.
    /// </summary>
    public virtual IDictionary<string, object> ToDict () {
        IDictionary<string, object> dict = new Dictionary<string, object>();
        dict["r"] = m_row;
        dict["c"] = m_col;
        dict["ct"] = m_colorType;

        if (m_colorType2 >= 0) {
            dict["ct2"] = m_colorType2;
        }
        
        if (m_isArtefact) {
            dict["at"] = m_type.ToString();

            if (m_age > 0) {
                dict["a"] = m_age;
            }

            if (m_nextColorType >= 0) {
                dict["nct"] = m_nextColorType;
            }

            if (m_direction != Direction.None) {
                dict["dir"] = m_direction.ToString();
            }
        }

        return dict;
    }

    public override string ToString() {
        return string.Format("[EditorBallModel: m_row={0}, m_col={1}, m_isArtefact={2}, m_isPython={3}, m_type={4}, m_colorType={5}, m_colorType2={6}, m_nextColorType={7}, m_direction={8}, m_age={9}]", m_row, m_col, m_isArtefact, m_isPython, m_type, m_colorType, m_colorType2, m_nextColorType, m_direction, m_age);
    }
}
