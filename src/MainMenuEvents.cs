/*
 * Routes clicks and checkbox changes from a dfPanel menu to game actions, using the name of the
 * control involved. Start copies three Settings flags into their checkboxes so the panel opens
 * showing current values. OnClick and OnCheckChanged then compare the control's name against the
 * constants; a name that matches none is ignored. Level buttons set the game type and kind, then
 * either resume a saved game or open the level menu. Other buttons reset map progress, rewrite the
 * inventory, switch to demo mode or remove lives.
 */
using UnityEngine;

public class MainMenuEvents : MonoBehaviour {

	/// <summary>
	/// These strings must equal the control names in the panel exactly, since both dispatchers and
	/// Start's lookups match on them.
	/// </summary>
	const string ButtonLinesMonsters = "ButtonLinesMonsters";
	const string ButtonLinesCollect = "ButtonLinesCollect";
	const string ButtonLinesPlates = "ButtonLinesPlates";
	
	const string ButtonShapesMonsters = "ButtonShapesMonsters";
	const string ButtonShapesCollect = "ButtonShapesCollect";
	const string ButtonShapesPlates = "ButtonShapesPlates";
	const string ButtonShapesFigures = "ButtonShapesFigures";
	
	const string ButtonMap = "ButtonMap";
	const string ButtonResetEditorMap = "ButtonResetEditorMap";
	const string ButtonResetNormalMap = "ButtonResetNormalMap";
	const string CheckboxOpenedMapLevels = "CheckboxOpenedMapLevels";
	
	const string ButtonEmptyShop = "ButtonEmptyShop";
	const string ButtonAll10Shop = "ButtonAll10Shop";
	
	const string CheckboxStrictFigures = "CheckboxStrictFigures";

	const string CheckboxEarlyTutorialPath = "CheckboxEarlyTutorialPath";

	const string ButtonDemo = "ButtonDemo";
	const string ButtonNoLives = "ButtonNoLives";

	dfPanel m_panel;

	void Start () 
	{
		m_panel = GetComponent<dfPanel>();

		dfCheckbox cbOpenedMapLevels = m_panel.Find<dfCheckbox>(CheckboxOpenedMapLevels);
		cbOpenedMapLevels.IsChecked = Settings.instance.isAllLevelsAccessible;

		dfCheckbox cbStrictFigures = m_panel.Find<dfCheckbox>(CheckboxStrictFigures);
		cbStrictFigures.IsChecked = Settings.instance.isStrictFigures;

		dfCheckbox cbEarlyTutorialPath = m_panel.Find<dfCheckbox>(CheckboxEarlyTutorialPath);
		cbEarlyTutorialPath.IsChecked = Settings.instance.isEarlyTutorialPath;
	}

	public void OnKeyEscape()
	{
		OpenMap();
	}

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Dispatches on the name of mouseEvent.Source rather than the control argument, and passes
		// Source on as the control.
		switch (mouseEvent.Source.name) 
		{
			case ButtonLinesMonsters:   LinesMonstersClick  (mouseEvent.Source, mouseEvent); break;
			case ButtonLinesCollect:    LinesCollectClick   (mouseEvent.Source, mouseEvent); break;
			case ButtonLinesPlates: 	LinesPlatesClick    (mouseEvent.Source, mouseEvent); break;

			case ButtonShapesMonsters:  ShapesMonstersClick (mouseEvent.Source, mouseEvent); break;
			case ButtonShapesCollect:   ShapesCollectClick  (mouseEvent.Source, mouseEvent); break;
			case ButtonShapesPlates: 	ShapesPlatesClick   (mouseEvent.Source, mouseEvent); break;
			case ButtonShapesFigures: 	ShapesFiguresClick  (mouseEvent.Source, mouseEvent); break;

			case ButtonMap: 			ShowMapClick        (mouseEvent.Source, mouseEvent); break;
			case ButtonResetEditorMap: 	ResetEditorMapClick (mouseEvent.Source, mouseEvent); break;
			case ButtonResetNormalMap: 	ResetNormalMapClick (mouseEvent.Source, mouseEvent); break;

			case ButtonEmptyShop: 		EmptyShopClick 		(mouseEvent.Source, mouseEvent); break;
			case ButtonAll10Shop: 		All10ShopClick 		(mouseEvent.Source, mouseEvent); break;

			case ButtonDemo:			DemoClick 			(mouseEvent.Source, mouseEvent); break;

			case ButtonNoLives:			RemoveLives(); 										break;
		}
	}

	public void OnCheckChanged(dfControl control, bool value)
	{
		// Checkboxes are matched by the name of the control argument itself.
		switch (control.name) 
		{
			case CheckboxOpenedMapLevels: 	OpenMapLevelsChanged 	(control, value); break;
			case CheckboxStrictFigures: 	StrictFiguresChanged 	(control, value); break;
			case CheckboxEarlyTutorialPath: EarlyTutorialPathChanged(control, value); break;
		}
	}

	/// <summary>
	/// The Collect buttons open the Survival kind.
	/// </summary>
	public void LinesCollectClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Lines, GameKind.Survival);
	}

	public void LinesPlatesClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Lines, GameKind.Plates);
	}

	/// <summary>
	/// The Monsters buttons open the Terminator kind.
	/// </summary>
	public void LinesMonstersClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Lines, GameKind.Terminator);
	}

	public void ShapesCollectClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Shapes, GameKind.Survival);
	}

	public void ShapesPlatesClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Shapes, GameKind.Plates);
	}

	public void ShapesMonstersClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Shapes, GameKind.Terminator);
	}

	public void ShapesFiguresClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenLevel(GameType.Shapes, GameKind.Figures);
	}

	public void ShowMapClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		OpenMap();
	}

	public void OpenMapLevelsChanged(dfControl control, bool value)
	{
		OpenMapLevels(value);
	}

	public void StrictFiguresChanged(dfControl control, bool value)
	{
		// Unchanged values return early. A real change is written both to Settings and to
		// Backup.strictFigures.
		if (Settings.instance.isStrictFigures == value)
			return;

		Settings.instance.isStrictFigures = value;
		Backup.instance.strictFigures = Settings.instance.isStrictFigures;
	}

	public void EarlyTutorialPathChanged(dfControl control, bool value)
	{
		if (Settings.instance.isEarlyTutorialPath == value)
			return;
		
		Settings.instance.isEarlyTutorialPath = value;
		Backup.instance.earlyTutorialPath = Settings.instance.isEarlyTutorialPath;
	}

	public void ResetNormalMapClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Only the normal map is reset here; the editor map's progress is cleared separately by
		// ResetEditorMap.
		CommonSpace.instance.ResetMap();
	}

	public void ResetEditorMapClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		ResetEditorMap();
	}

	public void EmptyShopClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Inventory.instance.ClearAll();
		Inventory.instance.Save();
	}

	public void All10ShopClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Clearing first makes the result independent of the counts held before the click.
		Inventory.instance.ClearAll();
		Inventory.instance.AddToAll(10);
		Inventory.instance.Save();
	}

	public void DemoClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		// Turns off the static full-version flag, refreshes the FPS label, then goes to the map.
		Settings.isFullVersion = false;
		MenuController.instance.UpdateFPSLabel();
		OpenMap();
	}

	public void RemoveLives()
	{
		CommonSpace.instance.livesSystem.RemoveLives(true);
	}

	/// <summary>
	/// Sets the game type and kind, then asks LoadSavedGame(false) whether to resume. True shows
	/// the game with ShowGame(true, false); otherwise the level menu opens.
	/// </summary>
	void OpenLevel(GameType gameType, GameKind gameKind)
	{
		Settings.instance.SetGameTypeKind(gameType, gameKind);		
		if (Settings.instance.LoadSavedGame(false))
		{
			MenuController.instance.ShowGame(true, false);
		}
		else 
		{
			MenuController.instance.ShowLevelMenu(false);
		}
	}

	void OpenMap()
	{
		MenuController.instance.ShowMap();
	}

	/// <summary>
	/// Unlike the other two settings, this flag is changed only in Settings and not mirrored to
	/// Backup.
	/// </summary>
	void OpenMapLevels(bool value)
	{
		if (Settings.instance.isAllLevelsAccessible == value)
			return;

		Settings.instance.isAllLevelsAccessible = value;
	}

	/// <summary>
	/// Clears both the passed editor board and the passed editor level.
	/// </summary>
	void ResetEditorMap()
	{
		Backup.instance.passedEditBoard = string.Empty;
		Backup.instance.passedEditLevel = 0;
	}

	/// <summary>
	/// Performs the same steps as EmptyShopClick.
	/// </summary>
	void EmptyShop()
	{
		Inventory.instance.ClearAll();
		Inventory.instance.Save();
	}

	/// <summary>
	/// Performs the same steps as All10ShopClick.
	/// </summary>
	void FillShop10()
	{
		Inventory.instance.ClearAll();
		Inventory.instance.AddToAll(10);
		Inventory.instance.Save();
	}
}
