/*
 * Runs the main-screen bottom bar. Start finds two buttons and two labels by name. Clicks open the
 * options dialog or the friends panel, and a once-per-second coroutine shows the level time while
 * info display is on. m_isTiming keeps a second timer from starting and also ends the running
 * loop.
 */
using UnityEngine;
using System.Collections;

public class DFBottomBarMain : MonoBehaviour
{
	private const string ButtonFB = "ButtonFB";
	private const string ButtonMenu = "ButtonMenu";
	private const string LabelInfo = "LabelInfo";
	private const string LabelTime = "LabelTime";

	private dfPanel m_panel;
	private dfButton m_buttonFB;
	private dfButton m_buttonMenu;
	private dfLabel m_labelInfo;
	private dfLabel m_labelTime;
	private bool m_isTiming;

	private void Start ()
	{
		m_panel = GetComponent<dfPanel>();
		m_buttonFB = m_panel.Find<dfButton>(ButtonFB);
		m_buttonMenu = m_panel.Find<dfButton>(ButtonMenu);
		m_labelInfo = m_panel.Find<dfLabel>(LabelInfo);
		m_labelTime = m_panel.Find<dfLabel>(LabelTime);

		m_buttonFB.Click += HandleFBClick;
		m_buttonMenu.Click += HandleMenuClick;
	}
	
	private void HandleMenuClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		ShowMenu ();
	}

	private void HandleFBClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		LoginFB ();
	}

	public void ShowMenu () {
		if (MenuController.instance.IsNotAllowDialog ()) return;
		MenuController.instance.dfOptions.Show ();
	}
	
	public void ShowInfo()
	{
		BoardData bd = CommonSpace.instance.gameController.boardData;
		// For example, "kind: name" followed by "[c:5, add:3] (level 12)" on the next line, or
		// empty outside the full version.
		string text = Settings.isFullVersion ? (bd.typeKindString + ": " + bd.name + "\n[c:" + bd.parameters.numColors + ", add:" + bd.parameters.numAddNew + "] (level " + CommonSpace.instance.gameController.levelNum + ")") : string.Empty;

		m_labelInfo.Text = text;
		UpdateShowInfo ();
	}

	public void UpdateShowInfo () {
		// The label shows only when both the full version and the show-info setting are on, and
		// the timer follows the same condition.
		bool b = Settings.isFullVersion && Settings.isShowInfo;
		m_labelInfo.IsVisible = b;
		if (b) {
			if (!m_isTiming) {
				m_isTiming = true;
				StartCoroutine(Timer());
				m_labelTime.Show ();
			}
		}
		else if (m_isTiming)
		{
			StopCoroutine (Timer ());
			// Clearing m_isTiming is what ends the running Timer loop, at its next wake-up within
			// a second.
			m_isTiming = false;
			m_labelTime.Hide ();
		}
	}

	IEnumerator Timer () {
		while (m_isTiming) {
			// While GAME_IDLE the time is not refreshed and the label keeps its last value. For
			// 125.4 s, rounding gives 125, shown as "2:05".
			if (CommonSpace.instance.gameController.state != GameState.GAME_IDLE)
			{
				int sec = Mathf.RoundToInt (CommonSpace.instance.gameController.levelTimeSec);
				m_labelTime.Text = string.Format("{0:0}:{1:00}", sec / 60, sec % 60);
			}
			yield return new WaitForSeconds (1f);
		}
	}

	private void LoginFB()
	{
		SocialConnect socialConnect = CommonSpace.instance.socialConnect;
		// A logged-in user gets the friends panel at once. Otherwise the panel is requested, and
		// Login is skipped while a login is already under way.
		if (socialConnect.isLoggedIn)
		{
			MenuController.instance.dfFriends.GetComponent<DFFriends>().Show ();
			return;
		}
		CommonSpace.instance.audioSound.Click ();
		MenuController.instance.dfFriends.GetComponent<DFFriends>().RequestShow ();
		if (socialConnect.isLoggingIn) return;
		socialConnect.Login ();
	}
	
	public void ShowFBLoginError()
	{
		// Nothing happens before Start has set m_panel or while the bar is hidden.
		if (m_panel == null || !m_panel.IsVisible) return;
		dfSprite spriteFBError = m_panel.Find<dfSprite>("SpriteFBError");
		// Cancelling the earlier tween makes a repeated error start again from full opacity. It
		// then fades from 1 to 0 over 4 s and hides when done.
		LeanTween.cancel (spriteFBError.gameObject);
		spriteFBError.Opacity = 1f;
		spriteFBError.IsVisible = true;
		LeanTween.value(spriteFBError.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 4f).setOnUpdateParam (spriteFBError).setOnComplete((x) => {
			spriteFBError.IsVisible = false;
		}).setEase (LeanTweenType.easeInExpo);
	}
}
