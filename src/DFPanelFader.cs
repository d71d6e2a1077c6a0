using UnityEngine;
using System;


/// <summary>
/// Full-screen panel that covers the screen between two screens. FadeOut covers it and then calls
/// back, FadeIn uncovers it and then calls back. isTransition is true from the start of FadeOut
/// until the screen is uncovered again. When the FadeOut callback asks for no FadeIn (a restart
/// keeps the same screen), the fader uncovers by itself.
/// </summary>
public class DFPanelFader : MonoBehaviour
{
	const float FADE_TIME = 0.3f;

	dfPanel m_panel;
	bool m_isTransition = false;
	bool m_isCovering = false;
	bool m_isUncovering = false;
	Action m_onUncovered;

	//------------------------------------
	private void Awake()
	{
		m_panel = GetComponent<dfPanel>();
	}

	//------------------------------------
	private void Start()
	{
		if(!m_isTransition)
		{
			m_panel.Hide();
		}
	}

	//------------------------------------
	public bool isTransition { get { return m_isTransition; } }

	//------------------------------------
	public void FadeOut(Action onCovered)
	{
		LeanTween.cancel(gameObject);
		m_isTransition = true;
		m_isCovering = true;
		m_isUncovering = false;
		m_onUncovered = null;
		if(!m_panel.IsVisible)
		{
			m_panel.Opacity = 0f;
			m_panel.Show();
		}
		m_panel.BringToFront();
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 1f, FADE_TIME)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x => OnCovered(onCovered));
	}

	//------------------------------------
	/// <summary>
	/// Asked for while covering, the uncovering starts after the FadeOut callback. With nothing
	/// covered, onDone is called at once.
	/// </summary>
	public void FadeIn(Action onDone)
	{
		if(onDone != null)
		{
			m_onUncovered = onDone;
		}
		if(m_isCovering || m_isUncovering)
		{
			return;
		}
		if(!m_panel.IsVisible)
		{
			m_isTransition = false;
			CallUncovered();
			return;
		}
		StartUncover();
	}

	//------------------------------------
	void OnCovered(Action onCovered)
	{
		m_isCovering = false;
		if(onCovered != null)
		{
			onCovered();
		}
		// No FadeIn (and no new FadeOut) came from the callback: the screen did not change, so
		// uncover anyway.
		if(!m_isCovering && !m_isUncovering)
		{
			StartUncover();
		}
	}

	//------------------------------------
	void StartUncover()
	{
		m_isUncovering = true;
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Helper.DFUpdateOpacity, m_panel.Opacity, 0f, FADE_TIME)
			.setOnUpdateParam(m_panel)
			.setOnComplete(x => OnUncovered());
	}

	//------------------------------------
	void OnUncovered()
	{
		m_isUncovering = false;
		m_panel.Hide();
		m_panel.Opacity = 1f;
		m_isTransition = false;
		CallUncovered();
	}

	//------------------------------------
	void CallUncovered()
	{
		Action onUncovered = m_onUncovered;
		m_onUncovered = null;
		if(onUncovered != null)
		{
			onUncovered();
		}
	}
}
