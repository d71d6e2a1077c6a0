/*
 * Draws one EditorBallModel as a Unity object: position from the board cells, an optional mark
 * child, colours on named child renderers, and a per-type scale or rotation. The model pushes
 * changes through ModelChanged, which re-runs SetModel with the bound model. Selection is instead
 * polled every frame in Update and shown as a looping LeanTween scale pulse. SetBoardCells, and
 * SetWarrior for plain balls, need to be called before a model is bound, since SetModel
 * immediately positions and paints the object.
 */
using UnityEngine;

public class EditorBallView : MonoBehaviour {
    /// <summary>
    /// Instantiated as a child of this object while the model is marked.
    /// </summary>
    public GameObject prefabMark;

    EditorBallModel m_model;
    bool m_selected = false;
    /// <summary>
    /// Scale saved when the pulse starts, so it can be restored when selection ends.
    /// </summary>
    Vector3 m_scale;
    EditorBoardCells m_boardCells;
    bool m_isWarrior = false;
    GameObject m_mark;

	void Start() {
	}

    /// <summary>
    /// Compares the model's selection with the locally cached state, so the tween is started or
    /// cancelled only when selection changes and not on every frame.
    /// </summary>
    void Update() {
        if (!m_selected && m_model.selected) {
            m_selected = true;
            m_scale = transform.localScale;
            // Pulses between the current scale and 1.4 times unit scale over 0.6 s per leg until
            // cancelled.
            LeanTween.scale(gameObject, Vector3.one * 1.4f, 0.6f).
                setEase(LeanTweenType.easeInOutQuad).setLoopPingPong();
        } else if (m_selected && !m_model.selected) {
            m_selected = false;
            LeanTween.cancel(gameObject);
            transform.localScale = m_scale;
        }
    }

    public void Clear() {
        // Any exception from cancelling is swallowed, so the object is still destroyed.
        try {
            LeanTween.cancel(gameObject);
        } catch {
        }
        
        m_boardCells = null;
        m_model = null;       
        Destroy(gameObject);
    }

    public void SetBoardCells(EditorBoardCells boardCells) {
        m_boardCells = boardCells;
    }

    public void SetWarrior(bool isWarrior) {
        m_isWarrior = isWarrior;
    }

    /// <summary>
    /// Binds only the first model: a later call with null or with a different model returns without
    /// drawing, and a call with the same model redraws everything.
    /// </summary>
    public void SetModel(EditorBallModel editorBallModel) {
        if (editorBallModel == null || (m_model != null && editorBallModel != m_model)) {
            return ;
        }

        m_model = editorBallModel;
        
        // Position comes first because UpdateMark places the mark at the new transform position.
        UpdatePosition();
        UpdateMark();

        // Negative colour values mean no colour and are never passed to the palette.
        if (m_model.hasColorType && m_model.colorType >= 0) {
            SetColor();
        }

        if (m_model.hasColorType2 && m_model.colorType2 >= 0) {
            SetColor2();
        }

        if (m_model.hasNextColorType && m_model.nextColorType >= 0) {
            SetNextColor();
        }
        
        UpdateArtefact();
    }

    void UpdatePosition() {
        Vector3 position = m_boardCells.GetPosition(m_model.row, m_model.col);
        position.z = transform.position.z;
        transform.position = position;
    }

    /// <summary>
    /// The mark is created once and moved to a local offset of -0.3, 0.3, -2 from the ball on every
    /// redraw; unmarking destroys it.
    /// </summary>
    void UpdateMark() {
        if (m_model.marked) {
            if (m_mark == null && prefabMark != null) {
                m_mark = Instantiate(prefabMark, transform.position, Quaternion.identity) as GameObject;
                m_mark.transform.parent = transform;
            }
            
            if (m_mark != null) {
                m_mark.transform.position = transform.position;
                m_mark.transform.Translate(-0.3f, 0.3f, -2, Space.Self);
            }
        } else if (!m_model.marked && m_mark != null) {
            Destroy(m_mark);
        }
    }

    public void ModelChanged() {
        SetModel(m_model);
    }

    /// <summary>
    /// Artefacts are coloured on a child renderer named per type, or on the object's own renderer
    /// by default. Plain balls use the warrior or dweller material chosen by SetWarrior.
    /// ColorPython paints both its body and the tail child.
    /// </summary>
    void SetColor() {
        int colorType = m_model.colorType;
        if (m_model.isArtefact) {
            switch (m_model.type) {
                case ArtefactType.ColorMonster1:
                    SetChildColor("monster_colored_body", colorType);
                    break;
                case ArtefactType.ColorFrog:
                    SetChildColor("Jellyfish_Colored", colorType);
                    break;
                case ArtefactType.Brush:
                    SetChildColor("Paint", colorType);
                    break;
                case ArtefactType.Ball2:
                    SetChildColor("ball_part_02", colorType);
                    break;
                case ArtefactType.Mutable:
                    SetChildColor("ball_outer", colorType);
                    break;
                case ArtefactType.TweenBall:
                    SetChildColor("BallTest1", colorType);
                    SetChildColor("BallTest2", colorType);
                    break;
                case ArtefactType.ColorPython:
                    SetSimpleColor(colorType);
                    SetChildColor("tail", m_model.colorType);
                    break;
                default:
                    SetSimpleColor(colorType);
                    break;
            }
        } else {
            SetBallColor(colorType);
        }
        
    }

    void SetSimpleColor(int colorType) {
        renderer.material.color = BallColors.ColorByType(colorType);
    }

    void SetBallColor(int colorType) {
        if (m_isWarrior) {
            // The temporary material wrapper is cleaned up right after painting.
            BallMaterial mat = new BallMaterial (BallMaterial.MaterialsEnum.Warrior);
            BallView.PaintWarrior2(mat, colorType, gameObject);
            mat.CleanUp ();
        } else {
            BallMaterial mat = new BallMaterial (BallMaterial.MaterialsEnum.Dweller);
            BallView.PaintDweller2(mat, colorType, gameObject);
            mat.CleanUp();
        }
    }

    /// <summary>
    /// Only Ball2 has a second coloured part; other types ignore colorType2.
    /// </summary>
    void SetColor2() {
        switch (m_model.type) {
            case ArtefactType.Ball2:
                SetChildColor("ball_part_01", m_model.colorType2);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only Mutable shows its next colour, on its inner part.
    /// </summary>
    void SetNextColor() {
        switch (m_model.type) {
            case ArtefactType.Mutable:
                SetChildColor("ball_inner", m_model.nextColorType);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// FindChild searches direct children only and returns null when the name is missing, so the
    /// prefab must contain that child or the renderer access throws.
    /// </summary>
    void SetChildColor(string childName, int colorType) {
        transform.FindChild(childName).renderer.material.color = BallColors.ColorByType(colorType);
    }

    /// <summary>
    /// Applies a per-type scale, or a rotation about a single Euler axis that keeps the other two
    /// axes of the current rotation.
    /// </summary>
    void UpdateArtefact() {
        if (!m_model.isArtefact) {
            return;
        }

        ArtefactType type = m_model.type;
        Direction dir = m_model.direction;
        // Pearl and Ice get fixed uniform scales of 0.6 and 0.7.
        if (type == ArtefactType.Pearl) {
            float scale = 0;
            scale = 0.6f;
            if (scale > 0) {
                transform.localScale = new Vector3(scale, scale, scale);
            }
        } else if (type == ArtefactType.Ice) {
            float scale = 0;
            scale = 0.7f;
            if (scale > 0) {
                transform.localScale = new Vector3(scale, scale, scale);
            }
        } else if (type == ArtefactType.ColorFrog || type == ArtefactType.Turtle) {
            // Rotation about z: Top 0, Right 90, Bottom 180, Left 270, and 0 for any other value.
            float angle = 0;
            switch (dir) {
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
                default:
                    break;
            }
            Quaternion rotation = transform.rotation;
            Vector3 angles = rotation.eulerAngles;
            angles.z = angle;
            rotation.eulerAngles = angles;
            transform.rotation = rotation;
        } else if (type == ArtefactType.Penguin || type == ArtefactType.Lizard || 
                type == ArtefactType.ColorLizard || type == ArtefactType.MovingStone) {
            // This group is offset by 180 from the frog mapping: Top 180, Right 270, Bottom 0,
            // Left 90, and 180 for any other value.
            float angle = 180;
            switch (dir) {                
                case Direction.Top:
                    angle = 180;
                    break;
                case Direction.Right:
                    angle = 270;
                    break;
                case Direction.Bottom:
                    angle = 0;
                    break;
                case Direction.Left:
                    angle = 90;
                    break;
                default:
                    break;
            }

            // Lizards add a further 90 and wrap, so Right gives 270 + 90 = 360, which is stored as
            // 0.
            if (type == ArtefactType.Lizard || type == ArtefactType.ColorLizard) {
                angle += 90;
                if (angle >= 360) {
                    angle -= 360;
                }
            }

            Quaternion rotation = transform.rotation;
            Vector3 angles = rotation.eulerAngles;
            angles.z = angle;
            rotation.eulerAngles = angles;
            transform.rotation = rotation;
        } else if (type == ArtefactType.Digger || type == ArtefactType.ColorDigger ||
                type == ArtefactType.Piranha || type == ArtefactType.ColorPiranha || 
                type == ArtefactType.WhiteDigger) {
            // Mirrors about y: Right 180 and Left 0, while vertical directions leave 0.
            float angle = 0;
            switch (dir) {
                case Direction.Right:
                    angle = 180;
                    break;
                case Direction.Left:
                    angle = 0;
                    break;
                default:
                    break;
            }
            Quaternion rotation = transform.rotation;
            Vector3 angles = rotation.eulerAngles;
            angles.y = angle;
            rotation.eulerAngles = angles;
            transform.rotation = rotation;
        } else if (type == ArtefactType.Dragon || type == ArtefactType.ColorDragon || type == ArtefactType.WhiteDragon) { 
            // Dragons use the opposite mirror: Right 0 and Left 180.
            float angle = 0;
            switch (dir) {
                case Direction.Right:
                    angle = 0;
                    break;
                case Direction.Left:
                    angle = 180;
                    break;
                default:
                    break;
            }
            Quaternion rotation = transform.rotation;
            Vector3 angles = rotation.eulerAngles;
            angles.y = angle;
            rotation.eulerAngles = angles;
            transform.rotation = rotation;
        } else if (m_model.isPython) {
            // The python body turns about z by direction and its tail child by backDirection; the
            // body uses 0 for Right and the tail uses 0 for Left.
            GameObject tail = transform.FindChild("tail").gameObject;
            
            float angleBody = 180;
            float angleBack = 180;
            switch (dir) {                
                case Direction.Top:
                    angleBody = 270;
                    break;
                case Direction.Right:
                    angleBody = 0;
                    break;
                case Direction.Bottom:
                    angleBody = 90;
                    break;
                case Direction.Left:
                    angleBody = 180;
                    break;
                default:
                    break;
            }
            switch (m_model.backDirection) {                
                case Direction.Top:
                    angleBack = 270;
                    break;
                case Direction.Right:
                    angleBack = 180;
                    break;
                case Direction.Bottom:
                    angleBack = 90;
                    break;
                case Direction.Left:
                    angleBack = 0;
                    break;
                default:
                    break;
            }

            Quaternion rotationBody = transform.rotation;
            Vector3 anglesBody = rotationBody.eulerAngles;
            anglesBody.z = angleBody;
            rotationBody.eulerAngles = anglesBody;
            transform.rotation = rotationBody;

            // The tail's world rotation is set after the body's, so its z angle is absolute rather
            // than added to the body's.
            Quaternion rotationBack = tail.transform.rotation;
            Vector3 anglesBack = rotationBack.eulerAngles;
            anglesBack.z = angleBack;
            rotationBack.eulerAngles = anglesBack;
            tail.transform.rotation = rotationBack;
        }
    }    
}
