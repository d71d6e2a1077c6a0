// GameScene: the objects the code looks up by tag and by "UI Root/..." path,
// with blank placeholder prefabs for the inspector fields. Creation order is Awake/Start order.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static readonly string[] s_sounds = {
		"Beep", "Brush", "BrushSubmenu", "Click", "CollectFigure", "CollectPlate", "Emit", "FlyOut",
		"Hammer", "Line", "LineCombo1", "LineCombo2", "Loose", "MapCheckPoint", "MapMonsterBite1",
		"MapMonsterBite2", "MapMonsterDance", "MapMonsterShake", "MonsterRemoved", "MovingCells",
		"NoLine", "Select", "SelectInventory", "SelectTerminator", "ShieldDisappear", "Star",
		"StartLevel", "Win"
	};

	static void BuildGame()
	{
		RegisterResourcePrefabs();

		// MenuController first: its Awake builds CommonSpace, which the others use.
		GameObject menu = Go("MenuController", null, "MenuController");
		menu.AddComponent<MenuController>();
		menu.AddComponent<GameLog>();
		menu.AddComponent<InAppOpenIAB>();

		GameObject light = Go("MainLight", null, "MainLight");
		light.AddComponent<MainLight>();

		GameObject music = Go("AudioMusic", null, "AudioMusic");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicManager>();
		foreach (string n in new string[] { "MusicGame", "MusicIntro", "MusicWin", "MusicLoose" }) {
			Go(n, music.transform).AddComponent<AudioSource>();
		}

		GameObject sound = Go("AudioSound", null, "AudioSound");
		sound.AddComponent<AudioSound>();
		foreach (string n in s_sounds) {
			Go(n, sound.transform).AddComponent<AudioSource>();
		}

		Go("LivesSystem", null, "LivesSystem").AddComponent<LivesSystem>();

		BuildCameras();

		Go("TrackerAdX", null).AddComponent<TrackerAdX>();
		Go("SocialUpdater", null).AddComponent<SocialUpdater>();

		BuildGameContainer();
		Go("MainMenuContainer", null, "MainMenuContainer");
		Go("LevelMenuContainer", null, "LevelMenuContainer");
		Go("ShopContainer", null, "ShopContainer");
		BuildEditorContainer();
		// The map before the UI: MapController.Start must run before DFMapEvents.Start.
		BuildMapContainer();

		BuildUI();
	}

	static Camera s_uiCamera;

	static void BuildCameras()
	{
		OrthoCamera("Main Camera", "MainCamera", -30, 12, 0).farClipPlane = 100;
		OrthoCamera("GameEffectCamera", "GameEffectCamera", -30, 12, 1);
		OrthoCamera("MapIntroCamera", "MapIntroCamera", -30, 12, 2);
		s_uiCamera = OrthoCamera("UI Camera", null, -10, 1, 3);
	}

	static Camera OrthoCamera(string name, string tag, float z, float size, float depth)
	{
		GameObject go = Go(name, null, tag);
		go.transform.position = new Vector3(0, 0, z);
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = size;
		cam.depth = depth;
		return cam;
	}

	// ------------------------------------------------------------------ game

	static void BuildGameContainer()
	{
		GameObject container = Go("GameContainer", null, "GameContainer");

		GameObject gc = Go("GameController", container.transform, "GameController");
		GameController game = gc.AddComponent<GameController>();
		game.avatarMonsterPrefab = Avatar("avatar_monster");
		game.avatarPlatePrefab = Avatar("avatar_plate", "AvatarSwordTile", "AvatarSwordTileFull");
		game.avatarDwellerSoulPrefab = Avatar("avatar_dweller_soul");
		game.avatarBallPrefabs = new GameObject[7];
		for (int i = 0; i < 7; i++) {
			game.avatarBallPrefabs[i] = Avatar("avatar_ball_" + (i + 1), "v_flag", "dweller");
		}
		game.avatarDiggerBwPrefab = Avatar("avatar_digger_bw");
		game.avatarDiggerColoredPrefab = Avatar("avatar_digger_colored");
		game.avatarJellyfishBwPrefab = Avatar("avatar_jellyfish_bw");
		game.avatarJellyfishColoredPrefab = Avatar("avatar_jellyfish_colored");
		game.avatarMonster1BwPrefab = Avatar("avatar_monster1_bw");
		game.avatarMonster1ColoredPrefab = Avatar("avatar_monster1_colored");
		game.avatarStonePrefab = Avatar("avatar_stone");
		game.shieldEffectPrefab = Blank("shield_effect");

		GameObject board = Go("Board", container.transform, "Board");
		BoardCells cells = board.AddComponent<BoardCells>();
		cells.prefabCell = CellPrefab();
		cells.prefabWall = Blank("wall");
		GameObject systems = Go("CellObjectSystem", board.transform);
		CellObjectSystem cos = systems.AddComponent<CellObjectSystem>();
		cos.cellBase = Blanks("cell_base", 2);
		cos.cellDecorMain = new GameObject[0];
		cos.cellDecorRare = new GameObject[0];
		cells.cellObjectSystems = new CellObjectSystem[] { cos };
		// every ball, artefact, monster and booster prefab field: a blank view object with the children its view looks up
		Fill(board.AddComponent<BoardBalls>(), typeof(GameObject), n => Avatar(n.Substring(6), s_viewChildren));
		// the board's effects (the smash effect shows its child "smash")
		Fill(board.AddComponent<BoardEffects>(), typeof(GameObject), n => Avatar(n.Substring(6), "smash"));
		board.AddComponent<PathRenderer>();
		Go("fx_magic", board.transform).AddComponent<ParticleSystem>();
		Go("FireSoundEffect", board.transform).AddComponent<AudioSource>();
		Go("fx_fireworks", board.transform).AddComponent<ParticleSystem>();

		foreach (string bg in new string[] { "GameBgTop", "GameBgCenter", "GameBgBottom" }) {
			GameObject go = Go(bg, container.transform, bg);
			go.AddComponent<MeshRenderer>();
		}
	}

	// the children whose colour the board's views set (ArtefactView.SetChildColor), the python's tail, the booster's paint
	static readonly string[] s_viewChildren = {
		"monster_colored_body", "Paint", "ball_part_01", "ball_part_02", "ball_outer", "ball_inner",
		"BallTest1", "BallTest2", "digger_col_body", "Jellyfish_Colored", "tail", "paint"
	};

	static GameObject Avatar(string name, params string[] children)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<Animator>();
		foreach (string c in children) {
			Child(go, c);
		}
		return Asset(go);
	}

	static CellView CellPrefab()
	{
		CellView cell = TapPrefab<CellView>("cell");
		// the cells marked around a bomb (DrawHighlight needs it)
		cell.highlightPrefab = Blank("cell_highlight");
		return cell;
	}

	// a prefab with a renderer, the view T and a collider to tap
	static T TapPrefab<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>();
		T view = go.AddComponent<T>();
		go.AddComponent<BoxCollider>();
		Asset(go);
		return view;
	}

	// ------------------------------------------------------------------ editor

	static void BuildEditorContainer()
	{
		GameObject container = Go("EditorContainer", null, "EditorContainer");
		GameObject ec = Go("EditorController", container.transform, "EditorController");
		ec.AddComponent<EditorController>();
		GUIMain main = ec.AddComponent<GUIMain>();
		// the tool palette (GUIMain's slots 0..11 give cell types 0, 1, 20, 21, 3, 4, 5, 30..34);
		// `gui NAME` presses a texture button by its texture's name
		string[] tools = { "tool_hole", "tool_cell", "tool_wall", "tool_no_wall", "tool_locking", "tool_burning",
			"tool_direction", "tool_spawn_balls", "tool_spawn_monsters", "tool_spawn_plates", "tool_spawn_diggers",
			"tool_spawn_dragons", "tool_12", "tool_13", "tool_14", "tool_15" };
		main.toolbarTextures = new Texture[tools.Length];
		for (int i = 0; i < tools.Length; i++) {
			main.toolbarTextures[i] = Tex(tools[i]);
		}
		GUIParams guiParams = ec.AddComponent<GUIParams>();
		ec.AddComponent<GUIBoards>();
		GUITutorial guiTutorial = ec.AddComponent<GUITutorial>();
		// the editor's texture buttons, named after their fields (`gui add`, `gui ok`, `gui color_3`)
		foreach (MonoBehaviour gui in new MonoBehaviour[] { guiParams, guiTutorial }) {
			Fill(gui, typeof(Texture), n => Tex(n.Replace("Texture", "")));
		}
		guiTutorial.colorTextures = new Texture[7];
		for (int i = 0; i < 7; i++) {
			guiTutorial.colorTextures[i] = Tex("color_" + (i + 1));
		}
		string[] textTypes = Enum.GetNames(typeof(TutorTextType));
		guiTutorial.textTypeTextures = new Texture[textTypes.Length];
		for (int i = 0; i < textTypes.Length; i++) {
			guiTutorial.textTypeTextures[i] = Tex("text_" + textTypes[i]);
		}

		GameObject eb = Go("EditorBoard", container.transform, "EditorBoard");
		EditorBoardBalls balls = eb.AddComponent<EditorBoardBalls>();
		EditorBoardCells cells = eb.AddComponent<EditorBoardCells>();

		cells.prefabCell = TapPrefab<EditorCellView>("editor_cell");
		cells.prefabWall = TapPrefab<EditorWallView>("editor_wall");

		// every ball/artefact/monster prefab field of the editor: a blank view object
		Fill(balls, typeof(GameObject), n => n.StartsWith("prefab") ? Avatar(n.Substring(6), "Paint", "tail") : null);
	}

	// a texture named for the `gui NAME` command
	static Texture2D Tex(string name)
	{
		Texture2D t = new Texture2D(32, 32);
		t.name = name;
		return t;
	}

	// ------------------------------------------------------------------ map

	const float MAP_RADIUS = 10f;
	const int MAP_POINTS = 24;

	static void BuildMapContainer()
	{
		GameObject container = Go("MapContainer", null, "MapContainer");
		// turned half round, as MapController expects: it measures the globe's tilt in this frame
		// but turns the globe (LeanTween.rotateAround) about the world x axis, this frame's -x
		container.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		GameObject map = Go("Map", container.transform);
		MapController mc = map.AddComponent<MapController>();
		map.AddComponent<MapDecorator>();
		MapGUI gui = map.AddComponent<MapGUI>();
		gui.enabled = false;
		Go("fx_map_dust", container.transform).AddComponent<ParticleSystem>();

		// the inspector's tap reach: from the main camera to the points at the globe's front (world
		// z -10 .. -4)
		mc.tapMaxDistance = 27f;
		mc.roadPrefab = RoadPrefab("map_road", true);

		mc.checkPointPrefab = Blank("checkpoint");

		GameObject col = new GameObject("checkpoint_collider");
		BoxCollider box = col.AddComponent<BoxCollider>();
		box.size = new Vector3(1.2f, 1.2f, 1.2f);
		mc.checkPointColliderPrefab = Asset(col);

		GameObject num = new GameObject("LevelNum");
		num.AddComponent<MeshRenderer>();
		num.AddComponent<TextMesh>();
		mc.levelNumPrefab = Asset(num);

		GameObject stars = new GameObject("LevelStars");
		stars.AddComponent<LevelStars>();
		for (int i = 1; i <= 4; i++) {
			Child(stars, "Star" + i);
		}
		mc.levelStarsPrefab = Asset(stars);

		GameObject wizard = new GameObject("map_wizard");
		GameObject wizardBody = Child(wizard, "wizard");
		wizardBody.AddComponent<Animator>();
		wizardBody.AddComponent<MapWizardInteractive>();
		BoxCollider wbox = wizardBody.AddComponent<BoxCollider>();
		wbox.size = new Vector3(1.2f, 1.2f, 1.2f);
		mc.mapWizardPrefab = Asset(wizard);

		mc.mapCurrentEffectPrefab = Blank("map_current_effect");
		mc.currentMaterial = new Material(Shader.Find("Diffuse"));
		mc.unlockedMaterial = new Material(Shader.Find("Diffuse"));
		mc.lockedMaterial = new Material(Shader.Find("Diffuse"));
		mc.unlockedRoadMaterial = new Material(Shader.Find("Diffuse"));
		mc.lockedRoadMaterial = new Material(Shader.Find("Diffuse"));
	}

	// The road with its numbered points laid out flat, as MapDeformer expects: flat z = -R*angle
	// bends a point onto the ring at that angle about the x axis (world z = R sin(angle); the
	// points at angles 180..360 face the camera, which looks along +z).
	static GameObject RoadPrefab(string name, bool withLegs)
	{
		GameObject root = new GameObject(name);
		GameObject road = Go("road", root.transform);
		MeshFilter mf = road.AddComponent<MeshFilter>();
		road.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		List<Vector3> verts = new List<Vector3>();
		for (int i = 0; i <= MAP_POINTS; i++) {
			float z = -MAP_RADIUS * (i * 2f * Mathf.PI / MAP_POINTS);
			verts.Add(new Vector3(-0.3f, 0, z));
			verts.Add(new Vector3(0.3f, 0, z));
		}
		mesh.vertices = verts.ToArray();
		mf.mesh = mesh;
		for (int i = 0; i < MAP_POINTS; i++) {
			float a = (i + 0.5f) * 2f * Mathf.PI / MAP_POINTS;
			float x = (i % 2 == 0 ? -1f : 1f) * 1.5f;
			Go("point_" + (i + 1), root.transform, new Vector3(x, 0, -MAP_RADIUS * a));
			if (withLegs) {
				GameObject leg = Go("leg_" + (i + 1), root.transform, new Vector3(x * 0.5f, 0, -MAP_RADIUS * (a + Mathf.PI / MAP_POINTS)));
				leg.AddComponent<MeshRenderer>();
			}
		}
		return Asset(root);
	}

	static void RegisterResourcePrefabs()
	{
		// the map ground: start point (its distance is the globe radius), a road and points that
		// MapUpdater replaces with roadPrefab's
		GameObject ground = RoadPrefab("map_forest", false);
		ground.tag = "MapGround";
		// its turn is the map's reference rotation: MapController turns the current point to
		// (0, 31.8, 13.4) of it (22.8 degrees past the top), which this turn brings to the front of
		// the globe, facing the camera (world z < -4 is tappable); its x axis is the world's -x, so
		// that the globe follows a drag
		ground.transform.rotation = Quaternion.Euler(67.2f, 180f, 0f);
		Go("map_start_point", ground.transform, new Vector3(0, 0, MAP_RADIUS));
		Asset("Prefabs/map_forest", ground);

		// ball views loaded by Factories
		GameObject ball = new GameObject("ball");
		ball.AddComponent<BallView>();
		Asset(Factories.PREFAB_BALL, ball);
		foreach (string path in new string[] { Factories.PREFAB_BALL_DWELLER_STATIC, Factories.PREFAB_BALL_WARRIOR_STATIC,
			Factories.PREFAB_BALL_DWELLER_ANIM, Factories.PREFAB_BALL_WARRIOR_ANIM }) {
			GameObject v = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			v.AddComponent<MeshRenderer>();
			if (path.EndsWith("_anim")) {
				v.AddComponent<Animation>();
			}
			Asset(path, v);
		}
	}
}
