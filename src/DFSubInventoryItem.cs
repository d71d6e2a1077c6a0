/*
 * Shows one inventory choice as a panel with a child sprite. Setting inventoryType swaps the
 * sprite image, and Effect plays a delayed punch-size tween on it. A click is marked used and
 * passed, with the stored type, to clickHandler subscribers.
 */
using UnityEngine;

public class DFSubInventoryItem : MonoBehaviour {

	private const string SriteImage = "Sprite";
	
    public delegate void SubInventoryItemClickHandler (InventoryType type);
 
    public event SubInventoryItemClickHandler clickHandler;
	
	private InventoryType m_inventoryType;
	
	private dfPanel m_panel;
	private dfSprite m_sprite;
	
	private Vector2 m_panelSize;
	private Vector2 m_spriteSize;
	
	#region Event handlers
 
	private void OnClick(dfControl control, dfMouseEventArgs args){
		args.Use();
		
		if (clickHandler != null){
			clickHandler(m_inventoryType);
		}
	}
	#endregion
	
	
	#region Public methods
	
	/// <summary>
	/// Resolves controls lazily on first use, so the setter and Effect work in any order without a
	/// Start.
	/// </summary>
	private void Init(){
		if (m_panel == null){
			m_panel = GetComponent<dfPanel>();
			m_sprite = m_panel.Find<dfSprite>(SriteImage);
			
			m_panelSize = m_panel.Size;
			m_spriteSize = m_sprite.Size;
		}	
	}
	
	public InventoryType inventoryType
	{
		get {
			return m_inventoryType;
		}
		set {
			m_inventoryType = value;
			Init();
			m_sprite.SpriteName = ShopEvents.GetSpriteName(value, true);
		}
	}
	
	public void Effect(float delay, float delta, float time){
		Init();

	    LeanTween.value(m_sprite.gameObject, UpdateSize, m_sprite.Size, m_sprite.Size * delta, time)
	    	.setDelay(delay)
			.setEase (LeanTweenType.punch);
	}
 
	private void UpdateSize (Vector3 value)
	{
		m_sprite.Size = value;
	}
	#endregion
}
