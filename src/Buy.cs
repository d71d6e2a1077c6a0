/*
 * Resolves a store SKU for a lives or inventory purchase and hands it, with this object, to the
 * menu's in-app service. Responce then passes the outcome to the callback that Execute stored.
 */
using UnityEngine;
using System;

public class Buy {
	private Action<bool> m_onComplete;

	public Buy() {}

	public void Execute(bool isLives, InventoryType type, bool withMoves, Action<bool> onComplete) {
		m_onComplete = onComplete;
		
		string sku = null;
        if (isLives) {
            sku = ProductSKU.GetSkuForLives();
        }
        else {
            sku = ProductSKU.GetSkuForInventory(type, withMoves);
        }
        // An inventory type with no SKU gives an empty string, so the purchase fails at once with
        // false.
        if (sku.Length == 0) {
			if (m_onComplete != null)
				m_onComplete(false);
            return;
		}
		
		InAppOpenIAB iab = MenuController.instance.inApp;
		iab.Buy(sku, this);
	}

	public void Responce(bool success) {
		if (m_onComplete != null)
			m_onComplete(success);
    }
}
