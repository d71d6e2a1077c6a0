/*
 * Fades a panel in and out and drives a highlight rectangle on a child sprite, optionally pulsing
 * it. Start caches the panel, the child named HSprite and its starting rectangle. It also
 * subscribes to visibility changes so the pulse stops while the panel is hidden and resumes on
 * show if animation is on. m_hPos and m_hSize keep the rest rectangle that the pulse scales around
 * and StopAnimation restores. Fades tween on this object and the pulse on the sprite's object, so
 * cancelling one leaves the other running.
 */
using UnityEngine;


public class DFPanelMask : MonoBehaviour 
{
	const string HSprite = "HSprite";
	
	dfPanel m_panel;
	dfHSprite m_hSprite;
	bool m_isHiding = false;
	bool m_isAnimated = false;
	Vector2 m_hPos;
	Vector2 m_hSize;
	
	//------------------------------------
	void Start()
	{
		m_panel = GetComponent<dfPanel>();
		m_hSprite = m_panel.Find<dfHSprite>(HSprite);
		
		m_hPos = m_hSprite.HighlightPosition;
		m_hSize = m_hSprite.HighlightSize;

		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
	}
	
	//------------------------------------
	void HandleIsVisibleChanged(dfControl control, bool value) 
	{
		if(value)
		{
			if(m_isAnimated)
			{
				StartAnimation();
			}
		}
		else
		{
			StopAnimation();
		}
	}
	
	//------------------------------------
	public void Show() 
	{
		// Returns early only when already visible and not fading out; during a fade-out the tween
		// is cancelled and the fade-in starts from the current opacity instead of 0.
		if(m_panel.IsVisible && !m_isHiding) 
		{
			return;
		}
		LeanTween.cancel(gameObject);
		if(!m_isHiding)
		{
			m_panel.Opacity = 0f;
		}
		m_panel.Show();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, 0.5f)
			.setOnUpdateParam(m_panel);
	}
	
	//------------------------------------
	public void Hide()
	{
		if(!m_panel.IsVisible) 
		{
			return;
		}
		m_isHiding = true;
		LeanTween.cancel(gameObject);
		// m_isHiding stays true until this tween completes, which is what lets Show interrupt the
		// fade-out.
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, 1f, 0f, 0.5f)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x=>
			    {
					m_panel.Hide();
					m_isHiding = false;
			    });
	}
	
	//------------------------------------
	public void HideInstantly()
	{
		m_panel.Hide();
	}

	//------------------------------------
	public void HighlightPositionSize(Vector2 pos, Vector2 size)
	{
		m_hPos = pos;
		m_hSize = size;
		StopAnimation();
		m_hSprite.HighlightPosition = pos;
		m_hSprite.HighlightSize = size;
		if(m_isAnimated)
		{
			StartAnimation();
		}
	}

	//------------------------------------
	public void HighlightViewportPositionSize(Vector2 viewport, Vector2 size)
	{
		Vector2 screen = m_panel.GUIManager.GetScreenSize();
		// Converts a bottom-left viewport point into top-left screen coordinates and centres the
		// rectangle on it, e.g. viewport (0.5, 0.25) on a 1000×800 screen with size 100×50 gives
		// (450, 575).
		Vector2 pos = new Vector2(screen.x * viewport.x - size.x * 0.5f, screen.y * (1 - viewport.y) - size.y * 0.5f);
		HighlightPositionSize(pos, size);
	}

    //---------------------------------------------------------------------
    public void Animate(bool anim)
	{
		if(m_isAnimated != anim)
		{
			m_isAnimated = anim;
			if(!m_isAnimated)
			{
				StopAnimation();
			}
			else
			{
				StartAnimation();
			}
		}
	}

	//------------------------------------
	void StopAnimation()
	{
		// The rest rectangle is restored only when a pulse was actually running.
		if(LeanTween.isTweening(m_hSprite.gameObject))
		{
			LeanTween.cancel(m_hSprite.gameObject);
			m_hSprite.HighlightPosition = m_hPos;
			m_hSprite.HighlightSize = m_hSize;
		}
	}

	//------------------------------------
	void StartAnimation()
	{
        if (LeanTween.isTweening(m_hSprite.gameObject))
        {
            return;
        }

		LeanTween.value(m_hSprite.gameObject, AnimHighlight, 1f, 1.2f, 0.7f)
			.setLoopPingPong()
				.setEase(LeanTweenType.easeInOutSine);
	}
	
	//------------------------------------
	void AnimHighlight(float value)
	{
		m_hSprite.HighlightSize = m_hSize * value;
		// Keeps the rectangle centred while it grows: at value 1.2 the size is 1.2 times the rest
		// size and the position moves back by 0.1 times the size on each axis.
		m_hSprite.HighlightPosition = m_hPos + m_hSize * ((1f - value) * 0.5f);
	}
}
