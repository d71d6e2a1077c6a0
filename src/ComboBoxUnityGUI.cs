using UnityEngine;


/// <summary>
/// Immediate-mode drop-down for the editor. The button shows the selected item; clicking it opens
/// a box with the items below it, and a choice sets the index and closes the list. Only one list
/// is open at a time.
/// </summary>
public class ComboBoxUnityGUI
{
	private static int s_nextId = 0;
	private static int s_openId = -1;

	private int m_id;
	private GUIContent m_buttonContent;
	private GUIContent[] m_list;
	private string m_buttonStyle;
	private string m_boxStyle;
	private GUIStyle m_listStyle;
	private int m_selectedItemIndex = 0;

	public ComboBoxUnityGUI(GUIContent buttonContent, GUIContent[] list, string buttonStyle, string boxStyle, GUIStyle listStyle)
	{
		m_id = s_nextId++;
		m_buttonContent = buttonContent;
		m_list = list;
		m_buttonStyle = buttonStyle;
		m_boxStyle = boxStyle;
		m_listStyle = listStyle;
	}

	/// <summary>
	/// Setting it also shows that item on the button; an index outside the list keeps the old
	/// button content.
	/// </summary>
	public int SelectedItemIndex
	{
		get
		{
			return m_selectedItemIndex;
		}
		set
		{
			m_selectedItemIndex = value;
			if (value >= 0 && value < m_list.Length)
			{
				m_buttonContent = m_list[value];
			}
		}
	}

	public int Show(Rect rect)
	{
		bool isOpen = s_openId == m_id;
		if (GUI.Button(rect, m_buttonContent, GUI.skin.GetStyle(m_buttonStyle)))
		{
			s_openId = isOpen ? -1 : m_id;
			isOpen = !isOpen;
		}

		if (isOpen)
		{
			float itemHeight = m_listStyle.CalcHeight(m_list[0], rect.width);
			Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, itemHeight * m_list.Length);
			GUI.Box(listRect, "", GUI.skin.GetStyle(m_boxStyle));
			int newIndex = GUI.SelectionGrid(listRect, m_selectedItemIndex, m_list, 1, m_listStyle);
			if (newIndex != m_selectedItemIndex)
			{
				SelectedItemIndex = newIndex;
				s_openId = -1;
			}
		}
		return m_selectedItemIndex;
	}
}
