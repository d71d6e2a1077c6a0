/*
 * Runs the in-game bottom bar. Start finds an info label and six buttons under this panel by child
 * name, hooks their clicks and sets titles and visibility from Settings. The click handlers read
 * and write the game state held by CommonSpace.instance.gameController and call into the parent's
 * DFGameEvents and MenuController. Leaving or restarting the board waits for the fader's FadeOut
 * callback, and clicks during a transition are ignored. The public methods use fields set in
 * Start, so Start has to run before they are called.
 */
using UnityEngine;

public class DFBottomBar : MonoBehaviour
{
	private const string LabelInfo = "LabelInfo";

	private const string PanelButtons = "PanelButtons";
	private const string ButtonBack = "ButtonBack";
	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonHelp = "ButtonHelp";
	private const string ButtonPlay = "ButtonPlay";
	private const string ButtonShop = "ButtonShop";
	private const string ButtonOptions = "ButtonOptions";
	
	private DFGameEvents m_gameEvents;

	private dfPanel m_panel;
	private dfLabel m_labelInfo;
	private dfButton m_buttonBack;
	private dfButton m_buttonEdit;
	private dfButton m_buttonHelp;
	private dfButton m_buttonPlay;
	private dfButton m_buttonShop;
	private dfButton m_buttonOptions;

	private void Start ()
	{
		m_panel = GetComponent<dfPanel>();
		// DFGameEvents is read from the panel's Parent, so this bar has to sit directly under the
		// control that carries it.
		m_gameEvents = m_panel.Parent.GetComponent<DFGameEvents>();

		m_labelInfo = m_panel.Find<dfLabel>(LabelInfo);
		dfPanel panelButtons = m_panel.Find<dfPanel>(PanelButtons);
		m_buttonBack = panelButtons.Find<dfButton>(ButtonBack);
		m_buttonEdit = panelButtons.Find<dfButton>(ButtonEdit);
		m_buttonHelp = panelButtons.Find<dfButton>(ButtonHelp);
		m_buttonPlay = panelButtons.Find<dfButton>(ButtonPlay);
		m_buttonShop = panelButtons.Find<dfButton>(ButtonShop);
		m_buttonOptions = panelButtons.Find<dfButton>(ButtonOptions);

		m_buttonBack.Click += ButtonBackClick;
		m_buttonEdit.Click += ButtonEditClick;
		m_buttonHelp.Click += ButtonHelpClick;
		m_buttonPlay.Click += ButtonPlayClick;
		m_buttonShop.Click += ButtonShopClick;
		m_buttonOptions.Click += ButtonOptionsClick;

		UpdateVisibilityAndTitles ();
	}

	private void ButtonBackClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		BackMapGiveUp();
	}
	
	private void ButtonEditClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_gameEvents.HideSubInventory();
		GoToEditor();
	}
	
	private void ButtonHelpClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// A click during a fade is dropped. RestartBoard runs only after the fade-out ends, and
		// outside the full version the click does nothing.
		if (MenuController.instance.fader.isTransition) return;
		if (Settings.isFullVersion) {
			m_gameEvents.HideSubInventory();
			MenuController.instance.fader.FadeOut (RestartBoard);
		}
	}
	
	private void ButtonPlayClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Help mode starts only from PLAYER_IDLE. ResetHelp runs before ShowInfo because ShowInfo
		// picks its prompt from helpClicks.
		if (CommonSpace.instance.gameController.state == GameState.PLAYER_IDLE)
		{
			CommonSpace.instance.gameController.state = GameState.HELP;
			m_gameEvents.ResetHelp();
			ShowInfo();
		}
	}
	
	private void ButtonOptionsClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (MenuController.instance.IsNotAllowDialog()) return;
		MenuController.instance.dfOptions.Show ();
	}
	
	public void UpdateButtonPlayTitle()
	{
		m_buttonPlay.Text = "?";
	}

	bool IsGiveUp () {
		return CommonSpace.instance.gameController.IsGiveUp ();
	}

	public void UpdateButtonBackTitle()
	{
		// Give-up wins over map mode, so a map game that counts as given up shows "Give up" and
		// not "MAP".
		string text = IsGiveUp () ? "Give up" : CommonSpace.instance.gameController.isMapGame ? "MAP" : "Back";
		m_buttonBack.Text = text;
	}

	private void ButtonShopClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		m_gameEvents.HideSubInventory();
		GoToShop();
	}

	public void Show()
	{
		m_panel.IsVisible = true;
	}

	public void ShowInfo()
	{
		string text = null;
		if (CommonSpace.instance.gameController.state == GameState.HELP)
		{
			text = (m_gameEvents.helpClicks == 0) ? "Click on some item to get help" : "Click somewhere to continue playing";
		} else {
			BoardData bd = CommonSpace.instance.gameController.boardData;
			// With 5 colours and 3 added per turn, this reads "kind: name" with "[c:5, add:3]" on
			// the next line. Outside the full version the label is left empty.
			text = Settings.isFullVersion ? (bd.typeKindString + ": " + bd.name + "\n[c:" + bd.parameters.numColors + ", add:" + bd.parameters.numAddNew + "]") : string.Empty;
		}
		m_labelInfo.Text = text;
	}
	
	public void UpdateVisibilityAndTitles ()
	{
		m_buttonHelp.Text = Settings.isFullVersion ? "Restart" : "Help";
		m_buttonPlay.Text = "?";
		
		m_buttonShop.IsVisible = Settings.isFullVersion;
		// The edit button needs both the full version and allowEdit on the game data for the
		// current mode, map or not.
		m_buttonEdit.IsVisible = Settings.isFullVersion && Settings.instance.GetGameData (CommonSpace.instance.gameController.isMapGame).allowEdit;
	
		UpdateButtonBackTitle ();
	}

	public void BackMapGiveUp () {
		if (MenuController.instance.fader.isTransition) return;
		MenuController.instance.fader.FadeOut (PrivateShowMap);
	}
	
	private void PrivateShowMap()
	{
		m_gameEvents.HideSubInventory();
		// In the player version, leaving drops the saved game and finishes the map board before
		// the map or the level menu opens.
		if (Settings.isPlayerVersion)
		{
			CommonSpace.instance.gameController.DeleteSavedGame ();
			Settings.instance.mapGameData.FinishBoard ();
		}
		CommonSpace.instance.gameController.ShowMapOrLevelsMenu ();
	}
	
	public void ExitGameInfoState()
	{
		GameState state = CommonSpace.instance.gameController.state;
		// A state outside the three info states is written back unchanged, and the bar is shown
		// either way.
		switch (state)
		{
		case GameState.GAME_INFO_PLAYER_IDLE:
			state = GameState.PLAYER_IDLE;
			break;

		case GameState.GAME_INFO_GAME_IDLE:
			state = GameState.GAME_IDLE;
			break;

		case GameState.TUTOR_GAME_INFO_GAME_IDLE:
			state = GameState.TUTOR_GAME_IDLE;
			break;
		}
		CommonSpace.instance.gameController.state = state;
		Show ();
	}
	
	private void RestartBoard()
	{
		CommonSpace.instance.gameController.DeleteSavedGame ();
		// The saved game is deleted before the state goes to START, so the board starts over and
		// does not resume.
		CommonSpace.instance.gameController.state = GameState.START;
	}

	void GoToShop () {
		// Tutorials block the shop even though tutorial states count as idle for the editor.
		if (CommonSpace.instance.gameController.isTutorial || !IsIdleState ()) return;
		MenuController.instance.ShowShop (CommonSpace.instance.gameController.isMapGame);
	}

	void GoToEditor () {
		if (!IsIdleState ()) return;
		MenuController.instance.ShowEditor (true);
	}

	/// <summary>
	/// Moves each of the three idle states to its info twin, the reverse of ExitGameInfoState. It
	/// returns true only when one of them matched, and any other state is written back as it was.
	/// </summary>
	bool EnterGameInfoState () {
		var oldState = CommonSpace.instance.gameController.state;
		GameState state = oldState;
		switch (state)
		{
		case GameState.PLAYER_IDLE:
			state = GameState.GAME_INFO_PLAYER_IDLE;
			break;
			
		case GameState.GAME_IDLE:
			state = GameState.GAME_INFO_GAME_IDLE;
			break;
			
		case GameState.TUTOR_GAME_IDLE:
			state = GameState.TUTOR_GAME_INFO_GAME_IDLE;
			break;
		}
		var wasChanged = oldState != state;
		CommonSpace.instance.gameController.state = state;
		return wasChanged;
	}
	
	bool IsIdleState () {
		GameState state = CommonSpace.instance.gameController.state;
		// Besides the plain idle states, this also counts the tutorial info state and the four
		// tutorial selection steps as idle.
		return state == GameState.PLAYER_IDLE || state == GameState.GAME_IDLE || state == GameState.TUTOR_GAME_IDLE
		|| state == GameState.TUTOR_GAME_INFO_GAME_IDLE
		|| state == GameState.TUTOR_PLAYER_SELECT_SOURCE
		|| state == GameState.TUTOR_PLAYER_SELECT_TARGET
		|| state == GameState.TUTOR_PLAYER_SELECT_INVENTORY
		|| state == GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET;
	}
}
