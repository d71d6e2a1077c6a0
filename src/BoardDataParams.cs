/*
 * Holds the tunable settings of one board (scalar counts, a visual theme, ruby factors,
 * per-artefact spawn settings, chest loot probabilities, player targets and a monster queue) and
 * converts them to and from a line-based text form. The constructor registers every BoardParam
 * through AddBoardParam, which indexes each one by key, artefact type and inventory type and
 * records the order later used for writing. GetString emits "key=value" lines, then a
 * "monsterQueue" line, the queue's own text and an "end" line. FromString splits at
 * "monsterQueue", parses the first part line by line and hands the rest to the queue. Parsed
 * numbers are clamped into the ranges below, while the setters and properties store values as
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class BoardDataParams
{
  /// <summary>
  /// Inclusive bounds. The ones named in ParseValues are applied there by Mathf.Clamp when reading
  /// text, never by the properties or Set methods.
  /// </summary>
  public const int CHAIN_LENGTH_MIN = 2, CHAIN_LENGTH_MAX = 7;
  public const int NUM_COLORS_MIN = 1, NUM_COLORS_MAX = 7;
  public const int NUM_ADD_NEW_MIN = 1, NUM_ADD_NEW_MAX = 10;
  public const int NUM_INIT_ITEMS_MIN = 0, NUM_INIT_ITEMS_MAX = 20;
  public const int LIMIT_MIN = 0, LIMIT_MAX = 99;
  public const int PLAYER_MOVES_MIN = 1, PLAYER_MOVES_MAX = 99;
  public const float RUBY_FACTOR_MIN = 0f, RUBY_FACTOR_MAX = 2f;
  public const float RUBY_FULL_MIN = 0f, RUBY_FULL_MAX = 2f;
  public const int START_MONSTER_MIN = 1, START_MONSTER_MAX = 20;
  public const int START_MONSTER_LENGTH_MIN = 1, START_MONSTER_LENGTH_MAX = 20;
  public const int MONSTERS_ON_BOARD_MIN = 1, MONSTERS_ON_BOARD_MAX = 20;
  /// <summary>
  /// Fixed number of target slots. InitPlayerTargets sizes the list to it, and ParsePlayerTargets
  /// reads no more than this many values.
  /// </summary>
  public const int PLAYER_TARGETS_NUM = 7;
  public const int PLAYER_TARGET_MIN = 0, PLAYER_TARGET_MAX = 99;
  public const int PLATES_MIN = 1, PLATES_MAX = 99;
  public const int PLATES_ON_BOARD_MIN = 1, PLATES_ON_BOARD_MAX = 99;
  public const int FIGURES_MIN = 1, FIGURES_MAX = 99;
  public const int DIFFICULTY_MIN = 4, DIFFICULTY_MAX = 7;

  /// <summary>
  /// Fallback theme used when the parsed theme value does not name a VisualTheme member.
  /// </summary>
  public const VisualTheme DEFAULT_VISUAL_THEME = VisualTheme.Grass;

  /// <summary>
  /// Each line is key SEP value, and multi-part values join their parts with SEP2, for example
  /// "ruby=0/1.5/0/0".
  /// </summary>
  public const string NL = "\n";
  public const string SEP = "=";
  public const string SEP2 = "/";
  public const string CHAIN_LENGTH = "chain";
  public const string NUM_COLORS = "colors";
  public const string NUM_ADD_NEW = "new";
  public const string NUM_INIT_ITEMS = "init";
  public const string VISUAL_THEME = "theme";
  public const string RUBY_FACTORS = "ruby";
  public const string RUBY_FULL = "rubyFull";

  /// <summary>
  /// Keys of the artefact entries. Each such line carries probability/stepNum/limit, such as
  /// "pBomb=0.1/2/5".
  /// </summary>
  public const string PROBABILITY_BRUSH = "pBrush";
  public const string PROBABILITY_HEALTH = "pHealth";
  public const string PROBABILITY_CHAMELEON = "pChameleon";
  public const string PROBABILITY_STONE = "pStone";
  public const string PROBABILITY_MOVING_STONE = "pMStone";
  public const string PROBABILITY_LOCK = "pLock";
  public const string PROBABILITY_BALL2 = "pBall2";
  public const string PROBABILITY_MUTABLE = "pMutable";
  public const string PROBABILITY_SKULL = "pSkull";
  public const string PROBABILITY_PEARL = "pPearl";
  public const string PROBABILITY_ICE = "pIce";
  public const string PROBABILITY_LIGHTNING = "pLight";
  public const string PROBABILITY_CHEST = "pChest";
  public const string PROBABILITY_HAMMER = "pHammer";
  public const string PROBABILITY_SWORD = "pSword";
  public const string PROBABILITY_BOMB = "pBomb";
  public const string PROBABILITY_COLOR_BOMB = "pCBomb";
  public const string PROBABILITY_TWEEN_BALL = "pTween";
  public const string PROBABILITY_DOUBLE_BALL = "pDouble";
  public const string PROBABILITY_SWAP_BALL = "pSwap";
  public const string PROBABILITY_PIRANHA = "pPiranha";
  public const string PROBABILITY_COLOR_PIRANHA = "pCPiranha";

  /// <summary>
  /// Keys of the chest loot entries, written as one probability per line and read back clamped to
  /// 0..1.
  /// </summary>
  public const string CHEST_PROBABILITY_EMPTY = "cpEmpty";
  public const string CHEST_PROBABILITY_HAMMER = "cpHammer";
  public const string CHEST_PROBABILITY_BOMB = "cpBomb";
  public const string CHEST_PROBABILITY_SHUFFLE = "cpShuffle";
  public const string CHEST_PROBABILITY_BRUSH = "cpBrush";
  public const string CHEST_PROBABILITY_SUPER_BRUSH = "cpSBrush";
  public const string CHEST_PROBABILITY_SHIELD = "cpShield";
  public const string CHEST_PROBABILITY_SWORD = "cpSword";
  public const string CHEST_PROBABILITY_TELEPORT = "cpTeleport";
  public const string CHEST_PROBABILITY_INVISIBILITY = "cpInvis";
  public const string CHEST_PROBABILITY_REDUCER = "cpReducer";
  public const string CHEST_PROBABILITY_REPEATER = "cpRepeater";
  public const string CHEST_PROBABILITY_FLAG = "cpFlag";
  public const string CHEST_PROBABILITY_LIGHTNING = "cpLight";
  public const string CHEST_PROBABILITY_SWAP = "cpSwap";

  public const string PLAYER_MOVES = "moves";
  public const string PLAYER_COMMON_TARGET = "target";
  public const string PLAYER_TARGETS = "targets";
  public const string PLATES = "plates";
  public const string PLATES_ON_BOARD = "pOnBoard";
  public const string FIGURES = "figures";
  public const string DIFFICULTY = "difficulty";

  public const string MONSTERS_ON_BOARD = "mOnBoard";
  public const string IS_LIMIT = "limit";
  public const string IS_WAVE = "wave";
  /// <summary>
  /// Marker line that GetString writes before the queue text. FromString splits the whole text on
  /// this string, so no key or value written before it may contain it.
  /// </summary>
  public const string MONSTER_QUEUE = "monsterQueue";

  public const string PYTHON = "python";
  public const string COLOR_PYTHON = "c_python";
  public const string MONSTER_1 = "monster1";
  public const string MONSTER_2 = "monster2";
  public const string COLOR_MONSTER_1 = "c_monster1";
  public const string COLOR_MONSTER_2 = "c_monster2";
  public const string FROG = "frog";
  public const string PENGUIN = "penguin";
  public const string TURTLE = "turtle";
  public const string LIZARD = "lizard";
  public const string COLOR_LIZARD = "c_lizard";
  public const string DIGGER = "digger";
  public const string COLOR_DIGGER = "c_digger";
  public const string HORSE = "horse";
  public const string COLOR_HORSE = "c_horse";

  /// <summary>
  /// Written as the final line after the queue text, so it falls in the part FromString hands to
  /// MonsterQueue.Parse.
  /// </summary>
  public const string END = "end";

  /// <summary>
  /// Every registered entry in registration order, including chest entries that have no artefact
  /// type.
  /// </summary>
  private IList<BoardParam> m_boardParams;
  /// <summary>
  /// Lookup by text key. ParseValues checks it before the scalar keys, so a board param key would
  /// shadow a scalar key of the same name.
  /// </summary>
  private IDictionary<string, BoardParam> m_keyBoardParamMap;
  /// <summary>
  /// Holds only entries that carry an inventory type, so the chest "Empty" entry is reachable by
  /// key alone.
  /// </summary>
  private IDictionary<InventoryType, BoardParam> m_inventoryTypeBoardParamMap;
  private IDictionary<ArtefactType, BoardParam> m_artefactTypeBoardParamMap;
  /// <summary>
  /// Artefacts only.
  /// </summary>
  private IList<ArtefactType> m_artefactTypes;
  /// <summary>
  /// Keys of chest entries in registration order. GetString walks this list, together with
  /// m_artefactTypes, to fix the order of the entry lines.
  /// </summary>
  private IList<string> m_chestKeys;

  private VisualTheme m_visualTheme;
  private float m_rubyFull = 0f;
  /// <summary>
  /// Holds exactly PLAYER_TARGETS_NUM slots after construction. The playerTargets getter relies on
  /// it being a List&lt;int&gt;.
  /// </summary>
  private IList<int> m_playerTargets;

  private int m_chainLength = 4;
  private int m_numColors = 7;
  private int m_numAddNew = 4;
  private int m_numInitItems = 12;
  private int m_playerMoves = 99;
  /// <summary>
  /// Fixed at four slots. Writing and reading both follow this length, and extra parsed parts are
  /// ignored.
  /// </summary>
  private float[] m_rubyFactors = new float[4];
  private int m_playerCommonTarget = 20;

  private bool m_isWave;
  private MonsterQueue m_queue;
  private bool m_isLimit;
  private int m_monstersOnBoard = 1;
  private int m_plates = 10;
  private int m_platesOnBoard = 10;
  private int m_figures = 10;
  private int m_difficulty = 4;

  /// <summary>
  /// Builds the lookup tables, seven zeroed player targets and a queue holding a single
  /// ColorMonster1 entry. All three must exist before any getter, GetString or FromString runs,
  /// since none of them checks for null.
  /// </summary>
  public BoardDataParams()
  {
    InitBoardParams();
    InitPlayerTargets();
    InitMonsterQueue();
  }

  /// <summary>
  /// Throws KeyNotFoundException for a key that AddBoardParam never registered.
  /// </summary>
  public BoardParam GetParam(string key)
  {
    return m_keyBoardParamMap[key];
  }

  /// <summary>
  /// Only artefact entries are in this map, so any other ArtefactType throws KeyNotFoundException.
  /// </summary>
  public BoardParam GetParam(ArtefactType type)
  {
    return m_artefactTypeBoardParamMap[type];
  }

  /// <summary>
  /// Covers the eleven chest entries that have an inventory type; other values throw
  /// KeyNotFoundException.
  /// </summary>
  public BoardParam GetParam(InventoryType type)
  {
    return m_inventoryTypeBoardParamMap[type];
  }

  /// <summary>
  /// Returns the live list, so a caller that adds or removes keys changes which chest lines
  /// GetString writes.
  /// </summary>
  public IList<string> chestKeys
  {
    get
    {
      return m_chestKeys;
    }
  }

  public IList<ArtefactType> artefactTypes
  {
    get
    {
      return m_artefactTypes;
    }
  }

  public MonsterQueue monsterQueue
  {
    get
    {
      return m_queue;
    }
  }

  public int chainLength
  {
    get
    {
      return m_chainLength;
    }
    set
    {
      m_chainLength = value;
    }
  }

  public int numColors
  {
    get
    {
      return m_numColors;
    }
    set
    {
      m_numColors = value;
    }
  }

  public int numAddNew
  {
    get
    {
      return m_numAddNew;
    }
    set
    {
      m_numAddNew = value;
    }
  }

  public int numInitItems
  {
    get
    {
      return m_numInitItems;
    }
    set
    {
      m_numInitItems = value;
    }
  }

  public int playerMoves
  {
    get
    {
      return m_playerMoves;
    }
    set
    {
      m_playerMoves = value;
    }
  }

  public VisualTheme visualTheme
  {
    get
    {
      return m_visualTheme;
    }
    set
    {
      m_visualTheme = value;
    }
  }

  public int playerCommonTarget
  {
    get
    {
      return m_playerCommonTarget;
    }
    set
    {
      m_playerCommonTarget = value;
    }
  }

  /// <summary>
  /// Returns a new array copy, so writes to it do not reach the stored targets; use SetPlayerTarget
  /// instead. The cast works because InitPlayerTargets creates a List&lt;int&gt;; any other IList
  /// would make the as-cast yield null and ToArray throw.
  /// </summary>
  public int[] playerTargets
  {
    get
    {
      return (m_playerTargets as List<int>).ToArray();
    }
  }

  public int plates
  {
    get
    {
      return m_plates;
    }
    set
    {
      m_plates = value;
    }
  }

  public int platesOnBoard
  {
    get
    {
      return m_platesOnBoard;
    }
    set
    {
      m_platesOnBoard = value;
    }
  }

  public int monstersOnBoard
  {
    get
    {
      return m_monstersOnBoard;
    }
    set
    {
      m_monstersOnBoard = value;
    }
  }

  public bool isLimit
  {
    get
    {
      return m_isLimit;
    }
    set
    {
      m_isLimit = value;
    }
  }

  public bool isWave
  {
    get
    {
      return m_isWave;
    }
    set
    {
      m_isWave = value;
    }
  }

  public int figures
  {
    get
    {
      return m_figures;
    }
    set
    {
      m_figures = value;
    }
  }

  public int difficulty
  {
    get
    {
      return m_difficulty;
    }
    set
    {
      m_difficulty = value;
    }
  }

  /// <summary>
  /// Exposes the backing array itself. Element writes go straight into state without clamping, and
  /// Add or Remove throw NotSupportedException because an array has a fixed size.
  /// </summary>
  public IList<float> rubyFactors
  {
    get
    {
      return m_rubyFactors;
    }
  }

  public float rubyFull
  {
    get
    {
      return m_rubyFull;
    }
    set
    {
      m_rubyFull = value;
    }
  }

  /// <summary>
  /// Stores the value unclamped, like the other Set methods below. Only ParseValues enforces the
  /// MIN/MAX bounds.
  /// </summary>
  public void SetChainLength(int value)
  {
    m_chainLength = value;
  }

  public void SetNumColors(int value)
  {
    m_numColors = value;
  }

  public void SetNumAddNew(int value)
  {
    m_numAddNew = value;
  }

  public void SetNumInitItems(int value)
  {
    m_numInitItems = value;
  }

  public void SetPlayerMoves(int value)
  {
    m_playerMoves = value;
  }

  public void SetPlayerCommonTarget(int value)
  {
    m_playerCommonTarget = value;
  }

  public void SetPlates(int value)
  {
    m_plates = value;
  }

  public void SetPlatesOnBoard(int value)
  {
    m_platesOnBoard = value;
  }

  public void SetMonstersOnBoard(int value)
  {
    m_monstersOnBoard = value;
  }

  public void SetLimit(bool value)
  {
    m_isLimit = value;
  }

  public void SetWave(bool value)
  {
    m_isWave = value;
  }

  public void SetFigures(int value)
  {
    m_figures = value;
  }

  public void SetDifficulty(int value)
  {
    m_difficulty = value;
  }

  /// <summary>
  /// index must be 0 to 3, the length of m_rubyFactors, or IndexOutOfRangeException is thrown.
  /// </summary>
  public void SetRubyFactor(float value, int index)
  {
    m_rubyFactors[index] = value;
  }

  public void SetRubyFull(float value)
  {
    m_rubyFull = value;
  }

  private void InitMonsterQueue()
  {
    m_queue = new MonsterQueue();
    m_queue.Add(new MonsterParam(ArtefactType.ColorMonster1));
  }

  /// <summary>
  /// Registration order here becomes the line order GetString writes. The first group passes
  /// isArtefact and the second isChest, which decides how ParseValues reads each value.
  /// </summary>
  private void InitBoardParams()
  {
    m_boardParams = new List<BoardParam>();
    m_keyBoardParamMap = new Dictionary<string, BoardParam>();
    m_inventoryTypeBoardParamMap = new Dictionary<InventoryType, BoardParam>();
    m_artefactTypeBoardParamMap = new Dictionary<ArtefactType, BoardParam>();
    m_artefactTypes = new List<ArtefactType>();
    m_chestKeys = new List<string>();

    AddBoardParam(new BoardParam(ArtefactType.Ball2, null, PROBABILITY_BALL2, "Ball 2 Colors", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.TweenBall, null, PROBABILITY_TWEEN_BALL, "Tween Ball", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.DoubleBall, null, PROBABILITY_DOUBLE_BALL, "Double Ball", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.SwapBall, null, PROBABILITY_SWAP_BALL, "Swap Ball", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Piranha, null, PROBABILITY_PIRANHA, "Piranha", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.ColorPiranha, null, PROBABILITY_COLOR_PIRANHA, "C.Piranha", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Bomb, null, PROBABILITY_BOMB, "Bomb", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.ColorBomb, null, PROBABILITY_COLOR_BOMB, "Color Bomb", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Mutable, null, PROBABILITY_MUTABLE, "Mutable", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Chameleon, null, PROBABILITY_CHAMELEON, "Chameleon", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Lock, null, PROBABILITY_LOCK, "Lock", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Health, null, PROBABILITY_HEALTH, "Health", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Brush, null, PROBABILITY_BRUSH, "Brush", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Pearl, null, PROBABILITY_PEARL, "Pearl", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Lightning, null, PROBABILITY_LIGHTNING, "Lightning", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Chest, null, PROBABILITY_CHEST, "Chest", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Hammer, null, PROBABILITY_HAMMER, "Hammer", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Ice, null, PROBABILITY_ICE, "Ice", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Stone, null, PROBABILITY_STONE, "Stone", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.MovingStone, null, PROBABILITY_MOVING_STONE, "M.Stone", false, true, false));
    AddBoardParam(new BoardParam(ArtefactType.Skull, null, PROBABILITY_SKULL, "Skull", false, true, false));

    // This entry has no inventory type, so it is found only through its key and chestKeys.
    AddBoardParam(new BoardParam(null, null, CHEST_PROBABILITY_EMPTY, "Empty", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Hammer, CHEST_PROBABILITY_HAMMER, "Hammer", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Bomb, CHEST_PROBABILITY_BOMB, "Bomb", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Lightning, CHEST_PROBABILITY_LIGHTNING, "Lightning", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Brush1, CHEST_PROBABILITY_BRUSH, "Brush", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.SuperBrush, CHEST_PROBABILITY_SUPER_BRUSH, "Super Brush", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Swap, CHEST_PROBABILITY_SWAP, "Swap", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Teleport, CHEST_PROBABILITY_TELEPORT, "Teleport", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Invisibility, CHEST_PROBABILITY_INVISIBILITY, "Invisibility", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Reducer, CHEST_PROBABILITY_REDUCER, "Reducer", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Repeater, CHEST_PROBABILITY_REPEATER, "Repeater", false, false, true));
    AddBoardParam(new BoardParam(null, InventoryType.Flag, CHEST_PROBABILITY_FLAG, "Flag", false, false, true));
  }

  /// <summary>
  /// Indexes one entry in every table it qualifies for. A repeated key or type replaces the earlier
  /// map entry, but the lists keep both, so GetString would write the replacing entry twice. An
  /// isArtefact entry must carry an artefact type, otherwise .Value throws
  /// InvalidOperationException.
  /// </summary>
  private void AddBoardParam(BoardParam boardParam)
  {
    m_boardParams.Add(boardParam);
    m_keyBoardParamMap[boardParam.key] = boardParam;
    if (boardParam.inventoryType != null)
    {
      m_inventoryTypeBoardParamMap[boardParam.inventoryType.Value] = boardParam;
    }
    if (boardParam.artefactType != null)
    {
      m_artefactTypeBoardParamMap[boardParam.artefactType.Value] = boardParam;
    }
    if (boardParam.isArtefact)
    {
      m_artefactTypes.Add(boardParam.artefactType.Value);
    }
    if (boardParam.isChest)
    {
      m_chestKeys.Add(boardParam.key);
    }
  }

  private void InitPlayerTargets()
  {
    // Wraps a zero-filled array so the list starts with exactly PLAYER_TARGETS_NUM entries and can
    // be indexed without adding.
    m_playerTargets = new List<int>(new int[PLAYER_TARGETS_NUM]);
  }

  /// <summary>
  /// targetNum ranges from 0 to PLAYER_TARGETS_NUM - 1; other values throw
  /// ArgumentOutOfRangeException.
  /// </summary>
  public int GetPlayerTarget(int targetNum)
  {
    return m_playerTargets[targetNum];
  }

  public void SetPlayerTarget(int targetNum, int value)
  {
    m_playerTargets[targetNum] = value;
  }

  /// <summary>
  /// Writes sections in the order FromString and ParseValues expect: scalar lines, one line per
  /// artefact as probability/stepNum/limit, one line per chest probability, player settings, then
  /// the marker line and queue text. Booleans become 1 or 0, which SetBoolValue reads back. The
  /// capacity of 10000 only presizes the buffer.
  /// </summary>
  public string GetString()
  {
    StringBuilder sb = new StringBuilder(10000);
    sb.Append(CHAIN_LENGTH).Append(SEP).Append(m_chainLength).Append(NL);
    sb.Append(NUM_COLORS).Append(SEP).Append(m_numColors).Append(NL);
    sb.Append(NUM_ADD_NEW).Append(SEP).Append(m_numAddNew).Append(NL);
    sb.Append(NUM_INIT_ITEMS).Append(SEP).Append(m_numInitItems).Append(NL);
    sb.Append(VISUAL_THEME).Append(SEP).Append(m_visualTheme.ToString()).Append(NL);
    sb.Append(RUBY_FACTORS).Append(SEP).Append(GetRubyFactorsString()).Append(NL);
    sb.Append(RUBY_FULL).Append(SEP).Append(m_rubyFull).Append(NL);
    // Follows m_artefactTypes order; for example, a Ball2 entry with probability 0.25, stepNum 1
    // and limit 0 gives "pBall2=0.25/1/0".
    foreach (var artefactType in m_artefactTypes)
    {
      var boardParam = m_artefactTypeBoardParamMap[artefactType];
      sb.Append(boardParam.key).Append(SEP).Append(boardParam.stepProbability)
        .Append(SEP2).Append(boardParam.stepNum).Append(SEP2).Append(boardParam.limit).Append(NL);
    }
    foreach (var chestKey in m_chestKeys)
    {
      var boardParam = m_keyBoardParamMap[chestKey];
      sb.Append(boardParam.key).Append(SEP).Append(boardParam.chestProbability).Append(NL);
    }
    sb.Append(PLAYER_MOVES).Append(SEP).Append(m_playerMoves).Append(NL);
    sb.Append(PLAYER_COMMON_TARGET).Append(SEP).Append(m_playerCommonTarget).Append(NL);
    sb.Append(PLAYER_TARGETS).Append(SEP).Append(PlayerTargetsToString()).Append(NL);
    sb.Append(PLATES).Append(SEP).Append(m_plates).Append(NL);
    sb.Append(PLATES_ON_BOARD).Append(SEP).Append(m_platesOnBoard).Append(NL);
    sb.Append(FIGURES).Append(SEP).Append(m_figures).Append(NL);
    sb.Append(DIFFICULTY).Append(SEP).Append(m_difficulty).Append(NL);
    sb.Append(MONSTERS_ON_BOARD).Append(SEP).Append(m_monstersOnBoard).Append(NL);
    sb.Append(IS_LIMIT).Append(SEP).Append(m_isLimit ? 1 : 0).Append(NL);
    sb.Append(IS_WAVE).Append(SEP).Append(m_isWave ? 1 : 0).Append(NL);
    // Everything from here on lands in the second part of FromString's split and is never seen by
    // ParseValues.
    sb.Append(MONSTER_QUEUE).Append(NL);
    sb.Append(m_queue.GetString());
    sb.Append(END).Append(NL);
    return sb.ToString();
  }

  /// <summary>
  /// Joins the four factors with "/" starting from index 0, with no leading separator; {0.5, 1, 0,
  /// 2} gives "0.5/1/0/2".
  /// </summary>
  private string GetRubyFactorsString()
  {
    var sb = new StringBuilder(50);
    sb.Append(m_rubyFactors[0]);
    for (int i = 1; i < m_rubyFactors.Length; ++i)
    {
      sb.Append(SEP2).Append(m_rubyFactors[i]);
    }
    return sb.ToString();
  }

  /// <summary>
  /// MONSTER_QUEUE is plain letters, so Regex.Split splits on the literal text. Without the marker
  /// only the values are parsed and the queue keeps its contents. With it, parts[1] starts at the
  /// newline after the marker and runs to the next occurrence or the end, including the end line.
  /// </summary>
  public void FromString(string s)
  {
    var parts = Regex.Split(s, MONSTER_QUEUE);
    ParseValues(parts[0]);
    if (parts.Length > 1)
    {
      m_queue.Parse(parts[1]);
    }
  }

  /// <summary>
  /// Reads one key=value per line. Lines without "=", such as blank ones, are skipped and unknown
  /// keys are ignored, so settings missing from the text keep their current value. Board param keys
  /// are tried first, then the scalar keys.
  /// </summary>
  private void ParseValues(string s)
  {
    var lines = Regex.Split(s, NL);
    foreach (var line in lines)
    {
      // Only the first "=" splits, so the value keeps any later "=" characters.
      int idx = line.IndexOf(SEP);
      if (idx >= 0)
      {
        string key = line.Substring(0, idx);
        string val = line.Substring(idx + SEP.Length);
        BoardParam boardParam;
        if (m_keyBoardParamMap.TryGetValue(key, out boardParam))
        {
          // The flags are checked independently, so an entry marked both chest and artefact would
          // be parsed both ways from the same value.
          if (boardParam.isChest)
          {
            SetFloatValue(ref boardParam.chestProbability, 0f, 1f, val);
          }
          if (boardParam.isArtefact)
          {
            // Missing trailing parts become empty strings, which SetIntValue rejects, leaving the
            // old value. For example, "pBomb=0.3" sets only the probability, and stepNum and limit
            // stay as they were.
            var parts = Regex.Split(val, SEP2);
            // stepProbability is clamped to 0..1, stepNum to 0..20 and limit to 0..99.
            SetFloatValue(ref boardParam.stepProbability, 0f, 1f, parts[0].ToString());
            SetIntValue(ref boardParam.stepNum, 0, 20, parts.Length > 1 ? parts[1].ToString() : string.Empty);
            SetIntValue(ref boardParam.limit, 0, 99, parts.Length > 2 ? parts[2].ToString() : string.Empty);
          }
          if (boardParam.isMonster)
          {
            var parts = Regex.Split(val, SEP2);
            SetIntValue(ref boardParam.startCount, 1, 20, parts[0].ToString());
            // A missing length part defaults to "1", so unlike stepNum it is reset rather than
            // kept.
            SetIntValue(ref boardParam.startLength, 1, 20, parts.Length > 1 ? parts[1].ToString() : "1");
          }
        }
        else if (key == CHAIN_LENGTH)
        {
          SetIntValue(ref m_chainLength, CHAIN_LENGTH_MIN, CHAIN_LENGTH_MAX, val);
        }
        else if (key == NUM_COLORS)
        {
          SetIntValue(ref m_numColors, NUM_COLORS_MIN, NUM_COLORS_MAX, val);
        }
        else if (key == NUM_ADD_NEW)
        {
          SetIntValue(ref m_numAddNew, NUM_ADD_NEW_MIN, NUM_ADD_NEW_MAX, val);
        }
        else if (key == NUM_INIT_ITEMS)
        {
          SetIntValue(ref m_numInitItems, NUM_INIT_ITEMS_MIN, NUM_INIT_ITEMS_MAX, val);
        }
        else if (key == VISUAL_THEME)
        {
          SetEnumValue(ref m_visualTheme, val, DEFAULT_VISUAL_THEME);
        }
        else if (key == PLAYER_MOVES)
        {
          SetIntValue(ref m_playerMoves, PLAYER_MOVES_MIN, PLAYER_MOVES_MAX, val);
        }
        else if (key == PLAYER_COMMON_TARGET)
        {
          SetIntValue(ref m_playerCommonTarget, PLAYER_TARGET_MIN, PLAYER_TARGET_MAX, val);
        }
        else if (key == PLAYER_TARGETS)
        {
          ParsePlayerTargets(val);
        }
        else if (key == PLATES)
        {
          SetIntValue(ref m_plates, PLATES_MIN, PLATES_MAX, val);
        }
        else if (key == PLATES_ON_BOARD)
        {
          SetIntValue(ref m_platesOnBoard, PLATES_ON_BOARD_MIN, PLATES_ON_BOARD_MAX, val);
        }
        else if (key == FIGURES)
        {
          SetIntValue(ref m_figures, FIGURES_MIN, FIGURES_MAX, val);
        }
        else if (key == DIFFICULTY)
        {
          SetIntValue(ref m_difficulty, DIFFICULTY_MIN, DIFFICULTY_MAX, val);
        }
        else if (key == MONSTERS_ON_BOARD)
        {
          SetIntValue(ref m_monstersOnBoard, MONSTERS_ON_BOARD_MIN, MONSTERS_ON_BOARD_MAX, val);
        }
        else if (key == IS_WAVE)
        {
          SetBoolValue(ref m_isWave, val);
        }
        else if (key == IS_LIMIT)
        {
          SetBoolValue(ref m_isLimit, val);
        }
        else if (key == RUBY_FACTORS)
        {
          // Each part is parsed and clamped on its own. "3/x/0.5" sets factor 0 to 2, keeps factor
          // 1, sets factor 2 to 0.5 and leaves factor 3 alone; parts past the fourth are ignored.
          var parts = Regex.Split(val, SEP2);
          for (int i = 0; i < parts.Length && i < m_rubyFactors.Length; ++i)
          {
            float fVal;
            if (float.TryParse(parts[i], out fVal))
            {
              fVal = Mathf.Clamp(fVal, RUBY_FACTOR_MIN, RUBY_FACTOR_MAX);
              SetRubyFactor(fVal, i);
            }
          }
        }
        else if (key == RUBY_FULL)
        {
          SetFloatValue(ref m_rubyFull, RUBY_FULL_MIN, RUBY_FULL_MAX, val);
        }
      }
    }
  }

  /// <summary>
  /// Any nonzero integer counts as true, so "2" gives true. Text that is not an integer, including
  /// empty text, forces false rather than keeping the old value.
  /// </summary>
  private void SetBoolValue(ref bool var, string sVal)
  {
    int iVal;
    if (int.TryParse(sVal, out iVal))
    {
      var = iVal != 0;
    }
    else
    {
      var = false;
    }
  }

  /// <summary>
  /// Unparsable text leaves var unchanged, and parsed numbers are clamped; chain=9 becomes 7 and
  /// chain=1 becomes 2.
  /// </summary>
  private void SetIntValue(ref int var, int min, int max, string sVal)
  {
    int iVal;
    if (int.TryParse(sVal, out iVal))
    {
      iVal = Mathf.Clamp(iVal, min, max);
      var = iVal;
    }
  }

  /// <summary>
  /// Same rule as SetIntValue for floats: a parse failure keeps the old value, otherwise the number
  /// is clamped, so 1.4 for a 0..1 chest probability becomes 1.
  /// </summary>
  private void SetFloatValue(ref float var, float min, float max, string sVal)
  {
    float fVal;
    if (float.TryParse(sVal, out fVal))
    {
      fVal = Mathf.Clamp(fVal, min, max);
      var = fVal;
    }
  }

  /// <summary>
  /// Enum.Parse is case-sensitive here. Any exception, such as an unknown name or empty text,
  /// replaces the value with defaultValue instead of keeping the previous one.
  /// </summary>
  private void SetEnumValue<T>(ref T var, string v, T defaultValue)
  {
    try
    {
      var = (T)Enum.Parse(typeof(T), v);
    }
    catch
    {
      var = defaultValue;
    }
  }

  /// <summary>
  /// Writes every slot with "/" between them, so targets 5, 0, 3, 0, 0, 0, 0 become
  /// "5/0/3/0/0/0/0".
  /// </summary>
  private string PlayerTargetsToString()
  {
    StringBuilder sb = new StringBuilder(20);
    for (int i = 0; i < m_playerTargets.Count; ++i)
    {
      if (i > 0)
      {
        sb.Append(SEP2);
      }
      sb.Append(m_playerTargets[i]);
    }
    return sb.ToString();
  }

  /// <summary>
  /// Slots beyond the parsed parts keep their values, while an empty or non-numeric part sets its
  /// slot to 0, and values are not clamped to PLAYER_TARGET_MAX. For "5//x", slots 0 to 2 become 5,
  /// 0 and 0.
  /// </summary>
  private void ParsePlayerTargets(string s)
  {
    var parts = Regex.Split(s.Trim(), SEP2);
    for (int j = 0; j < parts.Length && j < PLAYER_TARGETS_NUM; ++j)
    {
      var ps = parts[j];
      int targetValue = 0;
      if (ps.Length == 0 || !int.TryParse(ps, out targetValue))
      {
        targetValue = 0;
      }
      m_playerTargets[j] = targetValue;
    }
  }
}

/// <summary>
/// One configurable entry (an artefact spawn setting, a chest loot probability or a monster start
/// setting), chosen by the is flags. Fields are public so ParseValues can pass them by ref to its
/// clamp helpers.
/// </summary>
public class BoardParam
{
  public ArtefactType? artefactType;
  public InventoryType? inventoryType;
  public string key, label;
  public int startCount, startLength, limit, stepNum;
  public float stepProbability, chestProbability;
  public bool isMonster, isArtefact;
  public bool isChest;

  /// <summary>
  /// Starts with zero probabilities, limit and startCount, and with stepNum and startLength at 1,
  /// so an entry absent from parsed text keeps these values.
  /// </summary>
  public BoardParam(ArtefactType? artefactType, InventoryType? inventoryType, string key, string label, bool isMonster, bool isArtefact, bool isChest)
  {
    this.artefactType = artefactType;
    this.inventoryType = inventoryType;
    this.key = key;
    this.label = label;
    this.startCount = 0;
    this.startLength = 1;
    this.limit = 0;
    this.stepNum = 1;
    this.stepProbability = 0f;
    this.chestProbability = 0f;
    this.isMonster = isMonster;
    this.isArtefact = isArtefact;
    this.isChest = isChest;
  }

  /// <summary>
  /// Reads .Value, so calling it on an entry without an artefact type throws
  /// InvalidOperationException.
  /// </summary>
  public bool IsTheSame(ArtefactType type)
  {
    return type == this.artefactType.Value;
  }

  /// <summary>
  /// Throws InvalidOperationException on entries with no inventory type, such as the Empty chest
  /// entry.
  /// </summary>
  public bool IsTheSame(InventoryType type)
  {
    return type == this.inventoryType.Value;
  }

  public bool IsTheSame(string key)
  {
    return this.key == key;
  }
}
