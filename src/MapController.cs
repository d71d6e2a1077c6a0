/*
 * Drives a level-select map drawn on a ground object that turns like a drum about its local x
 * axis. It builds the map from a prefab, turns marker children into checkpoint objects, and lets
 * the player spin the map by dragging or flinging and open a level by tapping a checkpoint. Each
 * full turn is one cycle of levels: two HalfMap instances each show the checkpoints of one cycle,
 * and as the drum passes reference angles the cycle counters change and ChangeHalf repaints a half
 * for its new cycle. Update runs a state machine in m_state: StartRoll waits for a press and
 * applies fling inertia, Roll follows the drag, Tap confirms the release, OpenLevel starts the
 * level, and AutoRotation spins the drum by itself. BuildMap needs Start to have set
 * m_isInitialized, and OnHideMap destroys the map while keeping its rotation for the next
 * OnShowMap.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MapController : MonoBehaviour
{
    public GameObject roadPrefab;
    /// <summary>
    /// Instantiated under every checkpoint object. ValidateCheckPoint and ValidateTap take the
    /// parent of a raycast hit as the checkpoint, which matches this child layout.
    /// </summary>
    public GameObject checkPointColliderPrefab;
    public GameObject checkPointPrefab;
    public GameObject levelNumPrefab;
    public GameObject levelNamePrefab;
    public GameObject levelStarsPrefab;
    public GameObject mapWizardPrefab;
    public GameObject mapCurrentEffectPrefab;

    /// <summary>
    /// Checkpoint materials chosen by ShowState: currentMaterial for the model's current
    /// checkpoint, and the road variants when the model reports the name as a road.
    /// </summary>
    public Material currentMaterial;
    public Material unlockedMaterial;
    public Material lockedMaterial;
    public Material unlockedRoadMaterial;
    public Material lockedRoadMaterial;

    /// <summary>
    /// Degrees of drum turn per screen pixel of vertical drag, after dividing by
    /// ScreenSettings.instance.factor. At 0.05, a 20-pixel drag at factor 1 turns the map 1°. The
    /// fling velocity uses the same scale.
    /// </summary>
    public float rotationSpeed = 0.05f;
    /// <summary>
    /// Length of the raycast used to pick checkpoints under the pointer.
    /// </summary>
    public float tapMaxDistance = 17f;

    private GameObject m_map;
    private MapDecorator m_mapDecorator;
    private DFMapEvents m_mapMenuEvents;
    private MapGUI m_mapGUI;
    private LivesSystem m_livesSystem;

    private MapModel m_model;

    private MapState m_state;
    private MapState oldState;

    /// <summary>
    /// Drag bookkeeping. m_startPos is the press point, and its y is moved to the pointer on each
    /// drag frame. m_velocityPos and m_startTime are resampled every 0.3 s, so the fling reflects
    /// only the end of the drag. m_endVelocity is the fling speed in degrees per second, applied
    /// while no button is held.
    /// </summary>
    private Vector3 m_startPos;
    private float m_startTime;
    private Vector3 m_velocityPos;
    private float m_endVelocity;
    /// <summary>
    /// Drum rotation at the last crossing check. RotateMap and AutoRotate compare against it to
    /// detect passing a reference angle, so callers refresh it right before each turn.
    /// </summary>
    private Quaternion m_oldCurrentRotation;

    private bool m_startDrag;

    /// <summary>
    /// Handed to MapDeformer in BuildMap and exposed through dictNameToAngle.
    /// </summary>
    private IDictionary<string, float> m_dictNameToAngle = new Dictionary<string, float>();

    /// <summary>
    /// Checkpoint object picked at press time. It is cleared when a drag starts or when the release
    /// does not confirm it.
    /// </summary>
    private GameObject m_selectedCheckPoint;
    private Vector3 m_startTapPosition;

    private Quaternion m_mapCurrentRotation;

    private GameObject m_mapGround;
    /// <summary>
    /// m_checkPointNames is sorted, m_mapCheckPointNameToIndex keeps the order among the ground's
    /// children, and m_checkPoints holds the instantiated checkpoint objects.
    /// </summary>
    private IList<string> m_checkPointNames;
    private IDictionary<string, int> m_mapCheckPointNameToIndex;
    private IList<GameObject> m_checkPoints;

    private GameObject m_bird;
    private GameObject m_birdPath;

    private GameObject m_dustParticles;

    private bool m_isInitialized;

    private bool m_isEditorMode;
    private bool m_isEditorPlayMode;
    /// <summary>
    /// Counters for three quick presses in the top-left corner (m_pwdCounter) or the top-right
    /// corner (m_codeCounter). m_pwdTime is when the current series began.
    /// </summary>
    private int m_pwdCounter = 0;
    private int m_codeCounter = 0;
    private float m_pwdTime = 0;

    /// <summary>
    /// Cycle bookkeeping. m_cycleCount is the model's number of cycles. m_cycleCounter counts
    /// passes of the start angle and is what ShowCycle displays. m_cycleEndCounter counts passes of
    /// the end angle. m_cycleCounter_1 is the cycle shown on half 2 and m_cycleCounter_2 the one
    /// shown on half 1; they are usually one apart.
    /// </summary>
    private int m_cycleCount = 1;
    private int m_cycleCounter = 1;
    private int m_cycleEndCounter = 1;
    private int m_cycleCounter_1;
	private int m_cycleCounter_2 = 1;

    /// <summary>
    /// Set by EndAutoRotation so that StartNewGame or ShowGame snaps the drum to the current
    /// checkpoint before the game view opens.
    /// </summary>
    private bool m_isNeedRotateToCurrent = false;

    /// <summary>
    /// Two halves numbered 1 and 2, indexed as halfNum - 1. A half whose cycle is -1 is repainted
    /// by UpdateHalfCheckpoints on the next ChangeHalf.
    /// </summary>
    private HalfMap[] m_halfMaps = new HalfMap[]
    {
        new HalfMap(1),
        new HalfMap(2),
    };

    /// <summary>
    /// The ground rotation at build time, and the same rotation turned ANGLE_END degrees further
    /// about x. RotateMap snaps to these at the first and last cycle.
    /// </summary>
    private Quaternion m_initialRotation;
    private Quaternion m_endRotation;

    /// <summary>
    /// Reference angles, each the Atan2(y, z) in degrees of Vector3.back under a rotation: the
    /// start, the end, and the marks 90° and 270° past the start where the halves switch cycles.
    /// </summary>
    private float m_angleInit;
    private float m_angleStop;

    private float m_angle_1;
    private float m_angle_2;

    /// <summary>
    /// Degrees per second for AutoRotate. At 7, the 10-degree check step comes round about every
    /// 1.43 s.
    /// </summary>
    private const float AUTO_ROTATION_ANGULAR_VELOCITY = 7;
    private float m_autoRotateAngle;

    /// <summary>
    /// World z a checkpoint must be below to be clickable. ShowNearbyLevelNames shows names only
    /// below this minus 3, that is -7.
    /// </summary>
    public const float MAX_CLICKABLE_CHECKPOINT_Z = -4f;

    


    /// <summary>
    /// Editing makes every valid checkpoint selectable and loads boards through BoardDataFile. With
    /// isEditorPlayMode also set, taps follow the play rules while boards still load that way.
    /// </summary>
    public bool isEditorMode
    {
        get { return m_isEditorMode; }
        set { m_isEditorMode = value; }
    }

    public bool isEditorPlayMode
    {
        get { return m_isEditorPlayMode; }
        set { m_isEditorPlayMode = value; }
    }

    private int cycleToShow
    {
        get { return m_cycleEndCounter; }
    }

    public DFMapEvents mapEvents
    {
        get { return m_mapMenuEvents; }
    }

    public IDictionary<string, float> dictNameToAngle
    {
        get { return m_dictNameToAngle; }
    }

    
    // Use this for initialization
    void Start()
    {
        if (Settings.isPlayerVersion)
        {
            CommonSpace.instance.backOffice.GameAnaliticsFirstMap();
        }

        Input.simulateMouseWithTouches = true; // необходимо для правильной обработки тачей без мульти-тача
        ScreenSettings.instance.Init();

        m_mapDecorator = GetComponent<MapDecorator>();
        m_mapMenuEvents = MenuController.instance.dfMapMenu.GetComponent<DFMapEvents>();
        m_livesSystem = GameObject.FindWithTag("LivesSystem").GetComponent<LivesSystem>();
        m_mapGUI = GetComponent<MapGUI>();

        // The model is shared through CommonSpace, so other code sees the same current level and
        // cycle data.
        m_model = CommonSpace.instance.mapModel;
        m_checkPoints = new List<GameObject>();

        m_mapCurrentRotation = Quaternion.identity;

        // Must be set before BuildMap, which returns at once while it is false.
        // UpdateHalfCheckpoints also checks it.
        m_isInitialized = true;

        BuildMap();
        


        // On level 1 the drum spins by itself until EndAutoRotation. Otherwise it animates from
        // the first cycle's view to the current checkpoint.
        if (m_model.GetCurrentLevelNum() == 1)
        {
            StartAutoRotation();
        }
        else
        {
            ShowNearbyLevelNames();
            AnimateToCurrent();
        }
        
    }

    /// <summary>
    /// Offsets added to the ground's x Euler angle for the end mark and the two half-switch marks.
    /// ANGLE_1 is also reused to tilt the number and star labels.
    /// </summary>
    private const float ANGLE_END = 350;
    private const float ANGLE_1 = 90;
    private const float ANGLE_2 = 270;

    /// <summary>
    /// Builds the map once per show. A call while m_map exists, or any call before Start, returns
    /// at once.
    /// </summary>
    private void BuildMap()
    {
        
        
        if (m_map != null || !m_isInitialized)
        {
            return;
        }
        
        GameObject mapObj = (GameObject) Resources.Load("Prefabs/map_forest");
        m_map = Instantiate(mapObj) as GameObject;
        m_map.transform.parent = transform.parent;
        m_mapGround = GameObject.FindWithTag("MapGround");

        // The end rotation is the initial one turned 350° further about x, so the end mark sits
        // 10° short of a full turn.
        m_initialRotation = m_mapGround.transform.localRotation;
        Vector3 euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_END;
        m_endRotation = Quaternion.Euler(euler);


        euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_1;
        Quaternion rotation_1 = Quaternion.Euler(euler);

        euler = m_initialRotation.eulerAngles;
        euler.x += ANGLE_2;
        Quaternion rotation_2 = Quaternion.Euler(euler);


        // Each reference angle uses the same measure that RotateMap, AutoRotate and
        // UpdateCycleCountersForRotation take of the live rotation, so all comparisons by
        // Mathf.DeltaAngle share one frame of reference.
        Vector3 v_1 = m_initialRotation * Vector3.back;
        Vector3 v_2 = m_endRotation * Vector3.back;

        Vector3 innerRotationAngle_1 = rotation_1 * Vector3.back;
        Vector3 innerRotationAngle_2 = rotation_2 * Vector3.back;

        m_angleInit = Mathf.Atan2(v_1.y, v_1.z) * Mathf.Rad2Deg;
        m_angleStop = Mathf.Atan2(v_2.y, v_2.z) * Mathf.Rad2Deg;

        m_angle_1 = Mathf.Atan2(innerRotationAngle_1.y, innerRotationAngle_1.z) * Mathf.Rad2Deg;
        m_angle_2 = Mathf.Atan2(innerRotationAngle_2.y, innerRotationAngle_2.z) * Mathf.Rad2Deg;

        Transform tr = transform.parent.FindChild("fx_map_dust");
        if (tr != null)
        {
            m_dustParticles = tr.gameObject;
        }

        // Order matters. Roads and deformation run on the ground first, then decoration. Then the
        // checkpoint names are collected and the model is initialised with them, after which the
        // cycle count and checkpoint objects are built.
        MapUpdater mapUpdater = new MapUpdater(m_mapGround, roadPrefab);
        mapUpdater.Execute();

        MapDeformer mapDeformer = new MapDeformer(m_mapGround, m_dictNameToAngle);
        mapDeformer.Execute();

        m_mapDecorator.DecorateMap();

        GetAllCheckPointNames();

        m_model.Init(m_isEditorMode, m_checkPointNames, m_mapCheckPointNameToIndex);

        UpdateCycleCount();

        // m_checkPoints may still hold entries from an earlier build, so it is emptied before the
        // new checkpoint objects are added.
        m_checkPoints.Clear();
        InitAllCheckPoints();

        m_halfMaps[0].SetCheckPoints(m_checkPoints);
        m_halfMaps[1].SetCheckPoints(m_checkPoints);

        // -1 matches no cycle, so the next ChangeHalf on each half repaints it.
        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;

        // Identity is treated as "nothing saved by CleanUpMap". Otherwise the drum resumes the
        // rotation it had when the map was hidden.
        if (m_mapCurrentRotation != Quaternion.identity)
        {
            m_mapGround.transform.localRotation = m_mapCurrentRotation;
        }
    }

    /// <summary>
    /// Destroys the map instance and drops the checkpoint references, keeping the ground's rotation
    /// in m_mapCurrentRotation for BuildMap. Does nothing when no map is built.
    /// </summary>
    private void CleanUpMap()
    {
        if (m_map != null)
        {
            m_mapCurrentRotation = m_mapGround.transform.localRotation;

            m_mapGround = null;

            Destroy(m_map);
            m_map = null;

            m_checkPoints.Clear();

            m_halfMaps[0].CleanUp();
            m_halfMaps[1].CleanUp();

            m_mapDecorator.CleanUp();
        }
    }

    /// <summary>
    /// Reads the cycle count from the model and, if the counters point past it, shifts them back by
    /// the excess. For example, with m_cycleCounter 4, m_cycleEndCounter 4 and a new count of 2,
    /// both become 2 and the halves get cycles 1 and 2.
    /// </summary>
    private void UpdateCycleCount()
    {
        m_cycleCount = m_model.GetCycleCount(1);

        if (m_cycleCounter > m_cycleCount)
        {
            m_cycleEndCounter -= (m_cycleCounter - m_cycleCount);
            m_cycleCounter = m_cycleCount;

            m_cycleCounter_1 = m_cycleCounter - 1;
            m_cycleCounter_2 = m_cycleCounter;
        }
        
        // для того чтобы эвент отработал после GUI.Awake
        LeanTween.delayedCall(0.1f, () => { m_mapMenuEvents.ShowCycle(m_cycleCounter, m_cycleCount);});
    }

    //иногда контрольная точка и название уровня появляющихся рядом с ней исчезают
    //не ясно с чем это связано. Поэтому добавлен этот метод и вызывается перед его показом
    private void ShowNearbyLevelNames()
    {
        // Visibility depends on world z. The method is therefore re-run through InvokeRepeating
        // while the drum moves, and again after it stops.
        if (m_checkPoints == null || m_checkPoints.Count == 0)
        {
            return;
        }

        for (int j = 0; j < m_halfMaps.Length; j++)
        {
            HalfMap halfMap = m_halfMaps[j];
            int cycleNum = halfMap.cycle;
            for (int i = 0; i < halfMap.checkPoints.Count; i++)
            {
                GameObject obj = halfMap.checkPoints[i];
                string objectName = null;
                Transform childTransform = null;

                objectName = "LevelName";
                childTransform = obj.transform.FindChild(objectName);
                if (childTransform != null)
                {
                    // Names appear only in the full version, and only for checkpoints with world z
                    // below -7.
                    childTransform.renderer.enabled = (Settings.isFullVersion ? obj.transform.position.z < MAX_CLICKABLE_CHECKPOINT_Z - 3f : false);
                }

                objectName = "LevelNum";
                childTransform = obj.transform.FindChild(objectName);
                if (childTransform != null)
                {
                    // Numbers appear for checkpoints with z below 0 when the version is full, or
                    // when the checkpoint is current or unlocked in its half's cycle.
                    childTransform.renderer.enabled = obj.transform.position.z < 0.0f && 
                        (Settings.isFullVersion || m_model.IsCurrent(obj.name, cycleNum) || m_model.IsUnlocked(obj.name, cycleNum, false));
                }
            }
        }
    }

    /// <summary>
    /// Hides every name and number label before auto rotation. It walks the flat checkpoint list
    /// rather than the halves.
    /// </summary>
    private void HideLevelNums()
    {
        if (m_checkPoints == null)
        {
            return;
        }

        foreach (GameObject checkPoint in m_checkPoints)
        {
            string objectName;
            Transform childTransform;

            objectName = "LevelName";
            childTransform = checkPoint.transform.FindChild(objectName);
            if (childTransform != null)
            {
                childTransform.renderer.enabled = false;
            }

            objectName = "LevelNum";
            childTransform = checkPoint.transform.FindChild(objectName);
            if (childTransform != null)
            {
                childTransform.renderer.enabled = false;
            }
        }
    }


    // Update is called once per frame
    void Update()
    {
        // Only StartRoll, Roll, Tap, OpenLevel and AutoRotation do work per frame. The other
        // states wait for a public call or a tween callback to change m_state.
        switch (m_state)
        {
            case MapState.StartRoll:
                StartRoll();
                break;
            case MapState.Roll:
                Roll();
                break;
            case MapState.Tap:
                ValidateTap();
                break;
            case MapState.OpenLevel:
                TryOpenLevel();
                break;
            case MapState.EditCheckPointMenu:
                break;
            case MapState.Disabled:
                break;
            case MapState.AnimateToCurrent:
                break;
            case MapState.AutoRotation:
                AutoRotate();
                break;
        }
    }

    public MapModel model
    {
        get { return m_model; }
    }

    /// <summary>
    /// Called when the map becomes visible. Rebuilds the map if OnHideMap destroyed it, leaves
    /// editor mode in the player version, and repaints both halves for the stored cycles.
    /// </summary>
    public void OnShowMap()
    {
        BuildMap();

        if (Settings.isPlayerVersion)
        {
            if (m_isEditorMode)
            {
                UpdateMode(false);
            }
        }

        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
	    // Half 1 shows m_cycleCounter_2 and half 2 shows m_cycleCounter_1, the pairing used at
	    // every ChangeHalf call.
	    ChangeHalf(1, m_cycleCounter_2);
        ChangeHalf(2, m_cycleCounter_1);
        ShowNearbyLevelNames();

        CommonSpace.instance.regularGiftSystem.ProcessAssignActualGift();

        // A disabled map, such as one behind the buy-lives dialog, stays disabled.
        if (m_state != MapState.Disabled)
        {
            m_state = MapState.StartRoll;
        }
    }

    public void OnHideMap()
    {
        CleanUpMap();
    }

    private void ShowDust(bool show)
    {
        if (m_dustParticles != null)
        {
            m_dustParticles.SetActive(show);
        }
    }

    /// <summary>
    /// Snaps the drum, without animation, so the current level's checkpoint faces a fixed
    /// direction, and repaints both halves.
    /// </summary>
    private void ShowCurrent()
    {
        if (m_model == null)
        {
            return;
        }

        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;

        GameObject currentCheckPoint = null;
        int currentLevelNum = m_model.GetCurrentLevelNum();
        int cycle = m_model.GetCycle(currentLevelNum);

        float last_m_cycleCounter_1 = m_cycleCounter_1;
        float last_m_cycleCounter_2 = m_cycleCounter_2;

        // Counters are derived from the rotation before the snap, using the current level's cycle
        // as the base.
        UpdateCycleCountersForCurrentRotation(cycle);

        ChangeHalf(2, m_cycleCounter_1);
        ChangeHalf(1, m_cycleCounter_2);

        string checkPointName = m_model.GetCurrentCheckpoint(cycle);
        if (checkPointName != null)
        {
            currentCheckPoint = m_halfMaps[0].GetCheckPoint(checkPointName);
            if (currentCheckPoint == null)
            {
                currentCheckPoint = m_halfMaps[1].GetCheckPoint(checkPointName);
            }
        }

        if (currentCheckPoint != null)
        {
            // The checkpoint's empty holder carries its position on the ground. Dropping x leaves
            // a direction in the y-z plane the drum turns in. FromToRotation turns that direction
            // onto a fixed target, and a 1° turn about x is then added.
            Vector3 checkPointCurrentPos = currentCheckPoint.transform.parent.localPosition;
            checkPointCurrentPos.x = 0;

            Quaternion rotationAngle = Quaternion.FromToRotation(checkPointCurrentPos, new Vector3(0f, 31.8f, 13.4f));
            Quaternion innerRotationAngle = Quaternion.AngleAxis(1f, Vector3.right);

            Quaternion QuatRot = m_initialRotation * rotationAngle * innerRotationAngle;

            m_mapGround.transform.localRotation = QuatRot;
        }

        m_isNeedRotateToCurrent = false;
    }

    /// <summary>
    /// Spins the drum from the first cycle's view to the current checkpoint, adding one full turn
    /// per cycle beyond the first, then hands control back to StartRoll.
    /// </summary>
    private void AnimateToCurrent()
    {
        if (m_model == null)
        {
            return;
        }

        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;

        GameObject currentCheckPoint = null;
        int currentLevelNum = m_model.GetCurrentLevelNum();
        int cycle = m_model.GetCycle(currentLevelNum);

        // Counters start from cycle 1 here. The real cycle is applied halfway through the tween
        // and again at its end.
        UpdateCycleCountersForCurrentRotation(1);
        ChangeHalf(2, m_cycleCounter_1);
        ChangeHalf(1, m_cycleCounter_2);

        string checkPointName = m_model.GetCurrentCheckpoint(cycle);
        if (checkPointName != null)
        {
            currentCheckPoint = m_halfMaps[0].GetCheckPoint(checkPointName);
            if (currentCheckPoint == null)
            {
                currentCheckPoint = m_halfMaps[1].GetCheckPoint(checkPointName);
            }
        }

        if (currentCheckPoint != null)
        {
            Vector3 checkPointCurrentPos = currentCheckPoint.transform.parent.localPosition;
            checkPointCurrentPos.x = 0;

            Quaternion rotationAngle = Quaternion.FromToRotation(checkPointCurrentPos, new Vector3(0f, 31.8f, 13.4f));


            // In AnimateToCurrent, Update does nothing, so drags are ignored until the tween
            // completes. The shared isMapAnimateToCurrent flag reports the same to other code.
            m_state = MapState.AnimateToCurrent;
            CommonSpace.instance.isMapAnimateToCurrent = true;

            // Labels are refreshed every 0.5 s during the spin because checkpoint z keeps
            // changing.
            RepeatShowNearbyLevelNames();
            Quaternion innerRotationAngle = Quaternion.AngleAxis(1f, Vector3.right);
            Quaternion targetMapRotation = m_initialRotation * rotationAngle * innerRotationAngle;

            Vector3 v_1 = m_mapGround.transform.localRotation * Vector3.up;
            Vector3 v_2 = targetMapRotation * Vector3.up;

            float angle_1 = Mathf.Atan2(v_1.y, v_1.z) * Mathf.Rad2Deg;
            float angle_2 = Mathf.Atan2(v_2.y, v_2.z) * Mathf.Rad2Deg;

            // The turn is forced negative and lengthened by a full turn per extra cycle. A delta
            // of +30 in cycle 1 gives -330; a delta of -40 in cycle 3 gives -40 - 720 = -760.
            float v = Mathf.DeltaAngle(angle_1, angle_2);

            if (v > 0)
            {
                v = v - 360;
            }

            if (cycle > 1)
            {
                v = v - 360 * (cycle - 1);
            }

            ShowDust(false);
            bool despx = false;
            // Four seconds per full turn, with a minimum of one second: -330 takes about 3.67 s,
            // and -760 about 8.44 s.
            float duration = Mathf.Max(1, Mathf.Abs(v / 360f) * 4f);
            LeanTween.rotateAround(m_mapGround, Vector3.right, v, duration)
                .setEase(LeanTweenType.easeInOutExpo)
                .setOnComplete((x) =>
                {
                    m_halfMaps[0].cycle = -1;
                    m_halfMaps[1].cycle = -1;

                    // At the end, the counters are taken from the final rotation with the level's
                    // real cycle, and both halves are repainted.
                    UpdateCycleCountersForCurrentRotation(cycle);
                    ChangeHalf(1, m_cycleCounter_2);
                    ChangeHalf(2, m_cycleCounter_1);
                    StopRepeatShowNearbyLevelNames();
                    CommonSpace.instance.isMapAnimateToCurrent = false;
                    m_state = MapState.StartRoll;
                    ShowDust(true);
                    m_isNeedRotateToCurrent = false;
                });

            // Halfway through, the halves switch to what the target rotation needs, so the right
            // cycle is already drawn as the drum arrives. This is skipped if the tween has already
            // finished.
            LeanTween.delayedCall((duration * 0.5f), () =>
            {
                if (LeanTween.isTweening(m_mapGround))
                {
                    m_halfMaps[0].cycle = -1;
                    m_halfMaps[1].cycle = -1;

                    UpdateCycleCountersForRotation(targetMapRotation, cycle);
                    ChangeHalf(1, m_cycleCounter_2);
                    ChangeHalf(2, m_cycleCounter_1);
                }
            });
        }
    }

    /// <summary>
    /// Re-initialises the map only when the mode actually changes.
    /// </summary>
    public void UpdateMode(bool isEditorMode)
    {
        if (m_isEditorMode != isEditorMode)
        {
            m_isEditorMode = isEditorMode;

            FullUpdateMap();
        }
    }

    /// <summary>
    /// Rebuilds the model data for the current mode and repaints both halves without moving the
    /// drum.
    /// </summary>
    public void FullUpdateMap()
    {
        m_model.Init(m_isEditorMode, m_checkPointNames, m_mapCheckPointNameToIndex);
        UpdateCycleCount();

        m_halfMaps[0].cycle = -1;
        m_halfMaps[1].cycle = -1;
        ChangeHalf(1, m_cycleCounter_2);
        ChangeHalf(2, m_cycleCounter_1);
    }

    public void ResetState()
    {
        m_state = MapState.StartRoll;
    }

    public void ExitCheckPointMenu()
    {
        if (m_state == MapState.EditCheckPointMenu)
        {
            m_state = MapState.StartRoll;
        }
    }

    /// <summary>
    /// Enabling only leaves the Disabled state, so it does not interrupt a drag, tap or animation
    /// in progress.
    /// </summary>
    public void EnableMap(bool enable)
    {
        if (enable)
        {
            if (m_state == MapState.Disabled)
            {
                m_state = MapState.StartRoll;
            }
        }
        else
        {
            m_state = MapState.Disabled;
        }
    }

    /// <summary>
    /// Idle state. A press either counts toward a corner series or starts a possible drag or tap.
    /// With no press, the last fling keeps turning the drum and slows it down.
    /// </summary>
    private void StartRoll()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_endVelocity = 0;
            m_startDrag = false;
            m_startPos = Input.mousePosition;
            m_startTime = Time.time;
            m_velocityPos = m_startPos;

            float factor = ScreenSettings.instance.factor;

            // Screen y grows upward, so this tests for a press in the top 40·factor pixels. The
            // left and right 40·factor pixels are counted separately.
            if (Settings.isPlayerVersion && m_startPos.y > (ScreenSettings.height - 40) * factor)
            {
                if (m_startPos.x < 40 * factor)                
                {
                    // A series restarts when more than one second has passed since it began, and
                    // later presses do not move m_pwdTime. Presses at 0, 0.4 and 0.8 s complete a
                    // series, while a third press at 1.2 s starts a new one. Restarting one corner
                    // zeroes the other corner's count.
                    if (Time.time - m_pwdTime > 1f)
                    {
                        m_pwdTime = Time.time;
                        m_pwdCounter = 1;
                        m_codeCounter = 0;

                    } else
                    {
                        m_pwdCounter++;
                    }
                }

                if (m_startPos.x > (ScreenSettings.width - 40) * factor)
                {
                    if (Time.time - m_pwdTime > 1f)
                    {
                        m_pwdTime = Time.time;
                        m_pwdCounter = 0;
                        m_codeCounter = 1;
                    }
                    else
                    {
                        m_codeCounter++;
                    }
                }
            }


            // Three presses finish a series: the map is disabled and the matching menu is shown.
            if (m_pwdCounter >= 3)
            {
                m_pwdCounter = 0;
                m_codeCounter = 0;
                m_state = MapState.Disabled;
                m_mapMenuEvents.ShowPwd();

            } else if (m_codeCounter >= 3)
            {
                m_pwdCounter = 0;
                m_codeCounter = 0;

                m_state = MapState.Disabled;
                m_mapMenuEvents.ShowCode();
            } else if (!m_mapMenuEvents.ComponentUnderMouse)
            {
                m_oldCurrentRotation = m_mapGround.transform.localRotation;
                // The checkpoint under the press is remembered now. Roll clears it if the press
                // turns into a drag.
                ValidateCheckPoint();

                ShowDust(false);
                m_state = MapState.Roll;
            }
        }
        else
        {
            // Fling inertia. Lerp with t = 2·deltaTime removes that fraction of the speed each
            // frame, about 3.3% at 60 fps. The fling ends when the speed drops below a tenth of
            // that fraction, about 0.0033 °/s at 60 fps.
            if (m_endVelocity != 0)
            {                
                m_oldCurrentRotation = m_mapGround.transform.localRotation;

                float delta = Time.deltaTime * 2;
                m_endVelocity = Mathf.Lerp(m_endVelocity, 0, delta);

                if (Mathf.Abs(m_endVelocity) < delta * 0.1f)
                {
                    ShowDust(true);
                    m_endVelocity = 0;
                    // The repeating label refresh started by the drag is stopped, and labels are
                    // placed for the final rotation.
                    CancelInvoke("ShowNearbyLevelNames");
                    ShowNearbyLevelNames();
                }
                else
                {
                    RotateMap(m_endVelocity * Time.deltaTime);
                }
            }
        }

        
    }

    /// <summary>
    /// Re-runs ShowNearbyLevelNames every 0.5 s, first after 0.5 s, until
    /// StopRepeatShowNearbyLevelNames cancels it.
    /// </summary>
    private void RepeatShowNearbyLevelNames()
    {
        InvokeRepeating("ShowNearbyLevelNames", 0.5f, 0.5f);
    }

    private void StopRepeatShowNearbyLevelNames()
    {
        CancelInvoke("ShowNearbyLevelNames");
        ShowNearbyLevelNames();
    }

    /// <summary>
    /// Follows the held pointer. Vertical motion beyond 4·factor pixels turns the press into a
    /// drag. On release, a still-selected checkpoint goes to Tap; otherwise the last motion becomes
    /// a fling.
    /// </summary>
    private void Roll()
    {
        Vector3 intPos = Input.mousePosition;

        bool haveMouseButton = Input.GetMouseButton(0);


        if (haveMouseButton)
        {
            m_endVelocity = 0;

            // Once dragging, the press no longer counts as a tap.
            if (!m_startDrag && Mathf.Abs(m_startPos.y - intPos.y) > ScreenSettings.instance.factor * 4)
            {
                m_startDrag = true;
                m_selectedCheckPoint = null;

                RepeatShowNearbyLevelNames();
            }

            if (m_startDrag)
            {
                // The velocity sample point moves every 0.3 s, so the fling speed is measured over
                // roughly the last 0.3 s of the drag at most.
                if (Time.time > m_startTime + 0.3f)
                {
                    m_startTime = Time.time;
                    m_velocityPos = intPos;
                }

                m_oldCurrentRotation = m_mapGround.transform.localRotation;

                // The angle is relative to the previous frame, since m_startPos.y is moved to the
                // pointer after each turn.
                float angle = (m_startPos.y - intPos.y) / ScreenSettings.instance.factor * rotationSpeed;
                RotateMap(angle);
                m_startPos.y = intPos.y;
                
            }
        }
        else 
        {
            if (Input.GetMouseButtonUp(0))
            {
                m_startDrag = false;

                if (m_selectedCheckPoint != null)
                {
                    m_state = MapState.Tap;

                    StopRepeatShowNearbyLevelNames();
                }
                else
                {
                    // Fling speed in degrees per second. From a sample at y 500 to a release at y
                    // 300, 0.2 s later, with factor 1 and rotationSpeed 0.05, it is 200 / 0.2 ×
                    // 0.05 = 50.
                    m_endVelocity = (m_velocityPos.y - intPos.y) / ScreenSettings.instance.factor
                        / (Time.time - m_startTime) * rotationSpeed;

                    if (m_endVelocity == 0f)
                    {
                        StopRepeatShowNearbyLevelNames();
                        ShowDust(true);
                    }

                    m_state = MapState.StartRoll;
                }
            }
            else
            {
                // The button is neither held nor just released, so the drag ends without a fling.
                m_state = MapState.StartRoll;
            }
        }
    }

    private void UpdateCycleCountersForCurrentRotation(int cycle)
    {
        UpdateCycleCountersForRotation(m_mapGround.transform.localRotation, cycle);
    }

    /// <summary>
    /// Sets every counter to the given cycle, then adjusts the half counters and the end counter
    /// for where the rotation sits relative to the reference angles. Results are wrapped into
    /// 1..m_cycleCount.
    /// </summary>
    private void UpdateCycleCountersForRotation(Quaternion localRotation, int cycle)
    {
        Vector3 innerRotationAngle = localRotation * Vector3.back;
        float v_1 = Mathf.Atan2(innerRotationAngle.y, innerRotationAngle.z) * Mathf.Rad2Deg;

        float angle_x = Mathf.DeltaAngle(m_angle_1, v_1);
        float angle_x_2 = Mathf.DeltaAngle(m_angle_2, v_1);

        // Mathf.DeltaAngle gives the signed shortest difference, from -180 to 180, so each sign
        // tells on which side of a mark the rotation lies.
        float angle_d = Mathf.DeltaAngle(m_angleInit, v_1);
        float angle_d_s = Mathf.DeltaAngle(m_angleStop, v_1);


        m_cycleCounter = cycle; 
        m_cycleEndCounter = cycle;

        m_cycleCounter_1 = cycle;
        m_cycleCounter_2 = cycle;

        // Within 20° of the end mark, at or below it and above the start mark, the end counter is
        // one ahead.
        if (Mathf.Abs(angle_d_s) < 20f)
        {
            if (angle_d_s <= 0 && angle_d > 0)
            {
                m_cycleEndCounter++;
            }
        }
        if (m_cycleEndCounter > m_cycleCount)
        {
            m_cycleEndCounter = 1;
        }

       
        // At or below the start mark but above the 90° mark, half 2 shows the previous cycle. At
        // or below the 270° mark and above the start mark, half 1 shows the next cycle.
        if (angle_d <= 0 && angle_x > 0)
        {
            m_cycleCounter_1 -= 1;
        }                
        else if (angle_x_2 <= 0)
        {
            if (angle_d > 0)
            {
                m_cycleCounter_2 += 1;
            }
        }        

        // 0 becomes m_cycleCount and m_cycleCount + 1 becomes 1, the same mapping ChangeHalf
        // applies. With 3 cycles, a half-2 value of 0 becomes 3.
        if (m_cycleCounter_1 < 1)
        {
            m_cycleCounter_1 = m_cycleCount;
        }
        if (m_cycleCounter_2 > m_cycleCount)
        {
            m_cycleCounter_2 = 1;
        }
    }

    /// <summary>
    /// Paints every checkpoint of both halves with lockedMaterial.
    /// </summary>
    private void DrawCheckpoints()
    {
        foreach (HalfMap halfMap in m_halfMaps)
        {
            for (int i = 0; i < halfMap.checkPoints.Count; i++)
            {
                GameObject obj = halfMap.checkPoints[i];
                obj.renderer.material = lockedMaterial;
            }
        }
    }

    /// <summary>
    /// Starts the self-running spin. Labels are hidden, checkpoints are drawn locked, and the
    /// current rotation is stored as the crossing reference. A second call while already spinning
    /// does nothing.
    /// </summary>
    public void StartAutoRotation()
    {
        if (m_state == MapState.AutoRotation)
        {
            return;
        }

        m_autoRotateAngle = 0;
        
        HideLevelNums();
        DrawCheckpoints();

        m_oldCurrentRotation = m_mapGround.transform.localRotation;
        
        m_state = MapState.AutoRotation;
    }

    /// <summary>
    /// Only acts while spinning. Labels come back and the current level is started through
    /// PlayCurrent. m_isNeedRotateToCurrent then makes StartNewGame or ShowGame snap the drum to
    /// the current checkpoint.
    /// </summary>
    public void EndAutoRotation()
    {
        if (m_state == MapState.AutoRotation)
        {
            ShowNearbyLevelNames();
            PlayCurrent();
            m_isNeedRotateToCurrent = true;
        }
    }

    /// <summary>
    /// Turns the drum at 7°/s. After every 10° of turn, it checks whether the 90° or 270° mark was
    /// crossed since the last check and moves the half counters by one in the direction of the
    /// crossing.
    /// </summary>
    private void AutoRotate()
    {
        float v = AUTO_ROTATION_ANGULAR_VELOCITY;
        float angle = Time.deltaTime * v;

        m_mapGround.transform.Rotate(Vector3.right, angle, Space.Self);

        m_autoRotateAngle += angle;

        if (m_autoRotateAngle >= 10)
        {
            m_autoRotateAngle = 0;

            Vector3 innerRotationAngle = m_mapGround.transform.localRotation * Vector3.back;
            Vector3 oldInnerRotationAngle = m_oldCurrentRotation * Vector3.back;

            float v_1 = Mathf.Atan2(innerRotationAngle.y, innerRotationAngle.z) * Mathf.Rad2Deg;
            float v_2 = Mathf.Atan2(oldInnerRotationAngle.y, oldInnerRotationAngle.z) * Mathf.Rad2Deg;

            float angle_1_old = Mathf.DeltaAngle(m_angle_1, v_2);
            float angle_1 = Mathf.DeltaAngle(m_angle_1, v_1);
            float angle_2_old = Mathf.DeltaAngle(m_angle_2, v_2);
            float angle_2 = Mathf.DeltaAngle(m_angle_2, v_1);

            int last_m_cycleCounter_1 = m_cycleCounter_1;
            int last_m_cycleCounter_2 = m_cycleCounter_2;

             
            // A crossing counts only when the old and new readings are both within 20° of the mark
            // and their signs differ; the 10° step keeps both inside that window. For example, -4
            // then +6 lowers the counter, and +3 then -7 raises it.
            if (Mathf.Abs(angle_1) < 20f && Mathf.Abs(angle_1_old) < 20f)
            {
                
                if (angle_1 > 0 && angle_1_old <= 0)
                {
                    m_cycleCounter_1 = m_cycleCounter_1 - 1;
                }
                else if (angle_1 <= 0 && angle_1_old > 0)
                {
                    m_cycleCounter_1 = m_cycleCounter_1 + 1;
                }
            }
            else if (Mathf.Abs(angle_2) < 20f && Mathf.Abs(angle_2_old) < 20f)
            {
                
                if (angle_2 > 0 && angle_2_old <= 0)
                {
                    m_cycleCounter_2 = m_cycleCounter_2 - 1;
                }
                else if (angle_2 <= 0 && angle_2_old > 0)
                {
                    m_cycleCounter_2 = m_cycleCounter_2 + 1;
                }
            }
               
            if (last_m_cycleCounter_1 != m_cycleCounter_1)
            {
                if (m_cycleCounter_1 > last_m_cycleCounter_1)
                {
                    m_cycleCounter_2 = m_cycleCounter_1;
                }
                else
                {
                    m_cycleCounter_2 = m_cycleCounter_1 + 1;
                }
                // UpdateHalfCheckpoints does nothing while m_state is AutoRotation, so during the
                // spin this only switches the decorator's trees and buildings for the half.
                ChangeHalf(2, m_cycleCounter_1);
            }
            else if (last_m_cycleCounter_2 != m_cycleCounter_2)
            {
                if (m_cycleCounter_2 > last_m_cycleCounter_2)
                {
                    m_cycleCounter_1 = m_cycleCounter_2 - 1;
                }
                else
                {
                    m_cycleCounter_1 = m_cycleCounter_2;
                }
                ChangeHalf(1, m_cycleCounter_2);
            }
            
            // Shifts both counters back by a whole cycle count when they run past it. With 3
            // cycles, (3, 4) becomes (0, 1), and ChangeHalf later maps 0 to 3.
            if (m_cycleCounter_1 == m_cycleCount || m_cycleCounter_2 > m_cycleCount)
            {
                m_cycleCounter_1 -= m_cycleCount;
                m_cycleCounter_2 -= m_cycleCount;
            }

            m_oldCurrentRotation = m_mapGround.transform.localRotation;


        }
    }

    /// <summary>
    /// Turns the drum by angle degrees about its local x and updates the counters from the marks
    /// crossed since m_oldCurrentRotation: the end mark, the start mark, and either the 90° or the
    /// 270° mark, whichever is in range first.
    /// </summary>
    private void RotateMap(float angle)
    {
        m_mapGround.transform.Rotate(Vector3.right, angle, Space.Self);

        Vector3 innerRotationAngle = m_mapGround.transform.localRotation * Vector3.back;
        Vector3 oldInnerRotationAngle = m_oldCurrentRotation * Vector3.back;

        float v_1 = Mathf.Atan2(innerRotationAngle.y, innerRotationAngle.z) * Mathf.Rad2Deg;
        float v_2 = Mathf.Atan2(oldInnerRotationAngle.y, oldInnerRotationAngle.z) * Mathf.Rad2Deg;

        float angle_1_old = Mathf.DeltaAngle(m_angleInit, v_2);
        float angle_1 = Mathf.DeltaAngle(m_angleInit, v_1);

        float angle_1_end_old = Mathf.DeltaAngle(m_angleStop, v_2);
        float angle_1_end = Mathf.DeltaAngle(m_angleStop, v_1);


        float angle_inner_1_old = Mathf.DeltaAngle(m_angle_1, v_2);
        float angle_inner_1 = Mathf.DeltaAngle(m_angle_1, v_1);

        float angle_inner_2_old = Mathf.DeltaAngle(m_angle_2, v_2);
        float angle_inner_2 = Mathf.DeltaAngle(m_angle_2, v_1);

        int last_m_cycleCounter = m_cycleCounter;
        int last_m_cycleEndCounter = m_cycleEndCounter;

        int last_m_cycleCounter_1 = m_cycleCounter_1;
        int last_m_cycleCounter_2 = m_cycleCounter_2;


	    // Crossings follow the same rule as in AutoRotate: both readings within 20° of the mark,
	    // with opposite signs.
	    if (Mathf.Abs(angle_1_end) < 20f && Mathf.Abs(angle_1_end_old) < 20f)
        {
            if (angle_1_end >= 0   &&   angle_1_end_old < 0)
            {
                m_cycleEndCounter--;
            }
            else if (angle_1_end < 0    &&    angle_1_end_old >= 0)
            {
                m_cycleEndCounter++;
            }
        }


        if (Mathf.Abs(angle_1) < 20f && Mathf.Abs(angle_1_old) < 20f)
        {
            
            if (angle_1 > 0 && angle_1_old <= 0)
            {
                m_cycleCounter--;
            }
            else if (angle_1 <= 0 && angle_1_old > 0)
            {
                m_cycleCounter++;
            }
        }

        if (Mathf.Abs(angle_inner_1) < 20f && Mathf.Abs(angle_inner_1_old) < 20f)
        {
            if (angle_inner_1 > 0 && angle_inner_1_old <= 0)
            {
                m_cycleCounter_1 = m_cycleCounter_1 - 1;
            }
            else if (angle_inner_1 <= 0 && angle_inner_1_old > 0)
            {
                m_cycleCounter_1 = m_cycleCounter_1 + 1;
            }
        }
        else if (Mathf.Abs(angle_inner_2) < 20f && Mathf.Abs(angle_inner_2_old) < 20f)
        {
            if (angle_inner_2 > 0 && angle_inner_2_old <= 0)
            {
                m_cycleCounter_2 = m_cycleCounter_2 - 1;
            }
            else if (angle_inner_2 <= 0 && angle_inner_2_old > 0)
            {
                m_cycleCounter_2 = m_cycleCounter_2 + 1;
            }
        }

        // The drum cannot turn back past the start of cycle 1 or forward past the end mark of the
        // last cycle. It is snapped to m_initialRotation or m_endRotation and the fling is
        // cancelled. m_startPos is reset so an ongoing drag continues from the pointer without a
        // jump.
        if (m_cycleCounter < 1)
        {
            m_cycleCounter = 1;
            m_cycleEndCounter = 1;

            m_mapGround.transform.localRotation = m_initialRotation;
            m_startPos = Input.mousePosition;
            m_endVelocity = 0;
            ShowDust(true);
        }
        else if (m_cycleEndCounter > m_cycleCount)
        {
            m_cycleEndCounter = m_cycleCount;
            m_cycleCounter = m_cycleCount;

            m_mapGround.transform.localRotation = m_endRotation;

            m_startPos = Input.mousePosition;
            m_endVelocity = 0;
            ShowDust(true);
        }


        // The cycle indicator follows the start-mark counter only.
        if (last_m_cycleCounter != m_cycleCounter)
        {
            m_mapMenuEvents.ShowCycle(m_cycleCounter, m_cycleCount);
        }

        // After a start-mark or end-mark crossing, the halves are reassigned around the new count:
        // moving up gives (count - 1, count) and moving down gives (count, count + 1). The end
        // counter is applied second, so it wins when both changed.
        if (m_cycleCounter != last_m_cycleCounter || m_cycleEndCounter != last_m_cycleEndCounter)
        {
            if (m_cycleCounter > last_m_cycleCounter)
            {
                m_cycleCounter_1 = m_cycleCounter - 1;
                m_cycleCounter_2 = m_cycleCounter;
            }
            else if (m_cycleCounter < last_m_cycleCounter)
            {
                m_cycleCounter_1 = m_cycleCounter;
                m_cycleCounter_2 = m_cycleCounter + 1;
            }
            if (m_cycleEndCounter > last_m_cycleEndCounter)
            {
                m_cycleCounter_1 = m_cycleEndCounter - 1;
                m_cycleCounter_2 = m_cycleEndCounter;
            }
            else if (m_cycleEndCounter < last_m_cycleEndCounter)
            {
                m_cycleCounter_1 = m_cycleEndCounter;
                m_cycleCounter_2 = m_cycleEndCounter + 1;
            }

            ChangeHalf(2, m_cycleCounter_1);
            ChangeHalf(1, m_cycleCounter_2);
        }
        
        // A 90° or 270° crossing repaints only the half that swept past, and keeps the other
        // counter equal or one apart. If m_cycleCounter_1 drops from 2 to 1, m_cycleCounter_2
        // becomes 2 and half 2 is repainted for cycle 1.
        if (last_m_cycleCounter_1 != m_cycleCounter_1)
        {
            if (m_cycleCounter_1 > last_m_cycleCounter_1)
            {
                m_cycleCounter_2 = m_cycleCounter_1;
            }
            else
            {
                m_cycleCounter_2 = m_cycleCounter_1 + 1;
            }
            ChangeHalf(2, m_cycleCounter_1);
        }
        else if (last_m_cycleCounter_2 != m_cycleCounter_2)
        {
			if (m_cycleCounter_2 > last_m_cycleCounter_2)
			{
				m_cycleCounter_1 = m_cycleCounter_2 - 1;
			}
			else
			{
				m_cycleCounter_1 = m_cycleCounter_2;
			}

            ChangeHalf(1, m_cycleCounter_2);
        }
    }

    /// <summary>
    /// Points a half at a cycle, wrapping 0 to m_cycleCount and m_cycleCount + 1 to 1. With 5
    /// cycles, 0 becomes 5 and 6 becomes 1, while 7 or -1 are ignored. The checkpoints are updated,
    /// along with the decorator's trees and buildings when a decorator exists.
    /// </summary>
    private void ChangeHalf(int halfNum, int cycleNum)
    {
        if (cycleNum == 0)
        {
            cycleNum = m_cycleCount;
        }
        else if (cycleNum == m_cycleCount + 1)
        {
            cycleNum = 1;
        }

        if (cycleNum > 0 && cycleNum <= m_cycleCount)
        {
            UpdateHalfCheckpoints(halfNum, cycleNum);

            if (m_mapDecorator != null)
            {
                m_mapDecorator.EnableTrees(cycleNum, halfNum);
                m_mapDecorator.EnableBuildings(cycleNum, halfNum);
            }
        }
    }

    /// <summary>
    /// Repaints a half's checkpoints, labels, stars and wizard only when its cycle actually
    /// changes. That is why callers set the half's cycle to -1 first when they need a redraw.
    /// </summary>
    private void UpdateHalfCheckpoints(int halfNum, int cycle)
    {
        if (m_isInitialized && m_state != MapState.AutoRotation)
        {
            HalfMap halfMap = m_halfMaps[halfNum - 1];
            if (halfMap.cycle != cycle)
            {
                halfMap.cycle = cycle;

                m_model.ValidateCurrentBoard();

                StopAnimateCurrent();

                // The reset flag is read and cleared here, so only the first half repainted after
                // a reset gets isFull as true.
                bool isFull = CommonSpace.instance.mapResetted;
                CommonSpace.instance.mapResetted = false;

                string currentCheckPointName = m_model.GetCurrentCheckpoint(cycle);

                for (int i = 0; i < halfMap.checkPoints.Count; i++)
                {
                    GameObject obj = halfMap.checkPoints[i];
                    ShowState(obj, cycle, currentCheckPointName, isFull);
                    ShowLevelData(obj, cycle);
                }

                halfMap.PlaceWizard(m_model.GetCurrentCheckpoint(cycle), mapWizardPrefab, mapCurrentEffectPrefab);
            }
        }
    }

    /// <summary>
    /// Opens the named checkpoint's level at once, skipping the press and release checks that taps
    /// go through. Ignored while the pointer is over GUI.
    /// </summary>
    public void OnWizardClick(string checkPointName)
    {
        if (!m_mapMenuEvents.ComponentUnderMouse)
        {
            foreach(HalfMap halfMap in m_halfMaps)
            {
                GameObject obj = halfMap.GetCheckPoint(checkPointName);
                
                if (obj != null)
                {
                    m_selectedCheckPoint = obj;
                    TryOpenLevel();
                    break;
                }
            }
        }
    }

    private void ValidateCheckPoint()
    {
        GameObject obj = GetObjectUnderMouse(Input.mousePosition, tapMaxDistance);
        ValidateCheckPoint(obj);
    }

    /// <summary>
    /// A hit is selectable in two cases. When editing outside editor play mode, its parent's name
    /// only has to be a valid checkpoint. Otherwise it must map to a positive level number in
    /// m_cycleCounter's cycle, that level must not be after the last, and the hit's world z must be
    /// below -4.
    /// </summary>
    private void ValidateCheckPoint(GameObject obj)
    {
        m_selectedCheckPoint = null;

        int levelNum = 0;
        if (obj != null)
        {
            levelNum = m_model.GetLevelNum(m_cycleCounter, obj.transform.parent.name, false);
        }
        if (obj != null && ((m_isEditorMode && !m_isEditorPlayMode && m_model.IsValidCheckPoint(obj.transform.parent.name)) ||
            (levelNum > 0 && !m_model.IsAfterLast(levelNum, 1) && obj.transform.position.z < MAX_CLICKABLE_CHECKPOINT_Z)))
        {
            m_selectedCheckPoint = obj.transform.parent.gameObject;
            m_startTapPosition = Input.mousePosition;
        }
    }

    /// <summary>
    /// Returns the first collider hit by the camera ray through the screen point within
    /// maxDistance, or null.
    /// </summary>
    private GameObject GetObjectUnderMouse(Vector3 pos, float maxDistance)
    {
        Ray ray = Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, maxDistance))
        {
            GameObject obj = hit.collider.gameObject;
            return obj;
        }

        return null;
    }

    /// <summary>
    /// The open edit menu also counts as GUI under the pointer.
    /// </summary>
    private bool FindGUIUnderMouse()
    {
        return m_state == MapState.EditCheckPointMenu || m_mapMenuEvents.ComponentUnderMouse;
    }

    /// <summary>
    /// Runs on the frame after release. The tap stands only if the pointer is off GUI, over the
    /// checkpoint chosen at press, and within 6·factor pixels of the press point. Otherwise the
    /// selection is dropped and the map returns to StartRoll.
    /// </summary>
    private void ValidateTap()
    {
        if (!FindGUIUnderMouse())
        {
            GameObject obj = GetObjectUnderMouse(Input.mousePosition, tapMaxDistance);

            if (!(obj != null && obj.name != null
                    && m_model.IsValidCheckPoint(obj.transform.parent.name)
                    && m_selectedCheckPoint == obj.transform.parent.gameObject
                    && Vector3.Distance(m_startTapPosition, Input.mousePosition) <= 6 * ScreenSettings.instance.factor))
            {
                m_selectedCheckPoint = null;
            }
        }
        else
        {
            m_selectedCheckPoint = null;
        }

        if (m_selectedCheckPoint != null)
        {
            m_state = MapState.OpenLevel;
        }
        else
        {
            m_state = MapState.StartRoll;
        }
    }

    /// <summary>
    /// Update calls this every frame while m_state is OpenLevel. The coroutine is what moves the
    /// state on.
    /// </summary>
    private void TryOpenLevel()
    {
        StartCoroutine(OpenLevel());
    }

    /// <summary>
    /// Plays a one-second punch on the selected checkpoint's local y. If it is the current
    /// checkpoint, its tween is cancelled first and AnimateCurrent runs when the punch completes. A
    /// checkpoint already tweening is left alone, and the position is zeroed first so each punch
    /// starts from rest.
    /// </summary>
    private void EffectSelected()
    {
        GameObject current = null;
	    
        if (m_model.IsCurrent(m_selectedCheckPoint.name, m_cycleCounter))
        {
            current = m_selectedCheckPoint;
			StopAnimateCurrent();
	    }
        

        if (!LeanTween.isTweening(m_selectedCheckPoint))
	    {
			m_selectedCheckPoint.transform.localPosition = Vector3.zero;
			LeanTween.moveLocalY(m_selectedCheckPoint, 0.3f, 1f).setEase(LeanTweenType.punch).setOnComplete((x) =>
			{
			    if (current != null)
			    {
			        AnimateCurrent(current);
			    }
			});
        
	    }
    }

	/// <summary>
	/// Any name not owned by half 0 is reported with half 1's cycle.
	/// </summary>
	public int GetCheckPointCycle(string name)
	{
		return m_halfMaps[0].BelongsTo(name) ? m_halfMaps[0].cycle : m_halfMaps[1].cycle;
	}

	/// <summary>
	/// Decides what a confirmed tap does. When editing, it opens the checkpoint edit menu.
	/// Otherwise it starts the level after a 1.1 s effect when lives remain and the level is
	/// accessible, or when all levels are open and the level exists. With no lives on an openable
	/// level, it offers to buy lives.
	/// </summary>
	private IEnumerator OpenLevel()
    {
        if (m_selectedCheckPoint != null)
        {
            string checkPointName = m_selectedCheckPoint.name;
            int cycle = GetCheckPointCycle(checkPointName);
            int levelNum = m_model.GetLevelNum(cycle, checkPointName, true);

            if (m_isEditorMode && !m_isEditorPlayMode)
            {
                EffectSelected();
                CommonSpace.instance.audioSound.Beep();
                m_selectedCheckPoint = null;
                m_state = MapState.EditCheckPointMenu;
                m_mapGUI.ShowEditCheckPointMenu(cycle, checkPointName);
                m_mapMenuEvents.ShowEditCheckPointMenu(cycle, checkPointName);
            }
            else if (checkPointName != null && (m_livesSystem.lives > 0 && m_model.IsLevelAccessible(levelNum)
                || (Settings.instance.isAllLevelsAccessible && checkPointName != null && m_model.IsLevelExists(levelNum))))
            {
                EffectSelected();
                CommonSpace.instance.audioSound.MapCheckPoint();
                // The selection is cleared before the wait. If Update calls TryOpenLevel again
                // meanwhile, that run takes the null branch and returns the state to StartRoll.
                m_selectedCheckPoint = null;
                yield return new WaitForSeconds(1.1f);
                Play(levelNum);
            }
            else
            {
                m_state = MapState.StartRoll;
                
                // m_selectedCheckPoint is still set here, so the offer depends only on lives being
                // 0 and the level being openable.
                if (m_selectedCheckPoint != null && m_livesSystem.lives == 0)
                {
                    if(m_model.IsLevelAccessible(levelNum) 
                        || (checkPointName != null && Settings.instance.isAllLevelsAccessible && m_model.IsLevelExists(levelNum)))
                    {
                        ShowBuyLivesDialog();
                    }
                }

                m_selectedCheckPoint = null;
            }
        }
        else
        {
            m_state = MapState.StartRoll;
            m_selectedCheckPoint = null;
        }
    }

    private bool HasTutorial(int levelNum)
    {
        return m_model.HasTutorial(m_model.GetLevelFullName(levelNum));
    }

    /// <summary>
    /// The map is disabled only if the dialog reports it was shown, and the dialog's callback
    /// enables it again.
    /// </summary>
    private void ShowBuyLivesDialog()
    {
        if (m_mapMenuEvents.dfLivesSystem.ShowBuyDialogOnMap(true, () => { EnableMap(true); }))
        {
            EnableMap(false);
        }
    }

    public void PlayCurrent()
    {
        if (m_livesSystem.lives > 0)
        {
            CommonSpace.instance.audioSound.MapCheckPoint();
            m_selectedCheckPoint = null;
            Play(m_model.GetCurrentLevelNum());
        }
        else
        {
            ShowBuyLivesDialog();
        }
    }
    
    /// <summary>
    /// Starts the level and returns true once a fade to the game has begun. A saved game is resumed
    /// when one loads for this level name and its board full name matches; otherwise a fresh board
    /// is loaded. A level with no board file is marked passed and the next level is tried: with
    /// files missing for 12 and 13, a call for 12 raises the passed level to 13 and plays 14. A
    /// null level name shows the ending.
    /// </summary>
    public bool Play(int levelNum)
    {
        if (MenuController.instance.fader.isTransition)
        {
        	return false; //don't react while the fader is working
        }

        bool handled = false;
        // Set first, so AutoRotation or OpenLevel stops even when no level opens.
        m_state = MapState.StartRoll;
        
        GameType type;
        GameKind kind;

        string fullName = m_model.GetLevelFullName(levelNum);
        string levelName = MapModel.ParseLevelFullName(fullName, out type, out kind);
        
        if (levelName != null)
        {
            GameData gameData = Settings.instance.mapGameData;
            gameData.levelNum = levelNum;
            gameData.SetGameTypeKind(type, kind);

            if (!Settings.instance.LoadSavedGame(levelName, true) || gameData.boardData.fullName != fullName)
            {
                BoardDataFile boardDataFile = GetBoardDataFile(type, kind, levelName);

                if (boardDataFile == null)
                {
                    if (m_isEditorMode)
                    {
                        if (Backup.instance.passedEditLevel < levelNum)
                        {
                            Backup.instance.passedEditLevel = levelNum;
                        }
                    }
                    else
                    {
                        if (Backup.instance.passedLevel < levelNum)
                        {
                            Backup.instance.passedLevel = levelNum;
                        }
                    }

                    m_model.ValidateCurrentBoard();

                    return Play(levelNum + 1);
                }
                if (boardDataFile != null)
                {
                    gameData.StartBoard(boardDataFile, boardDataFile.boardData, null);
                    MenuController.instance.fader.FadeOut(StartNewGame);
                    handled = true;
                }
            }
            else
            {
                MenuController.instance.fader.FadeOut(ShowGame);
                handled = true;
            }
        }
        else
        {
            m_mapMenuEvents.ShowEnding();
        }

        // When a board was missing, the recursive call has already sent this event and its result
        // is returned directly, so the event is sent once.
        if (handled && Settings.isPlayerVersion)
        {
            CommonSpace.instance.backOffice.GameAnaliticsFirstStartPlay();
        }

        return handled;
    }

    /// <summary>
    /// Fade-out callback for a fresh board. It passes true where ShowGame passes false, the only
    /// difference between the two.
    /// </summary>
    private void StartNewGame()
    {
        if (m_isNeedRotateToCurrent)
        {
            ShowCurrent();
        }
        
        MenuController.instance.ShowGame(true, true);
    }

    private void ShowGame()
    {
        if (m_isNeedRotateToCurrent)
        {
            ShowCurrent();
        }

        MenuController.instance.ShowGame(false, true);
    }

    /// <summary>
    /// Editor mode loads a BoardDataFile and play mode a BoardDataAsset. Returns null when there is
    /// no name or loading fails.
    /// </summary>
    private BoardDataFile GetBoardDataFile(GameType type, GameKind kind, string levelName)
    {
        if (levelName != null)
        {
            BoardDataFile boardDataFile = null;

            if (m_isEditorMode)
            {
                boardDataFile = new BoardDataFile(type, kind);
            }
            else
            {
                boardDataFile = new BoardDataAsset(type, kind);
            }

            if (boardDataFile.LoadBoardData(levelName))
            {
                return boardDataFile;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects the names of ground children the model accepts as checkpoints. The index map
    /// records their order among the children, while m_checkPointNames is then sorted with
    /// CheckPointComparer, so list positions and map values need not agree. A repeated name throws
    /// ArgumentException.
    /// </summary>
    private void GetAllCheckPointNames()
    {
        int childCount = m_mapGround.transform.childCount;
        m_checkPointNames = new List<string>(childCount);
        m_mapCheckPointNameToIndex = new Dictionary<string, int>(childCount);
        
        int index = 0;
        
        for (int i = 0; i < childCount; i++)
        {
            Transform transform = m_mapGround.transform.GetChild(i);
            
            string checkPointName = transform.name;

            if (m_model.IsValidCheckPoint(checkPointName))
            {
                m_checkPointNames.Add(checkPointName);
                
                if (m_mapCheckPointNameToIndex.ContainsKey(checkPointName))
                {
                    throw new ArgumentException(string.Format("check point name {0} already in use!", checkPointName));
                }
                
                m_mapCheckPointNameToIndex[checkPointName] = index;
                
                index = index + 1;
            }
        }
        ((List<string>)m_checkPointNames).Sort(new CheckPointComparer());
    }

    /// <summary>
    /// Markers are collected first and changed afterwards, because reparenting and destroying them
    /// while looping over child indices would shift those indices.
    /// </summary>
    private void InitAllCheckPoints()
    {
        int childCount = m_mapGround.transform.childCount;
        IList<Transform> transforms = new List<Transform>(childCount);
        
        for (int i = 0; i < childCount; i++)
        {
            Transform transform = m_mapGround.transform.GetChild(i);
            
            string checkPointName = transform.name;

            if (m_model.IsValidCheckPoint(checkPointName))
            {
                transforms.Add(transform);
            }
        }
        foreach (Transform item in transforms)
        {
            // Each marker becomes an empty holder at its pose under the ground. The holder
            // contains the checkpoint prefab instance, named after the marker, which in turn holds
            // the collider. ShowCurrent and AnimateToCurrent read the holder's local position.
            GameObject parent = new GameObject();
            parent.transform.parent = item.parent;
            parent.transform.position = item.position;
            parent.transform.rotation = item.rotation;
            
            GameObject obj = Instantiate(checkPointPrefab) as GameObject;
            obj.transform.parent = parent.transform;
            obj.name = item.name;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            m_checkPoints.Add(obj);
            
            GameObject colliderObj = Instantiate(checkPointColliderPrefab) as GameObject;
            colliderObj.transform.parent = obj.transform;
            colliderObj.transform.localPosition = Vector3.zero;
            
            // Destroy takes effect later in the frame, so the marker is detached first to leave
            // the ground's children at once.
            item.parent = null;

            Destroy(item.gameObject);
        }
    }


    private void ShowState(GameObject obj, int cycle, string currentCheckPointName, bool isFull)
    {
        string name = obj.name;
        
        if (currentCheckPointName == name)
        {
            obj.renderer.material = currentMaterial;
            AnimateCurrent(obj);
        }
        else
        {
            bool isRoad = m_model.IsValidRoad(name);
            bool isUnlocked = m_model.IsUnlocked(name, cycle, isRoad);
            if (isUnlocked)
            {
                obj.renderer.material = isRoad ? unlockedRoadMaterial : unlockedMaterial;
            }
            else
            {
                obj.renderer.material = isRoad ? lockedRoadMaterial : lockedMaterial;
            }
        }
    }

    /// <summary>
    /// Creates or updates the number, name and star labels under a checkpoint for the given cycle.
    /// Labels are found by child name: an existing one is reused, and a missing one is created only
    /// when there is something to show.
    /// </summary>
    private void ShowLevelData(GameObject checkPoint, int cycle)
    {
        string fullName = m_model.GetLevelFullName(cycle, checkPoint.name);
        int levelNum = m_model.GetLevelNum(cycle, checkPoint.name, false);
        bool tutorialFlag = fullName != null && m_model.HasTutorial(fullName);
        
        if (levelNumPrefab != null)
        {
            string objectName = "LevelNum";
            Transform childTransform = checkPoint.transform.FindChild(objectName);
            GameObject levelNumObj = null;
            
            if (childTransform != null)
            {
                levelNumObj = childTransform.gameObject;

                // A blank space stands in for a missing level, and in the player version also for
                // an empty full name. Three-digit numbers get a smaller font, 0.08 instead of 0.1.
                string levelNumStr = levelNum > 0 ? levelNum.ToString() : " ";
                if(Settings.isPlayerVersion && fullName == string.Empty)
                {
                    levelNumStr = " ";
                }

                TextMesh text = levelNumObj.GetComponent<TextMesh>();
                text.text = levelNumStr;
                text.characterSize = levelNum < 100 ? 0.1f : 0.08f;
            }
            else if (levelNum > 0)
            {
                levelNumObj = Instantiate(levelNumPrefab) as GameObject;
                levelNumObj.name = objectName;

                TextMesh text = levelNumObj.GetComponent<TextMesh>();
                levelNumObj.transform.parent = checkPoint.transform;
                levelNumObj.transform.localPosition = Vector3.zero;
                levelNumObj.transform.localRotation = Quaternion.identity;
                levelNumObj.transform.Translate(new Vector3(0, 0.12f, 0), Space.Self);
                levelNumObj.transform.Rotate(new Vector3(ANGLE_1, 180, 0), Space.Self);

                string levelNumStr = levelNum > 0 ? levelNum.ToString() : " ";
                if (Settings.isPlayerVersion && fullName == string.Empty)
                {
                    levelNumStr = " ";
                }

                text.text = levelNumStr;
                text.characterSize = levelNum < 100 ? 0.1f : 0.08f;
            }
        }

        if (levelNamePrefab != null)
        {
            // Levels with a tutorial get a "<T> " prefix.
            string fullNameStr = tutorialFlag ? "<T> " : string.Empty;
            string objectName = "LevelName";
            Transform childTransform = checkPoint.transform.FindChild(objectName);
            GameObject levelNameObj = null;
            
            if (childTransform != null)
            {
                levelNameObj = childTransform.gameObject;
                levelNameObj.GetComponent<TextMesh>().text = (fullName != null) ? fullNameStr + fullName : " ";
                if (Settings.isPlayerVersion)
                {
                    levelNameObj.renderer.enabled = false;
                }
            }
            else if (fullName != null)
            {
                levelNameObj = Instantiate(levelNamePrefab) as GameObject;
                levelNameObj.name = objectName;

                TextMesh text = levelNameObj.GetComponent<TextMesh>();
                text.characterSize = 0.14f;
                text.color = Color.white;

                // The name is shifted sideways by the checkpoint's local x pulled 1.2 toward zero,
                // then negated. An x of 2.0 gives -0.8 and an x of -1.5 gives 0.3; any x within
                // ±1.2 is used unchanged.
                float x = checkPoint.transform.localPosition.x;
                float margin = 1.2f;
                if (x > margin)
                {
                    x = x - margin;
                }
                else if (x < -margin)
                {
                    x = x + margin;
                }

                levelNameObj.transform.parent = checkPoint.transform;
                levelNameObj.transform.localPosition = Vector3.zero;
                levelNameObj.transform.localRotation = Quaternion.identity;
                levelNameObj.transform.Translate(new Vector3(-x, 0, 0.5f), Space.Self);
                levelNameObj.transform.Rotate(new Vector3(30, 180, 15), Space.Self);

                text.text = fullNameStr + fullName;
                // In the player version names start hidden, and ShowNearbyLevelNames decides when
                // they show.
                if (Settings.isPlayerVersion)
                {
                    levelNameObj.renderer.enabled = false;
                }
            }
        }

        ShowStars(cycle, checkPoint);
    }

    /// <summary>
    /// Levels that are accessible, outside editor mode, get their star count from levelsRubySystem;
    /// other levels pass 100. A stars object is created only for such played levels, while an
    /// existing one is always updated.
    /// </summary>
    private void ShowStars(int cycle, GameObject checkPoint)
    {

        if (levelStarsPrefab == null)
        {
            return;
        }

        int levelNum = m_model.GetLevelNum(cycle, checkPoint.name, false);
        bool isLevelPlayed = levelNum > 0 && m_model.IsLevelAccessible(levelNum) && !m_isEditorMode;
        int starsNum = isLevelPlayed ? CommonSpace.instance.levelsRubySystem.GetStarsForLevel(levelNum) : 100;        

        string levelStarsObjectName = "LevelStars";
        Transform childTransform = checkPoint.transform.FindChild(levelStarsObjectName);
        if (childTransform != null)
        {
            childTransform.GetComponent<LevelStars>().ShowStars(starsNum);
        }
        else if(isLevelPlayed)
        {
            MakeLevelStarsObject(checkPoint.transform, levelStarsObjectName).GetComponent<LevelStars>().ShowStars(starsNum);
        }
    }

    private GameObject MakeLevelStarsObject(Transform checkPoint, string starsObjectName)
    {
        GameObject levelNumObj = Instantiate(levelStarsPrefab) as GameObject;
        levelNumObj.name = starsObjectName;
        levelNumObj.transform.parent = checkPoint;
        levelNumObj.transform.localPosition = Vector3.zero;
        levelNumObj.transform.localRotation = Quaternion.identity;
        levelNumObj.transform.Translate(new Vector3(0, 0.1f, 0.4f), Space.Self);
        levelNumObj.transform.Rotate(new Vector3(ANGLE_1, 180, 0), Space.Self);

        return levelNumObj;
    }

	/// <summary>
	/// Tween of the current checkpoint's animation, cancelled by StopAnimateCurrent.
	/// </summary>
	LTDescr m_currentAnimationTween;

	/// <summary>
	/// Cancels that tween and clears the field. Any exception from the cancel is swallowed, which
	/// leaves the field as it was.
	/// </summary>
	private void StopAnimateCurrent()
	{
        try
	    {
	        if (m_currentAnimationTween != null)
	        {
	            m_currentAnimationTween.cancel();
	            m_currentAnimationTween = null;
	        }
        }
        catch { }
	}

	private void AnimateCurrent(GameObject obj)
	{
		
	}
}
