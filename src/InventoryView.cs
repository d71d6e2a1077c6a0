/*
 * Animates an inventory item flying from a start point to a target and moves the game controller's
 * state around that flight. Init records the points, sets the moving state (tutorial or normal)
 * and starts a LeanTween move whose duration and easing depend on the item. When the move ends,
 * the completion callback plays brush or bomb visuals and calls CloseAnimation, which sets the
 * moved state once and schedules this object's destruction. OnDestroy also destroys the separate
 * view object given through SetViewObject.
 */
using UnityEngine;

public class InventoryView : MonoBehaviour {
	public GameObject FireballTailPrefab;
	public GameObject FireballExplosionPrefab;
	public GameObject BrushEffectPrefab;

	
	/// <summary>
	/// HammerAnimation closes the view 0.17 + 0.7 = 0.87 s after Init, or at once if that time has
	/// already passed.
	/// </summary>
	private const float HAMMER_ANIM_DELAY = 0.17f;
	private const float HAMMER_ANIM_DURATION = 0.7f;
	/// <summary>
	/// Recolor items stop this far above the target; the brush effect is spawned lowered by the
	/// same amount, back at the true target.
	/// </summary>
	private const float BRUSH_DELTA_Y = 0.5f;
	
	private GameController m_gameController;
	private Vector3 m_startPoint;
	private Vector3 m_endPoint;
	private InventoryItem m_item;
	private bool m_isAnimating;
	private float m_startTime;
	/// <summary>
	/// Guards CloseAnimation so the state change and Destroy happen at most once, whichever path
	/// calls it first.
	/// </summary>
	private bool m_completed = false;
	private float m_endPointTime;
	private GameObject m_viewObject;

	/// <summary>
	/// The view object is assigned from outside, so it is destroyed here together with this
	/// component.
	/// </summary>
	void OnDestroy()
	{
		m_gameController	= null;
		
		if (m_viewObject != null) {
			Object.Destroy(m_viewObject);
			m_viewObject = null;
		}
	} 

	public void SetViewObject(GameObject view)
	{
		m_viewObject = view;
	}

	void BrushAnimation()
	{
		// On the frame where Time.time equals m_endPointTime, the brush trigger fires and closing
		// is scheduled 0.5 s later; every call bobs the item below the end point by up to 0.2
		// times the screen factor.
		if (Time.time == m_endPointTime) {
			GetComponentInChildren<Animator>().SetTrigger("brush");
			CloseAnimation(0.5f);
		}
		
		float deltaTime = Time.time - m_endPointTime;
		
		Vector3 pos = m_endPoint;
		float deltaY = -Mathf.Sin(deltaTime * 15)*0.2f*ScreenSettings.instance.factor;
		pos.y += deltaY;
		transform.position = pos;
	}

	void HammerAnimation()
	{
		CloseAnimation(Mathf.Max(m_startTime + HAMMER_ANIM_DELAY + HAMMER_ANIM_DURATION - Time.time, 0));
	}
	
	void CloseAnimation(float time)
	{
		if (m_completed) {
			return;
		}
		
		// Only advances from the matching moving state, so a state already changed by something
		// else is left alone.
		if (m_gameController.isTutorial) {
			if (m_gameController.state == GameState.TUTOR_INVENTORY_MOVING) {
				m_gameController.state = GameState.TUTOR_INVENTORY_MOVED;
			}
		} 
		else
		{
			if (m_gameController.state == GameState.INVENTORY_MOVING) {
				m_gameController.state = GameState.INVENTORY_MOVED;
			}
		}
				
		// The delay lets the last animation finish before removal; with 0 the object goes at the
		// end of the frame.
		Destroy(gameObject, time);
		
		m_completed = true;
	}

	public void Init(GameController gameController, InventoryItem item, Vector3 startPoint, Vector3 endPoint)
	{
		Helper.SetGameEffectLayer(gameObject);

		m_gameController = gameController;
		
		m_startPoint = startPoint;
		m_endPoint = endPoint;
		m_item = item;
		transform.position = startPoint;
		
		// Recolor looks for a "paint" child on m_viewObject, so SetViewObject must be called
		// before Init for recolor items.
		if (item.isRecolor) {
			m_endPoint.y += BRUSH_DELTA_Y;
			Recolor(item.colorType);
		}
		if (item.type == InventoryType.Lightning || item.type == InventoryType.Bomb) {
			// Look at to target
			transform.localRotation = Quaternion.FromToRotation(Vector3.up, m_endPoint-m_startPoint);
		}

		if (item.type == InventoryType.Bomb)
		{
			// Spins the first child 500 degrees per second about an axis perpendicular to the
			// travel direction and Vector3.back, looping without end.
			LeanTween.rotateAround(transform.GetChild(0).gameObject, Vector3.Cross(Vector3.back, m_endPoint-m_startPoint), 500, 1f).setLoopClamp().setLoopCount(-1);
			if (FireballTailPrefab != null) {
				GameObject effGo = Instantiate(FireballTailPrefab, transform.position, transform.rotation) as GameObject;
				Helper.SetGameEffectLayer(effGo);
				effGo.transform.parent = transform;
			}
		}
		
		// Set before the tween starts so the controller sees the moving state for the whole
		// flight.
		if (m_gameController.isTutorial) {
			m_gameController.state = GameState.TUTOR_INVENTORY_MOVING;
		} else {
			m_gameController.state = GameState.INVENTORY_MOVING;
		}
		// Reference time for HammerAnimation's remaining delay.
		m_startTime = Time.time;
		
		if (m_item.type == InventoryType.Hammer) {
			GetComponentInChildren<Animator>().SetTrigger("boom");
		}

		// Recolor items trigger the brush animation and sound, spawn a paint effect, and close 0.5
		// s later; all others close at once. Bombs also get an explosion at m_endPoint parented to
		// the controller's parent, so it stays after this object is gone and is removed after 3 s.
		LeanTween.move(gameObject, m_endPoint, GetMoveTime()).setOnComplete((o) => {
			if (m_item.isRecolor) {
				GetComponentInChildren<Animator>().SetTrigger("brush");
				CommonSpace.instance.audioSound.Brush();
				LeanTween.delayedCall(0.5f, (o2) => {
					CloseAnimation(0);
				});

				{
					if (BrushEffectPrefab != null) {
						Vector3 effPos = transform.position;
						effPos.y -= BRUSH_DELTA_Y;
						GameObject effGo = Instantiate(BrushEffectPrefab, effPos, BrushEffectPrefab.transform.rotation) as GameObject;
						effGo.transform.parent = transform.parent;
						Destroy(effGo, 3f);
					}
				}
			} else {
				CloseAnimation(0);
			}
			
			if (item.type == InventoryType.Bomb) {
				if (FireballExplosionPrefab != null) {
					GameObject effGo = Instantiate(FireballExplosionPrefab) as GameObject;
					effGo.transform.position = m_endPoint;
					Helper.SetGameEffectLayer(effGo);
					effGo.transform.parent = m_gameController.transform.parent;
					Destroy(effGo, 3f);
				}
			}
		}).setEase(GetMoveEaseType());
	}

	/// <summary>
	/// isRecolor overrides the per-type choice, so any recolor item uses easeOutExpo; types not
	/// listed move linearly.
	/// </summary>
	LeanTweenType GetMoveEaseType()
	{
		LeanTweenType type = LeanTweenType.linear;
		switch (m_item.type) {
		case InventoryType.Lightning:
			type = LeanTweenType.easeOutSine;
			break;
		case InventoryType.Bomb:
			type = LeanTweenType.easeOutSine;
			break;
		case InventoryType.Hammer:
			type = LeanTweenType.easeOutQuint;
			break;
		}
		
		if (m_item.isRecolor) {
			type = LeanTweenType.easeOutExpo;
		}
		
		return type;
	}
	
	/// <summary>
	/// Lightning 0.5 s, Bomb 0.9 s, Hammer 0.54 s, any recolor item 0.5 s, all other types 1 s.
	/// </summary>
	float GetMoveTime()
	{
		float time = 1;
		switch (m_item.type) {
		case InventoryType.Lightning:
			time = 0.5f;
			break;
		case InventoryType.Bomb:
			time = 0.9f;
			break;
		case InventoryType.Hammer:
			time = 0.54f;
			break;
		}
		
		if (m_item.isRecolor) {
			time = 0.5f;
		}
		
		return time;
	}
	
	void Recolor(int colorType)
	{
		m_viewObject.transform.FindChild("paint").gameObject.renderer.material.color = BallColors.ColorByType(colorType);
	}
}
