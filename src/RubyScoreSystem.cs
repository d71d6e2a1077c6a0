using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The score and stars of the level being played. The full score is maxScore; collecting all
/// unitsToCollect units gives maxScore / percentFull, and AddFraction adds fractions of maxScore
/// on top. Star i (1..4) is earned at factor i times maxScore. A star above the ones the level had
/// before plays the chest effect once the flying score has arrived (AddScoreEffect); the win waits
/// for it through isRubyDelayed.
/// </summary>
public class RubyScoreSystem
{
	private const int STARS_COUNT = 4;
	private const float EPSILON = 0.0001f;

	private bool m_enable;
	private int m_maxScore = 1000;
	private int m_unitsToCollect = 1;
	private float[] m_factors = new float[STARS_COUNT];
	private float m_percentFull = 1f;
	private int m_prevStars;

	private float m_score;
	private int m_rubies;
	private bool m_isRubyAdded;
	private int m_pendingStars;
	private int m_pendingFirstIndex;
	private int m_delayedEffects;

	public void Init(int maxScore, int unitsToCollect, int playerMoves, float f1, float f2, float f3, float f4, float percentFull, int prevStars)
	{
		m_maxScore = Mathf.Max(1, maxScore);
		m_unitsToCollect = Mathf.Max(1, unitsToCollect);
		m_factors[0] = f1;
		m_factors[1] = f2;
		m_factors[2] = f3;
		m_factors[3] = f4;
		m_percentFull = percentFull > 0 ? percentFull : 1f;
		m_prevStars = prevStars;
		m_score = 0;
		m_rubies = 0;
		m_isRubyAdded = false;
		m_pendingStars = 0;
		m_delayedEffects = 0;
	}

	public bool enable
	{
		set { m_enable = value; }
	}

	/// <summary>
	/// True while a score flight is on its way and its stars are not shown yet.
	/// </summary>
	public bool isRubyDelayed
	{
		get { return m_delayedEffects > 0; }
	}

	/// <summary>
	/// True when the last Add or AddFraction crossed a star threshold.
	/// </summary>
	public bool isRubyAdded
	{
		get { return m_isRubyAdded; }
	}

	public int score
	{
		get { return Mathf.RoundToInt(m_score); }
	}

	public int rubies
	{
		get { return m_rubies; }
	}

	/// <summary>
	/// Adds fraction times the full score; returns the points added.
	/// </summary>
	public int AddFraction(float fraction)
	{
		m_isRubyAdded = false;
		if (!m_enable || fraction <= 0)
			return 0;
		return AddScore(fraction * m_maxScore);
	}

	/// <summary>
	/// Adds the points of pickedItems collected units; returns the points added.
	/// </summary>
	public int Add(int pickedItems, int playerTotalMoves)
	{
		m_isRubyAdded = false;
		if (!m_enable || pickedItems <= 0)
			return 0;
		return AddScore(pickedItems * m_maxScore / (m_unitsToCollect * m_percentFull));
	}

	private int AddScore(float points)
	{
		int before = score;
		m_score += points;
		int stars = 0;
		for (int i = 0; i < STARS_COUNT; ++i)
		{
			if (m_score + EPSILON >= m_factors[i] * m_maxScore)
				stars = i + 1;
		}
		if (stars > m_rubies)
		{
			m_isRubyAdded = true;
			// Only stars the level did not have before bring the chest.
			int first = Mathf.Max(m_rubies, m_prevStars);
			if (stars > first)
			{
				if (m_pendingStars == 0)
					m_pendingFirstIndex = first;
				m_pendingStars = stars - m_pendingFirstIndex;
			}
			m_rubies = stars;
		}
		return score - before;
	}

	public Vector3 GetScoreViewportPosition()
	{
		return new Vector3(0.5f, 0.92f, 0f);
	}

	/// <summary>
	/// The flying score arrives after delay seconds; then the new stars, if any, are shown.
	/// </summary>
	public void AddScoreEffect(float delay)
	{
		++m_delayedEffects;
		LeanTween.delayedCall(delay, OnScoreArrived);
	}

	private void OnScoreArrived()
	{
		--m_delayedEffects;
		if (m_pendingStars > 0)
		{
			int count = m_pendingStars;
			m_pendingStars = 0;
			ShowNewStars(count, m_pendingFirstIndex);
		}
	}

	private void ShowNewStars(int count, int firstIndex)
	{
		IList<Vector3> positions = new List<Vector3>();
		for (int i = 0; i < STARS_COUNT; ++i)
			positions.Add(Camera.main.ViewportToWorldPoint(new Vector3(0.35f + 0.1f * i, 0.92f, 10f)));
		CommonSpace.instance.gameController.boardBalls.boardEffects.CollectRubyEffect(count, positions, firstIndex);
	}

	public IDictionary<string, object> ToDict()
	{
		IDictionary<string, object> dict = new Dictionary<string, object>();
		dict["sc"] = (double)m_score;
		dict["st"] = m_rubies;
		return dict;
	}

	public void FromDict(IDictionary<string, object> dict)
	{
		if (dict.ContainsKey("sc"))
			m_score = Helper.ToFloat(dict["sc"]);
		if (dict.ContainsKey("st"))
			m_rubies = Helper.ToInt(dict["st"]);
		m_pendingStars = 0;
	}
}
