// Stand-in for Daikon Forge GUI (dfGUI, UI library): the controls. They keep what is set on them
// and draw nothing; the checkbox, textbox and listbox raise their change messages.
using System;
using UnityEngine;

public enum dfSpriteFlip { FlipHorizontal = 1, FlipVertical = 2 }

public class dfAtlas : MonoBehaviour { }

public class dfFontBase : MonoBehaviour
{
	int m_fontSize = 13;
	public int FontSize { get { return m_fontSize; } set { m_fontSize = value; } }
	internal static readonly dfFontBase s_default = new dfFontBase();
}

public class dfPanel : dfControl
{
	dfAtlas m_atlas;
	string m_backgroundSprite;
	public dfAtlas Atlas { get { return m_atlas; } set { m_atlas = value; } }
	public string BackgroundSprite { get { return m_backgroundSprite; } set { m_backgroundSprite = value; } }
	/// <summary>
	/// Both bodies are empty, so children keep their positions and the panel its size, whereas
	/// dfGUI centers the children or resizes the panel to fit them.
	/// </summary>
	public void CenterChildControls() { }
	public void FitToContents() { }
}

public class dfScrollPanel : dfControl
{
	dfAtlas m_atlas;
	RectOffset m_flowPadding = new RectOffset();
	dfScrollbar m_horzScrollbar;
	Vector2 m_scrollPosition;
	bool m_wrapLayout = true;

	public event PropertyChangedEventHandler<Vector2> ScrollPositionChanged;

	public dfAtlas Atlas { get { return m_atlas; } set { m_atlas = value; } }
	public RectOffset FlowPadding { get { return m_flowPadding; } set { m_flowPadding = value; } }
	public dfScrollbar HorzScrollbar
	{
		get
		{
			if (m_horzScrollbar == null) m_horzScrollbar = dfScrollbar.CreateBeside(this);
			return m_horzScrollbar;
		}
		set { m_horzScrollbar = value; }
	}
	// the flow layout goes on in a new row where the width is used up, or stays in one row
	public bool WrapLayout { get { return m_wrapLayout; } set { m_wrapLayout = value; } }

	// How far the content is scrolled: the children stand at their place less this, and it goes no
	// further than the last visible child's far edge (with its padding) allows.
	public Vector2 ScrollPosition
	{
		get { return m_scrollPosition; }
		set
		{
			float maxX = 0, maxY = 0;
			foreach (dfControl c in Controls) {
				if (!c.m_isVisible) continue;
				maxX = Mathf.Max(maxX, c.RelativePosition.x + m_scrollPosition.x + c.Width + m_flowPadding.right - Width);
				maxY = Mathf.Max(maxY, c.RelativePosition.y + m_scrollPosition.y + c.Height + m_flowPadding.bottom - Height);
			}
			value = new Vector2(Mathf.Clamp(value.x, 0, maxX), Mathf.Clamp(value.y, 0, maxY));
			if (value == m_scrollPosition) return;
			Vector3 delta = value - m_scrollPosition;
			m_scrollPosition = value;
			foreach (dfControl c in Controls) c.RelativePosition -= delta;
			if (ScrollPositionChanged != null) ScrollPositionChanged(this, value);
		}
	}

	public void CenterChildControls() { }

	// scrolls just far enough that the child lies inside the panel
	public void ScrollIntoView(dfControl control)
	{
		Vector2 at = (Vector2)control.RelativePosition + m_scrollPosition;
		ScrollPosition = new Vector2(
			Mathf.Max(Mathf.Min(m_scrollPosition.x, at.x), at.x + control.Width - Width),
			Mathf.Max(Mathf.Min(m_scrollPosition.y, at.y), at.y + control.Height - Height));
	}

	public void Reset() { ScrollPosition = Vector2.zero; }
}

public class dfScrollbar : dfControl
{
	float m_maxValue = 100f, m_scrollSize = 1f;
	public float MaxValue { get { return m_maxValue; } set { m_maxValue = value; } }
	public float ScrollSize { get { return m_scrollSize; } set { m_scrollSize = value; } }

	// dfGUI links scrollbars that sit beside their panel; one is made there when the scene has none.
	internal static dfScrollbar CreateBeside(dfControl owner)
	{
		GameObject go = new GameObject(owner.name + "Scrollbar");
		go.layer = owner.gameObject.layer;
		go.transform.parent = owner.transform.parent;
		dfScrollbar bar = go.AddComponent<dfScrollbar>();
		bar.ScrollSize = owner.Width;
		return bar;
	}
}

public class dfProgressBar : dfControl
{
	float m_maxValue = 1f, m_value;
	public float MaxValue { get { return m_maxValue; } set { m_maxValue = value; } }
	/// <summary>
	/// Any value is kept, even one beyond MaxValue or below zero, whereas dfGUI clamps the value to
	/// its range.
	/// </summary>
	public float Value { get { return m_value; } set { m_value = value; } }
}

public class dfLabel : dfControl
{
	string m_text = "";
	dfFontBase m_font;
	float m_textScale = 1f;
	RectOffset m_padding = new RectOffset();
	bool m_autoHeight;
	TextAlignment m_textAlignment = TextAlignment.Left;

	public string Text { get { return m_text; } set { m_text = value ?? ""; } }
	public dfFontBase Font { get { return m_font != null ? m_font : dfFontBase.s_default; } set { m_font = value; } }
	public float TextScale { get { return m_textScale; } set { m_textScale = value; } }
	public RectOffset Padding { get { return m_padding; } set { m_padding = value; } }
	/// <summary>
	/// Only the flag is kept, whereas dfGUI grows or shrinks the label's height to fit its text.
	/// </summary>
	public bool AutoHeight { get { return m_autoHeight; } set { m_autoHeight = value; } }
	public TextAlignment TextAlignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
}

public class dfSprite : dfControl
{
	string m_spriteName;
	dfSpriteFlip m_flip;
	public string SpriteName { get { return m_spriteName; } set { m_spriteName = value; } }
	public dfSpriteFlip Flip { get { return m_flip; } set { m_flip = value; } }
}

// dfGUI downloads the picture at URL; here the URL is only kept.
public class dfWebSprite : dfControl
{
	string m_url;
	public string URL { get { return m_url; } set { m_url = value; } }
}

public class dfCheckbox : dfControl
{
	bool m_isChecked;

	public bool IsChecked
	{
		get { return m_isChecked; }
		set
		{
			if (value == m_isChecked) return;
			m_isChecked = value;
			SignalHierarchy("OnCheckChanged", this, value);
		}
	}

	protected internal override void OnClick(dfMouseEventArgs args)
	{
		base.OnClick(args);
		if (IsInteractive && IsEnabled) IsChecked = !IsChecked;
	}
}

public abstract class dfInteractiveBase : dfControl
{
	dfAtlas m_atlas;
	string m_backgroundSprite;
	public dfAtlas Atlas { get { return m_atlas; } set { m_atlas = value; } }
	public string BackgroundSprite { get { return m_backgroundSprite; } set { m_backgroundSprite = value; } }
}

public class dfButton : dfInteractiveBase
{
	string m_text = "";
	dfFontBase m_font;
	float m_textScale = 1f;
	Color m_pressedBackgroundColor = Color.white;

	public string Text { get { return m_text; } set { m_text = value ?? ""; } }
	public dfFontBase Font { get { return m_font != null ? m_font : dfFontBase.s_default; } set { m_font = value; } }
	public float TextScale { get { return m_textScale; } set { m_textScale = value; } }
	public Color PressedBackgroundColor { get { return m_pressedBackgroundColor; } set { m_pressedBackgroundColor = value; } }
}

public class dfTextbox : dfInteractiveBase
{
	string m_text = "";
	public string Text
	{
		get { return m_text; }
		set
		{
			if (value == null) value = "";
			if (value == m_text) return;
			m_text = value;
			SignalHierarchy("OnTextChanged", this, value);
		}
	}
}

// A click reports SelectedIndex as the clicked item (ItemClicked, then "OnItemClicked" up the tree).
public class dfListbox : dfInteractiveBase
{
	string[] m_items = new string[0];
	int m_selectedIndex = -1;
	dfScrollbar m_scrollbar;

	public event PropertyChangedEventHandler<int> ItemClicked;

	public string[] Items { get { return m_items; } set { m_items = value ?? new string[0]; } }
	public int SelectedIndex
	{
		get { return m_selectedIndex; }
		// The index is clamped to -1 through the last item, but no selection-change event or
		// message is raised, unlike dfGUI.
		set { m_selectedIndex = Math.Max(-1, Math.Min(value, m_items.Length - 1)); }
	}
	public dfScrollbar Scrollbar
	{
		get
		{
			if (m_scrollbar == null) m_scrollbar = dfScrollbar.CreateBeside(this);
			return m_scrollbar;
		}
		set { m_scrollbar = value; }
	}

	/// <summary>
	/// Does nothing, whereas dfGUI scrolls the list so that the item at that index is shown.
	/// </summary>
	public void EnsureVisible(int index) { }

	protected internal override void OnClick(dfMouseEventArgs args)
	{
		if (m_selectedIndex >= 0) {
			int index = m_selectedIndex;
			SignalHierarchy("OnItemClicked", this, index);
			if (ItemClicked != null) ItemClicked(this, index);
		}
		base.OnClick(args);
	}
}
