// Stand-in for the AdX tracking plugin for Unity (global AdXTracking): prints each event it is given.
using UnityEngine;

public class AdXTracking {
	public static void SendAdXEvent(string clientId, string eventName, string data, string currency) {
		Debug.Log("AdX event: " + eventName + " " + data + " " + currency);
	}

	public static void reportAppOpen(string clientId, string appleId) {
		Debug.Log("AdX app open");
	}
}
