// Stand-in for the OpenIAB Unity plugin (namespace OnePF, plus the global OpenIABEventManager): billing that is
// never paid. init raises billingSupportedEvent, queryInventory raises queryInventorySucceededEvent with no purchases,
// purchaseProduct raises purchaseFailedEvent ("unpaid"), consumeProduct raises consumePurchaseSucceededEvent; each
// event is raised on a later frame, as on a device. No purchase ever succeeds.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF {
	public class Options {
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}

	public class OpenIAB_Android {
		public const string STORE_GOOGLE = "com.google.play";
	}

	public class Purchase {
		/// <summary>
		/// Nothing in this stub sets Sku, so it stays null, while a real purchase carries the
		/// store's SKU.
		/// </summary>
		public string Sku { get; private set; }

		public override string ToString() {
			return "SKU:" + Sku;
		}
	}

	public class Inventory {
		readonly List<Purchase> m_purchases = new List<Purchase>();

		public List<Purchase> GetAllPurchases() {
			return new List<Purchase>(m_purchases);
		}

		public override string ToString() {
			return "{purchases: " + m_purchases.Count + "}";
		}
	}

	public class OpenIAB {
		public static void init(Options options) {
			Debug.Log("OpenIAB.init");
			OpenIABEventManager.Raise(() => OpenIABEventManager.RaiseBillingSupported());
		}

		public static void queryInventory() {
			Debug.Log("OpenIAB.queryInventory");
			Inventory inventory = new Inventory();
			OpenIABEventManager.Raise(() => OpenIABEventManager.RaiseQueryInventorySucceeded(inventory));
		}

		/// <summary>
		/// developerPayload is ignored and no store screen opens, while the plugin's call starts
		/// the store's purchase flow.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload = "") {
			Debug.Log("OpenIAB.purchaseProduct " + sku);
			OpenIABEventManager.Raise(() => OpenIABEventManager.RaisePurchaseFailed("unpaid: billing is a stand-in, " + sku + " not bought"));
		}

		public static void consumeProduct(Purchase purchase) {
			Debug.Log("OpenIAB.consumeProduct " + purchase);
			OpenIABEventManager.Raise(() => OpenIABEventManager.RaiseConsumePurchaseSucceeded(purchase));
		}

		/// <summary>
		/// Only logs here, while the plugin releases its connection to the store's billing service.
		/// </summary>
		public static void unbindService() {
			Debug.Log("OpenIAB.unbindService");
		}
	}
}

// The billing events, raised on a later frame (Engine.Later).
public class OpenIABEventManager {
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<OnePF.Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<OnePF.Purchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<OnePF.Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void Raise(Action raise) {
		Engine.Later(raise);
	}

	internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void RaiseQueryInventorySucceeded(OnePF.Inventory inventory) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory); }
	internal static void RaisePurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void RaiseConsumePurchaseSucceeded(OnePF.Purchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
}
