/*
 * Shows tutorial text on a panel with a slide-in label and a character avatar beside it. Init runs
 * from Start and again from SetTutorialText; it caches the panel and its children once and hides
 * the panel. Non-empty text that differs from the last text slides the label in from off screen,
 * while null or empty text clears it and fades the panel out. The avatar comes from avatarPrefabs
 * at m_avatarIndex and is parented to the current screen container. It is placed by mapping a
 * panel point through the GUI camera to viewport space, then through an effect camera chosen by
 * the container's tag back to world space.
 */
using UnityEngine;


public class DFPanelTutorText : MonoBehaviour 
{
	/// <summary>
	/// Relative Y values that UpdatePanelPosition picks between for top or bottom placement.
	/// </summary>
	public const int POSITION_TOP = 620;
	public const int POSITION_BOTTOM = 880;

	public GameObject fxAppearPrefab;
	public GameObject[] avatarPrefabs;

	const string LabelTutorText = "LabelTutorText";
	const string ButtonTutorContinue = "ButtonTutorContinue";
	
	const string WizardPoint = "WizardPoint";

	dfPanel m_panel;
	dfLabel m_labelTutorText;
	dfButton m_buttonTutorContinue;

	float m_tutorTextTopY;
	float m_tutorTextBottomY;
	
	GameObject m_avatarWizard;
	int m_avatarIndex = 0;
	bool m_isInitialized = false;
	public bool isInitialized { get { return m_isInitialized; } }

	string m_rawText = string.Empty;

	//---------------------------------------------------------------------
	// Use this for initialization
	void Start () 
	{
		Init();
	}

	//---------------------------------------------------------------------
	public void Init()
	{
		if(!m_isInitialized)
		{
			m_isInitialized = true;

			m_panel = GetComponent<dfPanel>();
			m_panel.Hide();

			m_labelTutorText = m_panel.Find<dfLabel>(LabelTutorText);

			m_tutorTextTopY = 0f;
			m_tutorTextBottomY = m_panel.RelativePosition.y;

			m_buttonTutorContinue = m_panel.Find<dfButton>(ButtonTutorContinue);
		}
	}

	//---------------------------------------------------------------------
	public void ShowButtonContinue(bool show)
	{
		m_buttonTutorContinue.IsVisible = show;
	}

	//---------------------------------------------------------------------
	public void HideTutorialText()
	{
		// m_panel is on this same object, so this cancel also stops a fade or slide started
		// earlier on the panel.
		LeanTween.cancel(gameObject);
		if (m_panel.IsVisible)
		{
			LeanTween.value(m_panel.gameObject, Helper.DFUpdateOpacity, 1f, 0f, 1f)
				.setOnUpdateParam(m_panel)
					.setOnComplete(x=>
					   {
							m_panel.IsVisible = false;
						});
		}
	}

	//---------------------------------------------------------------------
	void ShowTutorialText()
	{
		LeanTween.cancel(m_panel.gameObject);
		LeanTween.cancel(m_labelTutorText.gameObject);
		
		///make center of text label off screen
		Vector2 srtLabel = m_labelTutorText.RelativePosition;
		// Puts the label's left edge at the right screen edge: screen width minus the parent's
		// absolute x gives that edge in relative terms, e.g. width 1080 with the parent at 40
		// gives 1040.
		srtLabel.x = m_labelTutorText.GUIManager.GetScreenSize().x - m_labelTutorText.Parent.GetAbsolutePosition().x;
		m_labelTutorText.RelativePosition = srtLabel;
		
		m_panel.Show();
		m_panel.Opacity = 1f;
		
		Vector2 endPos = new Vector2(0, srtLabel.y);
		// Slides to x 0 over one second with an expo ease-out; the Vector2 positions pass as
		// Vector3 with z 0.
		LeanTween.value(m_labelTutorText.gameObject, UpdateTextPosition, srtLabel,  endPos, 1f).setEase(LeanTweenType.easeOutExpo);
	}
	
	//-------------------------------------------------------------------------
	void UpdateTextPosition(Vector3 pos)
	{
		m_labelTutorText.RelativePosition = pos;
	}

	//---------------------------------------------------------------------
	public void SetTutorialText(string text)
	{
		Init();
		tutorialText = text;
	}

	string tutorialText 
	{
		set
		{
			// Repeating the current text does nothing, so the slide-in is not replayed; null and
			// empty both take the clearing branch.
			if(value != null && value.Length > 0)
			{
				if(value != m_rawText)
				{
					m_rawText = value;
					m_labelTutorText.Text = value;
					ShowTutorialText();
				}
			}
			else
			{
				m_labelTutorText.Text = string.Empty;
				m_rawText = string.Empty;
				HideTutorialText();
			}
		}
	}

	//-------------------------------------------------------------------------
	public Vector3 wizardAvatarViewportPoint
	{
		get
		{
			dfPanel wizardPoint = m_panel.Find<dfPanel>(WizardPoint);

			//нужна вьюпорт точка для эфекта, а так перпективка для проекции не правильно опеределеяет позицию
			Camera guiCam = m_panel.GUIManager.RenderCamera;
			return guiCam.WorldToViewportPoint(wizardPoint.transform.position);
		}
	}

	//-------------------------------------------------------------------------
	public void InitAvatarWizard(bool show)
	{
		if(show)
		{
			if(avatarPrefabs.Length > 0)
			{
				// Wraps to 0 once NextAvatar has pushed the index past the last prefab.
				if(m_avatarIndex >= avatarPrefabs.Length)
				{
					m_avatarIndex = 0;
				}

				if(m_avatarWizard == null)
				{
					// The appear effect is spawned first; when it exists, the avatar's scale-up
					// waits 0.4 s so it follows the effect.
					bool isAppear = EffectAppear();

					m_avatarWizard = Instantiate(avatarPrefabs[m_avatarIndex]) as GameObject;
					Helper.SetGameEffectLayer(m_avatarWizard);
					m_avatarWizard.transform.parent = MenuController.instance.currentScreenContainer.transform;
					
					// Keeps the prefab's scale, starts from zero and tweens back to it over 0.3 s.
					Vector3 lossScale = m_avatarWizard.transform.localScale;
					m_avatarWizard.transform.localScale = Vector3.zero;
					LeanTween.scale(m_avatarWizard, lossScale, 0.3f).setDelay(isAppear? 0.4f :0f);

					UpdateWizardAvatarPosition();
				} 
			} 
		}
		else if(m_avatarWizard != null)
		{
			LeanTween.cancel(m_avatarWizard);
			LeanTween.scale(m_avatarWizard, Vector3.zero, 0.1f);
			// Shrinks over 0.1 s and is destroyed after the same delay; the field is cleared at
			// once so a new avatar can be created right away.
			Destroy(m_avatarWizard, 0.1f);
			m_avatarWizard = null;
		}
	}
	
	//---------------------------------------------------------------------
	Camera FindEffectCamera()
	{
		string tag = MenuController.instance.currentScreenContainer.tag;
		if(tag == "MapContainer") 
		{
			return GameObject.FindWithTag("MapIntroCamera").camera;
		}
		else if(tag == "GameContainer") 
		{
			return CommonSpace.instance.gameEffectCamera;
		}  
		// Any container tag other than the two above yields null.
		return null;
	}
	
	//---------------------------------------------------------------------
	public void UpdatePanelPosition(bool isTopPos)
	{
		m_panel.RelativePosition = new Vector2(m_panel.RelativePosition.x, isTopPos? POSITION_TOP : POSITION_BOTTOM);
	}
	
	//---------------------------------------------------------------------
	public void UpdateWizardAvatarPosition()
	{
		// With text present, a missing avatar is created (InitAvatarWizard then calls back here to
		// place it) and an existing one is moved; with no text the avatar is removed.
		if(m_rawText != null && m_rawText != string.Empty)
		{
			if(m_avatarWizard == null)
			{
				InitAvatarWizard(true);
			} 
			else
			{
				Vector3 wizardPoint = wizardAvatarViewportPoint;
				
				Camera fxCamera = FindEffectCamera();
				Vector3 outPoint = fxCamera.ViewportToWorldPoint(wizardPoint);
				// Fixed depth for the avatar; the appear effect uses -2 and is raised 2.4 units.
				outPoint.z = -1f;
				
				m_avatarWizard.transform.position = outPoint;
			}
		}
		else
		{
			InitAvatarWizard(false);
		}
	}

	//---------------------------------------------------------------------
	public void NextAvatar(System.Action callback)
	{
		// Advances only while the index is below the prefab count, e.g. with two prefabs index 1
		// becomes 2, which InitAvatarWizard later wraps to 0. The old avatar goes now; after 0.1 s
		// the callback runs and a new avatar is made if text is still shown. Otherwise only the
		// callback runs.
		if(m_avatarIndex < avatarPrefabs.Length)
		{
			++m_avatarIndex;
			InitAvatarWizard(false);

			const float delayNext = 0.1f;
			LeanTween.delayedCall(delayNext, () =>
			{
				if(callback != null) { callback(); }
				if(m_rawText != null && m_rawText.Length > 0) 
				{
					InitAvatarWizard(true);
				}

			});
		} 
		else if(callback != null)
		{
			callback();
		}
	}

	//------------------------------------------------------------------------------
	bool EffectAppear()
	{
		// Returns whether an effect was spawned; the effect object is destroyed after 3 s.
		if(fxAppearPrefab != null)
		{
			GameObject effectAppearWiz = Instantiate(fxAppearPrefab) as GameObject;
			effectAppearWiz.transform.parent = MenuController.instance.currentScreenContainer.transform;
			
			Vector3 wizardPoint = wizardAvatarViewportPoint;
			Camera fxCamera = FindEffectCamera();
			Vector3 outPoint = fxCamera.ViewportToWorldPoint(wizardPoint);
			outPoint.z = -2f;
			outPoint.y += 2.4f;
			effectAppearWiz.transform.position = outPoint;
			
			Helper.SetGameEffectLayer(effectAppearWiz);
			
			Destroy(effectAppearWiz, 3f);
			
			return true;
		}
		return false;
	}
}
