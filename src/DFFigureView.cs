using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Draws a figure (FMatrix) as one sprite per cell on its dfPanel, row 0 at the top. The panel is
/// sized to the figure's width x height cells, so callers can place it by its Width and Height.
/// </summary>
public class DFFigureView : MonoBehaviour
{
	const string CellSpriteName = "figure_cell";
	const float DEFAULT_CELL_SIZE = 20f;

	dfPanel m_panel;
	float m_cellSize = DEFAULT_CELL_SIZE;
	FMatrix m_matrix;
	IList<dfSprite> m_sprites = new List<dfSprite>();

	//------------------------------------
	dfPanel panel
	{
		get
		{
			if(m_panel == null)
			{
				m_panel = GetComponent<dfPanel>();
			}
			return m_panel;
		}
	}

	//------------------------------------
	public void SetCellSize(float size)
	{
		m_cellSize = size;
		if(m_matrix != null)
		{
			SetMatrix(m_matrix);
		}
	}

	//------------------------------------
	public void SetMatrix(FMatrix matrix)
	{
		m_matrix = matrix;
		int count = matrix == null ? 0 : matrix.count;

		while(m_sprites.Count > count)
		{
			dfSprite sprite = m_sprites[m_sprites.Count - 1];
			m_sprites.RemoveAt(m_sprites.Count - 1);
			panel.RemoveControl(sprite);
			Destroy(sprite.gameObject);
		}
		while(m_sprites.Count < count)
		{
			dfSprite sprite = panel.AddControl<dfSprite>();
			sprite.SpriteName = CellSpriteName;
			m_sprites.Add(sprite);
		}

		for(int i = 0; i < count; i++)
		{
			int row;
			int col;
			matrix.GetPos(i, out row, out col);
			dfSprite sprite = m_sprites[i];
			sprite.Size = new Vector2(m_cellSize, m_cellSize);
			sprite.RelativePosition = new Vector3(col * m_cellSize, row * m_cellSize, 0f);
		}

		if(matrix != null)
		{
			panel.Size = new Vector2(matrix.width * m_cellSize, matrix.height * m_cellSize);
		}
	}

	//------------------------------------
	public void EffectShake()
	{
		LeanTween.cancel(gameObject);
		transform.localScale = Vector3.one;
		LeanTween.scale(gameObject, Vector3.one * 1.2f, 0.5f).setEase(LeanTweenType.punch);
	}
}
