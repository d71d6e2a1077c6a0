// Stand-in for the GameAnalytics Unity SDK (global GA): GA.API.Design.NewEvent and GA.API.Business.NewEvent only
// print what they are given ("GA design: name value", "GA business: name currency amount").
// GA_API, GA_Design and GA_Business are this stand-in's names for the types behind GA.API, .Design and .Business.
using UnityEngine;

public class GA {
	public static readonly GA_API API = new GA_API();
}

public class GA_API {
	public readonly GA_Design Design = new GA_Design();
	public readonly GA_Business Business = new GA_Business();
}

public class GA_Design {
	public void NewEvent(string eventName) {
		Debug.Log("GA design: " + eventName);
	}

	public void NewEvent(string eventName, float eventValue) {
		Debug.Log("GA design: " + eventName + " " + eventValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
}

public class GA_Business {
	public void NewEvent(string eventName, string currency, int amount) {
		Debug.Log("GA business: " + eventName + " " + currency + " " + amount);
	}
}
