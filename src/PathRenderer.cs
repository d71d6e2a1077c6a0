/*
 * Draws a path across board cells as a chain of quads parented to the board. CreatePath clears the
 * old chain, then builds one quad per position using a start, straight, turn or end material
 * rotated to match the neighbouring steps, and fades the chain in. HidePath fades the chain out
 * and destroys it when the fade ends. The quads are kept in m_path so that SetAlpha, CleanUp and
 * OnDestroy can reach them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathRenderer : MonoBehaviour
{
    private const float Z = 0.0f;

    public Material startMaterial;
    public Material forwardMaterial;
    public Material angleMaterial;
    public Material endMaterial;

    private IList<GameObject> m_path;

    public void HidePath()
    {
        ShowPath(false);
    }

    private void ShowPath(bool show)
    {
        // The alpha tween is attached to the first quad, but SetAlpha recolours every quad in
        // m_path.
        if (m_path != null && m_path.Count > 0)
        {
            if (show)
            {
                SetAlpha(0.0f);
                LeanTween.value(m_path[0], SetAlpha, 0.0f, 1.0f, 0.5f);
            }
            else
            {
                LeanTween.value(m_path[0], SetAlpha, 1.0f, 0.0f, 0.5f).setOnComplete(CleanUp).setEase(LeanTweenType.easeOutQuad);
            }
        }
    }

    private void SetAlpha(float value)
    {
        Color color = new Color(1.0f, 1.0f, 1.0f, value);
        foreach (GameObject pathElement in m_path)
        {
            pathElement.renderer.material.color = color;
        }
    }

    public void CreatePath(BoardCells boardCells, IList<GamePos> gamePosList, float cellWidth, float cellHight)
    {
        CleanUp();
        if (m_path == null) { m_path = new List<GameObject>(); }
        int count = gamePosList.Count;
        // A path of one position or none draws nothing, though the previous path is still removed.
        if (count > 1)
        {
            Vector3[] localPositions = new Vector3[count];
            for (int i = 1; i <= count; i++)
            {
                // i runs from 1 to count, so i - 1 is the current index. The previous neighbour
                // exists only when i >= 2, and the next only when i < count.
                GamePos before = (i >= 2) ? gamePosList[i - 2] : null;
                GamePos current = gamePosList[i - 1];
                GamePos after = (i < count) ? gamePosList[i] : null;
                localPositions[i - 1] = boardCells.GetLocalPosition(current.row, current.col);
                Direction dirBefore = Direction.None;
                Direction dirAfter = Direction.None;
                if (i >= 2)
                {
                    dirBefore = FindDirection(before.row, before.col, current.row, current.col);
                }
                if (i <= count - 1)
                {
                    dirAfter = FindDirection(current.row, current.col, after.row, after.col);
                }
                CreatePathElement(boardCells, dirBefore, dirAfter, localPositions[i - 1], cellWidth, cellHight);
            }
            ShowPath(true);
        }
    }

    private Direction FindDirection(int row1, int col1, int row2, int col2)
    {
        Direction result = Direction.None;
        int diffCol = col2 - col1;
        int diffRow = row2 - row1;
        // A column change wins over a row change. A rising row means Top, and identical cells give
        // None.
        if (diffCol > 0)
        {
            result = Direction.Right;
        }
        else if (diffCol < 0)
        {
            result = Direction.Left;
        }
        else if (diffRow > 0)
        {
            result = Direction.Top;
        }
        else if (diffRow < 0)
        {
            result = Direction.Bottom;
        }
        return result;
    }

    private float DirectionToRotation(Direction dir)
    {
        // Top and None stay at 0 degrees; Bottom, Left and Right turn 180, 90 and -90 degrees.
        float result = 0.0f;
        switch (dir)
        {
            case Direction.Bottom: result = 180.0f; break;
            case Direction.Left: result = 90.0f; break;
            case Direction.Right: result = -90.0f; break;
        }
        return result;
    }

    private bool IsLeftRotation(Direction dir1, Direction dir2)
    {
        return (dir1 == Direction.Top && dir2 == Direction.Left) ||
            (dir1 == Direction.Left && dir2 == Direction.Bottom) ||
            (dir1 == Direction.Bottom && dir2 == Direction.Right) ||
            (dir1 == Direction.Right && dir2 == Direction.Top);
    }

    private void CreatePathElement(BoardCells boardCells, Direction dirBefore, Direction dirAfter, Vector3 point, float cellWidth, float cellHight)
    {
        GameObject pathElement = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // CreatePrimitive adds a collider; removing it keeps the path quads out of physics and
        // raycasts.
        Destroy(pathElement.collider);
        pathElement.transform.parent = boardCells.transform;
        point.z = Z;
        pathElement.transform.localPosition = point;
        m_path.Add(pathElement);
        Material material = null;
        float rotation = 0.0f;
        if (dirBefore == Direction.None)
        {
            material = this.startMaterial;
            rotation = DirectionToRotation(dirAfter);
        }
        else if (dirAfter == Direction.None)
        {
            material = this.endMaterial;
            rotation = DirectionToRotation(dirBefore);
        }
        else if (dirBefore == dirAfter)
        {
            material = this.forwardMaterial;
            rotation = DirectionToRotation(dirAfter);
        }
        else
        {
            material = this.angleMaterial;
            // A turn starts from the incoming direction and steps back 90 degrees on a left turn,
            // wrapped into -90..180. Left then Bottom gives 0, Top then Left gives -90, and Right
            // then Top gives -180, which wraps to 180.
            rotation = DirectionToRotation(dirBefore);
            if (IsLeftRotation(dirBefore, dirAfter))
            {
                rotation -= 90.0f;
                if (rotation < -90.0f) { rotation += 360.0f; }
            }
        }
        pathElement.renderer.material = material;
        pathElement.transform.Rotate(Vector3.forward, rotation);
        // At plus or minus 90 degrees the quad lies sideways, so width and height swap. A 2 by 1
        // cell becomes scale 1 by 2.
        if (rotation != 0.0f && rotation != 180.0f)
        {
            float tmp = cellWidth;
            cellWidth = cellHight;
            cellHight = tmp;
        }
        pathElement.transform.localScale = new Vector3(cellWidth, cellHight, 1.0f);
    }

    public void CleanUp()
    {
        if (m_path != null)
        {
            foreach (GameObject pathElement in m_path)
            {
                // Destroy takes effect at the end of the frame, so detaching first removes the
                // quad from the board's children at once.
                pathElement.transform.parent = null;
                Destroy(pathElement);
            }
            m_path.Clear();
        }
    }

    private void OnDestroy()
    {
        CleanUp();
        m_path = null;
    }
}
