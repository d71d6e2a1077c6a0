/*
 * Shows a single tooltip panel that fades in beside a given control, points at it with a pulsing
 * sprite, and fades out again. Start caches the initial layout of the panel, label and pointer.
 * Show restores that layout, offsets the pointer per ToolTipType, loads the text and calls
 * ShowEffect. The m_isOpening and m_isClosing flags keep the LeanTween fades in step with three
 * things: Update, which hides the panel once m_endTime passes or on a left click; Hide; and
 * repeated Show calls.
 */
using UnityEngine;

public class DFToolTip : MonoBehaviour 
{	
	public const float TOOLTIP_DURATION = 1.5f;

	private const string LabelToolTipText = "LabelToolTipText";
	private const string SpriteHand = "SpriteArrow";

	private dfPanel m_toolTip;
	private dfSprite m_pointer;
	private dfLabel m_label;
	private bool m_isClosing = false;
	private bool m_isOpening = false;
	private float timeCurrent = 0;
	private float m_endTime = 0;
	private dfSpriteFlip m_startFlip;
	private Vector3 m_startPosition;
	private Vector3 m_startTooltipPosition;
	private Vector3 m_labelPosition;
	private Vector3 m_startScale;
	private ToolTipType m_type;

	/// <summary>
	/// The cached starting layout lets every Show begin from the same positions, flip and scale
	/// before applying its per-type offsets.
	/// </summary>
	void Start () 
	{
		m_toolTip = GetComponent<dfPanel>();
		m_label = m_toolTip.Find<dfLabel>(LabelToolTipText);
		m_pointer = m_toolTip.Find<dfSprite>(SpriteHand);
		m_startTooltipPosition = m_toolTip.Position;
		m_startFlip = m_pointer.Flip;
		m_startPosition = m_pointer.Position;
		m_labelPosition = m_label.Position;
		m_startScale = m_pointer.transform.localScale;
	}

	public void OnKeyEscape()
	{
		Hide();
    }
	
	void Update () 
	{
        // m_endTime is only assigned when the fade-in completes, so the timeout and click checks
        // are skipped while the panel is still opening.
        if (m_toolTip.IsVisible && !m_isOpening)
        {
			if (Time.time > m_endTime || Input.GetMouseButtonDown(0))
			{
				Hide();
			}
		}
	}

    private string LoadToolTipText(ToolTipType type) {
        string result = null;
		// The lookup key is the lowercased enum name, e.g. ToolTipType.Bonus becomes "bonus".
		string name = type.ToString().ToLower();
		// The full version reads from BoardDataFile first and falls back to BoardDataAsset when
		// that returns null; other builds read only from BoardDataAsset. A null result is returned
		// as is.
		if (Settings.isFullVersion) {
			BoardDataFile data = new BoardDataFile(GameType.Shapes, GameKind.Survival);
	        result = data.LoadToolTipText(name);
	        if (result == null) {
				data = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
				result = data.LoadToolTipText(name);
			}
		} else {
			BoardDataFile data = new BoardDataAsset(GameType.Shapes, GameKind.Survival);
			result = data.LoadToolTipText(name);
		}
        return result;
    }
	
	private Vector3 GetCenter(dfControl control)
	{
		Vector3 position = new Vector3();
		if (control != null)
		{
			Vector3 controlPos = control.GetAbsolutePosition();
			// The centre is the absolute position plus half the size, e.g. a 100x40 control at
			// (50, 200) gives (100, 220); a null control yields the zero vector.
			position.x = controlPos.x + control.Width/2;
			position.y = controlPos.y + control.Height/2;
		}
		return position;
	}

	void ShowEffect()
	{
		m_isClosing = false;
		m_isOpening = true;
		m_toolTip.Opacity = 0;
		m_toolTip.IsVisible = true;
		// Resetting the scale first keeps the pulse target at 1.3 times the original scale;
		// otherwise each repeated show would grow from an already enlarged scale.
		m_pointer.transform.localScale = m_startScale;

		// Cancelling pending tweens stops an earlier fade-out from running its completion and
		// hiding the panel after this reopen.
		LeanTween.cancel(this.gameObject);
		LeanTween.cancel(m_pointer.gameObject);
		// Fades opacity from 0 to 1 over 0.3 s; only on completion is the 1.5 s display timer
		// started and m_isOpening cleared.
		LeanTween.value(this.gameObject, Helper.DFUpdateOpacity, m_toolTip.Opacity, 1f, 0.3f).setOnUpdateParam(m_toolTip).setOnComplete((x)=>
		{
			m_endTime = Time.time + TOOLTIP_DURATION;
			m_isOpening = false;
        });
		// Pulses the pointer between its start scale and 1.3 times it, one second each way, until
		// Hide or the next show cancels it.
		LeanTween.scale(m_pointer.gameObject, m_pointer.transform.localScale * 1.3f, 1f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
    }
	
	public void Show(ToolTipType type, dfControl control)
    {
		// If the same tooltip is already visible, a fade-out in progress is turned back into a
		// fresh fade-in, and the timer is extended either way.
		if (m_type == type && m_toolTip.IsVisible)
        {
			if (!m_isOpening && m_isClosing)
			{
				ShowEffect();
			}
			m_endTime = Time.time + TOOLTIP_DURATION;
        }
        else
        {
			m_type = type;
			m_label.Position = m_labelPosition;
			m_toolTip.Position = m_startTooltipPosition;
			m_pointer.Flip = m_startFlip;
			m_pointer.Position = m_startPosition;
			m_isClosing = false;
			// Pointer offsets are relative to the control's centre, with its y negated for the
			// Position property; e.g. Moves with centre (200, 300) puts the pointer at (200,
			// -340). Types without a case keep the cached start layout.
			Vector2 pos = GetCenter(control);
			switch (type)
			{
				case ToolTipType.Bonus:
					m_pointer.Flip = dfSpriteFlip.FlipHorizontal;
					m_pointer.Position = new Vector2(pos.x - m_pointer.Width - 47, - pos.y - 68);
					break;
				case ToolTipType.Monster:
					m_pointer.Flip = dfSpriteFlip.FlipHorizontal;
					m_pointer.Position = new Vector2(pos.x - m_pointer.Width, - pos.y - 30);
					break;
				case ToolTipType.Moves:
					m_pointer.Position = new Vector2(pos.x, - pos.y - 40);
					break;
				case ToolTipType.Score:
					m_pointer.Flip = dfSpriteFlip.FlipVertical;
					m_label.Position = new Vector2(0, -970);
					m_pointer.Position = new Vector2(pos.x - 80, - pos.y + m_pointer.Height + 35);
					break;
			}
			m_label.BringToFront();
			m_pointer.BringToFront();
			
			m_label.Text = LoadToolTipText(type);
			CommonSpace.instance.audioSound.Click();
            
            ShowEffect();
		}
	}
	
	public void Hide()
	{		
		// Repeated calls while fading out, or while already hidden, do nothing; the completion
		// callback hides the panel and clears m_isClosing.
		if(m_isClosing || !m_toolTip.IsVisible) return;
		m_isClosing = true;
		
		LeanTween.cancel(this.gameObject);
		// Cancelling the pointer tween also stops its pulse while the panel fades.
		LeanTween.cancel(m_pointer.gameObject);
		LeanTween.value(this.gameObject, Helper.DFUpdateOpacity, m_toolTip.Opacity, 0f, 0.3f).setOnUpdateParam(m_toolTip).setOnComplete((x)=>
		{
			m_toolTip.IsVisible = false;	
			m_isClosing = false;
		});
	}
}
