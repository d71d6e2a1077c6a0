/*
 * Fills two labels with a score and a star count. Init looks up the labels only once, and m_panel
 * being non-null serves as its done flag, so ShowScore works even before Start. With isCurrent,
 * both values come from the running RubyScoreSystem, where the star count is its rubies. Otherwise
 * they come from the values LevelsRubySystem stores for the given level.
 */
using UnityEngine;


/// <summary>
/// Score and stars of a level on the win panel: this run's (isCurrent) or the level's stored best.
/// </summary>
public class DFPanelScore : MonoBehaviour
{
	private const string LabelScore = "LabelScore";
	private const string LabelStars = "LabelStars";

	private dfPanel m_panel;
	private dfLabel m_labelScore;
	private dfLabel m_labelStars;

	private void Start()
	{
		Init();
	}

	private void Init()
	{
		if (m_panel != null) {
			return;
		}
		m_panel = GetComponent<dfPanel>();
		m_labelScore = m_panel.Find<dfLabel>(LabelScore);
		m_labelStars = m_panel.Find<dfLabel>(LabelStars);
	}

	public void ShowScore(int level, bool isCurrent)
	{
		Init();

		int score;
		int stars;
		if (isCurrent) {
			RubyScoreSystem rubyScoreSystem = CommonSpace.instance.gameController.rubyScoreSystem;
			score = rubyScoreSystem.score;
			stars = rubyScoreSystem.rubies;
		} else {
			LevelsRubySystem levelsRubySystem = CommonSpace.instance.levelsRubySystem;
			score = (int)levelsRubySystem.GetScoreForLevel(level);
			stars = levelsRubySystem.GetStarsForLevel(level);
		}

		m_labelScore.Text = score.ToString();
		m_labelStars.Text = stars.ToString();
	}
}
