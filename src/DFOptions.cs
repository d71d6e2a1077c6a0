/*
 * Init does the one-time setup, and whichever of Start, Hide, UpdateFBView or ShowFBLoginError
 * runs first triggers it, so outside callers never reach unbound controls. Each time the panel
 * becomes visible, the visibility handler brings it to front, starts the fade and refreshes every
 * label. The three switch handlers change shared state in CommonSpace, MusicManager, Backup or
 * SocialConnect and then redraw their labels. m_isClosing is set for the length of the fade-out
 * and makes every switch ignore clicks until the panel is hidden.
 */
using UnityEngine;


/// <summary>
/// Options dialog: sound and music switches, Facebook connect and disconnect. It is opened with
/// dfControl.Show on its panel, fades in on becoming visible, and closes like the other dialogs.
/// Each switch changes the setting now and stores it, as the old map toolbar did.
/// </summary>
public class DFOptions : MonoBehaviour
{
	private const string ButtonSound = "ButtonSound";
	private const string ButtonMusic = "ButtonMusic";
	private const string ButtonFB = "ButtonFB";
	private const string ButtonClose = "ButtonClose";
	private const string LabelFBError = "LabelFBError";

	private const string TextSoundOn = "Sound: On";
	private const string TextSoundOff = "Sound: Off";
	private const string TextMusicOn = "Music: On";
	private const string TextMusicOff = "Music: Off";
	private const string TextConnect = "Connect";
	private const string TextDisconnect = "Disconnect";

	private dfPanel m_panel;
	private dfButton m_buttonSound;
	private dfButton m_buttonMusic;
	private dfButton m_buttonFB;
	private dfButton m_buttonClose;
	private dfLabel m_labelFBError;

	private MusicManager m_musicManager;

	private bool m_isClosing;
	private bool m_isInitialized;

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// Runs once; SocialConnect may call UpdateFBView before Start.
	/// </summary>
	private void Init()
	{
		if (m_isInitialized) {
			return;
		}
		m_isInitialized = true;

		m_panel = GetComponent<dfPanel>();
		m_buttonSound = m_panel.Find<dfButton>(ButtonSound);
		m_buttonMusic = m_panel.Find<dfButton>(ButtonMusic);
		m_buttonFB = m_panel.Find<dfButton>(ButtonFB);
		m_buttonClose = m_panel.Find<dfButton>(ButtonClose);
		m_labelFBError = m_panel.Find<dfLabel>(LabelFBError);
		m_labelFBError.Hide();

		// Init needs a scene object tagged AudioMusic that carries a MusicManager; the music
		// switch reads and writes its isMusic.
		m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();

		m_buttonSound.Click += OnButtonSoundClick;
		m_buttonMusic.Click += OnButtonMusicClick;
		m_buttonFB.Click += OnButtonFBClick;
		m_buttonClose.Click += OnButtonCloseClick;
		// The fade-in hangs on this event, so any code that shows the panel gets the fade and a
		// fresh view.
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
	}

	private void HandleIsVisibleChanged(dfControl control, bool value)
	{
		// Only becoming visible is handled here; hiding is finished by the tween that Hide starts.
		if (value) {
			m_panel.BringToFront();
			FadeIn();
			UpdateView();
		}
	}

	private void FadeIn()
	{
		// Stops any earlier opacity tween on this object, so two tweens never write the panel
		// opacity at once.
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 0f, 1f, 0.5f)
			.setOnUpdateParam(m_panel);
	}

	public void OnKeyEscape()
	{
		Hide();
	}

	public void Hide()
	{
		Init();
		// Skips a second close while the fade-out is running, or when already hidden.
		if (m_isClosing || !m_panel.IsVisible) {
			return;
		}
		CommonSpace.instance.audioSound.Click();

		m_isClosing = true;
		LeanTween.cancel(gameObject);
		// The fade-out always starts from full opacity; its completion hides the panel and clears
		// m_isClosing, so clicks work again next time.
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x => {
				m_panel.IsVisible = false;
				m_isClosing = false;
			});
	}

	private void OnButtonCloseClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}

	private void OnButtonSoundClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		bool wasMuted = CommonSpace.instance.isSoundMuted;
		CommonSpace.instance.isSoundMuted = !wasMuted;
		// Backup stores "sound on", which is the old muted value. For example, wasMuted true gives
		// isSoundMuted false and sound true.
		Backup.instance.sound = wasMuted;
		CommonSpace.instance.audioSound.Click();
		UpdateView();
	}

	private void OnButtonMusicClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		CommonSpace.instance.audioSound.Click();
		bool music = !m_musicManager.isMusic;
		m_musicManager.isMusic = music;
		Backup.instance.music = music;
		UpdateView();
	}

	private void OnButtonFBClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing) {
			return;
		}
		CommonSpace.instance.audioSound.Click();

		SocialConnect socialConnect = CommonSpace.instance.socialConnect;
		// While a login is pending, clicks do nothing, so a second Login or a Logout cannot start
		// on top of it.
		if (socialConnect.isLoggingIn) {
			return;
		}
		if (socialConnect.isLoggedIn) {
			socialConnect.Logout();
		} else {
			socialConnect.Login();
		}
		UpdateFBView();
	}

	private void UpdateView()
	{
		// Each label shows the current state, not the action the click will take.
		m_buttonSound.Text = CommonSpace.instance.isSoundMuted ? TextSoundOff : TextSoundOn;
		m_buttonMusic.Text = m_musicManager.isMusic ? TextMusicOn : TextMusicOff;
		UpdateFBView();
	}

	public void UpdateFBView()
	{
		// Calls Init because outside code may call this before Start.
		Init();
		m_buttonFB.Text = CommonSpace.instance.socialConnect.isLoggedIn ? TextDisconnect : TextConnect;
	}

	/// <summary>
	/// Shown only while the dialog is open; fades out over 4 seconds, as on the map.
	/// </summary>
	public void ShowFBLoginError()
	{
		Init();
		if (!m_panel.IsVisible) {
			return;
		}
		// A repeated error restarts the four-second fade from full opacity instead of continuing
		// the old one.
		LeanTween.cancel(m_labelFBError.gameObject);
		m_labelFBError.Opacity = 1f;
		m_labelFBError.IsVisible = true;
		LeanTween.value(m_labelFBError.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 4f)
			.setOnUpdateParam(m_labelFBError)
			.setOnComplete(x => {
				m_labelFBError.IsVisible = false;
			})
			.setEase(LeanTweenType.easeInExpo);
	}
}
