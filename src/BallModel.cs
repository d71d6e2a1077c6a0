/*
 * Holds the state of one ball on a grid board: its cell, one or two color types, fixed capability
 * flags, per-turn flags, an optional modifier and a link to its view. Position changes are pushed
 * to the view through OnModelPositionChanged, and recolor and modifier changes through
 * ModelChanged. Color logic treats a negative color type as no color. Subclasses can override the
 * movement, matching, serialization, tooltip and color display rules.
 */
using System.Collections;
using System;
using System.Collections.Generic;

using UnityEngine;

public class BallModel
{
	public enum BallModifier
	{
		Invisibility,
	}

	protected int m_row;
	protected int m_col;
	protected int m_colorType;
	/// <summary>
	/// -1 marks a single-color ball; Recolor, IsEqualByColorType, ContainsColor and ToDict all
	/// treat a negative value as no second color.
	/// </summary>
	protected int m_colorType2 = -1;
	protected int m_chainColorType = -1;
	protected int m_chainColorType2 = -1;

	protected bool m_selected;
	protected bool m_deleted;

	protected bool m_movable;
	protected bool m_selectable;
	protected bool m_isBreakable;
	protected bool m_isChainBuilder;
	protected bool m_canBeRecolored;
	protected bool m_canBeRemovedByLightning;
	protected bool m_canBeInvisible;
	protected bool m_isFood;
	protected bool m_isPythonFood;
	protected bool m_canReturn;
	protected bool m_isLikeBall;

	protected bool m_collected;
	protected bool m_burnt;
	protected bool m_inFigure;

	protected BallView m_ballView;
	
	protected BallModifier? m_ballModifier;

	/// <summary>
	/// Every capability flag except m_canBeRemovedByLightning starts true; they have getters only,
	/// so only this class or a subclass can change them.
	/// </summary>
	public BallModel(int row, int col, int colorType, int colorType2)
	{
		m_row = row;
		m_col = col;
		m_colorType = colorType;
		m_colorType2 = colorType2;

		m_movable = true;
		m_selectable = true;
		m_isBreakable = true;
		m_isChainBuilder = true;
		m_canBeRecolored = true;
		m_canBeInvisible = true;
		m_isFood = true;
		m_isPythonFood = true;
		m_canReturn = true;
		m_isLikeBall = true;
	}
	
	public BallModel(int row, int col, int colorType) : this(row, col, colorType, -1)
	{
	}
	
	public int colorType
	{
		get {
			return m_colorType;
		}
	}
	public int colorType2
	{
		get {
			return m_colorType2;
		}
	}
	public int chainColorType
	{
		get {
			return m_chainColorType;
		}
		set {
			m_chainColorType = value;
		}
	}
	public int chainColorType2
	{
		get {
			return m_chainColorType2;
		}
		set {
			m_chainColorType2 = value;
		}
	}
	public int row
	{
		get { return m_row; }
	}
	public int col
	{
		get { return m_col; }
	}
	public BallView view
	{
		get { return m_ballView; }
		set { m_ballView = value; }
	}
	/// <summary>
	/// The model is updated even when no view is attached; the view is notified only if one is set.
	/// </summary>
	public void UpdatePosition( int row, int col )
	{
		m_row = row;
		m_col = col;
		
		if ( m_ballView != null )
		{
			m_ballView.OnModelPositionChanged( row, col );
		}
	}
	public bool selected
	{
		get { return m_selected; }
		set { m_selected = value; }
	}
	public bool deleted
	{
		get { return m_deleted; }
		set { m_deleted = value; }
	}
	public bool movable
	{
		get { return m_movable; }
	}
	public bool selectable
	{
		get { return m_selectable; }
	}
	public bool isBreakable
	{
		get { return m_isBreakable; }
	}
	public bool isChainBuilder
	{
		get { return m_isChainBuilder; }
	}
	public bool canBeRecolored
	{
		get { return m_canBeRecolored; }
	}
	public bool canBeInvisible
	{
		get { return m_canBeInvisible; }
	}
	public bool isFood
	{
		get { return m_isFood; }
	}
	public bool isPythonFood
	{
		get { return m_isPythonFood; }
	}
	public bool canReturn
	{
		get { return m_canReturn; }
	}
	public bool isLikeBall
	{
		get { return m_isLikeBall; }
	}
	public BallModifier? modifier
	{
		get { return m_ballModifier; }
	}
	public bool collected
	{
		get { return m_collected; }
		set { m_collected = value; }
	}
	public bool burnt
	{
		get { return m_burnt; }
		set { m_burnt = value; }
	}
	public bool inFigure
	{
		get { return m_inFigure; }
		set { m_inFigure = value; }
	}
	/// <summary>
	/// A plain ball may only move into an empty cell, passed in as a null target.
	/// </summary>
	public virtual bool CanBeMovedOnBall( BallModel targetBallModel )
	{
		return targetBallModel == null;
	}
	protected void SetModifier( BallModifier? modifier )
	{
		m_ballModifier = modifier;
	}
	public bool invisible
	{
		get {
			return m_ballModifier != null && m_ballModifier == BallModifier.Invisibility;
		}
	}
	/// <summary>
	/// Only Brush artefacts count. It returns true even when the brush color already matches and
	/// nothing changed, but the view is refreshed only on a real color change.
	/// </summary>
	public bool ModifyByArtefact( ArtefactModel am )
	{
		bool wasModified = false;
		
		if ( am.type == ArtefactType.Brush )
		{
			if ( Recolor( am.colorType ) )
			{
				m_ballView.ModelChanged();
			}
			wasModified = true;
		}
		return wasModified;
	}
	/// <summary>
	/// A single-color ball takes the new color if it differs. A two-color ball changes only if the
	/// new color matches neither slot, and then replaces one slot at random. Example: colors (2,5)
	/// with new color 5 gives no change and false; with new color 3 it becomes (3,5) or (2,3).
	/// </summary>
	protected bool Recolor(int newColorType)
	{
		bool wasChanged = false;
		
		if ( m_colorType2 < 0 )
		{
			if ( newColorType != m_colorType )
			{
				m_colorType = newColorType;
				wasChanged = true;
			}
		}
		else if ( newColorType != m_colorType && newColorType != m_colorType2 )
		{
			if ( UnityEngine.Random.value < 0.5f )	// 50%
			{
				m_colorType = newColorType;
			}
			else
			{
				m_colorType2 = newColorType;
			}
			wasChanged = true;
		}
		
		return wasChanged;
	}
	/// <summary>
	/// Uses the same branch conditions as ModifyByInventory, so it predicts whether that call will
	/// act. Recolor is checked first.
	/// </summary>
	public bool CanBeModifiedByInventory(InventoryItem inventoryItem)
	{
		bool ret = false;
		if ( inventoryItem.isRecolor && canBeRecolored )
		{
			ret = true;
		}
		else if ( inventoryItem.ballModifier == BallModifier.Invisibility && m_ballModifier != BallModifier.Invisibility )
		{
			ret = true;
		}
		return ret;
	}
	public void ModifyByInventory( InventoryItem inventoryItem )
	{
		if ( inventoryItem.isRecolor && canBeRecolored )
		{
			if ( Recolor(inventoryItem.colorType) )
			{
				m_ballView.ModelChanged();
			}
		}
		else if ( inventoryItem.ballModifier == BallModifier.Invisibility && m_ballModifier != BallModifier.Invisibility )
		{
			SetModifier( BallModifier.Invisibility );
			m_ballView.ModelChanged();
		}
	}
	/// <summary>
	/// Clears the modifier only when it equals the one given; a null argument never matches because
	/// the current modifier must be non-null.
	/// </summary>
	public bool ClearModifier( BallModifier? modifier )
	{
		if ( m_ballModifier != null && m_ballModifier == modifier )
		{
			SetModifier( null );
			m_ballView.ModelChanged();
			return true;
		}
		return false;
	}
	public virtual bool IsEqualByColorType( BallModel bm )
	{
		int bmCT = bm.m_colorType;
		int bmCT2 = bm.m_colorType2;
		// Matches when any non-negative color of this ball equals either color of the other.
		// Example: this (1,-1) and other (3,1) gives true; a ball with no non-negative color never
		// matches.
		return ( m_colorType >= 0 && ( m_colorType == bmCT || m_colorType == bmCT2 ) ) || ( m_colorType2 >= 0 && ( m_colorType2 == bmCT || m_colorType2 == bmCT2 ) );
	}
	public virtual bool ContainsColor( int cType )
	{
		// A negative cType is rejected, so -1 never matches the empty second slot of a
		// single-color ball.
		return cType >= 0 && ( m_colorType == cType || m_colorType2 == cType );
	}
	public virtual void DeleteView()
	{
		if ( m_ballView != null )
		{
			m_ballView.Delete();
		}
	}
	public override string ToString()
	{
		return string.Format("[BallModel: m_row={0}, m_col={1}, m_colorType={2}, m_colorType2={3}, m_selected={4}, m_deleted={5}, m_ballModifier={6}]"
			, m_row, m_col, m_colorType, m_colorType2, m_selected, m_deleted, m_ballModifier);
	}

	public virtual IDictionary<string,object> ToDict()
	{
		IDictionary<string,object> result = new Dictionary<string,object>();
		result["r"] = m_row;
		result["c"] = m_col;
		result["ct"] = m_colorType;
		// The ct2 key is left out for single-color balls.
		if ( m_colorType2 >= 0 )
		{
			result["ct2"] = m_colorType2;
		}
		return result;
	}

	public virtual string GetTooltip(BoardData bd)
	{
		return "Colored ball.";
	}

	public virtual bool IsShowColor()
	{
		// A negative primary color means there is no color to show.
		return m_colorType >= 0;
	}
}
