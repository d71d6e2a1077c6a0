/*
 * Displays one editor grid cell and lets the user paint it. SetModel binds the view to a single
 * EditorCellModel once. Every later edit changes that model in place and calls ModelChanged, which
 * re-runs the Update* methods to create, rotate or destroy child prefab instances so they match
 * the model's fields. Mouse input reaches ApplyTool through OnMouseDown, or through OnMouseEnter
 * while Fire1 is held, and a per-frame flag that Update clears limits it to one edit per frame. In
 * tutorial mode painting is skipped, and a click release is forwarded to the EditorController,
 * which also supplies the selected tool and the blocked state.
 */
using UnityEngine;

public class EditorCellView : MonoBehaviour
{
    /// <summary>
    /// Prefabs for spawnPoint values 1 to 5, in declaration order; a null prefab means that value
    /// shows no marker.
    /// </summary>
    public GameObject spawnPointPrefab = null;
    public GameObject monsterSpawnPointPrefab = null;
    public GameObject plateSpawnPointPrefab = null;
    public GameObject artefactDiggerSpawnPointPrefab = null;
    public GameObject artefactDragonSpawnPointPrefab = null;
    public GameObject sourcePrefab = null;
    public GameObject targetPrefab = null;
    public GameObject flagPrefab = null;
    public GameObject platePrefab = null;
    public GameObject infoElementPrefab = null;
    public GameObject burningCellPrefab = null;
    public GameObject lockingCellPrefab = null;
    public GameObject directionPrefab = null;

    /// <summary>
    /// Supplies the selected tool and the tutorial and blocked flags; ApplyTool does nothing while
    /// it is null.
    /// </summary>
    private EditorController m_controller = null;

    private EditorCellModel m_model = null;

    /// <summary>
    /// Holds whichever spawn marker is current; only one exists at a time because UpdateSpawnPoint
    /// destroys it before choosing a new one.
    /// </summary>
    private GameObject m_spawnPoint = null;
    /// <summary>
    /// Set by the first ApplyTool call in a frame and cleared by Update, so a cell is edited at
    /// most once per frame even if OnMouseDown and OnMouseEnter both fire.
    /// </summary>
    private bool m_isMouseHandled = false;

    private GameObject m_source = null;
    private GameObject m_target = null;
    private GameObject m_flag = null;
    private GameObject m_plate = null;
    private GameObject m_infoElement = null;
    private GameObject m_burningCell = null;
    private GameObject m_lockingCell = null;
    private GameObject m_direction = null;

    public float width = 1.5f;
    public float height = 1.5f;

    public EditorController controller
    {
        get
        {
            return m_controller;
        }
        set
        {
            m_controller = value;
        }
    }

    public EditorCellModel model
    {
        get
        {
            return m_model;
        }
    }

    void Update()
    {
        m_isMouseHandled = false;
    }

    /// <summary>
    /// Binds the model on the first call and then refreshes the visuals. A null model, or a model
    /// other than the one already bound, is ignored, so a view can never be rebound. Passing the
    /// bound model again, as ModelChanged does, only refreshes.
    /// </summary>
    public void SetModel(EditorCellModel model)
    {
        if (model == null || (m_model != null && m_model != model))
            return;

        m_model = model;
        // An inactive cell hides its own renderer, but its overlay children are still updated
        // below.
        renderer.enabled = m_model.IsActive();

        UpdateDirection();
        UpdateModifier();
        UpdatePlate();
        UpdateSpawnPoint();
        UpdateFlag();
        UpdateTarget();
        UpdateSource();
        UpdateInfoElement();
    }

    /// <summary>
    /// Always destroys the current marker and then creates the one matching spawnPoint, so changing
    /// the value from 1 to 3 swaps a spawnPointPrefab instance for a plateSpawnPointPrefab
    /// instance; 0 or any value above 5 leaves no marker.
    /// </summary>
    private void UpdateSpawnPoint()
    {
        if (m_spawnPoint != null)
        {
            Destroy(m_spawnPoint);
            m_spawnPoint = null;
        }

        if (m_model.spawnPoint == 1 && m_spawnPoint == null && spawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(spawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            // All spawn markers sit at local Z -0.5 with unit scale relative to the cell.
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.5f);
            m_spawnPoint.transform.localScale = new Vector3(1, 1, 1);
        }
        else if (m_model.spawnPoint == 2 && m_spawnPoint == null && monsterSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(monsterSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.5f);
            m_spawnPoint.transform.localScale = new Vector3(1, 1, 1);
        }
        else if (m_model.spawnPoint == 3 && m_spawnPoint == null && plateSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(plateSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.5f);
            m_spawnPoint.transform.localScale = new Vector3(1, 1, 1);
        }
        else if (m_model.spawnPoint == 4 && m_spawnPoint == null && artefactDiggerSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(artefactDiggerSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.5f);
            m_spawnPoint.transform.localScale = new Vector3(1, 1, 1);
        }
        else if (m_model.spawnPoint == 5 && m_spawnPoint == null && artefactDragonSpawnPointPrefab != null)
        {
            m_spawnPoint = Instantiate(artefactDragonSpawnPointPrefab) as GameObject;
            m_spawnPoint.transform.parent = transform;
            m_spawnPoint.transform.localPosition = new Vector3(0, 0, -0.5f);
            m_spawnPoint.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Flag, plate, target, source and info element follow one pattern: a zero model field removes
    /// the instance, any nonzero value creates it once, and an existing instance is kept unchanged.
    /// </summary>
    private void UpdateFlag()
    {
        if (m_model.flag == 0)
        {
            if (m_flag != null)
            {
                Destroy(m_flag);
                m_flag = null;
            }
        }
        else if (m_flag == null && flagPrefab != null)
        {
            m_flag = Instantiate(flagPrefab) as GameObject;
            m_flag.transform.parent = transform;
            m_flag.transform.localPosition = new Vector3(0, 0, -1);
        }
    }

    private void UpdatePlate()
    {
        if (m_model.plate == 0)
        {
            if (m_plate != null)
            {
                Destroy(m_plate);
                m_plate = null;
            }
        }
        else if (m_plate == null && platePrefab != null)
        {
            m_plate = Instantiate(platePrefab) as GameObject;
            m_plate.transform.parent = transform;
            // The distinct local Z offsets, from -0.1 for modifiers to -2.2 for the direction
            // arrow, keep the overlays stacked in a fixed order.
            m_plate.transform.localPosition = new Vector3(0, 0, -0.2f);
        }
    }

    private void UpdateTarget()
    {
        if (m_model.target == 0)
        {
            if (m_target != null)
            {
                Destroy(m_target);
                m_target = null;
            }
        }
        else if (m_target == null && targetPrefab != null)
        {
            m_target = Instantiate(targetPrefab) as GameObject;
            m_target.transform.parent = transform;
            m_target.transform.localPosition = new Vector3(0, 0, -2);
            m_target.transform.localScale = Vector3.one * 0.7f;
        }
    }

    private void UpdateSource()
    {
        if (m_model.source == 0)
        {
            if (m_source != null)
            {
                Destroy(m_source);
                m_source = null;
            }
        }
        else if (m_source == null && sourcePrefab != null)
        {
            m_source = Instantiate(sourcePrefab) as GameObject;
            m_source.transform.parent = transform;
            // Uses the target's depth and scale but sits 0.35 higher on Y, so a source and a
            // target can show on the same cell.
            m_source.transform.localPosition = new Vector3(0, 0.35f, -2);
            m_source.transform.localScale = Vector3.one * 0.7f;
        }
    }

    private void UpdateInfoElement()
    {
        if (m_model.infoElement == 0)
        {
            if (m_infoElement != null)
            {
                Destroy(m_infoElement);
                m_infoElement = null;
            }
        }
        else if (m_infoElement == null && infoElementPrefab != null)
        {
            m_infoElement = Instantiate(infoElementPrefab) as GameObject;
            m_infoElement.transform.parent = transform;
            m_infoElement.transform.localPosition = new Vector3(0, 0, -2.1f);
        }
    }

    /// <summary>
    /// Creates the arrow when first needed, then sets its rotation on every call. Any direction
    /// value outside Right, Bottom and Left keeps index 0.
    /// </summary>
    public void UpdateDirection()
    {
        if (m_model.direction == Direction.None)
        {
            if (m_direction != null)
            {
                Destroy(m_direction);
                m_direction = null;
            }
        }
        else if (directionPrefab != null)
        {
            if (m_direction == null)
            {
                m_direction = Instantiate(directionPrefab) as GameObject;
                m_direction.transform.parent = transform;
                m_direction.transform.localPosition = new Vector3(0, 0, -2.2f);
            }

            int rotInx = 0;
            switch (m_model.direction)
            {
                case Direction.Right: rotInx = 1; break;
                case Direction.Bottom: rotInx = 2; break;
                case Direction.Left: rotInx = 3; break;
            }
            // Each index turns the arrow 90 degrees clockwise around Z. For example, Bottom gives
            // rotInx 2 and an angle of -180, and Top stays at 0.
            m_direction.transform.localEulerAngles = new Vector3(0, 0, -90 * rotInx);
        }
    }

    /// <summary>
    /// Removes any burning or locking overlay whose flag is now false before creating the missing
    /// ones, so both overlays can exist together when both flags are true.
    /// </summary>
    public void UpdateModifier()
    {
        if (!m_model.isBurning && m_burningCell != null)
        {
            DestroyItem(ref m_burningCell);
        }
        
        if (!m_model.isLocking && m_lockingCell != null)
        {
            DestroyItem(ref m_lockingCell);
        }

        if (m_model.isBurning && m_burningCell == null && burningCellPrefab != null)
        {
            m_burningCell = Instantiate(burningCellPrefab) as GameObject;
            m_burningCell.transform.parent = transform;
            m_burningCell.transform.localPosition = new Vector3(0, 0, -0.1f);
            // Flipped 180 degrees about X and turned about Z by a random multiple of 90 degrees
            // (0, 90, 180 or 270), so neighbouring overlays vary; the angle is chosen only once,
            // at creation.
            m_burningCell.transform.localEulerAngles = new Vector3(180f, 0, 90 * Random.Range(0, 4));
        }

        if (m_model.isLocking && m_lockingCell == null && lockingCellPrefab != null)
        {
            m_lockingCell = Instantiate(lockingCellPrefab) as GameObject;
            m_lockingCell.transform.parent = transform;
            m_lockingCell.transform.localPosition = new Vector3(0, 0, -0.1f);
            m_lockingCell.transform.localEulerAngles = new Vector3(180f, 0, 90 * Random.Range(0, 4));
        }
    }

    /// <summary>
    /// Called after the model was changed in place; it relies on SetModel accepting the model that
    /// is already bound.
    /// </summary>
    public void ModelChanged()
    {
        SetModel(m_model);
    }

    // ------------------ events

    private void OnMouseEnter()
    {
        // Lets the user paint several cells by dragging with Fire1 held.
        if (Input.GetButton("Fire1"))
            ApplyTool();
    }

    private void OnMouseDown()
    {
        // A press applies the tool only if ValidateTouch agrees; the m_isMouseHandled guard stops
        // this from repeating an OnMouseEnter edit made in the same frame.
        if (Input.GetButtonDown("Fire1") && ValidateTouch())
            ApplyTool();
    }

    /// <summary>
    /// With no touches, as with mouse input, returns true. With touches, returns true only when
    /// some touch that began this frame hits this cell's collider within 100 units along the main
    /// camera's ray.
    /// </summary>
    private bool ValidateTouch()
    {
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    Ray r = Camera.main.ScreenPointToRay(Input.GetTouch(i).position);
                    RaycastHit hit;
                    if (collider.Raycast(r, out hit, 100.0F))
                        return true;
                }
            }
            return false;
        }
        return true;
    }

    private void OnMouseUpAsButton()
    {
        // Tutorial edits happen only on a full click released over this cell. Outside tutorial
        // mode the release is ignored, the reverse of ApplyTool.
        if (!m_controller.isTutorial)
            return;

        m_controller.ApplyTutorialTool(this);
    }

    // ------------------ update

    private void ApplyTool()
    {
        // Marks the frame as handled before any other check, so even a rejected attempt blocks
        // further attempts until the next Update.
        if (m_isMouseHandled)
            return;
        m_isMouseHandled = true;

        if (m_controller == null)
            return;
        if (m_controller.isTutorial || m_controller.isBlocked)
            return;
        // Tools 20 and 21 make the controller disable cell colliders through EnableWallSelection,
        // so they never edit a cell here.
        if (m_controller.selectedCellType == 20 ||
            m_controller.selectedCellType == 21)
            return;

        print("ApplyTool " + m_controller.selectedCellType + ", " + (m_model != null ? "" + m_model.row + ", " + m_model.col : "model=null"));

        // Tools 30 to 34 toggle spawnPoint values 1 to 5. Using a tool on a cell that already has
        // its value clears it to 0; otherwise the new value replaces any other spawn point.
        if (m_controller.selectedCellType == 30)
        {
            if (m_model.spawnPoint == 1)
                m_model.spawnPoint = 0;
            else
                m_model.spawnPoint = 1;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 31)
        {
            if (m_model.spawnPoint == 2)
                m_model.spawnPoint = 0;
            else
                m_model.spawnPoint = 2;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 32)
        {
            if (m_model.spawnPoint == 3)
                m_model.spawnPoint = 0;
            else
                m_model.spawnPoint = 3;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 33)
        {
            if (m_model.spawnPoint == 4)
                m_model.spawnPoint = 0;
            else
                m_model.spawnPoint = 4;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 34)
        {
            if (m_model.spawnPoint == 5)
                m_model.spawnPoint = 0;
            else
                m_model.spawnPoint = 5;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 5)
        {
            // Tool 5 turns a type 0 cell into type 1, then advances the direction from None to
            // Top, Right, Bottom, Left and back to Top. Only tools 0 and 1 return the direction to
            // None.
            if (m_model.type == 0)
                m_model.type = 1;
            
            switch (m_model.direction)
            {
                case Direction.None:        m_model.direction = Direction.Top;      break;
                case Direction.Top:         m_model.direction = Direction.Right;    break;
                case Direction.Right:       m_model.direction = Direction.Bottom;   break;
                case Direction.Bottom:      m_model.direction = Direction.Left;     break;
                case Direction.Left:        m_model.direction = Direction.Top;      break;
            }
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 0)
        {
            // Tools 0 and 1 set the type and also reset direction and modifier.
            m_model.type = 0;
            m_model.direction = Direction.None;
            m_model.modifier = 0;
            ModelChanged();
        }
        else if (m_controller.selectedCellType == 1)
        {
            m_model.type = 1;
            m_model.direction = Direction.None;
            m_model.modifier = 0;
            ModelChanged();
        }
        else
        {
            // Other tools toggle a modifier. Tool 4 on a cell with modifier 4 clears it to 0, and
            // on a cell with modifier 0 it sets 4 and forces type 1. Tools mapped to 0 clear a set
            // modifier and set type 1, and leave a cell with modifier 0 unchanged.
            int modifier = SelectedCellTypeToModelModifier(m_controller.selectedCellType);
            if (modifier == m_model.modifier)
                m_model.modifier = 0;
            else
            {
                m_model.modifier = modifier;
                m_model.type = 1;
            }
            ModelChanged();
        }
    }

    private int SelectedCellTypeToModelModifier(int selectedCellType)
    {
        // Only tool values 3 and 4 pass through as modifiers; every other value gives 0.
        int modifier = 0;
        switch (selectedCellType)
        {
            case 3:
            case 4:
                modifier = selectedCellType;
                break;
        }
        return modifier;
    }

    public void EnableWallSelection(bool enable)
    {
        // A disabled collider stops OnMouse events for this cell, so wall tools do not paint the
        // cells underneath.
        collider.enabled = !enable;
    }

    // ------------------ destroy

    private void DestroyItem(ref GameObject o)
    {
        // Destroys the object if it exists and nulls the caller's field through ref, so later null
        // checks see that it is gone.
        if (o != null)
        {
            Destroy(o);
            o = null;
        }
    }

    void OnDestroy()
    {
        // Destroys the renderer's material instance before releasing the child overlays and the
        // references.
        DestroyImmediate(renderer.material);

        DestroyItem(ref m_direction);
        DestroyItem(ref m_burningCell);
        DestroyItem(ref m_lockingCell);
        DestroyItem(ref m_flag);
        DestroyItem(ref m_plate);
        DestroyItem(ref m_source);
        DestroyItem(ref m_target);
        DestroyItem(ref m_infoElement);

        m_controller = null;
        m_model = null;
    }
}
