using System;
using System.Collections.Generic;

/**
 * Определяет,
 * 
 * 1) есть ли фигуры при заданной fmatrix (возможно с учетом вариаций фигуры)
 * 2) конкретные размещения шаров, составляющих фигуры
 * 
 */
public class FigureResolver
{
	private FMatrix m_fmatrix;
	private IList<BallModel> m_models;
	private bool m_isStrict;
	private Figures m_figures;
	private IList<BallModel> m_modelsWithMaxFigures;
	private bool m_isFound;
	private int m_maxCount;

	public FigureResolver()
	{
	}

	/**
	 * @param isStrict - использовать только одну изначальную фигуру (без вращений и переворотов)
	 */
	public void Init(FMatrix fmatrix, IList<BallModel> models, bool isStrict)
	{
		m_fmatrix = fmatrix;
		m_models = models;
		m_isStrict = isStrict;

		m_figures = new Figures();
		m_modelsWithMaxFigures = new List<BallModel>();
		m_isFound = false;
		// Upper bound on how many whole figures the balls could form; e.g. 9 balls and a 4-ball
		// matrix give 2, and fewer balls than the matrix count give 0, so Process skips the
		// search.
		m_maxCount = m_models.Count / m_fmatrix.count;
	}

	/**
	 * Ищет фигуры. Возвращает true, если фигуры были найдены
	 */
	public bool Process()
	{
		// With too few balls no search runs and the result stays false.
		if (m_maxCount > 0) {
			IList<FMatrix> matrixList = GetMatrixList();
			Search(matrixList, m_models);
		}
		return m_isFound;
	}

	/**
	 * Возвращает список шариков, перечисленных в самом раннем варианте фигуры
	 */
	public IList<BallModel> modelsWithMaxFigures {
		get { return m_modelsWithMaxFigures; }
	}

	/// <summary>
	/// Clears the caller's models list in place, not just the reference, so the list passed to Init
	/// is emptied.
	/// </summary>
	public void CleanUp()
	{
		m_fmatrix = null;
		if (m_models != null) {
			m_models.Clear();
			m_models = null;
		}
		if (m_modelsWithMaxFigures != null) {
			m_modelsWithMaxFigures.Clear();
			m_modelsWithMaxFigures = null;
		}
		m_isStrict = false;
		m_figures = null;
	}

	/**
	 * Возвращает список матриц с учетом вращений и переворота.
	 * Если isStrict == true, возвращает список с единственной fmatrix.
	 */
	private IList<FMatrix> GetMatrixList()
	{
		// In non-strict mode the order is every rotation of flip 0, then every rotation of flip 1;
		// Search takes the first match in this order.
		IList<FMatrix> matrixList = new List<FMatrix>();
		if (m_isStrict) {
			matrixList.Add(m_fmatrix);
		} else {
			int rotationCount = FMatrix.GetRotationCount(m_fmatrix.ftype);
			int flipCount = FMatrix.GetFlipCount(m_fmatrix.ftype);
			FType ftype = m_fmatrix.ftype;
			for (int clip = 0; clip < flipCount; clip++) {
				for (int rotation = 0; rotation < rotationCount; rotation++) {
					matrixList.Add(m_figures.GetFMatrix(ftype, rotation, clip));
				}
			}
		}
		return matrixList;
	}

	/// <summary>
	/// Stops at the first ball and matrix pair that yields a full figure, so at most one figure's
	/// balls are recorded.
	/// </summary>
	private void Search(IList<FMatrix> matrixList, IList<BallModel> models)
	{
		HashSet<BallModel> inMatrixSet = new HashSet<BallModel>();
		// перебираются первый элемент искомой фигуры
		for (int first = 0; first < models.Count; first++) {
			// для каждого первого элемента перебираются матрицы
			foreach (FMatrix fmatrix in matrixList) {
				inMatrixSet.Clear();
				// если в матрице найдены все элементы
				m_isFound = FindBallsInFigure(fmatrix, first, models, inMatrixSet);
				if (m_isFound) {
					// добавляется в "матрицы" фигуру, соответствующую этой матрице, 
					foreach (BallModel m in inMatrixSet) {
						m_modelsWithMaxFigures.Add(m);
					}
					inMatrixSet.Clear();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Anchors the matrix at models[first] and collects balls whose offsets from it lie in the
	/// matrix, stopping once fmatrix.count balls are gathered.
	/// </summary>
	private bool FindBallsInFigure(FMatrix fmatrix, int first, 
		IList<BallModel> models, HashSet<BallModel> inMatrixSet)
	{
		BallModel m0 = models[first];
		inMatrixSet.Add(m0);
		int row = m0.row; // центр матрицы совпадает с первым найденным элементом
		int col = m0.col;
		for (int index = 0; index < models.Count; index++) {
			if (index == first)
				continue;
			BallModel m = models[index];
			if (inMatrixSet.Contains(m))
				continue;
			if (fmatrix.Contains(m.row - row, m.col - col)) {
				inMatrixSet.Add(m);
				if (inMatrixSet.Count == fmatrix.count) {
					break;
				}
			}
		}
		// A partial match is discarded, so any non-empty set returned is a complete figure.
		if (inMatrixSet.Count < fmatrix.count)
			inMatrixSet.Clear();
		return inMatrixSet.Count > 0;
	}
}
