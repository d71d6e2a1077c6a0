/// <summary>
/// String constants whose values equal their own names, such as Tags.Board holding "Board", so
/// callers share one spelling instead of repeating literals. They fall into groups: game board and
/// backgrounds, cameras, menu and screen containers, map and sky, editor objects, audio, light and
/// lives, and effects. Changing a value changes every comparison or lookup that uses that constant.
/// </summary>
public class Tags
{
	public const string GameController = "GameController";
	public const string GameBgTop = "GameBgTop";
	public const string GameBgBottom = "GameBgBottom";
	public const string GameBgCenter = "GameBgCenter";
	public const string LevelIntroBgTop = "LevelIntroBgTop";
	public const string LevelIntroBgBottom = "LevelIntroBgBottom";
	public const string GameEffectCamera = "GameEffectCamera";
	public const string MapIntroCamera = "MapIntroCamera";
	public const string Board = "Board";
	public const string Ball = "Ball";
	public const string Cell = "Cell";
	public const string Wall = "Wall";
    public const string Artefact = "Artefact";
    public const string MenuController = "MenuController";
    public const string GameContainer = "GameContainer";
    public const string LevelIntroContainer = "LevelIntroContainer";
	public const string ShopContainer = "ShopContainer";
    public const string MainMenuContainer = "MainMenuContainer";
    public const string LevelMenuContainer = "LevelMenuContainer";
    public const string MapContainer = "MapContainer";

    public const string MapGround = "MapGround";
	public const string Sky = "Sky";

	public const string EditorBoard = "EditorBoard";
	public const string EditorContainer = "EditorContainer";
	public const string EditorController = "EditorController";

	public const string AudioMusic = "AudioMusic";
	public const string AudioSound = "AudioSound";
	public const string MainLight = "MainLight";
	public const string LivesSystem = "LivesSystem";

	public const string FxDust = "FxDust";
	public const string FxMagic = "FxMagic";
	public const string FxFireworks = "FxFireworks";
}
