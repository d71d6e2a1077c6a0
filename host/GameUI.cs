// GameScene's "UI Root": every panel and child control that the scripts look up, with its df control
// and DF* script. Screen 480 x 800, virtual height 960 (Scenes.SCALE). Panels that start hidden are hidden
// before their scripts are added, so no script hears it.
using System;
using UnityEngine;

public static partial class Scenes
{
	const float W = 480, H = 800;

	static void BuildUI()
	{
		GameObject root = Go("UI Root", null);
		dfGUIManager manager = root.AddComponent<dfGUIManager>();
		// FixedHeight is the UI's virtual height: 800 × SCALE, cut to an int, which by the
		// header's 960 makes SCALE 1.2; Program.UiPoint divides by it to turn screen pixels into
		// these units.
		manager.FixedHeight = (int)(H * SCALE);
		// s_uiCamera is set by BuildCameras, which BuildGame calls before BuildUI, so RenderCamera
		// gets the orthographic camera at depth 3, the highest of the four.
		manager.RenderCamera = s_uiCamera;

		// Build order is sibling order under UI Root, and Program.TopAt lets later siblings cover
		// earlier ones, so the dialogs built last lie over the menus and the game HUD where they
		// overlap.
		BuildMainMenu(root.transform);
		BuildLevelsMenu(root.transform);
		BuildShop(root.transform);
		BuildMapMenu(root.transform);
		BuildGameHud(root.transform);
		BuildDialogs(root.transform);

		// The fader is the last full-screen panel, so while it is shown a click or tap anywhere
		// reaches it, not the panels below it; only LabelFPS and LabelDebug come after it.
		dfPanel fader = Panel(root.transform, "PanelFader", 0, 0, W, H);
		fader.gameObject.AddComponent<DFPanelFader>();

		dfLabel fps = Label(root.transform, "LabelFPS", "", 0, 0, 100, 20);
		fps.gameObject.AddComponent<DFFPSLabel>();
		Label(root.transform, "LabelDebug", "", 0, 20, 300, 20);
	}

	// ------------------------------------------------------------------ MainMenu [F]

	static void BuildMainMenu(Transform root)
	{
		dfPanel p = Panel(root, "MainMenu", 0, 0, W, H);
		string[] buttons = {
			"ButtonLinesMonsters", "Lines: monsters", "ButtonLinesCollect", "Lines: collect",
			"ButtonLinesPlates", "Lines: plates", "ButtonShapesMonsters", "Shapes: monsters",
			"ButtonShapesCollect", "Shapes: collect", "ButtonShapesPlates", "Shapes: plates",
			"ButtonShapesFigures", "Shapes: figures", "ButtonMap", "Map",
			"ButtonResetEditorMap", "Reset editor map", "ButtonResetNormalMap", "Reset map",
			"ButtonEmptyShop", "Empty shop", "ButtonAll10Shop", "All +10",
			"ButtonDemo", "DEMO", "ButtonNoLives", "No lives"
		};
		// The array holds name and caption in pairs: 28 strings, 14 buttons.
		Buttons(p, buttons, 2, 20, 20, 230, 60, 210, 50);
		Checkbox(p, "CheckboxOpenedMapLevels", 20, 500);
		Checkbox(p, "CheckboxStrictFigures", 20, 540);
		Checkbox(p, "CheckboxEarlyTutorialPath", 20, 580);
		// The panel's script is added only after every child it looks up exists under the panel.
		p.gameObject.AddComponent<MainMenuEvents>();
	}

	// ------------------------------------------------------------------ LevelsMenu [F]

	static void BuildLevelsMenu(Transform root)
	{
		dfPanel p = Panel(root, "LevelsMenu", 0, 0, W, H);
		Label(p, "LabelGameType", "", 20, 10, 440, 30);
		Ui<dfListbox>(p, "ListboxMainLevels", 20, 50, 440, 560);
		// Both list boxes share one rectangle, so a bare `select ListboxMainLevels` finds it only
		// while it is visible; if both show, TopAt gives the later one, ListboxEditableLevels.
		Ui<dfListbox>(p, "ListboxEditableLevels", 20, 50, 440, 560);
		Checkbox(p, "CheckboxEditableLevels", 20, 620);
		Button(p, "ButtonPlay", "Play", 20, 680, 100, 50);
		Button(p, "ButtonRefresh", "Refresh", 130, 680, 100, 50);
		Button(p, "ButtonEditor", "Editor", 240, 680, 100, 50);
		Button(p, "ButtonMainMenu", "Menu", 350, 680, 100, 50);
		p.gameObject.AddComponent<DFLevelsMenuEvents>();
	}

	// ------------------------------------------------------------------ Shop [F]

	static void BuildShop(Transform root)
	{
		dfPanel p = Panel(root, "Shop", 0, 0, W, H);
		Flow(Ui<dfScrollPanel>(p, "ScrollPanel", 20, 20, 440, 640));
		Button(p, "ButtonAllAdd", "All +10", 20, 690, 130, 50);
		Button(p, "ButtonAllZero", "All 0", 170, 690, 130, 50);
		Button(p, "ButtonPlay", "Play", 320, 690, 130, 50);
		p.gameObject.AddComponent<ShopEvents>();
	}

	// ------------------------------------------------------------------ MapMenu

	static void BuildMapMenu(Transform root)
	{
		dfPanel p = Panel(root, "MapMenu", 0, 0, W, H);

		dfPanel lives = Panel(p, "PanelLives", 10, 10, 220, 60);
		// The buy button sits at x 170..210 of the 220-wide lives panel, right of the progress bar
		// at 60..160.
		Button(lives, "ButtonBuy", "+", 170, 10, 40, 40);
		Label(lives, "LabelLives", "", 10, 10, 40, 40);
		Ui<dfProgressBar>(lives, "ProgressLife", 60, 10, 100, 20);
		Label(lives, "LabelProgressLife", "", 60, 32, 100, 20);
		dfSprite life = Sprite(lives, "SpriteLife");
		// The tween is put on the life sprite before DFLivesSystem is added to the lives panel.
		life.gameObject.AddComponent<dfTweenVector2>();
		lives.gameObject.AddComponent<DFLivesSystem>();

		dfPanel rubies = Panel(p, "PanelRubies", 300, 10, 100, 60);
		Sprite(rubies, "SpriteRuby");
		rubies.gameObject.AddComponent<DFPanelRubies>();
		Label(p, "LabelProgress", "", 400, 25, 70, 30);

		Button(p, "ButtonPlay", "Play", 165, 690, 150, 70);
		Button(p, "ButtonMenu", "Menu", 10, 710, 80, 60);
		Button(p, "ButtonFB", "Friends", 390, 710, 80, 60);
		// Hidden hands back the control it hides, so a hidden child can be built in one line or
		// kept in a variable, as with PanelEdit below.
		Hidden(Sprite(p, "SpriteFBError"));

		dfPanel edit = Hidden(Panel(p, "PanelEdit", 0, 90, W, 120));
		string[] editButtons = {
			"ButtonEdit", "Edit", "ButtonMap", "Map editor", "ButtonEditableMap", "Normal map",
			"ButtonBuildMap", "Build", "ButtonPlayMap", "Play map", "ButtonIntro", "Intro",
			"ButtonEnding", "Ending", "ButtonGPlay", "GPlay", "ButtonAchievements", "Achievements",
			"ButtonLiderboard", "Leaderboard"
		};
		// Ten name/caption pairs.
		Buttons(edit, editButtons, 5, 0, 0, 96, 40, 90, 36);
		Label(edit, "LabelCycle", "", 0, 84, 200, 30);

		dfPanel pwd = Hidden(Panel(p, "PanelPwd", 40, 300, 400, 120));
		Ui<dfTextbox>(pwd, "TextboxPwd", 10, 40, 300, 40);
		Button(pwd, "ButtonClosePwd", "X", 330, 40, 60, 40);

		dfPanel code = Hidden(Panel(p, "PanelCode", 40, 250, 400, 300));
		code.gameObject.AddComponent<MapCode>();

		// The tutor text panel sits at y 560 here and at 520 in the game HUD; each copy has its
		// own DFPanelTutorText.
		TutorText(p, 20, 560);

		// above the tutor text: a tap anywhere, "Continue" too, turns the intro's page
		Panel(p, "PanelIntroShield", 0, 0, W, H);

		// DialogBg is built before WindowExit, so where both show the exit window is drawn and
		// touched above it.
		Hidden(Panel(p, "DialogBg", 0, 0, W, H));
		dfPanel exit = Panel(p, "WindowExit", 40, 250, 400, 260);
		Label(exit, "LabelTitle", "Quit the game?", 20, 20, 360, 40);
		Button(exit, "ButtonYes", "Yes", 40, 180, 140, 60);
		Button(exit, "ButtonNo", "No", 220, 180, 140, 60);
		Button(exit, "ButtonClose", "X", 350, 0, 50, 50);
		exit.gameObject.AddComponent<DFWindowExit>();

		// DFMapEvents comes last, after all of MapMenu's children and the exit window's script.
		p.gameObject.AddComponent<DFMapEvents>();
	}

	/// <summary>
	/// With x = 20 the panel is 440 wide: the label covers 100..430 and the Continue button
	/// 310..430, both 10 short of the right edge, and WizardPoint fills the first 90 units.
	/// </summary>
	static dfPanel TutorText(Component parent, float x, float y)
	{
		// low enough to stand at the game's bottom place (880 of 960) whole
		dfPanel t = Panel(parent, "PanelTutorText", x, y, W - 2 * x, 66);
		Label(t, "LabelTutorText", "", 100, 4, W - 2 * x - 110, 26);
		Button(t, "ButtonTutorContinue", "Continue", W - 2 * x - 130, 32, 120, 32);
		Panel(t, "WizardPoint", 0, 0, 90, 66);
		DFPanelTutorText script = t.gameObject.AddComponent<DFPanelTutorText>();
		// One avatar, built as a bare MeshRenderer and Animator with no named children.
		script.avatarPrefabs = new GameObject[] { Avatar("avatar_wizard") };
		return t;
	}

	// ------------------------------------------------------------------ Game HUD

	static void BuildGameHud(Transform root)
	{
		dfPanel p = Panel(root, "Game", 0, 0, W, H);

		Hidden(Sprite(p, "SpriteArrowDown"));
		Hidden(Sprite(p, "SpriteCircles"));

		// the score counters: one common target and seven colours
		dfPanel score = Panel(p, "PanelScore", 0, 0, W, 60);
		for (int i = 0; i < 8; i++) {
			// x = 10 + i × 58: the last label, i = 7, starts at 416 and ends at 472, inside the
			// 480 width.
			Label(score, "LabelScore" + i, "", 10 + i * 58, 10, 56, 40);
		}
		Label(p, "LabelAttempts", "", 400, 70, 70, 40);
		dfPanel shield = Panel(p, "PanelShield", 330, 70, 70, 40);
		Label(shield, "LabelShield", "", 0, 0, 70, 40);
		Hidden(Panel(p, "PanelFutureCombo", 200, 70, 120, 40));
		Label(p, "LabelHelp", "", 20, 120, 440, 60);

		TutorText(p, 20, 520);

		// boosters
		dfPanel inv = Panel(p, "PanelInventory", 0, 640, W, 100);
		// Offsets are relative to PanelInventory at y 640: the sub-inventory lies at 550..640,
		// just above it, and the info label sits at 600..630.
		dfPanel sub = Flow(Panel(inv, "PanelSubInventory", 0, -90, W, 90));
		Ui<dfScrollbar>(inv, "Scrollbar", 0, 92, W, 8);
		Flow(Ui<dfScrollPanel>(inv, "ScrollPanelInventory", 0, 0, W, 90)).WrapLayout = false; // one row, scrolled sideways
		dfPanel sel = Panel(inv, "PanelSelectedInventory", 0, 0, 90, 90);
		dfButton selButton = Button(sel, "Button", "", 0, 0, 90, 90);
		Sprite(selButton, "Sprite");
		Label(sel, "LabelCount", "", 60, 60, 30, 30);
		Label(inv, "LabelInventoryInfo", "", 0, -40, W, 30);
		// Both item prefabs are assigned on the script right after it is added.
		DFPanelInventory invScript = inv.gameObject.AddComponent<DFPanelInventory>();
		invScript.inventoryItemPrefab = InventoryItemPrefab();
		invScript.subInventoryItemPrefab = SubInventoryItemPrefab();

		// The main bar and the developer bar below share the rectangle 0, 740, W, 60; in the full
		// version both show, so the bare name LabelInfo matches two controls and needs its path.
		dfPanel bottomMain = Panel(p, "PanelBottomBarMain", 0, 740, W, 60);
		Button(bottomMain, "ButtonMenu", "Menu", 10, 5, 80, 50);
		Button(bottomMain, "ButtonFB", "Friends", 390, 5, 80, 50);
		Label(bottomMain, "LabelInfo", "", 100, 5, 200, 50);
		Label(bottomMain, "LabelTime", "", 300, 5, 80, 50);
		Hidden(Sprite(bottomMain, "SpriteFBError"));
		bottomMain.gameObject.AddComponent<DFBottomBarMain>();

		// the developer bar (DFBottomBar): nothing in the code shows it, so it is shown from the
		// start in the full version (FULL_V set) and stays hidden in the player version
		dfPanel bottom = Panel(p, "PanelBottomBar", 0, 740, W, 60);
		if (!Backup.instance.fullVersion) {
			Hidden(bottom);
		}
		Label(bottom, "LabelInfo", "", 0, 0, W, 20);
		dfPanel buttons = Panel(bottom, "PanelButtons", 0, 20, W, 40);
		string[] bb = { "ButtonBack", "Back", "ButtonEdit", "Edit", "ButtonHelp", "?", "ButtonPlay", "Play", "ButtonShop", "Shop", "ButtonOptions", "Options" };
		// Six name/caption pairs; 6 × 80 = 480, the bar's full width.
		Buttons(buttons, bb, bb.Length / 2, 0, 0, 80, 0, 76, 40);
		bottom.gameObject.AddComponent<DFBottomBar>();

		// under the dialogs that it dims the game for
		Hidden(Panel(p, "DialogBg", 0, 0, W, H));
		// Built after DialogBg, so the intro lies above the dimming panel. Inside it, Targets
		// covers y 70..190, the scores 200..300 and Connect 310..350, all above the buttons at
		// 370.
		dfPanel intro = Hidden(Panel(p, "LevelIntro", 40, 150, 400, 450));
		Label(intro, "LabelName", "", 20, 20, 360, 40);
		Targets(intro, 20, 70);
		LevelScores(intro, 20, 200);
		Button(intro, "ButtonFBConnect", "Connect", 20, 310, 360, 40);
		Button(intro, "ButtonPlay", "Play", 40, 370, 150, 60);
		Button(intro, "ButtonMap", "Map", 210, 370, 150, 60);
		intro.gameObject.AddComponent<DFLevelIntro>();

		// Win and loose panels follow the intro, and PanelMask follows them, so each lies over the
		// ones before it when shown.
		BuildWin(p);
		BuildLoose(p);

		dfPanel mask = Hidden(Panel(p, "PanelMask", 0, 0, W, H));
		// The HSprite fills the whole mask panel.
		Ui<dfHSprite>(mask, "HSprite", 0, 0, W, H);
		mask.gameObject.AddComponent<DFPanelMask>();

		DFGameEvents events = p.gameObject.AddComponent<DFGameEvents>();
		p.gameObject.AddComponent<DFSpriteArrowDown>();
		// The game's effect prefabs are assigned after DFGameEvents is added; the no-path effect
		// carries two hidden sprites, SpriteNoPath and SpriteNoMove.
		events.figureViewPrefab = FigureViewPrefab();
		dfPanel noPath = UiAsset<dfPanel>("no_path_effect", 60, 60);
		Hidden(Sprite(noPath, "SpriteNoPath"));
		Hidden(Sprite(noPath, "SpriteNoMove"));
		events.noPathEffectPrefab = Asset(noPath.gameObject);
		dfPanel flyingShield = UiAsset<dfPanel>("flying_shield", 60, 60);
		Label(flyingShield, "Label", "", 0, 0, 60, 30);
		Sprite(flyingShield, "SpriteChain");
		events.flyingShieldPrefab = Asset(flyingShield.gameObject);
		events.flyingScorePrefab = Asset(UiAsset<dfLabel>("flying_score", 80, 30).gameObject);
	}

	static void BuildWin(dfPanel game)
	{
		dfPanel win = Hidden(Panel(game, "PanelWin", 40, 150, 400, 500));
		Label(win, "LabelName", "", 20, 20, 360, 40);
		foreach (string n in new string[] { "PanelScore", "PanelLastScore" }) {
			// The current score panel sits at y 70 and the last score at 140, each 60 high with
			// its own DFPanelScore; Connect follows at 210.
			dfPanel score = Panel(win, n, 20, n == "PanelScore" ? 70 : 140, 360, 60);
			Label(score, "LabelScore", "", 0, 0, 240, 60);
			Label(score, "LabelStars", "", 250, 0, 110, 60);
			score.gameObject.AddComponent<DFPanelScore>();
		}
		Button(win, "ButtonFBConnect", "Connect", 20, 210, 360, 40);
		LevelScores(win, 20, 260);
		Button(win, "ButtonNext", "Next", 20, 420, 110, 60);
		Button(win, "ButtonMap", "Map", 145, 420, 110, 60);
		Button(win, "ButtonRestart", "Restart", 270, 420, 110, 60);
		// Edit sits in the Restart column (x 270), at 370..410, just above Restart at 420.
		Button(win, "ButtonEdit", "Edit", 270, 370, 110, 40);
		win.gameObject.AddComponent<DFPanelWin>();
	}

	static void BuildLoose(dfPanel game)
	{
		dfPanel loose = Hidden(Panel(game, "PanelLoose", 40, 150, 400, 500));
		// PanelLoose holds two windows at the same origin, WindowLoose 500 high and WindowRetry
		// 300 high; both have a LabelName, so while both show the bare name is ambiguous and needs
		// its path.
		dfPanel wl = Panel(loose, "WindowLoose", 0, 0, 400, 500);
		Label(wl, "LabelName", "", 20, 20, 360, 40);
		Label(wl, "LabelReason", "", 20, 60, 360, 40);
		Targets(wl, 20, 110);
		dfPanel buy = Panel(wl, "PanelBuy", 20, 240, 360, 100);
		Button(buy, "ButtonBuy", "+10 moves", 100, 20, 160, 60);
		Sprite(buy, "SpriteInventoryAdd");
		Sprite(buy, "SpriteGlow1");
		Sprite(buy, "SpriteGlow2");
		Button(wl, "ButtonMap", "Map", 20, 420, 110, 60);
		Button(wl, "ButtonGiveUp", "Give up", 145, 420, 110, 60);
		Button(wl, "ButtonRestart", "Restart", 270, 420, 110, 60);
		Button(wl, "ButtonEdit", "Edit", 270, 360, 110, 40);
		dfPanel retry = Panel(loose, "WindowRetry", 0, 0, 400, 300);
		Label(retry, "LabelName", "", 20, 20, 360, 40);
		Button(retry, "ButtonRetry", "Retry", 130, 200, 140, 60);
		Button(retry, "ButtonClose", "X", 350, 0, 50, 50);
		loose.gameObject.AddComponent<DFPanelLoose>();
	}

	static dfPanel Targets(dfPanel parent, float x, float y)
	{
		dfPanel targets = Panel(parent, "PanelTargets", x, y, 360, 120);
		dfPanel moves = Panel(targets, "PanelMovesTarget", 0, 0, 100, 60);
		Label(moves, "LabelAttemptsTarget", "", 0, 0, 100, 60);
		DFPanelTargets t = targets.gameObject.AddComponent<DFPanelTargets>();
		// The function gets each GameObject field's name, as in the other Fill calls; every field
		// but targetPrefab gets a bare avatar named after it, and targetPrefab, left null here, is
		// set on the next line.
		Fill(t, typeof(GameObject), n => n != "targetPrefab" ? Avatar(n) : null);
		t.targetPrefab = TargetPrefab();
		return targets;
	}

	static dfPanel LevelScores(dfPanel parent, float x, float y)
	{
		// Used twice, by the level intro and the win panel, so each gets its own score list and
		// its own friend prefab.
		dfPanel scores = Panel(parent, "LevelScoresView", x, y, 360, 100);
		Flow(Ui<dfScrollPanel>(scores, "ScrollPanel", 0, 0, 360, 100));
		DFLevelScoresView view = scores.gameObject.AddComponent<DFLevelScoresView>();
		view.friendLevelScorePrefab = SocialUserPrefab("friend_level_score", "LabelScore");
		return scores;
	}

	// ------------------------------------------------------------------ dialogs

	static void BuildDialogs(Transform root)
	{
		dfPanel options = Panel(root, "Options", 0, 0, W, H);
		dfPanel wo = Panel(options, "WindowOptions", 40, 200, 400, 400);
		Label(wo, "LabelTitle", "Options", 20, 20, 360, 40);
		Button(wo, "ButtonMusic", "", 20, 80, 360, 50);
		Button(wo, "ButtonSound", "", 20, 140, 360, 50);
		Button(wo, "ButtonFB", "", 20, 200, 360, 50);
		// The error label carries its text from the start.
		Label(wo, "LabelFBError", "Facebook login failed", 20, 260, 360, 40);
		Button(wo, "ButtonClose", "X", 350, 0, 50, 50);
		options.gameObject.AddComponent<DFOptions>();

		dfPanel buy = Panel(root, "Buy", 0, 0, W, H);
		dfPanel wb = Panel(buy, "WindowBuy", 40, 200, 400, 400);
		Label(wb, "LabelTitle", "", 20, 20, 360, 40);
		Label(wb, "LabelDesc", "", 20, 70, 360, 60);
		Label(wb, "LabelText", "", 20, 140, 360, 60);
		Sprite(wb, "Sprite");
		Sprite(wb, "SpriteLight");
		Button(wb, "ButtonBuy", "Buy", 40, 300, 140, 60);
		Button(wb, "ButtonCancel", "Cancel", 220, 300, 140, 60);
		buy.gameObject.AddComponent<DFBuy>();

		dfPanel friends = Panel(root, "Friends", 0, 0, W, H);
		dfPanel wf = Panel(friends, "WindowFriends", 20, 100, 440, 600);
		Button(wf, "ButtonCancel", "X", 390, 0, 50, 50);
		// FriendsView is a child of the Friends panel, not of the window, at 30, 160, which places
		// it inside the window's 20..460 by 100..700.
		dfPanel fv = Panel(friends, "FriendsView", 30, 160, 420, 500);
		Flow(Ui<dfScrollPanel>(fv, "ScrollPanel", 0, 0, 420, 500));
		DFFriendsView view = fv.gameObject.AddComponent<DFFriendsView>();
		// The extra labels LabelLevel and LabelStars are passed on to SocialUserPrefab.
		view.prefabSocialUser = SocialUserPrefab("social_user", "LabelLevel", "LabelStars");
		friends.gameObject.AddComponent<DFFriends>();

		dfPanel gift = Panel(root, "RegularGiftArrived", 0, 0, W, H);
		dfPanel wg = Panel(gift, "WindowRegularGiftArrived", 40, 200, 400, 400);
		Label(wg, "LabelTitle", "", 20, 20, 360, 40);
		Label(wg, "LabelDesc", "", 20, 70, 360, 60);
		Sprite(wg, "SpriteGift");
		Sprite(wg, "SpriteLight");
		Button(wg, "ButtonOk", "OK", 40, 300, 140, 60);
		Button(wg, "ButtonCancel", "Cancel", 220, 300, 140, 60);
		gift.gameObject.AddComponent<DFRegularGiftArrived>();

		dfPanel tip = Panel(root, "ToolTip", 40, 300, 400, 100);
		Label(tip, "LabelToolTipText", "", 10, 10, 380, 80);
		Sprite(tip, "SpriteArrow");
		tip.gameObject.AddComponent<DFToolTip>();
	}

	// ------------------------------------------------------------------ UI prefabs

	static GameObject InventoryItemPrefab()
	{
		dfPanel item = UiAsset<dfPanel>("inventory_item", 90, 90);
		// The size is set in virtual units, so 70 × SCALE gives 84; the sub-item below does the
		// same with 50.
		Sprite(item, "Sprite").Size = new Vector2(70, 70) * SCALE;
		Sprite(item, "Lock");
		Label(item, "LabelCount", "", 60, 60, 30, 30);
		Sprite(item, "SpriteBuy");
		item.gameObject.AddComponent<DFInventoryItem>();
		return Asset(item.gameObject);
	}

	static GameObject SubInventoryItemPrefab()
	{
		dfPanel item = UiAsset<dfPanel>("sub_inventory_item", 60, 60);
		Sprite(item, "Sprite").Size = new Vector2(50, 50) * SCALE;
		item.gameObject.AddComponent<DFSubInventoryItem>();
		return Asset(item.gameObject);
	}

	/// <summary>
	/// Every label in `labels` gets the same rectangle, 60, 0, 40 × 20, over the right side of the
	/// 80-wide web sprite; for social_user, LabelLevel and LabelStars share it.
	/// </summary>
	static GameObject SocialUserPrefab(string name, params string[] labels)
	{
		dfButton b = UiAsset<dfButton>(name, 100, 120);
		Ui<dfWebSprite>(b, "WebSprite", 10, 0, 80, 80);
		Label(b, "LabelFirstName", "", 0, 80, 100, 20);
		Label(b, "LabelLastName", "", 0, 100, 100, 20);
		foreach (string l in labels) {
			Label(b, l, "", 60, 0, 40, 20);
		}
		return Asset(b.gameObject);
	}

	static GameObject TargetPrefab()
	{
		// No script is added: a 60 square with a caption along its bottom 20 units and a 20-unit
		// point centred at x 20..40.
		dfPanel t = UiAsset<dfPanel>("target", 60, 60);
		Label(t, "Label", "", 0, 40, 60, 20);
		Panel(t, "PanelPoint", 20, 10, 20, 20);
		return Asset(t.gameObject);
	}

	static GameObject FigureViewPrefab()
	{
		dfPanel f = UiAsset<dfPanel>("figure_view", 120, 120);
		// The figure view is an empty 120 square with only its DFFigureView.
		f.gameObject.AddComponent<DFFigureView>();
		return Asset(f.gameObject);
	}
}
