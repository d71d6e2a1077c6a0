/*
 * Shows a pointing arrow with expanding rings at a GUI position. ShowArrow cancels earlier tweens
 * on both sprites, places them, fades them in over 0.5 s and starts looping bob, scale and
 * ring-pulse tweens. HideArrow fades both out and then calls HideArrowInstantly, which hides the
 * sprites and cancels every remaining tween on them.
 */
using UnityEngine;

public class DFSpriteArrowDown : MonoBehaviour {

	private const string SpriteArrowDown = "SpriteArrowDown";
	private const string SpriteCircles = "SpriteCircles";

	private dfPanel m_panel;
	private dfSprite m_spriteArrowDown;
	private dfSprite m_spriteCircles;

	private int m_fadeInId;
	private int m_fadeInCirclesId;

	private Vector3 m_startScale;
	private Vector3 m_startScaleCircles;

    // Use this for initialization
	void Start () {
		m_panel = GetComponent<dfPanel>();
		
		m_spriteArrowDown = m_panel.Find<dfSprite>(SpriteArrowDown);
		m_spriteArrowDown.IsVisible = false;
		m_spriteCircles = m_panel.Find<dfSprite>(SpriteCircles);
		m_spriteCircles.IsVisible = false;
		
		m_startScale = m_spriteArrowDown.transform.localScale;
		// The rings start at half their authored scale; the pulse grows them to 4x that, which is
		// twice the authored size.
		m_startScaleCircles = m_spriteCircles.transform.localScale * 0.5f;
	}

	public void ShowArrow(Vector2 viewport){
		Vector2 screenSize = m_panel.GUIManager.GetScreenSize();
		// Converts a 0..1 viewport point to GUI pixels with y flipped: on an 800x600 screen,
		// viewport (0.25, 0.75) gives (200, 150), truncated to whole pixels.
		Vector2 pos = new Vector2((int)(screenSize.x * viewport.x), (int)(screenSize.y * (1.0f - viewport.y)));
		
		ShowArrow(pos, true);
	}
	
	/// <summary>
	/// The bool only selects this overload and is not read.
	/// </summary>
	public void ShowArrow(Vector2 pos, bool dummy){

		m_spriteCircles.BringToFront ();
		m_spriteArrowDown.BringToFront ();

		LeanTween.cancel(m_spriteCircles.gameObject);
		LeanTween.cancel(m_spriteArrowDown.gameObject);
		
		m_spriteCircles.Opacity = 0.0f;
		m_spriteArrowDown.Opacity = 0.0f;
		
		// The rings are centred on pos by subtracting half their size, while the arrow's top-left
		// corner sits at pos.
		m_spriteCircles.RelativePosition = pos - (m_spriteCircles.Size * 0.5f);
		m_spriteArrowDown.RelativePosition = pos;

		// The fade-in tween ids are kept so HideArrow can cancel just these fades and leave the
		// looping tweens running until the fade-out completes.
		m_fadeInId = LeanTween.value (m_spriteArrowDown.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.5f).setOnUpdateParam (m_spriteArrowDown).id;
		m_fadeInCirclesId = LeanTween.value (m_spriteCircles.gameObject, Helper.DFUpdateOpacity, 0.0f, 1.0f, 0.5f).setOnUpdateParam (m_spriteCircles).id;

		Vector2 offset = pos;
		float time = 0.7f;
		
		// The arrow bobs back and forth between pos and a point 10% of its width to the left and
		// 15% of its height higher, every 0.7 s each way.
		offset.x -= m_spriteArrowDown.Width * 0.1f;
		offset.y -= m_spriteArrowDown.Height * 0.15f;
		
		
		//animate arrow
		 LeanTween.value (m_spriteArrowDown.gameObject, AnimateArrow, pos, offset, time)
			.setEase (LeanTweenType.easeInOutSine)
			.setLoopPingPong ();
		
		//scale arrow
		m_spriteArrowDown.transform.localScale = m_startScale;
		LeanTween.scale(m_spriteArrowDown.gameObject, m_startScale * 1.3f, time).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
		
		//show arrow
		m_spriteArrowDown.Show();
		
		//animate and show circles
		time *= 2.0f;
		
		m_spriteCircles.transform.localScale = m_startScaleCircles;

		// Over 1.4 s the rings scale up while fading from 1 to 0, then the clamp loop restarts
		// both from the start.
		LeanTween.scale(m_spriteCircles.gameObject, m_startScaleCircles * 4.0f, time).setEase(LeanTweenType.easeOutSine).setLoopClamp();
		LeanTween.value (m_spriteCircles.gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, time).setOnUpdateParam (m_spriteCircles).setEase(LeanTweenType.easeInSine).setLoopClamp();
		
		m_spriteCircles.Show ();
	}
	
	public void HideArrowInstantly (){
		m_spriteArrowDown.Hide();
		m_spriteCircles.Hide();

		LeanTween.cancel(m_spriteArrowDown.gameObject);
		LeanTween.cancel(m_spriteCircles.gameObject);
	}
	
	public void HideArrow (){
		
		if (m_spriteArrowDown.IsVisible){
			// If a sprite is still fading in, that fade is stopped before its 0.5 s fade-out
			// begins; completion calls HideArrowInstantly for both sprites.
			LeanTween.cancel(m_spriteArrowDown.gameObject, m_fadeInId);
			LeanTween.value (m_spriteArrowDown.gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, 0.5f).setOnUpdateParam (m_spriteArrowDown).setOnComplete (HideArrowInstantly);
		}
		if (m_spriteCircles.IsVisible){
			LeanTween.cancel(m_spriteCircles.gameObject, m_fadeInCirclesId);
			LeanTween.value (m_spriteCircles.gameObject, Helper.DFUpdateOpacity, 1.0f, 0.0f, 0.5f).setOnUpdateParam (m_spriteCircles).setOnComplete (HideArrowInstantly);
		}
	}

    private void AnimateArrow (Vector3 value)
    {
        m_spriteArrowDown.RelativePosition = value;
    }

}
