/*
 * Draws a fixed-size immediate-mode GUI menu, centred in the virtual screen from ScreenSettings.
 * Its buttons start levels, open the map, reset map progress, change the inventory, toggle
 * settings and switch to demo mode. Start initialises ScreenSettings before OnGUI uses it to set
 * the GUI matrix, and Update opens the map when Escape is released. OnGUI rebuilds the whole
 * layout on every call, so each button's action runs inside the call that draws it.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{

	public GUISkin menuSkin = null;

	/// <summary>
	/// Area size in the units of ScreenSettings.width and height, which the GUI matrix maps to the
	/// real screen.
	/// </summary>
	float areaWidth = 320;
	float areaHeight = 550;

	void Start()
	{
		ScreenSettings.instance.Init();
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			OpenMap();
		}
	}

	void OnGUI()
	{
		ScreenSettings.instance.SetGuiMatrix();

		GUI.skin = menuSkin;

		float halfWidth = ScreenSettings.width * .5f;
		float halfHeight = ScreenSettings.height * .5f;
		// Centres the area. With a width of 640, areaX = 320 - 160 = 160.
		float areaX = halfWidth - areaWidth * .5f;
		float areaY = halfHeight - areaHeight * .5f;

		GUILayout.BeginArea(new Rect(areaX, areaY, areaWidth, areaHeight));

		GUILayout.BeginVertical(menuSkin.box);

		GUILayout.BeginHorizontal(menuSkin.box);
		GUILayout.Label("LINES", GUILayout.MinWidth(70));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Survival"))
		{
			OpenLevel(GameType.Lines, GameKind.Survival);
		}
		GUILayout.Space(5);
		if (GUILayout.Button("Terminator"))
		{
			OpenLevel(GameType.Lines, GameKind.Terminator);
		}
		GUILayout.EndHorizontal();

		GUILayout.Space(10);
		GUILayout.BeginHorizontal(menuSkin.box);
		GUILayout.Label("SHAPES", GUILayout.MinWidth(70));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Survival"))
		{
			OpenLevel(GameType.Shapes, GameKind.Survival);
		}
		GUILayout.Space(5);
		if (GUILayout.Button("Terminator"))
		{
			OpenLevel(GameType.Shapes, GameKind.Terminator);
		}
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();

		GUILayout.BeginVertical(menuSkin.box);
		GUILayout.BeginHorizontal(menuSkin.box);
		if (GUILayout.Button(" MAP "))
		{
			OpenMap();
		}
		GUILayout.Space(5);
		// The caption names the action a click will take, which inverts isAllLevelsAccessible.
		if (GUILayout.Button(Settings.instance.isAllLevelsAccessible ? "Close Map Levels" : "Open Map Levels"))
		{
			OpenMapLevels();
		}
		GUILayout.EndHorizontal();


		GUILayout.Space(10);
		GUILayout.BeginHorizontal(menuSkin.box);
		GUILayout.Label("Reset Map");
		if (GUILayout.Button("Normal"))
		{
			CommonSpace.instance.ResetMap();
		}
		GUILayout.Space(5);
		if (GUILayout.Button("Editor"))
		{
			ResetEditorMap();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal(menuSkin.box);
		if (GUILayout.Button("Empty Shop"))
		{
			Inventory.instance.ClearAll();
			Inventory.instance.Save();
		}
		GUILayout.Space(5);
		if (GUILayout.Button("All Shop +10"))
		{
			Inventory.instance.ClearAll();
			Inventory.instance.AddToAll(10);
			Inventory.instance.Save();
		}
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(menuSkin.box);
		if (GUILayout.Button(Settings.instance.isStrictFigures ? "Balls are NOT Rotating" : "Balls are Rotating"))
		{
			// Flips the flag and mirrors it to Backup. The light tagged MainLight then starts its
			// rotation effect when the flag turns on and stops when it turns off.
			Settings.instance.isStrictFigures = !Settings.instance.isStrictFigures;
			Backup.instance.strictFigures = Settings.instance.isStrictFigures;
			
			MainLight rl = GameObject.FindWithTag("MainLight").GetComponent<MainLight>();
			if (rl != null)
			{
				if (Settings.instance.isStrictFigures)
				{
					rl.EffectRotation();
				}
				else
				{
					rl.Stop();
				}
			}
		}
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(menuSkin.box);
		if (GUILayout.Button("DEMO"))
		{
			Settings.isFullVersion = false;
			MenuController.instance.UpdateFPSLabel();
			OpenMap();
		}
		GUILayout.EndVertical();

		GUILayout.EndArea();
	}

	/// <summary>
	/// Sets type and kind, then resumes a saved game if LoadSavedGame(false) returns true;
	/// otherwise it opens the level menu.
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
	/// A plain toggle with no Backup write.
	/// </summary>
	void OpenMapLevels()
	{
		Settings.instance.isAllLevelsAccessible = !Settings.instance.isAllLevelsAccessible;
	}

	/// <summary>
	/// Clears only the passed editor board and leaves passedEditLevel as it is.
	/// </summary>
	void ResetEditorMap()
	{
		Backup.instance.passedEditBoard = string.Empty;
	}


}
