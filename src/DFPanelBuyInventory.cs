/*
 * Modal confirmation for buying an inventory item. Start caches the controls, hides the panel and
 * wires the buttons. When the panel becomes visible, it sets the game state to buying, fills the
 * image and title, pushes itself as modal and fades in. Either button fades it out, and Buy also
 * adds three of the item's type.
 */
using UnityEngine;

public class DFPanelBuyInventory : MonoBehaviour {
	dfPanel m_panel;
	const string ButtonBuy = "ButtonBuy";
	dfButton m_buttonBuy;
	const string ButtonCancel = "ButtonCancel";
	dfButton m_buttonCancel;
	const string SpriteImage = "Sprite";
	dfSprite m_sprite;
	const string LabelTitle = "LabelTitle";
	dfLabel m_labelTitle;

	InventoryItem m_inventoryItem;
	bool m_isClosing = false;
	bool m_isImageShown = false;
	
	void Start() {
		m_panel = GetComponent<dfPanel>();
		m_buttonBuy = m_panel.Find<dfButton>(ButtonBuy);
		m_buttonCancel = m_panel.Find<dfButton>(ButtonCancel);
		m_sprite = m_panel.Find<dfSprite>(SpriteImage);
		m_labelTitle = m_panel.Find<dfLabel>(LabelTitle);
		
		m_panel.Hide();
		
		m_buttonBuy.Click += BuyHandleClick;
		m_buttonCancel.Click += CancelHandleClick;
		m_panel.IsVisibleChanged += HandleIsVisibleChanged;
	}
	
	void HandleIsVisibleChanged(dfControl control, bool value) {
		if (value) {
			CommonSpace.instance.gameController.state = GameState.PLAYER_BUYING_INVENTORY;
			
			ShowImage();
			dfGUIManager.PushModal(m_panel);
			
			FadeIn();
		}
	}
	
	void BuyHandleClick(dfControl control, dfMouseEventArgs mouseEvent) {
		Hide();
		// The item is still set here, because Hide clears it only when the fade-out completes.
		if (m_inventoryItem != null) {
			Inventory.instance.AddAndSave(m_inventoryItem.type, 3, true);
		}
	}
	
	void CancelHandleClick(dfControl control, dfMouseEventArgs mouseEvent) {
		Hide();
	}
	
	public InventoryItem inventoryItem {
		set {
			m_inventoryItem = value;
			ShowImage();
		}
	}
	
	void FadeIn() {
		LeanTween.value(this.gameObject, UpdateOpacity, 0f, 1f, 0.5f);
	}
	
	public void Hide() {
		// Stops a second click from starting another fade and a second PopModal.
		if (m_isClosing || !m_panel.IsVisible)
			return;
		
		m_isClosing = true;
		LeanTween.cancel(this.gameObject);
		
		LeanTween.value(this.gameObject, UpdateOpacity, 1f, 0f, 0.5f).setOnComplete((object x) => {
			m_panel.IsVisible = false;
			m_panel.Opacity = 1f;
			m_inventoryItem = null;
			m_isImageShown = false;
			dfGUIManager.PopModal();
			m_isClosing = false;
			
			// Resets to idle only if the state is still buying, leaving alone any state set in the
			// meantime.
			if (CommonSpace.instance.gameController.state == GameState.PLAYER_BUYING_INVENTORY)
				CommonSpace.instance.gameController.state = GameState.PLAYER_IDLE;
		});
	}
	
	void UpdateOpacity(float value) {
		m_panel.Opacity = value;
	}
	
	void ShowImage() {
		// The sprite and title are filled once per opening, and the flag is cleared on close. The
		// setter and the visibility handler both call this method, so it works whether the item or
		// the visibility is set first.
		if (m_isImageShown)
			return;
		
		if (m_inventoryItem != null) {
			m_isImageShown = true;
			m_sprite.SpriteName = ShopEvents.GetSpriteName(m_inventoryItem.type, false);
			m_labelTitle.Text = m_inventoryItem.label;
		}
	}
}
