/*
 * Runs the level-lost dialog. When its panel becomes visible, it pushes itself as modal, drops in
 * with a bounce, and fills the level label, the loss reason, a randomly chosen item offer and the
 * target list from gameController. Its buttons lead to buying moves plus items to continue,
 * restarting, the editor, or giving up. Giving up cross-fades to a retry window, whose Retry
 * restarts the board while lives remain and otherwise opens the shared buy dialog for lives. Most
 * handlers return early while m_isClosing is set or the fader is in a transition, so clicks during
 * the 0.5 s fade-out or a screen change are ignored.
 */
using UnityEngine;

public class DFPanelLoose : MonoBehaviour {

	/// <summary>
	/// Texts written to m_labelReason by ShowLooseReason; any other LooseReason shows an empty
	/// string.
	/// </summary>
	private const string REASON_NO_MOVES = "OUT OF MOVES";
	private const string REASON_NO_SPACE = "OUT OF SPACE";

	/// <summary>
	/// Passed to OnContinueAfterLost after a successful purchase; INVENTORY_UNITS_TO_BUY is also
	/// the count handed to the lives dialog.
	/// </summary>
	private const int MOVES_TO_BUY = 10;
	private const int INVENTORY_UNITS_TO_BUY = 3;

	/// <summary>
	/// Child control names looked up with Find in InitControls, so they must match the names in the
	/// UI hierarchy; LabelName is searched in both windows.
	/// </summary>
	private const string WindowLoose = "WindowLoose";
	private const string WindowRetry = "WindowRetry";

	private const string PanelTargets = "PanelTargets";
	private const string PanelBuy = "PanelBuy";
	private const string LabelName = "LabelName";
	private const string LabelReason = "LabelReason";

	private const string ButtonEdit = "ButtonEdit";
	private const string ButtonMap = "ButtonMap";
	private const string ButtonGiveUp = "ButtonGiveUp";
	private const string ButtonRestart = "ButtonRestart";

	private const string ButtonBuy = "ButtonBuy";
	private const string SpriteInventoryAdd = "SpriteInventoryAdd";
	private const string SpriteGlow1 = "SpriteGlow1";
	private const string SpriteGlow2 = "SpriteGlow2";

	private const string ButtonRetry = "ButtonRetry";
	private const string ButtonCloseRetry = "ButtonClose";

	private dfPanel m_panel;

	private dfPanel m_windowLoose;
	private dfPanel m_windowRetry;

	private dfLabel m_labelName;
	private dfLabel m_labelReason;

	private dfPanel m_panelTargets;
	private DFPanelTargets m_targets;

	private dfPanel m_panelBuy;

	private dfButton m_buttonMap;
	private dfButton m_buttonGiveUp;
	private dfButton m_buttonRestart;
	private dfButton m_buttonEdit;

	private dfButton m_buttonBuy;
	private dfSprite m_spriteInventoryAdd;
	private dfSprite m_spriteLight1;
	private dfSprite m_spriteLight2;

	private dfLabel m_labelRetryName;

	private dfButton m_buttonRetry;
	private dfButton m_buttonCloseRetry;

	/// <summary>
	/// Set when Hide starts its fade and cleared in the fade's completion callback, so Hide, the
	/// click handlers and GoToMap are no-ops while set.
	/// </summary>
	private bool m_isClosing;

	/// <summary>
	/// Picked again on every show by ShowInventoryToBuy and read later by Buy and by the analytics
	/// call.
	/// </summary>
	private InventoryType m_inventoryToBuy;

	private bool m_isInitialized;

	/// <summary>
	/// Layout position captured once in InitControls; DropIn moves the panel off-screen and tweens
	/// it back to this point, so it must be read before the first drop.
	/// </summary>
	private Vector2 m_startPosition;

    // Use this for initialization
	void Start () {
		// Child controls are resolved here, before the handler is attached: InitControls hides the
		// panel, which on the first real show would hide the dialog and subscribe its buttons twice.
		m_panel = GetComponent<dfPanel>();
		InitControls();
		m_panel.IsVisibleChanged += new PropertyChangedEventHandler <bool> (HandleIsVisibleChanged);
	}

	private void InitControls(){
		// The flag makes repeated calls no-ops, so controls are resolved and click handlers
		// subscribed only once per component.
		if (!m_isInitialized) {
			m_panel = GetComponent<dfPanel>();

			m_windowLoose = m_panel.Find<dfPanel> (WindowLoose);
			m_panelTargets = m_windowLoose.Find<dfPanel> (PanelTargets);
			m_targets = m_panelTargets.GetComponent<DFPanelTargets>();
			m_panelBuy = m_windowLoose.Find<dfPanel> (PanelBuy);
			m_labelName = m_windowLoose.Find<dfLabel> (LabelName);
			m_labelReason = m_windowLoose.Find<dfLabel> (LabelReason);
			m_buttonMap = m_windowLoose.Find<dfButton> (ButtonMap);
			m_buttonGiveUp = m_windowLoose.Find<dfButton> (ButtonGiveUp);
			m_buttonRestart = m_windowLoose.Find<dfButton> (ButtonRestart);
			m_buttonEdit = m_windowLoose.Find<dfButton> (ButtonEdit);
			
			m_buttonBuy = m_panelBuy.Find<dfButton> (ButtonBuy);
			m_spriteInventoryAdd = m_panelBuy.Find<dfSprite> (SpriteInventoryAdd);
			m_spriteLight1 = m_panelBuy.Find<dfSprite>(SpriteGlow1);
			m_spriteLight2 = m_panelBuy.Find<dfSprite>(SpriteGlow2);
			
			m_windowRetry = m_panel.Find<dfPanel> (WindowRetry);
			m_labelRetryName = m_windowRetry.Find<dfLabel> (LabelName);
			m_buttonRetry = m_windowRetry.Find<dfButton> (ButtonRetry);
			m_buttonCloseRetry = m_windowRetry.Find<dfButton> (ButtonCloseRetry);
			
			// The dialog starts hidden; Restart and Edit stay hidden until ShowHideButtons decides
			// on each show, and the map button is disabled.
			m_panel.IsVisible = false;
			m_buttonEdit.IsVisible = false;
			m_buttonRestart.IsVisible = false;
			m_buttonMap.Disable();

			m_buttonGiveUp.Click += new MouseEventHandler (OnGiveUpClick);
			m_buttonEdit.Click += new MouseEventHandler (EditHandleClick);
			m_buttonRestart.Click += new MouseEventHandler (RestartHandleClick);
			m_buttonBuy.Click += new MouseEventHandler (BuyHandleClick);
			
			m_buttonCloseRetry.Click += new MouseEventHandler (OnCloseRetryClick);
			m_buttonRetry.Click += new MouseEventHandler (OnRetryClick);
			
			m_startPosition = m_panel.RelativePosition;
			
			m_isInitialized = true;
		}
	}

    private void HandleIsVisibleChanged(dfControl control, bool value)
    {
		// Idempotent because of m_isInitialized, so calling it here costs nothing once Start has
		// run.
		InitControls();

        if (value)
		{
			MenuController.instance.HideDialogs();
            dfGUIManager.PushModal(m_panel);
			
			// Forcing the retry window hidden means each new show opens on the loss window, even
			// if the dialog was last closed from the retry window.
			m_windowRetry.Hide();
			m_windowLoose.Show();
			
			DropIn();
			
            Init(CommonSpace.instance.gameController.boardData, CommonSpace.instance.gameController.isTutorial);
			
			// Glow rotation runs only while the panel is visible: started here and stopped in the
			// hide branch below.
			Helper.DFRotateLight(m_spriteLight1, true);
			Helper.DFRotateLight(m_spriteLight2, true);
        }
		else
		{
			Helper.DFRotateLight(m_spriteLight1, false);
			Helper.DFRotateLight(m_spriteLight2, false);
		}
    }

    private void Init(BoardData bd, bool isTutorial)
    {
		ShowLevelName(bd);
        ShowLooseReason();
        ShowInventoryToBuy();
		
		ShowHideButtons();
		
		// Clearing first keeps targets from a previous show from stacking with the new ones.
		m_targets.ClearTargets();
		m_targets.ShowTargets (bd, CommonSpace.instance.gameController.GetScoreValues(), true);
    }

	public void HideAvatars(){
		m_targets.HideAvatars();
	}
	
	public void ShowAvatars(){
		m_targets.ShowAvatars();
	}

	
	private void ShowHideButtons(){
		// Restart is offered only in the full version; Edit follows allowEdit of the game data for
		// the map or non-map game.
		m_buttonRestart.IsVisible = Settings.isFullVersion;
		m_buttonEdit.IsVisible = Settings.instance.GetGameData(CommonSpace.instance.gameController.isMapGame).allowEdit;
	}

    void ShowLevelName(BoardData bd)
	{
		int num = CommonSpace.instance.gameController.levelNum;
		// For levelNum 12 both the loss and retry labels read "LEVEL 12".
		string s = string.Format("LEVEL {0}", num);
		
		m_labelName.Text = s;
		m_labelRetryName.Text = s;
	}
 
	void ShowLooseReason()
	{
        LooseReason reason = CommonSpace.instance.gameController.looseReason;
		string s = null;
		
		switch (reason) {
			case LooseReason.NoMoves:
				s = REASON_NO_MOVES;
				break;
			case LooseReason.NoSpace:
				s = REASON_NO_SPACE;
				break;
			default:
				s = string.Empty;
				break;
		}
		
		m_labelReason.Text = s;
	}

    void ShowInventoryToBuy()
	{
		// The offer is re-rolled on each show, so two losses in a row can offer different items.
		m_inventoryToBuy = GetInventoryType();
		m_spriteInventoryAdd.SpriteName = ShopEvents.GetSpriteName(m_inventoryToBuy, false);
	}
 
	private void GiveUp()
	{
		if (m_isClosing){
			return;
		}
		
        // Reports the give-up to the game controller before switching to the retry window.
        CommonSpace.instance.gameController.OnPlayerGaveUp();
		ShowRetry(true);
	}

	private void OnGiveUpClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		GiveUp();
	}

	// CLOSE: close retry page and go to map
	private void OnCloseRetryClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		GoToMap ();
	}

	//RETRY
	private void OnRetryClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing){
			return;
		}
		
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		// The dialog starts hiding before the branch; with at least one life the board restarts,
		// otherwise the lives purchase dialog opens.
		Hide ();
		
		if (CanRetry ()){
			RestartBoard();
		}
		else{
			ShowBuyLivesDialog();
		}
	}

	private bool CanRetry()	{
		return CommonSpace.instance.livesSystem.lives > 0;
	}

	private void ShowBuyLivesDialog(){
		ShowRetry(false);
		// Opens the shared DFBuy dialog, with OnBuyLives as the callback that receives the
		// outcome.
		DFBuy dfBuy = MenuController.instance.dfBuy.GetComponent<DFBuy>();
		dfBuy.SetBuyType(true, true, false, InventoryType.Bomb, INVENTORY_UNITS_TO_BUY, OnBuyLives);
		dfBuy.Show ();
	}

	/// <summary>
	/// Lives are checked again after the purchase attempt: with success and count 3, three lives
	/// are added and the board restarts; a failed purchase with zero lives sends the player to the
	/// map.
	/// </summary>
	private void OnBuyLives(bool success, int count){
		
		if (success){
			CommonSpace.instance.livesSystem.AddBoughtLife(count);
		}
		
		if (CanRetry()){
			RestartBoard();
		}
		else{
			GoToMap ();
		}
	}

	private void ShowRetry(bool show)
	{
		// Does nothing during a fader transition. Showing cross-fades from the loss window over
		// 0.3 s, only if the retry window is not already up, hiding avatars first; passing false
		// just hides the retry window.
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		if (show){
			if (!m_windowRetry.IsVisible){
				m_targets.HideAvatars();
				Helper.DFCrossFade(m_windowLoose, m_windowRetry, 0.3f);
			}
		}
		else if (m_windowRetry.IsVisible){
			m_windowRetry.Hide();
		}     
	}
 
	// map
	private void MapHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		ShowRetry(true);
	}
 
	private void RestartHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing){
			return;
		}
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
        // Restart counts as giving up for the game controller before the saved game is deleted and
        // the board restarts.
        CommonSpace.instance.gameController.OnPlayerGaveUp();
        Hide();
		RestartBoard();
	}
 
	// editor
	private void EditHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing){
			return;
		}
        Hide();
		GoToEditor();
	}
 
	// buy
	private void BuyHandleClick (dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (m_isClosing){
			return;
		}
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		m_targets.HideAvatars();
		Buy();
	}

	private void Buy(){
		
		// In the full version the purchase completes at once; otherwise Buy.Execute reports the
		// result to OnBuyComplete.
		if(Settings.isFullVersion){
			OnBuyComplete(true);
		}
		else{
			Buy buy = new Buy();
            buy.Execute(false, m_inventoryToBuy, true, OnBuyComplete);
		}
	}

	private void OnBuyComplete(bool success){
		if(success){
			OnBuySuccessfull();
		}
		else{
			// On failure, the avatars hidden by BuyHandleClick are shown again and the dialog
			// stays open.
			m_targets.ShowAvatars();
		}
	}

	private void OnBuySuccessfull(){
		Hide();
		
		// The purchase is reported to analytics only in the player version; the game then
		// continues with MOVES_TO_BUY extra moves and INVENTORY_UNITS_TO_BUY units of the offered
		// item.
		if (Settings.isPlayerVersion){
			CommonSpace.instance.backOffice.GameAnalytics(GameState.BUY_MOVES, Settings.instance.mapGameData.levelNum, (int)m_inventoryToBuy, 0, 0, false, CommonSpace.instance.gameController.isTrueTutorial);
		}
		
        CommonSpace.instance.gameController.OnContinueAfterLost(MOVES_TO_BUY, m_inventoryToBuy, INVENTORY_UNITS_TO_BUY);
	}
	
		/// <summary>
		/// Random.Range with int bounds excludes the upper bound, so NoMoves picks index 0..6 from
		/// the seven items and NoSpace picks 0..1 from Bomb and Lightning; any other reason falls
		/// back to Bomb.
		/// </summary>
		private InventoryType GetInventoryType(){
            LooseReason reason = CommonSpace.instance.gameController.looseReason;
			InventoryType inventoryType = InventoryType.Bomb;

			switch (reason) {
				case LooseReason.NoMoves:
					InventoryType[] arrType = new InventoryType[]{
						InventoryType.Bomb, InventoryType.Lightning, InventoryType.Hammer, 
						InventoryType.SuperBrush, InventoryType.Reducer, InventoryType.Teleport, InventoryType.Swap
					};
					
					inventoryType =arrType[Random.Range(0, arrType.Length)];
					break;
				case LooseReason.NoSpace:
					InventoryType[] arrType2 = new InventoryType[]{
						InventoryType.Bomb, InventoryType.Lightning
					};
					
					inventoryType =arrType2[Random.Range(0, arrType2.Length)];	
					break;
				default:
					break;
			}

			return inventoryType;
		}
 
 
 
		private void FadeIn()
	{
		LeanTween.value(this.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.5f).setOnUpdateParam (m_panel);
	}
 
	/// <summary>
	/// Places the panel at y = -Height, fully above the top edge, then bounces it down to
	/// m_startPosition over 1 s. Avatars follow the panel during the drop, and the flag is cleared
	/// at 1.1 s so it outlasts the tween's final frame.
	/// </summary>
	private void DropIn()
	{
		m_targets.isAvatarsFollowPanel = true;
		
		Vector2 startPos = new Vector2(m_startPosition.x, -m_panel.Height);
		
		m_panel.RelativePosition = startPos;
		m_panel.Opacity = 1.0f;
		
		float time = 1.0f;
		
		LeanTween.value(this.gameObject, UpdatePosition, startPos, m_startPosition, time).setEase(LeanTweenType.easeOutBounce);
		
		LeanTween.delayedCall(time * 1.1f, x => {
			m_targets.isAvatarsFollowPanel = false;
		});
	}
 
	/// <summary>
	/// The tween delivers a Vector3; assigning it to the Vector2 position drops z.
	/// </summary>
	private void UpdatePosition (Vector3 pos)
	{
		m_panel.RelativePosition = pos;
	}
 
    //hide panel
	public void Hide()
    {
        // Ignores repeated calls during the fade and calls while already hidden, so the modal is
        // popped at most once per show.
        if (m_isClosing || !m_panel.IsVisible){
            return;
        }
 
		m_targets.ClearTargets();
		
		CommonSpace.instance.gameController.gameEvents.ShowDialogBg (false);
		CommonSpace.instance.audioSound.Click();
 
        m_isClosing = true;
 
        // Cancels the tweens on this object, including a DropIn still bouncing, so they do not
        // fight the opacity fade.
        LeanTween.cancel(this.gameObject);
 
        LeanTween.value(
            this.gameObject,
            Helper.DFUpdateOpacity,
            1.0f, 0.0f,
            0.5f
        )
        .setOnUpdateParam (m_panel)
        .setOnComplete(
            x => {
                // Setting IsVisible false raises HandleIsVisibleChanged with false, which stops
                // the glow rotation; PopModal balances the PushModal done on show.
                m_panel.IsVisible = false;
                dfGUIManager.PopModal();
                m_isClosing = false;
            }
        );
    }
 
	private void RestartBoard(){
		// Deleting the saved game before setting START makes the board start fresh.
		CommonSpace.instance.gameController.DeleteSavedGame();
		CommonSpace.instance.gameController.state = GameState.START;
	}
 
	private void GoToEditor()
	{
		MenuController.instance.ShowEditor (true);
	}
	
	public void GoToMap(){
		if (m_isClosing){
			return;
		}
		if (MenuController.instance.fader.isTransition){
			return;
		}
		
		// Hides the dialog and avatars, then fades the screen out and calls ShowMapOrLevelsMenu
		// when the fade ends.
		Hide();
		m_targets.HideAvatars();
		
		MenuController.instance.fader.FadeOut (CommonSpace.instance.gameController.ShowMapOrLevelsMenu);
	}
 
	#region escape key
 
	public void OnKeyEscape(){
		// Escape acts only while the loss window is hidden, taking the player to the map.
		if (m_windowLoose.IsVisible){
		}
		else{
			GoToMap();
		}
	}
	#endregion
}
