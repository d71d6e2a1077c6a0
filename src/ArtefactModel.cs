/*
 * Describes the special pieces that sit on board cells beside plain balls: monsters, stones,
 * pearls, ice, bombs, tools and other ball-like pieces. A static constructor sorts every artefact
 * type into membership sets, and each instance copies its own memberships into flags when it is
 * built, so later checks read fields instead of sets. Each game step, StepUpdate runs the per-type
 * behaviour, most of it only when the player's step did not succeed. Moving pieces go through
 * Move, which probes cells with CanMoveFromTo and WallBetween before asking BoardBalls to
 * relocate, eat or burn. ToDict and GetTooltip turn the current state into saved data and
 * player-facing text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// A ball on the board whose behaviour is chosen by its ArtefactType; the base BallModel fields
/// (movable, breakable, chain builder, food and so on) are filled from the static sets below.
/// </summary>
public class ArtefactModel: BallModel {
    /// <summary>
    /// Types left out of GetSurvivalArtefacts. Its members are the same as s_arrMonsters, but it is
    /// consulted on its own through ForTerminatorOnly.
    /// </summary>
    protected static HashSet<ArtefactType> s_forTerminatorOnly;
    /// <summary>
    /// Types that IsMultiCell reports as occupying more than one cell; only the two python types.
    /// </summary>
    protected static HashSet<ArtefactType> s_isMultiCell;
    /// <summary>
    /// Ordered monster list; GetMonsters copies it, and s_monsters is built from it so both always
    /// hold the same members.
    /// </summary>
    protected static ArtefactType[] s_arrMonsters;
    /// <summary>
    /// Lookup form of s_arrMonsters, used for m_isMonster and to filter GetTerminatorArtefacts.
    /// </summary>
    protected static HashSet<ArtefactType> s_monsters;
    /// <summary>
    /// Types that UpdateOnDelete transforms instead of letting them vanish.
    /// </summary>
    protected static HashSet<ArtefactType> s_turnsOnDelete;
    protected static HashSet<ArtefactType> s_bombs;
    /// <summary>
    /// Becomes m_movable and also m_selectable, so only these types can be picked and moved by the
    /// player.
    /// </summary>
    protected static HashSet<ArtefactType> s_movables;
    protected static HashSet<ArtefactType> s_breakables;
    /// <summary>
    /// Types removed when a chain passes next to them; Pearl's membership is overridden by age in
    /// UpdatePearlProperties.
    /// </summary>
    protected static HashSet<ArtefactType> s_chainSideRemoveables;
    /// <summary>
    /// Types that count as a link inside a chain; Pearl joins only after its colour is revealed.
    /// </summary>
    protected static HashSet<ArtefactType> s_chainBuilders;
    /// <summary>
    /// Tools that act on another ball when moved onto it; see CanBeMovedOnBall for the per-type
    /// target rule.
    /// </summary>
    protected static HashSet<ArtefactType> s_movesOnBall;
    /// <summary>
    /// Types that may be dropped onto an empty cell. SwapBall is in both this set and
    /// s_movesOnBall.
    /// </summary>
    protected static HashSet<ArtefactType> s_movesOnEmptyCell;
    protected static HashSet<ArtefactType> s_canBeInvisible;
    protected static HashSet<ArtefactType> s_canBeRecolored;
    protected static HashSet<ArtefactType> s_givesInventory;
    /// <summary>
    /// Types whose primary colour matters; HasColorType exposes this set to callers.
    /// </summary>
    protected static HashSet<ArtefactType> s_hasColorType;
    /// <summary>
    /// The two types that carry a second colour in colorType2.
    /// </summary>
    protected static HashSet<ArtefactType> s_hasColorType2;
    /// <summary>
    /// Only Mutable keeps a preview of the colour it will take next step.
    /// </summary>
    protected static HashSet<ArtefactType> s_hasNextColorType;
    /// <summary>
    /// Types that turn in all four directions; compare s_hasHorizontalDirection.
    /// </summary>
    protected static HashSet<ArtefactType> s_hasDirection;
    /// <summary>
    /// Types that only face Left or Right; DragonFire advances only along those two directions.
    /// </summary>
    protected static HashSet<ArtefactType> s_hasHorizontalDirection;
    /// <summary>
    /// Inverted list: every type not in this set, including non-monster artefacts, counts as food
    /// for IsFood, CanBeEaten and CanBeBurnt.
    /// </summary>
    protected static HashSet<ArtefactType> s_isNotAFood;
    /// <summary>
    /// Narrower food set used when the eater is a python (see CanBeEaten).
    /// </summary>
    protected static HashSet<ArtefactType> s_isPythonFood;
    protected static HashSet<ArtefactType> s_canReturn;
	/// <summary>
	/// Ball-like pieces, copied into the base m_isLikeBall flag.
	/// </summary>
	protected static HashSet<ArtefactType> s_isLikeBall;

    /// <summary>
    /// Set by NeedPostInit and consumed once by PostInit.
    /// </summary>
    protected bool m_isNeedPostInit;
    protected ArtefactType m_type;
    /// <summary>
    /// Captured at construction and never changed, so it keeps the starting type after
    /// UpdateOnDelete turns a Monster2 into a Monster1.
    /// </summary>
    protected ArtefactType m_oldType;
    protected bool m_isMonster;
    protected bool m_isPython;
    protected bool m_isChainSideRemovable;
    protected bool m_isBomb;
    protected bool m_movesOnBall;
    protected bool m_movesOnEmptyCell;
    protected bool m_givesInventory;
    protected bool m_turnsOnDelete;
    /// <summary>
    /// +1 for Health, -1 for Skull, 0 for every other type; GetTooltip prints it.
    /// </summary>
    protected int m_healthPoints;
    /// <summary>
    /// Step counter whose meaning depends on type: Ice and Pearl count up towards m_maxAge, dragons
    /// count down to their next fire.
    /// </summary>
    protected int m_age;
    /// <summary>
    /// Limit for m_age: 2 for Ice, 1 for Pearl, 0 otherwise.
    /// </summary>
    protected int m_maxAge;
    protected Direction m_dir;
    /// <summary>
    /// Only written through UpdateBackDirection; nothing in this class reads it besides the backDir
    /// property.
    /// </summary>
    protected Direction m_backDir;
    /// <summary>
    /// Result of the last self-move; written by the step updates from Move's return value.
    /// </summary>
    protected bool m_isSelfMoving;
    /// <summary>
    /// -1 means no next colour; Mutable pieces replace it with a colour index in
    /// GenerateNextColorType.
    /// </summary>
    protected int m_nextColorType = -1;

    /// <summary>
    /// Fills every classification set once, before any instance or static method is used; the
    /// instance constructor depends on all of them being non-null.
    /// </summary>
    static ArtefactModel() {
            s_forTerminatorOnly = new HashSet<ArtefactType>() {
            ArtefactType.Monster1,
            ArtefactType.Monster2,
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Digger,
            ArtefactType.ColorDigger,
            ArtefactType.Lizard,
            ArtefactType.ColorLizard,
            ArtefactType.Horse,
            ArtefactType.ColorHorse,
            ArtefactType.Python,
            ArtefactType.ColorPython,
            ArtefactType.Dragon,
            ArtefactType.ColorDragon,
        };
            
        s_isMultiCell = new HashSet<ArtefactType>() { 
            ArtefactType.Python,
            ArtefactType.ColorPython,
        };

        s_arrMonsters = new ArtefactType[] {
            ArtefactType.Monster1,
            ArtefactType.Monster2,
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Digger,
            ArtefactType.ColorDigger,
            ArtefactType.Lizard,
            ArtefactType.ColorLizard,
            ArtefactType.Horse,
            ArtefactType.ColorHorse,
            ArtefactType.Python,
            ArtefactType.ColorPython,
            ArtefactType.Dragon,
            ArtefactType.ColorDragon,
        };
        // Built from the array rather than listed again, so the set and GetMonsters cannot drift
        // apart.
        s_monsters = new HashSet<ArtefactType>(s_arrMonsters);
        
        // Each of these has a branch in UpdateOnDelete.
        s_turnsOnDelete = new HashSet<ArtefactType>() {
            ArtefactType.Monster2,
            ArtefactType.ColorMonster2,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
        };
        
        s_bombs = new HashSet<ArtefactType>() { 
            ArtefactType.Bomb,
            ArtefactType.ColorBomb,
        };

        // Also listed in s_breakables and s_canBeInvisible, except where a type appears in only
        // some of them.
        s_movables = new HashSet<ArtefactType>() { 
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Lightning,
            ArtefactType.Hammer,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
        };

        s_breakables = new HashSet<ArtefactType>() { 
            ArtefactType.Monster1,
            ArtefactType.Monster2,
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Digger,
            ArtefactType.ColorDigger,
            ArtefactType.Lizard,
            ArtefactType.ColorLizard,
            ArtefactType.Horse,
            ArtefactType.ColorHorse,
            ArtefactType.Python,
            ArtefactType.ColorPython,
            ArtefactType.Dragon,
            ArtefactType.ColorDragon,
            ArtefactType.Health,
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Stone,
            ArtefactType.MovingStone,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Skull,
            ArtefactType.Pearl,
            ArtefactType.Ice,
            ArtefactType.Lightning,
            ArtefactType.Chest,
            ArtefactType.Hammer,
            ArtefactType.Bomb,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.Piranha,
            ArtefactType.ColorPiranha,
            ArtefactType.WhiteDigger,
            ArtefactType.WhiteDragon,
        };

        // Monsters without colour are cleared by neighbouring chains, while their coloured twins
        // sit in s_chainBuilders and must be part of the chain instead.
        s_chainSideRemoveables = new HashSet<ArtefactType>() { 
            ArtefactType.Monster1,
            ArtefactType.Monster2,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Digger,
            ArtefactType.Lizard,
            ArtefactType.Horse,
            ArtefactType.Python,
            ArtefactType.Dragon,
            ArtefactType.Health,
            ArtefactType.Stone,
            ArtefactType.MovingStone,
            ArtefactType.Skull,
            ArtefactType.Pearl,
            ArtefactType.Ice,
            ArtefactType.Chest,
            ArtefactType.Bomb,
            ArtefactType.Lightning,
            ArtefactType.Hammer,
        };

        // Pearl appears here and in s_chainSideRemoveables; UpdatePearlProperties keeps only one
        // of the two flags true, based on age.
        s_chainBuilders = new HashSet<ArtefactType>() { 
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.ColorDigger,
            ArtefactType.ColorLizard,
            ArtefactType.ColorHorse,
            ArtefactType.ColorPython,
            ArtefactType.ColorDragon,
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Pearl,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.ColorPiranha,
        };

        // Every member has a matching clause in CanBeMovedOnBall; a member without one would never
        // pass that check against a non-null target.
        s_movesOnBall = new HashSet<ArtefactType>() {
            ArtefactType.Brush,
            ArtefactType.Lightning,
            ArtefactType.Hammer,
            ArtefactType.SwapBall,
        };

        s_movesOnEmptyCell = new HashSet<ArtefactType>() {
            ArtefactType.Chameleon,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
        };

        s_canBeInvisible = new HashSet<ArtefactType>() {
            ArtefactType.Health,
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Stone,
            ArtefactType.MovingStone,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Skull,
            ArtefactType.Pearl,
            ArtefactType.Ice,
            ArtefactType.Lightning,
            ArtefactType.Chest,
            ArtefactType.Hammer,
            ArtefactType.Bomb,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.Piranha,
            ArtefactType.ColorPiranha,
            ArtefactType.WhiteDigger,
            ArtefactType.WhiteDragon,
        };

        // Brush may only be moved onto a ball whose flag from this set is true.
        s_canBeRecolored = new HashSet<ArtefactType>() {
            ArtefactType.Chameleon,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Pearl,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.ColorPiranha,
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.ColorDigger,
            ArtefactType.ColorLizard,
            ArtefactType.ColorHorse,
            ArtefactType.ColorPython,
            ArtefactType.ColorDragon,
        };

        s_givesInventory = new HashSet<ArtefactType>() {
            ArtefactType.Chest,
        };

        s_hasColorType = new HashSet<ArtefactType>() {
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.ColorDigger,
            ArtefactType.ColorLizard,
            ArtefactType.ColorHorse,
            ArtefactType.ColorPython,
            ArtefactType.ColorDragon,
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Pearl,
            ArtefactType.ColorBomb,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.ColorPiranha,
        };

        s_hasColorType2 = new HashSet<ArtefactType>() {
            ArtefactType.Ball2,
            ArtefactType.DoubleBall,
        };

        s_hasNextColorType = new HashSet<ArtefactType>() {
            ArtefactType.Mutable,
        };

        // Four-way movers whose step updates rotate or randomise m_dir when blocked.
        s_hasDirection = new HashSet<ArtefactType>() {
            ArtefactType.ColorFrog,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Lizard,
            ArtefactType.ColorLizard,
            ArtefactType.Python,
            ArtefactType.ColorPython,
            ArtefactType.MovingStone,
        };

        // Left/right movers; diggers reverse and dragons flip between the two.
        s_hasHorizontalDirection = new HashSet<ArtefactType>() {
            ArtefactType.Digger,
            ArtefactType.ColorDigger,
            ArtefactType.Piranha,
            ArtefactType.ColorPiranha,
            ArtefactType.WhiteDigger,
            ArtefactType.Dragon,
            ArtefactType.ColorDragon,
            ArtefactType.WhiteDragon,
        };

        // Each monster plus the piranha, white digger and white dragon types; these are never
        // eaten or burnt.
        s_isNotAFood = new HashSet<ArtefactType>() {
            ArtefactType.Monster1,
            ArtefactType.Monster2,
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.Penguin,
            ArtefactType.Turtle,
            ArtefactType.Digger,
            ArtefactType.ColorDigger,
            ArtefactType.Lizard,
            ArtefactType.ColorLizard,
            ArtefactType.Horse,
            ArtefactType.ColorHorse,
            ArtefactType.Python,
            ArtefactType.ColorPython,
            ArtefactType.Dragon,
            ArtefactType.ColorDragon,
            ArtefactType.Piranha,
            ArtefactType.ColorPiranha,
            ArtefactType.WhiteDigger,
            ArtefactType.WhiteDragon,
        };

        // Ball-like pieces plus both piranhas; a python eats only these.
        s_isPythonFood = new HashSet<ArtefactType>() {
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Pearl,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.Piranha,
            ArtefactType.ColorPiranha,
        };

        s_canReturn = new HashSet<ArtefactType>() {
            ArtefactType.ColorMonster1,
            ArtefactType.ColorMonster2,
            ArtefactType.ColorFrog,
            ArtefactType.ColorDigger,
            ArtefactType.ColorLizard,
            ArtefactType.ColorHorse,
            ArtefactType.ColorPython,
            ArtefactType.ColorDragon,
            ArtefactType.Brush,
            ArtefactType.Chameleon,
            ArtefactType.Lock,
            ArtefactType.Ball2,
            ArtefactType.Mutable,
            ArtefactType.Pearl,
            ArtefactType.TweenBall,
            ArtefactType.DoubleBall,
            ArtefactType.SwapBall,
            ArtefactType.ColorPiranha,
        };
        
		// Same as s_isPythonFood minus the two piranha types.
		s_isLikeBall = new HashSet<ArtefactType>() {
			ArtefactType.Brush,
			ArtefactType.Chameleon,
			ArtefactType.Lock,
			ArtefactType.Ball2,
			ArtefactType.Mutable,
			ArtefactType.Pearl,
			ArtefactType.TweenBall,
			ArtefactType.DoubleBall,
			ArtefactType.SwapBall,
		};
	}
    
    /// <summary>
    /// True for types that GetSurvivalArtefacts must leave out.
    /// </summary>
    public static bool ForTerminatorOnly(ArtefactType type) {
        return s_forTerminatorOnly.Contains(type);
    }
    
    /// <summary>
    /// Returns a fresh list each call, so callers may change it without touching the static array.
    /// </summary>
    public static IList<ArtefactType> GetMonsters() {
        return new List<ArtefactType>(s_arrMonsters);
    }
    
    /// <summary>
    /// Enum.GetValues returns an ArtefactType[] at runtime, which makes the cast valid; values come
    /// back in order of their underlying numbers.
    /// </summary>
    protected static IEnumerable EnumerateArtefactType() {
        return (IEnumerable<ArtefactType>) System.Enum.GetValues(typeof(ArtefactType));
    }
    
    /// <summary>
    /// Every enum value not in s_forTerminatorOnly. The 30 is only the starting capacity; the list
    /// grows if more types qualify.
    /// </summary>
    public static IList<ArtefactType> GetSurvivalArtefacts() {
        IList<ArtefactType> lType = new List<ArtefactType>(30);
        
        foreach (ArtefactType type in EnumerateArtefactType()) {
            if (!ForTerminatorOnly(type)) {
                lType.Add(type);
            }
        }
        
        return lType;
    }
    
    /// <summary>
    /// Every enum value not in s_monsters. With the sets as filled above this yields the same types
    /// as GetSurvivalArtefacts.
    /// </summary>
    public static IList<ArtefactType> GetTerminatorArtefacts() {
        IList<ArtefactType> lType = new List<ArtefactType>(30);
        
        foreach (ArtefactType type in EnumerateArtefactType()) {
            if (!s_monsters.Contains(type)) {
                lType.Add(type);
            }
        }
        
        return lType;
    }
    
    public static bool IsMultiCell(ArtefactType type) {
        return s_isMultiCell.Contains(type);
    }
	
	public static bool IsLikeBall(ArtefactType type) {
		return s_isLikeBall.Contains(type);
	}
	
    /// <summary>
    /// Negation of s_isNotAFood, so a type missing from every set is food.
    /// </summary>
    public static bool IsFood(ArtefactType type) {
        return !s_isNotAFood.Contains(type); 
    }

    public static bool IsPythonFood(ArtefactType type) {
        return s_isPythonFood.Contains(type); 
    }
    
    public static bool HasColorType(ArtefactType type) {
        return s_hasColorType.Contains(type);
    }

    public static bool HasColorType2(ArtefactType type) {
        return s_hasColorType2.Contains(type);
    }

    public static bool HasNextColorType(ArtefactType type) {
        return s_hasNextColorType.Contains(type);
    }

    public static bool HasDirection(ArtefactType type) {
        return s_hasDirection.Contains(type);
    }
    
    public static bool HasHorizontalDirection(ArtefactType type) {
        return s_hasHorizontalDirection.Contains(type);
    }
    
    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so v is 0 to 3 and each of the four
    /// directions has equal chance.
    /// </summary>
    public static Direction GetRandomDirection() {
        int v = UnityEngine.Random.Range(0, 4);
        switch (v) {
            case 0:
                return Direction.Top;
            case 1:
                return Direction.Right;
            case 2:
                return Direction.Bottom;
            case 3:
                return Direction.Left;
        }
        // Only reached if the switch above misses, which the 0 to 3 range does not allow.
        return Direction.Top;
    }
    
    /// <summary>
    /// Rejection sampling: res starts equal to wrongDir so the loop draws at least once, then
    /// redraws until the result is neither excluded direction. Passing the same direction twice
    /// leaves three valid outcomes.
    /// </summary>
    public static Direction GetRandomDirectionExclude(Direction wrongDir, Direction wrongDir2) {
        Direction res = wrongDir;
        while (res == wrongDir || res == wrongDir2) {
            int v = UnityEngine.Random.Range(0, 4);
            switch (v) {
                case 0:
                    res = Direction.Top;
                    break;
                case 1:
                    res = Direction.Right;
                    break;
                case 2:
                    res = Direction.Bottom;
                    break;
                case 3:
                    res = Direction.Left;
                    break;
            }
        }
        return res;
    }
    
    /// <summary>
    /// Range(0, 2) gives 0 or 1, so Left and Right are equally likely.
    /// </summary>
    public static Direction GetRandomHorizontalDirection() {
        int v = UnityEngine.Random.Range(0, 2);
        switch (v) {
            case 0:
                return Direction.Left;
            case 1:
                return Direction.Right;
        }
        return Direction.Left;
    }
    
    /// <summary>
    /// Rotates a quarter turn: Left to Top to Right to Bottom to Left. Any other value maps to Top.
    /// </summary>
    public static Direction GetNextClockwiseDirection(Direction fromDir) {
        switch (fromDir) {
            case Direction.Left:
                return Direction.Top;
            case Direction.Top:
                return Direction.Right;
            case Direction.Right:
                return Direction.Bottom;
            case Direction.Bottom:
                return Direction.Left;
        }
        return Direction.Top;
    }
    
    /// <summary>
    /// Swaps Left with Right and Top with Bottom; any other value maps to Top.
    /// </summary>
    public static Direction GetOppositeDirection(Direction fromDir) {
        switch (fromDir) {
            case Direction.Left:
                return Direction.Right;
            case Direction.Right:
                return Direction.Left;
            case Direction.Top:
                return Direction.Bottom;
            case Direction.Bottom:
                return Direction.Top;
        }
        return Direction.Top;
    }
    
    /// <summary>
    /// A pearl at age 0 hides its colour, so it behaves like a stone cleared by adjacent chains; at
    /// age 1 it shows its colour and instead joins chains, can be recoloured and can return. Called
    /// from the constructor and each time the pearl ages.
    /// </summary>
    private void UpdatePearlProperties() {
        m_isChainBuilder = s_chainBuilders.Contains(m_type) && (m_age > 0);
        m_canBeRecolored = s_canBeRecolored.Contains(m_type) && (m_age > 0);
        m_canReturn = s_canReturn.Contains(m_type) && (m_age > 0);
        m_isChainSideRemovable = s_chainSideRemoveables.Contains(m_type) && (m_age == 0);
    }

    /// <summary>
    /// Copies every set membership into flags once, so the flags describe the type given here;
    /// changing m_type later does not refresh them. Example: Bomb gets m_isBomb, m_isBreakable,
    /// m_isChainSideRemovable and m_canBeInvisible true, and m_movable false.
    /// </summary>
    public ArtefactModel(int row, int col, ArtefactType type, int colorType, int colorType2, int age, int nextColorType, Direction dir): base(row, col, colorType, colorType2) {
        m_type = type;
        m_dir = dir;
        m_age = age;
        m_nextColorType = nextColorType;
        m_oldType = m_type;
        m_isMonster = s_monsters.Contains(m_type);
        m_isPython = (m_type == ArtefactType.Python || m_type == ArtefactType.ColorPython);
        m_isBomb = s_bombs.Contains(m_type);
        m_movable = s_movables.Contains(m_type);
        // Selection follows movability, so a piece the player cannot move cannot be picked either.
        m_selectable = m_movable;
        m_isBreakable = s_breakables.Contains(m_type);
        m_isChainSideRemovable = s_chainSideRemoveables.Contains(m_type);
        m_isChainBuilder = s_chainBuilders.Contains(m_type);
        m_movesOnBall = s_movesOnBall.Contains(m_type);
        m_movesOnEmptyCell = s_movesOnEmptyCell.Contains(m_type);
        m_canBeRecolored = s_canBeRecolored.Contains(m_type);
        m_canBeInvisible = s_canBeInvisible.Contains(m_type);
        m_isFood = !s_isNotAFood.Contains(m_type);
        m_isPythonFood = s_isPythonFood.Contains(m_type);
        m_turnsOnDelete = s_turnsOnDelete.Contains(m_type);
        m_canReturn = s_canReturn.Contains(m_type);
        m_isLikeBall = s_isLikeBall.Contains(m_type);
        m_givesInventory = s_givesInventory.Contains(m_type);
            
        // Example: Health gives 1, Skull gives -1, Stone gives 0.
        m_healthPoints = (type == ArtefactType.Health) ? 1 : (
            (type == ArtefactType.Skull) ? -1 : 
            0
        );
        m_maxAge = (type == ArtefactType.Ice) ? 2 : (
            type == ArtefactType.Pearl ? 1 : 
            0
        );
        // Must run after the generic flag assignments above, which ignore age, so that an
        // unrevealed pearl has its chain flags corrected.
        if (m_type == ArtefactType.Pearl) {
            UpdatePearlProperties();
        }
    }

    /// <summary>
    /// Rebuilds through the main constructor, so only position, type, colours, age, next colour and
    /// direction carry over; flags are recomputed from type, and backDir, isSelfMoving and oldType
    /// are not copied (oldType becomes the clone's current type).
    /// </summary>
    public ArtefactModel(ArtefactModel clone) : this(
		clone.row, clone.col, clone.type, clone.colorType, clone.colorType2, 
		clone.age, clone.nextColorType, clone.dir
	) {
    }
    
    /// <summary>
    /// Defaults match what ToDict leaves out: age 0, no next colour (-1) and facing Top.
    /// </summary>
    public ArtefactModel(int row, int col, ArtefactType type, int colorType, int colorType2): 
        this(row, col, type, colorType, colorType2, 0, -1, Direction.Top) {
    }
    
    public ArtefactType type {
        get { return m_type; }
    }
    
    public ArtefactType oldType {
        get { return m_oldType; }
    }

    public bool isMonster {
        get { return m_isMonster; }
    }
    
    public bool isPython {
        get { return m_isPython; }
    }

    public bool isBomb {
        get { return m_isBomb; }
    }

    public bool isChainSideRemovable {
        get { return m_isChainSideRemovable; }
    }
    
    public bool movesOnBall {
        get { return m_movesOnBall; }
    }
    
    public bool movesOnEmptyCell {
        get { return m_movesOnEmptyCell; }
    }

    public bool givesInventory {
        get { return m_givesInventory; }
    }
    
    public bool turnsOnDelete {
        get { return m_turnsOnDelete; }
    }

    public int healthPoints {
        get { return m_healthPoints; }
    }
    
    public int age {
        get { return m_age; }
    }
    
    public int nextColorType {
        get { return m_nextColorType; }
    }
    
    public Direction dir {
        get { return m_dir; }
    }
    
    public Direction backDir {
        get { return m_backDir; }
    }

    /// <summary>
    /// The only member here that outside code can set directly; the step updates overwrite it with
    /// each Move result.
    /// </summary>
    public bool isSelfMoving {
        get { return m_isSelfMoving; }
        set { m_isSelfMoving = value; }
    }
    
    public void UpdateDirection(Direction d) {
        m_dir = d;
    }
    
    public void UpdateBackDirection(Direction d) {
        m_backDir = d;
    }

    /// <summary>
    /// Changes only the model field; callers that need the view refreshed must ask for it, as the
    /// step methods do with ModelChanged.
    /// </summary>
    public void UpdateColorType(int newColorType) {
        m_colorType = newColorType;
    }
    
    public void UpdateColorType2(int newColorType2) {
        m_colorType2 = newColorType2;
    }

    public void UpdateNextColorType(int newNextColorType) {
        m_nextColorType = newNextColorType;
    }
    
    /// <summary>
    /// Two ways to succeed. A tool moved onto another ball: Brush needs a recolourable target,
    /// Hammer a breakable one, Lightning a breakable one that shows its colour, and SwapBall a
    /// movable one; a piece never targets itself. A piece dropped onto an empty cell: this needs
    /// movesOnEmptyCell and a null target. SwapBall is in both sets, so it passes either way.
    /// </summary>
    public override bool CanBeMovedOnBall(BallModel targetBallModel) {
        return (
            m_movesOnBall && targetBallModel != null && (targetBallModel != (BallModel) this) &&
            (
                (m_type == ArtefactType.Brush && targetBallModel.canBeRecolored) ||
                (m_type == ArtefactType.Hammer && targetBallModel.isBreakable) ||
                (m_type == ArtefactType.Lightning && targetBallModel.isBreakable && targetBallModel.IsShowColor()) ||
                (m_type == ArtefactType.SwapBall && targetBallModel.movable)
            )
        ) || (
            m_movesOnEmptyCell && targetBallModel == null
        );
    }

    /// <summary>
    /// Returns true when the piece is transformed instead of simply removed, and false for every
    /// type without a branch. TweenBall and DoubleBall become plain balls; two-step monsters drop
    /// to their one-step form and stay on the board.
    /// </summary>
    public bool UpdateOnDelete(BoardBalls boardBalls) {
        if (m_type == ArtefactType.TweenBall) {
            boardBalls.ReplaceArtefactWithBall(this);
            return true;
        } else if (m_type == ArtefactType.DoubleBall) {
            // The chain colours come from the base fields m_chainColorType and m_chainColorType2;
            // the half that matched the chain is consumed and the other half survives.
            int saveColorType = -1;
            bool hasChainSaveColorType = (m_colorType == m_chainColorType || m_colorType == m_chainColorType2);
            bool hasChainSaveColorType2 = (m_colorType2 == m_chainColorType || m_colorType2 == m_chainColorType2);
            // Example: colours 2 and 5 with chain colour 2 keeps 5; colours 2 and 2 both match,
            // and the coin flip picks either (both are 2); if neither half matches, colour 2 is
            // kept.
            if (hasChainSaveColorType && hasChainSaveColorType2) {
                saveColorType = (UnityEngine.Random.value < 0.5f) ? m_colorType : m_colorType2;
            } else if (hasChainSaveColorType) {
                saveColorType = m_colorType2;
            } else {
                saveColorType = m_colorType;
            }
            m_colorType = saveColorType;
            // The colour is written before the replacement so the new plain ball takes the
            // surviving colour.
            boardBalls.ReplaceArtefactWithBall(this);
            return true;
        } else if (m_type == ArtefactType.Monster2) {
            // Only m_type changes; m_oldType still reads Monster2, and BoardBalls is told so it
            // can refresh the piece.
            m_type = ArtefactType.Monster1;
            boardBalls.ChangeArtefactType(this);
            return true;
        } else if (m_type == ArtefactType.ColorMonster2) {
            m_type = ArtefactType.ColorMonster1;
            boardBalls.ChangeArtefactType(this);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs one step of per-type behaviour and reports whether a branch acted. Chameleons update
    /// every step, freely picking a colour when the player failed and keeping a matching one when
    /// they succeeded; every other handled type acts only when isPlayerSuccess is false.
    /// removedPlates is passed down to Move, which adds to it only when asked to eat plates.
    /// </summary>
    public bool StepUpdate(BoardData boardData, BoardBalls boardBalls, bool isPlayerSuccess, ref int removedPlates) {
        bool res = false;
        switch (m_type) {
            case ArtefactType.Chameleon:
                ChangeChameleonColorType(boardData, boardBalls, !isPlayerSuccess);
                res = true;
                break;
            case ArtefactType.Mutable:
                if (!isPlayerSuccess) {
                    ChangeMutableColorType(boardData, boardBalls);
                    res = true;
                }
                break;
            case ArtefactType.Ice:
                if (!isPlayerSuccess) {
                    StepUpdateIce(boardData, boardBalls);
                    res = true;
                }
                break;
            case ArtefactType.MovingStone:
                if (!isPlayerSuccess) {
                    StepUpdateMovingStone(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Pearl:
                if (!isPlayerSuccess) {
                    StepUpdatePearl(boardData, boardBalls);
                    res = true;
                }
                break;
            case ArtefactType.ColorFrog:
                if (!isPlayerSuccess) {
                    StepUpdateFrog(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Penguin:
                if (!isPlayerSuccess) {
                    StepUpdatePenguin(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Turtle:
                if (!isPlayerSuccess) {
                    StepUpdateTurtle(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Digger:
            case ArtefactType.ColorDigger:
            case ArtefactType.WhiteDigger:
                if (!isPlayerSuccess) {
                    StepUpdateDigger(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Piranha:
            case ArtefactType.ColorPiranha:
                if (!isPlayerSuccess) {
                    StepUpdatePiranha(boardData, boardBalls, ref removedPlates);
                    res = true;
                }
                break;
            case ArtefactType.Lizard:
            case ArtefactType.ColorLizard:
                if (!isPlayerSuccess) {
                   StepUpdateLizard(boardData, boardBalls, ref removedPlates);
                   res = true;
               }
               break;
            case ArtefactType.Horse:
            case ArtefactType.ColorHorse:
                if (!isPlayerSuccess) {
                   // Horse and dragon branches report true even on steps where they do not move or
                   // fire.
                   StepUpdateHorse(boardData, boardBalls);
                   res = true;
               }
               break;
            case ArtefactType.Dragon:
            case ArtefactType.ColorDragon:
            case ArtefactType.WhiteDragon:
                if (!isPlayerSuccess) {
                   StepUpdateDragon(boardData, boardBalls);
                   res = true;
               }
               break;
        }
        return res;
    }

    /// <summary>
    /// For Mutable only: draws colours until one differs from the current one. Example: 4 colours
    /// and current colour 2 gives 0, 1 or 3. With 1 colour or fewer the next colour stays equal to
    /// the current one, which keeps the loop from spinning forever.
    /// </summary>
    protected void GenerateNextColorType(BoardData boardData, BoardBalls boardBalls) {
        if (m_type == ArtefactType.Mutable) {
            int numColors = boardData.parameters.numColors;
            m_nextColorType = m_colorType;
            if (numColors > 1) {
                while (m_nextColorType == m_colorType) {
                    m_nextColorType = UnityEngine.Random.Range(0, numColors);
                }
            }
        }
    }
    
    /// <summary>
    /// An unrevealed pearl (age 0) hides its colour even if the base class would show it;
    /// Lightning's target check relies on this.
    /// </summary>
    public override bool IsShowColor() {
        return base.IsShowColor() && ((m_type != ArtefactType.Pearl) || (m_age > 0));
    }
    
    /// <summary>
    /// Seeds the Mutable preview colour; call once the board parameters are available.
    /// </summary>
    public void Init(BoardData boardData, BoardBalls boardBalls) {
        GenerateNextColorType(boardData, boardBalls);
    }
    
    /// <summary>
    /// Marks the piece so the next PostInit call does its one-time work.
    /// </summary>
    public void NeedPostInit() {
        m_isNeedPostInit = true;
    }
    
    /// <summary>
    /// Runs at most once per NeedPostInit. A chameleon picks its starting colour here with -1 as
    /// the avoided colour and isFree true, so it copies a neighbouring chain builder's colour or,
    /// if it has none, takes any random colour, since a draw is never -1. The view must exist by
    /// now.
    /// </summary>
    public void PostInit(BoardData boardData, BoardBalls boardBalls) {
        if (m_isNeedPostInit) {
            m_isNeedPostInit = false;
            if (m_type == ArtefactType.Chameleon) {
                m_colorType = FindNextChameleonColorType(boardData, boardBalls, -1, true);
                m_ballView.ModelChanged();
            }
        }
    }
    
    /// <summary>
    /// Picks a colour from adjacent chain builders, skipping other chameleons so they don't copy
    /// each other. If there are none and isFree is true, it draws a random colour other than
    /// avoidColorType. With one colour or fewer the draw gives only 0, so an avoided 0 is kept. If
    /// there are neighbours, the colour is changed only when isFree is true or the current colour
    /// matches none of them. Otherwise the result is avoidColorType.
    /// </summary>
    protected int FindNextChameleonColorType(BoardData boardData, BoardBalls boardBalls, int avoidColorType, bool isFree) {
        int res = avoidColorType;
        // The third argument depends on whether the game type is Lines, so which cells count as
        // adjacent can differ between game types.
        IList<BallModel> adj = boardBalls.GetAdjacentBallModels(m_row, m_col, boardData.type == GameType.Lines, false);
        IList<int> colorTypes = new List<int>();
        bool found = false;
        foreach (BallModel bm in adj) {
            if (bm.isChainBuilder) {
                // A neighbour that is a plain BallModel gives null here and is counted; only
                // neighbours that are chameleons themselves are skipped.
                ArtefactModel am = (bm as ArtefactModel);
                if (am == null || am.type != ArtefactType.Chameleon) {
                    colorTypes.Add(bm.colorType);
                    if (m_colorType == bm.colorType) {
                        found = true;
                    }
                }
            }
        }
        if (colorTypes.Count == 0) {
            if (isFree) {
                // The draw happens in the for's increment and the body is empty. Example: 5
                // colours and avoidColorType 3 redraws until the value is not 3; with
                // avoidColorType -1 a single draw always ends the loop.
                for (; res == avoidColorType && (boardData.parameters.numColors > 1 || res != 0); res = UnityEngine.Random.Range(0, boardData.parameters.numColors)) {
                }
            }
        } else if (isFree || !found) {
            // Duplicates weight the choice: neighbours coloured 1, 1 and 4 give colour 1 two times
            // in three. When isFree is true the current colour may be drawn again.
            res = colorTypes[UnityEngine.Random.Range(0, colorTypes.Count)];
        }
        return res;
    }
    
    /// <summary>
    /// Passes the current colour as the one to avoid. When isFree is false and no neighbour builds
    /// chains, the method returns that same colour, so nothing changes.
    /// </summary>
    protected void ChangeChameleonColorType(BoardData boardData, BoardBalls boardBalls, bool isFree) {
        m_colorType = FindNextChameleonColorType(boardData, boardBalls, m_colorType, isFree);
        m_ballView.ModelChanged();
    }
    
    /// <summary>
    /// The preview colour is applied first because GenerateNextColorType avoids the current colour;
    /// in the other order the new preview could equal the colour just shown.
    /// </summary>
    protected void ChangeMutableColorType(BoardData boardData, BoardBalls boardBalls) {
        m_colorType = m_nextColorType;
        GenerateNextColorType(boardData, boardBalls);
        m_ballView.ModelChanged();
    }

    /// <summary>
    /// Example with m_maxAge 2: age goes 0 to 1, then 1 to 2, and the next failed step removes the
    /// ice, three steps in all, as the tooltip's m_maxAge + 1 says.
    /// </summary>
    protected void StepUpdateIce(BoardData boardData, BoardBalls boardBalls) {
        if (m_age < m_maxAge) {
            ++m_age;
            m_ballView.ModelChanged();
        } else {
            boardBalls.RemoveArtefact(this);
        }
    }
    
    /// <summary>
    /// Age 0 to 1 reveals the colour and swaps the pearl's chain flags; the following failed step
    /// turns it into a plain ball.
    /// </summary>
    protected void StepUpdatePearl(BoardData boardData, BoardBalls boardBalls) {
        if (m_age < m_maxAge) {
            ++m_age;
            UpdatePearlProperties();
            m_ballView.ModelChanged();
        } else {
            boardBalls.ReplaceArtefactWithBall(this);
        }
    }

    /// <summary>
    /// A single-cell move that does not eat. When blocked it picks a new random direction, which
    /// may be the one it already faced.
    /// </summary>
    protected void StepUpdateMovingStone(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, false, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetRandomDirection();
        }
        m_ballView.ModelChanged();
    }

    /// <summary>
    /// Frog, penguin and turtle share this rule: one cell forward, or a clockwise quarter turn when
    /// blocked, so a cornered piece tries each side over four failed steps.
    /// </summary>
    protected void StepUpdateFrog(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, false, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetNextClockwiseDirection(m_dir);
        }
        m_ballView.ModelChanged();
    }
    
    protected void StepUpdatePenguin(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, false, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetNextClockwiseDirection(m_dir);
        }
        m_ballView.ModelChanged();
    }

    protected void StepUpdateTurtle(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, false, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetNextClockwiseDirection(m_dir);
        }
        m_ballView.ModelChanged();
    }

    /// <summary>
    /// Eats edible balls in its path; when blocked it reverses, so a horizontal digger shuttles
    /// between obstacles.
    /// </summary>
    protected void StepUpdateDigger(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, true, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetOppositeDirection(m_dir);
        }
        m_ballView.ModelChanged();
    }
            
    /// <summary>
    /// Unlike the digger it does not turn back: the first step it cannot move, it is removed from
    /// the board.
    /// </summary>
    protected void StepUpdatePiranha(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(1, boardData, boardBalls, true, false, ref removedPlates);
        if (m_isSelfMoving) {
            m_ballView.ModelChanged();
        } else {
            boardBalls.RemoveArtefact(this);
        }
    }

    /// <summary>
    /// The 100 acts as an upper bound on the distance, so the lizard slides until something blocks
    /// it and stops on the last free cell.
    /// </summary>
    protected void StepUpdateLizard(BoardData boardData, BoardBalls boardBalls, ref int removedPlates) { 
        m_isSelfMoving = Move(100, boardData, boardBalls, false, false, ref removedPlates);
        if (!m_isSelfMoving) {
            m_dir = GetNextClockwiseDirection(m_dir);
        }
        m_ballView.ModelChanged();
    }
    
    /// <summary>
    /// Tries all eight knight offsets, keeping the ones inside the board whose cell allows moving
    /// artefacts and holds no ball, and jumps to one of them at random. Walls are not checked, so a
    /// jump may cross them. If no target qualifies, the horse stays and m_isSelfMoving keeps its
    /// old value.
    /// </summary>
    protected void StepUpdateHorse(BoardData boardData, BoardBalls boardBalls) {
        int[] offRow = new int[] { 2, 1, -1, -2, -2, -1, 1, 2 };
        int[] offCol = new int[] { 1, 2, 2, 1, -1, -2, -2, -1 };
        IList<int> ind = new List<int>(offRow.Length);
        for (int i = 0; i < offRow.Length; ++i) {
            int row = m_row + offRow[i];
            int col = m_col + offCol[i];
            // The bounds test comes first so GetCellModel is only asked about cells that exist.
            if (row < 0 || row >= boardData.rows || col < 0 || col >= boardData.cols) {
                continue;
            }
            CellModel cm = boardBalls.boardCells.GetCellModel(row, col);
            if (cm.IsForMovingArtefact() && boardBalls.GetBallModel(row, col) == null) {
                ind.Add(i);
            }
        }
        if (ind.Count > 0) {
            m_isSelfMoving = true;
            int which = ind[UnityEngine.Random.Range(0, ind.Count)];
            boardBalls.MoveBallToAnotherCell(this, m_row + offRow[which], m_col + offCol[which]);
            m_ballView.ModelChanged();
        }
    }

    /// <summary>
    /// m_age is a countdown to the next fire. Trace from age 0: the step takes it to -1 and rerolls
    /// 1 or 2; from 2 the next step gives 1 and refreshes the view; from 1 the next step gives 0,
    /// fires three cells ahead and may flip. A dragon therefore fires every two or three failed
    /// steps.
    /// </summary>
    protected void StepUpdateDragon(BoardData boardData, BoardBalls boardBalls) {
        --m_age;
        if (m_age < 0) {
            MakeDragonAge();
        } else if (m_age == 0) {
            DragonFire(3, boardData, boardBalls);
            DragonFlip();
            m_ballView.ModelChanged();
        }
        // Also true in the step where the reroll yields 1, so the view is told on that step too.
        if (m_age == 1) {
            m_ballView.ModelChanged();
        }
    }
    
    private void MakeDragonAge() {
        // Integer Range excludes the upper bound, giving 1 or 2.
        m_age = UnityEngine.Random.Range(1, 3); 
    }
    
    private void DragonFlip() {
        // Even chance of turning to face the other way after each fire.
        if (UnityEngine.Random.value < 0.5f) {
            m_dir = GetOppositeDirection(m_dir);
        }
    }

    /// <summary>
    /// Walks up to maxLength cells from the dragon along its facing, burning each food ball it
    /// passes; non-food balls do not stop the flame. Returns how many cells were reached. Example:
    /// dragon at column 4 facing Left with a wall between columns 2 and 3 burns column 3 only and
    /// returns 1.
    /// </summary>
    private int DragonFire(int maxLength, BoardData boardData, BoardBalls boardBalls) {
        int res = maxLength;
        int oldRow = m_row;
        int oldCol = m_col;
        int col = m_col;
        int burnt = 0;
        for (int i = 1; i <= maxLength; i++) {
            switch(m_dir) {
                case Direction.Left:
                    oldCol = col;
                    col = m_col - i;
                    break;
                case Direction.Right:
                    oldCol = col;
                    col = m_col + i;
                    break;
            }
            // Each iteration tests only the single step from oldCol to col, so the walk stops at
            // the board edge or at the first wall.
            if (col < 0 || col >= boardData.cols ||
                WallBetween(oldRow, oldRow, oldCol, col, boardData, boardBalls)) {
                res = i - 1;
                break;
            }
            BallModel bm = boardBalls.GetBallModel(oldRow, col);
            if (bm != null && CanBeBurnt(bm)) {
                ++burnt;
                boardBalls.BurnBall(bm);
            }
        }
        return res;
    }
    
    /// <summary>
    /// Burning uses the same food rule as ordinary eating, so monsters and the other s_isNotAFood
    /// types survive the flame.
    /// </summary>
    private bool CanBeBurnt(BallModel bm) {
        return bm.isFood;
    }
    
    /// <summary>
    /// Steps one cell at a time along m_dir, each target measured from the start cell; rows grow
    /// towards Top. Returns false when the first step is blocked. Example with maxLength 1: a free
    /// neighbour gives true and a move there. With eatBalls, the walk stops at the first edible
    /// ball and ends on its cell.
    /// </summary>
    protected bool Move(int maxLength, BoardData boardData, BoardBalls boardBalls, bool eatBalls, bool eatPlates, ref int removedPlates) {
        int oldRow = m_row;
        int oldCol = m_col;
        int row = m_row;
        int col = m_col;
        bool res = false;
        BallModel eaten = null;
        for (int i = 1; i <= maxLength; i++) {
            oldRow = row;
            oldCol = col;
            switch(m_dir) {
                case Direction.Bottom:
                    row = m_row - i;
                    break;
                case Direction.Top:
                    row = m_row + i;
                    break;
                case Direction.Left:
                    col = m_col - i;
                    break;
                case Direction.Right:
                    col = m_col + i;
                    break;
            }
            bool canMove = CanMoveFromTo(oldRow, row, oldCol, col, boardData, boardBalls, eatBalls);
            if (eatBalls && canMove) {
                eaten = boardBalls.GetBallModel(row, col);
                if (eaten != null) {
                    res = true;
                    break;
                }
            }
            // Reaching the full distance on a free cell ends the walk on that cell.
            if (i == maxLength && canMove) {
                res = true;
                break;
            }
            if (!canMove) {
                // A later block rolls back to the last free cell and still counts as a move; a
                // block on the first step leaves res false and the piece where it was.
                if (i > 1) {
                    row = oldRow;
                    col = oldCol;
                    res = true;
                }
                break;
            }
        }
        if (res) {
            bool animate = false;
            // Plates are only cleared when eatPlates is true; the count in removedPlates is how
            // the caller learns of it.
            if (eatPlates && boardBalls.boardCells.GetCellModel(row, col).plate) {
                CellView cv = boardBalls.boardCells.GetCell(row, col);
                cv.model.plate = false;
                cv.plateRemoved = true;
                cv.ModelChanged();
                ++removedPlates;
                animate = true;
            }
            // The eaten ball is removed before the move, so its cell is empty when the piece
            // arrives.
            if (eaten != null) {
                boardBalls.EatBall(eaten);
                animate = true;
            }
            if (animate && (m_ballView != null)) {
                (m_ballView as ArtefactView).AnimateEat();
            }
            // Only reached when res is true, so a blocked piece is never moved.
            boardBalls.MoveBallToAnotherCell(this, row, col);
        }
        return res;
    }

    /// <summary>
    /// Checks are ordered so the cheap bounds test guards every lookup: board limits, then whether
    /// the cell accepts moving artefacts, then the occupant, then walls on the straight path from
    /// the old cell. An occupied cell passes only when eating is allowed and the occupant is edible
    /// for this piece.
    /// </summary>
    public bool CanMoveFromTo(int oldRow, int row, int oldCol, int col, BoardData boardData, BoardBalls boardBalls, 
                              bool eatBalls) {
        if (row < 0 || row >= boardData.rows || col < 0 || col >= boardData.cols) {
            return false;
        }
        CellModel cm = boardBalls.boardCells.GetCellModel(row, col);
        if (!cm.IsForMovingArtefact()) {
            return false;
        }
        BallModel bm = boardBalls.GetBallModel(row, col);
        if (bm != null) {
            if (!eatBalls || !CanBeEaten(bm)) {
                return false;
            }
        }
        if (WallBetween(oldRow, row, oldCol, col, boardData, boardBalls)) {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Pythons eat only the ball-like pieces and piranhas; every other eater uses the broader food
    /// rule.
    /// </summary>
    protected bool CanBeEaten(BallModel bm) {
        return (m_isPython) ? bm.isPythonFood : bm.isFood;
    }

    /// <summary>
    /// Walls are stored per cell as leftWall and bottomWall, so each crossing is checked on the
    /// cell to its right or above. Example: moving from column 3 to 5 checks the left walls of
    /// columns 5 and 4; moving from 5 to 3 checks the left walls of 4 and 5. A diagonal or zero
    /// move returns false.
    /// </summary>
    protected bool WallBetween(int oldRow, int row, int oldCol, int col, BoardData boardData, BoardBalls boardBalls) {
        bool res = false;
        if (oldRow == row) {
            if (col > oldCol) {
                for (; col > oldCol; --col) {
                    if (boardBalls.boardCells.GetRoomModel(row, col).leftWall != Wall.None) {
                        res = true;
                        break;
                    }
                }
            } else if (col < oldCol) {
                // Starts one cell past the target so the target cell's own left wall, which lies
                // beyond the path, is not checked.
                ++col;
                for (; col <= oldCol; ++col) {
                    if (boardBalls.boardCells.GetRoomModel(row, col).leftWall != Wall.None) {
                        res = true;
                        break;
                    }
                }
            }
        } else if (oldCol == col) {
            if (row > oldRow) {
                for (; row > oldRow; --row) {
                    if (boardBalls.boardCells.GetRoomModel(row, col).bottomWall != Wall.None) {
                        res = true;
                        break;
                    }
                }
            } else if (row < oldRow) {
                // Same shift for downward moves: the target row's bottom wall is outside the path.
                ++row;
                for (; row <= oldRow; ++row) {
                    if (boardBalls.boardCells.GetRoomModel(row, col).bottomWall != Wall.None) {
                        res = true;
                        break;
                    }
                }
            }
        }
        return res;
    }

    public override string ToString() {
        return string.Format("[ArtefactModel: m_row={0}, m_col={1}, m_colorType={2}, m_colorType2={3}, m_nextColorType={4}, m_selected={5}, m_deleted={6}, m_type={7}, m_movable={8}, m_isMonster={9}, m_dir={10}]", 
            m_row, m_col, m_colorType, m_colorType2, m_nextColorType, m_selected, m_deleted, m_type, m_movable, m_isMonster, m_dir);
    }

    /// <summary>
    /// Adds to the base dictionary the type name under "at", plus age, next colour and direction
    /// only when they differ from 0, -1 and Top, the defaults the five-argument constructor
    /// supplies.
    /// </summary>
    public override IDictionary<string, object> ToDict() {
        IDictionary<string, object> res = base.ToDict();
        res["at"] = m_type.ToString();
        if (m_age > 0) {
            res["a"] = m_age;
        }
        if (m_nextColorType >= 0) {
            res["nct"] = m_nextColorType;
        }
        if (m_dir != Direction.Top) {
            res["dir"] = m_dir.ToString();
        }
        return res;
    }

    /// <summary>
    /// Returns null for types without a case, such as the three dragon types; otherwise prefixes
    /// the spaced, upper-cased type name. Example: ColorBomb gives "COLOR BOMB. Removes all
    /// balls...". Pearl and Ice compute their step counts from m_maxAge, both giving 3.
    /// </summary>
    public override string GetTooltip(BoardData bd) {
        string str = null;
        switch (m_type) {
            case ArtefactType.Health:
                str = "Give +" + m_healthPoints + " attempt(s) to player, when removed by the adjacent chain.";
                break;
            case ArtefactType.Brush:
                str = "Recolor selected ball. Can be collected as part of chain.";
                break;
            case ArtefactType.Chameleon:
                str = "Changes own color to nearest ball color every step. Can be collected as part of chain.";
                break;
            case ArtefactType.Lock:
                str = "Can not be moved, but can be collected as part of chain.";
                break;
            case ArtefactType.Stone:
                str = "Can be removed by the adjacent chain.";
                break;
            case ArtefactType.MovingStone:
                str = "Moves on 1 cell, if possible, or changes direction every step. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.Monster1:
                str = "Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.Monster2:
                str = "Must be removed by the adjacent chain to pass the level. Turns to another monster, when destroyed.";
                break;
            case ArtefactType.ColorMonster1:
                str = "Must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.ColorMonster2:
                str = "Must be collected as part of chain to pass the level. Turns to another monster, when destroyed.";
                break;
            case ArtefactType.ColorFrog:
                str = "Jumps on 1 cell, if possible, or changes direction every step. Has color and must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.Penguin:
                str = "Jumps on 1 cell, if possible, or changes direction every step. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.Turtle:
                str = "Jumps on 1 cell, if possible, or changes direction every step. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.Digger:
                str = "Moves 1 cell right or left every step, eating balls on this cell. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.ColorDigger:
                str = "Moves 1 cell right or left every step, eating balls on this cell. Has color and must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.Lizard:
                str = "Jumps through all empty cells, if possible, or changes direction every step. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.ColorLizard:
                str = "Jumps through all empty cells, if possible, or changes direction every step. Has color and must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.Horse:
                str = "Jump as chess horse every step, if possible. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.ColorHorse:
                str = "Jump as chess horse every step, if possible. Has color and must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.Python:
                str = "Moves on 1 cell, if possible, eating balls on this cell, or changes direction every step. Must be removed by the adjacent chain to pass the level.";
                break;
            case ArtefactType.ColorPython:
                str = "Moves on 1 cell, if possible, eating balls on this cell, or changes direction every step. Has color and must be collected as part of chain to pass the level.";
                break;
            case ArtefactType.Ball2:
                str = "Owns two colors. Can be collected as part of chain.";
                break;
            case ArtefactType.Mutable:
                str = "Changes own color every step. Can be collected as part of chain.";
                break;
            case ArtefactType.Skull:
                str = "Takes " + (-m_healthPoints) + " attempt(s) from player, when removed by the adjacent chain.";
                break;
            case ArtefactType.Pearl:
                str = "On step " + (m_maxAge + 2) + " turns into normal ball. Can be removed by the adjacent chain (when color is unknown) or collected as part of chain (when color is known).";
                break;
            case ArtefactType.Ice:
                str = "Exists " + (m_maxAge + 1) + " steps. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.Lightning:
                str = "Removes all balls colored as target ball. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.Chest:
                str = "Can give some inventory when deleted. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.Hammer:
                str = "Removes target ball. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.Bomb:
                str = "Removes all balls in 3x3 square when deleted. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.ColorBomb:
                str = "Removes all balls in 3x3 square when deleted. Can be collected as part of chain.";
                break;
            case ArtefactType.TweenBall:
                str = "Turns to regular ball when deleted. Can be collected as part of chain.";
                break;
            case ArtefactType.DoubleBall:
                str = "Turns to regular ball (colored as not collected part) when deleted. Can be collected as part of chain.";
                break;
            case ArtefactType.SwapBall:
                str = "Acts as normal ball and in addition can be swapped with another movable ball (counts as move).";
                break;
            case ArtefactType.Piranha:
                str = "Moves 1 cell int right or left direction every step, eating balls on this cell, and disappears at the end. Can be removed by the adjacent chain.";
                break;
            case ArtefactType.ColorPiranha:
                str = "Moves 1 cell int right or left direction every step, eating balls on this cell, and disappears at the end. Can be collected as part of chain.";
                break;
            case ArtefactType.WhiteDigger:
                str = "Moves 1 cell right or left every step, eating balls on this cell. Can not be removed and must be avoided by to pass the level.";
                break;
        }
        if (str != null) {
            str = GetTypeString().ToUpper() + ". " + str;
        }
        return str;
    }
    
    /// <summary>
    /// Inserts a space before each capital letter except the first. Example: "WhiteDigger" becomes
    /// "White Digger"; digits are not capitals, so "Ball2" stays as it is.
    /// </summary>
    protected string GetTypeString() {
        string s = m_type.ToString();
        StringBuilder sb = new StringBuilder();
        char c;
        for (int i = 0; i < s.Length; ++i) {
            c = s[i];
            if (char.IsUpper(c) && sb.Length > 0) {
                sb.Append(' ');
            }
            sb.Append(c);
        }
        return sb.ToString();
    }
}
