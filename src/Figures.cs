using System;
using System.Collections.Generic;

/// <summary>
/// The matrix cache is static, so every Figures instance shares the same FMatrix objects for a
/// given key.
/// </summary>
public class Figures
{
	// здесь хранится уже созданные инстансы классов FMatrix
	// ключ в словаре - результат вызова FMatrix.MakeKey(FType type, int rotation, int clip)
	private static IDictionary<string, FMatrix> s_mapKeyMatrix;

	// хранит количество видов фигур
	private static int s_ftypeCount;

	// каждой сложности соответствуют определенные фигуры
	private static IDictionary<int, FType[]> s_mapDifficultyFTypes;

	static Figures()
	{
		s_mapKeyMatrix = new Dictionary<string, FMatrix>();
		// Difficulty keys run 4 to 7, matching the bounds CheckDifficulty clamps to; adding a key
		// outside that range would never be reached.
		s_mapDifficultyFTypes = new Dictionary<int, FType[]>() {
			{
				4, new FType[] {
					FType.I4,
					FType.L4,
					FType.T4,
					FType.S4,
					FType.O4
				}
			}, {
				5, new FType[] {
					FType.L5,
					FType.T5,
					FType.F5,
					FType.S5,
					FType.C5,
					FType.P5,
					FType.W5
				}
			}, {
				6, new FType[] {
					FType.Y6,
					FType.T6,
					FType.J6,
					FType.P6
				}
			}, {
				7, new FType[] {
					FType.H7,
					FType.U7,
					FType.O7
				}
			}
		};
		// Counts every FType value, not just those listed per difficulty.
		s_ftypeCount = Enum.GetValues(typeof(FType)).Length;
	}


	/// <summary>
	/// Creates each key's matrix once and returns the same instance afterwards.
	/// </summary>
	public FMatrix GetFMatrix(FType ftype, int rotation, int clip)
	{
		string key = FMatrix.MakeKey(ftype, rotation, clip);
		if (!s_mapKeyMatrix.ContainsKey(key)) {
			s_mapKeyMatrix[key] = new FMatrix(ftype, rotation, clip);
		}
		return s_mapKeyMatrix[key];
	}

	/// <summary>
	/// An unknown key is parsed into type, rotation and flip, and the matrix is cached under the
	/// key MakeKey builds, which may differ from the string passed in.
	/// </summary>
	public FMatrix GetFMatrix(string key)
	{
		if (!s_mapKeyMatrix.ContainsKey(key)) {
			int rotation, clip;
			FType ftype = FMatrix.ParseKey(key, out rotation, out clip);
			return GetFMatrix(ftype, rotation, clip);
		}
		return s_mapKeyMatrix[key];
	}

	/**
	 * Возвращает количество типов фигур
	 */
	public int ftypeCount {
		get { return s_ftypeCount; }
	}

	/**
	 * Возвращает тип фигуры по номеру
	 */
	public FType GetFType(int index)
	{
		// The index follows the enum's value order, not its declaration order.
		return (FType)Enum.GetValues(typeof(FType)).GetValue(index);
	}

	/**
	 * Возвращает тип фигуры, соответствующий указанной сложности
	 */
	public FType GetFType(int difficulty, int index)
	{
		CheckDifficulty(ref difficulty);
		IList<FType> list = s_mapDifficultyFTypes[difficulty];
		// An index past the end is clamped to the last type rather than throwing; a negative index
		// is not clamped.
		if (index >= list.Count)
			index = list.Count - 1;
		return list[index];
	}

	/**
	 * Возвращает количество типов фигур, соответствующих указанной сложности
	 */
	public int GetFTypeCount(int difficulty)
	{
		CheckDifficulty(ref difficulty);
		return s_mapDifficultyFTypes[difficulty].Length;
	}

	public string[] GetFTypeNames()
	{
		return Enum.GetNames(typeof(FType));
	}

	/// <summary>
	/// Clamps difficulty to 4..7; e.g. 2 becomes 4 and 9 becomes 7.
	/// </summary>
	private void CheckDifficulty(ref int difficulty)
	{
		if (difficulty < 4) {
			difficulty = 4;
		} else if (difficulty > 7) {
			difficulty = 7;
		}
	}
}
