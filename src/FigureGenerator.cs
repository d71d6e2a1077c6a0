/*
 * Builds a random figure for a difficulty: it picks one of that difficulty's figure types and, if
 * asked, a random rotation and flip for it. The matrix comes from the Figures cache, so equal
 * choices return the same FMatrix instance.
 */
using System;

public class FigureGenerator
{
	private Figures m_figures;

	public FigureGenerator()
	{
		m_figures = new Figures();
	}

	public FMatrix GetRandomFigure(int difficulty, bool withRotationAndFlip)
	{
		int ftypeCount = m_figures.GetFTypeCount(difficulty);
		// The int overload of Random.Range excludes its upper bound, so the index runs from 0 to
		// ftypeCount - 1.
		FType ftype = m_figures.GetFType(difficulty, UnityEngine.Random.Range(0, ftypeCount));

		int rotation = 0;
		int clip = 0;
		if (withRotationAndFlip) {
			rotation = UnityEngine.Random.Range(0, FMatrix.GetRotationCount(ftype));
			clip = UnityEngine.Random.Range(0, FMatrix.GetFlipCount(ftype));
		}

		return m_figures.GetFMatrix(ftype, rotation, clip);
	}

	public FMatrix FromKey(string key)
	{
		return m_figures.GetFMatrix(key);
	}

}
