/*
 * Renders one board cell from a CellModel and turns clicks on it into game actions. SetModel, and
 * ModelChanged which reruns it, drives a chain of Draw methods; each creates, moves, reuses or
 * destroys a child object under this transform according to the model's flags, and keeps it in a
 * field that OnDestroy releases. Plates fly in from the score area when they appear and fly to the
 * avatar plate position when collected. Clicks pass a half-second debounce and dialog checks, then
 * are routed by game state and the selected inventory item into ball selection, moves, bomb, flag
 * or reducer use, or help tooltips. Bomb highlighting marks this cell and its neighbours through
 * the model's highlighted flag plus a per-cell counter.
 */
using UnityEngine;
using System;
using System.Linq;

public class CellView : MonoBehaviour {

    private const float HIGHLIGHT_SHAPE_TIME = 3f;
    /// <summary>
    /// Minimum gap in seconds between accepted clicks. It is measured in unscaled time, so it still
    /// applies while time scale is changed.
    /// </summary>
    private const float CLICK_INTERVAL = 0.5f;

    /// <summary>
    /// Most of these prefabs may be left unassigned: the Draw methods test them for null before
    /// instantiating, and several highlight effects fall back to highlightShapeEffectPrefab.
    /// </summary>
    public GameObject flagPrefab;
    public GameObject spawnPointPrefab;
    public GameObject monsterSpawnPointPrefab;
    public GameObject plateSpawnPointPrefab;
    public GameObject platePrefab;
    public GameObject plateParticleSystemPrefab;
    public GameObject plateCollectEffectPrefab;
    public GameObject clickEffectPrefab;
    public GameObject burningCellPrefab;
    public GameObject burningCellCoverPrefab;
    public GameObject lockingCellPrefab;
    public GameObject lockingCellCoverPrefab;
    public GameObject highlightPrefab;
    public GameObject highlightShapePrefab;
    public GameObject highlightShapeEffectPrefab;
    public GameObject highlightShapeLongEffectPrefab;
    public GameObject highlightComboShapeEffectPrefab;
    public GameObject highlightCountedShapeEffectPrefab;
    public GameObject highlightDelayedShapeEffectPrefab;
    public GameObject groundPrefab;
    public GameObject directionPrefab;
    public GameObject tutorSourcePrefab;
    public GameObject tutorTargetPrefab;

	/// <summary>
	/// Set once by SetModel; a later call with a different model is ignored, so a view stays bound
	/// to its first model.
	/// </summary>
	private CellModel m_model;
    private GameController m_gameController;
    private BoardBalls m_boardBalls;
    private BoardCells m_boardCells;
	private GameObject m_baseView;
    private GameObject m_mainDecorView;
    private GameObject m_rareDecorView;
    /// <summary>
    /// Raised by HighlightForBomb and lowered by UnhighlightForBomb. HighlightForBomb only acts
    /// while it is 0, and Unhighlight takes the area-clearing path while it is above 0.
    /// </summary>
    private int m_highlightedForBomb = 0;
    /// <summary>
    /// Each of these holds a child instantiated under this transform. DestroyItem clears the field,
    /// which is how the Draw methods tell that a child must be created again.
    /// </summary>
    private GameObject m_flag;
    private GameObject m_spawnPoint;
    private GameObject m_plate;
    private GameObject m_tutorSource;
    private GameObject m_tutorTarget;
    private GameObject m_burningCell;
    private GameObject m_burningCellCover;
    private GameObject m_lockingCell;
    private GameObject m_lockingCellCover;
    private GameObject m_highlight;
    private GameObject m_highlightShape;
    private GameObject m_ground;
    private GameObject m_direction;
    private GameObject m_highlightShapeLong;
    protected Color m_highlightColor;
    /// <summary>
    /// These record whether this cell currently owns the shared tutorial arrow, so repeated Show
    /// calls with the same value do nothing and OnDestroy knows whether to hide it.
    /// </summary>
    private bool m_isTutorSource = false;
    private bool m_isTutorTarget = false;
    /// <summary>
    /// Unscaled time of the last click that passed every check; blocked clicks do not update it.
    /// </summary>
    private float m_lastClickTime = 0f;

    /// <summary>
    /// Cell size in world units, used for the collider and for the half-cell wall fallback in
    /// GetViewportPosFor.
    /// </summary>
    public float width = 1.5f;
    public float height = 1.5f;

    /// <summary>
    /// Read by DrawPlate when the model's plate flag goes off: true makes the plate shrink in place
    /// instead of flying to the avatar. DrawPlate resets it to false in both branches.
    /// </summary>
    public bool plateRemoved { get; set; }
    public GameObject plate { get { return m_plate; } }

    /// <summary>
    /// Controllers come from the CommonSpace singleton, so its gameController must exist before
    /// this component awakes. The ground does not depend on the model, so it is drawn here rather
    /// than in SetModel.
    /// </summary>
    void Awake() {
		m_gameController = CommonSpace.instance.gameController;
        m_boardBalls = CommonSpace.instance.gameController.boardBalls;
        m_boardCells = m_boardBalls.boardCells;
        
        DrawGround();

        SetColliderSize(1);
    }

    /// <summary>
    /// Expects a BoxCollider on this object. The box is width by height by height, scaled: with the
    /// default 1.5 and multiplier 2 it becomes 3 by 3 by 3.
    /// </summary>
    private void SetColliderSize(float multiplier) {
        BoxCollider boxCollider = this.collider as BoxCollider;
        boxCollider.size = new Vector3(width * multiplier, height * multiplier, height * multiplier);
    }

    /// <summary>
    /// The tutorial arrow is hidden before the children go, so a destroyed cell does not leave the
    /// shared arrow showing.
    /// </summary>
    void OnDestroy() {
        HideTutorSource();
        HideTutorTarget();
        DestroyItem(ref m_baseView);
        DestroyItem(ref m_direction);
        DestroyItem(ref m_ground);
        DestroyItem(ref m_highlight);
        DestroyItem(ref m_highlightShape);
        DestroyItem(ref m_highlightShapeLong);
        DestroyItem(ref m_mainDecorView);
        DestroyItem(ref m_rareDecorView);
        DestroyItem(ref m_flag);
        DestroyItem(ref m_burningCell);
        DestroyItem(ref m_burningCellCover);
        DestroyItem(ref m_lockingCell);
        DestroyItem(ref m_lockingCellCover);
        DestroyItem(ref m_plate);
        DestroyItem(ref m_spawnPoint);
    }

    /// <summary>
    /// Taking the field by ref lets it be cleared at once. Unity's Destroy only takes effect at the
    /// end of the frame, and nulling immediately lets a Draw method create a fresh child in the
    /// same frame.
    /// </summary>
    private void DestroyItem(ref GameObject item) {
        if (item != null) {
            Destroy(item);
            item = null;
        }
    }

    public void OnBallDisappear() {
        ShowCovers(false);
    }

    public void OnBallAppear() {
        ShowCovers(true);
    }

    /// <summary>
    /// Both covers are created hidden and only appear through OnBallAppear. The burning cover
    /// toggles its whole object, while the locking cover toggles just its renderer.
    /// </summary>
    private void ShowCovers(bool show) {
        if (m_burningCellCover != null) {
            m_burningCellCover.SetActive(show);
        }
        if (m_lockingCellCover != null) {
            m_lockingCellCover.renderer.enabled = show;
        }
    }

	public CellModel model {
		get { return m_model; }
	}

	/// <summary>
	/// Only the first non-null model is accepted, or the same model again; that second case is how
	/// ModelChanged refreshes the view. The GameObject is activated or deactivated from IsActive,
	/// and all Draw methods still run either way.
	/// </summary>
	public void SetModel(CellModel model) {
		if (model == null || m_model != null && m_model != model) {
			return;
		}
		m_model = model;

        gameObject.SetActive(m_model.IsActive());

        DrawView();
        DrawDirection();
        DrawBurningCell();
        DrawLockingCell();
        DrawSpawnPoint();
        DrawFlag();
        DrawPlate();
        DrawHighlight();
        DrawHighlightShape();
	}

    /// <summary>
    /// The effect is moved 4 units along its own negative z axis, because Translate uses local
    /// space by default, and it is destroyed after one second.
    /// </summary>
    private void ClickEffect() {
        if (clickEffectPrefab != null) {
            GameObject effect = Instantiate(clickEffectPrefab, transform.position, clickEffectPrefab.transform.localRotation) as GameObject;
            effect.transform.parent = transform;
            effect.transform.Translate(0f, 0f, -4f);
            Destroy(effect, 1f);
        }
    }

    public void DrawModifier() {
    }

    /// <summary>
    /// The overlay is always destroyed and recreated, so every call rolls a new rotation. The
    /// integer Random.Range excludes its upper bound, so the angle is 0, 90, 180 or 270 degrees.
    /// </summary>
    public void DrawBurningCell() {
        DestroyItem(ref m_burningCell);
        if (m_model.isBurning && m_burningCell == null && burningCellPrefab != null) {
            m_burningCell = Instantiate(burningCellPrefab) as GameObject;
            m_burningCell.transform.parent = transform;
            m_burningCell.transform.localPosition = new Vector3(0, 0, - 0.017f);
            m_burningCell.transform.localEulerAngles = new Vector3(180, 0, 90 * UnityEngine.Random.Range(0, 4));
        }

        // The cover is redrawn together with the overlay, so it follows any change to the burning
        // state.
        DrawBurningCellCover();
    }

    /// <summary>
    /// The cover starts inactive; OnBallAppear is what makes it visible.
    /// </summary>
    public void DrawBurningCellCover() {
        DestroyItem(ref m_burningCellCover);
        if (m_model.isBurning && m_burningCellCover == null && burningCellCoverPrefab != null) {
            m_burningCellCover = Instantiate(burningCellCoverPrefab) as GameObject;
            m_burningCellCover.transform.parent = transform;
            m_burningCellCover.transform.localPosition = new Vector3(0, 0, - 1f);
            m_burningCellCover.transform.localEulerAngles = new Vector3(0, 180, 0);
            m_burningCellCover.SetActive(false);
        }
    }

    /// <summary>
    /// Same pattern as DrawBurningCell, driven by isLocking: the overlay is rebuilt on every call
    /// with a random quarter-turn.
    /// </summary>
    public void DrawLockingCell() {
        DestroyItem(ref m_lockingCell);
        if (m_model.isLocking && m_lockingCell == null && lockingCellPrefab != null) {
            m_lockingCell = Instantiate(lockingCellPrefab) as GameObject;
            m_lockingCell.transform.parent = transform;
            m_lockingCell.transform.localPosition = new Vector3(0, 0, - 0.017f);
            m_lockingCell.transform.localEulerAngles = new Vector3(180, 0, 90 * UnityEngine.Random.Range(0, 4));
        }

        DrawLockingCellCover();
    }

    /// <summary>
    /// Unlike the burning cover, this one stays active and only its renderer starts disabled.
    /// </summary>
    public void DrawLockingCellCover() {
        DestroyItem(ref m_lockingCellCover);
        if (m_model.isLocking && m_lockingCellCover == null && lockingCellCoverPrefab != null) {
            m_lockingCellCover = Instantiate(lockingCellCoverPrefab) as GameObject;
            m_lockingCellCover.transform.parent = transform;
            m_lockingCellCover.transform.localPosition = new Vector3(0, 0, - 1f);
            m_lockingCellCover.transform.localEulerAngles = new Vector3(0, 180, 0);
            m_lockingCellCover.renderer.enabled = false;
        }
    }

    /// <summary>
    /// Created once and kept; later calls find m_ground set and do nothing.
    /// </summary>
    public void DrawGround() {
        if ((m_ground == null) && (groundPrefab != null)) {
            m_ground = Instantiate(groundPrefab) as GameObject;
            m_ground.transform.parent = transform;
            m_ground.transform.localPosition = new Vector3(0, 0, 0.6f);
        }
    }

    /// <summary>
    /// Null whenever the cell has no direction child.
    /// </summary>
    public MovingCellView movingCellView { get {
        return m_direction == null ? null : m_direction.GetComponent<MovingCellView>();
    } }

    /// <summary>
    /// The arrow object is kept and only re-rotated when the direction changes, and it is destroyed
    /// when the direction becomes None.
    /// </summary>
    public void DrawDirection() {
        if (m_model.direction == Direction.None) {
            DestroyItem(ref m_direction);
        } else if (directionPrefab != null) {
            if (m_direction == null) {
                m_direction = Instantiate(directionPrefab) as GameObject;
                m_direction.transform.parent = transform;
                m_direction.transform.localPosition = new Vector3(0, 0, 0.1f);
            }
            // Any direction not listed below keeps rotation 0. Each step adds -90 degrees on z, so
            // Left gives 3 steps, which is -270 degrees.
            int rotation = 0;
            switch (m_model.direction) {
                case Direction.Right:
                    rotation = 1;
                    break;
                case Direction.Bottom:
                    rotation = 2;
                    break;
                case Direction.Left:
                    rotation = 3;
                    break;
            }
            m_direction.transform.localEulerAngles = new Vector3(0, 0, -90 * rotation);
        }
    }

    /// <summary>
    /// The highlight is created lazily once and then toggled with SetActive rather than destroyed.
    /// The activeSelf checks skip redundant SetActive calls.
    /// </summary>
    public void DrawHighlight() {
        if (m_model.highlighted) {
            if ((m_highlight == null) && (highlightPrefab != null)) {
                m_highlight = Instantiate(highlightPrefab) as GameObject;
                m_highlight.transform.parent = transform;
                m_highlight.transform.localPosition = new Vector3(0, 0, -0.04f);
            }
            if (!m_highlight.activeSelf) {
                m_highlight.SetActive(true);
            }
        } else if ((m_highlight != null) && m_highlight.activeSelf) {
            m_highlight.SetActive(false);
        }
    }

    /// <summary>
    /// The long highlight persists while highlightShapeLong is true. The other shape flags are
    /// one-shot: each call consumes at most one of them.
    /// </summary>
    public void DrawHighlightShape() {
        // The long effect is removed as soon as the model drops the flag.
        if (!m_model.highlightShapeLong) {
            if (m_highlightShapeLong != null) {
                DestroyItem(ref m_highlightShapeLong);
            }
        }
        GameObject prefab = null;
        // A long effect is made only when none exists yet, so calls while it is already on reuse
        // the one effect.
        if (m_model.highlightShapeLong) {
            prefab = highlightShapeLongEffectPrefab;
            if (prefab == null) {
                prefab = highlightShapeEffectPrefab;
            }
            if (prefab != null && m_highlightShapeLong == null) {
                GameObject effect = Instantiate(prefab) as GameObject;
                effect.transform.parent = transform;
                effect.transform.localPosition = new Vector3(0, 0, -0.3f);
                m_highlightShapeLong = effect;
            }
        } else {
            // Priority is plain, then counted, then delayed, then combo. Only the first set flag
            // is cleared and used, so the others stay set for a later call. While the long
            // highlight is on, none of these flags are consumed.
            if (m_model.highlightShape) {
                m_model.highlightShape = false;
                prefab = highlightShapeEffectPrefab;
            } else if (m_model.highlightCountedShape) {
                m_model.highlightCountedShape = false;
                prefab = highlightCountedShapeEffectPrefab;
                if (prefab == null) {
                    prefab = highlightShapeEffectPrefab;
                }
            } else if (m_model.highlightDelayedShape) {
                m_model.highlightDelayedShape = false;
                prefab = highlightDelayedShapeEffectPrefab;
                if (prefab == null) {
                    prefab = highlightCountedShapeEffectPrefab;
                }
                if (prefab == null) {
                    prefab = highlightShapeEffectPrefab;
                }
            } else if (m_model.highlightComboShape) {
                m_model.highlightComboShape = false;
                prefab = highlightComboShapeEffectPrefab;
                if (prefab == null) {
                    prefab = highlightShapeEffectPrefab;
                }
            }
            // The one-shot effect is not stored in a field; it removes itself after 4 seconds, so
            // quick repeated calls can overlap several effects.
            if (prefab != null) {
                GameObject effect = Instantiate(prefab) as GameObject;
                effect.transform.parent = transform;
                effect.transform.localPosition = new Vector3(0, 0, -2.041f);
                Destroy(effect, 4f);
            }
        }
    }

    /// <summary>
    /// Created once while the flag is set and destroyed when it is cleared.
    /// </summary>
    private void DrawFlag() {
        if (m_model.flag) {
            if ((m_flag == null) && (flagPrefab != null)) {
                m_flag = Instantiate(flagPrefab) as GameObject;
                m_flag.transform.parent = transform;
                m_flag.transform.localPosition = new Vector3(0, 0, -1f);
            }
        } else {
            DestroyItem(ref m_flag);
        }
    }

    /// <summary>
    /// Looks up the child named "PS", the name DrawPlate gives the particle prefab. Returns null
    /// when the plate is null or has no such child.
    /// </summary>
    private ParticleSystem GetPlateParticleSystem(GameObject plate) {
        if (plate != null) {
            var child = plate.transform.FindChild("PS");
            if (child != null) {
                return child.particleSystem;
            }
        }
        return null;
    }

    /// <summary>
    /// The system stops at once and restarts only after the delay, with lifetime raised to at least
    /// 0.5 seconds: a time of 1.5 gives 1.5, and a time of 0.2 gives 0.5. Any exception inside the
    /// delayed callback is swallowed, for example when the plate has been destroyed before the
    /// delay ends.
    /// </summary>
    private void EmitPlateParticles(GameObject plate, float time, float delay) {
        var ps = GetPlateParticleSystem(plate);
        if (ps != null) {
            ps.Stop();
            LeanTween.delayedCall(delay, () => {
                try {
                    ps.startLifetime = Mathf.Max(0.5f, time);
                    ps.startDelay = 0.01f;
                    ps.startColor = Color.white;
                    ps.Play();
                } catch (Exception) {
                }
            });
        }
    }

    private void StopPlateParticles(GameObject plate) {
        ParticleSystem ps = GetPlateParticleSystem(plate);
        if (ps != null) {
            if (ps.isPlaying) {
                ps.Stop();
            }
        }
    }

    /// <summary>
    /// Sets start speed to zero and advances the simulation by a negligible step before the system
    /// is replayed.
    /// </summary>
    private void ResetPlateParticles(GameObject plate) {
        ParticleSystem ps = GetPlateParticleSystem(plate);
        if (ps != null) {
            ps.startSpeed = 0f;
            ps.Simulate(0.00001f);
        }
    }

    /// <summary>
    /// The plate must not be null. Returns null if there is no "HaloHolder" child.
    /// </summary>
    private Transform GetPlateHalo(GameObject plate) {
        return plate.transform.FindChild("HaloHolder");
    }

    /// <summary>
    /// When forse is true the scale is set instantly. Otherwise any running tween on the halo is
    /// cancelled before a 0.3-second scale tween starts, so a show and a hide that overlap do not
    /// fight.
    /// </summary>
    private void ShowPlateHalo(GameObject plate, bool show, bool forse) {
        var halo = GetPlateHalo(plate);
        if (halo != null) {
            if (forse) {
                halo.localScale = show ? Vector3.one : Vector3.zero;
            } else {
                LeanTween.cancel(halo.gameObject);
                LeanTween.scale(halo.gameObject, show ? Vector3.one : Vector3.zero, 0.3f);
            }
        }
    }

    /// <summary>
    /// The plate jumps to the score-area start point and then tweens back to the local position it
    /// was given, over 1.5 seconds with easeInBack. During the flight it shows the full sprite, has
    /// no halo, sits on the game effect layer and emits particles starting after 1.01 seconds. On
    /// completion each of these is undone.
    /// </summary>
    private void StartEffectPlateAppearMove(GameObject plate) {
        ShowFullPlate(plate, true);
        float time = 1.5f;
        Vector3 position = GetPlateStartPos();
        // Only x and y come from the start point; the plate keeps its own world z.
        position.z = plate.transform.position.z;
        // The resting local position is captured before the plate is moved, so it can serve as the
        // tween target.
        Vector3 endPos = plate.transform.localPosition;
        plate.transform.position = position;
        ShowPlateHalo(plate, false, true);
        Helper.SetGameEffectLayer(plate);
        ResetPlateParticles(plate);
        EmitPlateParticles(plate, time, 1.01f);

        LeanTween.moveLocal(plate, endPos, time).setOnComplete(delegate (object x) {
            StopPlateParticles(plate);
            Helper.SetDefaultLayer(plate);
            ShowPlateHalo(plate, true, false);
            ShowFullPlate(plate, false);
        }).setEase(LeanTweenType.easeInBack);
    }

    /// <summary>
    /// Converts the first entry of the score viewport points to world space with the main camera,
    /// then raises it one unit in y. Its z is overwritten by the caller.
    /// </summary>
    private Vector3 GetPlateStartPos() {
        Vector3 position = Vector3.zero;
        position = Camera.main.ViewportToWorldPoint(CommonSpace.instance.gameController.gameEvents.scoreViewportPoints[0]);
        position.y += 1f;
        return position;
    }

    /// <summary>
    /// With the plate flag on, a plate with a "PS" particle child is created once and plays its
    /// entrance. With the flag off, the field is cleared before any animation, so the old plate
    /// finishes its exit on its own while a new one can be drawn.
    /// </summary>
    private void DrawPlate() {
        if (model.plate) {
            plateRemoved = false;
            if ((m_plate == null) && (platePrefab != null)) {
                m_plate = Instantiate(platePrefab) as GameObject;
                m_plate.transform.parent = transform;
                m_plate.transform.localPosition = new Vector3(0, 0, -0.1f);
                if (plateParticleSystemPrefab != null) {
                    var ps = Instantiate(plateParticleSystemPrefab) as GameObject;
                    ps.transform.parent = m_plate.transform;
                    ps.transform.localPosition = Vector3.zero;
                    ps.name = "PS";
                }

                StartEffectPlateAppearMove(m_plate);
            }
        } else if (m_plate != null) {
            GameObject plate = m_plate;
            m_plate = null;
            // A plate flagged as removed simply shrinks to zero and is destroyed together over
            // 0.75 seconds.
            if (plateRemoved) {
                plateRemoved = false;
                float destroyTime = 0.75f;
                Destroy(plate, destroyTime);
                LeanTween.scale(plate, Vector3.zero, destroyTime);
            } else {
                ShowFullPlate(plate, true);
                float duration = 0.75f;
                float delay = 0.5f;
                // Destruction at 1.25 seconds matches delay plus duration, so the plate disappears
                // as its path ends.
                Destroy(plate, duration + delay);
                Vector3 endPosition = GetEndPosition();
                endPosition.z = -3f;
                Helper.SetGameEffectLayer(plate);
                Vector3 startPosition = transform.position;
                // Both inner control points are the same point: 80% of the way in x and 30% of the
                // way in y, at z -3. With start (0, 0) and end (10, 5), x is 0 + 10 × 0.8 = 8 and
                // y is 0 + 5 × 0.3 = 1.5, giving (8, 1.5, -3).
                Vector3 targetPosition1 = new Vector3(startPosition.x + (-startPosition.x + endPosition.x) * 0.8f, startPosition.y + (-startPosition.y + endPosition.y) * 0.3f, endPosition.z);
                Vector3 targetPosition2 = new Vector3(startPosition.x + (-startPosition.x + endPosition.x) * 0.8f, startPosition.y + (-startPosition.y + endPosition.y) * 0.3f, endPosition.z);
                Vector3[] cubicPath = new Vector3[] { startPosition, targetPosition1, targetPosition2, endPosition };

                // After the half-second delay the plate moves 3 units along its local z, loses its
                // halo and pulses to double scale and back twice.
                LeanTween.delayedCall(delay, () => {
                    plate.transform.Translate(0, 0, -3f);
                    ShowPlateHalo(plate, false, false);
                    LeanTween.scale(plate, plate.transform.localScale * 2f, duration * 0.4f).setLoopPingPong().setLoopCount(2).setEase(LeanTweenType.easeOutQuad);
                });
                // A 0.05-second nudge of (0.4, 0.4) from the cell centre runs before the delayed
                // path, spin and pulse start.
                LeanTween.move(plate, transform.position + new Vector3(0.4f, 0.4f), 0.05f);
                LeanTween.move(plate, cubicPath, duration).setDelay(delay);
                LeanTween.rotateAround(plate, Vector3.back, 360f * 2, duration).setDelay(delay);

                // When a collect effect exists, the halo is hidden instantly and the effect plays
                // at the plate's current position for 3 seconds.
                if (plateCollectEffectPrefab != null) {
                    ShowPlateHalo(plate, false, true);
                    GameObject effect = Instantiate(plateCollectEffectPrefab, plate.transform.position, plateCollectEffectPrefab.transform.rotation) as GameObject;
                    effect.transform.parent = transform;
                    Destroy(effect, 3f);
                    if (effect.particleSystem != null) {
                        effect.particleSystem.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects both "SwordTile" and "SwordTileFull" children; exactly one of their renderers is
    /// left enabled.
    /// </summary>
    private void ShowFullPlate(GameObject plate, bool isFull) {
        var objectSimple = plate.transform.FindChild("SwordTile");
        var objectFull = plate.transform.FindChild("SwordTileFull");

        objectSimple.renderer.enabled = !isFull;
        objectFull.renderer.enabled = isFull;
    }

    private Vector3 GetEndPosition() {
        return m_gameController.GetAvatarPlatePosition();
    }

    /// <summary>
    /// Rebuilt on every call. A spawnPoint of 1 uses spawnPointPrefab, 2 uses
    /// monsterSpawnPointPrefab, and any other value leaves no marker.
    /// </summary>
    public void DrawSpawnPoint() {
        DestroyItem(ref m_spawnPoint);
        if ((m_model.spawnPoint == 1) && (m_spawnPoint == null) && (spawnPointPrefab != null)) {
            m_spawnPoint = Instantiate(spawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.03f);
        }
        else if ((m_model.spawnPoint == 2) && (m_spawnPoint == null) && (monsterSpawnPointPrefab != null)) {
            m_spawnPoint = Instantiate(monsterSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.03f);
        }
    }

    /// <summary>
    /// Cells with tutorSource 0 ignore the call. A real change moves the shared arrow and doubles
    /// the collider, 1.5 to 3 units by default, enlarging the clickable area.
    /// </summary>
    public void ShowTutorSource(bool show) {
        if (m_model.tutorSource == 0) {
            return;
        }
        if (m_isTutorSource != show) {
            TutorArrow(show);
            m_isTutorSource = show;
            SetColliderSize(show ? 2 : 1);
        }
    }

    /// <summary>
    /// Same as ShowTutorSource, gated by tutorTarget. Both share the single collider, so one flag
    /// turning off resets its size even if the other is still on.
    /// </summary>
    public void ShowTutorTarget(bool show) {
        if (m_model.tutorTarget == 0) {
            return;
        }
        if (m_isTutorTarget != show) {
            TutorArrow(show);
            m_isTutorTarget = show;
            SetColliderSize(show ? 2 : 1);
        }
    }

    /// <summary>
    /// The arrow is one component on the menu's game panel, shared by all cells. Hiding it from any
    /// cell hides it for every cell.
    /// </summary>
    private void TutorArrow(bool show) {
        if (show) {
            DFSpriteArrowDown arrow = MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>();
            arrow.ShowArrow(Camera.main.WorldToViewportPoint(transform.position));
        } else {
            DFSpriteArrowDown arrow = MenuController.instance.dfGame.GetComponent<DFSpriteArrowDown>();
            arrow.HideArrow();
        }
    }

    /// <summary>
    /// The bottom and left walls use the room model's wall view when there is one. Otherwise a
    /// point half a cell below or left of centre is used: a cell at y 3 with height 1.5 gives y
    /// 2.25. Other elements use the cell centre, and the returned Vector2 drops the viewport depth.
    /// </summary>
    public Vector2 GetViewportPosFor(GameInfoElement element) {
        Vector3 position = transform.position;
        switch (element) {
            case GameInfoElement.BWall:
                RoomModel viewModel = m_boardCells.GetRoomModel(m_model.row, m_model.col);
                if (viewModel.bottomWallView != null) {
                    position = viewModel.bottomWallView.transform.position;
                } else {
                    position.y -= height * 0.5f;
                }
                break;
            case GameInfoElement.LWall:
                viewModel = m_boardCells.GetRoomModel(m_model.row, m_model.col);
                if (viewModel.leftWallView != null) {
                    position = viewModel.leftWallView.transform.position;
                } else {
                    position.x -= width * 0.5f;
                }
                break;
        }
        return Camera.main.WorldToViewportPoint(position);
    }

    /// <summary>
    /// Called from OnDestroy. It hides the arrow instantly and tolerates a null game panel.
    /// </summary>
    private void HideTutorSource() {
        if (m_isTutorSource) {
            m_isTutorSource = false;
            dfControl game = MenuController.instance.dfGame;
            if (game != null) {
                game.GetComponent<DFSpriteArrowDown>().HideArrowInstantly();
            }
        }
    }

    private void HideTutorTarget() {
        if (m_isTutorTarget) {
            m_isTutorTarget = false;
            dfControl game = MenuController.instance.dfGame;
            if (game != null) {
                game.GetComponent<DFSpriteArrowDown>().HideArrowInstantly();
            }
        }
    }

    /// <summary>
    /// Base art is drawn only for cells without a direction, and only while no base view exists. It
    /// is a random tile with a random quarter-turn, main decor with an 80% chance placed within
    /// ±0.3 at a whole-degree angle from 0 to 359, and rare decor with a 15% chance placed within
    /// ±0.5. Cells that gain a direction lose all three.
    /// </summary>
    private void DrawView() {
        if (m_baseView == null && m_model.direction == Direction.None) {
            CellObjectSystem system = m_boardCells.GetCellObjectSystem();
            int viewIndex;
            if (system.cellBase.Length > 0) {
                viewIndex = UnityEngine.Random.Range(0, system.cellBase.Length);
                m_baseView = Instantiate(system.cellBase[viewIndex]) as GameObject;
                m_baseView.transform.parent = transform;
                m_baseView.transform.localPosition = new Vector3(0, 0, 0.5f);
                m_baseView.transform.localEulerAngles = new Vector3(180f, 0f, 90 * UnityEngine.Random.Range(0, 4));
            }
            if (system.cellDecorMain.Length > 0 && UnityEngine.Random.value < 0.8f) {
                float t = 0.3f;
                viewIndex = UnityEngine.Random.Range(0, system.cellDecorMain.Length);
                m_mainDecorView = Instantiate(system.cellDecorMain[viewIndex]) as GameObject;
                m_mainDecorView.transform.parent = transform;
                m_mainDecorView.transform.localPosition = new Vector3(UnityEngine.Random.Range(-t, t), UnityEngine.Random.Range(-t, t), 0.4f);
                m_mainDecorView.transform.localEulerAngles = new Vector3(180f, 0f, UnityEngine.Random.Range(0, 360));
            }
            if (system.cellDecorRare.Length > 0 && UnityEngine.Random.value < 0.15f) {
                float t = 0.5f;
                viewIndex = UnityEngine.Random.Range(0, system.cellDecorRare.Length);
                m_rareDecorView = Instantiate(system.cellDecorRare[viewIndex]) as GameObject;
                m_rareDecorView.transform.parent = transform;
                m_rareDecorView.transform.localPosition = new Vector3(UnityEngine.Random.Range(-t, t), UnityEngine.Random.Range(-t, t), 0.3f);
                m_rareDecorView.transform.localEulerAngles = new Vector3(180f, 0f, UnityEngine.Random.Range(0, 360));
            }
        }
        else if (m_baseView != null && m_model.direction != Direction.None) {
            DestroyItem(ref m_baseView);
            DestroyItem(ref m_mainDecorView);
            DestroyItem(ref m_rareDecorView);
        }
    }

	/// <summary>
	/// Works because SetModel accepts the model it already holds; with no model yet it returns at
	/// once.
	/// </summary>
	public void ModelChanged() {
		SetModel(m_model);
	}

    /// <summary>
    /// Runs only once per cell while the counter is 0, not while balls are moving, and only for an
    /// active cell. Neighbours are highlighted through HighlightOneForBomb, which applies its own
    /// checks and does not touch their counters.
    /// </summary>
    private void HighlightForBomb() {
        if (m_highlightedForBomb == 0 && m_gameController.state != GameState.MOVING && m_model.IsActive()) {
            m_highlightedForBomb++;
            HighlightOneForBomb();
            var cells = m_boardCells.GetAdjacentCellViews(m_model.row, m_model.col);
            foreach (CellView cell in cells) {
                cell.HighlightOneForBomb();
            }
        }
    }

    public void HighlightOneForBomb() {
        if (!m_model.highlighted && m_gameController.state != GameState.MOVING && m_model.IsActive()) {
            m_model.highlighted = true;
            DrawHighlight();
        }
    }

    /// <summary>
    /// Lowers the counter and clears this cell. Each neighbour then gets Unhighlight; since their
    /// counters stay 0, they simply clear themselves.
    /// </summary>
    private void UnhighlightForBomb() {
        if (m_model.highlighted) {
            m_highlightedForBomb--;
            m_model.highlighted = false;
            DrawHighlight();
            var cells = m_boardCells.GetAdjacentCellViews(m_model.row, m_model.col);
            foreach (CellView cell in cells) {
                cell.Unhighlight();
            }
        }
    }

    private void Highlight() {
        if (!m_model.highlighted && m_gameController.state != GameState.MOVING) {
            m_model.highlighted = true;
            DrawHighlight();
        }
    }

    /// <summary>
    /// A cell that started a bomb highlight clears the whole area; otherwise only this cell is
    /// cleared.
    /// </summary>
    public void Unhighlight() {
        if (m_model.highlighted) {
            if (m_highlightedForBomb > 0) {
                UnhighlightForBomb();
            } else {
                m_model.highlighted = false;
                DrawHighlight();
            }
        }
    }

    /// <summary>
    /// Unity calls this when the mouse is released over the same collider it was pressed on. If a
    /// click is accepted at 10.0, one at 10.3 is ignored and one at 10.6 passes. The click time is
    /// recorded only after the dialog checks pass.
    /// </summary>
    private void OnMouseUpAsButton() {
        if (Time.unscaledTime - m_lastClickTime < CLICK_INTERVAL) {
            return;
        }
        if (MenuController.instance.IsDialogOnScreen() || m_gameController.gameEvents.IsDialogOnScreen()) {
            return;
        }
        m_lastClickTime = Time.unscaledTime;
        // In the tutorial only the marked cells respond, and each successful step advances the
        // game state.
        if (m_gameController.isTutorial) {
            if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_SOURCE && m_model.tutorSource != 0) {
                BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
                if (ballModel != null && ballModel.view != null) {
                    ballModel.view.Click();
                    if (ballModel.selected) {
                        ClickEffect();
                        m_gameController.state = GameState.TUTOR_PLAYER_SOURCE_SELECTED;
                    }
                }
            } else if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_TARGET) {
                if (m_model.tutorTarget != 0) {
                    if (m_boardBalls.CanMoveToCell(m_model)) {
                        ClickEffect();
                        m_boardBalls.targetCell = m_model;
                        m_gameController.state = GameState.TUTOR_PLAYER_TARGET_SELECTED;
                    } else {
                        m_boardCells.NoPath(m_model.row, m_model.col);
                        m_gameController.state = GameState.TUTOR_PLAYER_TARGET_NOT_REACHABLE_SELECTED;
                    }
                }
            } else if (m_gameController.state == GameState.TUTOR_PLAYER_SELECT_INVENTORY_TARGET && m_model.tutorTarget != 0) {
                BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
                if (ballModel != null && ballModel.view != null) {
                    ballModel.view.Click();
                    // The ball click may itself switch the state to TUTOR_INVENTORY_START_MOVE; in
                    // that case the selected-target state is not set over it.
                    if (ballModel.selected && m_gameController.state != GameState.TUTOR_INVENTORY_START_MOVE) {
                        ClickEffect();
                        m_gameController.state = GameState.TUTOR_PLAYER_INVENTORY_TARGET_SELECTED;
                    }
                } else if (ballModel == null && m_model.IsForBall()) {
                    // No default branch here, so in this tutorial step an empty cell accepts only
                    // inventory use and never a normal move.
                    switch (Inventory.instance.selected) {
                        case InventoryType.Bomb:
                            BombClick();
                            break;
                        case InventoryType.Flag:
                            FlagClick();
                            break;
                        case InventoryType.Reducer:
                            ReducerClick();
                            break;
                    }
                }
            }
        }
        else {
            if (m_gameController.state == GameState.PLAYER_IDLE) {
                if (m_gameController.gameEvents.isSubInventoryClicked) {
                    return;
                }
                BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
                // On an empty cell that can hold a ball, the selected inventory item is used; with
                // nothing selected it becomes a move target through NormalClick.
                if (ballModel == null) {
                    if (m_model.IsForBall()) {
                        switch (Inventory.instance.selected) {
                            case InventoryType.Bomb:
                                BombClick();
                                break;
                            case InventoryType.Flag:
                                FlagClick();
                                break;
                            case InventoryType.Reducer:
                                ReducerClick();
                                break;
                            default:
                                NormalClick();
                                break;
                        }
                    }
                }
                else {
                    // On an occupied cell only the bomb applies; any other selection falls back to
                    // clicking the ball.
                    switch (Inventory.instance.selected) {
                        case InventoryType.Bomb:
                            BombClick();
                            break;
                        default:
                            if (ballModel.view != null) {
                                ballModel.view.Click();
                                if (ballModel.selected) {
                                    ClickEffect();
                                }
                            }
                            break;
                    }
                }
                // Reached on every idle click that got past the sub-inventory check, including
                // clicks on cells that cannot hold a ball.
                m_gameController.OnCellClick();
            }
            else if (m_gameController.state == GameState.HELP) {
                BallModel ballModel = m_boardBalls.GetBallModel(m_model.row, m_model.col);
                String tooltip = m_model.tooltip;
                // With a ball present, the tooltip is the ball's tooltip, a space, then the cell's
                // tooltip.
                String fulltip = ballModel == null ? tooltip : ballModel.GetTooltip(m_gameController.boardData) + " " + tooltip;
                m_gameController.ShowHelp(fulltip);
            }
        }       
    }

    private void SetInventoryStartMoveState() {
        if (m_gameController.isTutorial) {
            m_gameController.state = GameState.TUTOR_INVENTORY_START_MOVE;
        } else {
            m_gameController.state = GameState.INVENTORY_START_MOVE;
        }
    }

    /// <summary>
    /// A cell that already has a flag ignores the click; otherwise it becomes the inventory target
    /// and the move state starts.
    /// </summary>
    private void FlagClick() {
        if (m_model.flag) {
            return;
        }
        ClickEffect();
        m_boardBalls.SetInventoryTarget(m_model.row, m_model.col);
        SetInventoryStartMoveState();
    }

    /// <summary>
    /// The check does not depend on this cell. On failure the selection is cleared and the
    /// controller is told the reducer was deselected.
    /// </summary>
    private void ReducerClick() {
        if (m_boardBalls.CanUseReducer()) {
            ClickEffect();
            SetInventoryStartMoveState();
        } else {
            Inventory.instance.ClearSelection();
            CommonSpace.instance.gameController.OnDeselectInventory(InventoryType.Reducer);
        }
    }

    /// <summary>
    /// On success the blast area is highlighted and the move state starts; otherwise NoPath gives
    /// feedback on this cell.
    /// </summary>
    private void BombClick() {
        if (m_boardBalls.CanUseBomb(m_model.row, m_model.col)) {
            ClickEffect();
            HighlightForBomb();
            SetInventoryStartMoveState();
        } else {
            m_boardCells.NoPath(m_model.row, m_model.col);
        }
    }

    /// <summary>
    /// On a reachable cell the model is marked selected and becomes the target, and the state
    /// switches to PLAYER_STEP. Otherwise the selection is cleared, and NoPath feedback appears
    /// only if HasSelectedBall still reports true afterwards.
    /// </summary>
    private void NormalClick() {
        if (m_boardBalls.CanMoveToCell(m_model)) {
            ClickEffect();
            m_model.selected = true;
            m_boardBalls.targetCell = m_model;
            m_gameController.state = GameState.PLAYER_STEP;
        }
        else {
            m_boardBalls.ClearSelection();
            if (m_boardBalls.HasSelectedBall()) {
                m_boardCells.NoPath(m_model.row, m_model.col);
            }
        }
    }
}
