using System;
using System.Collections.Generic;

/// <summary>
/// A polyomino figure of the Figures kind: count cells in a width by height box, row 0 at the top
/// as DFFigureView and GUITutorial draw it. The base shape of each FType is mirrored first (clip 1
/// swaps left and right), then turned clockwise by rotation quarter turns. Cells are ordered by
/// row, then column; cell 0 is the anchor of Contains. The key is "TYPE_rotation_clip", e.g. "L4_3_1".
/// </summary>
public class FMatrix
{
	private const char KEY_SEP = '_';

	// Base shapes, row 0 on top; '#' is a cell.
	private static readonly IDictionary<FType, string[]> s_shapes = new Dictionary<FType, string[]>() {
		{ FType.I4, new string[] { "####" } },
		{ FType.L4, new string[] { "#.", "#.", "##" } },
		{ FType.T4, new string[] { "###", ".#." } },
		{ FType.S4, new string[] { ".##", "##." } },
		{ FType.O4, new string[] { "##", "##" } },
		{ FType.L5, new string[] { "#.", "#.", "#.", "##" } },
		{ FType.T5, new string[] { "###", ".#.", ".#." } },
		{ FType.F5, new string[] { ".##", "##.", ".#." } },
		{ FType.S5, new string[] { "##.", ".#.", ".##" } },
		{ FType.C5, new string[] { "##", "#.", "##" } },
		{ FType.P5, new string[] { "##", "##", "#." } },
		{ FType.W5, new string[] { "#..", "##.", ".##" } },
		{ FType.Y6, new string[] { "#.#", "###", ".#." } },
		{ FType.T6, new string[] { "###", ".#.", ".#.", ".#." } },
		{ FType.J6, new string[] { "..#", "#.#", "###" } },
		{ FType.P6, new string[] { "##", "##", "#.", "#." } },
		{ FType.H7, new string[] { "#.#", "###", "#.#" } },
		{ FType.U7, new string[] { "#.#", "#.#", "###" } },
		{ FType.O7, new string[] { "###", "#.#", "##." } }
	};

	private static IDictionary<FType, int> s_rotationCounts = new Dictionary<FType, int>();
	private static IDictionary<FType, int> s_flipCounts = new Dictionary<FType, int>();

	private FType m_ftype;
	private int m_rotation;
	private int m_clip;
	private int m_width;
	private int m_height;
	private int[] m_rows;
	private int[] m_cols;
	private string m_key;

	public FMatrix(FType ftype, int rotation, int clip)
	{
		m_ftype = ftype;
		m_rotation = Normalize(rotation, GetRotationCount(ftype));
		m_clip = Normalize(clip, GetFlipCount(ftype));
		m_key = MakeKey(m_ftype, m_rotation, m_clip);
		bool[,] grid = Transform(Base(ftype), m_rotation, m_clip);
		m_height = grid.GetLength(0);
		m_width = grid.GetLength(1);
		List<int> rows = new List<int>();
		List<int> cols = new List<int>();
		for (int r = 0; r < m_height; ++r)
		{
			for (int c = 0; c < m_width; ++c)
			{
				if (grid[r, c])
				{
					rows.Add(r);
					cols.Add(c);
				}
			}
		}
		m_rows = rows.ToArray();
		m_cols = cols.ToArray();
	}

	#region static

	public static string MakeKey(FType ftype, int rotation, int clip)
	{
		rotation = Normalize(rotation, GetRotationCount(ftype));
		clip = Normalize(clip, GetFlipCount(ftype));
		return ftype.ToString() + KEY_SEP + rotation + KEY_SEP + clip;
	}

	/// <summary>
	/// Reads a key of MakeKey. A null or unreadable key gives I4, 0, 0; an unreadable number gives 0.
	/// </summary>
	public static FType ParseKey(string key, out int rotation, out int clip)
	{
		rotation = 0;
		clip = 0;
		if (key == null)
			return FType.I4;
		string[] parts = key.Trim().Split(KEY_SEP);
		FType ftype;
		if (!TryParseFType(parts[0], out ftype))
			return FType.I4;
		if (parts.Length > 1)
			int.TryParse(parts[1], out rotation);
		if (parts.Length > 2)
			int.TryParse(parts[2], out clip);
		rotation = Normalize(rotation, GetRotationCount(ftype));
		clip = Normalize(clip, GetFlipCount(ftype));
		return ftype;
	}

	/// <summary>
	/// The number of distinct quarter turns of the shape: 1, 2 or 4.
	/// </summary>
	public static int GetRotationCount(FType ftype)
	{
		int count;
		if (!s_rotationCounts.TryGetValue(ftype, out count))
		{
			count = 4;
			bool[,] basis = Base(ftype);
			for (int rotation = 1; rotation < 4; ++rotation)
			{
				if (IsSame(basis, Transform(basis, rotation, 0)))
				{
					count = rotation;
					break;
				}
			}
			s_rotationCounts[ftype] = count;
		}
		return count;
	}

	/// <summary>
	/// 2 when the mirrored shape is none of the turned ones, else 1.
	/// </summary>
	public static int GetFlipCount(FType ftype)
	{
		int count;
		if (!s_flipCounts.TryGetValue(ftype, out count))
		{
			count = 2;
			bool[,] basis = Base(ftype);
			bool[,] mirrored = Transform(basis, 0, 1);
			for (int rotation = 0; rotation < 4; ++rotation)
			{
				if (IsSame(mirrored, Transform(basis, rotation, 0)))
				{
					count = 1;
					break;
				}
			}
			s_flipCounts[ftype] = count;
		}
		return count;
	}

	private static bool TryParseFType(string s, out FType ftype)
	{
		ftype = FType.I4;
		foreach (FType t in Enum.GetValues(typeof(FType)))
		{
			if (t.ToString() == s)
			{
				ftype = t;
				return true;
			}
		}
		return false;
	}

	private static int Normalize(int value, int count)
	{
		value = value % count;
		if (value < 0)
			value += count;
		return value;
	}

	private static bool[,] Base(FType ftype)
	{
		string[] lines = s_shapes[ftype];
		bool[,] grid = new bool[lines.Length, lines[0].Length];
		for (int r = 0; r < lines.Length; ++r)
			for (int c = 0; c < lines[r].Length; ++c)
				grid[r, c] = lines[r][c] == '#';
		return grid;
	}

	/// <summary>
	/// Mirrors left to right when clip is 1, then turns clockwise rotation times.
	/// </summary>
	private static bool[,] Transform(bool[,] grid, int rotation, int clip)
	{
		int h = grid.GetLength(0);
		int w = grid.GetLength(1);
		bool[,] res = new bool[h, w];
		for (int r = 0; r < h; ++r)
			for (int c = 0; c < w; ++c)
				res[r, c] = clip == 1 ? grid[r, w - 1 - c] : grid[r, c];
		for (int i = 0; i < rotation; ++i)
		{
			h = res.GetLength(0);
			w = res.GetLength(1);
			bool[,] turned = new bool[w, h];
			// Clockwise: the left column becomes the top row.
			for (int r = 0; r < h; ++r)
				for (int c = 0; c < w; ++c)
					turned[c, h - 1 - r] = res[r, c];
			res = turned;
		}
		return res;
	}

	private static bool IsSame(bool[,] a, bool[,] b)
	{
		if (a.GetLength(0) != b.GetLength(0) || a.GetLength(1) != b.GetLength(1))
			return false;
		for (int r = 0; r < a.GetLength(0); ++r)
			for (int c = 0; c < a.GetLength(1); ++c)
				if (a[r, c] != b[r, c])
					return false;
		return true;
	}

	#endregion

	public FType ftype { get { return m_ftype; } }
	public int count { get { return m_rows.Length; } }
	public int width { get { return m_width; } }
	public int height { get { return m_height; } }
	public string key { get { return m_key; } }

	/// <summary>
	/// True if a cell lies dRow board rows above and dCol columns right of cell 0. Board rows grow
	/// upward and figure rows downward, so dRow is negated.
	/// </summary>
	public bool Contains(int dRow, int dCol)
	{
		int row = m_rows[0] - dRow;
		int col = m_cols[0] + dCol;
		for (int i = 0; i < m_rows.Length; ++i)
		{
			if (m_rows[i] == row && m_cols[i] == col)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Row (0 at the top) and column of cell i in the box.
	/// </summary>
	public void GetPos(int i, out int row, out int col)
	{
		row = m_rows[i];
		col = m_cols[i];
	}

	public bool IsEqual(FType ftype, int rotation, int flip)
	{
		return m_ftype == ftype && m_rotation == rotation && m_clip == flip;
	}

	public int GetNextRotation()
	{
		return (m_rotation + 1) % GetRotationCount(m_ftype);
	}

	public int GetNextFlip()
	{
		return (m_clip + 1) % GetFlipCount(m_ftype);
	}
}
