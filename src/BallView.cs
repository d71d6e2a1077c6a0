/*
 * Drives the on-screen behaviour of one board ball: its entrance flight and grow-in, the selection
 * pulse, invisibility fading, waypoint movement, swaps and teleports, and the different removal
 * animations before the object is destroyed. Each frame Update picks which effect runs from timers
 * that are -1 when idle and from the bound BallModel's flags. A pooled static view object is shown
 * by default and swapped for a pooled animated one while an idle or tap clip plays. A static
 * counter caps how many of these animated views are out across all balls at once. Board cells are
 * told when the ball arrives or leaves, and finishing a move sets the game controller's state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BallView : MonoBehaviour 
{
	/// <summary>
	/// Depth offset during the entrance flight: the target is moved by this much along -z and the
	/// ball is translated back by it on arrival.
	/// </summary>
	public const float START_OFFSET_Z = 3.0f;
	
	public float appearTime = 0.5f;
	/// <summary>
	/// Angular speed of the selection pulse: sin(t * 5) repeats about every 1.26 s of selection
	/// time.
	/// </summary>
	public const float PULSE_SPEED = 5.0f;
	public const float SELECTED_CYCLE_PAUSE = 0.3f;
	protected float speed = 20.0f;
	protected float deleteTime = 0.5f;
	public float changePositionTime = 1.0f;
	
	public const float MIN_ANIMATION_WAIT_SEC = 2.0f; 
	public const float MAX_ANIMATION_WAIT_SEC = 40.0f; 
	public const int MAX_ANIMATIONS_ON_BOARD = 5; 
	/// <summary>
	/// Zero, so on small-memory devices PlayAnimation never starts an idle clip.
	/// </summary>
	public const int MAX_ANIMATIONS_ON_BOARD_SMALL_SIZE = 0; 
	
	/// <summary>
	/// Time.time at which the next idle clip may start; DestroyThis sets it to Single.MaxValue so
	/// no further clip starts.
	/// </summary>
	protected float m_nextAnimationTime;
	
	public ParticleSystem hammerParticleSystemPrefab;
	public ParticleSystem bombParticleSystemPrefab;
	public ParticleSystem fireParticleSystemPrefab;
	public GameObject teleportPrefab;
	public GameObject swapPrefab;
	public GameObject oneUnitDeletedPrefab;
	public GameObject effectAppearPrefab;
	/// <summary>
	/// Lazily created child emitter used for effect flights; see GetEffectFly.
	/// </summary>
	protected GameObject m_effectFly;
	
	protected bool m_effectAppearMove = true;
	public bool effectAppearMove {
		get { return m_effectAppearMove; }
		set { m_effectAppearMove = value; }
	}
	
	public ParticleSystem tailParticleSystemPrefab;
	protected ParticleSystem m_tailParticleSystem;
	
	protected BallModel m_model;
	/// <summary>
	/// Seconds into the grow-in; -1 once it is done, so Update stops calling EffectAppear.
	/// </summary>
	protected float m_startTime;
	/// <summary>
	/// Pulse phase while selected, -1 when not selected; Update calls EffectSelected only when it
	/// is 0 or more.
	/// </summary>
	protected float m_selectTime;
	protected float m_invisibleTime;
	/// <summary>
	/// Seconds into the removal shrink; -1 until the removal effect starts, which makes the start
	/// branches run once.
	/// </summary>
	protected float m_deleteTime;
	protected Vector3 m_localScale;
	protected float m_localZ;
	protected Quaternion m_localRotation;
	
	protected Shader m_baseShader;
	protected GameController m_gameController;
	protected BoardBalls m_boardBalls;
	protected IList<Vector3> m_waypoints;
	protected Vector3 m_waypoint;
	protected bool m_mouseHover;
	
	protected bool m_hammer;
	protected bool m_bomb;
	protected bool m_lightning;
	
	protected bool m_isAppear;
	protected bool m_updateScale;
	protected bool m_isDeleted;
	
	protected float m_rotationSpeed;
	protected bool m_rotationAccelerated;

	protected GameObject m_viewObject;
	protected GameObject m_viewObjectStatic;
	protected bool m_isDwellerView;
	protected bool m_isWarriorView;
	
	private IList<string> m_animationNames;
	/// <summary>
	/// Shared by every BallView: the number of animated views now out of the pool.
	/// </summary>
	private static int s_animationCount; 
	private string m_selectAnimationName;
	private float m_selectAnimationFactor;
	private bool m_isCycle;
	/// <summary>
	/// Time.time before which the pulse is frozen; also the reference for the 0.1 s test in
	/// EffectSelected.
	/// </summary>
	private float m_selectedCycleTime;
	
	private int maxAnimationsOnBoard
	{		
		get { return CommonSpace.instance.isSmallMemory ? MAX_ANIMATIONS_ON_BOARD_SMALL_SIZE : MAX_ANIMATIONS_ON_BOARD; }
	}
	
	/// <summary>
	/// Starts a random idle clip only when no animated view is out for this ball and the shared
	/// count is under the cap. Random.Range with ints excludes the upper bound, so every name in
	/// the list can be chosen.
	/// </summary>
	private void PlayAnimation() {
		if (m_viewObject == null && s_animationCount < maxAnimationsOnBoard)  {
			AddViewObjectAnim();
			m_viewObjectStatic.SetActive(false);
			m_viewObject.SetActive(true);
			if (m_animationNames.Count > 0)  {
				String animationName = m_animationNames[UnityEngine.Random.Range(0, m_animationNames.Count)];
				m_viewObject.animation.Play(animationName);
			} else {
				m_viewObject.animation.Play();
			}
			s_animationCount++;
		}
	}
	
	/// <summary>
	/// Unlike PlayAnimation this ignores the shared cap, so a tap clip still plays when idle clips
	/// are capped at zero.
	/// </summary>
	private void PlaySelectAnimation() {
		if (m_viewObject == null)  {
			AddViewObjectAnim();
			m_viewObjectStatic.SetActive(false);
			m_viewObject.SetActive(true);
			if (m_selectAnimationName != null && m_selectAnimationName.Length > 0) {
				m_viewObject.animation.Play(m_selectAnimationName);
			}
			s_animationCount++;
		}
	}

	/// <summary>
	/// Takes an animated view from the pool for this ball's kind, puts it at the ball's origin with
	/// unit scale, and recolours it to the model's colour.
	/// </summary>
	private void AddViewObjectAnim() {
		GameObject viewObj = CommonSpace.instance.factories.Get(m_isWarriorView ? FactoryType.BALL_WARRIOR_ANIM : FactoryType.BALL_DWELLER_ANIM);
		viewObj.transform.parent = transform;
		viewObj.transform.localPosition = Vector3.zero;
		viewObj.transform.localScale = Vector3.one;
		SetViewObject(viewObj);
		SetColor();
	}
	
	private void RemoveViewObjectAnim() {
		m_viewObject.transform.parent = null;
		CommonSpace.instance.factories.Return(m_isDwellerView ? FactoryType.BALL_DWELLER_ANIM : FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
		m_viewObject = null;
	}
	
	/// <summary>
	/// Returns the animated view only once its clip has finished; a clip still playing is left
	/// alone until a later frame.
	/// </summary>
	private void StopAnimation() {
		if (m_viewObject != null && m_viewObject.activeSelf && m_viewObjectStatic != null && m_viewObject.animation != null && !m_viewObject.animation.isPlaying) {
			RemoveViewObjectAnim();
			m_viewObjectStatic.SetActive(true);
			s_animationCount--;
		}
	} 
	
	/// <summary>
	/// Counterpart of StopAnimation for a clip still playing: stops it, returns the view to the
	/// pool and shows the static view again.
	/// </summary>
	private void ForceStopAnimation() {
		if (m_viewObject != null && m_viewObject.activeSelf && m_viewObjectStatic != null && m_viewObject.animation != null && m_viewObject.animation.isPlaying) {			
			m_viewObject.animation.Stop();
			m_viewObject.transform.parent = null;
			CommonSpace.instance.factories.Return(m_isDwellerView ? FactoryType.BALL_DWELLER_ANIM : FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
			m_viewObject = null;
			m_viewObjectStatic.SetActive(true);
			s_animationCount--;
		}
	} 
	
	
	private void SetNextAnimationTime() {
		// Next idle clip 2 to 40 seconds from now.
		m_nextAnimationTime = UnityEngine.Random.Range(MIN_ANIMATION_WAIT_SEC, MAX_ANIMATION_WAIT_SEC) + Time.time;
	}
	
	public void SetViewObject(GameObject obj) {
		m_viewObject = obj;
	}
	
	public void SetStaticViewObject(GameObject obj) {
		m_viewObjectStatic = obj;
	}

	public void SetWarrior(bool isWarrior) { 
		m_isWarriorView = isWarrior;
		m_isDwellerView = !isWarrior;
	}
	
	/// <summary>
	/// Keeps the full-size scale unless a scale change is pending, then shrinks the ball to 10%;
	/// EffectAppear grows it back from zero.
	/// </summary>
	protected void SaveBaseLocalScale() {
		if (!m_updateScale) {
			m_localScale = transform.localScale;
		}
		transform.localScale *= 0.1f;
	}
	
	protected void SaveBaseLocalZ() {
		m_localZ = transform.localPosition.z;
	}
	
	protected void SaveBaseLocalRotation() {
		m_localRotation = transform.localRotation;
	}
	
	/// <summary>
	/// The shader kept here is restored by EffectInvisible when invisibility ends. It comes from
	/// the animated view's renderer, else from the first renderer found in the children.
	/// </summary>
	protected virtual void SaveBaseShader() {
		if (m_viewObject != null && m_viewObject.renderer != null) {
			m_baseShader = m_viewObject.renderer.material.shader;
		} else {
			Renderer child = transform.GetComponentInChildren<Renderer>();
			if (child != null)  {
				m_baseShader = child.material.shader;
			}
		}		
	}
	
	/// <summary>
	/// Builds a two-point path from the start position above the board to the ball's own spot, both
	/// moved along -z by START_OFFSET_Z, places the ball at the first point and starts a flight.
	/// m_isAppear makes EffectMove undo the offset and restore the layer on arrival.
	/// </summary>
	protected void StartEffectAppearMove() {
		IList<Vector3> waypoints = new List<Vector3>();
		Vector3 pos = transform.position;
		pos.z -= START_OFFSET_Z;
		Vector3 startPos = GetStartPos();
		startPos.z = pos.z;
		waypoints.Add(startPos);
		waypoints.Add(pos);
		transform.position = waypoints[0];
		m_isAppear = true;
		Helper.SetGameEffectLayer(gameObject);
		Move(waypoints, true);
	}
	
	/// <summary>
	/// A ball-like model starts at x 0 and 1.4 times the camera's orthographic half-height; other
	/// models start 1 unit above the first score viewport point.
	/// </summary>
	protected Vector3 GetStartPos() {
		Vector3 p = Vector3.zero;
		if (m_model != null && m_model.isLikeBall) {
			p.x = 0;
			p.y = Camera.main.orthographicSize * 1.4f;
		} else {
			p = Camera.main.ViewportToWorldPoint(CommonSpace.instance.gameController.gameEvents.scoreViewportPoints[0]);
			p.y += 1.0f;
		}
		return p;
	}

	protected virtual void Start() {
		m_isStarted = true;
		InitOnStart();
	}

	/// <summary>
	/// Does nothing until Start has run. After that it resets all effect timers to idle, records
	/// the base scale, z, rotation and shader, hides the animated view when a static one exists,
	/// and starts the entrance flight if enabled.
	/// </summary>
	public void InitOnStart() {
		if (!m_isStarted) {
			return;
		}
		
		m_gameController = CommonSpace.instance.gameController;
		m_boardBalls = CommonSpace.instance.gameController.boardBalls;
		
		m_startTime = 0;
		m_selectTime = -1;
		m_deleteTime = -1;
		m_invisibleTime = -1;
		m_selectAnimationFactor = -1;
		m_isCycle = false;
		
		// The scale must be recorded before the entrance move, which changes the position but
		// relies on this base.
		SaveBaseLocalScale();
		SaveBaseLocalZ();
		SaveBaseLocalRotation();
		SaveBaseShader();

		if (m_viewObjectStatic != null && m_viewObject != null) {
			m_viewObject.SetActive(false);
		}
		
		if (m_isDwellerView)  {
			m_animationNames = new string[]{ "idle_a", "idle_b" };
			m_selectAnimationName = "tap";
		} else if (m_isWarriorView)  {
			m_animationNames = new string[]{ "idle_a", "idle_b" };
			m_selectAnimationName = "tap";
		}
		
		if (m_effectAppearMove)  {
			StartEffectAppearMove();
		}
		
		SetNextAnimationTime();
	}
	
	protected bool m_isStarted;

	/// <summary>
	/// Order matters: a ball with pending waypoints keeps moving even if deleted, and the removal
	/// effects run only once movement has ended.
	/// </summary>
	protected virtual void Update() {
		RotateView();
		
		if (m_startTime >= 0 && m_startTime < appearTime)
		{
			EffectAppear();
		}
		if (m_selectTime >= 0) 
		{
			EffectSelected();
		}
		if (m_invisibleTime >= 0 || (m_model != null && m_model.invisible))
		{
			EffectInvisible();
		}		
		if (m_waypoints != null)
		{
			EffectMove();
		} else if (m_isDeleted || (m_model != null && m_model.deleted))
		{
			// Removal picks one of three effects: fly to the collection point, shake then fly for
			// a figure, or shrink in place.
			if (m_model != null && m_model.collected) {
				EffectCollected();
			} else if (m_model != null && m_model.inFigure)  {
				EffectInFigure();
			}  else {
				EffectDelete();
			}
		} else if (m_updateScale)
		{
			EffectUpdateScale();
		}
		
		// When the idle time is reached a clip starts and a new time is drawn; on other frames a
		// finished clip is handed back.
		if (Time.time >= m_nextAnimationTime) {		
			PlayAnimation();
			SetNextAnimationTime();
		} else  {
			StopAnimation();
		}

	}
	
	protected virtual void RotateView() {	}
	
	/// <summary>
	/// Final removal: blocks new idle clips, lowers the shared count if the animated view was
	/// showing, detaches both views and returns them to their pools, then destroys the ball.
	/// </summary>
	protected virtual void DestroyThis() {
		m_nextAnimationTime = Single.MaxValue;
		if (m_viewObject != null) {
			if (m_viewObject.activeSelf) {
				s_animationCount--;
			}
			m_viewObject.transform.parent = null;
		}
		if (m_viewObjectStatic != null) {
			m_viewObjectStatic.transform.parent = null;
		}
		if (m_isDwellerView)  {
			CommonSpace.instance.factories.Return(FactoryType.BALL_DWELLER_ANIM, m_viewObject);
			CommonSpace.instance.factories.Return(FactoryType.BALL_DWELLER_STATIC, m_viewObjectStatic);
		} else if (m_isWarriorView)  {
			CommonSpace.instance.factories.Return(FactoryType.BALL_WARRIOR_ANIM, m_viewObject);
			CommonSpace.instance.factories.Return(FactoryType.BALL_WARRIOR_STATIC, m_viewObjectStatic);
		}
		m_viewObject = null;
		m_viewObjectStatic = null;

		GameObject.Destroy(gameObject);
	}
	
	/// <summary>
	/// Called from OnDestroy. Stops any playing clip, releases the ball's cell if the board still
	/// has cells, cancels its tweens and unlinks it from its model so the model no longer points at
	/// a destroyed view.
	/// </summary>
	protected virtual void CleanUp()
	{
		ForceStopAnimation();
		if (m_model != null && m_boardBalls.boardCells.IsCellsExist()) {
			OnBallExit();
		}
		
		transform.parent = null;
	
		LeanTween.cancel(gameObject);
		
		m_boardBalls = null;
		m_baseShader = null;
		if (m_model != null) { 
			m_model.view = null;
			m_model = null; 			
		}
		m_boardBalls = null;
		m_gameController = null;
		
		if (m_dwellerMaterial != null) { 
			m_dwellerMaterial.CleanUp();
			m_dwellerMaterial = null;
		}	
		if (m_warriorMaterial != null) { 
			m_warriorMaterial.CleanUp();
			m_warriorMaterial = null;
		}
	}
	
	protected virtual void OnDestroy()
	{
		CleanUp();
		// Only views not already handed back by DestroyThis are still set here.
		if (m_viewObject != null) {
			Destroy(m_viewObject);
			m_viewObject = null;
		}
		if (m_viewObjectStatic != null) {
			Destroy(m_viewObjectStatic);
			m_viewObjectStatic = null;
		}
	}
	
	/// <summary>
	/// The three tool flags are exclusive: setting one true clears the other two; setting one false
	/// clears only itself.
	/// </summary>
	public bool hammer {
		set {
			m_hammer = value;
			if (value) {
				m_bomb = false;
				m_lightning = false;
			}
		}
	}
	
	public bool bomb {
		set {
			m_bomb = value;
			if (value) {
				m_hammer = false;
				m_lightning = false;
			}
		}
	}
	
	public bool lightning {
		set {
			m_lightning = value;
			if (value) {
				m_bomb = false;
				m_hammer = false;
			}
		}
	}
	
	/// <summary>
	/// Asks the board to select this ball. Only on a change from unselected to selected does the
	/// pulse start and the ball move 2 units below its base local z.
	/// </summary>
	public void Click()
	{
		bool wasSelected = m_model.selected;
		if (!m_model.deleted)
		{
			m_boardBalls.TrySelect(this);
			if (!wasSelected && m_model.selected)
			{
				// 1.5π / 5 makes sin(m_selectTime * 5) equal -1, so the pulse factor starts at 1.0
				// and the scale starts at its base size.
				m_selectTime = 1.5f * Mathf.PI / PULSE_SPEED;
				// Below any sine value, so the first pulse frame finds m_isCycle set and starts
				// the tap clip.
				m_selectAnimationFactor = -2.0f;
				m_isCycle = true;

				Vector3 localPos = transform.localPosition;
				localPos.z = m_localZ - 2;
				transform.localPosition = localPos;

				// Just in the past, so the pulse runs on the next frame and the 0.1 s test passes,
				// which starts the tap clip.
				m_selectedCycleTime = Time.time - 0.001f;
			}
		}
	}
	
	public BallModel model 
	{
		get { return m_model; }
	}
	
	/// <summary>
	/// Binds once: a null model or a different model from the bound one is ignored. Passing the
	/// bound model again only recolours, which is how ModelChanged refreshes.
	/// </summary>
	public virtual void SetModel(BallModel model) 
	{
		if (model == null || (m_model != null && m_model != model)) {
			return;
		}
		
		m_model = model;
		m_model.view = this;

		if (m_model.colorType >= 0) {
			SetColor();
		}
		if (m_model.colorType2 >= 0) {
			SetColor2();
		}
	}
	
	public virtual void OnModelPositionChanged(int newRow, int newCol) {
		m_boardBalls.boardCells.GetCell(newRow, newCol).OnBallAppear();		
	}
	
	public virtual void OnBallExit() {		
		m_boardBalls.boardCells.GetCell(m_model.row, m_model.col).OnBallDisappear();
	}
	
	/// <summary>
	/// Tweens the ball to its model's cell over changePositionTime, keeping its z, with the trail
	/// lasting 80% of that time.
	/// </summary>
	public virtual void ChangePosition() 
	{
		Vector3 pos = m_boardBalls.boardCells.GetPosition(m_model.row, m_model.col);
		pos.z = transform.position.z;
		TrailRenderer tr = GetComponent<TrailRenderer>();
		if (tr != null)  {
			tr.time = changePositionTime * 0.8f;
		}
		LeanTween.move(gameObject, pos, changePositionTime);
		EmitParticles(false);
	}
	
	protected BallMaterial m_dwellerMaterial;
	protected BallMaterial m_warriorMaterial;
	
	protected virtual void SetColor() 
	{
		if (m_isDwellerView) {
			RecolorDweller();
		} else if (m_isWarriorView) {
			RecolorWarrior();
		}
	}
	
	private void RecolorDweller() {
		if (m_dwellerMaterial == null) {
			m_dwellerMaterial = new BallMaterial(BallMaterial.MaterialsEnum.Dweller);
		}
		if (m_viewObjectStatic != null) {
			PaintDweller2(m_dwellerMaterial, m_model.colorType, m_viewObjectStatic);
		}
		if (m_viewObject != null)  {
			PaintDweller2(m_dwellerMaterial, m_model.colorType, m_viewObject);
		}
	}
	
	private void RecolorWarrior() {
		if (m_warriorMaterial == null)  {
			m_warriorMaterial = new BallMaterial(BallMaterial.MaterialsEnum.Warrior);
		}
		if (m_viewObjectStatic != null) {
			PaintWarrior2(m_warriorMaterial, m_model.colorType, m_viewObjectStatic);
		}
		if (m_viewObject != null) {
			PaintWarrior2(m_warriorMaterial, m_model.colorType, m_viewObject);
		}
	}
	
	protected void SetColorSimple() {
		Color baseColor = BallColors.ColorByType(m_model.colorType);
		m_viewObject.renderer.material.color = baseColor;
	}

	protected virtual void SetColor2() {
	}
	
	public void ModelChanged() {
		SetModel(m_model);
	}
	
	/// <summary>
	/// Needs at least one waypoint. It takes the first point as the current target and removes it
	/// from the caller's list, which EffectMove then consumes. Non-effect moves release the ball's
	/// cell at once.
	/// </summary>
	public void Move(IList<Vector3> waypoints, bool isEffect)
	{
		if (m_model == null) { 
			return;
		}
		
		m_model.selected = false;
		m_waypoints = waypoints;
		m_waypoint = m_waypoints[0];
		m_waypoints.RemoveAt(0);
		UpdateTrail();
		EmitParticles(isEffect);
		
		if (m_model != null && !isEffect) {
			OnBallExit();
		}
	}
	
	/// <summary>
	/// Plays the swap effect at the first waypoint and starts a normal move half a second later.
	/// </summary>
	public void Swap(IList<Vector3> waypoints)
	{
		if (m_model == null) { 
			return;
		}
		
		m_model.selected = false;
		EffectSwap(waypoints[0]);
		LeanTween.delayedCall(0.5f, () => { Move(waypoints, false); });
	}
	
	private void EffectSwap(Vector3 pos) {
		if (swapPrefab != null) {
			pos.z -= 3.0f;
			GameObject go = Instantiate(swapPrefab, pos, swapPrefab.transform.rotation) as GameObject;
			go.transform.parent = transform.parent;
			Destroy(go, 3.0f);
		}
	}
	
	/// <summary>
	/// Needs at least two waypoints. The ball shrinks to zero at the first over 0.3 s, and after
	/// 0.5 s it jumps to the second, grows to unit scale over 1 s and then finishes as a completed
	/// move.
	/// </summary>
	public void Teleport(IList<Vector3> waypoints) {
		if (m_model == null) { 
			return;
		}
		
		OnBallExit();
		m_model.selected = false;
		transform.localScale = Vector3.one;		

		EffectTeleport(waypoints[0]);
		LeanTween.scale(gameObject, Vector3.zero, SELECTED_CYCLE_PAUSE);
		
		LeanTween.delayedCall(0.5f, 
			() => { 
				EffectTeleport(waypoints[1]);
				transform.position = waypoints[1];
				LeanTween.scale(gameObject, Vector3.one, 1.0f).setOnComplete((x) => { Moved(); });
			});
	}
	
	/// <summary>
	/// The effect sits 3 units along -z from the point, under the ball's parent, and is destroyed
	/// after 3 s.
	/// </summary>
	private void EffectTeleport(Vector3 pos) {
		if (teleportPrefab != null) {
			pos.z -= 3.0f;
			GameObject go = Instantiate(teleportPrefab, pos, teleportPrefab.transform.rotation) as GameObject;
			go.transform.parent = transform.parent;
			Destroy(go, 3.0f);
		}
	}
	
	/// <summary>
	/// Invoked by name through Invoke in EffectCollected and EffectInFigure, so its name must stay
	/// as it is.
	/// </summary>
	protected void EmitEffectParticles() 
	{
		EmitParticles(true);
	}
	
	/// <summary>
	/// An effect flight after the entrance uses the fly emitter; the entrance and normal moves use
	/// the tail particle system instead.
	/// </summary>
	protected void EmitParticles(bool isEffect)
	{
		StopParticles();
		if (isEffect && !m_isAppear) {
			GameObject go = GetEffectFly();
			if (go != null) { 
				go.particleEmitter.emit = true;
			}
		} else {
			ParticleSystem ps = GetParticleSystem();
			if (ps != null) {
				if (ps.isPlaying) {
					ps.Stop();
				}
				ResetParticles();
				if (isEffect) {
					ps.startLifetime = 1.0f;
				} else {
					float len = PathLength();
					// Lifetime is 1.5 times the travel time at speed 20: a path of 10 units gives
					// 0.5 s × 1.5 = 0.75 s; an empty path gives 1 s, and the result is never below
					// 0.5 s.
					float time = (len == 0) ? 1.0f : len / speed * 1.5f;
					ps.startLifetime = Mathf.Max(0.5f, time);
				}
				ps.startDelay = 0.01f;
				ps.startColor = (m_model != null && m_model.colorType >= 0) ? BallColors.ColorByType(m_model.colorType) : Color.white;
				
				ps.Play();
			}
		}
	}
	
	/// <summary>
	/// Created on first use as a child 0.5 units along local z and reused afterwards.
	/// </summary>
	protected GameObject GetEffectFly() {
		if (m_effectFly == null && effectAppearPrefab != null) {
			m_effectFly = Instantiate(effectAppearPrefab, transform.position, transform.rotation) as GameObject;
			m_effectFly.transform.parent = transform;
			m_effectFly.transform.localPosition = new Vector3(0.0f, 0.0f, 0.5f);
		}
		return m_effectFly;
	}
	
	protected ParticleSystem GetParticleSystem() {
		if (m_tailParticleSystem == null && tailParticleSystemPrefab != null) {
			m_tailParticleSystem = Instantiate(tailParticleSystemPrefab) as ParticleSystem;
			m_tailParticleSystem.transform.parent = transform;
			m_tailParticleSystem.transform.localPosition = new Vector3(0.0f, 0.0f, 0.5f);
			m_tailParticleSystem.transform.localScale = Vector3.one;
		}
		return m_tailParticleSystem;
	}
	
	/// <summary>
	/// Zero start speed and a tiny simulation step reset the system before it is replayed.
	/// </summary>
	protected void ResetParticles() {
		ParticleSystem ps = GetParticleSystem();
		if (ps != null) {
			ps.startSpeed = 0;
			ps.Simulate(0.00001f);
		}
	}
	
	protected void StopParticles() {
		ParticleSystem ps = GetParticleSystem();
		if (ps != null && ps.isPlaying) {
			ps.Stop();
		}
		GameObject go = GetEffectFly();
		if (go != null) { 
			go.particleEmitter.emit = false;
		}
	}
	
	/// <summary>
	/// Dropping the model makes Update run EffectDelete once the ball has stopped moving.
	/// </summary>
	public void Delete() {
		m_isDeleted = true;
		m_model = null;
	}
	
	/// <summary>
	/// Sums distances from the current target through the remaining waypoints. For a target at
	/// (0,0,0) with remaining points (3,4,0) and (3,10,0) it gives 5 + 6 = 11.
	/// </summary>
	protected float PathLength() {
		float len = 0;
		Vector3 v = m_waypoint;
		if (m_waypoints != null) {
			foreach (Vector3 v2 in m_waypoints) {
				len += Vector3.Distance(v, v2);
				v = v2;
			}
		}
		return len;
	}

	protected void UpdateTrail() 
	{
		TrailRenderer tr = GetComponent<TrailRenderer>();
		if (tr != null)
		{
			float len = PathLength();
			// Trail time equals the time needed to cover the path at speed.
			tr.time = len / speed;
		}
	}
	
	/// <summary>
	/// Moves at speed units per second toward the current target. Within about 0.03 units it snaps
	/// and takes the next waypoint; if this frame's step would overshoot it lands exactly on the
	/// target. When the list is empty the move ends as an entrance or as a finished move.
	/// </summary>
	protected virtual void EffectMove()
	{
		Vector3 d = m_waypoint - transform.position;
		float sqrMagnitude = d.sqrMagnitude;
		if (sqrMagnitude < 0.001f)
		{
			transform.position = m_waypoint;
			if (m_waypoints.Count > 0)
			{
				m_waypoint = m_waypoints[0];
				m_waypoints.RemoveAt(0);
			} else {
				StopParticles();
				m_waypoints = null;
				if (m_isAppear) {
					m_isAppear = false;
					transform.Translate(0,0,BallView.START_OFFSET_Z);
					Helper.SetDefaultLayer(gameObject);
					if (m_model != null) {
						OnModelPositionChanged(m_model.row, m_model.col);
					}
				} else {
					Moved();
				}
			}
		} else if (Time.deltaTime*speed* Time.deltaTime * speed > sqrMagnitude)
		{
			transform.position = m_waypoint;
		} else {
			transform.position = transform.position + d.normalized * Time.deltaTime * speed;
		}
	}

	/// <summary>
	/// Restores the base z changed by selection and reports a finished move to the game controller,
	/// with a separate state during the tutorial.
	/// </summary>
	protected void Moved() {
		Vector3 sp = transform.localPosition;
		sp.z = m_localZ;
		transform.localPosition = sp;

		m_gameController.state = m_gameController.isTutorial ? GameState.TUTOR_MOVED : GameState.MOVED;
	}
	
	protected virtual void EffectAppear()
	{
		m_startTime += Time.deltaTime;
		// Grows linearly from zero: halfway through the 0.5 s the scale is 50% of base.
		transform.localScale = m_localScale * m_startTime / appearTime;
		if (m_startTime >= appearTime)
		{
			m_startTime = -1;
			transform.localScale = m_localScale;
		}
	}
	
	/// <summary>
	/// The pulse factor runs from 1.0 to 1.5 of base scale. Each time the sine passes a low point
	/// after falling, the tap clip is stopped and the pulse frozen for 0.3 s; on the first frame
	/// after that pause the clip starts again. When the model is deselected everything returns to
	/// base.
	/// </summary>
	protected virtual void EffectSelected()
	{
		if (m_model.selected)
		{
			if (Time.time > m_selectedCycleTime) {
			
				float y = Mathf.Sin(m_selectTime * PULSE_SPEED);
				m_selectTime += Time.deltaTime;
				
				float amp = 0.25f;
				float k = 1.0f + y * amp + amp;
				transform.localScale = m_localScale * k;
				
				
				if (y <= m_selectAnimationFactor) {
					m_isCycle = true;
				} else if (m_isCycle) {
					if (Time.time - m_selectedCycleTime > 0.1f) {
						ForceStopAnimation();
						m_selectedCycleTime = Time.time + SELECTED_CYCLE_PAUSE;
					} else {
						PlaySelectAnimation();
						m_isCycle = false;
					}	
				}
				
				
				m_selectAnimationFactor = y;
			}
		}
		else
		{
			m_selectAnimationFactor = -1.0f;
			m_isCycle = false;
			m_selectTime = -1;
			transform.localScale = m_localScale;
			Vector3 localPos = transform.localPosition;
			localPos.z = m_localZ;
			transform.localPosition = localPos;
			ForceStopAnimation();
		}
	}
	
	/// <summary>
	/// While the model is invisible the shader switches to a transparent one and alpha follows 0.5
	/// + 0.5 cos(3t), from 1 down to 0 and back about every 2.1 s. Otherwise alpha returns to 1
	/// with the base shader.
	/// </summary>
	protected virtual void EffectInvisible()
	{
		if (m_model != null && m_model.invisible)
		{
			if (m_invisibleTime < 0)
			{
				m_invisibleTime = 0;
				SetShader(Shader.Find("Transparent/Diffuse"));
			} else {
				m_invisibleTime += Time.deltaTime;
			}
			float waveSpeed = 3;
			float y = Mathf.Cos(m_invisibleTime * waveSpeed);
			float amp = 0.5f;
			SetAlpha(1 - amp + y * amp);
		} else {
			m_invisibleTime = -1;
			SetAlpha(1);
			SetShader(m_baseShader);
		}
	}
	
	/// <summary>
	/// Moves every scale axis by 1 unit per second toward the base, driven by the x axis, and snaps
	/// once x passes it.
	/// </summary>
	protected virtual void EffectUpdateScale()
	{
		if (m_localScale.x != transform.localScale.x)
		{
			Vector3 sc = transform.localScale;
			Vector3 delta = Vector3.one * Time.deltaTime * 1;
			if (sc.x < m_localScale.x)
			{
				sc += delta;
				if (sc.x > m_localScale.x)
				{
					sc = m_localScale;
				}
			} else if (sc.x > m_localScale.x)
			{
				sc -= delta;
				if (sc.x < m_localScale.x)
				{
					sc = m_localScale;
				}
			}
			transform.localScale = sc;
		} else {
			transform.localScale = m_localScale;
			m_updateScale = false;
		}
	}
	
	protected virtual void SetShader(Shader shader)
	{
		if (m_viewObject != null && m_viewObject.renderer != null) {
			m_viewObject.renderer.material.shader = shader;
		}
	}
	
	protected virtual void SetAlpha(float alpha)
	{
		if (m_viewObject != null && m_viewObject.renderer != null) {
			Color color = m_viewObject.renderer.material.color;
			color.a = alpha;
			m_viewObject.renderer.material.color = color;
		}
	}
	
	/// <summary>
	/// The first call picks the duration and schedules DestroyThis; later calls shrink the ball
	/// linearly to zero over that duration. A burnt ball takes 1.0 s instead of 0.5 s; a ball with
	/// a tool flag set, if not burnt, takes 0.05 s.
	/// </summary>
	protected virtual void EffectDelete()
	{
		if (m_deleteTime < 0)
		{
			if (m_effectFly != null) {
				GameObject.Destroy(m_effectFly);
				m_effectFly = null;
			}
			
			LeanTween.cancel(gameObject);
			
			if (m_model != null && m_model.burnt) {
				deleteTime *= 2;
			}
			
			if (TryEmitParticles() && (m_model == null || !m_model.burnt)) {
				deleteTime = 0.05f;
			}
			
			LeanTween.delayedCall(deleteTime, DestroyThis);
			m_deleteTime = 0;
		}
		else
		{
			
			m_deleteTime += Time.deltaTime;
			transform.localScale = m_localScale * Mathf.Clamp01(1 - m_deleteTime / deleteTime);
		}
	}
	
	protected void HighlightCellEffect() {
		if (m_model != null) {
			CellView cellView = m_boardBalls.boardCells.GetCell(m_model.row, m_model.col);
			cellView.model.highlightShape = true;
			cellView.ModelChanged();
		}
	}
	
	/// <summary>
	/// Any tool flag counts as emitted even when OneUnitDeletedEffect finds no prefab. A burnt ball
	/// without a tool flag reports whether the fire prefab exists.
	/// </summary>
	protected bool TryEmitParticles() 
	{
		bool retVal = false;
		if (m_hammer || m_lightning || m_bomb) {
			OneUnitDeletedEffect();
			retVal = true;
		} else if (m_model != null && m_model.burnt) {
			retVal = EmitFireParticles(); 
		}
		return retVal; 
	}
	
	protected virtual bool EmitFireParticles() {
		if (fireParticleSystemPrefab == null) {
			return false;
		}
				
		ParticleSystem ps = (ParticleSystem)Instantiate(fireParticleSystemPrefab, transform.position, fireParticleSystemPrefab.transform.rotation);
		ps.transform.Translate(0, 0, -1);
		
		ps.Play();
		Destroy(ps.gameObject, deleteTime);
		return true;
	}
	
	protected virtual bool OneUnitDeletedEffect() {
		if (oneUnitDeletedPrefab == null) {
			return false;
		}
		GameObject go = (GameObject)Instantiate(oneUnitDeletedPrefab, transform.position, oneUnitDeletedPrefab.transform.rotation);
		go.transform.parent = transform.parent;
		go.transform.Translate(0, 0, -1);
		Destroy(go, 3.0f);
		return true;
	}
	
	/// <summary>
	/// Plays a copy of the given system one unit along -z from the ball, coloured by
	/// FindParticleColor, and destroys it after the removal duration.
	/// </summary>
	protected virtual bool EmitParticles(ParticleSystem ps) 
	{
		if (ps == null) {
			return false;
		}
				
		ParticleSystem particleSystem = (ParticleSystem)Instantiate(ps, transform.position, Quaternion.identity);
		particleSystem.transform.Translate(0, 0, -1);
		particleSystem.startColor = FindParticleColor();
		
		particleSystem.Play();
		Destroy(particleSystem.gameObject, deleteTime);
		return true;
	}
	
	/// <summary>
	/// Needs a bound model. Burnt balls give an orange tint; balls without a colour give gray with
	/// the hammer flag and black otherwise.
	/// </summary>
	protected virtual Color FindParticleColor() {		
		if (m_model.burnt) {
			return new Color(1.0f, 0.65f, 0.4f);
		}
		if (m_model.colorType >= 0) { 
			return BallColors.ColorByType(m_model.colorType);
		}
		return m_hammer ? Color.gray : Color.black;
	}
	
	/// <summary>
	/// Runs once: over 1 s with exponential ease-in the ball flies toward the end position, then
	/// stops its fly emitter, leaves it to expire and destroys itself. The effect particles start
	/// at 0.7 s.
	/// </summary>
	protected virtual void EffectCollected()
	{
		if (m_deleteTime < 0 && m_model.deleted && m_model.collected)
		{
			LeanTween.cancel(gameObject);
			
			deleteTime = 1.0f;
			m_deleteTime = 0;
			
			float t = deleteTime;
			Vector3 endPosition1 = GetEndPosition();
			LeanTween.move(gameObject, MakePath(transform.position, endPosition1, 0.8f, SELECTED_CYCLE_PAUSE, 0.8f, SELECTED_CYCLE_PAUSE), t)
				.setEase(LeanTweenType.easeInExpo)
				.setOnComplete(
					(x) => {						
						if (m_effectFly != null) {
							m_effectFly.transform.parent = null;
							m_effectFly.particleEmitter.emit = false;
							Destroy(m_effectFly, 3.0f);
						}
						DestroyThis();
					}
				);
			
			Invoke("EmitEffectParticles", 0.7f);
		}
	}
	
	/// <summary>
	/// Both middle points lie at end.z, each from its own x and y lerp factors. From (0,0) to
	/// (10,10) with factors 0.8 and 0.3 both points are (8,3).
	/// </summary>
	protected Vector3[] MakePath(Vector3 start, Vector3 end, float x1c, float y1c, float x2c, float y2c)
	{
		Vector3 s1 = new Vector3(Mathf.Lerp(start.x, end.x, x1c), Mathf.Lerp(start.y, end.y, y1c), end.z);
		Vector3 s2 = new Vector3(Mathf.Lerp(start.x, end.x, x2c), Mathf.Lerp(start.y, end.y, y2c), end.z);
		return new Vector3[] { start, s1, s2, end };
	}
	
	/// <summary>
	/// Shakes on local x for four loops of 0.1 s, then follows a 1 s linear path to the end
	/// position and destroys itself; removal time is 1.4 s and the effect particles start after the
	/// shake.
	/// </summary>
	protected virtual void EffectInFigure()
	{
		if (m_deleteTime < 0 && m_model.deleted && m_model.inFigure)
		{
			LeanTween.cancel(gameObject);
			
			float delayTime = 0.4f;
			float moveDuration = 1.0f;
			deleteTime = delayTime + moveDuration;
			m_deleteTime = 0;
			
			LeanTween.moveLocalX(gameObject, SELECTED_CYCLE_PAUSE, delayTime / 4)
				.setEase(LeanTweenType.easeShake)
				.setLoopClamp()
				.setLoopCount(4);

			Vector3 endPosition = GetEndPosition();
			LeanTween.move(gameObject, MakePath(transform.position, endPosition, 0.8f, 0.2f, 0.8f, 0.2f), moveDuration)
				.setEase(LeanTweenType.linear)
				.setDelay(delayTime)
				.setOnComplete(
					(x) => {						
						if (m_effectFly != null) {
							m_effectFly.transform.parent = null;
							m_effectFly.particleEmitter.emit = false;
							Destroy(m_effectFly, 3.0f);
						}
						DestroyThis();
					}
				);
			
			Invoke("EmitEffectParticles", delayTime);
		}
	}
	
	/// <summary>
	/// Survival sends the ball to the avatar for its colour; Terminator, Plates and Figures to the
	/// first score point; other kinds to the top middle of the viewport, whose z is the ball's
	/// world z read as distance from the camera.
	/// </summary>
	protected Vector3 GetEndPosition() {
		GameKind gameKind = m_gameController.boardData.kind;
		if (gameKind == GameKind.Survival) {
			int colorType = m_model.colorType;
			Vector3 p = m_gameController.GetBallAvatarPosition(colorType);
			return p;
		}
		if (gameKind == GameKind.Terminator) {
			return Camera.main.ViewportToWorldPoint(m_gameController.gameEvents.scoreViewportPoints[0]);
		} 
		if (gameKind == GameKind.Plates) {
			return Camera.main.ViewportToWorldPoint(m_gameController.gameEvents.scoreViewportPoints[0]);
		} 
		if (gameKind == GameKind.Figures) {
			return Camera.main.ViewportToWorldPoint(m_gameController.gameEvents.scoreViewportPoints[0]);
		} 
		return Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.92f, transform.position.z));
	}
	
	public virtual void EffectInChain(float delay, float time) {		
		// The passed delay is replaced by a random one from 0 to half of time.
		delay = UnityEngine.Random.Range(0.0f, time * 0.5f);
		LeanTween.scale(gameObject, Vector3.one * 0.5f, time).setDelay(delay).setEase(LeanTweenType.punch);
	}
	
	/// <summary>
	/// Builds a coloured material from the view's own material and gives it to the view and to
	/// every child renderer except the one named Civ_parts_mesh. The view is activated while it
	/// works and then set back to its earlier state.
	/// </summary>
	public static void PaintDweller(BallMaterial ballMaterial, int colorType, GameObject viewObject) {
		bool active = viewObject.activeSelf;

		viewObject.SetActive(true);
		Material coloredMaterial = ballMaterial.GetColoredMaterial(colorType, viewObject.renderer.material);
		viewObject.renderer.material = coloredMaterial;
		Renderer[] renderers = viewObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (r.name != "Civ_parts_mesh") {
				r.material = coloredMaterial;
			}
		}
		
		viewObject.SetActive(active);
	}
	
	/// <summary>
	/// Uses the first renderer found, which can be the view's own, as the base, so the view or its
	/// children need at least one renderer.
	/// </summary>
	public static void PaintDweller2(BallMaterial ballMaterial, int colorType, GameObject viewObject) {
		bool active = viewObject.activeSelf;
		
		viewObject.SetActive(true);
		Renderer[] renderers = viewObject.GetComponentsInChildren<Renderer>();
		Material coloredMaterial = ballMaterial.GetColoredMaterial(colorType, renderers[0].material);
		for (int i = 0; i < renderers.Length; i++) {
			Renderer r = renderers[i];
			if (r.name != "Civ_parts_mesh") {
				r.material = coloredMaterial;
			}
		}
		
		viewObject.SetActive(active);
	}
	
	/// <summary>
	/// Same as PaintDweller, skipping the renderer named Soldier_Parts_Mesh.
	/// </summary>
	public static void PaintWarrior(BallMaterial ballMaterial, int colorType, GameObject viewObject) {
		bool active = viewObject.activeSelf;
		
		viewObject.SetActive(true);
		Material coloredMaterial = ballMaterial.GetColoredMaterial(colorType, viewObject.renderer.material);
		viewObject.renderer.material = coloredMaterial;
		
		Renderer[] renderers = viewObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (r.name != "Soldier_Parts_Mesh") {
				r.material = coloredMaterial;
			}
		}		
		viewObject.SetActive(active);
	}
	
	/// <summary>
	/// Same as PaintDweller2, skipping the renderer named Soldier_Parts_Mesh.
	/// </summary>
	public static void PaintWarrior2(BallMaterial ballMaterial, int colorType, GameObject viewObject) {
		bool active = viewObject.activeSelf;
		
		viewObject.SetActive(true);
		Renderer[] renderers = viewObject.GetComponentsInChildren<Renderer>();
		Material coloredMaterial = ballMaterial.GetColoredMaterial(colorType, renderers[0].material);
		for (int i = 0; i < renderers.Length; i++) {
			Renderer r = renderers[i];
			if (r.name != "Soldier_Parts_Mesh") {
				r.material = coloredMaterial;
			}
		}
		
		viewObject.SetActive(active);
	}
	
	/// <summary>
	/// Zeroes the shared count of animated views out of the pool, which otherwise changes only as
	/// views are taken and returned.
	/// </summary>
	public static void ResetAnimationCounter() {
		s_animationCount = 0;
	}
}
