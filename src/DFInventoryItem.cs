/*
 * Drives one inventory slot widget. Setting the type lazily caches the child controls and picks
 * the slot's sprite. A count change refreshes the label and bounces the sprite when the count
 * rises. The lock flag switches between the lock, buy and count indicators. Init must have run,
 * through inventoryType or count, before unlocked is set, because visibility updates read the
 * cached controls.
 */
using UnityEngine;

public class DFInventoryItem : MonoBehaviour {
	public delegate void InventoryItemClickHandler(InventoryType type);
	public event InventoryItemClickHandler clickHandler;
	
	private InventoryType m_inventoryType;
	private int m_count;
	private bool m_isUnlocked;
	private dfPanel m_panel;
	const string SpriteImage = "Sprite";
	private dfSprite m_spriteImage;
	const string Lock = "Lock";
	private dfSprite m_lock;
	const string LabelCount = "LabelCount";
	private dfLabel m_labelCount;
	const string SpriteBuy = "SpriteBuy";
	private dfSprite m_spriteBuy;
	private Vector2 m_size;
	
	/// <summary>
	/// Marks the mouse event as used before raising clickHandler with this slot's type.
	/// </summary>
	private void OnClick(dfControl control, dfMouseEventArgs args) {
		args.Use();
		if (clickHandler != null)
			clickHandler(m_inventoryType);
	}
	
	public InventoryType inventoryType {
		get { return m_inventoryType; }
		set {
			m_inventoryType = value;
			Init();
			m_panel.Find<dfSprite>(SpriteImage).SpriteName = ShopEvents.GetSpriteName(value, true);
		}
	}
	
	public int count {
		get { return m_count; }
		// Equal values are ignored, so repeating the same count causes no refresh and no bounce.
		set { if (value != m_count) UpdateCount(value); }
	}
	
	public bool unlocked {
		set { UpdateLock(value);
		}
	}
	
	private void Init() {
		if (m_panel == null) {
			m_isUnlocked = true;
			
			m_panel = GetComponent<dfPanel>();
			
			m_labelCount = m_panel.Find<dfLabel>(LabelCount);
			m_labelCount.Text = string.Empty;
			
			m_spriteBuy = m_panel.Find<dfSprite>(SpriteBuy);
			
			m_spriteImage = m_panel.Find<dfSprite>(SpriteImage);
			m_lock = m_panel.Find<dfSprite>(Lock);
			
			// The base sprite size is captured once, so every bounce scales from the original size
			// and not from a size left mid-tween.
			m_size = m_spriteImage.Size;
		}
	}
	
	private void UpdateLock(bool unlocked) {
		m_isUnlocked = unlocked;
		UpdateVisibility();
	}
	
	private void UpdateVisibility() {
		m_lock.IsVisible = !m_isUnlocked;
		// When unlocked, a count of 0 shows the buy sprite and a count of 3 shows the count label;
		// when locked, only the lock shows.
		m_spriteBuy.IsVisible = m_count <= 0 && m_isUnlocked;
		m_labelCount.IsVisible = m_count > 0 && m_isUnlocked;
	}
	
	private void UpdateCount(int count) {
		int originalCount = m_count;
		m_count = count;
		Init();
		UpdateVisibility();
		
		if (m_count > 0)
			m_labelCount.Text = m_count.ToString();
		else
			m_labelCount.Text = string.Empty;
		
		// Bounce up the power up if we have more items to indicate that we picked it up.
		if (m_count > originalCount && m_panel.IsVisible)
			EffectRaised();
	}
	
	private void EffectRaised() {
		LeanTween.value(m_panel.gameObject, UpdateSize, 1f, 1.5f, 1f).setEase(LeanTweenType.punch);
	}
	
	void UpdateSize(float value) {
		m_spriteImage.Size = m_size * value;
	}
}
