/*
 * Runs one in-app billing session through OpenIAB events. Buy or ConsumeProducts sets the shared
 * fields and calls Init, and the billing-supported callback then queries the inventory. Every
 * pending purchase is consumed and counted down in m_consumeSize, after which BuyOrClose either
 * buys the remembered SKU or ends the session. Each ending path goes through Close, which clears
 * the fields and unbinds the service so that Buy accepts the next request.
 */
using UnityEngine;
using OnePF;
using System.Collections.Generic;

public class InAppOpenIAB : MonoBehaviour
{
	/// <summary>
	/// SKU waiting to be bought; non-null means a purchase is in progress, and Buy then refuses new
	/// requests.
	/// </summary>
	private string m_currentSku = null;
	private Buy m_buyObject = null;
	private bool m_isConsuming = false;
	/// <summary>
	/// Consume callbacks still awaited; success and failure both decrement it, so a failed consume
	/// does not stall the session.
	/// </summary>
	private int m_consumeSize = 0;

	// Use this for initialization
	void Start () {
	}

	void OnEnable()
	{
		// Listen to all billing events
		OpenIABEventManager.billingSupportedEvent += OnBillingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += OnConsumePurchaseFailedEvent;
	}
	
	void OnDisable()
	{
		// Remove all event handlers
		OpenIABEventManager.billingSupportedEvent -= OnBillingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent -= OnBillingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent -= OnQueryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent -= OnQueryInventoryFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent -= OnPurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= OnPurchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailedEvent;
	}

	private void OnQueryInventorySucceededEvent(OnePF.Inventory inventory)
	{
		Debug.Log( "OnQueryInventorySucceededEvent: " + inventory );
		if(m_isConsuming)
		{
			List<Purchase> purchaseList = inventory.GetAllPurchases();
			// Example: three pending purchases set this to 3, and the third consume callback,
			// success or failure, brings it to 0 and calls BuyOrClose.
			m_consumeSize = purchaseList.Count;
			if(m_consumeSize == 0)
			{
				BuyOrClose();
			}
			else
			{
				foreach(Purchase p in purchaseList) 
				{
					OpenIAB.consumeProduct(p);
					// Stops issuing consumes once a handler run during the loop has cleared
					// m_isConsuming through BuyOrClose or Close.
					if(!m_isConsuming)
						break;
				}
			}
		}
	}

	private void OnQueryInventoryFailedEvent(string error)
	{
		Debug.Log( "OnQueryInventoryFailedEvent: " + error );
		// Failure is reported only when a purchase was requested; a ConsumeProducts run has no
		// pending SKU.
		if(m_currentSku != null)
		{
			ResponceBuyObject(false);
		}
		Close();
	}

	private void OnBillingSupportedEvent()
	{
		Debug.Log( "OnBillingSupportedEvent"  );
		if(m_isConsuming)
		{
			// Buy and ConsumeProducts both set m_isConsuming before Init, so a new session queries
			// here and buys later through BuyOrClose.
			OpenIAB.queryInventory();
		}
		else
		{
			OpenIAB.purchaseProduct(m_currentSku, string.Empty);
		}
	}

	private void OnBillingNotSupportedEvent(string error)
	{
		Debug.Log( "OnBillingNotSupportedEvent: " + error );
		ResponceBuyObject(false);
		Close();
	}

	private void OnPurchaseSucceededEvent(Purchase purchase)
	{
		Debug.Log( "OnPurchaseSucceededEvent: " + purchase );
		// The buyer hears of success before the item is consumed; since m_isConsuming is already
		// false, the consume result that follows ends the session through Close.
		ResponceBuyObject(true);
		m_currentSku = null;

		// Consume...
		switch(purchase.Sku) 
		{
			case "lives":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_01":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_02":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_03":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_04":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_05":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_06":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_07":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_08":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_09":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_01_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_02_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_03_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_04_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_05_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_06_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_07_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_08_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "booster_09_moves":
				OpenIAB.consumeProduct(purchase);
				break;
			case "android.test.purchased": 
				OpenIAB.consumeProduct(purchase);
				break;
			case "android.test.canceled": 
				OpenIAB.consumeProduct(purchase);
				break;
			case "android.test.item_unavailable": 
				OpenIAB.consumeProduct(purchase);
				break;

			default:
				Debug.LogWarning("Unknown SKU: " + purchase.Sku);
				Close();
				break;
		}
	}

	private void OnPurchaseFailedEvent(string error)
	{
		Debug.Log( "OnPurchaseFailedEvent: " + error );
		ResponceBuyObject(false);
		Close();
	}

	private void OnConsumePurchaseSucceededEvent(Purchase purchase)
	{
		Debug.Log( "OnConsumePurchaseSucceededEvent: " + purchase );
		if(m_isConsuming)
		{
			m_consumeSize--;
			if(m_consumeSize <= 0)
			{
				BuyOrClose();
			}
		}
		else
		{
			Close();
		}
	}
	
	private void OnConsumePurchaseFailedEvent(string error)
	{
		Debug.Log( "OnConsumePurchaseFailedEvent: " + error );
		if(m_isConsuming)
		{
			m_consumeSize--;
			if(m_consumeSize <= 0)
			{
				BuyOrClose();
			}
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Runs when consumption is done. With no SKU waiting the session ends; otherwise a purchase
	/// starts and its outcome arrives in the purchase handlers.
	/// </summary>
	private void BuyOrClose()
	{
		if(m_currentSku == null)
		{
			Close();
		}
		else
		{
			// Leaving consuming mode first makes the later consume of the bought item count as
			// final, so that callback closes instead of decrementing.
			m_consumeSize = 0;
			m_isConsuming = false;
			OpenIAB.purchaseProduct(m_currentSku, string.Empty);
		}
	}

	/// <summary>
	/// Resets every session field so Buy accepts a new request, then unbinds the billing service; a
	/// new session calls Init again.
	/// </summary>
	private void Close()
	{
		m_consumeSize = 0;
		m_currentSku = null;
		m_isConsuming = false;
		OpenIAB.unbindService();
	}

	private void Init()
	{
		var options = new Options();
		options.storeKeys = new Dictionary<string, string>{ 
			{OpenIAB_Android.STORE_GOOGLE, "YOUR_GOOGLE_PLAY_PUBLIC_KEY"},
		};
		OpenIAB.init( options );
	}

	private void ResponceBuyObject(bool responce)
	{
		if(m_buyObject != null)
		{
			m_buyObject.Responce(responce);
		}
	}

	public void Buy(string sku, Buy buyObject)
	{
		// A request made during a running session is refused through the caller's own object,
		// leaving the running session untouched.
		if(m_currentSku != null || m_isConsuming)
		{
			buyObject.Responce(false);
			return;
		}
		m_buyObject = buyObject;
		m_currentSku = sku;
		m_isConsuming = true;
		Init();
	}

	public void ConsumeProducts()
	{
		// No SKU is set, so after consuming, BuyOrClose just closes.
		m_isConsuming = true;
		Init();
	}
}
