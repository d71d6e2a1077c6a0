/*
 * Draws the tutorial-authoring panel of the level editor with Unity's immediate-mode GUI and keeps
 * the EditorController's current tutorial step in line with what the user picks. Init builds the
 * GUIContent arrays for every picker once. Draw, run from OnGUI on each GUI event, shows the
 * toolbar, the open picker grid, the step controls and the tutor text, and only writes choices
 * into the m_selected* fields. Update then applies those fields to the controller each frame:
 * game-kind switches, step changes wrapped in OnTutorialStepChanging/OnTutorialStepChanged, and
 * inventory refreshes flagged by UpdateTutorialInventory. GetToolData packs the current picks for
 * the editor to apply to a cell, and ValidateColorNum opens a number popup whose choice goes to
 * ApplyTutorialToolToBall.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Отображение руководства для прохождения обучения
/// </summary>
public class GUITutorial : MonoBehaviour 
{
	public GUISkin guiSkin;
	public Texture ballTexture;
	/// <summary>
	/// One colour button per texture, and the chosen index is passed on as the tool's color.
	/// </summary>
	public Texture[] colorTextures;
	public Texture actionDeleteTexture, actionRotateTexture, actionMoveAutoTexture, actionMoveTexture;
	public Texture actionSourceTexture, actionTargetTexture, actionFlagTexture, actionPlateTexture, actionMarkTexture;
	public Texture actionInfoElementTexture;
	public Texture actionDeleteMarkedTexture;
	public Texture actionMoveCellsForwardTexture, actionMoveCellsBackTexture;
	public Texture selectedToolTexture;
	public Texture stepInsertTexture, stepAddTexture, stepRemoveTexture;
	public Texture okTexture, cancelTexture;
	public Texture nextTexture, prevTexture;
	/// <summary>
	/// The index of a texture is cast straight to TutorTextType, so texture i stands for the text
	/// type whose value is i.
	/// </summary>
	public Texture[] textTypeTextures;
		
	private EditorController m_editorController;

	/// <summary>
	/// Screen-space areas for the whole panel, for the picker overlay and for the tutor-text
	/// preview under it.
	/// </summary>
	private Rect m_screenRect, m_toolsRect, m_textRect;
	
	private GUILayoutOption m_toolbarButtonHeight, m_toolbarButtonWidth, m_textareaHeight;

	/// <summary>
	/// True while a picker grid is shown over the board for m_tool.
	/// </summary>
	private bool m_isToolOpened;
	/// <summary>
	/// m_prevTool keeps the last main tool, so the temporary pickers (steps, inventory, game-info
	/// elements, text types) can hand control back to it once they close.
	/// </summary>
	private EditorTutorialTool m_tool, m_prevTool;
	
	private IList<ArtefactType> m_monsters, m_artefactsForSurvival, m_artefactsForTermineator;
	private IList<InventoryType> m_inventoryTypes;
	
	private GUIContent[] m_monsterNames, m_artefactForSurvivalNames, m_artefactForTermineatorNames, m_artefactNames, m_colors, m_actions, m_figureNames;
	private GUIContent[] m_steps, m_inventory, m_gameInfoElements, m_textTypes;
	
	private Figures m_figures;
	private FMatrix m_figureMatrix;
	private int m_figureRotation, m_figureFlip;

	/// <summary>
	/// Indices into the matching GUIContent arrays. m_selectedStep is the step the UI wants, and
	/// Update pushes it to the tutorial when it differs from currentStepNum.
	/// </summary>
	private int m_selectedMonster, m_selectedArtefact, m_selectedColor, m_selectedAction, m_selectedStep, m_selectedFigure;
	/// <summary>
	/// m_selectedInventory of -1 means the step has no inventory item, and the button then shows
	/// "Booster".
	/// </summary>
	private int m_selectedInventory = -1, m_selectedGameInfoElement, m_selectedTextType;
	
	/// <summary>
	/// Set by UpdateTutorialInventory so the next Update reloads m_selectedInventory from the
	/// current step.
	/// </summary>
	private bool m_needUpdateSelectedInventory;
	
	private bool m_isTerminator;
	private bool m_isFigures;
	
	private TutorialToolData m_toolData;
	private EditorCellView m_cell;
	/// <summary>
	/// m_cell and m_colorCount describe the open colour-number popup. m_colorNum falls back to 1
	/// whenever the popup is cleared.
	/// </summary>
	private int m_colorCount, m_colorNum = 1;
	private bool m_isColorCountRequest;

	/// <summary>
	/// While true, the step row shows a delete confirmation instead of insert, add and remove.
	/// </summary>
	private bool m_isClearCurrentStepRequest;

	/// <summary>
	/// Получить инструмент для использования в редакторе
	/// </summary>
	public TutorialToolData GetToolData()
	{
		// Every call fills the same m_toolData instance, so a caller still holding an earlier
		// result sees the new values.
		m_toolData.tool = m_tool;
		m_toolData.monster = m_monsters[m_selectedMonster];
		// The artefact index refers to the list for the current mode. Update clamps it when the
		// mode changes so it stays in range for the active list.
		m_toolData.artefact = m_isTerminator ? m_artefactsForTermineator[m_selectedArtefact] : m_artefactsForSurvival[m_selectedArtefact];
		m_toolData.color = m_selectedColor;
		// The action index picks the enum value at that position in Enum.GetValues order, so
		// m_actions must list its textures in that same order.
		m_toolData.action = (EditorTutorialAction)System.Enum.GetValues(typeof(EditorTutorialAction)).GetValue(m_selectedAction);
		m_toolData.colorNum = m_colorNum;
		return m_toolData;
	}

	/// <summary>
	/// Обновить содержимое инвентаря на текущем шаге
	/// </summary>
	public void UpdateTutorialInventory()
	{
		m_needUpdateSelectedInventory = true;
	}

	/// <summary>
	/// Изменить инвентарь текущего шага
	/// </summary>
	private void ChangeTutorialInventory()
	{
		// A negative selection clears the step's inventory. Any other selection stores the type at
		// the same index, because m_inventoryTypes and m_inventory share their indices.
		if(m_selectedInventory < 0) m_editorController.tutorial.currentStep.inventory = null;
		else m_editorController.tutorial.currentStep.inventory = m_inventoryTypes[m_selectedInventory];
		// Tells the controller about the change so it can react to the new inventory.
		m_editorController.TutorialInventoryChanged();
	}

	private void UpdateGameInfoElement()
	{
		// The index refers to Enum.GetValues order, which is the same order Enum.GetNames used to
		// build the button labels in Init.
		m_editorController.tutorial.currentStep.gameInfoElement = (GameInfoElement)System.Enum.GetValues(typeof(GameInfoElement)).GetValue(m_selectedGameInfoElement);
	}

	private void InitFigureMatrixFromStep()
	{
		// Only Figures boards store a figure key. ParseKey returns the figure type and sets
		// rotation and flip through its out parameters.
		if(m_isFigures)
		{
			m_figureRotation = 0; m_figureFlip = 0;
			FType ft = FMatrix.ParseKey(m_editorController.tutorial.currentStep.figureKey, out m_figureRotation, out m_figureFlip);
			m_selectedFigure = (int)ft;
		}
	}

	private void UpdateFigureMatrix()
	{
		if(m_isFigures)
		{
			// Builds a new matrix only when the figure type, rotation or flip no longer match the
			// cached one.
			if(m_figureMatrix == null || !m_figureMatrix.IsEqual(m_figures.GetFType(m_selectedFigure), m_figureRotation, m_figureFlip))
			{
				m_figureMatrix = m_figures.GetFMatrix(m_figures.GetFType(m_selectedFigure), m_figureRotation, m_figureFlip);
			}
			// Writes the key back every time, so the current step always stores the figure shown
			// in the preview.
			m_editorController.tutorial.currentStep.figureKey = m_figureMatrix.key;
		}
	}

	#region Unity

	void Start () 
	{
		// Looks for the EditorController on this same GameObject.
		m_editorController = GetComponent<EditorController>();
		
		Init();
	}

	/// <summary>
	/// Инициализация
	/// </summary>
	void Init() 
	{
		m_toolData = new TutorialToolData();

		//окно редактора
		m_screenRect = new Rect(5, 5, ScreenSettings.width - 10, ScreenSettings.height - 10);

		// The picker area starts 50 pixels down, below the toolbar.
		m_toolsRect = new Rect(0, 50, ScreenSettings.width - 10, ScreenSettings.width);
		m_textRect = m_toolsRect;
		// The text preview uses the picker rect shifted down by 65% of its height. With
		// ScreenSettings.width 800 the rect is 800 high, so the text starts at y = 50 + 520 = 570.
		m_textRect.y += m_textRect.height * 0.65f;
		
		m_toolbarButtonHeight = GUILayout.Height(40); 
		m_toolbarButtonWidth = GUILayout.Width(40);
		m_textareaHeight = GUILayout.Height(80);
		
		m_monsters = ArtefactModel.GetMonsters();
		m_artefactsForSurvival = ArtefactModel.GetSurvivalArtefacts();
		m_artefactsForTermineator = ArtefactModel.GetTerminatorArtefacts();
		
		m_monsterNames = new GUIContent[m_monsters.Count];
		FillNames(m_monsterNames, m_monsters);

		m_artefactForSurvivalNames = new GUIContent[m_artefactsForSurvival.Count];
		FillNames(m_artefactForSurvivalNames, m_artefactsForSurvival);

		m_artefactForTermineatorNames = new GUIContent[m_artefactsForTermineator.Count];
		FillNames(m_artefactForTermineatorNames, m_artefactsForTermineator);
		
		// Starts with the survival list. Update switches to the terminator list when the board
		// kind changes.
		m_artefactNames = m_artefactForSurvivalNames;
		
		m_colors = new GUIContent[colorTextures.Length];
		for(int i = 0; i < m_colors.Length; ++i)
		{
			m_colors[i] = new GUIContent(colorTextures[i]);	
		}
		
		m_figures = new Figures();
		// The figure buttons follow the Figures type order, so a button index converts back with
		// GetFType.
		m_figureNames = new GUIContent[m_figures.ftypeCount];
		string[] figureNames = m_figures.GetFTypeNames();
		for(int i = 0; i < figureNames.Length; ++i)
		{
			m_figureNames[i] = new GUIContent(figureNames[i]);	
		}
		
		// The order here must match Enum.GetValues order of EditorTutorialAction, because
		// GetToolData maps the button index to an action through that list.
		m_actions = new GUIContent[]
		{
			new GUIContent(actionDeleteTexture),
			new GUIContent(actionRotateTexture),
			new GUIContent(actionMoveAutoTexture),
			new GUIContent(actionMoveTexture),
			new GUIContent(actionSourceTexture),
			new GUIContent(actionTargetTexture),
			new GUIContent(actionFlagTexture),
			new GUIContent(actionPlateTexture),
			new GUIContent(actionMarkTexture),
			new GUIContent(actionDeleteMarkedTexture),
			new GUIContent(actionInfoElementTexture),
			new GUIContent(actionMoveCellsForwardTexture),
			new GUIContent(actionMoveCellsBackTexture),
		};
		
		m_inventory = new GUIContent[0];
		m_inventoryTypes = new List<InventoryType>(Inventory.instance.GetAllTypes());
		// SuperBrush is left out of the picker. The indices of m_inventoryTypes and m_inventory
		// stay aligned because FillTextures builds one from the other.
		m_inventoryTypes.Remove(InventoryType.SuperBrush);
		m_inventory = new GUIContent[m_inventoryTypes.Count];
		FillTextures(m_inventory, m_inventoryTypes);
		
		// Labels come from Enum.GetNames, whose order matches Enum.GetValues as used in
		// UpdateGameInfoElement.
		string[] gameInfoElementNames = System.Enum.GetNames(typeof(GameInfoElement));
		m_gameInfoElements = new GUIContent[gameInfoElementNames.Length];
		for(int i = 0; i < gameInfoElementNames.Length; ++i)
		{
			m_gameInfoElements[i] = new GUIContent(gameInfoElementNames[i]);	
		}
		
		m_textTypes = new GUIContent[textTypeTextures.Length];
		for(int i = 0; i < m_textTypes.Length; ++i)
		{
			m_textTypes[i] = new GUIContent(textTypeTextures[i]);	
		}
	}

	/// <summary>
	/// Обновить список шагов обучения
	/// </summary>
	void UpdateSteps() 
	{
		// Step buttons are labelled from 1, while the indices stay zero-based.
		m_steps = new GUIContent[m_editorController.tutorial.Count];
		for(int i = 0; i < m_steps.Length; ++i)
		{
			m_steps[i] = new GUIContent((i + 1).ToString());
		}	
		// Syncing the selection to the tutorial stops the next Update from treating this as a step
		// change.
		m_selectedStep = m_editorController.tutorial.currentStepNum;
	}
	
	/// <summary>
	/// Получить имена для списка монстров или артефактов
	/// </summary>
	void FillNames(GUIContent[] arr, IList<ArtefactType> lst) 
	{
		// arr must hold at least lst.Count entries. Each label is the enum value's name.
		for(int i = 0; i < lst.Count; ++i)
		{
			arr[i] = new GUIContent(lst[i].ToString());
		}
	}
	
	void FillTextures(GUIContent[] arr, IList<InventoryType> lst)
	{
		for(int i = 0; i < lst.Count; ++i)
		{
			// Uses the shop's item icon for each inventory type.
			arr[i] = new GUIContent(ShopEvents.GetItemTexture(lst[i], false));
		}
	}

	/// <summary>
	/// Включен ли режим вида 'Терминатор'
	/// </summary>
	bool IsTerminator()
	{
		// Returns false when no board is loaded.
		return m_editorController.boardData != null && m_editorController.boardData.kind == GameKind.Terminator;
	}

	bool IsFigures()
	{
		// Returns false when no board is loaded.
		return m_editorController.boardData != null && m_editorController.boardData.kind == GameKind.Figures;
	}

	void Update() 
	{
		// Runs the mode switch only on the frame the board kind flips to or from Terminator.
		bool isTerminator = IsTerminator();
		if(m_isTerminator != isTerminator)
		{
			m_isTerminator = isTerminator;
			// The Monsters tool exists only in Terminator mode, so outside it the tool falls back
			// to Balls.
			if(m_tool == EditorTutorialTool.Monsters && !m_isTerminator) m_tool = EditorTutorialTool.Balls;
			
			m_artefactNames = m_isTerminator ? m_artefactForTermineatorNames : m_artefactForSurvivalNames;
			
			// Keeps the artefact index valid for the newly active list. For example, index 5 with
			// only 3 names becomes 2.
			if(m_selectedArtefact >= m_artefactNames.Length) m_selectedArtefact = m_artefactNames.Length - 1;
			// A selection past the end of the list is clamped to the last item and stored in the
			// step straight away.
			if(m_selectedInventory >= m_inventory.Length)
			{
				m_selectedInventory = m_inventory.Length - 1;
				ChangeTutorialInventory();
			}
		}

		bool isFigures = IsFigures();
		if(m_isFigures != IsFigures())
		{
			m_isFigures = isFigures;
		}
		// The matrix is null on the first Figures frame and after UpdateFromTutorial. It is then
		// rebuilt from the step's saved key.
		if(m_isFigures && (m_figureMatrix == null))
		{
			InitFigureMatrixFromStep();
			UpdateFigureMatrix();
		}

		// Applies every step change from the picker, the prev/next buttons or a deletion. The step
		// is switched between the Changing and Changed notifications, and then the figure is
		// reloaded from the new step.
		if(m_selectedStep != m_editorController.tutorial.currentStepNum)
		{
			m_editorController.OnTutorialStepChanging();
			m_editorController.tutorial.SetCurrentStep(m_selectedStep);
			m_editorController.OnTutorialStepChanged();
			InitFigureMatrixFromStep();
			UpdateFigureMatrix();
		}
		
		if(m_needUpdateSelectedInventory)
		{
			m_needUpdateSelectedInventory = false;
			InventoryType? invType = m_editorController.tutorial.currentStep.inventory;
			// IndexOf gives -1 for a type missing from the list, such as SuperBrush, so that case
			// also shows as no item.
			if(invType == null) m_selectedInventory = -1;
			else m_selectedInventory = m_inventoryTypes.IndexOf(invType.Value);
		}
		
		// Always mirrors the step's stored element, so a step switch updates the button as well.
		if(m_selectedGameInfoElement != (int)m_editorController.tutorial.currentStep.gameInfoElement)
		{
			m_selectedGameInfoElement = (int)m_editorController.tutorial.currentStep.gameInfoElement;
		}
	}
	
	void OnGUI()
	{
		// Sets the scaling matrix and skin on every GUI event before any drawing.
		ScreenSettings.instance.SetGuiMatrix();
		GUI.skin = guiSkin;
		Draw();
	}

	#endregion	
	
	/// <summary>
	/// Отрисовка
	/// </summary>
	void Draw() 
	{
		// Everything except the colour-number popup is laid out inside the screen rect.
		GUILayout.BeginArea(m_screenRect);

		DrawToolbar();
		DrawFigureMatrix();

		GUILayout.BeginVertical();
		
		DrawSelectTool();
		
		GUILayout.FlexibleSpace();
		DrawStepsAndInventory();
		DrawInfo();
		
		GUILayout.BeginHorizontal();
		// Back closes any open popup, picker or delete confirmation, notifies the controller and
		// hides the tutorial panel.
		if(GUILayout.Button("Back", GUILayout.Width(80))) 
		{
			ClearColorNumRequest();
			m_isClearCurrentStepRequest = false;

			m_isToolOpened = false;
			m_editorController.OnTutorialStepChanging();
			m_editorController.ShowTutorial(false);
			// ExitGUI stops this GUI event at this point, so the rest of the panel is not laid out
			// after it has been hidden.
			GUIUtility.ExitGUI();
		}
		// The text area edits only the selected text type and writes its content back to the step
		// on every GUI event.
		string text = m_editorController.tutorial.currentStep.tutorText.GetText((TutorTextType)m_selectedTextType); 
		text = GUILayout.TextArea(text, m_textareaHeight);
		m_editorController.tutorial.currentStep.tutorText.SetText((TutorTextType)m_selectedTextType, text);

		var textStyle = new GUIStyle(GUI.skin.label);
		textStyle.normal.textColor = Color.white;

		// The preview is hidden while the Steps or TextTypes picker is open over it.
		if(!m_isToolOpened || (m_tool != EditorTutorialTool.Steps && m_tool != EditorTutorialTool.TextTypes))
		{
			// The preview shows the edited type in full and each other non-empty type on one line.
			// Line breaks become spaces, and text of 30 or more characters is cut to its first 30
			// with "$..." added, so a 45-character text shows 30 characters plus the marker.
			text = "[" + (TutorTextType)m_selectedTextType + "] " + text;
			foreach(int iTextType in System.Enum.GetValues(typeof(TutorTextType)))
			{
				if(iTextType != m_selectedTextType)
				{
					string otherText = m_editorController.tutorial.currentStep.tutorText.GetText((TutorTextType)iTextType);
					if(otherText.Length > 0)
					{
						otherText = otherText.Replace("\n", " ").Replace("\r", " ");
						int maxTextLength = 30;
						text += "\n[" + (TutorTextType)iTextType + "] " + (otherText.Length < maxTextLength ? otherText : otherText.Substring(0, maxTextLength) + "$...");
					}
				}
			}

			GUILayout.BeginArea(m_textRect);		
			GUILayout.Label(text, textStyle);
			GUILayout.EndArea();
		}
		
		// Pressing the text-type button again closes the picker, and the main tool is then
		// restored by hand because OpenTool leaves m_tool set to TextTypes.
		if(GUILayout.Button(m_textTypes[m_selectedTextType], m_toolbarButtonHeight, m_toolbarButtonWidth)) 
		{
			OpenTool(EditorTutorialTool.TextTypes);
			if(!m_isToolOpened) m_tool = m_prevTool;
		}
		
		GUILayout.EndHorizontal();
		GUILayout.EndVertical ();
		
		GUILayout.EndArea();

		DrawColorNumRequest();
	}

	/// <summary>
	/// Панель инструментов
	/// </summary>
	void DrawToolbar() 
	{
		GUILayout.BeginHorizontal();
		
		// Balls has no picker, so the button selects the tool directly and closes any open grid.
		if(GUILayout.Button(ballTexture, m_toolbarButtonHeight)) 
		{
			m_isToolOpened = false;
			m_tool = EditorTutorialTool.Balls;
		}
		ShowSelection(EditorTutorialTool.Balls);
		
		if(m_isTerminator)
		{
			// The Monsters button appears only in Terminator mode and shows the current monster's
			// name.
			if(GUILayout.Button(m_monsterNames[m_selectedMonster], GUILayout.Width(140), m_toolbarButtonHeight)) OpenTool(EditorTutorialTool.Monsters);
			ShowSelection(EditorTutorialTool.Monsters);
		}
		
		if(GUILayout.Button(m_artefactNames[m_selectedArtefact], GUILayout.Width(140), m_toolbarButtonHeight)) OpenTool(EditorTutorialTool.Artefacts);
		ShowSelection(EditorTutorialTool.Artefacts);

		if(GUILayout.Button(m_colors[m_selectedColor], m_toolbarButtonHeight)) OpenTool(EditorTutorialTool.Colors);
		ShowSelection(EditorTutorialTool.Colors);

		if(GUILayout.Button(m_actions[m_selectedAction], m_toolbarButtonHeight)) OpenTool(EditorTutorialTool.Actions);
		ShowSelection(EditorTutorialTool.Actions);

		if(m_isFigures)
		{
			// The Figures button appears only on Figures boards.
			if(GUILayout.Button(m_figureNames[m_selectedFigure], GUILayout.Width(50), m_toolbarButtonHeight)) OpenTool(EditorTutorialTool.Figures);
			ShowSelection(EditorTutorialTool.Figures);
		}

		GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
	}

	void DrawFigureMatrix()
	{
		// Draws a clickable 60x60 figure preview in the top-right corner.
		if(m_isFigures && (m_figureMatrix != null))
		{
			float width = 60;
			float height = 60;
			Rect rcMatrix = new Rect(ScreenSettings.width - width - 10, 0, width, height);
			GUILayout.BeginArea(rcMatrix);
			if(GUILayout.Button(string.Empty, GUILayout.Width(width), GUILayout.Height(height)))
			{
				// Each click moves to the next rotation. When the rotation wraps back to 0, the
				// flip moves on as well.
				int figureRotation = m_figureMatrix.GetNextRotation();
				int figureFlip = m_figureFlip;
				if(figureRotation == 0) figureFlip = m_figureMatrix.GetNextFlip();

				if((m_figureRotation != figureRotation) || (m_figureFlip != figureFlip))
				{
					m_figureRotation = figureRotation;
					m_figureFlip = figureFlip;
					UpdateFigureMatrix();
				}
			}

			// Each occupied cell is drawn with the ball texture for colour type 2.
			Texture itemTexture = BallColors.ColorTextureByType(2);
			float size = 10;
			// Centres the grid of 10-pixel cells. A figure 3 cells wide gets offsetX = (60 - 30) /
			// 2 = 15.
			float offsetX = (width - m_figureMatrix.width * size) * 0.5f;
			float offsetY = (height - m_figureMatrix.height * size) * 0.5f;
			Rect rcItem = new Rect(offsetX, offsetY, size, size);
			for(int i = 0; i < m_figureMatrix.count; ++i)
			{
				int row = 0, col = 0;
				m_figureMatrix.GetPos(i, out row, out col);
				rcItem.x = offsetX + size * col;
				rcItem.y = offsetY + size * row;
				GUI.DrawTexture(rcItem, itemTexture);
			}

			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Метод для отображения иконки редактора в списке иконок
	/// </summary>
	/// <param name='selection'>Иконка редактора</param>
	void ShowSelection(EditorTutorialTool selection) 
	{
		// Draws a 20x20 marker over the top-left corner of the control drawn just before, so the
		// caller must place it right after that tool's button.
		if(m_tool == selection)
		{
			Rect rc = GUILayoutUtility.GetLastRect();
			rc.width = 20; rc.height = 20;
			GUI.DrawTexture(rc, selectedToolTexture);
		}
	}
	
	void OpenTool(EditorTutorialTool tool) 
	{
		// Opening or closing any picker also dismisses the colour-number popup.
		ClearColorNumRequest();

		// Pressing the button of the picker that is already open closes it again.
		if(m_isToolOpened && m_tool == tool) m_isToolOpened = false;
		else
		{
			// Temporary pickers do not overwrite m_prevTool, so they keep pointing back to the
			// last main tool.
			if(m_tool != EditorTutorialTool.Steps && m_tool != EditorTutorialTool.Inventory && m_tool != EditorTutorialTool.TextTypes)
			{
				m_prevTool = m_tool;
			}
			m_tool = tool;
			m_isToolOpened = true;
		}
	}

	/// <summary>
	/// Отрисовка списка доступных для выбора инструментов
	/// </summary>
	void DrawSelectTool()
	{
		if(!m_isToolOpened) return;
		
		// Reset here so that the check after the grid picks up only changes made inside this
		// picker.
		GUI.changed = false;
		
		GUILayout.BeginArea(m_toolsRect);
		
		// An empty box fills the picker area as a background. The grid is then laid out in a
		// second area over the same rect.
		GUILayout.Box(string.Empty, GUILayout.Width(m_toolsRect.width), GUILayout.Height(m_toolsRect.height));
		
		GUILayout.EndArea();
		
		GUILayout.BeginArea(m_toolsRect);
		
		GUILayout.Space(20);
		
		// xCount is the number of grid columns for each picker.
		int selectValue = -1, xCount = 3;
		GUIContent[] arrayNames = null;
		
		switch(m_tool)
		{
			case EditorTutorialTool.Monsters:
				selectValue = m_selectedMonster;
				arrayNames = m_monsterNames;
				break;
			case EditorTutorialTool.Artefacts:
				selectValue = m_selectedArtefact;
				arrayNames = m_artefactNames;
				break;
			case EditorTutorialTool.Colors:
				selectValue = m_selectedColor;
				arrayNames = m_colors;
				xCount = 9;
				break;
			case EditorTutorialTool.Actions:
				selectValue = m_selectedAction;
				arrayNames = m_actions;
				xCount = 4;
				break;
			case EditorTutorialTool.Steps:
				selectValue = m_selectedStep;
				arrayNames = m_steps;
				xCount = 4;
				
				GUILayout.FlexibleSpace();
				break;
			case EditorTutorialTool.Inventory:
				selectValue = m_selectedInventory;
				arrayNames = m_inventory;
				xCount = 6;

				GUILayout.FlexibleSpace();
				break;

			case EditorTutorialTool.Figures:
				selectValue = m_selectedFigure;
				arrayNames = m_figureNames;
				xCount = 6;
				break;

			case EditorTutorialTool.GameInfoElements:
				selectValue = m_selectedGameInfoElement;
				arrayNames = m_gameInfoElements;
				xCount = 3;
				
				GUILayout.FlexibleSpace();
			break;
			case EditorTutorialTool.TextTypes:
				selectValue = m_selectedTextType;
				arrayNames = m_textTypes;
				xCount = 4;
				
				GUILayout.FlexibleSpace();
			break;

		}
		
		// Returns the clicked index or the one passed in, and the second switch stores it in the
		// matching selection field.
		selectValue = GUILayout.SelectionGrid(selectValue, arrayNames, xCount);
		
		switch(m_tool)
		{
			case EditorTutorialTool.Monsters:
				m_selectedMonster = selectValue;
				break;
			case EditorTutorialTool.Artefacts:
				m_selectedArtefact = selectValue;
				break;
			case EditorTutorialTool.Colors:
				m_selectedColor = selectValue;
				break;
			case EditorTutorialTool.Actions:
				m_selectedAction = selectValue;
				break;
			case EditorTutorialTool.Steps:
				m_selectedStep = selectValue;
				break;
			case EditorTutorialTool.Inventory:
				m_selectedInventory = selectValue;
				break;
			case EditorTutorialTool.Figures:
				m_selectedFigure = selectValue;
				break;
			case EditorTutorialTool.GameInfoElements:
				m_selectedGameInfoElement = selectValue;
				break;
			case EditorTutorialTool.TextTypes:
				m_selectedTextType = selectValue;
				break;
		}
		
		GUILayout.EndArea();
		
		// Any change closes the picker. Steps and TextTypes need nothing more here, because Update
		// and Draw read their new values directly.
		if(GUI.changed) 
		{
			m_isToolOpened = false;
			switch(m_tool)
			{
			case EditorTutorialTool.Steps:
				break;
			case EditorTutorialTool.Inventory:
				ChangeTutorialInventory();
				break;
			case EditorTutorialTool.Figures:
				// A newly chosen figure starts unrotated and unflipped.
				m_figureRotation = 0; m_figureFlip = 0;
				UpdateFigureMatrix();
				break;
			case EditorTutorialTool.GameInfoElements:
				UpdateGameInfoElement();
				break;
			case EditorTutorialTool.TextTypes:
				break;
			}
			// After a temporary picker the tool is restored one frame later so the toolbar for this
			// frame still shows the picker that was used.
			if(m_tool == EditorTutorialTool.Steps || m_tool == EditorTutorialTool.Inventory || m_tool == EditorTutorialTool.GameInfoElements || m_tool == EditorTutorialTool.TextTypes) StartCoroutine(ReturnTool());
		}
	}
	
	System.Collections.IEnumerator ReturnTool()
	{
		// Waits until the end of the frame before restoring the main tool.
		yield return new WaitForEndOfFrame();
		m_tool = m_prevTool;
	}

	void DrawStepsAndInventory() 
	{
		GUILayout.BeginHorizontal();

		DrawSteps();

		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(GUI.skin.box);
		DrawInventory();
		DrawGameInfoElements();
		GUILayout.EndVertical();

		GUILayout.EndHorizontal();
	}

	void DrawInventory() 
	{
		GUILayoutOption width = GUILayout.Width(95);
		GUILayoutOption height = GUILayout.Height(64);

		// With no item selected, the button shows the text "Booster" instead of an icon.
		if(GUILayout.Button(m_selectedInventory < 0 ? new GUIContent("Booster") : m_inventory[m_selectedInventory], width, height)) 
		{
			OpenTool(EditorTutorialTool.Inventory);
			if(!m_isToolOpened) m_tool = m_prevTool;
		}
		Rect rc = GUILayoutUtility.GetLastRect();
		// A chosen item gets the source-action icon, 32 pixels wide, centred and raised half its
		// height over the button's top edge.
		if(m_selectedInventory >= 0) 
		{
			float size = 32;
			rc.x += (rc.width - size) * 0.5f;
			rc.y -= size * 0.5f;
			rc.width = size; rc.height = size;
			GUI.DrawTexture(rc, actionSourceTexture);
		}
		ShowSelection(EditorTutorialTool.Inventory);
	}

	void DrawGameInfoElements() 
	{
		GUILayoutOption width = GUILayout.Width(95);
		GUILayoutOption height = GUILayout.Height(40);

		// Like the other temporary pickers, closing this one by hand restores the main tool
		// straight away.
		if(GUILayout.Button(m_gameInfoElements[m_selectedGameInfoElement], width, height)) 
		{
			OpenTool(EditorTutorialTool.GameInfoElements);
			if(!m_isToolOpened) m_tool = m_prevTool;
		}
	}

	void DrawSteps() 
	{
		GUILayoutOption width = GUILayout.Width(50);
		GUILayoutOption selectStepWidth = GUILayout.Width(80);

		GUILayout.BeginVertical(GUI.skin.box);

		GUILayout.BeginHorizontal();
		// For example, the third step of five shows as "Step 3/5". Before UpdateSteps has run, the
		// total shows as 0.
		string stepLabel = " " + (m_selectedStep + 1) + "/" + (m_steps == null ? 0 : m_steps.Length);
		if(GUILayout.Button("Step" + stepLabel, GUILayout.Width(165), m_toolbarButtonHeight)) 
		{
			m_isClearCurrentStepRequest = false;
			OpenTool(EditorTutorialTool.Steps);
			if(!m_isToolOpened) m_tool = m_prevTool;
		}
		ShowSelection(EditorTutorialTool.Steps);
		if(GUILayout.Button(prevTexture, m_toolbarButtonHeight, selectStepWidth)) 
		{
			PrevStep();
		}	
		if(GUILayout.Button(nextTexture, m_toolbarButtonHeight, selectStepWidth)) 
		{
			NextStep();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Space(180);
		GUILayout.Label(m_isClearCurrentStepRequest ? string.Empty : "Emitted Monsters:", GUILayout.Height(30));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if(m_isClearCurrentStepRequest)
		{
			if(GUILayout.Button(okTexture, m_toolbarButtonHeight, selectStepWidth) && m_isClearCurrentStepRequest) 
			{
				ClearCurrentStep();
				m_isClearCurrentStepRequest = false;
			}
			GUILayout.Label("Delete?", selectStepWidth);
			if(GUILayout.Button(cancelTexture, m_toolbarButtonHeight, selectStepWidth)) 
			{
				m_isClearCurrentStepRequest = false;
			}
		}
		else if(m_steps != null && m_steps.Length > 0)
		{
			// The add button is shown only on the last step, and the buttons then use the narrower
			// width so all three fit in the row.
			bool isLastStep = m_selectedStep == m_steps.Length - 1;
			if(GUILayout.Button(stepInsertTexture, m_toolbarButtonHeight, isLastStep ? width : selectStepWidth))
			{
				m_editorController.OnTutorialStepChanging();
				// The new empty step is placed at the current index and receives a copy of the
				// step it pushed forward, which is now at index + 1.
				m_editorController.tutorial.InsertBeforeAndSetCurrent(m_selectedStep);
				m_editorController.tutorial.CopyFromTo(m_selectedStep + 1, m_selectedStep);
				UpdateSteps();
				m_editorController.OnTutorialStepChanged();
			}
			if(isLastStep && GUILayout.Button(stepAddTexture, m_toolbarButtonHeight, width))
			{
				m_editorController.OnTutorialStepChanging();
				m_editorController.tutorial.AddAndSetCurrent();
				// The new last step is filled with a copy of the step before it.
				m_editorController.tutorial.CopyPrevToLast();
				UpdateSteps();
				m_editorController.OnTutorialStepChanged();
			}
			if(GUILayout.Button(stepRemoveTexture, m_toolbarButtonHeight, isLastStep ? width : selectStepWidth))
			{
				m_editorController.OnTutorialStepChanging();
				// Empty steps are removed at once. Others first show the delete confirmation.
				if(m_editorController.tutorial.IsStepEmpty(m_selectedStep))
				{
					ClearCurrentStep();
				}
				else
				{
					m_isClearCurrentStepRequest = true;
				}
			}
		}
		if(!m_isClearCurrentStepRequest)
		{
			GUILayout.FlexibleSpace();
			// Changes the controller's total of emitted monsters by one in either direction.
			if(GUILayout.Button("-", m_toolbarButtonHeight, width)) m_editorController.IncreaseTotalEmittedMonsters(-1);
			GUILayout.Label(m_editorController.totalEmittedMonsters.ToString(), m_toolbarButtonHeight, width);
			if(GUILayout.Button("+", m_toolbarButtonHeight, width)) m_editorController.IncreaseTotalEmittedMonsters(1);
			
		}
		GUILayout.EndHorizontal();
			
		GUILayout.EndVertical();
	}

	void NextStep()
	{
		// Only moves the selection. Update performs the actual step switch.
		if(m_selectedStep < m_editorController.tutorial.Count - 1) m_selectedStep++;
	}

	void PrevStep()
	{
		if(m_selectedStep > 0) m_selectedStep--;
	}

	void ClearLastStep()
	{
		int count = m_editorController.tutorial.Count;
		// The tutorial always keeps one step. A single step is cleared instead of removed.
		if(count > 1)
		{
			m_editorController.tutorial.RemoveLastStep();
			m_editorController.OnTutorialStepChanging();
			// Selects the new last step.
			m_editorController.tutorial.SetCurrentStep(count - 2);
			UpdateSteps();
			m_editorController.OnTutorialStepChanged();
			InitFigureMatrixFromStep();
			UpdateFigureMatrix();
		}
		else if(count == 1)
		{
			m_editorController.tutorial.currentStep.Clear();
			m_editorController.OnTutorialStepChanged();
		}
	}

	void ClearCurrentStep()
	{
		int count = m_editorController.tutorial.Count;
		if(count > 1)
		{
			m_editorController.tutorial.RemoveStep(m_selectedStep);
			m_editorController.OnTutorialStepChanging();
			// Deleting the last step moves the selection back one. For example, count 3 with step
			// 2 removed leaves step 1 selected, while removing step 0 keeps index 0, which is now
			// the former step 1.
			if(m_selectedStep == count - 1) m_selectedStep--;
			m_editorController.tutorial.SetCurrentStep(m_selectedStep);
			UpdateSteps();
			m_editorController.OnTutorialStepChanged();
			InitFigureMatrixFromStep();
			UpdateFigureMatrix();
		}
		else if(count == 1 && m_selectedStep == 0)
		{
			m_editorController.tutorial.currentStep.Clear();
			m_editorController.OnTutorialStepChanged();
		}
	}
	
	/// <summary>
	/// Вывод информации о типе игры
	/// </summary>
	void DrawInfo() 
	{
		// Shows the board's short kind label and its name.
		if(m_editorController.boardData != null) GUILayout.Label(m_editorController.boardData.typeKindShortString + "/" + m_editorController.boardData.name);
	}

	public void ValidateColorNum(EditorCellView cell, int colorCount)
	{
		// Only records the request. DrawColorNumRequest shows the popup on the next GUI pass.
		m_cell = cell; m_colorCount = colorCount;
		m_isColorCountRequest = true;
	}

	public void ClearColorNumRequest()
	{
		m_isColorCountRequest = false;
		m_cell = null;
		// Closing the popup resets the number to 1, which GetToolData then reports.
		m_colorNum = 1;
	}

	void DrawColorNumRequest()
	{
		if(m_isColorCountRequest)
		{
			// Maps the cell's world position to GUI space. The y value is flipped because screen
			// coordinates count from the bottom.
			Vector2 pt = GUIUtility.ScreenToGUIPoint(Camera.main.WorldToScreenPoint(m_cell.transform.position));
			pt.y = ScreenSettings.height - pt.y;

			float width = 100, height = 50;
			float offsetX = pt.x - width * 0.5f;
			// The popup is centred on the cell but kept inside the screen width.
			offsetX = Mathf.Clamp(offsetX, 0, ScreenSettings.width - width);
			// Leaves one 50-pixel row for each colour number plus one for Cancel, so three colours
			// make it 200 pixels high.
			Rect rc = new Rect(offsetX, pt.y - height * 0.5f, width, height * (m_colorCount + 1));

			GUILayout.BeginArea(rc);
			GUILayout.BeginVertical(GUI.skin.box);
			for(int i = 1; i <= m_colorCount; ++i)
			{
				if(GUILayout.Button(i.ToString()))
				{
					// The chosen number must be stored before ApplyInventory, because GetToolData
					// reads it there.
					m_colorNum = i;
					ApplyInventory();
				}
			}
			if(GUILayout.Button("Cancel"))
			{
				ClearColorNumRequest();
			}
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
	}
	void ApplyInventory()
	{
		// Applies the current tool data to the cell, then closes the popup, which resets
		// m_colorNum to 1.
		GetComponent<EditorController>().ApplyTutorialToolToBall(m_cell, GetToolData());
		ClearColorNumRequest();
	}

	public void UpdateFromTutorial()
	{
		if(m_editorController == null) m_editorController = GetComponent<EditorController>();
		Tutorial tut = m_editorController.tutorial;
		// Makes sure the tutorial has at least one step before a step is selected.
		if(tut.Count == 0) tut.AddAndSetCurrent();

		m_selectedStep = tut.currentStepNum;
		// A negative current step is replaced by the last step.
		if(m_selectedStep < 0)
		{
			m_selectedStep = tut.Count - 1;
			tut.SetCurrentStep(m_selectedStep);
		}

		UpdateSteps();

		// Clearing the cached matrix makes Update rebuild the figure from the current step's key.
		m_figureMatrix = null;
		m_editorController.OnTutorialStepChanged();
	}
}
