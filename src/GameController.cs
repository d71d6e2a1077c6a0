/*
 * Runs one level of the ball game as a per-frame state machine in Update, with a tutorial branch
 * and a regular play branch that share the same fields. InitGame is triggered by the START state.
 * It loads the board data, restores a saved game or resets the counters for the board's kind
 * (Survival, Terminator, Plates or Figures), and picks the first state. The board components, the
 * UI and the inventory code move the machine on through the public state setter and callbacks such
 * as OnIntroClosedToPlay, OnSelectInventory, OnPlayerGaveUp and OnContinueAfterLost. Scoring comes
 * back through OnEffectiveHit, OnDummyHit and ValidateGameFinished, which adjust moves, targets
 * and ruby score and may call OnGameFinished to enter the win or loss path. Timed pauses are
 * stored as Time.time deadlines that later states poll, and progress is written through Save and
 * read back once by FromSavedGameData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Several states are never assigned inside this class, for example MOVED, INVENTORY_MOVED and
/// TUTOR_PLAYER_TARGET_SELECTED. They arrive through the public state setter, so their cases run
/// one frame after some other component sets them. Idle cases with an empty body wait for such an
/// outside change.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Amount of each newly opened inventory type granted when the player wins the map's current
    /// level, in TUTOR_END and PLAYER_WON.
    /// </summary>
    public const int PRESENTED_INVENTORY_COUNT = 3;

    /// <summary>
    /// Durations in seconds. Most are added to Time.time to make a deadline that a waiting state
    /// polls; the rest are tween or delayed-call lengths.
    /// </summary>
    public const float TUTOR_WAIT_OPPONENT_STEP_DURATION = 2;
    public const float TUTOR_OPPONENT_MOVING_DURATION = 1.6f;
    /// <summary>
    /// Besides timing the opponent's move, this value is reused as a vertical world offset for the
    /// monster avatar and as the delay before a ball avatar's flag appears.
    /// </summary>
    public const float OPPONENT_MOVING_DURATION = 1.2f;
    public const float TUTOR_MOVING_END_DURATION = 1;
    /// <summary>
    /// Also used as the delay for the score, plate and figure counter updates in the UI, outside
    /// the tutorial too, so that the counters change after the chains have been shown.
    /// </summary>
    public const float TUTOR_SHOW_CHAINS_DURATION = 1;
    public const float WAIT_MOVE_CELLS_DURATION = 0.5f;
    /// <summary>
    /// AnimateCollectPlate waits this long before the punch scale, so the plate avatar reacts when
    /// the flying plate arrives.
    /// </summary>
    public const float PLATE_FLY_DURATION = 0.75f;
    public const float PLATE_REMOVE_DURATION = 0.5f;
    public const float BALL_FLY_DURATION = 1;
    /// <summary>
    /// FlyAvatar starts the move tween this much earlier and makes it this much longer than the
    /// scale phase.
    /// </summary>
    public const float SHOW_FIGURE_DURATION = 0.4f;
    public const float WAIT_PLAYER_WON_DURATION = 1;
    /// <summary>
    /// Also passed to the ruby score system as the length of the added-score effect in
    /// FlyAddedScore.
    /// </summary>
    public const float WAIT_OPPONENT_WON_DURATION = 1.4f;
    public const float WAIT_SHOW_NEW_FIGURE = 1;
    /// <summary>
    /// Figures boards skip this wait, because FlyAvatars animates nothing for them.
    /// </summary>
    public const float WAIT_AVATARS_DURATION = 2;

    /// <summary>
    /// Prefabs set in the inspector. GetMonsterAvatarPrefab picks one of the monster variants from
    /// the first entry of the board's monster queue and falls back to avatarMonsterPrefab.
    /// </summary>
    public GameObject avatarMonsterPrefab;
    public GameObject avatarPlatePrefab;
    public GameObject avatarDwellerSoulPrefab;
    /// <summary>
    /// When there are fewer prefabs than avatar slots (targets + 1), every slot uses element 0;
    /// otherwise slot i uses element i.
    /// </summary>
    public GameObject[] avatarBallPrefabs;
    public GameObject avatarDiggerBwPrefab;
    public GameObject avatarDiggerColoredPrefab;
    public GameObject avatarJellyfishBwPrefab;
    public GameObject avatarJellyfishColoredPrefab;
    public GameObject avatarMonster1BwPrefab;
    public GameObject avatarMonster1ColoredPrefab;
    public GameObject avatarStonePrefab;
    /// <summary>
    /// FlyText returns without doing anything when this is null.
    /// </summary>
    public GUIText flyingTextPrefab;
    public GameObject fireworkPrefab;
    /// <summary>
    /// Optional; ShowShieldEffect does nothing without it.
    /// </summary>
    public GameObject shieldEffectPrefab;

    /// <summary>
    /// Replaced by InitGame from the current game data. Its kind decides which of the counters
    /// below are used and shown.
    /// </summary>
    BoardData m_boardData;
    /// <summary>
    /// Found by tag in Awake. Its transform is what PositionBoard moves, and its position is the
    /// start point for flying texts and scores.
    /// </summary>
    GameObject m_board;
    BoardCells m_boardCells;
    BoardBalls m_boardBalls;
    AudioSound m_audioSound;
    MusicManager m_musicManager;

    // statistics
    int m_countHitSeries;

    // game logic
    bool m_isMapGame;
    /// <summary>
    /// Moves left. IncreasePlayerMoves clamps it at 0, and a value of zero or less ends the game in
    /// OnEffectiveHit, OnDummyHit and ValidateGameFinished.
    /// </summary>
    int m_playerTotalMoves;
    /// <summary>
    /// Kept at or below m_playerTotalMoves. Moves above this value act as a shield: OnDummyHit
    /// plays the shield sound when the gap closes, and BackOffice logs the gap as "sh".
    /// </summary>
    int m_playerAttempts;
    /// <summary>
    /// Per-colour collected counts, paired by index with m_playerTargets and with avatar ball slot
    /// index + 1. Arrays created in this class have seven entries.
    /// </summary>
    int[] m_playerScore;
    /// <summary>
    /// Balls counted toward the colour-independent target. Unlike the colour counts it can be
    /// reduced by DecreasePlayerScore when balls are removed.
    /// </summary>
    int m_playerCommonScore;
    int[] m_playerTargets;
    int m_playerCommonTarget;
    /// <summary>
    /// Total and still-to-catch monster counts. SetMonsters updates them only on Terminator boards,
    /// and the UI shows total minus toCatch as caught.
    /// </summary>
    int m_totalMonsters;
    int m_totalMonstersToCatch;
    /// <summary>
    /// Plate and figure goals and progress. They are set only on Plates or Figures boards, and
    /// picked counts are saved as "pp" and "pf".
    /// </summary>
    int m_totalPlates;
    int m_pickedPlates;
    int m_totalFigures;
    int m_pickedFigures;
    /// <summary>
    /// Set through SetGameFinished or OnGameFinished. While true, Save deletes the saved game
    /// instead of writing it, ValidateNoMovables does nothing and no new figure is generated.
    /// </summary>
    bool m_gameFinished;
    /// <summary>
    /// Loop flag for the MakeFireworks coroutine, which also clears it after its last burst.
    /// </summary>
    bool m_fireworks;

    GameObject m_avatarMonster;
    GameObject m_avatarPlate;
    /// <summary>
    /// Slot 0 belongs to the common target and slot i + 1 to colour i. m_avatarBallPositions holds
    /// the matching world positions and is written by InitAvatarBalls.
    /// </summary>
    GameObject[] m_avatarBalls;
    Vector3[] m_avatarBallPositions;
    /// <summary>
    /// Three stone markers under the score counters, created on first use and shown or hidden by
    /// InitAvatarStones.
    /// </summary>
    GameObject[] m_avatarStones;

    // tutorial
    bool m_isTutorial;
    /// <summary>
    /// Passed to analytics. It is false for general-view tutorial boards.
    /// </summary>
    bool m_isTrueTutorial; // ignore backup and statistics
    Tutorial m_tutorial;

    // state machine
    GameState m_state;
    /// <summary>
    /// Absolute Time.time deadlines, each set when a waiting state is entered and compared with
    /// Time.time on later frames.
    /// </summary>
    float m_tutorWaitOpponentStepTime;
    float m_opponentMovedTime;
    float m_waitEndTime;
    float m_showChainsTime;
    float m_waitAvatarsTime;
    float m_cellsMovedTime;

    /// <summary>
    /// Created once in Awake and re-initialised by InitRubyScoreSystem on every InitGame, so its
    /// score and rubies belong to the current attempt.
    /// </summary>
    RubyScoreSystem m_rubyScoreSystem;
    DFGameEvents m_dfGameEvents;
    LivesSystem m_livesSystem;
    /// <summary>
    /// Target figure on Figures boards. Null means no figure has been chosen yet; its key is saved
    /// as "fm".
    /// </summary>
    FMatrix m_figureMatrix;
    FigureGenerator m_figureGenerator;

    /// <summary>
    /// Cleared by InitGame, REQUEST_PLAYER_WON and PLAYER_GAVE_UP. The first PLAYER_STEP after that
    /// takes a temporary life, and IsGiveUp needs it to be true.
    /// </summary>
    bool m_playerMadeMove;
    /// <summary>
    /// Set by OnGameFinished on a loss: NoSpace if moves remained, NoMoves otherwise; InitGame
    /// resets it to Unknown.
    /// </summary>
    LooseReason m_looseReason;
    /// <summary>
    /// True only in a map game outside editor mode when this level is the map's current level. It
    /// controls retry counting and the new-inventory reward.
    /// </summary>
    bool m_isCurrentLevel;
    /// <summary>
    /// Reset in InitGame and increased every frame in Update whatever the state, so intro and idle
    /// time count too.
    /// </summary>
    float m_levelTimeSec;
    int m_levelNum;
    /// <summary>
    /// Raised by OnSelectInventory for the Reducer. PLAYER_IDLE or
    /// TUTOR_PLAYER_SELECT_INVENTORY_TARGET reads it once, clears it, activates the reducer and
    /// highlights chains.
    /// </summary>
    bool m_isFindAndHightlightChains;
    /// <summary>
    /// While true and the Reducer is selected, chainLength is one shorter. The next
    /// UPDATE_PLAYER_STATE uses up one Reducer and clears the flag, and deselecting the Reducer
    /// clears it too.
    /// </summary>
    bool m_isReducerActive;
    /// <summary>
    /// Either flag makes TUTOR_REQUEST_END hand control to PLAYER_STEP instead of PLAYER_IDLE.
    /// </summary>
    bool m_isTutorContinuePlayerStep;
    bool m_isTutorNoSourcePlayerStep;

    /// <summary>
    /// Time of the previous effective hit, used for the speed bonus in
    /// UpdateStarScoreSystemFraction. OnDummyHit and InitGame reset it to 0, which gives no bonus
    /// once more than 15 seconds of game time have passed.
    /// </summary>
    float m_lastEffectiveHitTime;
    /// <summary>
    /// Score gained during one effective hit. It is reset at the start of OnEffectiveHit and shown
    /// by FlyAddedScore at its end.
    /// </summary>
    int m_addedScoreOnEffectiveHit;

    /// <summary>
    /// Lets ShowFigureFromTutorial apply a step's figure key only once, until a figure is picked in
    /// OnEffectiveHit.
    /// </summary>
    bool m_isTutorialNewFigureShown;

    /// <summary>
    /// Progress taken before a change. Comparing it with the progress after the change sends the 50
    /// percent analytics event only when that mark is crossed.
    /// </summary>
    float m_progressPercent;

    /// <summary>
    /// The two arrays in the result are the live field arrays, not copies, so later score changes
    /// show through them.
    /// </summary>
    public ScoreValues GetScoreValues()
    {
        return new ScoreValues
        {
            playerTotalMoves = m_playerTotalMoves,
            playerAttempts = m_playerAttempts,
            playerCommonScore = m_playerCommonScore,
            playerScore = m_playerScore,
            playerCommonTarget = m_playerCommonTarget,
            playerTargets = m_playerTargets,
            totalMonsters = m_totalMonsters,
            totalMonstersToCatch = m_totalMonstersToCatch,
            totalPlates = m_totalPlates,
            pickedPlates = m_pickedPlates,
            totalFigures = m_totalFigures,
            pickedFigures = m_pickedFigures
        };
    }

    // MonoBehaviour ********************************************************************

    void Awake()
    {
        // Touches also produce mouse events, so mouse-based input handling works on touch screens.
        Input.simulateMouseWithTouches = true;

        // Each tagged object must exist in the scene when Awake runs; a missing tag leaves a null
        // object, and the GetComponent call on it throws.
        m_audioSound = GameObject.FindWithTag("AudioSound").GetComponent<AudioSound>();
        m_musicManager = GameObject.FindWithTag("AudioMusic").GetComponent<MusicManager>();
        m_board = GameObject.FindWithTag("Board");
        m_boardCells = m_board.GetComponent<BoardCells>();
        m_boardBalls = m_board.GetComponent<BoardBalls>();

        m_rubyScoreSystem = new RubyScoreSystem();
        // MenuController.instance and its dfGame object must already be set up before this
        // component wakes.
        m_dfGameEvents = MenuController.instance.dfGame.GetComponent<DFGameEvents>();
        m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();

        // Creates the hidden default monster avatar once. InitAvatarMonster later destroys it and
        // creates the one the board needs.
        InitAvatars();
    }

    void Update()
    {
        // InitGame always leaves START, moving to INTRO, TUTOR_INTRO or PLAYER_IDLE, so setting
        // START from outside restarts the level exactly once.
        if (m_state == GameState.START)
        {
            InitGame();
        }
        else
        {
            // TUTOR_REQUEST_END sets m_isTutorial to false, so the next frame continues in the
            // regular branch from PLAYER_IDLE or PLAYER_STEP.
            if (m_isTutorial)
            {
                switch (m_state)
                {
                    // The intro stays open in TUTOR_INTRO_IDLE until OnIntroClosedToPlay switches
                    // to TUTOR_AVATARS.
                    case GameState.TUTOR_INTRO:
                        BackOffice(m_state);
                        m_dfGameEvents.levelIntro.Show(m_boardData, true);
                        m_state = GameState.TUTOR_INTRO_IDLE;
                        break;

                    case GameState.TUTOR_AVATARS:
                        Inventory.instance.ClearVirtualAndSave(); // clear before generate figure
                        DeleteSavedGame(); // in case INTRO-AVATARS skipped
                        BackOffice(m_state);
                        // Creates and places the kind's main avatars. FlyAvatars then animates
                        // them from the middle of the screen into those places, which takes about
                        // 1.7 seconds.
                        ShowRequiredAvatars(false);
                        FlyAvatars();
                        m_waitAvatarsTime = Time.time + WAIT_AVATARS_DURATION;
                        m_state = GameState.TUTOR_AVATARS_IDLE;
                        break;

                    case GameState.TUTOR_AVATARS_IDLE:
                        // Figures boards have no flying avatar, so they go on at once instead of
                        // waiting two seconds.
                        if (m_boardData.kind == GameKind.Figures || Time.time >= m_waitAvatarsTime)
                        {
                            m_state = GameState.TUTOR_OPPONENT_FIRST_STEP;
                        }
                        break;

                    case GameState.TUTOR_OPPONENT_FIRST_STEP: // Replace OPPONENT_FIRST_STEP for tutorial
                        m_tutorial.FirstStep();
                        BackOffice(m_state);
                        // A true result means the tutorial step placed something on the board, so
                        // the emit sound is played.
                        if (m_boardBalls.UpdateFromTutorial())
                        {
                            m_audioSound.Emit();
                            m_state = GameState.TUTOR_OPPONENT_MOVING;
                        }
                        else
                        {
                            m_opponentMovedTime = 0;
                            m_state = GameState.TUTOR_OPPONENT_MOVED;
                        }
                        ShowFigureFromTutorial();
                        m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                        UpdateWizardAvatarPosition();
                        // SetMonsters returns at once unless the board is a Terminator board.
                        SetMonsters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch());
                        m_state = GameState.TUTOR_OPPONENT_MOVING;
                        break;

                    case GameState.TUTOR_OPPONENT_STEP:
                        // Moves the tutorial to its next step; a null current step means all steps
                        // are used up and the tutorial tries to end.
                        m_tutorial.NextStep();
                        BackOffice(m_state);
                        if (m_tutorial.currentStep == null)
                        {
                            m_state = GameState.TUTOR_REQUEST_END;
                        }
                        else
                        {
                            // Clears the no-source flag from an earlier step. TUTOR_PLAYER_STEP
                            // sets it again if this step has no source cell.
                            m_isTutorNoSourcePlayerStep = false;
                            if (m_boardBalls.UpdateFromTutorial())
                            {
                                m_audioSound.Emit();
                                m_state = GameState.TUTOR_OPPONENT_MOVING;
                            }
                            else
                            {
                                m_opponentMovedTime = 0;
                                m_state = GameState.TUTOR_OPPONENT_MOVED;
                            }
                            ShowFigureFromTutorial();
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        break;

                    case GameState.TUTOR_OPPONENT_MOVING:
                        // The deadline makes TUTOR_OPPONENT_MOVED hold the machine for 1.6 seconds
                        // while the emitted balls animate.
                        m_state = GameState.TUTOR_OPPONENT_MOVED; // before anim to get past OPPONENT_MOVED on the next update cycle
                        m_opponentMovedTime = Time.time + TUTOR_OPPONENT_MOVING_DURATION;
                        break;

                    case GameState.TUTOR_OPPONENT_MOVED:
                        if (Time.time >= m_opponentMovedTime)
                        {
                            m_state = GameState.TUTOR_VALIDATE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_VALIDATE_OPPONENT_STEP:
                        // The sound depends on the hit: LineCombo2 during a running hit series,
                        // LineCombo1 when the chains' square sum is above 4 (for example 5), and
                        // the plain line sound otherwise.
                        bool hit = m_boardBalls.MarkChains(); // must be called every time!
                        if (hit)
                        {
                            m_showChainsTime = Time.time + TUTOR_SHOW_CHAINS_DURATION;
                            int chainSquareSum = m_boardBalls.ShowChains();
                            // PLAY SOUND
                            if (m_countHitSeries > 0)
                            {
                                m_audioSound.LineCombo2();
                            }
                            else if (chainSquareSum > 4)
                            {
                                m_audioSound.LineCombo1();
                            }
                            else
                            {
                                m_audioSound.Line();
                            }
                            // The chains stay visible for one second before UpdatePlayerState
                            // applies them.
                            m_state = GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            m_state = GameState.TUTOR_PLAYER_STEP_INFO;
                        }
                        break;

                    case GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        if (Time.time >= m_showChainsTime)
                        {
                            m_state = GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        break;

                    case GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        // Passing false applies the chains without counting a player step. The
                        // state check that follows advances only if neither call changed m_state,
                        // so a change made through this class's callbacks is kept.
                        m_boardBalls.UpdatePlayerState(false);
                        m_boardBalls.UpdateArtefactsOnStep(true);
                        if (m_state == GameState.TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP)
                        {
                            m_state = GameState.TUTOR_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_STEP_INFO:
                        // Steps without an info element go straight to the move. Otherwise the
                        // element is highlighted, and the machine waits in
                        // TUTOR_PLAYER_STEP_INFO_IDLE for an outside state change.
                        if (m_tutorial.currentStep.gameInfoElement == GameInfoElement.NoInfo)
                        {
                            m_state = GameState.TUTOR_PLAYER_STEP;
                        }
                        else
                        {
                            ShowTutorialInfoElement(m_tutorial.currentStep.gameInfoElement);
                            m_state = GameState.TUTOR_PLAYER_STEP_INFO_IDLE;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_STEP_INFO_IDLE:
                        break;

                    case GameState.TUTOR_PLAYER_STEP:
                        // A step either asks for an inventory item, shown in the tutorial
                        // inventory panel, or asks the player to move a ball from the tutorial's
                        // source cell.
                        if (m_tutorial.currentStep.inventory != null)
                        {
                            m_dfGameEvents.ShowTutorialInventory(m_tutorial.currentStep.inventory);
                            m_state = GameState.TUTOR_PLAYER_SELECT_INVENTORY;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Source, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        else
                        {
                            CellModel source = m_boardCells.GetCellTutorSource();
                            if (source != null)
                            {
                                // If the source ball is already selected, the source prompt is
                                // skipped and the next frame goes straight to target selection.
                                if (m_boardBalls.IsBallSelected(source.row, source.col))
                                {
                                    m_state = GameState.TUTOR_PLAYER_SOURCE_SELECTED;
                                }
                                else
                                {
                                    m_boardCells.ShowTutorSource(source, true);
                                    m_state = GameState.TUTOR_PLAYER_SELECT_SOURCE;
                                    m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Source, TutorTextType.Step));
                                    UpdateWizardAvatarPosition();
                                    // With the early-path setting the source–target path is shown
                                    // now; otherwise it appears in TUTOR_PLAYER_SOURCE_SELECTED
                                    // once the source is chosen.
                                    if (Settings.instance.isEarlyTutorialPath)
                                    {
                                        m_boardCells.ShowSourceTargetPath(m_boardBalls);
                                    }
                                }
                            }
                            else
                            {
                                // next tutor step is redundant
                                m_isTutorNoSourcePlayerStep = true;
                                m_state = GameState.TUTOR_OPPONENT_STEP;
                            }
                        }
                        break;

                    case GameState.TUTOR_CONTINUE_PLAYER_STEP:
                        // Moves to the next tutorial step without an opponent turn, so the player
                        // makes another move at once.
                        m_tutorial.NextStep();
                        BackOffice(m_state);
                        if (m_tutorial.currentStep == null)
                        {
                            // The flag tells TUTOR_REQUEST_END to continue in PLAYER_STEP, because
                            // this player step was not completed.
                            m_isTutorContinuePlayerStep = true;
                            m_state = GameState.TUTOR_REQUEST_END;
                        }
                        else
                        {
                            bool fireEffect = m_boardBalls.UpdateFromTutorial();
                            ShowFigureFromTutorial();
                            m_state = GameState.TUTOR_PLAYER_STEP;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Info, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_INVENTORY:
                        break;

                    case GameState.TUTOR_PLAYER_INVENTORY_SELECTED:
                        m_dfGameEvents.ShowTutorialInventory(null);
                        // A true result means the step has a target cell to highlight; a step
                        // without one moves straight on to the next tutorial step.
                        if (m_boardCells.ShowTutorTarget(true))
                        {
                            m_state = GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET;
                            m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Target, TutorTextType.Step));
                            UpdateWizardAvatarPosition();
                        }
                        else
                        {
                            m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET:
                        // The reducer highlight runs once per selection, because the flag is
                        // cleared before the work.
                        if (m_isFindAndHightlightChains)
                        {
                            m_isFindAndHightlightChains = false;
                            m_isReducerActive = true; // for TUTOR_UPDATE_PLAYER_STATE_WITHOUT_STEP and TUTOR_UPDATE_PLAYER_STATE
                            m_boardBalls.FindAndHighlightChains(true);
                        }
                        break;

                    case GameState.TUTOR_PLAYER_INVENTORY_TARGET_SELECTED:
                        m_boardCells.ShowTutorTarget(false);
                        m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        break;

                    case GameState.TUTOR_INVENTORY_START_MOVE: // moved inventory to board
                        m_boardCells.ShowTutorTarget(false);
                        // Called on every frame while the state stays here, until an outside
                        // component changes the state.
                        m_boardBalls.MoveInventory();
                        break;

                    case GameState.TUTOR_INVENTORY_MOVING: // moved inventory to cell
                        break;

                    case GameState.TUTOR_INVENTORY_MOVED: // moved inventory to cell
                        // Progress is read before and after UseInventory. For example, 45 before
                        // and 55 after sends the 50 percent analytics event in the player version.
                        m_progressPercent = GetProgressPercent();
                        m_boardBalls.UseInventory(); // replace VALIDATE_OPPONENT_STEP for inventory
                        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
                        {
                            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
                        }
                        // UseInventory may change the state, for example by ending the game; the
                        // tutorial continues only if it did not.
                        if (m_state == GameState.TUTOR_INVENTORY_MOVED)
                        {
                            m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_SOURCE:
                        break;

                    case GameState.TUTOR_PLAYER_SOURCE_SELECTED:
                        BackOffice(m_state);
                        // Source and target highlights are swapped here. ShowSourceTargetPath
                        // draws the route unless it was already drawn at source selection.
                        m_boardCells.ShowTutorSource(null, false); // replace TUTOR_PLAYER_SELECT_SOURCE
                        m_boardCells.ShowTutorTarget(true); // for PLAYER_SELECT_TARGET
                        m_state = GameState.TUTOR_PLAYER_SELECT_TARGET;
                        m_dfGameEvents.SetTutorialText(m_tutorial.currentStep.tutorText.GetTextOrDefault(TutorTextType.Target, TutorTextType.Step));
                        UpdateWizardAvatarPosition();
                        if (!Settings.instance.isEarlyTutorialPath)
                        {
                            m_boardCells.ShowSourceTargetPath(m_boardBalls);
                        }
                        break;

                    case GameState.TUTOR_PLAYER_SELECT_TARGET:
                        break;

                    case GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED:
                        BackOffice(m_state);
                        // An unreachable target ends this tutorial step without moving and moves
                        // on to the next step.
                        m_boardCells.ShowTutorTarget(false); // for PLAYER_SELECT_TARGET
                        m_state = GameState.TUTOR_CONTINUE_PLAYER_STEP;
                        break;

                    case GameState.TUTOR_PLAYER_TARGET_SELECTED:
                        BackOffice(m_state); // have at least 1 move to complete tutorial
                        UpdateWizardAvatarPosition();
                        m_boardCells.ShowTutorTarget(false); // for PLAYER_SELECT_TARGET
                        // Starts the ball's move. The machine idles in TUTOR_MOVING until the
                        // board sets TUTOR_MOVED through the public setter.
                        m_boardBalls.Move();
                        m_state = GameState.TUTOR_MOVING;
                        break;

                    case GameState.TUTOR_MOVING:
                        break;

                    case GameState.TUTOR_MOVED: // must be the same for TUTOR and PLAYER
                        m_boardCells.HideSourceTargetPath();
                        m_boardBalls.Moved(); //hide ball
                        // Moved may change the state itself; validation follows only if it did
                        // not.
                        if (m_state == GameState.TUTOR_MOVED)
                        {
                            m_state = GameState.TUTOR_VALIDATE_PLAYER_STEP;
                        }
                        break;

                    case GameState.TUTOR_VALIDATE_PLAYER_STEP:
                        // On a hit, the chains stay visible for one second before
                        // UpdatePlayerState with step counting. The sound is chosen the same way
                        // as for the opponent's hit.
                        bool playerHit = m_boardBalls.MarkChains(); // must be called every time!
                        if (playerHit)
                        {
                            m_showChainsTime = Time.time + TUTOR_SHOW_CHAINS_DURATION;
                            int playerChainSquareSum = m_boardBalls.ShowChains();
                            if (m_countHitSeries > 0)
                            {
                                m_audioSound.LineCombo2();
                            }
                            else if (playerChainSquareSum > 4)
                            {
                                m_audioSound.LineCombo1();
                            }
                            else
                            {
                                m_audioSound.Line();
                            }
                            m_state = GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE;
                        }
                        else if (Inventory.instance.selected == InventoryType.Repeater) // strict types are needed
                        {
                            // Without a hit, a selected Repeater is used up and the turn goes to
                            // the opponent, with no move charged through OnDummyHit.
                            UseSelectedInventory();
                            m_boardBalls.UpdateArtefactsOnStep(true);
                            m_state = GameState.TUTOR_OPPONENT_STEP;
                        }
                        else
                        {
                            // A plain miss resets the hit series and costs a move in OnDummyHit.
                            // Moving cells are then animated for half a second before the
                            // artefacts update.
                            OnDummyHit();
                            if (m_boardCells.MoveCells(m_boardBalls))
                            {
                                m_audioSound.MovingCells();
                                m_cellsMovedTime = Time.time + WAIT_MOVE_CELLS_DURATION;
                                m_state = GameState.TUTOR_WAIT_MOVING_CELLS;
                            }
                            else
                            {
                                m_boardBalls.UpdateArtefactsOnStep(false);
                                m_state = GameState.TUTOR_OPPONENT_STEP;
                            }
                        }
                        break;

                    case GameState.TUTOR_WAIT_MOVING_CELLS:
                        if (Time.time >= m_cellsMovedTime)
                        {
                            m_state = GameState.TUTOR_CELLS_MOVED;
                        }
                        break;

                    case GameState.TUTOR_CELLS_MOVED:
                        m_boardBalls.UpdateArtefactsOnStep(false);
                        m_state = GameState.TUTOR_OPPONENT_STEP;
                        break;

                    case GameState.TUTOR_WAIT_UPDATE_PLAYER_STATE:
                        if (Time.time >= m_showChainsTime)
                        {
                            m_state = GameState.TUTOR_UPDATE_PLAYER_STATE;
                        }
                        break;

                    case GameState.TUTOR_UPDATE_PLAYER_STATE:
                        // True counts this as a player step. A Reducer is used up only if it was
                        // activated for this turn through m_isReducerActive.
                        m_boardBalls.UpdatePlayerState(true);
                        if (Inventory.instance.selected == InventoryType.Reducer && m_isReducerActive) // strict types are needed
                        {
                            UseSelectedInventory();
                            m_isReducerActive = false;
                        }
                        m_boardBalls.UpdateArtefactsOnStep(true); // extras - show monsters' attack
                        if (m_state == GameState.TUTOR_UPDATE_PLAYER_STATE)
                        {
                            m_state = GameState.TUTOR_WAIT_OPPONENT_STEP;
                            // Waits two seconds before the opponent acts so the tutorial text can
                            // be read.
                            m_tutorWaitOpponentStepTime = Time.time + TUTOR_WAIT_OPPONENT_STEP_DURATION;
                        }
                        break;

                    case GameState.TUTOR_WAIT_OPPONENT_STEP:
                        if (Time.time >= m_tutorWaitOpponentStepTime)
                        {
                            m_state = GameState.TUTOR_OPPONENT_STEP;
                        }
                        break;

                    case GameState.TUTOR_REQUEST_END:
                        // If the goal is already met, the win is recorded. Otherwise the tutorial
                        // ends and the same board continues as a normal game.
                        bool playerWon = IsPlayerWon();
                        if (playerWon)
                        {
                            m_state = GameState.TUTOR_WAIT_END;
                            m_waitEndTime = Time.time + WAIT_PLAYER_WON_DURATION;
                            SetPlayerWon(true);
                            SetGameFinished(true);
                            UpdateLevelsRubiesSystem(true);
                        }
                        else
                        {
                            if (Settings.isPlayerVersion && !m_boardData.isGeneralView)
                            {
                                CommonSpace.instance.backOffice.GameAnaliticsTutorFree(m_levelNum);
                            }
                            // The player starts from idle only when no hit series is running and
                            // no tutorial step was left half done. Otherwise PLAYER_STEP runs the
                            // pending move at once, and that first move takes a temporary life.
                            bool startPlayerMove = m_countHitSeries == 0 && !m_isTutorContinuePlayerStep && !m_isTutorNoSourcePlayerStep;
                            m_isTutorial = false;
                            m_state = startPlayerMove ? GameState.PLAYER_IDLE : GameState.PLAYER_STEP;
                            InitAvatarWizard(false);
                            m_dfGameEvents.HideTutorialText();
                        }
                        break;

                    case GameState.TUTOR_WAIT_END:
                        // Besides the one-second pause, waits until no ruby is pending and the
                        // collect-ruby effect has finished.
                        if (Time.time >= m_waitEndTime && !m_rubyScoreSystem.isRubyDelayed && !m_boardBalls.boardEffects.isCollectRubyEffect)
                        {
                            m_state = GameState.TUTOR_END;
                        }
                        break;

                    case GameState.TUTOR_END:
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();
                        UpdateSocial();
                        BackOffice(m_state);

                        // New inventory types are granted only when the level won is the map's
                        // current level; each type gets PRESENTED_INVENTORY_COUNT items.
                        if (m_isCurrentLevel)
                        {
                            IList<InventoryType> newInventory = Inventory.instance.GetNewOpenedTypes(m_levelNum);
                            if (newInventory == null || newInventory.Count == 0)
                            {
                                m_state = GameState.TUTOR_SHOW_WIN;
                            }
                            else
                            {
                                foreach (InventoryType type in newInventory)
                                {
                                    Inventory.instance.AddAndSave(type, PRESENTED_INVENTORY_COUNT, false);
                                }
                                m_state = GameState.TUTOR_PRESENT_NEW_INVENTORY_IDLE;
                            }
                        }
                        else
                        {
                            m_state = GameState.TUTOR_SHOW_WIN;
                        }
                        break;

                    case GameState.TUTOR_PRESENT_NEW_INVENTORY_IDLE:
                        m_state = GameState.TUTOR_SHOW_WIN;
                        break;

                    case GameState.TUTOR_SHOW_WIN:
                        m_dfGameEvents.ShowWin();
                        m_audioSound.Win();
                        // Switches the music to the win track; ShowFireworks also triggers the
                        // board's shuffle effect.
                        m_musicManager.state = MusicState.Win;
                        ShowFireworks();
                        m_state = GameState.TUTOR_GAME_IDLE;
                        break;

                    case GameState.TUTOR_GAME_IDLE:
                        break;

                    case GameState.TUTOR_GAME_INFO_GAME_IDLE:
                        break;
                }
            }
            else
            {
                switch (m_state)
                {
                    case GameState.INTRO:
                        BackOffice(m_state);
                        // Waits in INTRO_IDLE until OnIntroClosedToPlay sets AVATARS, or until
                        // OnReturnToGame restarts the level.
                        m_dfGameEvents.levelIntro.Show(m_boardData, false);
                        m_state = GameState.INTRO_IDLE;
                        break;

                    case GameState.AVATARS:
                        // Same set-up as TUTOR_AVATARS: a virtual inventory and a saved game left
                        // by a skipped intro are cleared before the avatars fly in.
                        Inventory.instance.ClearVirtualAndSave(); // clear before generate figure
                        DeleteSavedGame(); // in case INTRO-AVATARS skipped
                        BackOffice(m_state);
                        ShowRequiredAvatars(false);
                        FlyAvatars();
                        m_waitAvatarsTime = Time.time + WAIT_AVATARS_DURATION;
                        m_state = GameState.AVATARS_IDLE;
                        break;

                    case GameState.AVATARS_IDLE:
                        if (m_boardData.kind == GameKind.Figures || Time.time >= m_waitAvatarsTime)
                        {
                            m_state = GameState.OPPONENT_FIRST_STEP;
                        }
                        break;

                    case GameState.OPPONENT_FIRST_STEP:
                        // m is the number of monster artefacts emitted, n whether monsters were
                        // emitted, and o the result of FirstOpponentStep. If any of them produced
                        // something, the emit sound plays and the machine waits in
                        // OPPONENT_MOVING.
                        EmitPlates(); // must be before artefacts and cells
                        int m = m_boardBalls.EmitMonsterArtefacts();
                        bool n = m_boardBalls.EmitMonsters();
                        int o = m_boardBalls.FirstOpponentStep();
                        SetMonsters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch());
                        if (n || o > 0 || m > 0)
                        {
                            m_audioSound.Emit();
                        }
                        else if (!m_boardBalls.IsCellForBallExists())
                        {
                            OnGameFinished();
                        }
                        else
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        // Leaves any state set above, by OnGameFinished or the validation branch,
                        // in place; only the "something appeared" case goes on to OPPONENT_MOVING.
                        if (m_state == GameState.OPPONENT_FIRST_STEP)
                        {
                            m_state = GameState.OPPONENT_MOVING;
                        }
                        break;

                    case GameState.OPPONENT_STEP:
                        // p tells whether cells moved, q whether monsters were emitted, and r the
                        // result of NextOpponentStep. Artefacts update between moving cells and
                        // emitting, and each kind of change plays its own sound.
                        bool p = m_boardCells.MoveCells(m_boardBalls);
                        m_boardBalls.UpdateArtefactsOnStep(false);
                        bool q = m_boardBalls.EmitMonsters();
                        int r = m_boardBalls.NextOpponentStep();
                        if (p || q || r > 0)
                        {
                            if (q || r > 0)
                            {
                                m_audioSound.Emit();
                            }
                            if (p)
                            {
                                m_audioSound.MovingCells();
                            }
                        }
                        else if (!m_boardBalls.IsCellForBallExists()) // if on monster step only
                        {
                            OnGameFinished();
                        }
                        else
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        if (m_state == GameState.OPPONENT_STEP)
                        {
                            m_state = GameState.OPPONENT_MOVING;
                        }
                        break;

                    case GameState.OPPONENT_MOVING:
                        // Saving before the wait means a restart resumes after the opponent's
                        // move. Save deletes the saved game instead if the game is finished.
                        Save();
                        m_state = GameState.OPPONENT_MOVED; // before anim to get past OPPONENT_MOVED on the next update cycle
                        m_opponentMovedTime = Time.time + OPPONENT_MOVING_DURATION;
                        break;

                    case GameState.OPPONENT_MOVED:
                        if (Time.time >= m_opponentMovedTime)
                        {
                            m_state = GameState.VALIDATE_OPPONENT_STEP;
                        }
                        break;

                    case GameState.VALIDATE_OPPONENT_STEP:
                        // Without a hit, ValidateNoMovables may end the game or force another
                        // OPPONENT_STEP when nothing can move. The state comparison keeps such a
                        // change and otherwise hands the turn to the player.
                        bool hit = m_boardBalls.MarkChains(); // must be called every time!
                        if (hit)
                        {
                            m_state = GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP;
                        }
                        else
                        {
                            GameState oldState = m_state;
                            ValidateNoMovables();
                            if (m_state == oldState)
                            {
                                m_state = GameState.PLAYER_IDLE;
                            }
                        }
                        break;

                    case GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP:
                        // Applies chains made by the opponent without charging a player step.
                        // Plates are then emitted and the game saved.
                        m_boardBalls.UpdatePlayerState(false);
                        m_boardBalls.UpdateArtefactsOnStep(true);
                        EmitPlates(); // must be after MonsterAttack(extraStep=true)
                        Save();
                        if (m_state == GameState.UPDATE_PLAYER_STATE_WITHOUT_STEP)
                        {
                            // Additional monsters send the machine back through OPPONENT_MOVING,
                            // so it saves, waits and validates again before the player gets a
                            // turn.
                            if (m_boardBalls.EmitAdditionalMonsters())
                            {
                                m_audioSound.Emit();
                                m_state = GameState.OPPONENT_MOVING;
                            }
                            else
                            {
                                GameState oldState = m_state;
                                ValidateNoMovables();
                                if (m_state == oldState)
                                {
                                    m_state = GameState.PLAYER_IDLE;
                                }
                            }
                        }
                        break;

                    case GameState.PLAYER_IDLE:
                        // Runs once after the Reducer is selected: it activates the reducer for
                        // the coming turn and highlights chains that are one ball shorter.
                        if (m_isFindAndHightlightChains)
                        {
                            m_isFindAndHightlightChains = false;
                            m_isReducerActive = true; // for UPDATE_PLAYER_STATE_WITHOUT_STEP and UPDATE_PLAYER_STATE
                            m_boardBalls.FindAndHighlightChains(true);
                        }
                        break;

                    case GameState.PLAYER_SELECT_SOURCE:
                        // A single-frame state that reports the source selection to analytics and
                        // returns to idle.
                        BackOffice(m_state);
                        m_state = GameState.PLAYER_IDLE;
                        break;

                    case GameState.GAME_INFO_PLAYER_IDLE:
                        break;

                    case GameState.PLAYER_BUYING_INVENTORY:
                        break;

                    case GameState.PLAYER_STEP:
                        // The first move of an attempt takes a temporary life. REQUEST_PLAYER_WON
                        // returns it with ReturnLifeLimit(true), and PLAYER_GAVE_UP calls
                        // ReturnLifeLimit(false).
                        if (!m_playerMadeMove)
                        {
                            LooseLifeTemporary();
                        }
                        m_playerMadeMove = true;
                        BackOffice(m_state);
                        m_boardBalls.Move();
                        m_state = GameState.MOVING;
                        break;

                    case GameState.MOVING:
                        break;

                    case GameState.MOVED: // must be the same for TUTOR and PLAYER
                        // If Moved leaves the state unchanged the move is validated; if it
                        // switched to PLAYER_IDLE, the board is saved at that point.
                        m_boardBalls.Moved(); //hide ball
                        if (m_state == GameState.MOVED)
                        {
                            m_state = GameState.VALIDATE_PLAYER_STEP;
                        }
                        else if (m_state == GameState.PLAYER_IDLE)
                        {
                            Save();
                        }
                        break;

                    case GameState.VALIDATE_PLAYER_STEP:
                        // A hit leads to UPDATE_PLAYER_STATE. A Repeater miss uses the item and
                        // returns to the player without an opponent turn.
                        bool playerHit = m_boardBalls.MarkChains(); // must be called every time!
                        if (playerHit)
                        {
                            m_state = GameState.UPDATE_PLAYER_STATE;
                        }
                        else if (Inventory.instance.selected == InventoryType.Repeater) // strict types are needed
                        {
                            UseSelectedInventory();
                            Save();
                            GameState oldState = m_state;
                            ValidateNoMovables();
                            if (m_state == oldState)
                            {
                                m_state = GameState.PLAYER_IDLE;
                            }
                        }
                        else
                        {
                            // The state is set before OnDummyHit, so OnGameFinished can overwrite
                            // it when the last move runs out.
                            m_state = GameState.OPPONENT_STEP;
                            OnDummyHit();
                        }
                        break;

                    case GameState.UPDATE_PLAYER_STATE:
                        // The reducer is used up here only if it was activated in PLAYER_IDLE this
                        // turn. Plates are emitted after the artefacts' monster attacks.
                        m_boardBalls.UpdatePlayerState(true); // increaseStepCounter
                        if (Inventory.instance.selected == InventoryType.Reducer && m_isReducerActive) // strict types are needed
                        {
                            UseSelectedInventory();
                            m_isReducerActive = false;
                        }
                        m_boardBalls.UpdateArtefactsOnStep(true); // extras - show monsters' attack
                        EmitPlates(); // must be after MonsterAttack(extraStep=true)
                        Save();
                        if (m_state == GameState.UPDATE_PLAYER_STATE)
                        {
                            // Additional monsters loop back through OPPONENT_MOVING; otherwise the
                            // no-movables check decides between the player's turn, another
                            // opponent step and the end of the game.
                            if (m_boardBalls.EmitAdditionalMonsters())
                            {
                                m_state = GameState.OPPONENT_MOVING;
                            }
                            else
                            {
                                GameState oldState = m_state;
                                ValidateNoMovables();
                                if (m_state == oldState)
                                {
                                    m_state = GameState.PLAYER_IDLE;
                                }
                            }
                        }
                        break;

                    case GameState.INVENTORY_START_MOVE: // moved inventory to board
                        // Called on every frame until an outside component changes the state.
                        m_boardBalls.MoveInventory();
                        break;

                    case GameState.INVENTORY_MOVING: // moved inventory to cell
                        break;

                    case GameState.INVENTORY_MOVED: // moved inventory to cell
                        // Same 50 percent check as in the tutorial branch. The game is saved and
                        // returned to idle only if UseInventory left the state unchanged.
                        m_progressPercent = GetProgressPercent();
                        m_boardBalls.UseInventory(); // replace VALIDATE_OPPONENT_STEP for inventory
                        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
                        {
                            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
                        }
                        if (m_state == GameState.INVENTORY_MOVED)
                        {
                            Save();
                            m_state = GameState.PLAYER_IDLE;
                        }
                        break;

                    case GameState.REQUEST_PLAYER_WON:
                        // OnGameFinished has already marked the game finished, so this Save
                        // deletes the saved game and Commit stores that. The life taken at the
                        // first move is returned, and the rubies are recorded with the score.
                        m_playerMadeMove = false;
                        ReturnLifeLimit(true);
                        UpdateLevelsRubiesSystem(true);
                        Save(); // save before SaveAndSync
                        Backup.instance.Commit();
                        // Logged as PLAYER_WON at once, while PLAYER_WON itself logs again when
                        // the wait ends.
                        BackOffice(GameState.PLAYER_WON);
                        m_state = GameState.WAIT_PLAYER_WON;
                        m_waitEndTime = Time.time + WAIT_PLAYER_WON_DURATION;
                        break;

                    case GameState.WAIT_PLAYER_WON:
                        // Besides the one-second pause, waits until no ruby is pending and the
                        // collect-ruby effect has finished.
                        if (Time.time >= m_waitEndTime && !m_rubyScoreSystem.isRubyDelayed && !m_boardBalls.boardEffects.isCollectRubyEffect)
                        {
                            m_state = GameState.PLAYER_WON;
                        }
                        break;

                    case GameState.PLAYER_WON:
                        // Same win sequence as TUTOR_END, plus a backup commit. New inventory
                        // types are granted only when the current map level was won.
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();
                        UpdateSocial();
                        Backup.instance.Commit();
                        BackOffice(m_state);

                        if (m_isCurrentLevel)
                        {
                            IList<InventoryType> newInventory = Inventory.instance.GetNewOpenedTypes(m_levelNum);
                            if (newInventory == null || newInventory.Count == 0)
                            {
                                m_state = GameState.SHOW_WIN;
                            }
                            else
                            {
                                foreach (InventoryType type in newInventory)
                                {
                                    Inventory.instance.AddAndSave(type, PRESENTED_INVENTORY_COUNT, false);
                                }
                                m_state = GameState.PRESENT_NEW_INVENTORY_IDLE;
                            }
                        }
                        else
                        {
                            m_state = GameState.SHOW_WIN;
                        }
                        break;

                    case GameState.PRESENT_NEW_INVENTORY_IDLE:
                        m_state = GameState.SHOW_WIN;
                        break;

                    case GameState.SHOW_WIN:
                        m_dfGameEvents.ShowWin();
                        m_audioSound.Win();
                        m_musicManager.state = MusicState.Win;
                        ShowFireworks();
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.REQUEST_PLAYER_LOOSE:
                        // The wizard and the tutorial text are hidden before the loss pause. Save
                        // here deletes the saved game because the game is already finished.
                        InitAvatarWizard(false);
                        m_dfGameEvents.HideTutorialText();
                        Save(); // save and hide popup wnd must be before SaveAndSync
                        Backup.instance.Commit();
                        m_state = GameState.WAIT_PLAYER_LOOSE;
                        m_waitEndTime = Time.time + WAIT_OPPONENT_WON_DURATION;
                        break;

                    case GameState.WAIT_PLAYER_LOOSE:
                        if (Time.time >= m_waitEndTime)
                        {
                            m_state = GameState.PLAYER_LOOSE;
                        }
                        break;

                    case GameState.PLAYER_LOOSE:
                        // The loss screen waits in WAIT_PLAYER_GAVE_UP for OnContinueAfterLost or
                        // OnPlayerGaveUp.
                        m_dfGameEvents.ShowLoose();
                        m_audioSound.Loose();
                        m_musicManager.state = MusicState.Loose;
                        BackOffice(m_state);
                        m_state = GameState.WAIT_PLAYER_GAVE_UP;
                        break;

                    case GameState.WAIT_PLAYER_GAVE_UP:
                        break;

                    case GameState.PLAYER_GAVE_UP:
                        // The attempt is over without a win, so the life limit is returned with
                        // false.
                        m_playerMadeMove = false;
                        ReturnLifeLimit(false);
                        BackOffice(m_state);
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.HELP:
                        break;

                    case GameState.CLEAR:
                        // Set by ShowMapOrLevelsMenu when a finished map game is left; clears the
                        // selection and the balls once and then idles.
                        Inventory.instance.ClearSelection();
                        m_boardBalls.Clear();
                        m_state = GameState.GAME_IDLE;
                        break;

                    case GameState.GAME_IDLE:
                        break;

                    case GameState.GAME_INFO_GAME_IDLE:
                        break;
                }
            }
        }

        // Runs after the switch in every state, including START, so level time includes intro and
        // idle periods.
        m_levelTimeSec += Time.deltaTime;

    } // Update

    /// <summary>
    /// Sends analytics and log entries only in the player version. The stored level score and
    /// rubies are read first, with 0 used when the level has none.
    /// </summary>
    void BackOffice(GameState state, int inventory = 0)
    {
        if (Settings.isPlayerVersion)
        {
            int score = 0;
            int stars = 0;
            LevelScore levelScore = CommonSpace.instance.levelsRubySystem.GetLevelScore(m_levelNum);
            if (levelScore != null)
            {
                score = levelScore.score;
                stars = levelScore.rubies;
            }
            CommonSpace.instance.backOffice.GameAnalytics(state, m_levelNum, inventory, m_playerAttempts, m_levelTimeSec, m_isCurrentLevel, m_isTrueTutorial);

            if (state == GameState.REQUEST_PLAYER_WON && m_isCurrentLevel && m_levelNum == 5)
            {
                TrackerAdX.instance.LevelReached();
            }

            // Logs key–value pairs; "sh" is the shield size, total moves minus attempts.
            CommonSpace.instance.gameLog.Log("s", state.ToString(), "l", m_levelNum, "lv", m_livesSystem.lives, "sc", score, "st", stars, "m", m_playerTotalMoves, "sh",
                m_playerTotalMoves - m_playerAttempts);
            // The collected log is sent only when an attempt ends: a win, a give-up or the end of
            // the tutorial.
            if (state == GameState.PLAYER_WON || state == GameState.PLAYER_GAVE_UP || state == GameState.TUTOR_END)
            {
                CommonSpace.instance.gameLog.Send();
            }
        }
    }

    /// <summary>
    /// Called from the loss screen; the PLAYER_GAVE_UP case then returns the life limit and idles.
    /// </summary>
    public void OnPlayerGaveUp()
    {
        m_state = GameState.PLAYER_GAVE_UP;
    }

    /// <summary>
    /// Adds the same number to total moves and attempts, so the shield gap stays the same; for
    /// example 0/0 plus 5 gives 5/5. Clearing m_gameFinished lets Save write the game again.
    /// </summary>
    public void OnContinueAfterLost(int movesToAdd, InventoryType inventoryToAdd, int inventoryCount)
    {
        SetPlayerMoves(m_playerTotalMoves + movesToAdd, m_playerAttempts + movesToAdd);
        Inventory.instance.AddAndSave(inventoryToAdd, inventoryCount, true);
        m_gameFinished = false;
        m_state = GameState.PLAYER_IDLE;
        m_musicManager.state = MusicState.Game;
    }

    public void OnIntroClosedToPlay()
    {
        // Closing the intro starts the avatar fly-in of the matching branch.
        m_state = m_isTutorial ? GameState.TUTOR_AVATARS : GameState.AVATARS;
    }

    void UpdateSocial()
    {
        // Social data is updated only for map games outside editor mode.
        if (m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode)
        {
            CommonSpace.instance.UpdateSocial();
        }
    }

    void UpdateLevelsRubiesSystem(bool withScore)
    {
        if (m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode)
        {
            // Ruby updates made during play pass withScore false, so only the rubies are stored;
            // the score is stored and sent to the social scores when the game is won.
            CommonSpace.instance.levelsRubySystem.SaveLevelAndAddRubies(m_levelNum, withScore ? m_rubyScoreSystem.score : 0, m_rubyScoreSystem.rubies);
            if (withScore)
            {
                CommonSpace.instance.socialConnect.UpdateLevelsScores(CommonSpace.instance.levelsRubySystem);
            }
        }
    }

    void InitAvatars()
    {
        // Creates the hidden default monster avatar only if none exists yet; InitAvatarMonster
        // replaces it later.
        if (m_avatarMonster == null)
        {
            m_avatarMonster = Instantiate(avatarMonsterPrefab) as GameObject;
            m_avatarMonster.SetActive(false);
            m_avatarMonster.transform.parent = transform.parent;
            Helper.SetGameEffectLayer(m_avatarMonster);
        }
    }

    // test
    public GameObject monsterAvatar
    {
        get
        {
            return m_avatarMonster;
        }
    }

    /// <summary>
    /// Colour c uses slot c + 1, and anything out of range uses the common slot 0. For example,
    /// with six slots colour 4 gives slot 5 and colour 5 gives slot 0.
    /// </summary>
    public GameObject GetBallAvatar(int colorType)
    {
        if (colorType < 0 || colorType >= m_avatarBalls.Length-1)
        {
            return m_avatarBalls[0];
        }
        return m_avatarBalls[colorType + 1];
    }

    /// <summary>
    /// Also falls back to the common position when the colour's avatar is hidden, because that
    /// colour has no target.
    /// </summary>
    public Vector3 GetBallAvatarPosition(int colorType)
    {
        Vector3 result;
        if (colorType < 0 || colorType >= m_avatarBalls.Length-1 || !m_avatarBalls[colorType + 1].activeSelf)
        {
            result = m_avatarBallPositions[0]; // common
        }
        else
        {
            result = m_avatarBallPositions[colorType + 1]; // colored
        }
        return result;
    }

    public BoardBalls boardBalls { get { return m_boardBalls; } }

	// properties ********************************************************************
    public DFGameEvents gameEvents { get { return m_dfGameEvents;}}
    /// <summary>
    /// Must be set before START is handled, because InitGame chooses the game data and the level
    /// number from it.
    /// </summary>
    public bool isMapGame { get { return m_isMapGame; } set { m_isMapGame = value; } }
    /// <summary>
    /// The setter is how the board and the UI drive transitions; the machine does not check setter
    /// values.
    /// </summary>
    public GameState state { get { return m_state; } set { m_state = value; } }
    public bool isTutorial { get { return m_isTutorial; } }
    public bool isTrueTutorial { get { return m_isTrueTutorial; } }
    public Tutorial tutorial { get { return m_tutorial; } }
    public float levelTimeSec { get { return m_levelTimeSec; } }
    public BoardData boardData { get { return m_boardData; } }
    public bool gameFinished { get { return m_gameFinished; } }
    public int levelNum { get { return m_levelNum; } }
    public int totalMonstersToCatch { get { return m_totalMonstersToCatch; } }
    public int[] playerTargets { get { return m_playerTargets; } }
    public int[] playerScore { get { return m_playerScore; } }
    public int playerCommonTarget { get { return m_playerCommonTarget; } }
    public int playerCommonScore { get { return m_playerCommonScore; } }
    public int totalPlates { get { return m_totalPlates; } }
    public int pickedPlates { get { return m_pickedPlates; } }
    public int totalFigures { get { return m_totalFigures; } }
    public int pickedFigures { get { return m_pickedFigures; } }
    public FMatrix figureMatrix { get { return m_figureMatrix; } }
    public RubyScoreSystem rubyScoreSystem { get { return m_rubyScoreSystem; } }
    public LooseReason looseReason { get { return m_looseReason; } }

	// methods ********************************************************************
	public void BuyInventory(InventoryItem item)
	{
		m_dfGameEvents.ShowBuyInventory(item);
	}
	

    /// <summary>
    /// For example, a board chain length of 5 becomes 4 while the Reducer is selected and active.
    /// </summary>
    public int chainLength
    {
        get
        {
            return Inventory.instance.selected == InventoryType.Reducer && m_isReducerActive ?
                m_boardData.parameters.chainLength - 1 : m_boardData.parameters.chainLength;
        }
    }

    /// <summary>
    /// Lives limit play only in player-version map games; elsewhere this is always true.
    /// </summary>
    public bool hasLife
    {
        get
        {
            if (m_isMapGame && Settings.isPlayerVersion)
            {
                return m_livesSystem.lives > 0;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// A give-up applies only to map games outside editor mode, outside the tutorial, and after the
    /// player has moved.
    /// </summary>
    public bool IsGiveUp()
    {
        return m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode && !m_isTutorial && m_playerMadeMove;
    }

    public void LooseLifeTemporary()
    {
        // The life is taken and returned only in player-version map games outside the tutorial.
        if (m_isMapGame && !m_isTutorial && Settings.isPlayerVersion)
        {
            m_livesSystem.LooseLifeTemporary();
        }
    }

    public void ReturnLifeLimit(bool withLife)
    {
        if (m_isMapGame && !m_isTutorial && Settings.isPlayerVersion)
        {
            m_livesSystem.ReturnLifeLimit(withLife);
        }
    }

    /// <summary>
    /// Stores both counters and pushes them to the UI; callers keep attempts at or below total.
    /// </summary>
    void SetPlayerMoves(int total, int attempts)
    {
        m_playerTotalMoves = total;
        m_playerAttempts = attempts;

        m_dfGameEvents.SetPlayerMoves(total, attempts);
    }

    /// <summary>
    /// Used only on Survival boards; on other kinds the score fields stay as they are. The delayed
    /// call reads the fields when it runs, so it shows their newest values.
    /// </summary>
    void SetPlayerScore(int common, int[] scores, bool afterDelay)
    {
        if (m_boardData != null && m_boardData.kind != GameKind.Survival)
        {
            return;
        }

        m_playerCommonScore = common;
        m_playerScore = scores;
        LeanTween.delayedCall(afterDelay ? TUTOR_SHOW_CHAINS_DURATION : 0, () =>
        {
            m_dfGameEvents.SetPlayerScore(m_playerCommonTarget, m_playerTargets, m_playerCommonScore, m_playerScore);
        });
    }

    /// <summary>
    /// Like the other setters, it does nothing on non-Survival boards, so the targets there stay as
    /// last set.
    /// </summary>
    void SetPlayerTargets(int common, int[] targets)
    {
        if (m_boardData != null && m_boardData.kind != GameKind.Survival)
        {
            return;
        }

        m_playerCommonTarget = common;
        m_playerTargets = targets;
    }

    /// <summary>
    /// Used only on Terminator boards. The UI shows the caught count: with total 10 and toCatch 3
    /// it receives 10 and 7, after 1.7 seconds when afterDelay is set.
    /// </summary>
    void SetMonsters(int total, int toCatch, bool afterDelay = false)
    {
        if (m_boardData != null && m_boardData.kind != GameKind.Terminator)
        {
            return;
        }

        m_totalMonsters = total;
        m_totalMonstersToCatch = toCatch;

        LeanTween.delayedCall(afterDelay ? 1.7f : 0, () =>
        {
            m_dfGameEvents.SetMonsters(m_totalMonsters, m_totalMonsters - m_totalMonstersToCatch);
        });
    }

    /// <summary>
    /// Used only on Plates boards; the UI update is delayed by the chain display time when
    /// afterDelay is set.
    /// </summary>
    void SetPlates(int total, int picked, bool afterDelay)
    {
        if (m_boardData != null && m_boardData.kind != GameKind.Plates)
        {
            return;
        }

        m_totalPlates = total;
        m_pickedPlates = picked;

        LeanTween.delayedCall(afterDelay ? TUTOR_SHOW_CHAINS_DURATION : 0, () =>
        {
            m_dfGameEvents.SetPlates(m_totalPlates, m_pickedPlates);
        });
    }

    /// <summary>
    /// Used only on Figures boards; the UI update is delayed by the chain display time when
    /// afterDelay is set.
    /// </summary>
    void SetFigures(int total, int picked, bool afterDelay)
    {
        if (m_boardData != null && m_boardData.kind != GameKind.Figures)
        {
            return;
        }

        m_totalFigures = total;
        m_pickedFigures = picked;

        LeanTween.delayedCall(afterDelay ? TUTOR_SHOW_CHAINS_DURATION : 0, () =>
        {
            m_dfGameEvents.SetFigures(m_totalFigures, m_pickedFigures);
        });
    }

    void SetGameFinished(bool value)
    {
        m_gameFinished = value;

        // Only a true value tells the game data that the current board is finished; false just
        // clears the flag.
        if (m_gameFinished)
        {
            Settings.instance.GetGameData(m_isMapGame).FinishCurrentBoard();
        }
    }

    void SetPlayerWon(bool value)
    {
        Settings.instance.GetGameData(m_isMapGame).SetPlayerWon(value);
    }

    // general API ********************************************************************
    public void OnBeforeStart()
    {
        HideAllAvatars();
    }

    public void OnReturnToGame()
    {
        // Coming back while the intro is shown restarts the level through START. The fire sound is
        // switched on again if any cell is burning.
        if (m_state == GameState.INTRO_IDLE || m_state == GameState.INTRO)
        {
            m_state = GameState.START;
        }
        m_boardBalls.boardEffects.FireSoundEffect(m_boardCells.fireCellCount > 0);
    }

    public void InitGame()
    {
        // Every per-attempt flag and counter is reset first, because InitGame also runs for
        // restarts on the same component.
        m_isTutorialNewFigureShown = false;
        m_isTutorContinuePlayerStep = false;
        m_isTutorNoSourcePlayerStep = false;
        m_levelTimeSec = 0;
        CommonSpace.instance.backOffice.ResetCounters();
        m_lastEffectiveHitTime = 0;
        m_isFindAndHightlightChains = false;
        m_isReducerActive = false;
        m_dfGameEvents.highlightMask.HideInstantly();
        ReturnLifeLimit(false); // if TestPlay
        m_boardCells.HideSourceTargetPath(); // for failed search or didn't have enough moves
        CommonSpace.instance.usedInventories = 0;
        InitAvatarWizard(false);
        m_playerMadeMove = false;
        m_musicManager.state = MusicState.Game;
        m_looseReason = LooseReason.Unknown;

        m_dfGameEvents.HideTutorialText();
        m_dfGameEvents.ClearScore();
        SetMonsters(0, 0);

        m_audioSound.StartLevel();
        Inventory.instance.ClearSelection();
        // Inventory is loaded and the new game started before the game data is read, so
        // m_boardData describes the board about to be played.
        Inventory.instance.Load(true); // initialized at MapMenuPopUpWnd or from LevelsMenuWnd
        Settings.instance.StartNewGame(m_isMapGame);
        GameData gameData = Settings.instance.GetGameData(m_isMapGame); // main version - without map
        m_boardData = gameData.boardData;
        m_isCurrentLevel = false;
        m_levelNum = 0;

        // Map games take the level number from the game data, and other games look it up by the
        // board's full name.
        if (m_isMapGame)
        {
            m_levelNum = gameData.levelNum;
        }
        else
        {
            m_levelNum = CommonSpace.instance.mapModel.GetLevelNumForLevelName(m_boardData.fullName);
        }

        // Retries are counted only for the map's current level outside editor mode; a different
        // level number restarts the count at 1.
        if (m_isMapGame && !CommonSpace.instance.mapModel.isEditorMode)
        {
            int levelNum = CommonSpace.instance.mapModel.GetCurrentLevelNum();
            m_isCurrentLevel = m_levelNum == levelNum;
            if (m_isCurrentLevel)
            {
                if (levelNum == Backup.instance.currLevelNum)
                {
                    Backup.instance.currLevelRetries++;
                }
                else
                {
                    Backup.instance.currLevelNum = levelNum;
                    Backup.instance.currLevelRetries = 1;
                }
            }
        }

        m_dfGameEvents.bottomBarMain.ShowInfo();
        Tutorial tutorial = new Tutorial(gameData.boardDataFile);
        // The tutorial is used when the board's data file has any steps. A saved game turns it off
        // again below.
        m_isTutorial = tutorial.Count > 0;
        m_isTrueTutorial = m_isTutorial && !m_boardData.isGeneralView; // general tutroial is designed to test game logic and has few steps and invalid source & target
        if (m_isTutorial)
        {
            m_dfGameEvents.SetTutorialText(string.Empty);
            UpdateWizardAvatarPosition();
        }
        // The previous attempt's tutorial is cleared before it is replaced or dropped.
        if (m_tutorial != null)
        {
            m_tutorial.Clear();
        }
        m_tutorial = m_isTutorial ? tutorial : null;

        // Must come after m_boardData and m_levelNum are set, because it reads both.
        InitRubyScoreSystem();
        BallView.ResetAnimationCounter();
        // The board is rebuilt first, so FromSavedGameData can overwrite it with the saved cells
        // and balls.
        CreateGame(); // process m_tutorial
        // A restored game skips the intro and the tutorial. It reapplies the loaded counters to
        // the UI, shows all avatars without the fly-in and resumes at PLAYER_IDLE, where
        // ValidateNoMovables can still end the game or force an opponent step.
        if (FromSavedGameData())
        {
            m_isTutorial = false;
            switch (m_boardData.kind) // override PlayerScore & Targets from savedData
            {
                case GameKind.Survival: // custom game with background music
                    SetPlayerTargets(m_boardData.parameters.playerCommonTarget, m_boardData.parameters.playerTargets);
                    // With false, a new score array is made only if the saved data did not provide
                    // one.
                    InitPlayerScore(false); // already loaded by FromSavedGameData
                    SetPlayerScore(m_playerCommonScore, m_playerScore, false);
                    SetPlayerMoves(m_playerTotalMoves, m_playerAttempts);
                    break;
                case GameKind.Terminator:
                    m_boardBalls.InitTotalMonsters();
                    SetMonsters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch());
                    SetPlayerMoves(m_playerTotalMoves, m_playerAttempts);
                    break;
                case GameKind.Plates:
                    SetPlates(m_boardData.parameters.plates, m_pickedPlates, false);
                    SetPlayerMoves(m_playerTotalMoves, m_playerAttempts);
                    break;
                case GameKind.Figures:
                    InitFigureGenerator();
                    // A saved game without an "fm" key gets a new random figure.
                    if (m_figureMatrix == null)
                    {
                        GenerateFigure();
                    }
                    SetFigures(m_boardData.parameters.figures, m_pickedFigures, false);
                    SetPlayerMoves(m_playerTotalMoves, m_playerAttempts);
                    break;
            }
            ShowRequiredAvatars(false);
            m_boardCells.InitFlagsAndPlates(); // UI(m_boardBallScrollListWnd.UpdateBoard())
            PlaceBackground();
            PositionBoard();
            SetGameFinished(false);
            m_state = GameState.PLAYER_IDLE;
            ValidateNoMovables();
        }
        else
        {
            // For a new game the main avatars stay hidden and only the stones appear. They fly in
            // later, in the AVATARS state.
            HideAllAvatars();
            switch (m_boardData.kind) // override PlayerScore & Targets from savedData
            {
                case GameKind.Survival: // custom game with background music
                    SetPlayerTargets(m_boardData.parameters.playerCommonTarget, m_boardData.parameters.playerTargets);
                    InitPlayerScore(true); // clear old score
                    SetPlayerScore(0, m_playerScore, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Terminator:
                    m_boardBalls.InitTotalMonsters();
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    SetMonsters(m_boardBalls.totalMonstersToEmit, m_boardBalls.GetTotalMonstersToCatch());
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Plates: // FIGURE OR PLATE
                    SetPlates(m_boardData.parameters.plates, 0, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    ShowRequiredAvatars(true);
                    break;
                case GameKind.Figures:
                    InitFigureGenerator();
                    ClearFigure();
                    // Tutorial figures come from step keys through ShowFigureFromTutorial, so no
                    // random figure is made.
                    if (!m_isTutorial)
                    {
                        GenerateFigure();
                    }
                    SetFigures(m_boardData.parameters.figures, 0, false);
                    SetPlayerMoves(m_boardData.parameters.playerMoves, m_boardData.parameters.playerMoves);
                    break;
            }
            PlaceBackground();
            PositionBoard();
            SetGameFinished(false);
            m_state = m_isTutorial ? GameState.TUTOR_INTRO : GameState.INTRO;
        }
        m_boardBalls.boardEffects.FireSoundEffect(m_boardCells.fireCellCount > 0);
        m_dfGameEvents.OnStartLevel(m_levelNum);
        m_dfGameEvents.UpdateColorCount(m_boardData.parameters.numColors);
        // The combo hint shows when a restored hit series is still running.
        m_dfGameEvents.ShowFutureCombo(m_countHitSeries > 0);
        m_dfGameEvents.ShowTutorialInventory(null);
        m_dfGameEvents.ShowButtonContinue(false);

        CommonSpace.instance.socialConnect.UpdateLevelDate(m_levelNum);
    }

    /// <summary>
    /// The board's ruby factors are used unless its rubyFull is 0; then the level table supplies
    /// the factors and the full percentage. The maximum ruby count always comes from the table, and
    /// rubyFactors must have at least four entries.
    /// </summary>
    public void InitRubyScoreSystem()
    {
        float percentFull = m_boardData.parameters.rubyFull;
        float factor1 = m_boardData.parameters.rubyFactors[0];
        float factor2 = m_boardData.parameters.rubyFactors[1];
        float factor3 = m_boardData.parameters.rubyFactors[2];
        float factor4 = m_boardData.parameters.rubyFactors[3];
        RubyFactorsData factorsData = CommonSpace.instance.levelsRubySystem.levelsStarsFactorTable.GetStarsFactorData(m_levelNum);
        int maxRubyCount = factorsData.count;
        if (percentFull == 0)
        {
            factor1 = factorsData.factor1;
            factor2 = factorsData.factor2;
            factor3 = factorsData.factor3;
            factor4 = factorsData.factor4;
            percentFull = factorsData.full;
        }
        int stars = CommonSpace.instance.levelsRubySystem.GetStarsForLevel(m_levelNum);
        m_rubyScoreSystem.Init(maxRubyCount, GetUnitsToCollect(), m_boardData.parameters.playerMoves, factor1, factor2, factor3, factor4, percentFull, stars);
        m_rubyScoreSystem.enable = true;
    }

    void InitFigureGenerator()
    {
        if (m_figureGenerator == null)
        {
            m_figureGenerator = new FigureGenerator();
        }
    }

    void ClearFigure()
    {
        m_figureMatrix = null;
    }

    /// <summary>
    /// Needs InitFigureGenerator to have run; the result replaces the current figure.
    /// </summary>
    void GenerateFigure()
    {
        // difficulty: Easy = 0; Medium = 1; Hard = 2;
        m_figureMatrix = m_figureGenerator.GetRandomFigure(m_boardData.parameters.difficulty, Settings.instance.isStrictFigures);
    }

    /// <summary>
    /// Applies a step's figure key at most once until a figure is collected, then shows the figure
    /// on the indicator and as a new figure.
    /// </summary>
    void ShowFigureFromTutorial()
    {
        if (m_boardData.kind == GameKind.Figures && m_tutorial.currentStep.figureKey != null && !m_isTutorialNewFigureShown)
        {
            m_figureMatrix = m_figureGenerator.FromKey(m_tutorial.currentStep.figureKey);
            UpdateAvatarFigure();
            ShowNewFigure();
            m_isTutorialNewFigureShown = true;
        }
    }

    /// <summary>
    /// Survival adds the common target to all colour targets; for example 10 plus {5, 0, 3} gives
    /// 18. Terminator uses the size of the monster queue, and kinds not listed give 0.
    /// </summary>
    int GetUnitsToCollect()
    {
        int totalUnits = 0;
        switch (m_boardData.kind)
        {
            case GameKind.Plates:
                totalUnits = m_boardData.parameters.plates;
                break;
            case GameKind.Figures:
                totalUnits = m_boardData.parameters.figures;
                break;
            case GameKind.Survival:
                totalUnits = m_boardData.parameters.playerCommonTarget;
                foreach (int target in m_boardData.parameters.playerTargets)
                {
                    totalUnits += target;
                }
                break;
            case GameKind.Terminator:
                totalUnits = m_boardData.parameters.monsterQueue.GetTotalMonstersCount();
                break;
        }
        return totalUnits;
    }

    /// <summary>
    /// The array is always made with seven entries; without zeroes, an existing array is kept as it
    /// is.
    /// </summary>
    void InitPlayerScore(bool zeroes)
    {
        if (zeroes || m_playerScore == null)
        {
            m_playerScore = new int[7];
        }
    }

    void HideAllAvatars()
    {
        // Hides every kind's avatar; passing 0 hides the stones.
        InitAvatarMonster(false);
        InitAvatarBalls(false);
        InitAvatarPlate(false);
        InitAvatarFigure(false);
        InitAvatarStones(0);
    }

    /// <summary>
    /// Shows the avatars for the board's kind and hides the others. stonesOnly keeps the main
    /// avatar hidden so it can fly in later, but Figures boards always show the figure indicator.
    /// </summary>
    void ShowRequiredAvatars(bool stonesOnly)
    {
        switch (m_boardData.kind)
        {
            case GameKind.Survival: // custom game =with background music
                InitAvatarMonster(false);
                if (!stonesOnly)
                {
                    InitAvatarBalls(true);
                }
                InitAvatarPlate(false);
                InitAvatarFigure(false);
                // One stone for each counter with a target: the common target plus each colour
                // with a target above zero.
                InitAvatarStones(GetPlayerTargetsCount());
                break;
            case GameKind.Terminator:
                if (!stonesOnly)
                {
                    InitAvatarMonster(true);
                }
                InitAvatarBalls(false);
                InitAvatarPlate(false);
                InitAvatarFigure(false);
                InitAvatarStones(1);
                break;
            case GameKind.Plates: // FIGURE OR PLATE
                InitAvatarMonster(false);
                InitAvatarBalls(false);
                if (!stonesOnly)
                {
                    InitAvatarPlate(true);
                }
                InitAvatarFigure(false);
                InitAvatarStones(1);
                break;
            case GameKind.Figures:
                InitAvatarMonster(false);
                InitAvatarBalls(false);
                InitAvatarPlate(false);
                InitAvatarFigure(true);
                InitAvatarStones(1);
                if (!m_isTutorial)
                {
                    UpdateAvatarFigure();
                    ShowNewFigure();
                }
                break;
        }
    }

    /// <summary>
    /// Survival balls are spread 4 units apart, centred on x = 0. Three active balls start at 3 / 2
    /// × 4 = 4 and land at 4, 0 and −4. Two start at 1 × 4 − 2 = 2 and land at 2 and −2.
    /// </summary>
    void FlyAvatars()
    {
        switch (m_boardData.kind)
        {
            case GameKind.Survival: // custom game with background music
                {
                    float offsetX = 4;
                    int count = 0;
                    foreach (GameObject ball in m_avatarBalls)
                    {
                        if (ball.activeSelf)
                        {
                            count++;
                        }
                    }
                    float minX = count / 2 * offsetX;
                    if (count % 2 == 0)
                    {
                        minX -= offsetX * 0.5f;
                    }
                    foreach (GameObject ball in m_avatarBalls)
                    {
                        if (ball.activeSelf)
                        {
                            FlyAvatar(ball, minX);
                            minX -= offsetX;
                        }
                    }
                }
                break;
            case GameKind.Terminator:
                FlyAvatar(m_avatarMonster, 0);
                break;
            case GameKind.Plates: // FIGURE OR PLATE
                FlyAvatar(m_avatarPlate, 0);
                break;
            case GameKind.Figures:
                break;
        }
    }

    /// <summary>
    /// Switches between the child renderers named "AvatarSwordTile" and "AvatarSwordTileFull", on
    /// Plates boards only.
    /// </summary>
    void ShowFullPlate(GameObject plate, bool isFull)
    {
        if (m_boardData.kind == GameKind.Plates)
        {
            Transform empty = plate.transform.FindChild("AvatarSwordTile");
            Transform full = plate.transform.FindChild("AvatarSwordTileFull");
            empty.renderer.enabled = !isFull;
            full.renderer.enabled = isFull;
        }
    }

    /// <summary>
    /// The avatar starts at scale zero at (xOffset, 1.5, −3). It grows to four times its size in
    /// 0.5 s and shrinks back over 1.2 s. The move starts after 0.5 − 0.4 = 0.1 s and lasts 1.2 +
    /// 0.4 = 1.6 s, so it arrives 1.7 s after the start.
    /// </summary>
    void FlyAvatar(GameObject obj, float xOffset)
    {
        ShowFullPlate(obj, true);
        float delay = 0.5f;
        float flyDuration = 2 - delay - 0.3f;
        float showFigDuration = SHOW_FIGURE_DURATION;
        Vector3 pos = obj.transform.position;
        Vector3 scale = obj.transform.localScale;
        Helper.SetGameEffectLayer(obj);
        obj.transform.localScale = Vector3.zero;
        obj.transform.position = new Vector3(xOffset, 1.5f, -3);
        LeanTween.scale(obj, scale * 4, delay).setOnComplete(x =>
        {
            LeanTween.scale(obj, scale, flyDuration).setEase(LeanTweenType.linear);
        });
        LeanTween.move(obj, pos, flyDuration + showFigDuration).setDelay(delay - showFigDuration).setEase(LeanTweenType.easeInOutExpo).setOnComplete(x =>
        {
            Helper.SetDefaultLayer(obj);
            ShowFullPlate(obj, false);
        });
    }

    /// <summary>
    /// Shows at most three stones, one under each score counter position. Their size follows the
    /// camera: an orthographic size of 6 gives height 0.5, scale 1 and a lift of 0.05.
    /// </summary>
    void InitAvatarStones(int cnt)
    {
        if (avatarStonePrefab != null)
        {
            if (cnt > 0)
            {
                if (m_avatarStones == null)
                {
                    m_avatarStones = new GameObject[3];
                    for (int i = 0; i < 3; i++)
                    {
                        m_avatarStones[i] = Instantiate(avatarStonePrefab) as GameObject;
                        m_avatarStones[i].transform.parent = transform.parent;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    GameObject go = m_avatarStones[i];
                    go.SetActive(i < cnt);
                    if (i < cnt)
                    {
                        float height = Camera.main.orthographicSize / 12;
                        float yOffset = height * 0.1f;
                        Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[i]);
                        pos.z = go.transform.position.z;
                        pos.y += yOffset;
                        go.transform.position = pos;
                        float scale = height * 2;
                        go.transform.localScale = new Vector3(scale, scale, 1.0f);
                    }
                }
            }
            else if (m_avatarStones != null)
            {
                foreach (GameObject go in m_avatarStones)
                {
                    go.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Counts the common target when it is above zero, plus each colour target above zero; {0, 4,
    /// 0, 2} with a common target of 0 gives 2.
    /// </summary>
    int GetPlayerTargetsCount()
    {
        int result = m_playerCommonTarget > 0 ? 1 : 0;
        for (int i = 0; i < m_playerTargets.Length; i++)
        {
            if (m_playerTargets[i] > 0)
            {
                result++;
            }
        }
        return result;
    }

    public void HideWizardAvatar()
    {
        InitAvatarWizard(false);
    }

    void InitAvatarWizard(bool show)
    {
        m_dfGameEvents.InitAvatarWizard(show);
    }

    void UpdateWizardAvatarPosition() // GUIManager must be initialized (!dfGUI=null)
    {
        // Passes true when an inventory is being chosen or is selected, or when the current
        // tutorial step points at the inventory.
        m_dfGameEvents.UpdateWizardAvatarPosition(m_state == GameState.TUTOR_PLAYER_SELECT_INVENTORY || Inventory.instance.selected != null || m_tutorial != null && m_tutorial.currentStep != null &&
            (m_tutorial.currentStep.gameInfoElement == GameInfoElement.AllInventory || m_tutorial.currentStep.inventory != null));
    }

    /// <summary>
    /// Any existing monster avatar is destroyed first, so each call with show = true makes a fresh
    /// one above the first score counter.
    /// </summary>
    void InitAvatarMonster(bool show)
    {
        if (m_avatarMonster != null)
        {
            Destroy(m_avatarMonster);
            m_avatarMonster = null;
        }
        if (show && m_avatarMonster == null)
        {
            GameObject monsterPrefab = GetMonsterAvatarPrefab(m_boardData);
            m_avatarMonster = Instantiate(monsterPrefab) as GameObject;
            m_avatarMonster.transform.parent = transform.parent;
            AnimateAvatarMonster(monsterPrefab, m_avatarMonster);

            float offsetY = OPPONENT_MOVING_DURATION;
            Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[0]);
            pos.z = m_avatarMonster.transform.position.z;
            pos.y += offsetY;
            m_avatarMonster.transform.position = pos;
        }
    }

    /// <summary>
    /// The type of the first queued monster picks the prefab; other types use the default monster
    /// prefab. The queue must have at least one entry.
    /// </summary>
    GameObject GetMonsterAvatarPrefab(BoardData bd)
    {
        GameObject monsterPrefab = null;
        MonsterParam p = bd.parameters.monsterQueue[0];
        switch (p.type)
        {
            case ArtefactType.Digger:
                monsterPrefab = avatarDiggerBwPrefab;
                break;
            case ArtefactType.ColorDigger:
                monsterPrefab = avatarDiggerColoredPrefab;
                break;
            case ArtefactType.Turtle:
                monsterPrefab = avatarJellyfishBwPrefab;
                break;
            case ArtefactType.ColorFrog:
                monsterPrefab = avatarJellyfishColoredPrefab;
                break;
            case ArtefactType.Monster1:
                monsterPrefab = avatarMonster1BwPrefab;
                break;
            case ArtefactType.ColorMonster1:
                monsterPrefab = avatarMonster1ColoredPrefab;
                break;
        }
        if (monsterPrefab == null)
        {
            monsterPrefab = avatarMonsterPrefab;
        }
        return monsterPrefab;
    }

    /// <summary>
    /// Only the digger avatars get the "left" animation trigger.
    /// </summary>
    void AnimateAvatarMonster(GameObject prefab, GameObject avatar)
    {
        if (prefab == avatarDiggerBwPrefab || prefab == avatarDiggerColoredPrefab)
        {
            Animator monsterAnim = avatar.GetComponent<Animator>();
            if (monsterAnim != null)
            {
                monsterAnim.SetTrigger(AnimatorId.instance.left);
            }
        }
    }

    /// <summary>
    /// Avatars are created once, sized from m_playerTargets at that time, and reused later. Slot 0,
    /// the common target, is not coloured, because ColorAvatarBall ignores colour −1.
    /// </summary>
    void InitAvatarBalls(bool show)
    {
        if (!show)
        {
            if (m_avatarBalls != null)
            {
                for(int i=0; i<m_avatarBalls.Length; i++)
                {
                    AnimateBallAvatar(i, false, false);
                    m_avatarBalls[i].SetActive(false);
                }
            }
        }
        else if (avatarBallPrefabs.Length > 0)
        {
            if (m_avatarBalls == null)
            {
                m_avatarBallPositions = new Vector3[m_playerTargets.Length + 1];
                BallMaterial bm = new BallMaterial(BallMaterial.MaterialsEnum.Dweller);
                m_avatarBalls = new GameObject[m_playerTargets.Length + 1];
                bool animEnabled = !CommonSpace.instance.isSmallMemory;
                for (int i = 0; i < m_avatarBalls.Length; i++)
                {
                    GameObject prefab = (avatarBallPrefabs.Length < m_avatarBalls.Length) ?
                        avatarBallPrefabs[0] : avatarBallPrefabs[i];
                    m_avatarBalls[i] = Instantiate(prefab) as GameObject;
                    RandomAnimation ra = m_avatarBalls[i].GetComponentInChildren<RandomAnimation>();
                    if (ra != null)
                    {
                        ra.enabled = animEnabled;
                    }
                    ColorAvatarBall(i, i -1, bm);
                    m_avatarBalls[i].transform.parent = transform.parent;
                }
                bm.CleanUp();
            }

            // index counts visible counters on screen. When there are more than score points, the
            // extra avatars share the last point and shift left by 1 unit each; with three points,
            // the fourth visible ball sits one unit left of the third.
            float offsetX = 1;
            int index = 0; // screenIndex
            int i0 = 0; // avatarIndex
            float offsetY = 1.1f;
            if (m_playerCommonTarget > 0)
            {
                m_avatarBalls[i0].SetActive(true);
                Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[index]);
                pos.z = m_avatarBalls[i0].transform.position.z;
                pos.y += offsetY;
                m_avatarBalls[i0].transform.position = pos;
                m_avatarBallPositions[i0] = pos;
                // A ball avatar pulses while its target is unmet and shows its flag once the
                // target is reached.
                AnimateBallAvatar(i0, m_playerCommonScore < m_playerCommonTarget, m_playerCommonScore >= m_playerCommonTarget);
                index++;
            }
            else
            {
                AnimateBallAvatar(i0, false, false);
                m_avatarBalls[i0].SetActive(false);
            }

            for (int i = 1; i < m_avatarBalls.Length; i++)
            {
                if (m_playerTargets[i - 1] > 0)
                {
                    m_avatarBalls[i].SetActive(true);
                    int scoreViewportIndex = Mathf.Clamp(index, 0, m_dfGameEvents.scoreViewportPoints.Length - 1);
                    Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[scoreViewportIndex]);
                    pos.z = m_avatarBalls[i].transform.position.z;
                    pos.y += offsetY;
                    pos.x -= (index - scoreViewportIndex) * offsetX;
                    m_avatarBalls[i].transform.position = pos;
                    m_avatarBallPositions[i] = pos;
                    AnimateBallAvatar(i, m_playerScore[i - 1] < m_playerTargets[i - 1], m_playerScore[i - 1] >= m_playerTargets[i - 1]);
                    index++;
                }
                else
                {
                    AnimateBallAvatar(i, false, false);
                    m_avatarBalls[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the "v_flag" child when the action runs, which happens after the delay if one is
    /// given.
    /// </summary>
    void ShowAvatarFlag(int index, bool show, float delay)
    {
        System.Action action = () =>
        {
            Transform flag = m_avatarBalls[index].transform.FindChild("v_flag");
            foreach (Renderer r in flag.GetComponentsInChildren<Renderer>())
            {
                r.enabled = show;
            }
        };
        if (delay > 0)
        {
            LeanTween.delayedCall(delay, action);
        }
        else
        {
            action();
        }
    }


    /// <summary>
    /// Negative colours, used for the common slot, leave the dweller as the prefab made it.
    /// </summary>
    void ColorAvatarBall(int index, int colorType, BallMaterial ballMaterial)
    {
        if (colorType < 0)
        {
            return;
        }
        Transform dweller = m_avatarBalls[index].transform.FindChild("dweller");
        BallView.PaintDweller2(ballMaterial, colorType, dweller.gameObject); // normal and selected dwellers
    }

    /// <summary>
    /// The plate avatar is created once and placed 0.3 units right of and 1 unit above the first
    /// score counter.
    /// </summary>
    void InitAvatarPlate(bool show)
    {
        if (!show)
        {
            if (m_avatarPlate != null)
            {
                m_avatarPlate.SetActive(false);
            }
        }
        else if (avatarPlatePrefab != null)
        {
            if (m_avatarPlate == null)
            {
                m_avatarPlate = Instantiate(avatarPlatePrefab) as GameObject;
                m_avatarPlate.transform.parent = transform.parent;
            }
            m_avatarPlate.SetActive(true);
            float offsetX = 0.3f; // left
            float offsetY = 1;
            Vector3 pos = Camera.main.ViewportToWorldPoint(m_dfGameEvents.scoreViewportPoints[0]);
            pos.z = m_avatarPlate.transform.position.z;
            pos.x += offsetX;
            pos.y += offsetY;
            m_avatarPlate.transform.position = pos;
        }
    }

    void InitAvatarFigure(bool show)
    {
        m_dfGameEvents.ShowFigureIndicator(show);
    }

    void UpdateAvatarFigure()
    {
        m_dfGameEvents.UpdateFigureViewMatrix(m_figureMatrix);
    }

    void ShowNewFigure()
    {
        m_dfGameEvents.ShowNewFigure(m_figureMatrix);
    }

    /// <summary>
    /// The punch only plays when the plate avatar is visible, and it waits until the flying plate
    /// arrives.
    /// </summary>
    void AnimateCollectPlate()
    {
        if (m_avatarPlate != null && m_avatarPlate.activeSelf)
        {
            LeanTween.scale(m_avatarPlate, Vector3.one * 2, 1).setEase(LeanTweenType.punch).setDelay(PLATE_FLY_DURATION);
        }
    }

    public Vector3 GetAvatarPlatePosition()
    {
        return m_avatarPlate.transform.position;
    }

    /// <summary>
    /// Returns when ball avatars were never created, as on non-Survival boards.
    /// </summary>
    void AnimateCollectBallAvatar(int index)
    {
        if (m_avatarBalls == null)
        {
            return;
        }
        AvatarCollect ac = m_avatarBalls[index].GetComponentInChildren<AvatarCollect>();
        if (ac != null)
        {
            ac.Effect();
        }
    }

    /// <summary>
    /// Changes nothing unless the avatar has an AvatarCollect child. The flag appears after the
    /// opponent-moving delay when shown and is hidden at once otherwise.
    /// </summary>
    void AnimateBallAvatar(int index, bool anim, bool showFlag)
    {
        if (m_avatarBalls == null)
        {
            return;
        }
        AvatarCollect ac = m_avatarBalls[index].GetComponentInChildren<AvatarCollect>();
        if (ac != null)
        {
            ShowAvatarFlag(index, showFlag, showFlag ? OPPONENT_MOVING_DURATION : 0);
            ac.Pulse(anim);
        }
    }

    /// <summary>
    /// The hit series is reset with the board, and a restored game loads its own value afterwards.
    /// </summary>
    void CreateGame()
    {
        m_boardBalls.Clear();
        m_boardBalls.InitNewGame();
        m_boardCells.Create();

        m_countHitSeries = 0;
    }

    /// <summary>
    /// Sizes are given in GUI pixels and converted with world height divided by the GUI's fixed
    /// height. With an orthographic size of 5 and a fixed height of 1000, each pixel is 0.01 units,
    /// so the top strip is 16.38 by 2.1 units. Each piece is left-aligned at x = −orthographicSize
    /// × aspect, the left edge of the view, and the tiny z and y offsets keep the layers apart.
    /// </summary>
    void PlaceBackground()
    {
        GameObject go = GameObject.FindWithTag("GameBgTop");
        float guiScreenHeight = MenuController.instance.dfGame.GUIManager.FixedHeight;
        float boardWorldScreenHeight = Camera.main.orthographicSize * 2;
        float boardWorldScreenWidth = Camera.main.orthographicSize * Camera.main.aspect;
        float worldToPix = boardWorldScreenHeight / guiScreenHeight;
        float heightPix = 210 * worldToPix;
        float widthPix = 1638 * worldToPix;
        go.transform.localScale = new Vector3(widthPix, heightPix, 1);

        Vector3 pos = Vector3.zero;
        pos.x = widthPix * 0.5f - boardWorldScreenWidth;
        pos.y = Camera.main.orthographicSize - heightPix * 0.5f + 0.001f;
        pos.z = +10;
        go.transform.position = pos;

        GameObject go2 = GameObject.FindWithTag("GameBgCenter");
        float widthPix2 = 1260 * worldToPix;
        float heightPix2 = 1260 * worldToPix;
        float heightOffsetPix = heightPix;
        go2.transform.localScale = new Vector3(widthPix2, heightPix2, 1);

        pos = Vector3.zero;
        pos.x = widthPix2 * 0.5f - boardWorldScreenWidth;
        pos.y = Camera.main.orthographicSize - heightPix2 * 0.5f - heightOffsetPix + 0.002f;
        pos.z = +11;
        go2.transform.position = pos;

        GameObject go3 = GameObject.FindWithTag("GameBgBottom");
        float heightPix3 = 688 * worldToPix;
        float widthPix3 = 1229 * worldToPix;
        float heightOffsetPix3 = 848 * worldToPix;
        go3.transform.localScale = new Vector3(widthPix3, heightPix3, 1);

        pos = Vector3.zero;
        pos.x = widthPix3 * 0.5f - boardWorldScreenWidth;
        pos.y = Camera.main.orthographicSize - heightPix3 * 0.5f - heightOffsetPix3;
        pos.z = +10;
        go3.transform.position = pos;
    }

    /// <summary>
    /// The board is treated as square with side ambientSize. Its top edge is placed at
    /// boardStartYfraction of the screen height measured from the top, and its centre half a side
    /// below that.
    /// </summary>
    void PositionBoard()
    {
        float width = m_boardCells.ambientSize;
        float height = Screen.height * (1 - m_dfGameEvents.boardStartYfraction);
        float offsetY = width * 0.5f;
        float y = Camera.main.ScreenToWorldPoint(new Vector3(0, height, 0)).y;
        m_board.transform.position = new Vector3(0, y-offsetY, 0);
    }

    /// <summary>
    /// Called for every hit that scores. Each board kind updates its own counters, counts the combo
    /// and the hit series, updates the ruby score and may end the game; sounds, chain highlights
    /// and the added score are then handled in one place.
    /// </summary>
    public void OnEffectiveHit(int ballsReturned, int ballsCollected, int[] colorTypesCollected, float multiplier, 
        int monstersCellsRemoved, int pickedPlates, int pickedFigures, bool onPlayerMove, Vector3 collectedLocalCenter)
    {
        // Progress is taken first so the 50 percent event at the end fires only when this hit
        // crosses the mark.
        m_progressPercent = GetProgressPercent();
        m_addedScoreOnEffectiveHit = 0;
        bool playSoundLine = false;
        bool playSoundLine1 = false;
        bool playSoundLine2 = false;
        bool playSoundCollected = false;
        bool playSoundMonsterRemoved = false; // monster killed in one step
        ComboType combo = ComboType.None;
        bool monstersCellsRemoved2 = false;

        m_dfGameEvents.ShowFutureCombo(true);
        if (m_boardData.kind == GameKind.Survival)
        {
            // A "+n" text flies for each colour still short of its target. The common count gets
            // its own text only when no colour text was shown.
            bool playlaunch = false;
            for (int i = 0; i < m_playerTargets.Length; i++)
            {
                if (m_playerScore[i] < m_playerTargets[i])
                {
                    if (colorTypesCollected[i] > 0)
                    {
                        FlyText("+" + colorTypesCollected[i], false, true);
                        playlaunch = true; // player made move
                        playSoundCollected = true;
                        monstersCellsRemoved2 = true;
                    }
                }
            }
            if(playlaunch == false && m_playerCommonScore < m_playerCommonTarget)
            {
                if (ballsCollected > 0)
                {
                    FlyText("+" + ballsCollected, false, true);
                    playSoundCollected = true;
                    monstersCellsRemoved2 = true;
                }
            }
            // The ruby score gets only the real increase, because IncreasePlayerScore caps each
            // count at its target.
            int totalScorebefore = GetTotalPlayerScore();
            IncreasePlayerScore(ballsCollected, colorTypesCollected);
            combo = CheckCombo(ballsReturned, m_countHitSeries, collectedLocalCenter);
            UpdateStarScoreSystem(GetTotalPlayerScore() - totalScorebefore);
            m_countHitSeries++;
            playSoundLine = true;

            // Analytics are logged only for hits made on the player's own step.
            if (monstersCellsRemoved2 && m_state == GameState.UPDATE_PLAYER_STATE)
            {
                BackOffice(m_state);
            }

            if (m_playerTotalMoves <= 0 || IsTargetsReached())
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Terminator)
        {
            playSoundLine = true;
            combo = CheckCombo(ballsReturned, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;

            // The ruby score gets the number of monsters caught since the last update; for example
            // 5 to catch before and 3 now adds 2.
            int toCatch2 = m_boardBalls.GetTotalMonstersToCatch();
            int scoreChange = m_totalMonstersToCatch - toCatch2;
            UpdateStarScoreSystem(scoreChange);
            SetMonsters(m_totalMonsters, toCatch2, true);
            if (monstersCellsRemoved > 0)
            {
                monstersCellsRemoved2 = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            // The end check comes before the sound flags, so catching the last monster does not
            // play the monster-removed sound.
            if (m_playerTotalMoves <= 0 || toCatch2 == 0)
            {
                OnGameFinished();
            }
            else if (monstersCellsRemoved > 0)
            {
                playSoundMonsterRemoved = true;
                playSoundCollected = true;
            }
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            playSoundLine = true;
            combo = CheckCombo(ballsReturned, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            PickPlates(pickedPlates);
            if (pickedPlates > 0)
            {
                monstersCellsRemoved2 = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            if (m_playerTotalMoves <= 0 || m_totalPlates - m_pickedPlates <= 0)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            playSoundLine = true;
            combo = CheckCombo(ballsReturned, m_countHitSeries, collectedLocalCenter);
            m_countHitSeries++;
            PickFigures(pickedFigures);
            if (pickedFigures > 0)
            {
                m_isTutorialNewFigureShown = false;
                monstersCellsRemoved2 = true;
                if (m_state == GameState.UPDATE_PLAYER_STATE)
                {
                    BackOffice(m_state);
                }
            }
            if (m_playerTotalMoves <= 0 || m_totalFigures - m_pickedFigures <= 0)
            {
                OnGameFinished();
            }

            // Each collected figure is replaced by a new random one unless the game just ended or
            // the tutorial controls the figures.
            if (pickedFigures > 0)
            {
                playSoundCollected = true;
                if (!m_gameFinished && !m_isTutorial)
                {
                    GenerateFigure();
                    UpdateAvatarFigure();
                    ShowNewFigure();
                }
            }
        }

        bool wg = combo == ComboType.Big;
        bool wns = combo == ComboType.Sequence;

        // The tutorial plays its own line sounds in its validate states, so all of them are muted
        // here.
        if (m_isTutorial) // skip WOW, NICE SEQUENCES
        {
            wg = false;
            wns = false;
            playSoundLine = false;
        }
        // A big combo or a sequence replaces the plain line sound with its own combo sound.
        if (wg)
        {
            playSoundLine = false;
            m_audioSound.LineCombo1();
        }
        else if (wns)
        {
            playSoundLine = false;
            m_audioSound.LineCombo2();
        }
        if (playSoundLine)
        {
            m_audioSound.Line();
        }
        if (playSoundCollected)
        {
            m_audioSound.FlyOut();
        }

        if (playSoundMonsterRemoved)
        {
            m_audioSound.MonsterRemoved();
        }
        m_boardBalls.HighlightChains(combo, monstersCellsRemoved2);

        // Updated after CheckCombo, so the speed bonus there measured the time since the previous
        // hit.
        m_lastEffectiveHitTime = Time.time;
        FlyAddedScore();
        if (Settings.isPlayerVersion && m_progressPercent < 50 && GetProgressPercent() >= 50)
        {
            CommonSpace.instance.backOffice.GameAnaliticsPass50(m_levelNum);
        }
    }

    /// <summary>
    /// Returns −1 in the full version. For Survival only counters with a target count: common 4 of
    /// 10 plus colour 5 of 5 gives 9 / 15, so 60.
    /// </summary>
    int GetProgressPercent()
    {
        if (Settings.isFullVersion)
        {
            return -1;
        }
        float progress = 0;
        switch (m_boardData.kind)
        {
            case GameKind.Survival:
                int total = 0;
                int score = 0;
                if (m_playerCommonTarget > 0)
                {
                    total += m_playerCommonTarget;
                    score += m_playerCommonScore;
                }
                for (int i = 0; i < m_playerScore.Length; i++)
                {
                    if (m_playerTargets[i] > 0)
                    {
                        total += m_playerTargets[i];
                        score += m_playerScore[i];
                    }
                }
                progress = (float)score / total;
                break;
            case GameKind.Terminator:
                progress = (float)(m_totalMonsters - m_totalMonstersToCatch) / m_totalMonsters;
                break;
            case GameKind.Plates:
                progress = (float)m_pickedPlates / m_totalPlates;
                break;
            case GameKind.Figures:
                progress = (float)m_pickedFigures / m_totalFigures;
                break;
        }
        return Mathf.RoundToInt(progress * 100.0f);
    }

    /// <summary>
    /// motionSum is −1 for the move plus max(1, balls − chainLength + 1), plus 1 during a series,
    /// so it is never negative. With chain length 5, five balls give 0 (the move is free), seven
    /// balls give 2 (a Big combo and two extra moves), and five balls in a series give 1 (a
    /// Sequence).
    /// </summary>
    ComboType CheckCombo(int ballsReturned, int hitSeries, Vector3 collectedLocalCenter)
    {
        ComboType combo = ComboType.None;
        int motionSum = UpdatePlayerMoves(-1, ballsReturned, true);
        if (motionSum != 0)
        {
            if (motionSum > 0)
            {
                combo = hitSeries > 0 ? ComboType.Sequence : ComboType.Big;
            }
            IncreasePlayerMoves(motionSum);
            FlyShield(motionSum, hitSeries > 0, collectedLocalCenter);
            m_boardBalls.boardEffects.SmashEffect();
            UpdateStarScoreSystemFraction(motionSum);
        }
        return combo;
    }

    public void ResetAddedScore()
    {
        m_addedScoreOnEffectiveHit = 0;
    }

    /// <summary>
    /// Shows the added score flying from the board to the ruby score counter, only when this hit
    /// added some.
    /// </summary>
    public void FlyAddedScore()
    {
        if (m_addedScoreOnEffectiveHit > 0)
        {
            m_dfGameEvents.FlyScore(Camera.main.WorldToViewportPoint(m_board.transform.position), m_rubyScoreSystem.GetScoreViewportPosition(), m_addedScoreOnEffectiveHit);
            m_rubyScoreSystem.AddScoreEffect(WAIT_OPPONENT_WON_DURATION);
        }
    }

    /// <summary>
    /// Adds 0.005 per extra move, plus a speed bonus falling from 0.01 to 0 over 15 seconds. Two
    /// moves five seconds after the previous hit give 0.01 + (1 − 5 / 15) × 0.01 ≈ 0.0167.
    /// </summary>
    void UpdateStarScoreSystemFraction(int multiplier)
    {
        float total = 0.005f * multiplier;
        float timeSinceLastEffectiveHit = Time.time - m_lastEffectiveHitTime;
        float maxTime = 15; //15 sec
        if (timeSinceLastEffectiveHit < maxTime)
        {
            float bonus = (1 - timeSinceLastEffectiveHit / maxTime) * 0.01f;
            total += bonus;
        }
        m_addedScoreOnEffectiveHit += m_rubyScoreSystem.AddFraction(total);
        if (m_rubyScoreSystem.isRubyAdded)
        {
            m_audioSound.Star();
            UpdateLevelsRubiesSystem(false);
        }
    }

    /// <summary>
    /// The ruby score system gets the picked items together with the moves left. A newly earned
    /// ruby plays a sound and is stored at once without the score.
    /// </summary>
    public void UpdateStarScoreSystem(int pickedItems)
    {
        m_addedScoreOnEffectiveHit += m_rubyScoreSystem.Add(pickedItems, m_playerTotalMoves);
        if (m_rubyScoreSystem.isRubyAdded)
        {
            m_audioSound.Star();
            UpdateLevelsRubiesSystem(false);
        }
    }

    /// <summary>
    /// Adds the common score to all colour scores.
    /// </summary>
    int GetTotalPlayerScore()
    {
        int totalScore = m_playerCommonScore;
        foreach (int score in m_playerScore)
        {
            totalScore += score;
        }
        return totalScore;
    }

    /// <summary>
    /// Zero or negative counts do nothing; otherwise the plate counter, the avatar punch, the ruby
    /// score and the sound all update.
    /// </summary>
    public void PickPlates(int count)
    {
        if (count > 0)
        {
            m_pickedPlates += count;
            SetPlates(m_totalPlates, m_pickedPlates, true);
            AnimateCollectPlate();
            UpdateStarScoreSystem(count);
            m_audioSound.CollectPlate();
        }
    }

    public void PickFigures(int count)
    {
        if (count > 0)
        {
            m_pickedFigures += count;
            SetFigures(m_totalFigures, m_pickedFigures, true);
            UpdateStarScoreSystem(count);
            m_audioSound.CollectFigure();
        }
    }

    /// <summary>
    /// Asks the cells to keep at most the remaining plate count on the board.
    /// </summary>
    public void EmitPlates()
    {
        m_boardCells.EmitPlates(m_totalPlates - m_pickedPlates);
    }

    // OPPONENT_FIRST_STEP, OPPONENT_STEP
    public void ValidateNoMovables()
    {
        if (!m_gameFinished && !m_isTutorial)
        {
            bool noSpace = !m_boardBalls.HasMovables();
            bool noCells = !m_boardBalls.IsCellForBallExists();
            if (noCells)
            {
                OnGameFinished();
            }
            else if (noSpace)
            {
                m_state = GameState.OPPONENT_STEP;
            }
        }
    }

    /// <summary>
    /// Checks the win or loss condition for the board's kind, as the board reports changes; on
    /// Terminator boards it also refreshes the caught count.
    /// </summary>
    public void ValidateGameFinished()
    {
        if (m_boardData.kind == GameKind.Terminator)
        {
            int toCatch = m_boardBalls.GetTotalMonstersToCatch();
            SetMonsters(m_totalMonsters, toCatch, true);
            if (toCatch == 0)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Survival)
        {
            if (m_playerTotalMoves <= 0 || IsTargetsReached())
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            if (m_playerTotalMoves <= 0 || m_pickedPlates >= m_totalPlates)
            {
                OnGameFinished();
            }
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            if (m_playerTotalMoves <= 0 || m_pickedFigures >= m_totalFigures)
            {
                OnGameFinished();
            }
        }
    }

    /// <summary>
    /// Every counter must reach its target, with the common one checked first. Scores {3, 4}
    /// against targets {3, 5} give false.
    /// </summary>
    bool IsTargetsReached()
    {
        bool targetsReached = true;
        if (m_playerCommonScore < m_playerCommonTarget)
        {
            targetsReached = false;
        }
        else
        {
            for (int i = 0; i < m_playerScore.Length; i++)
            {
                if (m_playerScore[i] < m_playerTargets[i])
                {
                    targetsReached = false;
                    break;
                }
            }
        }

        return targetsReached;
    }

    /// <summary>
    /// Zero does nothing; positive or negative points go through IncreasePlayerMoves, which keeps
    /// the counters within range.
    /// </summary>
    public void AddPlayerHealth(int points)
    {
        if(points == 0)
        {
            return;
        }
        IncreasePlayerMoves(points);
    }

    /// <summary>
    /// Scores drop but never below 0, and an avatar starts pulsing again if its count falls back
    /// under its target. The counter index starts at i + 1, loses one for each zero target from i
    /// down to 1, and one more when there is no common target. With common target 0 and targets {3,
    /// 0, 4}, colour 2 gets index 1.
    /// </summary>
    public void DecreasePlayerScore(int ballsRemoved, int[] colorTypesRemoved)
    {
        IList<int> playerTargetIndexes = new List<int>();
        if (ballsRemoved > 0 && m_playerCommonScore > 0)
        {
            bool scoreReached = m_playerCommonScore >= m_playerCommonTarget;
            m_playerCommonScore = Mathf.Max(0, m_playerCommonScore - ballsRemoved);
            if (scoreReached && m_playerCommonScore < m_playerCommonTarget)
            {
                AnimateBallAvatar(0, true, false);
            }
            playerTargetIndexes.Add(0);
        }
        if (colorTypesRemoved != null)
        {
            for (int i = 0; i < m_playerScore.Length; i++)
            {
                if (m_playerScore[i] > 0 && colorTypesRemoved[i] > 0)
                {
                    bool scoreReached = m_playerScore[i] >= m_playerTargets[i];
                    m_playerScore[i] = Mathf.Max(0, m_playerScore[i] - colorTypesRemoved[i]);
                    if (scoreReached && m_playerScore[i] < m_playerTargets[i])
                    {
                        AnimateBallAvatar(i + 1, true, false);
                    }

                    int playerTargetIndex = i + 1;
                    for (int j = i; j >= 1; j--) //shift down
                    {
                        if (m_playerTargets[j] == 0)
                        {
                            playerTargetIndex--;
                        }
                    }
                    if (m_playerCommonTarget == 0)
                    {
                        playerTargetIndex--;
                    }
                    playerTargetIndexes.Add(playerTargetIndex);
                }
            }
        }
        SetPlayerScore(m_playerCommonScore, m_playerScore, true);
        foreach (int index in playerTargetIndexes)
        {
            m_dfGameEvents.AnimateDecreaseCounter(index);
        }
    }

    /// <summary>
    /// Scores rise only while below their targets and are capped there. Reaching a target shows the
    /// avatar's flag, and every scored counter plays the avatar's collect effect.
    /// </summary>
    public void IncreasePlayerScore(int ballsCollected, int[] colorTypesCollected)
    {
        bool scorePlayed = false;
        if (ballsCollected > 0 && m_playerCommonScore < m_playerCommonTarget)
        {
            scorePlayed = true;
        }
        if (scorePlayed)
        {
            m_playerCommonScore = Mathf.Min(m_playerCommonScore + ballsCollected, m_playerCommonTarget);
            if (m_playerCommonScore >= m_playerCommonTarget)
            {
                AnimateBallAvatar(0, false, true);
            }
            AnimateCollectBallAvatar(0);
        }
        for (int i = 0; i < m_playerTargets.Length; i++)
        {
            bool colorPlayed = false;
            if (m_playerScore[i] < m_playerTargets[i] && colorTypesCollected[i] > 0)
            {
                colorPlayed = true;
            }
            if (colorPlayed)
            {
                m_playerScore[i] = Mathf.Min(m_playerScore[i] + colorTypesCollected[i], m_playerTargets[i]);
                if (m_playerScore[i] >= m_playerTargets[i])
                {
                    AnimateBallAvatar(i+1, false, true);
                }
                AnimateCollectBallAvatar(i+1);
            }
        }
        SetPlayerScore(m_playerCommonScore, m_playerScore, true);
    }

    /// <summary>
    /// Total moves never drop below 0, and attempts are pulled down to match. For example, 3/3
    /// minus 1 gives 2/2, while 5/3 plus 2 gives 7/3.
    /// </summary>
    public void IncreasePlayerMoves(int moves)
    {
        m_playerTotalMoves += moves;
        if (m_playerTotalMoves < 0)
        {
            m_playerTotalMoves = 0;
        }
        if (m_playerAttempts > m_playerTotalMoves)
        {
            m_playerAttempts = m_playerTotalMoves;
        }

        SetPlayerMoves(m_playerTotalMoves, m_playerAttempts);
    }

    /// <summary>
    /// A miss always costs one move, because UpdatePlayerMoves returns −1 without a hit. That shows
    /// a red "−1" and resets the hit series and the speed bonus. With 4 moves and 3 attempts the
    /// miss gives 3/3, which closes the shield gap and plays the shield sound; reaching 0 moves
    /// ends the game instead of playing the no-line sound.
    /// </summary>
    public void OnDummyHit()
    {
        m_lastEffectiveHitTime = 0;
        bool soundNoLine = true;
        bool shieldDisappear = false;
        m_countHitSeries = 0;
        m_dfGameEvents.ShowFutureCombo(false);
        int moveCount = UpdatePlayerMoves(-1, 0, false);
        if (moveCount != 0)
        {
            FlyText((moveCount > 0 ? "+" : "") + moveCount, true, moveCount > 0);
            bool decreaseStarScore = m_playerTotalMoves > m_playerAttempts;
            IncreasePlayerMoves(moveCount);
            shieldDisappear = decreaseStarScore && m_playerTotalMoves == m_playerAttempts;
        }
        if (m_playerTotalMoves <= 0)
        {
            soundNoLine = false;
            OnGameFinished();
        }

        if (soundNoLine)
        {
            m_audioSound.NoLine();
        }
        if (shieldDisappear)
        {
            m_audioSound.ShieldDisappear();
        }
    }

    // INVENTORY
    public void UseSelectedInventory()
    {
        // A type value of 0 counts as no inventory and is not reported to analytics.
        InventoryItem selectedItem = Inventory.instance.selectedItem;
        int inventory = selectedItem == null ? 0 : (int)selectedItem.type;
        Inventory.instance.selectedItem.UseOne(); // decrease count and call ClearSelection
        Inventory.instance.ClearSelection();
        Inventory.instance.Save();
        if (inventory > 0)
        {
            CommonSpace.instance.usedInventories++;
            BackOffice(GameState.USE_INVENTORY, inventory);
        }
    }

    /// <summary>
    /// The flight starts at the collected chain's centre, converted to viewport coordinates, and
    /// the shield effect is spawned at the GUI shield.
    /// </summary>
    public void FlyShield(int number, bool showChain, Vector3 collectedLocalCenter)
    {
        Vector3 startPoint = Camera.main.WorldToViewportPoint(m_board.transform.position + collectedLocalCenter);
        m_dfGameEvents.FlyShield(startPoint, number, showChain);
        ShowShieldEffect();
    }

    public void ShowShieldEffect()
    {
        // The effect is made at the GUI shield's world position and destroyed after two seconds.
        if (shieldEffectPrefab != null)
        {
            Vector3 vp = (Vector3)m_dfGameEvents.GetViewportPosFor(GameInfoElement.GUIShield);
            Vector3 endPos = Camera.main.ViewportToWorldPoint(vp);
            GameObject go = Instantiate(shieldEffectPrefab, endPos, shieldEffectPrefab.transform.rotation) as GameObject;
            Helper.SetGameEffectLayer(go);
            go.transform.parent = transform.parent;
            Destroy(go, 2);
        }
    }

    /// <summary>
    /// Good news is dark blue and bad news red.
    /// </summary>
    public void FlyText(string text, bool toPlayer, bool isGood)
    {
        FlyText(flyingTextPrefab, text, toPlayer, isGood ? new Color(0f, 0f, 0.5f) : new Color(0.8f, 0f, 0f));
    }

    /// <summary>
    /// GUIText is placed in viewport coordinates, so the text starts at the board centre and moves
    /// to the top left for the player or the top right otherwise. It fades over 1.3 s, moves for
    /// 1.5 s and is destroyed after 2 s. Without a colour, player texts are red and others dark
    /// blue.
    /// </summary>
    public void FlyText(GUIText prefab, string text, bool toPlayer, Color? color)
    {
        if (prefab == null)
        {
            return;
        }
        GUIText tf = Instantiate(prefab) as GUIText;
        Helper.SetGameEffectLayer(tf.gameObject);
        tf.fontSize = (int)(tf.fontSize * ScreenSettings.instance.factor); // FIX FontSizes
        Vector3 sp = Camera.main.WorldToViewportPoint(m_board.transform.position);
        sp.z = tf.transform.position.z;
        tf.transform.position = sp;
        tf.text = text;
        tf.color = !color.HasValue ? (toPlayer ? new Color(0.8f, 0f, 0f) : new Color(0f, 0f, 0.5f)) : color.Value;

        Vector3 ep = GetGUIPoint(toPlayer, sp.z);
        LeanTween.value(tf.gameObject, this.UpdateGUITextAlpha, 1, 0, 1.3f).setOnUpdateParam(tf);
        LeanTween.move(tf.gameObject, ep, 1.5f);
        Destroy(tf.gameObject, 2.0f);
    }

    /// <summary>
    /// Tween callback that keeps the text's colour and sets only its alpha.
    /// </summary>
    void UpdateGUITextAlpha(float value, object obj)
    {
        GUIText tf = obj as GUIText;
        if (tf != null)
        {
            Color tmpColor = tf.color;
            tf.color = new Color(tmpColor.r, tmpColor.g, tmpColor.b, value);
        }
    }

    void UpdateGUITextFontSize(float value, object obj)
    {
        GUIText tf = obj as GUIText;
        if (tf != null)
        {
            tf.fontSize = (int)value;
        }
    }

    /// <summary>
    /// Artefact balls have no soul. The soul rises 6 units and grows sixfold while fading over 3
    /// seconds, then is destroyed; its "−1" child is hidden unless showMinusOne is set.
    /// </summary>
    public void ShowSoul(BallModel bm, bool showMinusOne)
    {
        if (avatarDwellerSoulPrefab != null && !(bm is ArtefactModel))
        {
            CellView cell = m_boardCells.GetCell(bm.row, bm.col);
            Vector3 endPos = cell.transform.position;
            endPos.z -= 4; // in front of the ball (-3)
            GameObject sole = Instantiate(avatarDwellerSoulPrefab, endPos, Quaternion.identity) as GameObject;
            Color color = BallColors.ColorByType(bm.colorType);
            float alpha = 0.85f;
            color.a = alpha;
            sole.renderer.material.color = BallColors.ColorByType(bm.colorType);
            if (!showMinusOne)
            {
                sole.transform.GetChild(0).renderer.enabled = false; // -1
            }
            Helper.SetGameEffectLayer(sole);
            float duration = 3;
            Destroy(sole, duration);
            sole.transform.parent = cell.transform.parent;
            LeanTween.moveLocalY(sole, endPos.y + 6, duration); // Local to parent - must have the same rotation
            LeanTween.scale(sole, Vector3.one * 6, duration);
            LeanTween.value(sole, (v, o) =>
            {
                Color tmpColor = sole.renderer.material.color; tmpColor.a = v; sole.renderer.material.color = tmpColor;
                tmpColor = sole.transform.GetChild(0).renderer.material.color; tmpColor.a = v; sole.transform.GetChild(0).renderer.material.color = tmpColor; // -1
            }, alpha, 0, duration).setEase(LeanTweenType.easeInOutExpo);
        }
    }

    /// <summary>
    /// Viewport target for flying texts: top left for the player and top right otherwise.
    /// </summary>
    public Vector3 GetGUIPoint(bool isPlayer, float z)
    {
        return new Vector3(isPlayer ? 0.1f : 0.9f, 0.9f, z);
    }

    void AnimateAttack(bool toMonster, int multiplier)
    {
    }

    /// <summary>
    /// Without a hit the move value passes through unchanged. With a hit, one move is given back
    /// for each ball beyond chainLength − 1 (at least one), plus one during a hit series.
    /// </summary>
    private int UpdatePlayerMoves(int moves, int ballsCollected, bool isEffectiveHit)
    {
        if (isEffectiveHit)
        {
            moves += Mathf.Max(1, ballsCollected - m_boardData.parameters.chainLength + 1);
            moves += m_countHitSeries > 0 ? 1 : 0;
        }
        return moves;
    }

    /// <summary>
    /// Each kind has its own win rule; kinds not listed never win.
    /// </summary>
    bool IsPlayerWon()
    {
        bool playerWon = false;

        if (m_boardData.kind == GameKind.Survival)
        {
            playerWon = IsTargetsReached();
        }
        else if (m_boardData.kind == GameKind.Terminator)
        {
            playerWon = m_boardBalls.GetTotalMonstersToCatch() == 0;
        }
        else if (m_boardData.kind == GameKind.Plates)
        {
            playerWon = m_pickedPlates >= m_totalPlates;
        }
        else if (m_boardData.kind == GameKind.Figures)
        {
            playerWon = m_pickedFigures >= m_totalFigures;
        }

        return playerWon;
    }

    /// <summary>
    /// In the tutorial the game is not ended here: the machine returns to TUTOR_OPPONENT_STEP, and
    /// the tutorial steps decide the end. Otherwise a loss with moves left is recorded as NoSpace
    /// and one without moves as NoMoves.
    /// </summary>
    void OnGameFinished()
    {
        m_dfGameEvents.ShowFutureCombo(false);
        bool playerWon = IsPlayerWon();
        SetPlayerWon(playerWon);
        if (m_isTutorial)
        {
            m_state = GameState.TUTOR_OPPONENT_STEP;
        }
        else
        {
            SetGameFinished(true);
            if (playerWon)
            {
                m_state = GameState.REQUEST_PLAYER_WON;
            }
            else
            {
                m_state = GameState.REQUEST_PLAYER_LOOSE;
                if (m_playerTotalMoves > 0)
                {
                    m_looseReason = LooseReason.NoSpace;
                }
                else
                {
                    m_looseReason = LooseReason.NoMoves;
                }
            }
        }
    }

    /// <summary>
    /// Deselecting Invisibility removes its ball modifier. Deselecting during INVENTORY_MOVING
    /// returns to idle, and deselecting the Reducer turns off its highlight and its shorter chain
    /// length.
    /// </summary>
    public void OnDeselectInventory(InventoryType type)
    {
        if(type == InventoryType.Invisibility)
        {
            m_boardBalls.ClearBallModifier(Inventory.instance.Get(type).ballModifier);
        }
        if (m_state == GameState.INVENTORY_MOVING)
        {
            m_state = GameState.PLAYER_IDLE;
        }
        if (type == InventoryType.Reducer)
        {
            m_boardBalls.FindAndHighlightChains(false);
            m_isReducerActive = false;
        }
    }

    /// <summary>
    /// Switching away from Invisibility removes its modifier. In the tutorial, a selection made
    /// while waiting for one moves the step on. Selecting the Reducer asks the next idle frame to
    /// activate it.
    /// </summary>
    public void OnSelectInventory(InventoryType? oldType, InventoryType type)
    {
        if (oldType == InventoryType.Invisibility && type != InventoryType.Invisibility)
        {
            m_boardBalls.ClearBallModifier(Inventory.instance.Get(InventoryType.Invisibility).ballModifier);
        }
        if (m_state == GameState.TUTOR_PLAYER_SELECT_INVENTORY)
        {
            m_state = GameState.TUTOR_PLAYER_INVENTORY_SELECTED;
        }
        m_audioSound.SelectInventory();
        if (type == InventoryType.Reducer)
        {
            m_isFindAndHightlightChains = true;
        }
    }

    public void OnCellClick()
    {
        HideSubInventory();
    }

    public void HideSubInventory()
    {
        m_dfGameEvents.HideSubInventory();
    }

    void Fireworks(bool show)
    {
        // Shows or hides the board's "fx_fireworks" child; showing also plays the board's shuffle
        // effect.
        GameObject go = m_board.transform.FindChild("fx_fireworks").gameObject;
        if (go != null)
        {
            m_fireworks = true;
            Helper.SetGameEffectLayer(go);
            go.SetActive(show);
        }
        if (show)
        {
            m_boardBalls.boardEffects.ShowShuffleEffect();
        }
    }

    void ShowFireworks()
    {
        Fireworks(true);
    }

    public void StopFireworks()
    {
        m_fireworks = false;
        Fireworks(false);
    }

    /// <summary>
    /// Spawns fireworks 0.3 seconds apart at random points within 80 percent of the view's
    /// half-width and between 40 and 90 percent of the orthographic size upward. The counter stops
    /// the loop after the eleventh firework.
    /// </summary>
    IEnumerator MakeFireworks() // random bouquet
    {
        int counter = 0;
        while(m_fireworks)
        {
            float height = Camera.main.orthographicSize; // Vertial(Horizontal) wordl point to screen ratio
            float width = height * Camera.main.aspect * 0.8f;
            float x = UnityEngine.Random.Range(-width, width);
            float y = UnityEngine.Random.Range(height * 0.4f, height * 0.9f);
            GameObject fw = Instantiate(fireworkPrefab) as GameObject;
            fw.transform.parent = this.transform;
            fw.transform.position = new Vector3(x, y, 0);
            Helper.SetGameEffectLayer(fw);
            if (++counter > 10)
            {
                m_fireworks = false;
                break;
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ShowPopupAvatars(bool visible)
    {
        if (visible)
        {
            m_dfGameEvents.ShowAvatars();
        }
        else
        {
            m_dfGameEvents.HideAvatars();
        }
    }

    public void ShowHelp(string help)
    {
        m_dfGameEvents.ShowHelp(help);
    }

    public void ShowMapOrLevelsMenu()
    {
        // Map games give back the life limit before leaving, and a finished game is cleared on the
        // next frame. Other games open the level menu and reset the level-created flag.
        if (m_isMapGame)
        {
            ReturnLifeLimit(false);
            if (m_gameFinished)
            {
                m_state = GameState.CLEAR;
            }
            MenuController.instance.ShowMap();
        }
        else
        {
            MenuController.instance.ShowLevelMenu(CommonSpace.instance.levelCreated);
            CommonSpace.instance.levelCreated = false;
        }
    }

    public void ShowTutorialInfoElement(GameInfoElement element)
    {
        // The continue button appears for whatever gets highlighted. Target highlights use the
        // first stone, which must already exist, raised 0.8 units; other GUI elements use their
        // own viewport positions, and board elements use their cell.
        bool showButtonContinue = false;
        switch (element)
        {
            case GameInfoElement.GUIShield:
            case GameInfoElement.GUIMoves:
            case GameInfoElement.GUITarget:
                showButtonContinue = true;
                float size = 0;
                Vector2 vPos;
                if (element == GameInfoElement.GUITarget)
                {
                    size = 272;
                    vPos = m_avatarStones[0].transform.position;
                    vPos.y += 0.8f; // balls are higher than menu points
                    vPos = Camera.main.WorldToViewportPoint(vPos);
                }
                else
                {
                    size = 160;
                    vPos = m_dfGameEvents.GetViewportPosFor(element);
                }
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vPos, Vector2.one*size);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            case GameInfoElement.AllInventory:
                showButtonContinue = true;
                Vector2 screenSize = MenuController.instance.dfGame.GUIManager.GetScreenSize();
                Vector2 highlightSize = new Vector2(screenSize.x * 2, 240); // tamplate height
                Vector2 vPos2 = m_dfGameEvents.GetViewportPosFor(element); // 0.5f, 0.905f
                m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vPos2, highlightSize);
                m_dfGameEvents.highlightMask.Animate(true);
                m_dfGameEvents.highlightMask.Show();
                break;
            default:
                CellView cell = m_boardCells.GetGameInfoCell(element);
                if (cell != null)
                {
                    showButtonContinue = true;
                    Vector2 vPos3 = cell.GetViewportPosFor(element);
                    m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vPos3, Vector2.one * 160);
                    m_dfGameEvents.highlightMask.Animate(true);
                    m_dfGameEvents.highlightMask.Show();
                }
                break;
        }
        if (showButtonContinue)
        {
            m_dfGameEvents.ShowButtonContinue(true); // clicked with click on mask
        }
        else
        {
            m_state = GameState.TUTOR_PLAYER_STEP;
        }
    }

    /// <summary>
    /// Highlights the whole inventory bar, twice the screen width wide and 240 units high, or hides
    /// the highlight.
    /// </summary>
    public void ShowHighlightBoosters(bool show)
    {
        if (show)
        {
            Vector2 screenSize = MenuController.instance.dfGame.GUIManager.GetScreenSize();
            Vector2 highlightSize = new Vector2(screenSize.x * 2, 240); // tamplate height
            Vector2 vPos2 = m_dfGameEvents.GetViewportPosFor(GameInfoElement.AllInventory); // 0.5f, 0.905f
            m_dfGameEvents.highlightMask.HighlightViewportPositionSize(vPos2, highlightSize);
            m_dfGameEvents.highlightMask.Animate(true);
            m_dfGameEvents.highlightMask.Show();
        }
        else
        {
            m_dfGameEvents.highlightMask.Hide();
        }
    }


    // BACKUP/RESTORE *******************************************************************
    public void Save()
    {
        // A finished game deletes its saved copy, so a restart begins fresh instead of reopening a
        // finished board.
        if (m_gameFinished)
        {
            DeleteSavedGame(); // prevent good Loss on restart
            return;
        }
        Backup.instance.SaveGame(Settings.instance.GetGameData(m_isMapGame), ToPersistentData());
    }

    public void DeleteSavedGame()
    {
        Backup.instance.DeleteSavedGame(Settings.instance.GetGameData(m_isMapGame));
        Backup.instance.Commit();
    }

    /// <summary>
    /// Writes the board, the counters for the board's kind, the hit series and the ruby state under
    /// short keys. "group" is 2 for editable game data and 1 otherwise, and the result is null when
    /// no board is loaded.
    /// </summary>
    public PersistentData ToPersistentData()
    {
        if (m_boardData != null)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("group", Settings.instance.GetGameData(m_isMapGame).allowEdit ? 2 : 1);
            // board structure
            dict.Add("cells", m_boardCells.ToDict());
            dict.Add("balls", m_boardBalls.ToDict());

            // game logic
            dict.Add("name", m_boardData.name);
            dict.Add("type", m_boardData.type.ToString());
            dict.Add("kind", m_boardData.kind.ToString());
            dict.Add("p", m_playerTotalMoves);
            dict.Add("pa", m_playerAttempts);

            if (m_boardData.kind == GameKind.Survival)
            {
                dict.Add("s", PlayerScoreToSavedData());
                dict.Add("cs", m_playerCommonScore);
            }
            else if (m_boardData.kind == GameKind.Plates)
            {
                dict.Add("pp", m_pickedPlates);
            }
            else if (m_boardData.kind == GameKind.Figures)
            {
                dict.Add("pf", m_pickedFigures);
                if (m_figureMatrix != null)
                {
                    dict.Add("fm", m_figureMatrix.key);
                }
            }

            dict.Add("hits", m_countHitSeries);

            dict.Add("stars", m_rubyScoreSystem.ToDict());

            return new PersistentData(dict);
        }
        return null;
    }

    public bool FromSavedGameData()
    {
        // The saved data is taken out of the game data before parsing, so it is read at most once
        // even if parsing fails.
        PersistentData savedData = Settings.instance.GetGameData(m_isMapGame).persistentData;
        Settings.instance.GetGameData(m_isMapGame).persistentData = null;
        if (savedData != null && m_boardData != null)
        {
            // Missing keys leave the fields as they were. If an exception is thrown, it is logged
            // and false is returned, but the fields read before it keep their loaded values.
            try
            {
                IDictionary<string, object> dict = savedData.dict;
                if (dict.ContainsKey("p"))
                {
                    m_playerTotalMoves = Helper.ToInt(dict["p"]);
                }
                if (dict.ContainsKey("pa"))
                {
                    m_playerAttempts = Helper.ToInt(dict["pa"]);
                }
                if (dict.ContainsKey("pp"))
                {
                    m_pickedPlates = Helper.ToInt(dict["pp"]);
                }
                if(dict.ContainsKey("pf"))
                {
                    m_pickedFigures = Helper.ToInt(dict["pf"]);
                }
                if (dict.ContainsKey("fm"))
                {
                    Figures figures = new Figures(); // class 'Figures'
                    m_figureMatrix = figures.GetFMatrix(dict["fm"].ToString());
                }
                if (dict.ContainsKey("s"))
                {
                    PlayerScoreFromSavedData((IList<object>)dict["s"]);
                }
                if (dict.ContainsKey("cs"))
                {
                    m_playerCommonScore = Helper.ToInt(dict["cs"]);
                }
                if (dict.ContainsKey("hits"))
                {
                    m_countHitSeries = Helper.ToInt(dict["hits"]);
                }
                if (dict.ContainsKey("cells"))
                {
                    m_boardCells.FromDict((IDictionary<string, object>)dict["cells"]);
                }
                if (dict.ContainsKey("balls"))
                {
                    m_boardBalls.FromDict((IDictionary<string, object>)dict["balls"]);
                }

                if(dict.ContainsKey("stars"))
                {
                    m_rubyScoreSystem.FromDict((IDictionary<string, object>)dict["stars"]);
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return false;
    }

    /// <summary>
    /// Each entry must be a boxed long, and the cast throws for any other boxed type. Entries
    /// beyond the list's length stay 0, and the array always has seven entries.
    /// </summary>
    void PlayerScoreFromSavedData(IList<object> lst)
    {
        m_playerScore = new int[7];
        for (int i = 0; i < m_playerScore.Length; i++)
        {
            if (i < lst.Count)
            {
                m_playerScore[i] = (int)(long)lst[i];
            }
        }
    }

    IList<object> PlayerScoreToSavedData()
    {
        List<object> lst = new List<object>(m_playerScore.Length);
        foreach (int score in m_playerScore)
        {
            lst.Add(score);
        }
        return lst;
    }

    /// <summary>
    /// Picks uniformly from the types unlocked for this level, falls back to those for level 0, and
    /// returns Hammer when neither has any.
    /// </summary>
    public InventoryType GetRandomRubyBonus()
    {
        HashSet<InventoryType> hiddenInventoryTypes = Inventory.instance.GetHiddenInventoryTypesSet();
        ICollection<InventoryType> unlockedTypes = Inventory.instance.GetUnlockedTypes(m_levelNum);
        if (unlockedTypes.Count == 0)
        {
            unlockedTypes = Inventory.instance.GetUnlockedTypes(0);
        }
        if (unlockedTypes.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, unlockedTypes.Count);
            int i = 0;
            foreach (InventoryType type in unlockedTypes)
            {
                if (i == index)
                {
                    return type;
                }
                i++;
            }
        }
        return InventoryType.Hammer;
    }

    public InventoryType GetRandomGiftBooster()
    {
        return GetRandomRubyBonus();
    }

    /// <summary>
    /// Goes through the producers from last to first. A producer whose random draw gives no type
    /// gets nothing.
    /// </summary>
    public void AddInventory(IList<BallModel> producers)
    {
        if (producers.Count == 0)
        {
            return;
        }
        for (int i = producers.Count; i > 0; i--)
        {
            InventoryType? type = GetRandomInventoryType();
            if (type != null)
            {
                m_boardBalls.MoveInventoryToShop(producers[i - 1], (InventoryType)type);
            }
        }
    }

    /// <summary>
    /// Weights are added up as they are read: chest weights 2 and 1 give thresholds 2 and 3, so a
    /// draw of 2.5 picks the second type. With no positive weights the result is null.
    /// </summary>
    InventoryType? GetRandomInventoryType()
    {
        BoardDataParams parameters = m_boardData.parameters;
        float totalWeight = 0;
        IList<InventoryProbability> inventoryList = new List<InventoryProbability>();
        foreach (string key in parameters.chestKeys)
        {
            BoardParam bp = parameters.GetParam(key);
            if (bp.chestProbability > 0) // already checked in ApplyOption
            {
                totalWeight += bp.chestProbability;
                inventoryList.Add(new InventoryProbability(totalWeight, bp.inventoryType));
            }
        }

        InventoryProbability inventoryProbability = new InventoryProbability(0, null);
        float randomWeight = UnityEngine.Random.Range(0.0f, totalWeight);
        foreach (InventoryProbability item in inventoryList)
        {
            if (randomWeight <= item.probability)
            {
                inventoryProbability = item;
                break;
            }
        }

        // random color
        InventoryType? res = inventoryProbability.type;
        // A Brush1 pick becomes the brush for the drawn number; a number outside 1 to 7 keeps
        // Brush1.
        if (res == InventoryType.Brush1)
        {
            int random = UnityEngine.Random.Range(1, parameters.numColors); // [1..7]. random color
            switch (random)
            {
                case 1:
                    res = InventoryType.Brush1;
                    break;
                case 2:
                    res = InventoryType.Brush2;
                    break;
                case 3:
                    res = InventoryType.Brush3;
                    break;
                case 4:
                    res = InventoryType.Brush4;
                    break;
                case 5:
                    res = InventoryType.Brush5;
                    break;
                case 6:
                    res = InventoryType.Brush6;
                    break;
                case 7:
                    res = InventoryType.Brush7;
                    break;
            }
        }
        return res;
    }
}
