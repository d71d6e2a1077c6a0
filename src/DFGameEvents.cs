/*
 * Drives the in-game GUI layer: Start finds the child panels and labels by name under the panel on
 * this object and caches them, and the public methods then show dialogs, counters, tutorial text,
 * inventory and short tweened effects for game code to call. Score labels are collected in child
 * order, and their viewport points are captured once at Start, so later methods index both lists
 * by the same position. Most animation goes through LeanTween tweens keyed to a control's
 * GameObject, so a cancel or an isTweening check on that object covers every tween on it.
 * Transient effects are built with AddPrefab and destroyed in their own completion callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DFGameEvents : MonoBehaviour
{
    /// <summary>
    /// Number of items granted per purchase, passed to DFBuy by ShowBuyInventory.
    /// </summary>
    const int INVENTORY_COUNT_TO_BUY = 3;
	/// <summary>
	/// GUI y at which the board area starts; FitInventoryPanel and both board fraction properties
	/// measure from it.
	/// </summary>
	public const int BOARD_Y_START = 210;
	public const int INVENTORY_OFFSET = 20;

	/// <summary>
	/// These names must match the child control names, because Start looks each control up by them
	/// with Find.
	/// </summary>
	private const string PanelTutorText 	= "PanelTutorText";
	private const string WizardPoint 		= "WizardPoint";
	private const string LabelAttempts 		= "LabelAttempts";
	private const string PanelShield 		= "PanelShield";
	private const string LabelShield 		= "LabelShield";
	private const string PanelFutureCombo 	= "PanelFutureCombo";
	private const string PanelScore 		= "PanelScore";
	private const string PanelMask 			= "PanelMask";
	private const string PanelWin 			= "PanelWin";
	private const string PanelLoose 		= "PanelLoose";
	private const string PanelBottomBarMain = "PanelBottomBarMain";
	private const string PanelInventory		= "PanelInventory";
	private const string LevelIntro			= "LevelIntro";
	private const string DialogBg			= "DialogBg";
	private const string LabelHelp			= "LabelHelp";
	
	private const string FlyShieldLabel = "Label";
	private const string FlyShieldSpriteChain = "SpriteChain";
	
	private const float FIGURE_VIEW_CENTER_FROM_TOP		= 40f;
	private const float FIGURE_VIEW_CENTER_FROM_RIGHT	= 100f;
	private const float FIGURE_CELL_SIZE				= 26f;
	
	private const float NEW_FIGURE_CELL_SIZE				= 102f;

	public GameObject flyingShieldPrefab;	
	public GameObject figureViewPrefab;
	public GameObject noPathEffectPrefab;
	public GameObject flyingScorePrefab;

	private dfPanel    			m_panel;
	private DFPanelTutorText	m_dfPanelTutorText;
	private dfLabel   			m_labelAttempts;	
	private dfPanel	  			m_panelShield;
	private dfLabel				m_labelShield;
	private dfPanel   			m_panelFutureCombo; 	
	private dfPanel   			m_dfFigureView; 	
	private dfPanel				m_panelWin;
	private dfPanel				m_panelLoose;
	private DFPanelLoose		m_loose;	
	private dfLabel 			m_labelHelp;
	private DFBottomBarMain		m_bottomBarMain;
	private dfPanel 			m_panelInventory;  	
	private DFPanelInventory	m_inventory;  	
	private dfPanel 			m_panelLevelIntro;  	
	private DFLevelIntro		m_levelIntro;  	
	private dfPanel 			m_panelMask;  	
	private DFPanelMask			m_dfHighlightMask; 	
	private dfPanel 			m_dialogBg;  		

	private IList<dfLabel>	m_labelsScore;
	private Vector3[] m_scoreViewportPoints;
	private int		m_helpClicks;
	private int		m_oldHelpClicks;
	private float	m_helpTime		= -1;		
	private bool	m_isHelp;
	private bool	m_isTapToTutorialContinue;

	/// <summary>
	/// Color the moves label pulses toward while the low-moves warning runs.
	/// </summary>
	private Color 	WARNING_ATTEMPTS_COLOR = new Color(225f / 255f, 70f / 255f, 30f / 255f);
	/// <summary>
	/// Applied to a score label once its score reaches its target.
	/// </summary>
	private Color 	finishedColor 	= new Color(115f / 255f, 1f, 97f / 255f);
	private Color 	warningColor 	= Color.red;
	private Color 	normalColor 	= Color.white;
	/// <summary>
	/// The moves label's color as read at Start, restored when the warning effect stops.
	/// </summary>
	private Color	m_attemptsColor;
	
	void Start () 
	{
		// The lookups below expect every named child to exist, since each result is used straight
		// away.
		m_panel 	 = GetComponent<dfPanel>();

		// access to children elements of panel
		dfPanel panelTutorText		= m_panel.Find<dfPanel>(PanelTutorText);
		m_dfPanelTutorText			= panelTutorText.GetComponent<DFPanelTutorText>();
		m_labelAttempts 			= m_panel.Find<dfLabel>(LabelAttempts);
		m_attemptsColor 			= m_labelAttempts.Color;
		m_panelShield 				= m_panel.Find<dfPanel>(PanelShield);
		m_labelShield 				= m_panelShield.Find<dfLabel>(LabelShield);
		m_panelFutureCombo 			= m_panel.Find<dfPanel>(PanelFutureCombo);
		// The dialog background starts hidden; ShowDialogBg fades it in for the win and lose
		// dialogs.
		m_dialogBg					= m_panel.Find<dfPanel>(DialogBg); m_dialogBg.Hide();
		m_panelWin 					= m_panel.Find<dfPanel>(PanelWin);
		m_panelLoose 				= m_panel.Find<dfPanel>(PanelLoose); m_loose = m_panelLoose.GetComponent<DFPanelLoose>();
		m_labelHelp 				= m_panel.Find<dfLabel>(LabelHelp);
		dfPanel panelBottomBarMain 	= m_panel.Find<dfPanel>(PanelBottomBarMain); m_bottomBarMain = panelBottomBarMain.GetComponent<DFBottomBarMain>();
		m_panelInventory			= m_panel.Find<dfPanel>(PanelInventory); m_inventory = m_panelInventory.GetComponent<DFPanelInventory>();
		m_panelLevelIntro			= m_panel.Find<dfPanel>(LevelIntro); m_levelIntro = m_panelLevelIntro.GetComponent<DFLevelIntro>();
		m_panelMask					= m_panel.Find<dfPanel>(PanelMask); m_dfHighlightMask = m_panelMask.GetComponent<DFPanelMask>();

		dfPanel panelScore 			= m_panel.Find<dfPanel>(PanelScore);
		
		// find all controls in score's panel
		// for display score info
		m_labelsScore 		= new List<dfLabel>();
		// Only dfLabel children are kept, in child order, so index 0 is the first label in the
		// score panel; SetPlates, SetFigures, SetMonsters and GUITarget all rely on that.
		for(int i=0; i<panelScore.Controls.Count; i++)
		{
			var control = panelScore.Controls[i];
			if(control is dfLabel)
				m_labelsScore.Add(control as dfLabel);
		}
		
		// Viewport points are computed once here; if the score labels move later these cached
		// points are not refreshed.
		Camera renderCamera 	= panelScore.GUIManager.RenderCamera;
		m_scoreViewportPoints 	= new Vector3[m_labelsScore.Count];
		for(int i=0; i<m_scoreViewportPoints.Length; i++)
		{
			m_scoreViewportPoints[i] = renderCamera.WorldToViewportPoint(m_labelsScore[i].transform.position);
		}
		
		// ClearScore and FitInventoryPanel run only after the lists and inventory references above
		// are filled in.
		ClearScore();

		FitInventoryPanel();

		m_panel.IsVisibleChanged += HandleIsVisibleChanged;

		// Clicking the mask panel, or OnKeyEscape calling DoClick on it, leads to
		// HandleTutorContinueClick.
		m_panelMask.Click += HandleTutorContinueClick;
	}

	/// <summary>
	/// When the panel becomes visible, fades in through the menu fader and refreshes the bottom
	/// bar; becoming hidden does nothing.
	/// </summary>
	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		if(value)
		{
			MenuController.instance.fader.FadeIn(null);

			m_bottomBarMain.UpdateShowInfo();
		}
	}

	/// <summary>
	/// Caps the inventory panel's y so it sits no lower than board start plus panel width, less
	/// padding, plus offset. Example: width 640 and padding 30 give maxY = 210 + 640 - 30 + 20 =
	/// 840, so a panel at y 900 is moved up to 840, while one at 800 stays.
	/// </summary>
	void FitInventoryPanel()
	{		
		Vector3 position = m_panelInventory.RelativePosition;
		int maxY 		 = (int)(BOARD_Y_START + m_panel.Width - m_inventory.inventoryPadding + INVENTORY_OFFSET);
		position.y 		 = Mathf.Min(position.y, maxY);

		m_panelInventory.RelativePosition = position;
	}

	public float boardStartYfraction
	{
		get
		{
			// Board top as a fraction of screen height; for example 210 / 960 is about 0.219.
			return BOARD_Y_START / m_panel.GUIManager.GetScreenSize().y;
		}
	}

	public float boardHeightFraction
	{
		get
		{
			// Board height is the space from board start to the inventory top, capped at the
			// screen width, divided by screen height. Example: inventory y 840, padding 30, width
			// 640, height 960 gives min(640, 640) / 960, about 0.667.
			return Mathf.Min(
				m_panelInventory.RelativePosition.y + m_inventory.inventoryPadding - BOARD_Y_START - INVENTORY_OFFSET,
				m_panel.GUIManager.GetScreenSize().x) / m_panel.GUIManager.GetScreenSize().y;
		}
	}

	public void OnStartLevel(int level)
	{
		m_inventory.OnStartLevel(level);
	}

	public void UpdateInventoryLock(int level)
	{
		m_inventory.UpdateLock(level);
	}

	public void HideSubInventory()
	{
		m_inventory.HideSubInventory();
	}
	
	public bool isSubInventoryClicked
	{
		get
		{
			return m_inventory.isSubInventoryClicked;
		}
	}

	public void UpdateColorCount(int colors)
	{
		m_inventory.UpdateSubInventoryCount(colors);
	}

	public void ShowFutureCombo(bool show)
	{
		m_panelFutureCombo.IsVisible = show;
	}

	/// <summary>
	/// The level intro is checked first, as part of the else chain. With the intro visible,
	/// Escape goes to the map and nothing else runs in the same call.
	/// </summary>
	public void OnKeyEscape() {
		// The order decides which visible dialog answers Escape when more than one is shown; the
		// highlight mask comes last among the dialogs.
		if(m_panelLevelIntro.IsVisible)
			m_levelIntro.GoToMap();
		else if(m_panelWin.IsVisible)
			m_panelWin.GetComponent<DFPanelWin>().GoToMap();
		else if(m_panelLoose.IsVisible)
			m_panelLoose.GetComponent<DFPanelLoose>().OnKeyEscape();
		else if(m_panelMask.IsVisible)
			m_panelMask.DoClick();
		else
		{
			//	show menu pop up
			m_bottomBarMain.ShowMenu();
		}
	}

	/// <summary>
	/// Gives the same answer as IsDialogOnScreen.
	/// </summary>
	public bool IsNotAllowDialog()
	{
		return IsDialogOnScreen();
	}

	public bool IsDialogOnScreen()
	{
		// Counts only the intro, win and lose dialogs, not the mask or the menu.
		return m_panelLevelIntro.IsVisible || m_panelWin.IsVisible || m_panelLoose.IsVisible; 
	}

	public void HideAvatars()
	{
		// Only one panel is touched: when both are visible, the lose panel wins.
		if(m_panelLoose.IsVisible)
			m_loose.HideAvatars();
		else if(m_panelLevelIntro.IsVisible)
			m_levelIntro.HideAvatars(false);
	}

	public void ShowAvatars()
	{
		if(m_panelLoose.IsVisible)
			m_loose.ShowAvatars();
		else if(m_panelLevelIntro.IsVisible)
			m_levelIntro.ShowAvatars(false);
	}

	public DFPanelLoose loose
	{
		get
		{
			return m_loose;
		}
	}

	public DFLevelIntro levelIntro
	{
		get
		{
			return m_levelIntro;
		}
	}

	public void ShowTutorialInventory(InventoryType? type)
	{		
		m_inventory.ShowTutorialInventory(type);
	}

	/// <summary>
	/// Win and lose both fade in the shared dialog background before their panel appears.
	/// </summary>
	public void ShowWin()
	{
		ShowDialogBg(true);
		m_panelWin.IsVisible = true;
	}

	public void ShowLoose()
	{
		ShowDialogBg(true);
		m_panelLoose.IsVisible = true;
	}

	public void ShowBuyInventory(InventoryItem item)
	{
		// Buying is refused while any modal control is open or the menu reports a dialog on
		// screen.
		if(dfGUIManager.GetModalControl() != null)
			return;

		// inventory can bought only from main menu		
		if (MenuController.instance.IsDialogOnScreen ())
			return;

		DFBuy dfBuy = MenuController.instance.dfBuy.GetComponent<DFBuy>();
		// The DFBuy instance is shared; OnBoughtInventory reads its inventoryType back when the
		// purchase ends.
		dfBuy.SetBuyType (false, false, true, item.type, INVENTORY_COUNT_TO_BUY, OnBoughtInventory); 
		dfBuy.Show();
	}

	/// <summary>
	/// Purchase callback from DFBuy; on success adds the bought count to the inventory and saves
	/// it.
	/// </summary>
	void OnBoughtInventory (bool success, int count)
	{		
		if(success)
		{
			InventoryType type = MenuController.instance.dfBuy.GetComponent<DFBuy>().inventoryType;
			Inventory.instance.AddAndSave(type, count, true);
		}

		// Returns the game to idle whether or not the purchase worked, but only if it is still in
		// the buying state.
		if(CommonSpace.instance.gameController.state == GameState.PLAYER_BUYING_INVENTORY)
			CommonSpace.instance.gameController.state = GameState.PLAYER_IDLE;
	}

	public DFBottomBarMain bottomBarMain
	{
		get
		{
			return m_bottomBarMain;
		}
	}	
	
	public void ShowHelp(string help)
	{
		// Null or empty text fades the help label out instead of showing a blank label.
		if(help == null || help.Length == 0)
		{	
			ShowLabelHelp(false);
		} else
		{
			m_labelHelp.Text = help;
			ShowLabelHelp(true);
		}
	}	
	
	public int helpClicks
	{
		get
		{
			return m_helpClicks;
		}
	}
	
	public void ResetHelp()
	{
		m_helpClicks 	= 0;
		m_oldHelpClicks = 0;
		// Clears the help counters; nothing in this class increments them.
		m_helpTime  	= 0;
	}

	public void ShowDialogBg(bool show)
	{
		// Cancelling first stops an earlier fade whose completion callback would otherwise hide
		// the background after it was shown again.
		LeanTween.cancel(m_dialogBg.gameObject);
		if(show)
		{			
			m_dialogBg.Show();
			// Fades from the current opacity, so a half-finished fade resumes smoothly instead of
			// jumping.
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 1f, 0.3f).setOnUpdateParam(m_dialogBg);
		}
		else			
			LeanTween.value(m_dialogBg.gameObject, Helper.DFUpdateOpacity, m_dialogBg.Opacity, 0f, 0.3f).setOnUpdateParam(m_dialogBg).setOnComplete(x => 
			{
				m_dialogBg.Hide();			
			});
	}

	public void UpdateLevelScoresView(int level, IList<LevelScoreData> scoreDataList)
	{
		// Intro and win panels are both refreshed, so their score views stay in step whichever is
		// shown next.
		if(m_levelIntro != null)
			m_levelIntro.UpdateLevelScoresView(level, scoreDataList);
		
		if(m_panelWin != null)
			m_panelWin.GetComponent<DFPanelWin>().UpdateLevelScoresView(level, scoreDataList);
	}

	public void UpdateFriendsView()
	{
		if(m_levelIntro != null)
			m_levelIntro.UpdateFriendsView();
		
		if(m_panelWin != null)
			m_panelWin.GetComponent<DFPanelWin>().UpdateFriendsView();
	}
	
	private void ShowLabelHelp(bool show)
	{
		// Records the requested state even when the label was already hidden and no tween runs.
		m_isHelp = show;
		if(!show)
		{
			if(m_labelHelp.IsVisible)
			{
				LeanTween.cancel(m_labelHelp.gameObject);					
				// After the fade the label is hidden, emptied and set back to full opacity.
				LeanTween.value(m_labelHelp.gameObject, UpdateOpacity, 1f, 0, 0.5f).setOnUpdateParam(m_labelHelp).setOnComplete(x => 
				{
					m_labelHelp.Hide();
					m_labelHelp.Text    = string.Empty;
					m_labelHelp.Opacity = 1f;
				});
			}
		} else
		{	
			// Cancelling here stops a running fade-out whose completion would hide the label and
			// clear the text just set.
			if(m_labelHelp.IsVisible)
				LeanTween.cancel(m_labelHelp.gameObject);
			
			m_labelHelp.Show();
			LeanTween.value(m_labelHelp.gameObject, UpdateOpacity, 0f, 1f, 0.5f).setOnUpdateParam(m_labelHelp);			
		}
	}

	/// <summary>
	/// Tween callback that sets the opacity of the dfControl passed as the update parameter.
	/// </summary>
	private void UpdateOpacity(float value, object obj)
	{
		(obj as dfControl).Opacity = value;
	}
	
	public void SetPlayerMoves(int total, int attempts)
	{		
		m_labelAttempts.Text 		= attempts.ToString();
		// Shield is the number of moves above the attempts count. Example: total 7 and attempts 5
		// give shield 2, shown as "+2".
		int shield 					= total - attempts;
		ShowShield(shield > 0);
		if(shield > 0)
		{
			int oldValue = 0;
			// int.TryParse accepts the leading plus of the previous "+n" text; empty text fails to
			// parse and leaves 0, so the first shield always punches.
			int.TryParse(m_labelShield.Text, out oldValue);
			m_labelShield.Text = "+" + shield;
			
			// The punch plays only when the shield grows, not when it shrinks or stays the same.
			if(shield > oldValue)
				LeanTween.scale(m_panelShield.gameObject, Vector3.one * 1.0f, 0.5f).setEase(LeanTweenType.punch);				
		} else
		{	
			m_labelShield.Text = string.Empty;
		}
		
		// Warning runs while total moves are 2 or fewer and at least one attempt is left;
		// otherwise the label's own color comes back.
		ShowAttemptsWarningEffect(total <= 2 && attempts >= 1);
	}
	
	/// <summary>
	/// Shows the shield.
	/// </summary>
	/// <param name='show'>
	/// Show.
	/// </param>
	private void ShowShield(bool show)
	{
		// Acts only on a change of visibility, so repeated calls with the same value do not
		// restart the fade.
		if(show && !m_panelShield.IsVisible)
		{
			LeanTween.cancel(m_panelShield.gameObject);					
			m_panelShield.IsVisible = true;
			LeanTween.value(m_panelShield.gameObject, OnShieldOpacity, 0f, 1f, 0.3f);	
		} 
		else if(!show && m_panelShield.IsVisible)
		{
			LeanTween.cancel(m_panelShield.gameObject);					
			LeanTween.value(m_panelShield.gameObject, OnShieldOpacity, 1f, 0f, 0.3f).setOnComplete(x => 
			{
				// Visibility is turned off only after the fade-out finishes.
				m_panelShield.IsVisible = false;
			});
		}
	}
	
	// animation value changed
	private void OnShieldOpacity(float value)
	{
		m_panelShield.Opacity = value;
	}
		
	/// <summary>
	/// Shows the attempts warning effect.
	/// </summary>
	/// <param name='show'>
	/// Show.
	/// </param>
	private void ShowAttemptsWarningEffect(bool show)
	{
		if(show)
		{			
			// Skipping when a tween is already running keeps calls on every move from stacking
			// more pulse loops.
			if(LeanTween.isTweening(m_labelAttempts.gameObject))
				return;
			// Ping-pong with repeat -1 pulses between normal and warning color until the cancel
			// below stops it.
			LeanTween.value(m_labelAttempts.gameObject, OnAttemptsWarning, 0f, 1f, 1f).setLoopPingPong().setRepeat(-1);	
		} else
		{
			LeanTween.cancel(m_labelAttempts.gameObject);
			m_labelAttempts.Color = m_attemptsColor;
		}
		
		
	}
	
	// animation value changed
	private void OnAttemptsWarning(float value)
	{
		m_labelAttempts.Color = Color.Lerp(m_attemptsColor, WARNING_ATTEMPTS_COLOR, value);
	}

	public Vector3[] scoreViewportPoints
	{
		get
		{
			return m_scoreViewportPoints;
		}
	}

	/// <summary>
	/// Clears the score.
	/// </summary>
	public void ClearScore()
	{		
		// Resets text and color on every score label, including the finished color set by
		// SetPlayerScore.
		for(int i=0; i<m_labelsScore.Count; i++)
		{
			m_labelsScore[i].Text  = string.Empty;
			m_labelsScore[i].Color = normalColor;
		}
	}	

	public void SetPlates(int total, int picked)
	{
		// Plates, figures and monsters all write the first score label as picked over total, for
		// example "3/10".
		m_labelsScore[0].Text 		= picked + "/" + total;
	}
	
	public void SetFigures(int total, int picked)
	{
		m_labelsScore[0].Text 		= picked + "/" + total;
	}

	public void SetMonsters(int total, int caught)
	{
		m_labelsScore[0].Text		= caught + "/" + total;
	}

	/// <summary>
	/// Fills labels from the targets and skips any target of zero; shift maps label index to target
	/// index. Example: commonTarget 5 and targets [0,3,4] make label 0 the common score and set
	/// shift to -1, then labels 1 and 2 show targets 1 and 2. With commonTarget 0, label 0 skips to
	/// target 1, label 1 shows target 2, and the loop stops before label 2.
	/// </summary>
	public void SetPlayerScore(int m_playerCommonTarget, int[] m_playerTargets, int m_playerCommonScore, int[] m_playerScore)
	{
		int shift = 0;
		for(int i=0; i<m_labelsScore.Count; i++)
		{
			if(i==0 && m_playerCommonTarget>0)
			{				
				m_labelsScore[i].Text 	= m_playerCommonScore + "/" + m_playerCommonTarget;
				m_labelsScore[i].Color  = m_playerCommonScore >= m_playerCommonTarget ? finishedColor : normalColor;	
				--shift;
				continue;
			}
			
			while(i + shift < m_playerTargets.Length && m_playerTargets[i + shift] == 0)
				shift++;
			
			// When the non-zero targets run out, the remaining labels keep their earlier text.
			if(i + shift >= m_playerTargets.Length)
				break;			
			
			m_labelsScore[i].Text 	= m_playerScore[i + shift] + "/" + m_playerTargets[i + shift];
			m_labelsScore[i].Color  = m_playerScore[i + shift] >= m_playerTargets[i + shift] ? finishedColor : normalColor;			
		}
	}
	
	public void AnimateDecreaseCounter(int i)
	{		
		// While the label is still animating a new call is ignored.
		if(LeanTween.isTweening(m_labelsScore[i].gameObject))
			return;
		
		float duration 	= 1f;		
		Color oldColor	= m_labelsScore[i].Color;
		// For one second the label punches in scale and shows the warning color; during the last
		// quarter it fades back to the color it had before.
		m_labelsScore[i].Color  = warningColor;
		LeanTween.scale(m_labelsScore[i].gameObject, m_labelsScore[i].transform.localScale * 1.5f, duration).setEase(LeanTweenType.punch).setOnComplete(x => 
		{
			m_labelsScore[i].Color = oldColor;	
		});
		
		System.Action<float, object> onUpdate = delegate(float v, object o) {
			m_labelsScore[i].Color = Color.Lerp(warningColor, oldColor, v);
		};
		
		LeanTween.value(m_labelsScore[i].gameObject, onUpdate, 0f, 1f, duration * 0.25f).setDelay(duration * 0.75f).setEase(LeanTweenType.linear);
	}



	/// <summary>
	/// Continues the tutorial only when ShowButtonContinue(true) set the flag; it then hides the
	/// button and mask and moves the game to the player step.
	/// </summary>
	private void HandleTutorContinueClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if(m_isTapToTutorialContinue)
		{
			ShowButtonContinue(false);
			m_dfHighlightMask.Hide();
			CommonSpace.instance.gameController.state = GameState.TUTOR_PLAYER_STEP;
		}
	}
	
	public void ShowButtonContinue(bool show)
	{
		m_dfPanelTutorText.ShowButtonContinue(show);
		// The flag tracks the button so that a click on the mask panel continues only while the
		// button is offered.
		m_isTapToTutorialContinue = show;
	}

	public void HideTutorialText()
	{
		m_dfPanelTutorText.HideTutorialText();
	}

	public void SetTutorialText(string text)
	{
		m_dfPanelTutorText.SetTutorialText(text);
	}

	public void InitAvatarWizard(bool show)
	{
		m_dfPanelTutorText.InitAvatarWizard(show);		
	}

	public void UpdateWizardAvatarPosition(bool isTopPos)
	{
		// The panel position is updated before the wizard avatar, so the avatar follows the new
		// panel placement.
		m_dfPanelTutorText.UpdatePanelPosition(isTopPos);
		m_dfPanelTutorText.UpdateWizardAvatarPosition();
	}

	/// <summary>
	/// Does nothing when no effect prefab is assigned.
	/// </summary>
	public void NoPathEffect(Vector2 viewportPos)
	{
		if(noPathEffectPrefab != null)
		{
			dfControl effect = m_panel.AddPrefab(noPathEffectPrefab);

			dfSprite sprite = effect.Find<dfSprite>("SpriteNoPath");
			sprite.Show();

			Camera camera 		= m_panel.GUIManager.RenderCamera;
			effect.transform.position   	= camera.ViewportToWorldPoint(viewportPos);
			// Starts at half the prefab scale and grows back to full scale over 1.5 seconds while
			// fading out, then removes and destroys itself.
			effect.transform.localScale = effect.transform.localScale * 0.5f;

			float duration = 1.5f;
			LeanTween.value(effect.gameObject, Helper.DFUpdateOpacity, 1, 0f, duration)
				.setOnUpdateParam(effect)
					.setOnComplete(x => 
				               {
					effect.Parent.RemoveControl(effect);
					GameObject.Destroy(effect.gameObject);	
				} );

			LeanTween.scale(effect.gameObject, effect.transform.localScale * 2f, duration).setEase(LeanTweenType.easeOutExpo);
		}
	}

	/// <summary>
	/// Same effect as NoPathEffect using the same prefab, but shows the no-move sprite instead.
	/// </summary>
	public void NoMoveEffect(Vector2 viewportPos)
	{
		if(noPathEffectPrefab != null)
		{
			dfControl effect = m_panel.AddPrefab(noPathEffectPrefab);
			
			dfSprite sprite = effect.Find<dfSprite>("SpriteNoMove");
			sprite.Show();
			
			Camera camera 		= m_panel.GUIManager.RenderCamera;
			effect.transform.position   	= camera.ViewportToWorldPoint(viewportPos);
			effect.transform.localScale = effect.transform.localScale * 0.5f;
			
			float duration = 1.5f;
			LeanTween.value(effect.gameObject, Helper.DFUpdateOpacity, 1, 0f, duration)
				.setOnUpdateParam(effect)
					.setOnComplete(x => 
				               {
					effect.Parent.RemoveControl(effect);
					GameObject.Destroy(effect.gameObject);	
				} );
			
			LeanTween.scale(effect.gameObject, effect.transform.localScale * 2f, duration).setEase(LeanTweenType.easeOutExpo);
		}	
	}

	public void FlyShield(Vector3 viewportFrom, int number, bool showChain)
	{			
		if(flyingShieldPrefab != null)
		{
			dfControl flyingShield = m_panel.AddPrefab(flyingShieldPrefab);
			
			dfLabel label = flyingShield.Find<dfLabel>(FlyShieldLabel);
			label.Text = "+" + number;

			dfSprite spriteChain = flyingShield.Find<dfSprite>(FlyShieldSpriteChain);			
			// The chain sprite is always hidden here; showChain is not read.
			spriteChain.IsVisible = false;

			flyingShield.BringToFront();

			Vector2 renderArea 	= flyingShield.GUIManager.GetScreenSize();
			// x = left
			float x 			= renderArea.x * viewportFrom.x - flyingShield.Width * 0.5f;
			// -y = bottom
			float y 			= renderArea.y * (1 - viewportFrom.y) - flyingShield.Height * 0.5f;			
			flyingShield.RelativePosition = new Vector2(x, y);

			float finalX		= m_panelShield.RelativePosition.x; 
			float finalY		= m_panelShield.RelativePosition.y;
			
			float duration 		= 1f;
			// Moves in a straight line to the shield panel's top-left over one second, then
			// removes and destroys the copy.
			LeanTween.value(flyingShield.gameObject, value => flyingShield.RelativePosition = value, 
							flyingShield.RelativePosition, new Vector3(finalX, finalY), duration)
							.setEase(LeanTweenType.linear)
							.setOnComplete(x => 
							   {
										m_panel.RemoveControl(flyingShield);
										GameObject.Destroy(flyingShield.gameObject);
							} );

			// Scale doubles during the first 0.4 seconds, then shrinks over 0.6 seconds to match
			// the shield panel's height.
			float t = duration * 0.4f;
			float t2 = duration - t;
			Vector3 maxScale = flyingShield.transform.localScale*2;
			Vector3 destScale = flyingShield.transform.localScale / flyingShield.Size.y * m_panelShield.Size.y;
			LeanTween.scale(flyingShield.gameObject, maxScale, t).setEase(LeanTweenType.easeOutCirc);
			LeanTween.scale(flyingShield.gameObject, destScale, t2)
				.setDelay(t)
					.setEase(LeanTweenType.easeInCirc);
			// Opacity drops from 0.9 to 0 over the whole flight, mostly near the end because of
			// the expo ease.
			LeanTween.value(flyingShield.gameObject, UpdateOpacity, 0.9f, 0f, duration)
				.setEase(LeanTweenType.easeInExpo)
					.setOnUpdateParam(flyingShield);			
		}
	}

	public void FlyScore(Vector3 viewportFrom, Vector3 viewportTo, int score)
	{
		if(flyingScorePrefab != null)
		{			
			dfControl flyingScore 	= m_panel.AddPrefab(flyingScorePrefab);

			// The prefab's root control must be a dfLabel, since its text is set through this
			// cast.
			dfLabel label = flyingScore as dfLabel;
			label.Text = "+" + score;

			Camera camera 		= (Camera)flyingScore.GUIManager.RenderCamera;
			Vector3 from 		= camera.ViewportToWorldPoint(viewportFrom);
			from.z 				= flyingScore.transform.position.z;
			flyingScore.transform.position   	= from;
			
			Vector3 to 			= camera.ViewportToWorldPoint(viewportTo);
			to.z 				= from.z;
			// The target takes the start x, so the score rises or falls straight up or down, only
			// toward viewportTo's height.
			to.x 				= from.x;

			float duration 		= 1.5f;
			float refreshing	= 0.3f;
			float durationDim 	= duration - refreshing;
			LeanTween.move(flyingScore.gameObject, to, duration).setEase(LeanTweenType.easeInQuad).setOnComplete(x => 
				{					
					flyingScore.Parent.RemoveControl(flyingScore);
					GameObject.Destroy(flyingScore.gameObject);
				} );

			// Grows from zero to three quarters of the prefab scale in 0.3 seconds, then shrinks
			// back to zero over the remaining 1.2 seconds, with opacity following the same two
			// steps.
			Vector3 maxScale = flyingScore.transform.localScale * 0.75f;
			flyingScore.transform.localScale = Vector3.zero;

			LeanTween.scale(flyingScore.gameObject, maxScale, refreshing).setEase(LeanTweenType.easeOutSine);
			LeanTween.scale(flyingScore.gameObject, Vector3.zero, durationDim).setDelay(refreshing).setEase(LeanTweenType.easeInSine);			

			flyingScore.Opacity = 0f;

			LeanTween.value(flyingScore.gameObject, Helper.DFUpdateOpacity, 0f, 1f, refreshing)					
				.setOnUpdateParam(flyingScore);
			LeanTween.value(flyingScore.gameObject, Helper.DFUpdateOpacity, 1f, 0f, durationDim).setDelay(refreshing).setEase(LeanTweenType.easeInExpo)
				.setOnUpdateParam(flyingScore);
		}
	}

	public void ShowFigureIndicator(bool show)
	{		
		if(show)
		{
			// The indicator is created once on first show and then reused; hiding only hides it.
			if(m_dfFigureView == null)
			{				
				m_dfFigureView = CreateFigureView(FIGURE_CELL_SIZE);

				Vector3 position = GetFigureViewCenterPosFromRight();
				UpdateFigureViewPosition(m_dfFigureView, position.x, position.y);

				m_dfFigureView.GetComponent<DFFigureView>().EffectShake();
			}

			m_dfFigureView.Show();
		} else
		{
			HideFigureView(m_dfFigureView);
		}
	}

	public void UpdateFigureViewMatrix(FMatrix matrix)
	{
		// Matrix updates are ignored while the indicator is missing or hidden; it is repositioned
		// because a new matrix can change its size.
		if(m_dfFigureView != null && m_dfFigureView.IsVisible)
		{
			m_dfFigureView.GetComponent<DFFigureView>().SetMatrix(matrix);

			Vector3 position = GetFigureViewCenterPosFromRight();
			UpdateFigureViewPosition(m_dfFigureView, position.x, position.y);
		}		
	}
	
	/// <summary>
	/// Returns the center as distance from the right edge and from the top, placed 70 units above
	/// the first score label. Example: viewport point (0.8, 0.9) on a 640 by 960 panel gives 128
	/// from the right and 26 from the top.
	/// </summary>
	private Vector3 GetFigureViewCenterPosFromRight()
	{		
		Vector3 position = Vector3.zero;
		if(m_scoreViewportPoints != null && m_scoreViewportPoints.Length > 0)
		{
			position   = m_scoreViewportPoints[0];
			position.x = m_panel.Width * (1 - position.x);
			position.y = m_panel.Height * (1 - position.y) - 70f;
		} else
		{
			// Without score labels, fixed offsets from the top-right corner are used.
			position = new Vector3(FIGURE_VIEW_CENTER_FROM_RIGHT, FIGURE_VIEW_CENTER_FROM_TOP, 0);
		}

		return position;
	}

	private dfPanel CreateFigureView(float cellSize)
	{		
		dfPanel view = (dfPanel)m_panel.AddPrefab(figureViewPrefab);
		view.GetComponent<DFFigureView>().SetCellSize(cellSize);		
		// Placed just below the highlight mask in draw order so the tutorial mask covers the
		// indicator.
		view.ZOrder = m_panel.Find<dfPanel>(PanelMask).ZOrder - 1;
		
		return view;
	}

	private void HideFigureView(dfControl view)
	{		
		if(view != null)
		{
			view.Hide();
		}
	}

	private void UpdateFigureViewPosition(dfControl view, float centerFromRight, float centerFromTop)
	{
		// Turns a center given from the right and top into the top-left position. Example: panel
		// width 640, center 128 from the right and view width 80 give x = 472.
		float x = m_panel.Width - centerFromRight - view.Width * 0.5f;
		float y = centerFromTop - view.Height * 0.5f;

		view.RelativePosition = new Vector2(x, y);
	}

	/// <summary>
	/// Reads the indicator's position and width, so ShowFigureIndicator(true) must have created it
	/// first.
	/// </summary>
	public void ShowNewFigure(FMatrix matrix)
	{
		dfPanel view = (dfPanel)m_panel.AddPrefab(figureViewPrefab);		
		view.Opacity = 0;
		view.GetComponent<DFFigureView>().SetCellSize(NEW_FIGURE_CELL_SIZE);
		view.GetComponent<DFFigureView>().SetMatrix(matrix);		
		view.RelativePosition = new Vector2((m_panel.Width - view.Width) * 0.5f, 
			(m_panel.Height - view.Height) * 0.5f - 70f);

		// Timeline: hidden for 1 second, fades in over 0.2 seconds, then over 1 second flies to
		// the indicator, shrinks and fades out before being destroyed.
		float delay 	= 1.0f;
		float fadeIn 	= 0.2f;
		float animation = 1.0f;

		LeanTween.value(view.gameObject, Helper.DFUpdateOpacity, 0f, 1f, fadeIn).setDelay(delay).setOnUpdateParam(view);
		LeanTween.value(view.gameObject, Helper.DFUpdateOpacity, 1f, 0f, animation).setDelay(fadeIn + delay)
			.setOnUpdateParam(view).setEase(LeanTweenType.easeInExpo).setOnComplete(x => 
			       {
									view.Parent.RemoveControl(view);
									GameObject.Destroy(view.gameObject);
			       });

		LeanTween.move(view.gameObject, m_dfFigureView.transform.position, animation).setDelay(fadeIn + delay).setEase(LeanTweenType.easeInExpo);
		
		// Target scale is half the width ratio; for example an 80-wide indicator and a 400-wide
		// view give 0.1.
		Vector3 destScale = new Vector3(m_dfFigureView.Width/view.Width*0.5f, m_dfFigureView.Width/view.Width*0.5f, 1f); 
		LeanTween.scale(view.gameObject, destScale, animation).setDelay(fadeIn + delay).setEase(LeanTweenType.easeInExpo);
		
	}

	public DFPanelMask highlightMask
	{
		get
		{
			return m_dfHighlightMask;
		}
	}

	public Vector2 GetViewportPosFor(GameInfoElement element)
	{		 
		switch(element)
		{
			case GameInfoElement.GUIShield:
			// Shield and moves positions are computed live; the target uses the score point cached
			// at Start.
			return m_labelShield.GUIManager.RenderCamera.WorldToViewportPoint(
				m_labelShield.transform.position);
			case GameInfoElement.GUIMoves:
			return m_labelAttempts.GUIManager.RenderCamera.WorldToViewportPoint(m_labelAttempts.transform.position);			
			case GameInfoElement.GUITarget:
			return m_scoreViewportPoints[0];
			case GameInfoElement.AllInventory:
			// Horizontal center, at a point 51 units below the inventory panel's top, flipped into
			// viewport y.
			return new Vector2(0.5f, 1f - (m_panelInventory.RelativePosition.y + 51f) 					
				/ m_panelInventory.GUIManager.GetScreenSize().y);
			default:
			break;
		}

		// Any element not handled above gives the viewport origin.
		return Vector2.zero;
	}

	public Vector2 GetSelectedInventoryViewportPos()
	{
		return m_inventory.GetSelectedInventoryViewportPos();
	}

	public void ScrollTo(InventoryType bonus)
	{
		m_inventory.ScrollTo(bonus);
	}

	public Vector3 GetInventoryViewportPos(InventoryType bonus)
	{
		return m_inventory.GetViewportPos(bonus);
	}
}
