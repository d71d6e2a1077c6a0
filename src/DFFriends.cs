/*
 * Drives the friends dialog. It looks up its child controls lazily on first use. It fades the
 * panel in when the panel becomes visible and fades it out before hiding it. RequestShow only
 * marks a pending show. A later UpdateFriendsView either opens the dialog or drops that pending
 * show, and then tells the DFFriendsView child to refresh or to clear itself, depending on whether
 * the social connection is logged in.
 */
using UnityEngine;

public class DFFriends : MonoBehaviour
{
	private const string WindowFriends = "WindowFriends";
	private const string ButtonCancel = "ButtonCancel";
	private const string FriendsView = "FriendsView";

	private dfPanel m_panel;

	private dfPanel m_windowFriends;
	private dfButton m_buttonCancel;
	private dfPanel m_panelFriends;

	private bool m_isClosing;
	private bool m_isInitializing;
	private bool m_waitToShow;

	private void Init()
	{
		// The flag is never reset, so lookups and event subscriptions happen only once, however
		// often Show, RequestShow or UpdateFriendsView call Init.
		if (m_isInitializing) {
			return;
		}
		m_isInitializing = true;

		m_panel = GetComponent<dfPanel>();

		m_windowFriends = m_panel.Find<dfPanel>(WindowFriends);
		m_buttonCancel = m_windowFriends.Find<dfButton>(ButtonCancel);
		m_panelFriends = m_panel.Find<dfPanel>(FriendsView);
		m_panelFriends.Hide();

		m_buttonCancel.Click += OnButtonCancelClick;
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
	}

	private void OnButtonCancelClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}

	private void HandleIsVisibleChanged(dfControl control, bool value)
	{
		// Only the transition to visible is handled here; hiding completes in the Hide tween's
		// completion callback.
		if (value) {
			m_waitToShow = false;

			Init();
			m_panel.BringToFront();
			FadeIn();

			m_panelFriends.GetComponent<DFFriendsView>().UpdateView();
		}
	}

	public void OnKeyEscape()
	{
		Hide();
	}

	private void FadeIn()
	{
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f)
			.setOnUpdateParam(m_panel);
	}

	public void Show()
	{
		CommonSpace.instance.audioSound.Click();
		Init();
		m_panel.Show();
	}

	public void Hide()
	{
		// m_isClosing stops a second fade-out from starting while one is running, and a panel that
		// is already hidden is left alone.
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}
		CommonSpace.instance.audioSound.Click();

		m_isClosing = true;
		LeanTween.cancel(gameObject); // end previous animation
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x => {
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}

	public void ShowFBLoginError()
	{
		m_waitToShow = false;
	}

	public void RequestShow()
	{
		Init();
		if (!m_panel.IsVisible) {
			m_waitToShow = true;
		}
	}

	public void UpdateFriendsView()
	{
		bool isShown = false;
		// A pending request is used at most once. If a dialog is not allowed or the panel is
		// already visible, the flag is cleared instead of being kept for a retry.
		if (m_waitToShow) {
			if (m_panel == null || !m_panel.IsVisible) {
				if (!MenuController.instance.IsNotAllowDialog()) {
					Show();
					isShown = true;
				}
			}
		}
		if (!isShown) {
			m_waitToShow = false;
		}

		// m_panelFriends is still null here only if Init has not run yet.
		if (m_panelFriends == null) {
			Init();
		}

		if (CommonSpace.instance.socialConnect.isLoggedIn) {
			m_panelFriends.GetComponent<DFFriendsView>().SetNeedUpdate();
			if (m_panel.IsVisible) {
				m_panelFriends.GetComponent<DFFriendsView>().UpdateView();
			}
		} else {
			m_panelFriends.GetComponent<DFFriendsView>().HidePanel();
		}
	}
}
