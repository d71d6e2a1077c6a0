/// <summary>
/// Mutable row/column pair for a board cell, compared by value: Equals accepts only an object of
/// exactly type GamePos, while IsEqual compares the two fields of a given GamePos directly.
/// </summary>
public class GamePos {
    public int row;
    public int col;


    public GamePos(int r, int c)
    {
        row = r;
        col = c;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (object.ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj.GetType() != typeof(GamePos))
        {
            return false;
        }
        GamePos p = (GamePos)obj;
        return row == p.row && col == p.col;
    }

    public override int GetHashCode()
    {
        // XOR of the two hashes, so (1,2) and (2,1) collide, which equal-by-value hashing allows.
        return row.GetHashCode() ^ col.GetHashCode();
    }

    public bool IsEqual(GamePos p)
    {
        return (this.row == p.row && this.col == p.col);
    }
}
