using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Level intro dialog: the level number, its goals and friends' scores for it. Play closes it and
/// starts the level; Map goes back to the map.
/// </summary>
public class DFLevelIntro : MonoBehaviour {

	private const string LabelName = "LabelName";
	private const string PanelTargets = "PanelTargets";
	private const string LevelScoresView = "LevelScoresView";
	private const string ButtonPlay = "ButtonPlay";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonFBConnect = "ButtonFBConnect";

	private dfPanel m_panel;
	private dfLabel m_labelName;
	private DFPanelTargets m_targets;
	private dfPanel m_panelLevelScores;
	private dfButton m_buttonPlay;
	private dfButton m_buttonMap;
	private dfButton m_buttonFBConnect;

	private bool m_isInitialized;
	private bool m_isClosing;
	private bool m_isTutorial;
	private int m_level;
	private bool m_isScoreForLevelShown;

	void Start () {
		InitControls();
	}

	/// <summary>
	/// Show may come from GameController before this Start, so the lookups run on first use.
	/// </summary>
	private void InitControls(){
		if (m_isInitialized){
			return;
		}
		m_isInitialized = true;

		m_panel = GetComponent<dfPanel>();
		m_labelName = m_panel.Find<dfLabel> (LabelName);
		m_targets = m_panel.Find<dfPanel> (PanelTargets).GetComponent<DFPanelTargets>();
		m_panelLevelScores = m_panel.Find<dfPanel> (LevelScoresView);
		m_buttonPlay = m_panel.Find<dfButton> (ButtonPlay);
		m_buttonMap = m_panel.Find<dfButton> (ButtonMap);
		m_buttonFBConnect = m_panel.Find<dfButton> (ButtonFBConnect);

		m_panelLevelScores.Hide();
		m_buttonFBConnect.Hide();
		m_panel.Hide();

		m_buttonPlay.Click += new MouseEventHandler (PlayHandleClick);
		m_buttonMap.Click += new MouseEventHandler (MapHandleClick);
		m_buttonFBConnect.Click += new MouseEventHandler (OnFBConnectClick);
	}

	public void Show(BoardData bd, bool isTutorial){
		InitControls();

		m_isTutorial = isTutorial;
		m_level = CommonSpace.instance.gameController.levelNum;
		m_isScoreForLevelShown = false;

		m_labelName.Text = string.Format("LEVEL {0}", m_level);

		// Clear first so the goals of an earlier level do not stack with the new ones.
		m_targets.ClearTargets();
		m_targets.ShowTargets(bd);

		m_buttonFBConnect.IsVisible = !CommonSpace.instance.socialConnect.isLoggedIn;

		LeanTween.cancel(gameObject);
		m_isClosing = false;
		m_panel.Opacity = 0f;
		m_panel.Show();
		m_panel.BringToFront();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f)
			.setOnUpdateParam(m_panel);

		m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
	}

	private void Hide(){
		if (m_isClosing || !m_panel.IsVisible){
			return;
		}
		CommonSpace.instance.audioSound.Click();

		m_isClosing = true;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, 0.5f)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x => {
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}

	private void PlayHandleClick (dfControl control, dfMouseEventArgs mouseEvent){
		if (m_isClosing || MenuController.instance.fader.isTransition){
			return;
		}
		// A level needs a life unless it is a tutorial; without one the player goes back to the
		// map, where lives can be bought.
		if (!m_isTutorial && !CommonSpace.instance.gameController.hasLife){
			GoToMap();
			return;
		}
		Hide();
		m_targets.HideAvatars();
		CommonSpace.instance.gameController.OnIntroClosedToPlay();
	}

	private void MapHandleClick (dfControl control, dfMouseEventArgs mouseEvent){
		GoToMap();
	}

	public void GoToMap(){
		if (m_isClosing || MenuController.instance.fader.isTransition){
			return;
		}

		Hide();
		m_targets.HideAvatars();

		MenuController.instance.fader.FadeOut (CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}

	public void HideAvatars(bool withEffect){
		if (withEffect){
			m_targets.EffectHideAvatars();
		}
		else{
			m_targets.HideAvatars();
		}
	}

	public void ShowAvatars(bool withEffect){
		if (withEffect){
			m_targets.EffectShowAvatars();
		}
		else{
			m_targets.ShowAvatars();
		}
	}

	private void OnFBConnectClick (dfControl control, dfMouseEventArgs mouseEvent){
		CommonSpace.instance.audioSound.Click();

		SocialConnect socialConnect = CommonSpace.instance.socialConnect;
		if (socialConnect.isLoggedIn || socialConnect.isLoggingIn){
			return;
		}
		socialConnect.Login();
	}

	public void UpdateFriendsView(){
		if (m_panel != null && m_panel.IsVisible && m_level > 0 && !m_isScoreForLevelShown){
			m_panelLevelScores.GetComponent<DFLevelScoresView>().ShowScoresForLevel(m_level);
		}
	}

	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList){
		if (m_panelLevelScores == null || m_isScoreForLevelShown){
			return;
		}

		m_buttonFBConnect.IsVisible = !CommonSpace.instance.socialConnect.isLoggedIn;

		if (CommonSpace.instance.socialConnect.isLoggedIn && m_panel.IsVisible){
			// Locked only on a non-empty list, so an empty result can be replaced later.
			if (scoreDataList.Count > 0){
				m_isScoreForLevelShown = true;
			}
			m_panelLevelScores.GetComponent<DFLevelScoresView>().UpdateView(level, scoreDataList);
		}
		else{
			m_panelLevelScores.GetComponent<DFLevelScoresView>().HidePanel();
		}
	}
}
