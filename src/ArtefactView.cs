/*
 * Shows one artefact or monster piece on the board, extending BallView with type-specific look and
 * motion. Each SetModel call rebuilds the piece's visual state from its ArtefactModel. Depending
 * on the type, it sets scale by age, sets rotation from the direction, tweens toward the model's
 * cell and fires Animator triggers. Coloring sends the model's color types to named child
 * renderers of the view object. Deletion first flies a health text once, then either spins and
 * flings a monster away or runs the plain artefact removal. AnimateEat sets m_isEating, and the
 * end of SetModel clears it.
 */
using UnityEngine;

// Represents a artefact (or a monster) on the board.
public class ArtefactView : BallView
{
	/// <summary>
	/// Optional prefabs spawned when a monster is killed; a null prefab just skips that effect.
	/// </summary>
	public GameObject monsterKillSwordPrefab;
	public GameObject monsterKillEffectPrefab;
	/// <summary>
	/// Template for the floating health-point text; when null, no text is shown.
	/// </summary>
	public GUIText flyingTextPrefab;

	/// <summary>
	/// Set by the first EffectDelete that has a model, so the health text flies only once even if
	/// deletion is requested again.
	/// </summary>
	protected bool m_deleteHandled;

	/// <summary>
	/// Target rotations computed in SetModel; m_endBackRotation is used only for the python tail.
	/// </summary>
	protected Quaternion m_endRotation;
	protected Quaternion m_endBackRotation;

	/// <summary>
	/// Cell position the piece tweens to, with z copied from the current position so a move never
	/// changes depth.
	/// </summary>
	protected Vector3 m_endPoint;

	protected GameObject m_tail;

	/// <summary>
	/// Only SetHead sets this, and only ever to true; it is exposed through isHead.
	/// </summary>
	protected bool m_isHead;
	/// <summary>
	/// Set by AnimateEat and cleared at the end of SetModel; while set, a self-moving digger keeps
	/// its eat animation instead of getting the move trigger.
	/// </summary>
	protected bool m_isEating;

	protected override void EffectSelected()
	{
		// Immovable artefacts get no selection effect.
		if (!m_model.movable)
			return;

		base.EffectSelected();
	}

	protected override void Start()
	{
		base.Start( );
	}

	protected override void OnDestroy()
	{
		// Try to remove locally allocated material.
		if ((m_viewObject != null) && (m_viewObject.renderer != null))
		{
			// Reading renderer.material returns this renderer's own material instance, and it is
			// destroyed before the base cleanup runs.
			DestroyImmediate(m_viewObject.renderer.material);
		}
		else if (renderer != null)
		{
			DestroyImmediate(renderer.material);
		}

		// Execute base OnDestroy to work with m_baseShader.
		base.OnDestroy();
	}

	protected override void SaveBaseShader()
	{
		// For Ball2 and Mutable the shader comes from one named child, not the root; if that child
		// is missing, m_baseShader is left as it was.
		if (m_model == null)
			return;

		ArtefactType type = (m_model as ArtefactModel).type;

		if ((type == ArtefactType.Ball2) ||
		    (type == ArtefactType.Mutable))
		{
			string name;
			if (type == ArtefactType.Ball2)
				name = "ball_part_01"; // "ball_part_02" has a border.
			else
				name = "ball_outer";

			Transform t = m_viewObject.transform.FindChild(name);
			if (t != null)
			{
				m_baseShader = t.renderer.material.shader;
			}
		}
		else
		{
			base.SaveBaseShader();
		}
	}

	public override void SetModel(BallModel model)
	{
		// Runs on every model update. After all type branches it clears m_isEating and the model's
		// isSelfMoving flag, so each self move is tweened only once.
		base.SetModel(model);
		ArtefactModel a = m_model as ArtefactModel;

		// A negative nextColorType means there is no next color to show.
		if (a.nextColorType >= 0)
			SetNextColor();

		// Monsters and ball-like artefacts use the move effect on appearing; the python branch
		// turns it off again.
		m_effectAppearMove = (a.isMonster || a.isLikeBall);

		// Pearl.
		if (a.type == ArtefactType.Pearl)
		{
			float scale = 0;

			// Age 0 and age 1 give fixed scales; other ages leave scale at 0, so nothing changes.
			// If the current scale is larger than the target, it is snapped down at once.
			switch (a.age)
			{
			case 0:
				scale = SELECTED_CYCLE_PAUSE;
				break;
			case 1:
				scale = 0.6f;
				break;
			}

			if (scale > 0)
			{
				m_localScale = new Vector3(scale, scale, scale);
				if (transform.localScale.x > m_localScale.x)
					transform.localScale = m_localScale;

				m_updateScale = true;
			}
		}
		// Ice.
		else if (a.type == ArtefactType.Ice)
		{
			float scale = 0;

			// Age 0 keeps the current scale; ages 1 and 2 set 0.7 and 0.5. Unlike the pearl
			// branch, the scale is snapped up when the current one is smaller.
			switch (a.age)
			{
			case 0:
				break;
			case 1:
				scale = 0.7f;
				break;
			case 2:
				scale = 0.5f;
				break;
			}

			if (scale > 0)
			{
				m_localScale = new Vector3(scale, scale, scale);
				if (transform.localScale.x < m_localScale.x)
					transform.localScale = m_localScale;

				m_updateScale = true;
			}
		}
		// Directed artefacts.
		else if ((a.type == ArtefactType.ColorFrog) ||
		         (a.type == ArtefactType.Turtle) ||
		         (a.type == ArtefactType.Penguin) ||
		         (a.type == ArtefactType.Lizard) ||
		         (a.type == ArtefactType.ColorLizard) ||
		         (a.type == ArtefactType.MovingStone))
		{
			// Direction maps to a z angle: Top 0, Right 90, Bottom 180, Left 270.
			float angle = 0;
			switch (a.dir)
			{
			case Direction.Top:
				angle = 0;
				break;
			case Direction.Right:
				angle = 90;
				break;
			case Direction.Bottom:
				angle = 180;
				break;
			case Direction.Left:
				angle = 270;
				break;
			}
			if ((a.type == ArtefactType.Lizard) || (a.type == ArtefactType.ColorLizard))
			{
				// Lizards are offset by 270 and wrapped below 360: Right gives 90 + 270 = 360,
				// which becomes 0.
				angle += 270;
				if (angle >= 360)
					angle -= 360;
			}
			else if (a.type == ArtefactType.MovingStone)
			{
				angle = 180; // Must WORK properly for bottom dir. For other dirs we can use boot.rotation.
				if (angle >= 360)
					angle -= 360;
			}

			// View rotation.
			Quaternion e = m_viewObject.transform.rotation;
			Vector3 ev = e.eulerAngles;
			ev.z = angle;
			e.eulerAngles = ev;
			// Only the z Euler angle is replaced, so any x or y tilt of the view is kept.
			m_endRotation = e;

			// Guard.
			if (m_boardBalls == null)
			{
				// With no board, the rotation is applied at once without a tween.
				m_viewObject.transform.rotation = m_endRotation;
			}
			else
			{
				// Path.
				m_endPoint = m_boardBalls.boardCells.GetPosition(a.row, a.col);
				m_endPoint.z = transform.position.z;

				float delay = 0;

				// Move.
				if (a.isSelfMoving)
				{
					// Any running tween on the piece is cancelled first. A move starts only if the
					// squared distance exceeds 0.1, which is about 0.32 units of real distance.
					LeanTween.cancel( gameObject );
					if (Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
					{
						// When a move runs, the turn is delayed by the move's 1 s, so the piece
						// turns after it arrives.
						delay = 1.0f;
						LeanTween.move(gameObject, m_endPoint, delay).setEase(LeanTweenType.easeInQuad);
					}

					// Move.
					AnimatorMove();
				}

				// Rotate.
				if (Quaternion.Angle(m_viewObject.transform.rotation, m_endRotation) > 10)
				{
					// Differences of 10 degrees or less are not tweened.
					LeanTween.rotateZ(m_viewObject, angle, 1.0f).setDelay(delay).setEase(LeanTweenType.easeInQuad);
					AnimatorMove();
				}
			}
		}
		else if ((a.type == ArtefactType.Digger) ||
		         (a.type == ArtefactType.ColorDigger) ||
		         (a.type == ArtefactType.Piranha) ||
		         (a.type == ArtefactType.ColorPiranha) ||
		         (a.type == ArtefactType.WhiteDigger))
		{
			// Guard.
			if (m_boardBalls == null)
			{
				AnimatorIdle();
			}
			else
			{
				// Path.
				m_endPoint = m_boardBalls.boardCells.GetPosition(a.row, a.col);
				m_endPoint.z = transform.position.z;

				float delay = 0;

				// Move.
				if (a.isSelfMoving)
				{
					LeanTween.cancel( gameObject );
					if (Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
					{
						delay = 1.0f;
						LeanTween.move(gameObject, m_endPoint, delay).setEase(LeanTweenType.easeInQuad);
					}
					// A digger that has just eaten keeps its eat animation instead of switching to
					// move.
					if (!m_isEating)
						AnimatorMove();
				}
				else
				{
					AnimatorIdle();
				}
			}
		}
		// Dragon.
		else if ((a.type == ArtefactType.Dragon) ||
		         (a.type == ArtefactType.ColorDragon) ||
		         (a.type == ArtefactType.WhiteDragon))
		{
			// Scale.
			float scale = 1.0f;
			// Age 1 enlarges the dragon to 1.4; every other age keeps 1.0.
			switch (a.age)
			{
				case 0:
					break;
				case 1:
					scale = 1.4f;
					break;
			}
			if (scale > 0)
			{
				m_localScale = new Vector3(scale, scale, scale);
				m_updateScale = true;
			}

			// View rotation.
			float angle = 0;
			// Dragons turn about y: Left mirrors them with 180, and any other direction leaves 0.
			switch (a.dir)
			{
				case Direction.Left:
					angle = 180;
					break;
				case Direction.Right:
					break;
			}
			Quaternion e = m_viewObject.transform.rotation;
			Vector3 ev = e.eulerAngles;
			ev.y = angle;
			e.eulerAngles = ev;
			m_endRotation = e;

			// Guard.
			if ((m_boardBalls == null) || (a.age != 0))
			{
				// Dragons not on a board, or not of age 0, snap to the rotation; only an age-0
				// dragon on the board turns, after a 1 s delay.
				m_viewObject.transform.rotation = m_endRotation;
			}
			else
			{
				// Rotation.
				float delay = 1.0f;
				if (Quaternion.Angle(m_viewObject.transform.rotation, m_endRotation) > 10)
				{
					LeanTween.rotateY(m_viewObject, angle, 1.0f).setDelay(delay).setEase(LeanTweenType.easeInQuad);
				}
			}
		}
		// Horse.
		else if ((a.type == ArtefactType.Horse) ||
		         (a.type == ArtefactType.ColorHorse))
		{
			// Guard.
			if (m_boardBalls != null)
			{
				// Path.
				m_endPoint = m_boardBalls.boardCells.GetPosition(a.row, a.col);
				// Horses only move; this branch never touches their rotation or animator.
				m_endPoint.z = transform.position.z;

				float delay = 0;

				// Move.
				if (a.isSelfMoving)
				{
					LeanTween.cancel( gameObject );
					if (Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
					{
						delay = 1.0f;
						LeanTween.move(gameObject, m_endPoint, delay).setEase(LeanTweenType.easeInQuad);
					}
				}
			}
		}
		// Python.
		else if (a.isPython)
		{
			m_effectAppearMove = false;

			// The python view needs a child named tail.
			m_tail = m_viewObject.transform.FindChild("tail").gameObject;

			// Head and tail use different tables: Right is 0 for the head but 180 for the tail,
			// Left the other way round, and Top and Bottom agree. Any other direction keeps 180.
			float angle = 180;
			float backAngle = 180;
			switch (a.dir)
			{
				case Direction.Top:
					angle = 270;
					break;
				case Direction.Right:
					angle = 0;
					break;
				case Direction.Bottom:
					angle = 90;
					break;
				case Direction.Left:
					angle = 180;
					break;
			}
			switch (a.backDir)
			{
				case Direction.Top:
					backAngle = 270;
					break;
				case Direction.Right:
					backAngle = 180;
					break;
				case Direction.Bottom:
					backAngle = 90;
					break;
				case Direction.Left:
					backAngle = 0;
					break;
			}
			Quaternion e = m_viewObject.transform.rotation;
			Vector3 ev = e.eulerAngles;
			ev.z = angle;
			e.eulerAngles = ev;
			m_endRotation = e;

			// Tail.
			e = m_tail.transform.rotation;
			ev = e.eulerAngles;
			ev.z = backAngle;
			e.eulerAngles = ev;
			m_endBackRotation = e;

			// Guard.
			if (m_boardBalls == null)
			{
				m_viewObject.transform.rotation = m_endRotation;
				m_tail.transform.rotation = m_endBackRotation;
			}
			else
			{
				// Path.
				m_endPoint = m_boardBalls.boardCells.GetPosition(a.row, a.col);
				m_endPoint.z = transform.position.z;

				float delayHead = 0.0f;

				// Move.
				LeanTween.cancel( gameObject );
				// Unlike the other movers, a python moves whenever it is far enough away, whether
				// or not isSelfMoving is set.
				if (Vector3.SqrMagnitude(m_endPoint - transform.position) > 0.1f)
				{
					delayHead = 1.0f;
					LeanTween.move(gameObject, m_endPoint, delayHead).setEase(LeanTweenType.easeInQuad);
				}

				// Only the head waits for its move to finish before turning; body segments turn at
				// once.
				if ((m_boardBalls == null) || (m_model == null) || (!m_boardBalls.pythons.IsHead(m_model as ArtefactModel)))
				{
					delayHead = 0; // No delay for body (does not move)!
				}

				// Rotate head.
				if (Quaternion.Angle(m_viewObject.transform.rotation, m_endRotation) > 10)
				{
					LeanTween.rotateZ(m_viewObject, angle, 1.0f).setDelay(delayHead).setEase(LeanTweenType.easeInQuad);
				}

				if (delayHead > 0.0f)
				{
					// Rotate tail with head delay.
					LeanTween.rotateZ(m_tail, backAngle, 1.0f).setDelay(0).setEase(LeanTweenType.easeInQuad);
				}
				// Rotate tail.
				LeanTween.rotateZ(m_tail, backAngle, 1.0f).setDelay(delayHead).setEase(LeanTweenType.easeInQuad);
			}
		}
		m_isEating = false;
		a.isSelfMoving = false;
	}

	protected override void SetColor()
	{
		// Each colored type paints one or two named children; DoubleBall is the only type that
		// uses colorType2 here, and unlisted types fall back to SetColorSimple.
		ArtefactType a = (m_model as ArtefactModel).type;
		
		if (a == ArtefactType.ColorMonster1)
		{
			SetChildColor("monster_colored_body", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.Brush)
		{
			SetChildColor("Paint", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.Ball2)
		{
			SetChildColor("ball_part_02", (m_model as BallModel).colorType); // Border has same color!
		}
		else if (a == ArtefactType.Mutable)
		{
			SetChildColor("ball_outer", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.TweenBall)
		{
			SetChildColor("BallTest1", (m_model as BallModel).colorType);
			SetChildColor("BallTest2", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.DoubleBall)
		{
			SetChildColor("BallTest1", (m_model as BallModel).colorType);
			SetChildColor("BallTest2", (m_model as BallModel).colorType2);
		}
		else if ((a == ArtefactType.ColorDigger)||
		         (a == ArtefactType.ColorPiranha))
		{
			SetChildColor("digger_col_body", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.ColorFrog)
		{
			SetChildColor("Jellyfish_Colored", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.ColorPython)
		{
			SetColorSimple();
			SetChildColor("tail", (m_model as BallModel).colorType);
		}
		else if (a == ArtefactType.Pearl)
		{
			// Show color only for the first pear. For the second we've already shown color.
			if (m_model.IsShowColor())
				SetColorSimple();
		}
		else
		{
			SetColorSimple();
		}
	}

	protected override void SetColor2()
	{
		// Only Ball2 shows a second color, on its inner part.
		ArtefactType a = (m_model as ArtefactModel).type;
		
		if (a == ArtefactType.Ball2)
		{
			SetChildColor("ball_part_01", (m_model as BallModel).colorType2);
		}
	}

	protected void SetNextColor()
	{
		ArtefactType a = (m_model as ArtefactModel).type;
		
		// A Mutable's inner part previews the color it will change to.
		if (a == ArtefactType.Mutable)
		{
			SetChildColor("ball_inner", (m_model as ArtefactModel).nextColorType);
		}
	}

	protected void SetChildColor(string childName, int colorType)
	{
		// The named child must exist and have a renderer, and colorType must be a valid BallColors
		// index.
		Transform body = m_viewObject.transform.FindChild(childName);
		body.renderer.material.color = BallColors.ColorByType(colorType);
	}

	protected override void SetShader(Shader shader)
	{
		base.SetShader(shader);

		ArtefactModel model = m_model as ArtefactModel;
		// A deleted piece has no model left; only the base view is changed.
		if (model == null)
			return;
		ArtefactType a = model.type;

		// For these multi-part types the shader is also set on every active renderer under the
		// view object.
		if ((a == ArtefactType.Brush) ||
			(a == ArtefactType.Ball2) ||
		    (a == ArtefactType.Mutable))
		{
			Renderer[] renderers = m_viewObject.transform.GetComponentsInChildren<Renderer>();
			
			foreach (Renderer r in renderers)
			{
				r.material.shader = shader;
			}
		}
	}

	protected override void SetAlpha(float alpha)
	{
		base.SetAlpha(alpha);

		ArtefactModel model = m_model as ArtefactModel;
		if (model == null)
			return;
		ArtefactType a = model.type;

		// Each child renderer keeps its RGB values and gets only the new alpha.
		if ((a == ArtefactType.Brush) ||
        	(a == ArtefactType.Ball2) ||
            (a == ArtefactType.Mutable))
		{
			Renderer[] renderers = m_viewObject.transform.GetComponentsInChildren<Renderer>();
			
			foreach (Renderer r in renderers)
			{
				Color c = r.material.color;
				c.a = alpha;
				r.material.color = c;
			}
		}
	}

	public override void OnModelPositionChanged(int newRow, int newCol)
	{
		// Monsters skip the base reaction to position changes.
		if (!(m_model as ArtefactModel).isMonster)
			base.OnModelPositionChanged(newRow, newCol);
	}

	protected override void DestroyThis()
	{
		// Removes the whole game object, including its children.
		Destroy(gameObject);
	}

	protected override void EffectDelete()
	{
		ArtefactModel model = m_model as ArtefactModel;
		if ((model != null) && !m_deleteHandled)
		{
			m_deleteHandled = true;

			int health = model.healthPoints;
			if (health != 0)
			{
				// A positive value gets a leading plus and a green color, so 5 shows as "+5"; -3
				// shows as "-3" in dark red, and 0 shows nothing.
				string text = ((health > 0) ? "+" : string.Empty) + health;
				FlyText(text, (health > 0));
			}
		}
		// Only monsters that do not turn into something else on delete get the kill effect; every
		// other case, including a null model, takes the artefact path.
		if ((model != null) && model.isMonster && !model.turnsOnDelete)
			EffectDeleteMonster();
		else
			EffectDeleteArtefact();
	}

	protected void EffectDeleteArtefact()
	{
		// The kill trigger fires only while m_deleteTime is still negative, and then the base
		// deletion runs.
		if (m_deleteTime < 0)
			AnimatorKill();

		base.EffectDelete();
	}

	protected void EffectDeleteMonster()
	{
		// Setting m_deleteTime to 0 blocks a second run. After 0.7 s the piece spins 1080 degrees
		// (three turns) in 1 s while it flies along a path to GetEndPosition, then destroys
		// itself. Any fly particle is detached first so it can fade over 3 s.
		if (m_deleteTime < 0)
		{
			TryEmitParticles();

			LeanTween.cancel( gameObject );

			deleteTime = 1.0f;

			m_deleteTime = 0;
			AnimatorKill();

			float initDelay = 0.7f;
			float time_ = deleteTime;

			LeanTween.rotateAround(gameObject, Vector3.forward, 1080, 1.0f).setDelay(initDelay);
			LeanTween.move(gameObject, MakePath(transform.position, GetEndPosition(), 0.8f, 0.2f, 0.8f, 0.2f), time_).setDelay(initDelay).setEase(LeanTweenType.linear).setOnComplete( (object x) =>
			{
				if (m_effectFly != null)
				{
					m_effectFly.transform.parent = null;
					m_effectFly.particleEmitter.emit = false;
					Destroy(m_effectFly, 3.0f);
				}
				Destroy(gameObject);
			} );

			// Particles are emitted 0.15 s after the flight starts.
			Invoke("EmitEffectParticles", initDelay + 0.15f);

			if (!m_hammer && !m_lightning && !m_bomb)
			{
				// Bonuses do not show effects!
				MonsterKillSwordEffect();
				MonsterKillEffect();
			}
		}
	}

	private void MonsterKillSwordEffect()
	{
		if (monsterKillSwordPrefab != null)
		{
			// The sword spawns at the piece beside it in the hierarchy, is pushed 1 unit along its
			// local z, and is removed after 1 s.
			GameObject obj = Instantiate(monsterKillSwordPrefab, transform.position, monsterKillSwordPrefab.transform.rotation) as GameObject;
			obj.transform.parent = transform.parent;
			obj.transform.Translate(0, 0, 1);
			Destroy(obj, 1.0f);
		}
	}

	private void MonsterKillEffect()
	{
		if (monsterKillEffectPrefab != null)
		{
			// The kill effect is parented beside the piece and removed after 2 s.
			GameObject obj = Instantiate(monsterKillEffectPrefab, transform.position, monsterKillEffectPrefab.transform.rotation) as GameObject;
      		obj.transform.parent = transform.parent;
      		Destroy(obj, 2.0f);
		}
	}

	protected void FlyText(string text, bool isGood)
	{
		if (flyingTextPrefab != null)
		{
			GUIText t = Instantiate(flyingTextPrefab) as GUIText;
			// Pixel coordinates are divided by the screen size to get the 0..1 coordinates GUIText
			// uses; for example, x of 480 on a 960-wide screen gives 0.5.
			Vector3 v = Camera.main.WorldToScreenPoint(transform.position);
			v.x /= Screen.width;
			v.y /= Screen.height;
			t.transform.position = v; // transform

			t.text = text;
			t.color = isGood ? new Color(0f, 0.25f, 0f) : new Color(0.5f, 0f, 0f);
			// The base size of 40 is scaled by the screen factor. The text fades from 1 to 0 while
			// moving to the GUI point over 1.6 s, and it is destroyed after 2 s.
			t.fontSize = (int)(40 * ScreenSettings.instance.factor);
			t.fontStyle = FontStyle.Normal;

			Vector3 vv = m_gameController.GetGUIPoint(true, 0f);
			LeanTween.value(t.gameObject, UpdateGUITextAlpha, 1.0f, 0.0f, 1.6f).setOnUpdateParam(t);
			LeanTween.move(t.gameObject, vv, 1.6f);

			Destroy(t.gameObject, 2.0f);
		}
	}

	private void UpdateGUITextAlpha(float value, object obj)
	{
		// Called by the value tween with the GUIText as its parameter; only alpha changes.
		GUIText t = obj as GUIText;
		if (t != null)
		{
			Color c = t.color;
			t.color = new Color(c.r, c.g, c.b, value);
		}
	}

	protected override Color FindParticleColor()
	{
		// Chosen by oldType, not type; unlisted types use the base color.
		switch ((m_model as ArtefactModel).oldType)
		{
		case ArtefactType.Monster1: return Color.green;
		case ArtefactType.Monster2: return Color.red;
		case ArtefactType.Health:   return Color.red;
		case ArtefactType.Skull:    return Color.black;
		case ArtefactType.Ice:      return Color.white;
		default: return base.FindParticleColor();
		}
	}

	public void AnimateEat()
	{
		// Types without an eat trigger get a scale tween to 1 instead; m_isEating stays set until
		// the next SetModel.
		if (!AnimatorEat())
			LeanTween.scale(gameObject, Vector3.one * 1.0f, 0.5f).setDelay(0.1f).setEase(LeanTweenType.easeOutBack);
		m_isEating = true;
	}

	private Animator animator {
		get {
			// Looked up on every access, so the view object must carry an Animator.
			return m_viewObject.GetComponent<Animator> ();
		}
	}

	private bool AnimatorIdle()
	{
		// Only diggers and piranhas facing Left or Right get a trigger; the result tells whether
		// one fired.
		bool b = false;
		
		ArtefactModel model = m_model as ArtefactModel;
		if (model != null)
		{
			if ((model.type == ArtefactType.Digger) || (model.type == ArtefactType.ColorDigger) || (model.type == ArtefactType.Piranha) || (model.type == ArtefactType.ColorPiranha) || (model.type == ArtefactType.WhiteDigger))
			{
				if (model.dir == Direction.Left)
				{
					StartAnimation(AnimatorId.instance.left);
					b = true;
				}
				else if (model.dir == Direction.Right)
				{
					StartAnimation(AnimatorId.instance.right);
					b = true;
				}
			}
		}
		
		return b;
	}
	
	private bool AnimatorMove()
	{
		// Fires the move trigger for diggers, piranhas, frogs, turtles and penguins; other types,
		// such as lizards, return false.
		bool b = false;
		
		ArtefactModel model = m_model as ArtefactModel;
		if (model != null)
		{
			if ((model.type == ArtefactType.Digger) || (model.type == ArtefactType.ColorDigger) || (model.type == ArtefactType.Piranha) || (model.type == ArtefactType.ColorPiranha) || (model.type == ArtefactType.WhiteDigger))
			{
				StartAnimation(AnimatorId.instance.move);
				b = true;
			}
			else if ((model.type == ArtefactType.ColorFrog) || (model.type == ArtefactType.Turtle) || (model.type == ArtefactType.Penguin))
			{
				StartAnimation(AnimatorId.instance.move);
				b = true;
			}
		}
		
		return b;
	}
	
	private bool AnimatorEat()
	{
		// Only diggers and piranhas have an eat trigger.
		bool b = false;
		
		ArtefactModel model = m_model as ArtefactModel;
		if (model != null)
		{
			if ((model.type == ArtefactType.Digger) || (model.type == ArtefactType.ColorDigger) || (model.type == ArtefactType.Piranha) || (model.type == ArtefactType.ColorPiranha) || (model.type == ArtefactType.WhiteDigger))
			{
				StartAnimation(AnimatorId.instance.eat);
				b = true;
			}
		}
		
		return b;
	}
	
	private bool AnimatorKill()
	{
		// Covers the same types as AnimatorMove.
		bool b = false;
		
		ArtefactModel model = m_model as ArtefactModel;
		if (model != null)
		{
			if ((model.type == ArtefactType.Digger) || (model.type == ArtefactType.ColorDigger) || (model.type == ArtefactType.Piranha) || (model.type == ArtefactType.ColorPiranha) || (model.type == ArtefactType.WhiteDigger))
			{
				StartAnimation(AnimatorId.instance.kill);
				b = true;
			}
			else if ((model.type == ArtefactType.ColorFrog) || (model.type == ArtefactType.Turtle) || (model.type == ArtefactType.Penguin))
			{
				StartAnimation(AnimatorId.instance.kill);
				b = true;
			}
		}
		
		return b;
	}
	
	void StartAnimation(int animId)
	{
		// Trigger ids come from the shared AnimatorId instance.
		animator.SetTrigger(animId);
	}

	public bool isHead
	{
		get
		{
			return m_isHead;
		}
	}

	public void SetHead()
	{
		m_isHead = true;
	}
}
