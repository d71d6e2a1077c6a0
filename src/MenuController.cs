/*
 * A Unity component that switches the game between screens by turning on one scene container and
 * one UI panel at a time. It sends the Escape key to the topmost visible dialog, or else to the
 * current screen's handler, and moves the music from the intro track to the game track. Awake
 * caches the tagged containers and the UI panels found by path, and hides the dialogs. Start then
 * runs one-time setup and opens the map. Every public Show method goes through ShowScreen, which
 * commits the backup when leaving the game or shop screen and records which container is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MenuController : MonoBehaviour {
	/// <summary>
	/// None is the value m_screen holds before the first ShowScreen call; Quit passes it to
	/// deactivate every container and screen panel.
	/// </summary>
	public enum screen
	{
		None,
		MainMenu,
		LevelMenu,
		Map,
		Game,
		Shop,
		GameEditor

	}
	/// <summary>
	/// Seconds after Start at which Update moves the music from Intro to Game, provided it is still
	/// Intro by then.
	/// </summary>
	public const float MUSIC_INTRO_DURATION_SEC = 10.0f;
		
	/// <summary>
	/// Filled lazily by the instance getter, which looks up the object tagged MenuController
	/// whenever this field compares equal to null.
	/// </summary>
	private static MenuController		m_instance = null;
	private screen						m_screen;

	private MusicManager					m_musicManager;			
	
	private GameObject					m_mainLight;		
	private GameObject					m_mainMenuContainer;
	private GameObject					m_levelMenuContainer;
	private GameObject					m_mapContainer;
	private GameObject					m_gameContainer;
	private GameObject					m_shopContainer;
	private GameObject					m_editorContainer;

	/// <summary>
	/// The first active container found by UpdateCurrentScreenContainer, or null when the screen is
	/// None.
	/// </summary>
	private GameObject					m_currentScreenContainer;
	
	private dfControl					m_dfMainMenu;
	private dfControl					m_dfLevelsMenu;
	private dfControl					m_dfShop;
	private dfControl					m_dfMapMenu;
	private dfControl					m_dfGame;

	/// <summary>
	/// Dialog panels that overlay a screen; Awake hides them, and Update, IsDialogOnScreen and
	/// HideDialogs check their visibility.
	/// </summary>
	private dfControl					m_dfOptions;
	private dfControl					m_dfBuy;
	private dfControl					m_dfFriends;
	private dfControl					m_dfRegularGiftArrived;
	
	private dfControl					m_dfToolTip;
	
	private dfControl					m_dfPanelFader;
	private DFPanelFader				m_fader;

	private dfLabel						m_dfFPSLabel;
	private dfLabel						m_dfDebugLabel;

	private InAppOpenIAB                m_inApp;

	/// <summary>
	/// Absolute Time.time at which the intro ends; any value of zero or less means no switch is
	/// pending.
	/// </summary>
	private float						m_stopIntroTime = -1.0f;

	public static MenuController instance
	{
		get 
		{ 
			if (m_instance == null) 
			{
					m_instance = GameObject.FindWithTag("MenuController").GetComponent<MenuController>();
			} 
			return m_instance; 
		}	
	}

	/// <summary>
	/// Every lookup here goes by tag or by path under UI Root, so each named object must exist when
	/// the scene loads or the matching GetComponent call throws.
	/// </summary>
	void Awake()
	{	
		m_inApp = GetComponent<InAppOpenIAB>();

		m_mainLight = GameObject.FindWithTag("MainLight");

		m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();

		m_mainMenuContainer = GameObject.FindWithTag("MainMenuContainer");
		m_levelMenuContainer = GameObject.FindWithTag("LevelMenuContainer");
		m_gameContainer = GameObject.FindWithTag("GameContainer");
		m_shopContainer = GameObject.FindWithTag("ShopContainer");		
		m_editorContainer = GameObject.FindWithTag("EditorContainer");
		m_mapContainer = GameObject.FindWithTag("MapContainer");

        // CommonSpace is initialised in Awake, so its systems are ready when Start's Init uses
        // levelsRubySystem, regularGiftSystem and gameLog.
        CommonSpace.instance.Init();

		m_dfMainMenu = GameObject.Find("UI Root/MainMenu").GetComponent<dfControl>();
		m_dfLevelsMenu = GameObject.Find("UI Root/LevelsMenu").GetComponent<dfControl>();
		m_dfShop = GameObject.Find("UI Root/Shop").GetComponent<dfControl>();
		m_dfMapMenu = GameObject.Find("UI Root/MapMenu").GetComponent<dfControl>();
		m_dfGame = GameObject.Find("UI Root/Game").GetComponent<dfControl>();	

		// These panels are fetched as dfPanel but stored and exposed as dfControl.
		m_dfOptions = GameObject.Find("UI Root/Options").GetComponent<dfPanel>();
		m_dfBuy = GameObject.Find("UI Root/Buy").GetComponent<dfPanel>();
		m_dfFriends = GameObject.Find("UI Root/Friends").GetComponent<dfPanel>();
		m_dfRegularGiftArrived = GameObject.Find("UI Root/RegularGiftArrived").GetComponent<dfPanel>();

		m_dfToolTip = GameObject.Find("UI Root/ToolTip").GetComponent<dfPanel>();

		m_dfPanelFader = GameObject.Find("UI Root/PanelFader").GetComponent<dfPanel>();
		m_fader = m_dfPanelFader.GetComponent<DFPanelFader>();

		m_dfFPSLabel = GameObject.Find("UI Root/LabelFPS").GetComponent<dfLabel>();
		m_dfDebugLabel = GameObject.Find("UI Root/LabelDebug").GetComponent<dfLabel>();

		// Dialogs start hidden so that only the screen panels chosen by ShowScreen are visible;
		// the fader and labels are left as they are.
		m_dfOptions.Hide();
		m_dfBuy.Hide();
		m_dfFriends.Hide();
		m_dfToolTip.Hide();
		m_dfRegularGiftArrived.Hide();
	}
	
	// Use this for initialization
	void Start () 
	{
		// Init must run first, because it restores persisted options into Settings and CommonSpace
		// before the map is shown.
		Init();
		
		CommonSpace.instance.gameLog.Send();
		// For example, if Start runs at Time.time 2.0, Update switches the intro off at 12.0.
		m_stopIntroTime = Time.time + MUSIC_INTRO_DURATION_SEC;

		// Because m_stopIntroTime is now positive, ShowMap's MusicGameAfterIntro leaves an Intro
		// track playing and moves any other state to Game.
		ShowMap();

		m_inApp.ConsumeProducts();

		Backup.instance.DeleteUnusedKeys();

		UpdateDeferredTransactions();
	}		
	
	// Update is called once per frame
	void Update () 
	{
		// Escape does nothing while the fader is mid-transition. Otherwise only the first visible
		// dialog, in this fixed order, receives it: regular gift, tooltip, options, buy, friends.
		// Only when no dialog is visible does the current screen get it.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			if(m_fader.isTransition) return;

			if(m_dfRegularGiftArrived.IsVisible)
			{
				m_dfRegularGiftArrived.GetComponent<DFRegularGiftArrived>().OnKeyEscape();
			}
			else if(m_dfToolTip.IsVisible)
			{
				m_dfToolTip.GetComponent<DFToolTip>().OnKeyEscape();
			}
			else if(m_dfOptions.IsVisible)
			{
				m_dfOptions.GetComponent<DFOptions>().OnKeyEscape();
			}
			else if(m_dfBuy.IsVisible)
			{
				m_dfBuy.GetComponent<DFBuy>().OnKeyEscape();
			}
			else if(m_dfFriends.IsVisible)
			{
				m_dfFriends.GetComponent<DFFriends>().OnKeyEscape();
			}
			else
			{
				switch(m_screen)
				{
				case screen.Game:
					m_dfGame.GetComponent<DFGameEvents>().OnKeyEscape();
					break;
				case screen.Map:
					m_dfMapMenu.GetComponent<DFMapEvents>().OnKeyEscape();
					break;
				case screen.Shop:
					m_dfShop.GetComponent<ShopEvents>().OnKeyEscape();
					break;
				case screen.LevelMenu:
					m_dfLevelsMenu.GetComponent<DFLevelsMenuEvents>().OnKeyEscape();
					break;
				case screen.MainMenu:
					m_dfMainMenu.GetComponent<MainMenuEvents>().OnKeyEscape();
					break;
				// GameEditor and None have no Escape handler.
				default:
					break;
				}
			}
		}

		// The switch fires once: the deadline is reset to -1 first. The state is changed only if
		// it is still Intro, so a Win or Loose track chosen meanwhile is not overwritten.
		if(m_stopIntroTime > 0 && Time.time >= m_stopIntroTime)
		{
			m_stopIntroTime = -1.0f;

			if(m_musicManager.state == MusicState.Intro)
				m_musicManager.state = MusicState.Game;
		}		
	}
	
	/// <summary>
	/// For a version that is not the full one, a regDate still equal to DateTime.MinValue marks the
	/// first run. Today's date is then stored and the install is reported once, because later runs
	/// see a set date.
	/// </summary>
	private void Init()
	{   			
		if(!Settings.isFullVersion && Backup.instance.regDate == DateTime.MinValue)
		{
			Backup.instance.regDate = DateTime.Today;

			CommonSpace.instance.backOffice.GameAnaliticsInstall();
		}

        CommonSpace.instance.levelsRubySystem.Init();
        
        Settings.instance.isStrictFigures = Backup.instance.strictFigures;

		Settings.instance.isEarlyTutorialPath = Backup.instance.earlyTutorialPath;
		
		CommonSpace.instance.isSoundMuted = !Backup.instance.sound;
		
		UpdateFPSLabel();

		CommonSpace.instance.regularGiftSystem.Activate();
	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background, where the backup is
	/// committed; it calls with false on resume, where the current gift is reassigned.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			Backup.instance.Commit();	
		}
		else
		{
			CommonSpace.instance.regularGiftSystem.ProcessAssignActualGift();
		}
	}
	
	/// <summary>
	/// Moves the music to Game unless the intro window is still open and the intro is playing. For
	/// example, with m_stopIntroTime = 12 and state Intro nothing changes; once Update has reset
	/// the deadline to -1, the state becomes Game.
	/// </summary>
	private void MusicGameAfterIntro()
	{
		if(m_stopIntroTime <= 0 || m_musicManager.state != MusicState.Intro)
		{
			m_musicManager.state = MusicState.Game;
		}
	}
	
	public void ShowMainMenu()
	{
		MusicGameAfterIntro();
		ShowScreen(screen.MainMenu);
		
		Beep();
	}
	
	public void ShowLevelMenu(bool reloadAdditional)
	{
		MusicGameAfterIntro();
		ShowScreen(screen.LevelMenu);
		
		Beep();

		if(reloadAdditional)
		{
			ReloadAdditionalBoards();
		}
	}
	
	public void ShowMap()
	{
		// Frees assets no longer referenced before the map screen is built.
		Resources.UnloadUnusedAssets();
		
		MusicGameAfterIntro();
		ShowScreen(screen.Map);

		// Called after ShowScreen has activated the map container, so GetComponentInChildren can
		// find the MapController.
		m_mapContainer.GetComponentInChildren<MapController>().OnShowMap();
		m_dfMapMenu.GetComponentInChildren<DFPanelRubies>().Show(CommonSpace.instance.levelsRubySystem);

		Beep();		
	}
	
	/// <summary>
	/// A new game skips the commit and the Beep; returning to a game commits first and then beeps.
	/// </summary>
	public void ShowGame(bool startNew, bool isMapGame)
	{
		Resources.UnloadUnusedAssets();
		
		MusicGameAfterIntro();
		ShowScreen(screen.Game);

		if(startNew)
		{
			StartNewGame(isMapGame);
		}
		else
		{
			//To save on returnToGame possible shop current lesson state
			Backup.instance.Commit();

			ReturnToGame(isMapGame);
			Beep();
		}
	}
	
	public void ShowShop(bool isMapGame)
	{
		MusicGameAfterIntro();
		ShowScreen(screen.Shop);
		// The flag is set even when ShowScreen returned early because the shop was already
		// showing.
		m_dfShop.GetComponent<ShopEvents>().isMapGame = isMapGame;
		
		Beep();
	}
	
	public void ShowEditor(bool editCurrent)
	{
		MusicGameAfterIntro();
		ShowScreen(screen.GameEditor);
		
		Beep();
		
		if(editCurrent)
		{
			EditCurrentBoard();
		}
	}
	
	private void EditCurrentBoard()
	{
		GameObject.FindWithTag("EditorController").GetComponent<EditorController>().EditCurrentBoard();
	}
	
	private void StartNewGame(bool isMapGame)
	{		
		MusicGameAfterIntro();
			
		// The GameController is looked up by tag on each call and is not cached.
		GameController gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		
		gameController.isMapGame = isMapGame;
		
		//Important to set START state before OnBeforeStart
		gameController.state = GameState.START;	
		
		gameController.OnBeforeStart();
	}

	private void ReturnToGame(bool isMapGame)
	{
		MusicGameAfterIntro();

		GameController gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		gameController.isMapGame = isMapGame;

		// Settings is told about the return before the game controller handles it.
		Settings.instance.ReturnToGame(isMapGame);
		
		gameController.OnReturnToGame();	
	}

	private void ReloadAdditionalBoards()
	{
		m_dfLevelsMenu.GetComponent<DFLevelsMenuEvents>().ReloadEditableLevels();
	}
	
	/// <summary>
	/// Returns at once if the screen is unchanged, so OnHideMap and the commit are not repeated.
	/// The teardown of the old screen runs while m_screen still holds it. The main light is off
	/// only on the map. The editor gets a container but no UI panel here.
	/// </summary>
	public void ShowScreen(screen current)
	{
		if(m_screen == current)
		{
			return;
		}
		
		if(m_screen == screen.Map)
		{
			m_mapContainer.GetComponentInChildren<MapController>().OnHideMap();
		}
		
		if(m_screen == screen.Game || m_screen == screen.Shop)
		{
			Backup.instance.Commit();
		}

		m_mainLight.SetActive(current != screen.Map);
		
		m_screen = current;	
		
		m_mainMenuContainer.SetActive(m_screen == screen.MainMenu);
		m_levelMenuContainer.SetActive(m_screen == screen.LevelMenu);
		m_mapContainer.SetActive(m_screen == screen.Map);
		m_gameContainer.SetActive(m_screen == screen.Game);
		m_shopContainer.SetActive(m_screen == screen.Shop);
		m_editorContainer.SetActive(m_screen == screen.GameEditor);		
				
		m_dfMainMenu.IsVisible = m_screen == screen.MainMenu;
		m_dfLevelsMenu.IsVisible = m_screen == screen.LevelMenu;
		m_dfShop.IsVisible = m_screen == screen.Shop;
		m_dfMapMenu.IsVisible = m_screen == screen.Map;
		m_dfGame.IsVisible = m_screen == screen.Game;
		
		this.UpdateCurrentScreenContainer();
	}
	
	/// <summary>
	/// Containers are scanned in a fixed order and the first active one wins. After ShowScreen
	/// exactly one is active, except for None, which leaves the result null.
	/// </summary>
	private void UpdateCurrentScreenContainer()
	{
		m_currentScreenContainer = null;
		
		foreach(GameObject container in new GameObject[]{m_mainMenuContainer, m_levelMenuContainer, m_mapContainer, m_gameContainer, m_shopContainer, m_editorContainer})
		{
			if(container.activeSelf)
			{
				m_currentScreenContainer = container;
				break;
			}
		}
	}
	
	public GameObject currentScreenContainer { get { return m_currentScreenContainer; } }

    public InAppOpenIAB inApp { get { return m_inApp; } }
    
    public bool isGameScreen { get { return m_screen == screen.Game; } }
	
	public bool isMapScreen { get { return m_screen == screen.Map; } }

	public void Beep()
	{
		CommonSpace.instance.audioSound.Beep();
	}
	
	/// <summary>
	/// Switching to None first also commits when leaving the game or shop, and the explicit Commit
	/// then covers every other screen.
	/// </summary>
	public void Quit()
	{
		ShowScreen(screen.None);

		Backup.instance.Commit();
		
		Application.Quit();
	}
	
	public dfControl dfMainMenu { get { return m_dfMainMenu; } }
	
	public dfControl dfLevelsMenu { get { return m_dfLevelsMenu; } }
	
	public dfControl dfShop { get { return m_dfShop; } }
	
	public dfControl dfMapMenu { get { return m_dfMapMenu; } }
	
	public dfControl dfGame { get { return m_dfGame; } }
	
	public dfControl dfPanelFader { get { return m_dfPanelFader; } }
	
	public dfControl dfOptions { get { return m_dfOptions; } }
	
	public dfControl dfBuy { get { return m_dfBuy; } }
	
	public dfControl dfFriends { get { return m_dfFriends; } }
	
	public dfControl dfToolTip { get { return m_dfToolTip; } }
	
	public dfControl dfRegularGiftArrived { get { return m_dfRegularGiftArrived; } }
	
	public DFPanelFader fader { get { return m_fader; } }
	
	public dfLabel dfDebugLabel { get { return m_dfDebugLabel; } }

	/// <summary>
	/// True while the fader is in transition, while any dialog counted by IsDialogOnScreen is
	/// visible, or when the game panel itself refuses dialogs.
	/// </summary>
	public bool IsNotAllowDialog()
	{
		return m_fader.isTransition 
			|| this.IsDialogOnScreen() 
			|| m_dfGame.GetComponent<DFGameEvents>().IsNotAllowDialog();
	}
	
	/// <summary>
	/// The tooltip is not counted here, although HideDialogs and the Escape handling include it.
	/// </summary>
	public bool IsDialogOnScreen()
	{
		return m_dfBuy.IsVisible 
			|| m_dfOptions.IsVisible 
			|| m_dfFriends.IsVisible 
			|| m_dfRegularGiftArrived.IsVisible;
	}
	
	/// <summary>
	/// Each visible dialog is hidden through its own component's Hide method rather than by setting
	/// IsVisible directly.
	/// </summary>
	public void HideDialogs()
	{
		if(m_dfBuy.IsVisible) 
		{
			m_dfBuy.GetComponent<DFBuy>().Hide();
		}
		
		if(m_dfOptions.IsVisible) 
		{
			m_dfOptions.GetComponent<DFOptions>().Hide();
		}
		
		if(m_dfFriends.IsVisible) 
		{
			m_dfFriends.GetComponent<DFFriends>().Hide();
		}

		if(m_dfToolTip.IsVisible) 
		{
			m_dfToolTip.GetComponent<DFToolTip>().Hide();
		}
		
		if(m_dfRegularGiftArrived.IsVisible) 
		{
			m_dfRegularGiftArrived.GetComponent<DFRegularGiftArrived>().Hide();
		}	
	}

	/// <summary>
	/// The FPS and debug labels appear only in the full version; otherwise the DFFPSLabel component
	/// is also disabled.
	/// </summary>
	public void UpdateFPSLabel()
	{
		m_dfFPSLabel.IsVisible = Settings.isFullVersion;
		m_dfFPSLabel.GetComponent<DFFPSLabel>().enabled = Settings.isFullVersion;		
		m_dfDebugLabel.IsVisible = Settings.isFullVersion;
	}

	private void UpdateDeferredTransactions()
	{
	}

	/// <summary>
	/// The level number for analytics is read once, before the loop. It is set only in the player
	/// version, from the map model on the map screen or from the game controller on the game
	/// screen; in every other case it stays 0 and no analytics are sent. Invalid SKUs are skipped.
	/// Lives go to LivesSystem and everything else to the inventory.
	/// </summary>
	private void ApplySKUs(IEnumerable<string> skuList)
	{		
		int levelNumForAnalitics = 0;
		
		if(Settings.isPlayerVersion)
		{
			if(this.isMapScreen)
			{
				levelNumForAnalitics = CommonSpace.instance.mapModel.GetCurrentLevelNum();
			}
			else if(this.isGameScreen)
			{
				levelNumForAnalitics = CommonSpace.instance.gameController.levelNum;
			}		
		}
		
		foreach(string productSKU in skuList)
		{
			if(ProductSKU.IsValid(productSKU))
			{
				bool isLife = false;
				bool isLesson = false;
				// These defaults are overwritten by SKUToType's out parameters.
				InventoryType type = InventoryType.Bomb;
				int amount = 0;

				ProductSKU.SKUToType(productSKU, out isLife, out isLesson, out type, out amount);

				if(isLife)
				{					
					LivesSystem livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
					livesSystem.AddBoughtLife(amount);	
				}
				else
				{
					Inventory.instance.AddAndSave(type, amount, true);
				}				

				if(Settings.isPlayerVersion && levelNumForAnalitics > 0)
				{
					try
					{												
						// isLesson is checked first, so a lesson SKU reports BUY_MOVES even if
						// isLife is also set.
						GameState state = isLesson ? GameState.BUY_MOVES : (isLife ? GameState.BUY_LIFE : GameState.BUY_INVENTORY);
						CommonSpace.instance.backOffice.GameAnalytics(state, levelNumForAnalitics, (int)type, 0, 0.0f, false, false);
					}
					catch(Exception ex)
					{
						// An analytics failure is logged, and the remaining SKUs are still
						// applied.
						Debug.LogException(ex);
					}
				}
			}
		}
    }
}
