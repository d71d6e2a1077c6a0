using UnityEngine;


/// <summary>
/// Sprite of the mask panel with a highlighted rectangle (the hole over the board).
/// Position and size are in the sprite's own pixels.
/// </summary>
public class dfHSprite : dfSprite
{
	Vector2 m_highlightPosition;
	Vector2 m_highlightSize;

	public Vector2 HighlightPosition
	{
		get { return m_highlightPosition; }
		set
		{
			m_highlightPosition = value;
			Invalidate();
		}
	}

	public Vector2 HighlightSize
	{
		get { return m_highlightSize; }
		set
		{
			m_highlightSize = value;
			Invalidate();
		}
	}
}
