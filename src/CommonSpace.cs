/*
 * Holds one process-wide instance that creates and hands out the game's shared services and
 * models, plus a few public flags other code reads and writes. Plain services are built in the
 * private constructor when the static field is initialized. Scene components (log, game
 * controller, effect camera, lives, audio) are only looked up when Init is called, so their
 * getters return null until then. ResetMap, IsIdleState and isSoundMuted use components fetched in
 * Init, so Init must run before them. isSoundMuted forwards to the audio component and raises
 * SoundMuted only when the value actually changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// Набор автономных сервисов и структур данных, доступных повсеместно
/// </summary>
public class CommonSpace
{
	//---------------------------------------------------------------------
	// Events
	//
	public delegate void SoundMutedEventHandler(bool isMuted);
	/// <summary>
	/// Raised by the isSoundMuted setter with the new muted state, and only when that state
	/// changes.
	/// </summary>
	public event SoundMutedEventHandler SoundMuted;


	//---------------------------------------------------------------------
	// SINGLETON
	static CommonSpace m_instance = new CommonSpace();
	/// <summary>
	/// Returns the instance built by the static field initializer; there is no lazy creation or
	/// locking here.
	/// </summary>
	public static CommonSpace instance
	{
		get
		{
			return m_instance;
		}
	}


	//---------------------------------------------------------------------
	private GameLog m_gameLog;

	private MapModel m_mapModel;

	private GameInfo m_gameInfo;


	private LevelsRubySystem m_levelsRubySystem;
	private RegularGiftSystem m_regularGiftSystem;

	private SocialConnect m_socialConnect;
	private SocialStorage m_socialStorage;

	private Goods m_goods;

	private GPlay m_gPlay;

	private GameController m_gameController;

	private Camera m_gameEffectCamera;

	private LivesSystem m_livesSystem;

	private Factories m_factories;

	private BackOffice m_backOffice;

	private Notifications m_notifications;

	private AudioSound m_audioSound;

	// for quality settings
	private int m_memorySize;


	public bool levelCreated;

	/// <summary>
	/// Set to true by ResetMap; this class never sets it back to false.
	/// </summary>
	public bool mapResetted;

	public int usedInventories; // tutorial purpose

	public bool isMapAnimateToCurrent;


	//--------------------------------------------------------------------------
	//
	// constructors are private cause Singleton
	//
	private CommonSpace()
	{
		// The same provider string goes to SocialStorage, and SocialConnect is built over that
		// storage, so the storage has to be created first.
		string socialProvider = "FB";
		Debug.Log("SystemInfo.systemMemorySize " + SystemInfo.systemMemorySize + 
			          ", SystemInfo.graphicsMemorySize " + SystemInfo.graphicsMemorySize);
		// Unity reports this in megabytes; isSmallMemory compares it with MEMORY_SIZE_SMALL.
		m_memorySize = SystemInfo.systemMemorySize;

		m_mapModel = new MapModel();
		m_gameInfo = new GameInfo();

		m_levelsRubySystem = new LevelsRubySystem();
		m_regularGiftSystem = new RegularGiftSystem();

		m_socialStorage = new SocialStorage(socialProvider);
		m_socialConnect = new SocialConnect(m_socialStorage);
		
		m_backOffice = new BackOffice();
		m_notifications = new Notifications();

		m_goods = new Goods();

		m_gPlay = new GPlay();

		m_factories = new Factories();
	}

	//----------------------------------------------------------------------
	public GameLog			gameLog				{ get { return m_gameLog; } }
	public MapModel			mapModel			{ get { return m_mapModel; } }
	public GameInfo			gameInfo			{ get { return m_gameInfo; } }

	public SocialConnect	socialConnect		{ get { return m_socialConnect; } }
	public SocialStorage	socialStorage		{ get { return m_socialStorage; } }
	public Notifications	notifications		{ get { return m_notifications; } }

	// storefront data
	public Goods	goods						{ get { return m_goods; } }
	public GPlay	gPlay						{ get { return m_gPlay; } }

	public LevelsRubySystem levelsRubySystem { get { return m_levelsRubySystem; }}
	public RegularGiftSystem regularGiftSystem { get { return m_regularGiftSystem; }}

	public Factories factories { get { return m_factories; }}

	/// <summary>
	/// True below 500 MB, e.g. a device reporting 490 is small and one reporting 512 is not.
	/// </summary>
	public bool isSmallMemory { get { return m_memorySize < MEMORY_SIZE_SMALL; } }

	public const int MEMORY_SIZE_SMALL = 500;

	//----------------------------------------------------------------------

	public void Init()
	{
		// Each lookup is by tag; FindWithTag returns null when no object has the tag, and the
		// following member access then throws.
		m_gameLog = MenuController.instance.GetComponent<GameLog>();
		m_gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
		m_gameEffectCamera = GameObject.FindWithTag("GameEffectCamera").camera;
		m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
		m_audioSound = GameObject.FindWithTag("AudioSound").GetComponent<AudioSound>();
	}


	public GameController gameController		{ get { return m_gameController; } }
	public Camera gameEffectCamera { get { return m_gameEffectCamera; }}
	public LivesSystem livesSystem { get { return m_livesSystem; }}
	public BackOffice	backOffice { get { return m_backOffice; } }
	public AudioSound audioSound { get { return m_audioSound; }}

	//---------------------------------------------------------------------
	public void ResetMap()
	{
		// Cancels scheduled notifications first, then zeroes the persisted progress in Backup,
		// resets the rubies, lives and gift systems, reports level 0 to the social layer, and
		// calls Commit only after every field is set.
		m_notifications.CancelLife();
		m_notifications.CancelRegularGift();
		
		Backup.instance.passedBoard = string.Empty;
		Backup.instance.passedLevel = 0;
		Backup.instance.adxRegistration = false;
		Backup.instance.adxDay1ret = false;
		Backup.instance.adxDay7ret = false;
		Backup.instance.adxFirstBuy = false;
		Backup.instance.regDate = DateTime.MinValue;
		Backup.instance.currLevelNum = 0;
		Backup.instance.currLevelRetries = 0;
		Backup.instance.socialScoreForUpdate = -1;
		Backup.instance.gaFirstMap = 0;
		Backup.instance.gaFirstTouch = 0;
		Backup.instance.gaFirstPassIntro= 0;
		Backup.instance.gaFirstPlay = 0;

		m_levelsRubySystem.Reset();
		// m_livesSystem comes from Init, so this call needs Init to have run.
		m_livesSystem.Reset();
		m_regularGiftSystem.Reset();

		mapResetted = true;

		m_socialConnect.UpdatePassedLevel(0, 0);
		m_socialConnect.ResetLevelScores();

		Backup.instance.Commit();
	}

	//---------------------------------------------------------------------
	public void UpdateSocial()
	{
		// Reports the larger of the map's passed level and Settings' levelNum, e.g. passed 12 with
		// levelNum 14 reports 14, together with the total ruby count.
		int passedLevel = m_mapModel.GetPassedLevel();

		int number = Mathf.Max(Settings.instance.mapGameData.levelNum, passedLevel);
		
		m_socialConnect.UpdatePassedLevel(number, m_levelsRubySystem.totalRubies);
	}

	//----------------------------------------------------------------------
	HashSet<GameState> m_idleStateSet;
	/// <summary>
	/// The set is built on the first call and reused; the result is whether the game controller's
	/// current state is one of these idle or tutorial waiting states.
	/// </summary>
	public bool IsIdleState()
	{
		if(m_idleStateSet == null)
		{
			m_idleStateSet = new HashSet<GameState> {
				GameState.PLAYER_IDLE
				, GameState.GAME_IDLE
				, GameState.INTRO_IDLE
				, GameState.AVATARS_IDLE
				, GameState.TUTOR_INTRO_IDLE
				, GameState.TUTOR_AVATARS_IDLE
				, GameState.TUTOR_GAME_IDLE
				, GameState.TUTOR_WAIT_OPPONENT_STEP
				, GameState.TUTOR_WAIT_PLAYER_STEP_INFO
				, GameState.TUTOR_GAME_INFO_GAME_IDLE
				, GameState.TUTOR_PLAYER_STEP_INFO_IDLE
				, GameState.TUTOR_PLAYER_SELECT_SOURCE
				, GameState.TUTOR_PLAYER_SELECT_TARGET
				, GameState.TUTOR_PLAYER_SELECT_INVENTORY
				, GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET
			};
		}
		return m_idleStateSet.Contains(m_gameController.state);
	}
	
	//---------------------------------------------------------------------
	public bool isSoundMuted 
	{
		get
		{
			return m_audioSound.isMuted;
		}
		set
		{
			// Equal values are ignored, so subscribers get one event per real change.
			if (value != m_audioSound.isMuted)
			{
				m_audioSound.isMuted = value;
				if (SoundMuted != null)
				{
					SoundMuted(m_audioSound.isMuted);
				}
			}
		}
	}
}
