/*
 * Draws, in immediate-mode GUI, a scrollable one-column list of board data names and a Back
 * button, and passes the clicked name to the EditorController on the same object. Nothing is drawn
 * until SetBoardDataNames supplies a list.
 */
using UnityEngine;

public class GUIBoards : MonoBehaviour
{
	public GUISkin guiSkin;
	
	private EditorController m_editorController;
	private string[] m_arrNames;

	private Rect m_backButtonRect;
	private Rect m_scrollRect;
	private Rect m_scrollInnerRect;
	
	private float m_margin = 10;
	private float m_buttonW = 100;
	private float m_buttonH = 45;
	private float m_scrollW = 350;
	private float m_scrollH = 650;	
	private Vector2 m_scrollPosition = Vector2.zero;
	
	private void Start()
	{
		m_editorController = GetComponent<EditorController>();
		Init();
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	private void Init()
	{
		// The rects are built only once, in Start, from the ScreenSettings size; with a width of
		// 1024, the 350-wide scroll area starts at x = 337.
		m_backButtonRect = new Rect(m_margin, ScreenSettings.height - m_margin - m_buttonH, m_buttonW, m_buttonH);
		m_scrollRect = new Rect((ScreenSettings.width - m_scrollW) * 0.5f, (ScreenSettings.height - m_scrollH) * 0.5f, m_scrollW, m_scrollH);
	}
	
	/// <summary>
	/// Sets the board data names.
	/// </summary>
	/// <param name="boardDataNames">Board data names.</param>
	public void SetBoardDataNames(string[] boardDataNames)
	{
		m_arrNames = boardDataNames;
	}
	
	/// <summary>
	/// OnGUIs this instance.
	/// </summary>
	private void OnGUI()
	{
		if(m_arrNames == null)
		{
			return;
		}
		
		ScreenSettings.instance.SetGuiMatrix();
		
		GUI.skin = guiSkin;
		
		GUILayout.Label(m_editorController.GetBoardDataDir(), new GUIStyle());
		
		GUILayout.BeginArea(m_scrollRect);
		
		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);
		
		// Passing -1 every frame keeps no row selected, so the grid returns an index only in the
		// frame a row is clicked, and the same name can be loaded again.
		int selectedIndex = -1;
		selectedIndex = GUILayout.SelectionGrid(selectedIndex, m_arrNames, 1);
		if(selectedIndex > -1)
		{
			m_editorController.LoadBoardData(m_arrNames[selectedIndex]);
		}
		
		GUILayout.EndScrollView();
		
		GUILayout.EndArea();
		
		GUILayout.BeginArea(m_backButtonRect);
		if(GUILayout.Button("Back"))
		{
			m_editorController.ShowBoardDataList(false);
		}
		GUILayout.EndArea();
	}
	
	private void OnDestroy()
	{
		m_arrNames = null;
		m_editorController = null;
	}
}
